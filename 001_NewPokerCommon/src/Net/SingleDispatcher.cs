/*
 * Stands in for a network dispatcher by handing serialized messages straight to an in-process
 * virtual server. The constructor gives that server the message queue and the status queue, and
 * the server fills them; GetMsg and GetSocketStatus drain them. Nothing is encrypted or queued for
 * sending, so every SendMsg call reaches the server immediately.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using New.PokerCommon.Net.Interface;
using New.PokerUtil;

namespace New.PokerCommon.Net
{
    public class SingleDispatcher : IDispatcher
    {
        private IVirtualServer m_virtualServer;
        private Queue m_queMsg = new Queue();
        /// <summary>
        /// Plain, non-synchronized queues, unlike those of the HTTP dispatcher.
        /// </summary>
        private Queue m_queSocketExp = new Queue();

        /// <summary>
        /// Registers both queues with the server, so replies and statuses appear only through the
        /// server's own enqueues.
        /// </summary>
        public SingleDispatcher(IVirtualServer virtualServer)
        {
            m_virtualServer = virtualServer;
            m_virtualServer.RegisterQueueData(m_queMsg, m_queSocketExp);
        }

        public Decompression GetMsg()
        {
            if (m_queMsg.Count <= 0)
            {
                return null;
            }
            return m_queMsg.Dequeue() as Decompression;
        }

        /// <summary>
        /// Concatenates every serialized object in order and passes the buffer on synchronously.
        /// Example: parts of 4 and 6 bytes give a 10-byte buffer, and 10 is returned.
        /// </summary>
        public int SendMsg(List<object> objs, int iType)
        {
            byte[] byteMsg = XConvert.ToByte(objs[0]);
            List<byte> tByteMsg = new List<byte>();
            tByteMsg.AddRange(byteMsg);
            for (int i = 1; i < objs.Count; i++)
            {
                tByteMsg.AddRange(XConvert.ToByte(objs[i]));
            }
            byte[] reByte = tByteMsg.ToArray();
            m_virtualServer.HandleNetMsg(iType, reByte, reByte.Length);
            return reByte.Length;
        }

        public int SendMsg(object obj, int iType)
        {
            byte[] byteMsg = XConvert.ToByte(obj);
            m_virtualServer.HandleNetMsg(iType, byteMsg, byteMsg.Length);
            // Returns the serialized length, which is the exact length the server received.
            return byteMsg.Length;
        }

        /// <summary>
        /// Does not contact anything; it only queues a link-success status carrying the URL.
        /// </summary>
        public bool Connect(string strUrl, string strBakUrl)
        {
            SocketStatusInfo status = new SocketStatusInfo(SocketStatusInfo.SOCKET_LINK_SUCCESS, strUrl);
            m_queSocketExp.Enqueue(status);

            return true;
        }

        public bool Connect(string strHost, UInt32 iPort, AsyncCallback callBack)
        {
            // The status text is "host:port", built from the arguments.
            SocketStatusInfo status = new SocketStatusInfo(SocketStatusInfo.SOCKET_LINK_SUCCESS, strHost + ":" + iPort.ToString());
            m_queSocketExp.Enqueue(status);
            return true;
        }
        /// <summary>
        /// Does nothing; the lock, type-lock, unlock and close members below are also empty.
        /// </summary>
        public void ChangeConnect(string strUrl, string strBakURL)
        {
        }

        public void ChangeConnect(string strHost, UInt32 iPort, string strIntranetHost, UInt32 iIntranetPort)
        {
        }

        public void LockMsg()
        {
        }

        public void LockMsgType(List<int> msgTypes)
        {
        }

        /// <summary>
        /// Always true.
        /// </summary>
        public bool IsConnect()
        {
            return true;
        }

        public void UnlockMsg()
        {
        }


        public SocketStatusInfo GetSocketStatus()
        {
            if (m_queSocketExp.Count <= 0)
            {
                return null;
            }
            return m_queSocketExp.Dequeue() as SocketStatusInfo;
        }


        public void Close()
        {
        }

        /// <summary>
        /// These overloads ignore the extra data, timeout and resend arguments and forward only the
        /// objects and the type.
        /// </summary>
        public int SendMsg(List<object> objs, int bType, string otherData)
        {
            return SendMsg(objs, bType);
        }

        public int SendMsg(List<object> objs, int bType, string otherData, int iTimeout, int iReplayTime)
        {
            return SendMsg(objs, bType);
        }

        public int SendMsg(object obj, int bType, string otherData)
        {
            return SendMsg(obj, bType);
        }

        public int SendMsg(object obj, int bType, string otherData, int iTimeOut, int iReplayTime)
        {
            return SendMsg(obj, bType);
        }
        /// <summary>
        /// Always false; the proxy setters do nothing.
        /// </summary>
        public bool IsProxy()
        {
            return false;
        }
        public void SetProxyAuthenInfo(string authenInfo)
        {
        }

        public void SetProxyServerInfo(List<string> proxyIp, List<uint> proxyPort, string aimIp, int aimPort)
        {
        }
    }
}
