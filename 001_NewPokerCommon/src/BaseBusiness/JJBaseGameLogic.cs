/*
 * Turns base server replies into shared global state and inside messages for the rest of the
 * client. HandleNetMsg routes three command types. The authentication reply fills GDUtil.myPlay
 * and GDUtil.tableItem, then announces success or a user-facing error text. The kick-out reply is
 * relayed as its text plus result code. The server-number reply yields a game server address that
 * is stored in GDUtil.globalParams and used to redirect the main dispatcher and, if one exists,
 * the bulletin dispatcher. Every handler is virtual, so a game can override any step.
 */
using UnityEngine;
using New.PokerCommon.Model.Msg;
using New.PokerUtil;
using New.PokerCommon.Util;
using New.PokerCommon.Model.GlobalData;
using New.PokerCommon.MsgIntercept.Interface;

namespace New.PokerCommon.BaseBusiness
{
    /// <summary>
    /// 基本消息逻辑。
    /// </summary>
    public class JJBaseGameLogic : IGameLogicCommand
    {
        /// <summary>
        /// Names of the inside messages this class raises through InsideMsgUtil; listeners have to
        /// match these exact strings.
        /// </summary>
        public const string LOGIN_AUTHENTICATION_ERROR = "loginAuthencationError";
        public const string LOGIN_AUTHENTICATION_SUCCESS = "loginAuthencationSuccess";
        public const string LOGIN_AUTHENTICATION_ERROR_DETAIL = "loginAuthencationErrorDetail";
        public const string LOGIN_CLIP_ROOM = "loginClipRoom";
        public const string KICK_OUT_SERVER_MSG_COMMAND = "kickOutServrMsgCommand";

        public const string NOT_CENTER_SERVER_NUM = "notCenterServerNum";

        public JJBaseGameLogic()
        {
        }

        /// <summary>
        /// Logs every incoming type, then ignores any type other than the three below. iLen is
        /// passed on but the handlers here decode from pMsg alone.
        /// </summary>
        public virtual void HandleNetMsg(int bMsgType, byte[] pMsg, int iLen, string strSocketDispatcherKey)
        {
            Debug.Log("iMsgType:" + bMsgType);
            switch (bMsgType)
            {
                case (int)CommandMsgType.MSG_CS_CONNECT_AUTHENTICATION_RE:
                    HandleAuthenRes(pMsg, iLen);
                    break;
                case (int)CommandMsgType.MSG_C_KICK_OUT_SERVER:
                    HandleKickOutServerMsg(pMsg, iLen);
                    break;
                case (int)CommandMsgType.MSG_SC_SEVERNUM_RE:
                    HandleMiddleServerNumRes(pMsg, iLen);
                    break;
            }
        }

        public virtual void HandleAuthenRes(byte[] pMsg, int iLen)
        {
            JJAuthenResDef authenRes = XConvert.ToObject<JJAuthenResDef>(pMsg);

            // The user ID and table limits are written before the error code is checked, so they
            // change even when authentication fails.
            FactoryPlayerNode myPlay = GDUtil.myPlay;
            myPlay.m_iUserID = authenRes.iUserID;

            FactoryTableItem tableItem = GDUtil.tableItem;
            tableItem.m_iMinPoint = authenRes.iMinPoint;
            tableItem.m_iMaxPoint = authenRes.iMaxPoint;
            tableItem.m_iBasePoint = authenRes.iBasePoint;
            tableItem.m_iMinTime = authenRes.iMinTime;
            tableItem.m_iMaxTime = authenRes.iMaxTime;
            tableItem.m_iServerID = authenRes.iPlayServerID;
            tableItem.m_iCenterServerID = authenRes.iCenterServerID;

            tableItem.m_iGameType = authenRes.iGameID;

            tableItem.m_iServerTime = authenRes.iServerTime;

            Debug.Log("result:"+authenRes.cError.ToString());

            // Success raises a message with a null payload. Each known error raises
            // LOGIN_AUTHENTICATION_ERROR with an object array holding the display text and the raw
            // error byte, so listeners can show the text or branch on the code.
            switch (authenRes.cError)
            {
                case (byte)E_AUTHEN_ERROR_CODE.AUTHEN_SUCCESS:
                    InsideMsgUtil.SendInsideMsg(LOGIN_AUTHENTICATION_SUCCESS, null);
                    break;
                case (byte)E_AUTHEN_ERROR_CODE.AUTHEN_ERROR_FULL:
                    InsideMsgUtil.SendInsideMsg(LOGIN_AUTHENTICATION_ERROR, new object[] { "房间已满员，请选择其他房间!", authenRes.cError });
                    break;
                case (byte)E_AUTHEN_ERROR_CODE.AUTHEN_ERROR_FREQUENCY:
                    InsideMsgUtil.SendInsideMsg(LOGIN_AUTHENTICATION_ERROR, new object[] { "操作频繁，请稍后再试!", authenRes.cError });
                    break;
                case (byte)E_AUTHEN_ERROR_CODE.AUTHEN_ERROR_APPROVE:
                    InsideMsgUtil.SendInsideMsg(LOGIN_AUTHENTICATION_ERROR, new object[] { "认证失败，请退出大厅后再登入", authenRes.cError });
                    break;
                case (byte)E_AUTHEN_ERROR_CODE.AUTHEN_ERROR_NO_RAND_KEY:
                    InsideMsgUtil.SendInsideMsg(LOGIN_AUTHENTICATION_ERROR, new object[] { "没有此用户，如有问题，请联系客服!", authenRes.cError });
                    break;
                case (byte)E_AUTHEN_ERROR_CODE.AUTHEN_ERROR_ACCOUNT_MIN:
                    InsideMsgUtil.SendInsideMsg(LOGIN_AUTHENTICATION_ERROR, new object[] { "金币不足,无法进入游戏!", authenRes.cError });
                    break;
                case (byte)E_AUTHEN_ERROR_CODE.AUTHEN_ERROR_VERSION:
                    InsideMsgUtil.SendInsideMsg(LOGIN_AUTHENTICATION_ERROR, new object[] { "游戏版本过低，请重装之后\n再进入游戏!", authenRes.cError });
                    break;
                case (byte)E_AUTHEN_ERROR_CODE.AUTHEN_ERROR_CLOSE:
                    InsideMsgUtil.SendInsideMsg(LOGIN_AUTHENTICATION_ERROR, new object[] { "游戏正在维护中，请稍后再进!", authenRes.cError });
                    break;
                case (byte)E_AUTHEN_ERROR_CODE.AUTHEN_ERROR_MAX_COIN:
                    InsideMsgUtil.SendInsideMsg(LOGIN_AUTHENTICATION_ERROR, new object[] { "您的金币已超过系统最大值\n请联系客服！", authenRes.cError });
                    break;
                case (byte)E_AUTHEN_ERROR_CODE.AUTHEN_ERROR_ROOM_CLOSE:
                    InsideMsgUtil.SendInsideMsg(LOGIN_AUTHENTICATION_ERROR, new object[] { "房间已被关闭!", authenRes.cError });
                    break;
                case (byte)E_AUTHEN_ERROR_CODE.AUTHEN_ERROR_IN_PROVIDENT_FUND:
                    InsideMsgUtil.SendInsideMsg(LOGIN_AUTHENTICATION_ERROR, new object[] { "拖欠钱柜金币!", authenRes.cError });
                    break;
                case (byte)E_AUTHEN_ERROR_CODE.AUTHEN_ERROR_TRIPLE_LOGIN:
                    InsideMsgUtil.SendInsideMsg(LOGIN_AUTHENTICATION_ERROR, new object[] { "您的帐号在别处登陆\n请重新登录大厅!", authenRes.cError });
                    break;
                case (byte)E_AUTHEN_ERROR_CODE.AUTHEN_ERROR_ALREADY_IN_GAME:
                    InsideMsgUtil.SendInsideMsg(LOGIN_AUTHENTICATION_ERROR, new object[] { "帐号卡在游戏中,请重新登录", authenRes.cError });
                    // Only this case also raises LOGIN_CLIP_ROOM, carrying the center server ID
                    // and then the play server ID, both just copied from the reply.
                    InsideMsgUtil.SendInsideMsg(LOGIN_CLIP_ROOM, new int[] { tableItem.m_iCenterServerID, tableItem.m_iServerID });
                    break;
                case (byte)E_AUTHEN_ERROR_CODE.AUTHEN_ERROR_SOCKET_RECORDNOTSAME:
                    InsideMsgUtil.SendInsideMsg(LOGIN_AUTHENTICATION_ERROR, new object[] { "此帐号已在另一个地方登入了!!", authenRes.cError });
                    break;

                case (byte)E_AUTHEN_ERROR_CODE.AUTHEN_ERROR_ACCOUNT_FREEZE:
                    InsideMsgUtil.SendInsideMsg(LOGIN_AUTHENTICATION_ERROR, new object[] { "您的帐号已被禁用,如有问题请联系客服!", authenRes.cError });
                    break;

                case (byte)E_AUTHEN_ERROR_CODE.AUTHEN_ERROR_COIN_OVERTOP:
                    InsideMsgUtil.SendInsideMsg(LOGIN_AUTHENTICATION_ERROR, new object[] { "您的金币已超过系统最大值\n请联系客服！", authenRes.cError });
                    break;

                // Unknown codes still produce an error message, with the number appended to a
                // generic failure text; for example, code 99 yields that text ending in 99.
                default:
                    InsideMsgUtil.SendInsideMsg(LOGIN_AUTHENTICATION_ERROR, new object[] { "认证失败,错误编号:" + authenRes.cError + "！", authenRes.cError });
                    break;
            }

            // Every non-success code therefore raises at least two inside messages in order: the
            // text message first, then this one with the bare code. The already-in-game case
            // raises three.
            if (authenRes.cError != (byte)E_AUTHEN_ERROR_CODE.AUTHEN_SUCCESS)
            {
                InsideMsgUtil.SendInsideMsg(LOGIN_AUTHENTICATION_ERROR_DETAIL, authenRes.cError);
            }
        }

        public virtual void HandleKickOutServerMsg(byte[] pMsg, int iLen)
        {
            // The payload is the server's error text followed by its result code.
            JJCommonClientResDef res = XConvert.ToObject<JJCommonClientResDef>(pMsg);

            InsideMsgUtil.SendInsideMsg(KICK_OUT_SERVER_MSG_COMMAND, new object[] { res.strErrorMsg, res.iResult });
        }

        public virtual void HandleMiddleServerNumRes(byte[] pMsg, int iLen)
        {
            // iOffset is passed by reference, so reading the header leaves it pointing at the
            // bytes that follow.
            int iOffset = 0;

            JJCenterServerResDef serverRes = XConvert.ToObject<JJCenterServerResDef>(pMsg, ref iOffset);

            // A count of zero or less means no server was offered, which is signalled with a null
            // payload.
            if (serverRes.iNum <= 0)
            {
                InsideMsgUtil.SendInsideMsg(NOT_CENTER_SERVER_NUM, null);
            }
            else
            {
                UnpackMiddleServerNum(pMsg, serverRes.iNum, ref iOffset);
            }
        }

        private void UnpackMiddleServerNum(byte[] pMsg, int iMiddleNum, ref int iOffset)
        {
            FactoryGlobalParams globalParams = GDUtil.globalParams;

            Debug.Log("middleNum:" + iMiddleNum);
            // One JJClientServerInfoDef is read from the current offset whatever iMiddleNum is;
            // the count appears here only in the log line.
            JJClientServerInfoDef info = XConvert.ToObject<JJClientServerInfoDef>(pMsg, ref iOffset);

            string strIP = info.cServerIpOne.ToString() + "." + info.cServerIpTwo.ToString()
                + "." + info.cServerIpThree.ToString() + "." + info.cServerIpFour.ToString();

            string strIntranetIP = info.cIntranetServerIpOne.ToString() + "." + info.cIntranetServerIpTwo.ToString()
                + "." + info.cIntranetServerIpThree.ToString() + "." + info.cIntranetServerIpFour.ToString();

            // Ports are cast to ushort, keeping the low 16 bits of each value.
            globalParams.SetOnlyGameInfo(strIP, (ushort)info.iPort, strIntranetIP, (ushort)info.iPort2);

            // These logs read back from globalParams, so they show what SetOnlyGameInfo stored.
            Debug.Log("ip:" + globalParams.m_strIP + " port:" + globalParams.m_iPort);
            Debug.Log("intranetIp:" + globalParams.m_strIntranetIP + " intranetPort:" + globalParams.m_iIntranetPort);

            // The main dispatcher is redirected to the public and intranet endpoints just stored.
            DispatcherUtil.GetDispatcher(globalParams.m_strKey).ChangeConnect(globalParams.m_strIP, globalParams.m_iPort,
                globalParams.m_strIntranetIP, globalParams.m_iIntranetPort);

            // The bulletin dispatcher is redirected only if one is registered under its key. It
            // reuses the same hosts but its own bulletin ports, which this method does not set.
            if (DispatcherUtil.GetDispatcher(globalParams.m_strBullKey) != null)
            {
                DispatcherUtil.GetDispatcher(globalParams.m_strBullKey).ChangeConnect(globalParams.m_strIP, globalParams.m_iBullPort,
                    globalParams.m_strIntranetIP, globalParams.m_iIntranetBullPort);
            }
        }

        /// <summary>
        /// No-op here; subclasses override it to react to inside messages.
        /// </summary>
        public virtual void HandleInsideMsg(string strMsgType, object msgContent)
        {
            
        }

        /// <summary>
        /// No-op here; subclasses override it to act on the 50 ms tick.
        /// </summary>
        public virtual void UpdateFiftyMs() { }
    }
}
