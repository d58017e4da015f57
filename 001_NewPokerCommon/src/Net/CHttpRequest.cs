/*
 * Wraps one HTTP request made through CSimpleHttp. The constructor joins the URL, message and
 * extra data into the request string, and Send starts an asynchronous visit and records the send
 * time. The caller then polls IsLoaded and IsTimeOut. IsLoaded sends again on error while retries
 * remain, and ReSend switches once to the backup URL. GetResMsg, GetResBytes and GetError read
 * from the current CSimpleHttp, or fall back once it is gone.
 */
using System;
using New.PokerUtil;
using UnityEngine;

namespace New.PokerCommon.Net
{
  public class CHttpRequest
  {

    protected long m_iReqID;
    /// <summary>
    /// Plain concatenation of URL, message and extra data, with no separator added; ReSend rebuilds
    /// it with the backup URL in front.
    /// </summary>
    protected string m_strReqMsg;

    protected CSimpleHttp m_cSimpleHttp;
    protected int m_iSendTime;
    protected int m_iTimeOut;
    protected string m_strError;
    protected string m_strURL;
    protected string m_strURL2;
    protected string m_strMsg;
    protected int m_iMsgType;
    protected string m_otherData;
    protected byte[] m_sResBytes;

    // Dplus后代理服务地址
    protected string m_sDplusIP;
    /// 最大请求重发次数
    public int m_iTryConnectMaxCount = 5;

    /// 当前重试次数
    protected int m_iAlreadyTryConnect = 0;
    private bool m_bRetry = false;
    public CHttpRequest(string url, string url2, string msg, long lRequestID,
              int iMsgType, string otherData, int iDelayMaxTime, int iTryConnectMaxCount, string dplusip)
    {
      m_strURL = url;
      m_strURL2 = url2;
      m_strMsg = msg;
      m_iReqID = lRequestID;
      m_iMsgType = iMsgType;
      m_otherData = otherData;
      m_iTimeOut = iDelayMaxTime;
      m_iTryConnectMaxCount = iTryConnectMaxCount;

      m_iAlreadyTryConnect = 0;
      m_cSimpleHttp = null;
      m_bRetry = false;

      m_strReqMsg = url + msg + otherData;
      m_sDplusIP = dplusip;
    }

    public void Send()
    {
      m_cSimpleHttp = new CSimpleHttp();
      // The connect timeout is five more than the request's own timeout, so with 10 it is 15.
      m_cSimpleHttp.ConnectTimeOut = m_iTimeOut + 5;
      m_cSimpleHttp.Host = null;
      if (m_bRetry)
      {
        string host = "";
        int port = 0;
        string uripath = "";
        UrlUtil.ParseUrl(m_strURL, out host, out port, out uripath);
        m_cSimpleHttp.Host = host;
      }
      else
      {
        m_cSimpleHttp.DplusIP = m_sDplusIP;
      }
      m_cSimpleHttp.AsyncVisit(m_strReqMsg);
      // Cast to int, so the send time is cut to whole seconds: 100.7 is stored as 100.
      m_iSendTime = (int)Time.realtimeSinceStartup;
      m_iAlreadyTryConnect++;
    }

    public void CancelRequest()
    {
      if (null != m_cSimpleHttp)
      {
        try
        {
          // After this the reference is dropped, so GetError falls back to the timeout text,
          // IsStarLoad and IsLoaded return false and GetResMsg returns an empty string.
          m_cSimpleHttp.CancelRequest();
        }
        catch (Exception ex)
        {
          Debug.Log(m_strReqMsg + ex.Message + " cancelled");
        }
        m_cSimpleHttp = null;

        m_strError = "request is timeout.";
      }
    }

    public bool IsStarLoad()
    {
      if (null != m_cSimpleHttp)
      {
        return true;
      }

      return false;
    }

    public bool IsLoaded()
    {
      if (null == m_cSimpleHttp)
        return false;

      if (!m_cSimpleHttp.isDone)
        return false;

      if (null != GetError())
      {
        Debug.Log("error: " + GetError());
        // The counter includes the first send and is never reset, so with a maximum of 5 it sends
        // at counts 1 to 6 and reports loaded on the error seen at count 6. ReSend's send adds to
        // the same count.
        if (m_iAlreadyTryConnect <= m_iTryConnectMaxCount)
        {
          Send();
          return false;
        }
      }
      return true;
    }


    public string GetResMsg()
    {
      if (null != m_cSimpleHttp)
        return m_cSimpleHttp.text;
      return "";
    }

    public byte[] GetResBytes()
    {
      // The copy is made once, on the first call that finds bytes, and later calls return that
      // copy even after a resend.
      if (null == m_sResBytes
       && null != m_cSimpleHttp
       && null != m_cSimpleHttp.bytes)
      {
        m_sResBytes = new byte[m_cSimpleHttp.bytes.Length];
        Array.Copy(m_cSimpleHttp.bytes, m_sResBytes, m_sResBytes.Length);
      }
      return m_sResBytes;
    }

    public int GetMsgType()
    {
      return m_iMsgType;
    }

    public long GetUniqueID()
    {
      return m_iReqID;
    }

    public int GetTimeOut()
    {
      return m_iTimeOut;
    }

    public string GetURL()
    {
      return m_strURL;
    }

    public string GetURL2()
    {
      return m_strURL2;
    }

    public string GetMsgContent()
    {
      return m_strMsg;
    }

    public long GetReqID()
    {
      return m_iReqID;
    }

    public string GetError()
    {
      if (null != m_cSimpleHttp)
      {
        return m_cSimpleHttp.error;
      }
      else
      {
        return m_strError;
      }
    }
    public bool IsTimeOut()
    {
      // A timeout of zero or less never expires. With timeout 10 and a send at 100.7 stored as
      // 100, the check is true from 110.0 on, so it can fire up to a second early.
      if (m_iTimeOut > 0 && (Time.realtimeSinceStartup - m_iSendTime) > m_iTimeOut)
      {
        Debug.Log("(log) " + m_iTimeOut + " " + m_iSendTime + " " + Time.realtimeSinceStartup);
        return true;
      }
      return false;
    }

    public void ReSend()
    {
      if (NeedReSend())
      {
        m_strReqMsg = m_strURL2 + m_strMsg + m_otherData;
        m_cSimpleHttp = null;
        // Set before Send, so the backup request goes to its own host with the main Host header.
        m_bRetry = true;
        Send();
      }
    }

    public bool NeedReSend()
    {
      // True only while a backup URL exists and it has not yet been used, so the backup is tried
      // at most once.
      return !System.String.IsNullOrEmpty(m_strURL2) && !m_bRetry;
    }
  }


}
