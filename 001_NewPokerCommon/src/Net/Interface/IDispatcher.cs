/*
 * Contract for one connection that client code sends through and reads from. It can be opened as a
 * socket to a host and port with an async callback, or against a URL with a backup URL. Either
 * form can later be redirected with ChangeConnect. SendMsg takes one object or a list plus a
 * command type, and optionally extra data, a timeout and a replay count.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;


namespace New.PokerCommon.Net.Interface
{
    public interface IDispatcher
    {
        /// <summary>
        /// 连接协议
        /// </summary>
        /// <param name="strHost">代理请求目标</param>
        bool Connect(String strHost, UInt32 iPort, System.AsyncCallback callBack);

        /// <summary>
        /// 连接HTTP协议
        /// </summary>
        bool Connect(String strUrl, String strBakUrl);

        /// <summary>
        /// JJBaseGameLogic calls this with the public and intranet endpoints taken from a
        /// server-number reply.
        /// </summary>
        void ChangeConnect(String strHost, UInt32 iPort, String strIntranetHost, UInt32 iIntranetPort);

        void ChangeConnect(String strUrl, String strBakURL);

        /// <summary>
        /// 发送数据包
        /// </summary>
        int SendMsg(object obj, int bType);

        int SendMsg(object obj, int bType,string otherData);

        int SendMsg(object obj, int bType, string otherData,int iTimeOut,int iReplayTime);

        int SendMsg(List<object> objs, int bType);

        int SendMsg(List<object> objs, int bType,string otherData);

        int SendMsg(List<object> objs, int bType, string otherData, int iTimeout, int iReplayTime);
        
        void LockMsg();

        void LockMsgType(List<int> msgTypes);

        void UnlockMsg();

        void Close();

        bool IsConnect();

        bool IsProxy();

        void SetProxyServerInfo(List<string> proxyIp, List<uint> proxyPort, string aimIp, int aimPort);


        Decompression GetMsg();

        SocketStatusInfo GetSocketStatus();


    }
}
