/*
 * Builds request message objects, mostly filled from the shared GDUtil.globalParams and
 * GDUtil.myPlay state. It hands each one to DispatcherUtil.SendMsg along with its command type and
 * the dispatcher key the caller passes in. The class holds no state of its own, so the values sent
 * are whatever the global parameters hold at the moment of the call. The two time-test methods
 * work as a pair: the second subtracts the timestamp carried by the first message.
 */
using UnityEngine;
using New.PokerCommon.Model.Msg;
using New.PokerCommon.Util;
using System;
namespace New.PokerCommon.BaseBusiness
{
    /// <summary>
    /// 游戏内通过发送给外壳逻辑用的。
    /// </summary>
    public class BaseSendMsg
    {
        /// <summary>
        /// 发送身份认证请求
        /// </summary>
        public static void SendAuthenReq(string sKey)
        {
            Debug.Log("authen req");
            AuthenReqDef authenReq = new AuthenReqDef();
            // Room number and login type are narrowed to a byte, so only the low eight bits of
            // each global integer are sent.
            authenReq.cRoomNum = (byte)GDUtil.globalParams.m_iRoomNum;
            authenReq.cLoginType = (byte)GDUtil.globalParams.m_iLoginType;
            authenReq.cNetFlag = 0;
            // Server and user IDs are converted to network (big-endian) byte order; on a
            // little-endian host the bytes are reversed, so 1 becomes 0x01000000.
            authenReq.iServerID = System.Net.IPAddress.HostToNetworkOrder(GDUtil.globalParams.m_iServerId);
            authenReq.iUserID = System.Net.IPAddress.HostToNetworkOrder(GDUtil.globalParams.m_iUserId);
            authenReq.szIP = "";
            authenReq.szUserToken = GDUtil.globalParams.m_strUserToken;
            authenReq.szVersionNum = GDUtil.globalParams.m_strVersionNum;
            authenReq.cNowVerType = (byte)GDUtil.globalParams.m_iNowVerType;
            authenReq.cBuffer = (byte)GDUtil.globalParams.m_iBuff;
            // The command type selects how the other end reads the body, and sKey selects which
            // dispatcher connection carries it.
            DispatcherUtil.SendMsg((int)CommandMsgType.MSG_C2S_AUTHEN_REQ, authenReq, sKey);
        }

        /// <summary>
        /// 发送逃跑请求
        /// </summary>
        public static void SendEscapeReq(SByte bType, string sKey)
        {
            EscapeReqDef esp = new EscapeReqDef();
            esp.cType = bType;

            DispatcherUtil.SendMsg((int)CommandMsgType.MSG_C2S_ESCAPE_REQ, esp, sKey);
        }

        public static void SendKeepAlive(string sKey)
        {
            KeepAliveDef keepAlive = new KeepAliveDef();
            keepAlive.szEmpty = "";
            DispatcherUtil.SendMsg((int)CommandMsgType.MSG_C2C_KEEPALIVE, keepAlive, sKey);
        }

        /// <summary>
        /// 发送准备请求
        /// </summary>
        public static void SendReadyReq(string sKey)
        {
            ReadyReqDef readyReq = new ReadyReqDef();
            readyReq.szEmpty = "";

            DispatcherUtil.SendMsg((int)CommandMsgType.MSG_C2S_READY_REQ, readyReq, sKey);
        }

        /// <summary>
        /// 发送坐下请求
        /// </summary>
        public static void SendSitDownReq(string strKey)
        {
            // This overload sends a SitDownReqDef with iTableNum left at its default; the overload
            // below sets the table explicitly.
            SitDownReqDef sitDownReq = new SitDownReqDef();

            DispatcherUtil.SendMsg((int)CommandMsgType.MSG_C2S_SITDOWN_REQ, sitDownReq, strKey);
        }
        public static void SendSitDownReq(string strKey, int iTableNum)
        {
            SitDownReqDef sitDownReq = new SitDownReqDef();
            sitDownReq.iTableNum = iTableNum;

            DispatcherUtil.SendMsg((int)CommandMsgType.MSG_C2S_SITDOWN_REQ, sitDownReq, strKey);
        }

        /// <summary>
        /// 发送与服务器对时
        /// </summary>
        public static void SendTestNet(string strKey)
        {
            TestNetMsgDef testNetMsg = new TestNetMsgDef();

            testNetMsg.cType = 0;

            // Ticks count 100-nanosecond units, so dividing the difference by 10000 yields
            // milliseconds since the fixed reference time.
            DateTime time = Convert.ToDateTime("1971-01-01 08:00:00");
            // The UInt32 cast keeps only the low 32 bits of that millisecond count, so the stamp
            // wraps roughly every 49.7 days.
            testNetMsg.iDelayTime = (UInt32)((DateTime.Now.Ticks - time.Ticks) / 10000);

            testNetMsg.cTableNumExtra = (SByte)GDUtil.myPlay.m_iTableNumExtra; //在游戏中赋值
            DispatcherUtil.SendMsg((int)CommandMsgType.MSG_C2S_TEST_NET, testNetMsg, strKey);
        }

        /// <summary>
        /// 发送与服务器的第二次对时
        /// </summary>
        public static void SendTestSecond(TestNetMsgDef firstNetMsg, string strKey)
        {
            TestNetMsgDef testNetMsg = new TestNetMsgDef();

            DateTime time = Convert.ToDateTime("1971-01-01 08:00:00");
            UInt32 second = (UInt32)((DateTime.Now.Ticks - time.Ticks) / 10000);

            testNetMsg.cType = 2;
            // Unsigned subtraction still gives the right interval if the stamp wrapped between the
            // two calls. For example, a first stamp of 1000 and a current one of 1250 sends 250
            // milliseconds.
            testNetMsg.iDelayTime = second - firstNetMsg.iDelayTime;
            testNetMsg.cTableNumExtra = (SByte)GDUtil.myPlay.m_iTableNumExtra; //在游戏中赋值
            DispatcherUtil.SendMsg((int)CommandMsgType.MSG_C2S_TEST_NET, testNetMsg, strKey);
        }
    }
}
