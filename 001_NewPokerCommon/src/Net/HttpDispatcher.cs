/*
 * Sends game messages to a server over HTTP as a Unity component, one request at a time, and hands
 * the replies back through queues. Outgoing objects are serialized, passed to the optional logic
 * packer, encrypted, and wrapped into a string, then queued as requests. Update polls every
 * m_iInterval milliseconds. ListenerRequest moves the oldest ready request into the in-flight list
 * only when that list is empty, so requests are sent strictly in order. Decrypted replies go to a
 * synchronized message queue, and link, timeout and error outcomes go to a separate status queue;
 * callers drain both with GetMsg and GetSocketStatus. Init must run before polling starts, and
 * Connect fills the server IP list that each new request picks from at random.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using New.PokerCommon.Net.Interface;
using New.PokerUtil;
using UnityEngine;

namespace New.PokerCommon.Net
{
    /// <summary>
    /// Derives from MonoBehaviour so it can use Update, StartCoroutine and Invoke, which means it
    /// has to live on an active GameObject.
    /// </summary>
    public class HttpDispatcher : MonoBehaviour, IDispatcher
    {
        // 得到dplus解析的做连接时候都用http请求

        private IAesDec m_aesDec;
        private IHttpDataPack m_httpDataPack;
        private ILogicDataPack m_logicDataPack;
        /// <summary>
        /// When false, Connect skips the lookup request and uses the host parsed from the URL
        /// directly.
        /// </summary>
        public bool m_bUseDPlus = true;
        // Dplus解析的地址
        public string m_strDPlusUrl = "http://119.29.29.29/d?dn=";
        /// <summary>
        /// Primary and backup URLs are copied into every request built by SendMsg.
        /// </summary>
        private string m_strURL = "";
        private string m_strBakURL = "";
        /// <summary>
        /// FIFO of requests built by SendMsg; ListenerRequest takes from index 0.
        /// </summary>
        private List<CHttpRequest> m_readyHttpReq = new List<CHttpRequest>();    //准备发送的
        /// <summary>
        /// Filled only while empty, so it holds at most one in-flight request.
        /// </summary>
        private List<CHttpRequest> m_lisHttpReq = new List<CHttpRequest>();      //发送成功的
        private long m_lCurrentRequestID = 0;
        /// <summary>
        /// While set, ListenerRequest neither sends nor collects, and requests stay queued.
        /// </summary>
        private bool m_bLock = false;

        /// <summary>
        /// Synchronized wrappers, so they can be filled from other threads and drained from the
        /// main thread.
        /// </summary>
        private Queue m_queMsg = Queue.Synchronized(new Queue());
        private Queue m_queSocketExp = Queue.Synchronized(new Queue());

        /// <summary>
        /// Millisecond timestamp of the last poll, in the same Ticks/10000 units used by Update.
        /// </summary>
        private long m_lastListenerRequest = 0;
        private bool m_bStarListener = false;
        private int m_iInterval = 30;        //每隔xx毫秒查看消息队列 消息的回调不能在线程里面

        /// <summary>
        /// Candidate server IPs; each new request picks one of them at random through GetDplusIp.
        /// </summary>
        private List<string> m_lisDplusIPS = new List<string>();
        private IGetIpType m_getIpType = null;

        private string m_strDispatcherKey;
        /// <summary>
        /// Stores the packers and the cipher, then turns on polling; until this runs, Update
        /// returns immediately.
        /// </summary>
        public void Init(string strDispatcherKey, IAesDec aesDec, IHttpDataPack httpDataPack, ILogicDataPack logicDataBale, IGetIpType getIpType)
        {
            m_strDispatcherKey = strDispatcherKey;
            m_aesDec = aesDec;
            m_httpDataPack = httpDataPack;
            m_logicDataPack = logicDataBale;

            m_bStarListener = true;
            // Ticks are 100 ns units, so dividing by 10000 gives milliseconds.
            m_lastListenerRequest = DateTime.UtcNow.Ticks / 10000;

            m_getIpType = getIpType;
            // Hands the IP-type provider to CAsyncTcpClient through a static setter, so it affects
            // that class globally.
            CAsyncTcpClient.SetIGetIpType(m_getIpType);
        }

        /// <summary>
        /// Always returns true; a successful link is reported later through the status queue.
        /// </summary>
        public bool Connect(string strUrl, string strBakUrl)
        {
            m_strURL = strUrl;
            m_strBakURL = strBakUrl;
            // URLs containing the 192.168 prefix, or any URL when the lookup is disabled, use the
            // URL host as the only IP and report success immediately.
            if (strUrl.Contains("192.168") || m_bUseDPlus == false)
            {
                string strHost = "";
                int nPort = 0;
                string strPathAndQuery = "";
                UrlUtil.ParseUrl(m_strURL, out strHost, out nPort, out strPathAndQuery);
                m_lisDplusIPS.Clear();
                m_lisDplusIPS.Add(strHost);
                SocketStatusInfo status = new SocketStatusInfo(SocketStatusInfo.SOCKET_LINK_SUCCESS, m_strURL);
                m_queSocketExp.Enqueue(status);
            }
            else
            {
                // The lookup runs as a coroutine, and two seconds later CheckDPlusLink falls back
                // to the URL host if no IP has arrived by then.
                StartCoroutine(GetDPlusIPArr());
                Invoke("CheckDPlusLink",2);
            }

            return true;
        }
        /// <summary>
        /// Always true; this dispatcher keeps no connection state.
        /// </summary>
        public bool IsConnect()
        {
            return true;
        }
        public int SendMsg(object obj, int iType)
        {
            return SendMsg(obj, iType, "");
        }

        public int SendMsg(object obj, int iType, string otherData)
        {
            return SendMsg(obj, iType, otherData, 10, 5);
        }

        /// <summary>
        /// Returns 0 for a null object, otherwise the encrypted length, which is not the length of
        /// the packed string. The other overloads default iTime to 10 and iReplayTime to 5.
        /// </summary>
        public int SendMsg(object obj, int iType, string otherData, int iTime, int iReplayTime)
        {
            if (obj == null)
            {
                return 0;
            }
            byte[] byteMsg = XConvert.ToByte(obj);
            if (byteMsg == null)
            {
                Debug.Log("byteMsg is null");
            }
            if (m_logicDataPack != null)
            {
                m_logicDataPack.Pack(byteMsg, iType);
            }
            byte[] encBytes = m_aesDec.Encrypt(byteMsg);
            string strPack = m_httpDataPack.Pack(encBytes);
            
            //发送消息
            CHttpRequest httpReq = new CHttpRequest(m_strURL, m_strBakURL, strPack, GetNextRequestId(), iType, otherData, iTime, iReplayTime,GetDplusIp());
            
            // The request is only queued here; ListenerRequest sends it on a later poll.
            m_readyHttpReq.Add(httpReq);

            //对方接收到的长度跟这里打包后的长度不一致，a_key不固定
            //msg = BaseMsg + a_key + v_pack + msg + req_end 检查打包
            return encBytes.Length;
        }

        public int SendMsg(List<object> objs, int iType)
        {
            return SendMsg(objs, iType, "");
        }

        public int SendMsg(List<object> objs, int iType, string otherData)
        {
            return SendMsg(objs, iType, otherData, 10, 5);
        }

        /// <summary>
        /// Only the first object goes through the logic packer, and the others are appended after
        /// it unchanged. Example: objects serializing to 4, 6 and 2 bytes give a 12-byte buffer,
        /// with the parts at offsets 0, 4 and 10. Returns 0 for a null or empty list.
        /// </summary>
        public int SendMsg(List<object> objs, int iType, string otherData, int iTime, int iReplayTime)
        {
            if (objs == null || objs.Count <= 0)
            {
                return 0;
            }
            int iTotalLen = 0;
            byte[] byteMsg = XConvert.ToByte(objs[0]);
            iTotalLen = byteMsg.Length;
            if (m_logicDataPack != null)
            {
                m_logicDataPack.Pack(byteMsg, iType);
            }
            List<byte[]> other = new List<byte[]>();
            for (int i = 1; i < objs.Count; i++)
            {
                other.Add(XConvert.ToByte(objs[i]));
                iTotalLen += other[other.Count-1].Length;
            }

            int iIndex = 0;
            byte[] reByte = new byte[iTotalLen];
            byteMsg.CopyTo(reByte, 0);
            iIndex += byteMsg.Length;
            for (int i = 0; i < other.Count; i++)
            {
                other[i].CopyTo(reByte, iIndex);
                iIndex += other[i].Length;
            }
            byte[] encBytes = m_aesDec.Encrypt(reByte);
            string strPack = m_httpDataPack.Pack(encBytes);

            //发送消息
            CHttpRequest httpReq = new CHttpRequest(m_strURL, m_strBakURL, strPack, GetNextRequestId(), iType, otherData, iTime, iReplayTime, GetDplusIp());

            m_readyHttpReq.Add(httpReq);

            //对方接收到的长度跟这里打包后的长度不一致，a_key不固定
            //msg = BaseMsg + a_key + v_pack + msg + req_end 检查打包
            return encBytes.Length;
        }


        /// <summary>
        /// Re-runs Connect, which resets the IP list and reports success again through the status
        /// queue.
        /// </summary>
        public void ChangeConnect(string strUrl, string strBakURL)
        {
            Connect(strUrl, strBakURL);
        }

        /// <summary>
        /// Returns null when nothing is waiting, so callers can poll it every frame.
        /// </summary>
        public Decompression GetMsg()
        {
            if (m_queMsg.Count <= 0)
            {
                return null;
            }
            return m_queMsg.Dequeue() as Decompression;

        }

        public SocketStatusInfo GetSocketStatus()
        {
            if (m_queSocketExp.Count <= 0)
            {
                return null;
            }
            return m_queSocketExp.Dequeue() as SocketStatusInfo;
        }

        public void LockMsg()
        {
            m_bLock = true;
        }

        public void UnlockMsg()
        {
            m_bLock = false;
        }

        /// <summary>
        /// Has no effect in this dispatcher.
        /// </summary>
        public void LockMsgType(List<int> msgTypes)
        {
        }
        #region 工具函数
        /// <summary>
        /// Pre-increment, so the first id is 1.
        /// </summary>
        private long GetNextRequestId()
        {
            return ++m_lCurrentRequestID;
        }
        /// <summary>
        /// Does nothing until Init runs, then calls ListenerRequest at most once every m_iInterval
        /// (30) milliseconds.
        /// </summary>
        private void Update()
        {
            if (!m_bStarListener)
            {
                return;
            }
            long ltime = DateTime.UtcNow.Ticks / 10000;
            if ((ltime - m_lastListenerRequest) > m_iInterval)
            {
                //通知
                ListenerRequest();

                m_lastListenerRequest = ltime;
            }
        }
        //轮询 HTTP请求
        private void ListenerRequest()
        {
            if (m_bLock)
            {
                return;
            }
            // With nothing queued or in flight there is no work to do. When nothing is in flight,
            // the oldest ready request is promoted and sent.
            if (m_lisHttpReq.Count <= 0 && m_readyHttpReq.Count <= 0)
            {
                return;
            }
            else if (m_lisHttpReq.Count <= 0 && m_readyHttpReq.Count > 0)
            {
                m_lisHttpReq.Add(m_readyHttpReq[0]);
                m_readyHttpReq.RemoveAt(0);
                m_lisHttpReq[0].Send();
            }

            // Each poll handles at most one outcome: every branch returns or breaks, except a
            // successful delivery, which removes the entry and moves on.
            for (int i = 0; i < m_lisHttpReq.Count; i++)
            {
                CHttpRequest httpReq = m_lisHttpReq[i];
                //未加载完成 且没有超时
                if (!httpReq.IsLoaded() && !httpReq.IsTimeOut())
                {
                      // Still loading and within its time limit, so it is left in flight and
                      // checked again on the next poll.
                      return;
                }
                // A load error with no resends left drops the request and reports SOCKET_NOT_LINK
                // with the request's error text.
                if (httpReq.IsLoaded() && httpReq.GetError() != null && !httpReq.NeedReSend())
                {
                    m_lisHttpReq.RemoveAt(i);
                    i--;
                    //status
                    SocketDetailInfo status = new SocketDetailInfo("连接失败 ", httpReq.GetMsgType(), httpReq.GetError());
                    SocketStatusInfo statusMsg = new SocketStatusInfo(SocketStatusInfo.SOCKET_NOT_LINK, status);
                    m_queSocketExp.Enqueue(statusMsg);
                    break;
                }
                // A load error with resends left resends the same request, which stays in flight.
                if (httpReq.IsLoaded() && httpReq.GetError() != null && httpReq.NeedReSend())
                {
                    httpReq.ReSend();
                    break;
                }
                // A timeout with no resends left cancels the request, drops it and reports
                // SOCKET_NOT_LINK with code "0".
                if (!httpReq.IsLoaded() && httpReq.IsTimeOut() && !httpReq.NeedReSend())
                {
                    httpReq.CancelRequest();
                    m_lisHttpReq.RemoveAt(i);
                    i--;
                    SocketDetailInfo status = new SocketDetailInfo("连接超时", httpReq.GetMsgType(), "0");
                    SocketStatusInfo statusMsg = new SocketStatusInfo(SocketStatusInfo.SOCKET_NOT_LINK, status);
                    m_queSocketExp.Enqueue(statusMsg);
                    break;
                }
                // A timeout with resends left resends the request in place.
                if (!httpReq.IsLoaded() && httpReq.IsTimeOut() && httpReq.NeedReSend())
                {
                    httpReq.ReSend();
                    break;
                }
                // The loaded request is removed before its body is checked, so a bad reply never
                // blocks the requests behind it.
                m_lisHttpReq.RemoveAt(i);
                i--;
                string strReturn = httpReq.GetResMsg();
                //空
                if (string.IsNullOrEmpty(strReturn))
                {
                    //error
                    SocketDetailInfo status = new SocketDetailInfo( "数据为空 ", httpReq.GetMsgType(), "0");
                    SocketStatusInfo statusMsg = new SocketStatusInfo(SocketStatusInfo.SOCKET_ERROR, status); 
                    m_queSocketExp.Enqueue(statusMsg);
                    break;
                }
                else
                {

                    //检验http
                    //解密
                    byte[] byteOld = m_httpDataPack.unPack(strReturn);
                    // Zero bytes after unPack means the body failed the HTTP-layer check, and this
                    // is reported as illegal data.
                    if (byteOld.Length == 0)
                    {
                        //error
                        SocketDetailInfo status = new SocketDetailInfo(
                            "数据非法 ", httpReq.GetMsgType(), "0");
                        SocketStatusInfo statusMsg = new SocketStatusInfo(SocketStatusInfo.SOCKET_ERROR, status); 
                        m_queSocketExp.Enqueue(statusMsg);
                        break;
                    }
                    byteOld = m_aesDec.Decrypt(byteOld);
                    // A first decrypted byte of 255 sends the payload to the status queue as a
                    // BaseErrorInfo. Any other payload becomes a message tagged with the request's
                    // type.
                    if (byteOld[0] == 255)
                    {
                        SocketStatusInfo statusMsg = new SocketStatusInfo(BaseErrorInfo.BASE_ERROR_INFO, new BaseErrorInfo(byteOld, httpReq.GetMsgType())); 
                        m_queSocketExp.Enqueue(statusMsg);
                    }
                    else
                    {
                        m_queMsg.Enqueue(new Decompression(httpReq.GetMsgType(), byteOld, byteOld.Length));
                    }
                }

            }
        }
        #endregion


        #region 工具函数,暂时不支持
        /// <summary>
        /// Does nothing; the socket-style members below exist only to satisfy the interface.
        /// </summary>
        public void Close()
        {
            return;
        }

        public bool Connect(string strHost, UInt32 iPort, AsyncCallback callBack)
        {
            return true;
        }

        public void ChangeConnect(string strHost, UInt32 iPort, string strIntranetHost, UInt32 iIntranetPort)
        {
        }
        #endregion
        #region dplus

        /// <summary>
        /// Runs two seconds after Connect starts a lookup. If no IP has arrived, it falls back to
        /// the URL host and reports success, so the connect still finishes when the lookup is slow
        /// or aborted.
        /// </summary>
        private void CheckDPlusLink()
        {
            if (m_lisDplusIPS.Count <= 0)
            {
                //error
                string strHost = "";
                int nPort = 0;
                string strPathAndQuery = "";
                UrlUtil.ParseUrl(m_strURL, out strHost, out nPort, out strPathAndQuery);
                m_lisDplusIPS.Add(strHost);
                SocketStatusInfo status = new SocketStatusInfo(SocketStatusInfo.SOCKET_LINK_SUCCESS, m_strURL);
                m_queSocketExp.Enqueue(status);
                CancelInvoke("CheckDPlusLink");
            }
        }
        //解析DPlus
        IEnumerator GetDPlusIPArr()
        {
            // The host is encrypted into the query. If encryption fails, the coroutine stops with
            // the list empty, and CheckDPlusLink covers that case.
            m_lisDplusIPS.Clear();
            string strHost = "";
            int nPort = 0;
            string strPathAndQuery = "";
            UrlUtil.ParseUrl(m_strURL, out strHost, out nPort, out strPathAndQuery);
            string code = DesEcbPKCS7Encrypt("YOUR_KEY", strHost);
            if (code == string.Empty)
            {
                yield break;
            }
            string urlreq = m_strDPlusUrl + code + "&id=YOUR_APP_ID";
            WWW dplus = new WWW(urlreq);
            yield return dplus;
            
            // Skipped when the fallback already filled the list, so success is reported only once.
            if (m_lisDplusIPS.Count <= 0)
            {
                if (dplus.error != null)
                {
                    Debug.Log("GetDPlusIPArr error:" + dplus.error);
                    // On a request error, the URL host is used as the only IP.
                    m_lisDplusIPS.Add(strHost);
                }
                else
                {
                    string strRes = "";
                    try
                    {
                        // The reply is decrypted and split on ';'. Entries of 8 characters or
                        // fewer are dropped. Any exception falls back to the URL host.
                        strRes = DesEcbPKCS7Decrypt(dplus.text, "YOUR_KEY");
                        string[] ipStrs = strRes.Split(';');
                        for (int i = 0; i < ipStrs.Length; i++)
                        {
                            if (ipStrs[i].Length > 8)
                            {
                                m_lisDplusIPS.Add(ipStrs[i]);
                                Debug.Log(" dplus:" + strRes + " add:" + ipStrs[i]);
                            }
                        }
                    }
                    catch (System.Exception e)
                    {
                        Debug.Log("res:" + strRes);
                        Debug.Log(e.ToString());
                        m_lisDplusIPS.Add(strHost);
                    }
                }
                // Cancels the pending fallback before reporting success.
                CancelInvoke("CheckDPlusLink");
                SocketStatusInfo status = new SocketStatusInfo(SocketStatusInfo.SOCKET_LINK_SUCCESS, m_strURL);
                Debug.Log("SOCKET_LINK_SUCCESS");
                m_queSocketExp.Enqueue(status);
            }
        }
        //随机获得dplus ip
        private string GetDplusIp()
        {
            // Returns null when the list is empty, and that null is then passed into the new
            // request.
            if (m_lisDplusIPS.Count > 0)
            {
                System.Random ran = new System.Random(System.DateTime.Now.Second);
                int ranIndex = ran.Next() % m_lisDplusIPS.Count;
                return m_lisDplusIPS[ranIndex];
            }
            return null;
        }



        /// <summary>
        /// 加密
        /// key 必须是8个字节
        /// str 要加密的字符串
        /// </summary>
        public static string DesEcbPKCS7Encrypt(string key, string str)
        {
            byte[] aKey = Encoding.UTF8.GetBytes(key);
            byte[] aStr = Encoding.UTF8.GetBytes(str);

            try
            {
                System.Security.Cryptography.DESCryptoServiceProvider descsp = new System.Security.Cryptography.DESCryptoServiceProvider();
                //4.设置DES服务提供程序的填充和运算模式
                descsp.Padding = System.Security.Cryptography.PaddingMode.PKCS7;    //填充
                descsp.Mode = System.Security.Cryptography.CipherMode.ECB;          //加密模式把平文分，每一组使用相同的密钥进行加密

                using (MemoryStream memStream = new MemoryStream())
                {
                    using (CryptoStream cryStream = new CryptoStream(
                        memStream,
                        descsp.CreateEncryptor(aKey, null),
                        CryptoStreamMode.Write
                        ))
                    {
                        cryStream.Write(aStr, 0, aStr.Length);
                        cryStream.FlushFinalBlock();

                        StringBuilder builder = new StringBuilder();
                        byte[] arrBytMap = memStream.ToArray();
                        foreach (byte b in arrBytMap)
                        {
                            builder.AppendFormat("{0:x2}", b);
                        }
                        return builder.ToString();
                    }
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError("DesEcbPKCS7Encrypt str:" + str + " e:" + e.Message);
                return string.Empty;
            }
        }


        /// <summary>
        /// 解密
        /// sKey 必须是8个字节
        /// stringToDecrypt 要解密的字符串
        /// </summary>
        public string DesEcbPKCS7Decrypt(string stringToDecrypt, string sKey)
        {
            // Inputs shorter than 10 characters return "" without decrypting. Errors from bad hex,
            // a bad key or bad padding are thrown to the caller, and GetDPlusIPArr catches them.
            if (stringToDecrypt.Length < 10)
            {
                return "";
            }
            System.Security.Cryptography.DESCryptoServiceProvider descsp = new System.Security.Cryptography.DESCryptoServiceProvider();
            //4.设置DES服务提供程序的填充和运算模式
            descsp.Padding = System.Security.Cryptography.PaddingMode.PKCS7;    //填充
            descsp.Mode = System.Security.Cryptography.CipherMode.ECB;          //加密模式把平文分，每一组使用相同的密钥进行加密

            //将加密后的字符串转化成数组
            byte[] inputByteArray = new byte[stringToDecrypt.Length / 2];
            // Each pair of hex characters becomes one byte; with an odd length, the last character
            // is ignored because of the integer division.
            for (int x = 0; x < stringToDecrypt.Length / 2; x++)
            {
                int i = Convert.ToInt32(stringToDecrypt.Substring(x * 2, 2), 16);
                inputByteArray[x] = (byte)i;
            }

            descsp.Key = Encoding.UTF8.GetBytes(sKey);
            MemoryStream memStream = new MemoryStream();
            CryptoStream crypStream = new CryptoStream(memStream, 
                descsp.CreateDecryptor(),
                CryptoStreamMode.Write
                );

            crypStream.Write(inputByteArray, 0, inputByteArray.Length);
            crypStream.FlushFinalBlock();
            // The plaintext is decoded with Encoding.Default, not UTF-8.
            return System.Text.Encoding.Default.GetString(memStream.ToArray());
        }
        #endregion
        /// <summary>
        /// This dispatcher never uses a proxy, and the proxy setters below do nothing.
        /// </summary>
        public bool IsProxy()
        {
            return false;
        }

        public void SetProxyServerInfo(List<string> proxyIp, List<uint> proxyPort, string aimIp, int aimPort)
        {
        }

        public void SetProxyAuthenInfo(string authenInfo)
        {
        }
    }
}
