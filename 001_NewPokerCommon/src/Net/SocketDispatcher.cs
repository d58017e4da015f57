/*
 * Keeps one TCP link to a game server, either direct or through a list of HTTP proxies, and hands
 * incoming messages and link status events to callers through two synchronized queues that they
 * poll. Connect resolves the address and starts a thread that rebuilds the socket and waits up to
 * five seconds for ConnectCallback. If the link fails, HandleConnectError takes the next proxy
 * from GetProxy and calls Connect again, until every proxy has been tried once. In proxy mode a
 * handshake is sent, and JudgeProxyReceive reads the reply before normal traffic starts. Outgoing
 * objects are packed by type, encrypted and framed before each send. CAsyncTcpClient is a separate
 * static helper that opens a TcpClient with a timeout.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using New.PokerUtil;
using New.PokerCommon.Net.Interface;
using New.PokerCommon.Net.Proxy;
using UnityEngine;
using Object = System.Object;

namespace New.PokerCommon.Net
{
  // socket Dispatcher
  public partial class SocketDispatcher : IDispatcher
  {
    /// <summary>
    /// A new HttpProxy is made for each proxy attempt in HandleConnectError; it builds the
    /// handshake and judges the proxy's reply.
    /// </summary>
    private IProxy m_proxy = null;
    // 代理列表ip
    private List<string> m_lisProxyIp = null;
    // 代理列表post
    private List<uint> m_lisProxyPort = null;

    // 生成socket
    private Socket m_socket 
            = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
    // 是否已经连接成功
    private bool m_bConnect = false;
    private bool m_bAlreadyClose = false;
    // 加密解密
    private IAesDec m_aesDec = null;
    // 数据打包
    private IDataPack m_data = null;
    // 逻辑打包
    private ILogicDataPack m_logicData = null;
    // 线程锁
    private AutoResetEvent m_ev = new AutoResetEvent(false);
    // 队列锁
    private ArrayList m_queMsg = ArrayList.Synchronized(new ArrayList(1000));
    /// <summary>
    /// Status events such as link success, failure, proxy choice and reset, removed one per call by
    /// GetSocketStatus.
    /// </summary>
    private Queue m_queSocketExp = Queue.Synchronized(new Queue());
    private string m_strIp = "";
    private uint m_iPort = 0;
    private string m_strKey = "";
    // 代理
    // 目标ip
    private string m_proxyAimIp = "";
    // 目标端口
    private uint m_iProxyAimPort = 0;
    // 当前选中的代理ip
    private string m_strCurProxyIp = "";
    // 当前选中的代理端口
    private uint m_iCurProxyPort = 0;
    // 当前位置
    private int m_iCurProxyIndex = -1;
    // 一开始的位置
    private int m_iStartProxyIndex = -1;

    /// <summary>
    /// Reset before each attempt and set by ConnectCallback on success or failure, which ends the
    /// connecting thread's wait.
    /// </summary>
    private ManualResetEvent connectDone = new ManualResetEvent(false);
    // 标记家目标返回成功
    private bool m_bEnabledProxy = false;

    private IGetIpType m_getIpType = null;


    private bool m_isLock = false;
    private List<int> m_lockType = new List<int>();

    // 构造
    public SocketDispatcher(string strKey, IAesDec aesDec, IDataPack dataPack,
                  ILogicDataPack logicDataBale, IGetIpType getIpType)
    {
      m_strKey = strKey;
      m_aesDec = aesDec;
      m_data = dataPack;
      m_logicData = logicDataBale;
      m_socket.NoDelay = false;
      m_getIpType = getIpType;
    }

    // 连接服务器
    public bool Connect(string strHost, uint iPort, AsyncCallback callBack)
    {
      // An existing link is kept, and the host and port given here are ignored.
      if (m_bConnect)
      {
        return true;
      }
      m_strIp = strHost;
      m_iPort = iPort;

      try
      {
        AddressFamily af = AddressFamily.InterNetwork;
        if (null != m_getIpType)
        {
          
          // The resolver may replace the host string and the address family, for example with an
          // IPv6 family; the socket built below uses that family.
          m_getIpType.GetIPType(m_strIp, m_iPort.ToString(), out m_strIp, out af);
        }


                IPAddress[] ipAddress = Dns.GetHostAddresses(m_strIp);
                // Only the first address that DNS returns is tried.
                IPEndPoint remoteEP = new IPEndPoint(ipAddress[0], (int)m_iPort);
                connectDone.Reset();

                if(m_socket != null && m_socket.Connected)
                {
                    m_socket.Close();
                }
                // Connect returns right after starting this thread, so its result is the flag as
                // it stood before this attempt; the outcome arrives later as a status event.
                Thread t = new Thread(()=>
                  {
                        // The socket is rebuilt with the address family from GetIPType, so a field
                        // created for IPv4 in the constructor is replaced on every attempt.
                        // Reads still pending on the replaced socket are dropped by ReceiveCallBack.
                        m_receiveBuf = null;
                        m_socket = new Socket(af, SocketType.Stream, ProtocolType.Tcp);

                        m_socket.BeginConnect(remoteEP, new AsyncCallback(ConnectCallback), m_socket);
                        // Waits at most 5000 ms; if the callback is late, the socket is tested
                        // unconnected and the attempt counts as failed.
                        connectDone.WaitOne(5000, false);

                        if (m_socket.Connected)
                        {
                            byte[] buf = new byte[4096];
                            m_receiveBuf = buf;
                            m_socket.BeginReceive(buf, 0, buf.Length, SocketFlags.None, 
                                            new AsyncCallback(ReceiveCallBack), buf);
                            m_bConnect = true;
                            m_bAlreadyClose = false;
                        }
                        else
                        {
                            // Goes on to the next proxy or, once none remain, queues a not-linked
                            // event.
                            HandleConnectError();
                        }
                      
                });
                t.Start();
      }
      catch (Exception e)
      {
        Debug.Log(e.ToString());
        HandleConnectError();
      }
      return m_bConnect;
   
    }

    private void HandleConnectError()
    {
      // 处理当前代理不成功的地方
      // 再去链接下一个代理
      if (!GetProxy())
      {
        // 不启动代理  链接不上
        m_bConnect = false;
        // Every proxy has been tried, or none is set, so the failure is queued with the last proxy
        // address and the proxy flag.
        SocketStatusInfo statusInfo = new SocketStatusInfo(SocketStatusInfo.SOCKET_NOT_LINK,
            new SocketDetailInfo("代理模式:"+ m_bEnabledProxy.ToString()+"连接失败"+m_strCurProxyIp+":"+ m_iCurProxyPort.ToString(), 0, ""));
        m_queSocketExp.Enqueue(statusInfo);
      }
      else
      {
        Debug.Log("连接第" + m_iCurProxyIndex.ToString() + "个代理:" + m_strCurProxyIp + ":" + m_iCurProxyPort.ToString());
        m_proxy = new HttpProxy();
        m_proxy.SetConnectInfo(m_proxyAimIp, (int)m_iProxyAimPort);
        // m_bConnect is false here, so this call goes through and starts a new thread against the
        // proxy address; it also overwrites m_strIp with that address.
        Connect(m_strCurProxyIp, m_iCurProxyPort, null);
      }
    }
    // 连接回调
    private void ConnectCallback(IAsyncResult ar)
    {
        try
        {
            // 初始化链接
            Socket client = (Socket)ar.AsyncState;
            client.EndConnect(ar);
        }
        catch (Exception e)
        {
            // 代理链接直接返回
            Debug.Log(e.ToString());
            // The finally block still signals connectDone, so the waiting thread sees no
            // connection and handles the error.
            return;
        }
        finally
      {
        connectDone.Set();
      }

        

        // Through a proxy the link is not reported yet; success is queued only when
        // JudgeProxyReceive accepts the proxy's reply.
        if (m_bEnabledProxy)
        {
          // 要发空包才能建立链接 
          byte[] buf = m_proxy.SendConnectInfo();

          m_socket.Send(buf, buf.Length, 0);
        }
        else
        {
            // Marked connected before the status is queued, so a send made on socketLinkSuccess
            // is not refused while the connecting thread has yet to set it.
            m_bConnect = true;
            m_bAlreadyClose = false;
            SocketStatusInfo statusInfo = new SocketStatusInfo(SocketStatusInfo.SOCKET_LINK_SUCCESS, m_strIp + ":" + m_iPort.ToString());
            m_queSocketExp.Enqueue(statusInfo);
        }
    }

    // 判断是否已经连接
    public bool IsConnect()
    {
      // Reads the socket's own state, not m_bConnect.
      return m_socket.Connected;
    }

    //发送消息
    public int SendMsg(Object obj, int iType)
    {

      // Returns -1 when closed or not linked, -3 when packing or sending throws, and otherwise the
      // byte count that Socket.Send returns.
      if (m_bAlreadyClose)
      {
        return -1;
      }

      if (!m_bConnect)
      {
        return -1;
      }
      int iRet = -3;
      // The order is fixed: logic packing by message type, then encryption, then framing with the
      // flag that says whether the data is encrypted.
      byte[] buf = XConvert.ToByte(obj);
      // 逻辑打包
      m_logicData.Pack(buf, iType);
      byte[] dataBuf = buf;
      // 加密
      dataBuf = m_aesDec.Encrypt(dataBuf);
      // 数据打包
      try
      {
        byte[] srcBuf = m_data.Pack(dataBuf, m_aesDec.IsEnc());
        iRet = m_socket.Send(srcBuf, srcBuf.Length, 0);
        
      }
      catch (Exception e)
      {
        Debug.Log("exception 4");
        Debug.Log(e.ToString());
        // Closes the link and queues one not-linked event.
        ExceptClose();
      }

      return iRet;
    }

    //发送消息
    public int SendMsg(List<Object> objs, int iType)
    {

      if (m_bAlreadyClose)
      {
        return -1;
      }

      if (!m_bConnect)
      {
        return -1;
      }
      if (null == objs)
      {
        return -1;
      }
      if (objs.Count <= 0)
      {
        return -1;
      }

      int iRet = -3;
      // Each object is converted in list order and joined into a single buffer, so the whole list
      // goes out as one message of the given type.
      byte[] buf = XConvert.ToByte(objs[0]);

      List<byte> listByte = new List<byte>();

      listByte.AddRange(buf);

      int iCount = objs.Count;
      for (int i = 1; i < iCount; i++)
      {
        listByte.AddRange(XConvert.ToByte(objs[i]));
      }

      byte[] gongYongBt = listByte.ToArray();

      // 逻辑打包
      m_logicData.Pack(gongYongBt, iType);
      byte[] dataBuf = gongYongBt;
      // 加密
      dataBuf = m_aesDec.Encrypt(dataBuf);
      // 数据打包
      try
      {
        byte[] srcBuf = m_data.Pack(dataBuf, m_aesDec.IsEnc());
        iRet = m_socket.Send(srcBuf, srcBuf.Length, 0);
      }
      catch (Exception e)
      {
        Debug.Log("exception 3");
        Debug.Log(e);
        ExceptClose();
      }

      return iRet;
    }

    // 获得消息
    public Decompression GetMsg()
    {
      // A full lock holds back every message; GetMsg then returns null, and the queue keeps them
      // until unlocked.
      if (m_isLock)
      {
        return null;
      }
      if (m_queMsg.Count <= 0)
      {
        return null;
      }

      int i = -1;
      if (m_lockType.Count > 0)
      {
        for (int j = 0; j < m_queMsg.Count; j++)
        {
          // With locked types, the first message of another type is taken, and locked ones keep
          // their place. With types [5,7,5] and type 5 locked, 7 is returned and [5,5] stays.
          if (!m_lockType.Contains((m_queMsg[j] as Decompression).iMsgType))
          {
            i = j;
            break;
          }
        }
      }
      else
      {
        i = 0;
      }

      if (i == -1)
      {
        return null;
      }

      Decompression decom = m_queMsg[i] as Decompression;
      m_queMsg.RemoveAt(i);
      return decom;
    }
    // 获得链接信息
    public SocketStatusInfo GetSocketStatus()
    {
      if (m_queSocketExp.Count <= 0)
      {
        return null;
      }

      // Removes one event per call, oldest first.
      return m_queSocketExp.Dequeue() as SocketStatusInfo;
    }

    // 外网重新连接
    public void ChangeConnect(string strHost, uint iPort, string strIntranetHost, uint iIntranetPort)
    {
      if (m_bConnect)
      {
        m_bConnect = false;
        m_receiveBuf = null;
        m_socket.Close();
        // Events from the old link are dropped so they are not read as news about the new one.
        m_queSocketExp.Clear();
      }

      // New instances of the same codec types replace the old ones, so any state they held is
      // dropped; each type needs a parameterless constructor.
      m_aesDec = (IAesDec)Activator.CreateInstance(m_aesDec.GetType());
      m_data = (IDataPack)Activator.CreateInstance(m_data.GetType());
      m_logicData = (ILogicDataPack)Activator.CreateInstance(m_logicData.GetType());
      
      // 设置内网代理

      // An empty intranet host makes the new server the proxy's target.
      m_strIp = strHost;
      m_iPort = iPort;
      SetProxyServerInfo(m_lisProxyIp, m_lisProxyPort, strIntranetHost, (int)iIntranetPort);
      // 重置代理初次连接状态  初次链接不走代理
      RestProxy();
      // RestProxy has cleared the proxy state, so this attempt goes direct and proxies are used
      // only if it fails.
      Connect(strHost, iPort, null);
    }

    // 为了接收UserLogin.SendMsg的3参数版
    public int SendMsg(List<Object> objs, int bType, string otherData)
    {
      // The extra data, timeout and replay arguments are ignored; this and the overloads below
      // only pass on to the two-argument sends.
      return SendMsg(objs, bType);
    }

    public int SendMsg(List<Object> objs, int bType, string otherData, int iTimeout, int iReplayTime)
    {
      return SendMsg(objs, bType);
    }

    // 为了接收UserLogin.SendMsg的3参数版
    public int SendMsg(Object obj, int bType, string otherData)
    {
      return SendMsg(obj, bType);
    }

    public int SendMsg(Object obj, int bType, string otherData,int iTimeOut,int iReplayTime)
    {
      return SendMsg(obj, bType);
    }

    public void LockMsg()
    {
      // The full lock and the type lock are separate; LockMsg clears the type list, and
      // LockMsgType lifts the full lock.
      m_isLock = true;
      m_lockType.Clear();
    }

    public void LockMsgType(List<int> msgTypes)
    {
      m_isLock = false;
      m_lockType.Clear();
      m_lockType.AddRange(msgTypes);
    }

    public void UnlockMsg()
    {
      m_isLock = false;
      m_lockType.Clear();
    }

    // 关闭服务连接
    public void Close()
    {
      try
      {
        m_bConnect = false;
        Debug.Log("close");
        // Sends return -1 from here until a connect succeeds and clears this flag.
        m_bAlreadyClose = true;
        m_receiveBuf = null;
        m_socket.Close();
      }
      catch (Exception e)
      {
        Debug.LogWarning(e);
      }
    }

    // 判断代理接收和目标接收 不是代理接收直接返回false
    private bool JudgeProxyReceive(byte[] buf)
    {

      // Acts only while the proxy handshake has not finished. A reply judged 1 or 0 is consumed
      // here; any other result returns false, and the buffer is handled as normal data.
      if (m_bEnabledProxy && m_proxy.GetConnectStatus() == 0)
      {
        int iIsSuccess = m_proxy.JudgeConnectInfoSuccess(buf);
        if (1 == iIsSuccess)
        {
          SocketStatusInfo statusInfo
              = new SocketStatusInfo(SocketStatusInfo.SOCKET_LINK_SUCCESS,
                          m_strCurProxyIp + ":" + m_iCurProxyPort.ToString()+",代理模式:"+m_bEnabledProxy.ToString());
          m_queSocketExp.Enqueue(statusInfo);
          // The same buffer is reused for the next read once the proxy reports that the target is
          // linked.
          m_socket.BeginReceive(buf, 0, buf.Length, SocketFlags.None,
              new AsyncCallback(ReceiveCallBack), buf);
          return true;

        }
        else if (0 == iIsSuccess)
        {
          SocketStatusInfo statusInfo
              = new SocketStatusInfo(SocketStatusInfo.SOCKET_NOT_LINK,
                          new SocketDetailInfo("代理连接目标失败,信息:"+m_strCurProxyIp+":"+ m_iCurProxyPort.ToString(), 0, ""));
            m_queSocketExp.Enqueue(statusInfo);
            return true;
        }
      }
      return false;
    }

    private void ExceptClose()
    {
      // Acts only while linked, so repeated send failures queue a single not-linked event.
      if (m_bConnect)
      {
        // Cleared so a later Connect links again.
        m_bConnect = false;
                SocketStatusInfo statusInfo = new SocketStatusInfo(SocketStatusInfo.SOCKET_NOT_LINK,
                            new SocketDetailInfo("异常关闭", 0, ""));
                m_queSocketExp.Enqueue(statusInfo);
        
        m_socket.Close();
        m_bAlreadyClose = true;
      }
    }

    public void ChangeConnect(string strUrl, string strBakURL)
    {
    }

    public bool Connect(string strUrl,string strBakUrl){
    
    return false;
    }
    public bool IsProxy()
    {
      return m_bEnabledProxy;
    }
    
    // 设置代理信息
    public void SetProxyServerInfo(List<string> lisProxyIp, List<uint> lisProxyPort, string aimIp, int aimPort)
    {
      m_lisProxyIp = lisProxyIp;
      m_lisProxyPort = lisProxyPort;
      // With no intranet host given, the proxy targets the server in m_strIp and m_iPort, so these
      // must be set first.
      if (null == aimIp || aimIp == "")
      {
        m_proxyAimIp = m_strIp;
        m_iProxyAimPort = m_iPort;
      }
      else
      {
        m_proxyAimIp = aimIp;
        m_iProxyAimPort = (uint)aimPort;
      }

    }

    public void RestProxy()
    {
      m_bEnabledProxy = false;
      m_iCurProxyIndex = -1;
      m_iStartProxyIndex = -1;
      m_strCurProxyIp = "";
      m_iCurProxyPort = 0;

      // A normal-state event is queued at each reset, so a caller can see that proxy mode has
      // ended.
      SocketStatusInfo statusInfo = new SocketStatusInfo(SocketStatusInfo.SOCKET_NORMAL, m_strIp + ":" + m_iPort.ToString());
      m_queSocketExp.Enqueue(statusInfo);
    }
    // 移除当前链接的异步回调
    private void RemoveReceiveCallBack(IAsyncResult ar)
    {
    }

    // 获得一个代理  没有代理或者 代理永远链接不上
    private bool GetProxy()
    {
      //没有代理设置
      if (null == m_lisProxyIp || m_lisProxyIp.Count <= 0)
      {
        // No proxies are set, so a failed direct link is final.
        return false;
      }

      m_bEnabledProxy = true;

      // 如果是第一次获取
      if (m_iStartProxyIndex == -1)
      {
        // 随机取一个代理
        m_iStartProxyIndex = new System.Random().Next(0, m_lisProxyIp.Count);
        // The first choice is random, and this index also marks where the rotation stops.
        m_iCurProxyIndex = m_iStartProxyIndex;
        m_strCurProxyIp = m_lisProxyIp[m_iCurProxyIndex];
        m_iCurProxyPort = m_lisProxyPort[m_iCurProxyIndex];
        SocketStatusInfo proxyInfo = new SocketStatusInfo(SocketStatusInfo.SOCKET_PROXY,
                    m_strCurProxyIp + ":" + m_iCurProxyPort.ToString());
        m_queSocketExp.Enqueue(proxyInfo);
        
        return true;
      }
      else
      {

        // 获取下一个端口
        m_iCurProxyIndex++;
        // 超出上线 重置
        if (m_iCurProxyIndex >= m_lisProxyIp.Count)
        {
          m_iCurProxyIndex = 0;
        }
        // 回到开始的时候 表示所有ip都遍历完成
        if (m_iCurProxyIndex == m_iStartProxyIndex)
        {

          // Back at the start, so every proxy has been tried once. With 3 proxies and start 1, the
          // order is 1, 2, 0 and then this stop.
          return false;
        }
        m_strCurProxyIp = m_lisProxyIp[m_iCurProxyIndex];
        m_iCurProxyPort = m_lisProxyPort[m_iCurProxyIndex];
        return true;
      }
    }
  }


/// <summary>
/// Opens a TcpClient with a time limit. The event, result flag and caught exception are static, so
/// Connect resets them before each attempt and reads them after the wait.
/// </summary>
class CAsyncTcpClient
{
  private const string TAG = "CAsyncTcpClient ";

  private static bool m_bConnectOk = false;
  private static ManualResetEvent m_sTimeEvent = new ManualResetEvent(false);
  private static System.Exception m_sExceptCatched = null;

  private static IGetIpType m_sGetIpType = null;

  public static TcpClient Connect(string host, int port, int timeoutMSec)
  {
    m_sTimeEvent.Reset();
    m_sExceptCatched = null;
    AddressFamily af = AddressFamily.InterNetwork;
    if (null != m_sGetIpType)
    {
      m_sGetIpType.GetIPType(host, port.ToString(), out host, out af);
    }

    TcpClient client = new TcpClient(af);
    client.BeginConnect(host, port, ConnectCallback, client);

    // Signalled in time: on success the client is returned, and otherwise the exception caught by
    // the callback is thrown.
    if (m_sTimeEvent.WaitOne(timeoutMSec, false))
    {
      if (m_bConnectOk)
        return client;
      else
        throw m_sExceptCatched;
    }
    // No callback arrived within timeoutMSec, so the client is closed and a timeout is thrown.
    client.Close();
    throw new TimeoutException("Connection TimeOut");
  }
  public static void SetIGetIpType(IGetIpType ipType)
  {
    m_sGetIpType = ipType; 
  }
  private static void ConnectCallback(IAsyncResult asyncresult)
  {
    try
    {
      // Cleared first so a failed EndConnect leaves the result false, while finally always wakes
      // the waiting call.
      m_bConnectOk = false;
      TcpClient client = asyncresult.AsyncState as TcpClient;
      if (client.Client != null)
      {
        client.EndConnect(asyncresult);
        m_bConnectOk = true;
      }
    }
    catch (Exception e)
    {
      m_bConnectOk = false;
      m_sExceptCatched = e;
    }
    finally
    {
      m_sTimeEvent.Set();
    }
  }
}
}
