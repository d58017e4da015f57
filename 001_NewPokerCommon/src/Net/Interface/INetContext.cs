/*
 * Plain data holders passed between the networking layers: a decoded message with its type and
 * length, a socket status event tagged by one of the SocketStatusInfo string constants with an
 * arbitrary payload, a per-stage log entry for a socket request, and raw error bytes tagged with a
 * request type. Every constructor only assigns its arguments to fields, with no checks and no
 * copies.
 */
using System;

namespace New.PokerCommon.Net.Interface
{
    
    public class Decompression
    {
        public int iMsgType;
        public byte[] pMsg;
        public int iLen;

        /// <summary>
        /// iLen is stored as passed and is never checked against pMsg.Length.
        /// </summary>
        public Decompression(int iMsgType, byte[] pMsg, int iLen)
        {
            this.iMsgType = iMsgType;
            this.pMsg = pMsg;
            this.iLen = iLen;
        }
    }

    public class SocketStatusInfo
    {
        public const String SOCKET_NOT_LINK       = "socketNotLink";
        public const String SOCKET_LINK_SUCCESS   = "socketLinkSuccess";
        public const String SOCKET_ERROR               = "socketError";        //在http sokcet两种模式的时候 区分访问过程的错误
        public const String SUCCESS_D_PLUS         = "successDPlus";
        public const String SOCKET_PROXY  = "socketProxy";
        public const String SOCKET_NORMAL = "socketNormal";                 // Socket下，接收与发送消息

        /// <summary>
        /// Expected to hold one of the constants above, but nothing restricts it to them; the type
        /// of m_content depends on that kind and is left to the receiver to cast.
        /// </summary>
        public String m_strMsgType;
        public Object m_content;

        public SocketStatusInfo(String strMsgType, Object content)
        {
            m_strMsgType = strMsgType;
            m_content = content;
        }
    }

    //Socket请求不同阶段的日志详情
    public class SocketDetailInfo
    {
        //错误类型 0 http ip不能链接   1 Socket 请求中           2.请求成功并解码到错误信息
        public  string errorContent = "";

        public int reqType = 0;

        public string reqHttpStatus = "";
        
        public SocketDetailInfo(String content,int reqType,string reqHttpStatus)
        {
            this.errorContent = content;
            this.reqType = reqType;
            this.reqHttpStatus = reqHttpStatus;
        }
    }

    public class BaseErrorInfo
    {
        /// <summary>
        /// Tag string for this kind of error, in the same string style as the SocketStatusInfo
        /// constants.
        /// </summary>
        public const String BASE_ERROR_INFO  = "baseErrorInfo";
        
        public byte[] data;
        public int reqType = 0;

        public BaseErrorInfo(byte[] data, int reqType)
        {
            this.data = data;
            this.reqType = reqType;
        }

    }
}
