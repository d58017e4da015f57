/*
 * Sends the JJ-style authentication request, built from GDUtil.globalParams, and an empty
 * keep-alive, each through DispatcherUtil on the key the caller gives.
 */
using New.PokerCommon.Model.Msg;
using New.PokerCommon.Util;

namespace New.PokerCommon.BaseBusiness
{
    public class JJBaseSendMsg
    {
        /// <summary>
        /// 发送身份认证请求
        /// </summary>
        public static void SendAuthenReq(string sKey)
        {
            UnityEngine.Debug.Log("authen req");
            JJAuthenReqDef authenReq = new JJAuthenReqDef();
            // Unlike BaseSendMsg, the IDs are assigned as they are, with no network byte-order
            // conversion.
            authenReq.iUserID = GDUtil.globalParams.m_iUserId;
            authenReq.iServerID = GDUtil.globalParams.m_iServerId;
            authenReq.szUserToken = GDUtil.globalParams.m_strUserToken;
            authenReq.szVersionNum = GDUtil.globalParams.m_strVersionNum;
            authenReq.cNetFlag = 0;
            authenReq.cVipType = 0;
            authenReq.cLoginType = (byte)GDUtil.globalParams.m_iLoginType;
            authenReq.cNowVerType = (byte)GDUtil.globalParams.m_iNowVerType;
            DispatcherUtil.SendMsg((int)CommandMsgType.MSG_CS_CONNECT_AUTHENTICATION_REQ, authenReq, sKey);
        }

        public static void SendKeepAlive(string sKey)
        {
            JJCommonKeepAliveMsgDef keepAlive = new JJCommonKeepAliveMsgDef();
            // The keep-alive body is a freshly created JJCommonKeepAliveMsgDef with no fields set.
            DispatcherUtil.SendMsg((int)CommandMsgType.MSG_C2C_KEEPALIVE, keepAlive,sKey);
        }
    }
}
