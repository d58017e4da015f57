/*
 * Turns binary server messages into updates of the shared player and table state and into named
 * internal messages for the rest of the client. HandleNetMsg picks a handler by message type. Each
 * handler parses the buffer with XConvert, converts multi-byte fields from network byte order, and
 * writes into the shared GDUtil.myPlay, GDUtil.tableItem and GDUtil.globalParams. It then posts
 * results through InsideMsgUtil.SendInsideMsg under the constant names declared below. Seats are
 * kept twice: m_ArrSPlayers is indexed by server seat and m_ArrCPlayers by client slot, linked
 * through DealPlayerDataUtil.SChangeC. A one-shot timer keeps a repeating network-speed test
 * going.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

namespace New.PokerCommon.BaseBusiness
{
    using global::System.Timers;
    using New.PokerCommon.Model.GlobalData;
    using New.PokerCommon.Model.Msg;
    using New.PokerUtil;
    using New.PokerCommon.Util;
    using New.PokerCommon.MsgIntercept.Interface;

    /// <summary>
    /// 游戏逻辑类
    /// </summary>
    public class BaseGameLogic : IGameLogicCommand
    {
        /// <summary>
        /// Names of the internal messages this class posts. Listeners match on these exact strings,
        /// so changing a value cuts off every listener using the old one. ERROR carries object[] {
        /// text, result code }, SUCCESS carries null, and ERROR_DETAIL carries the bare result
        /// code.
        /// </summary>
        public const string LOGIN_AUTHENTICATION_ERROR = "loginAuthencationError";
        public const string LOGIN_AUTHENTICATION_SUCCESS = "loginAuthencationSuccess";
        public const string LOGIN_AUTHENTICATION_ERROR_DETAIL = "loginAuthencationErrorDetail"; 

        /// <summary>
        /// Payload is int[] { center server id, server id }. It is posted only for
        /// LOGIN_ERR_POINT_CARD_ME, right after the matching error message.
        /// </summary>
        public const string LOGIN_CLIP_ROOM = "loginClipRoom";

        /// <summary>
        /// Payload is the client slot index in m_ArrCPlayers.
        /// </summary>
        public const string PLAYER_ADD = "playerAddCommand";

        public const string PLAYER_REMOVE = "playerRemoveCommand";

        /// <summary>
        /// Payload is the server seat (m_iTableNumExtra) of the player who was added. It is posted
        /// right after PLAYER_ADD for the same change.
        /// </summary>
        public const string PLAYER_ADD_SERVER = "playerAddServerCommand";


        /// <summary>
        /// Payload is the server seat the removed player held before the change.
        /// </summary>
        public const string PLAYER_REMOVE_SERVER = "playerRemoveServerCommand";


        /// <summary>
        /// Normally carries object[] { text, cType }. Kick type 12 also posts it once earlier with
        /// an empty string as payload.
        /// </summary>
        public const string KICK_OUT_SERVER_MSG_COMMAND = "kickOutServrMsgCommand";

        /// <summary>
        /// Posted with a null payload when the server-count response reports zero or fewer servers.
        /// No reconnect follows.
        /// </summary>
        public const string NOT_CENTER_SERVER_NUM = "notCenterServerNum";

        /// <summary>
        /// ERROR carries a display string and SUCCESS carries the server seat that was granted.
        /// </summary>
        public const string USER_SITDOWN_ERROR = "userSitDownError";

        public const string USER_SITDOWN_SUCCESS = "userSitDownSuccess";

        /// <summary>
        /// Payload is the server seat whose measured delay was just stored.
        /// </summary>
        public const string TEST_SPEED_REFUSE = "testSpeedRefuse";

        /// <summary>
        /// Payload is the server seat taken from the escape notice, cast to int.
        /// </summary>
        public const string ESCAPE_NOTICE_MSG = "escapeNoticeMsg";

        /// <summary>
        /// Becomes true once this player's own node has been filled from a player-info notice.
        /// After that, InitPlayInfo no longer overwrites the node from later notices.
        /// </summary>
        private bool m_bInitMyPlayData = false;

        /// <summary>
        /// One-shot 4000 ms timer. Start arms it, and 4 s later its Elapsed handler sends a new
        /// speed test. System.Timers.Timer raises Elapsed on a thread-pool thread, not on Unity's
        /// main thread.
        /// </summary>
        System.Timers.Timer m_testNetTimer = new System.Timers.Timer(4000);


        /// <summary>
        /// Setting Enabled to true starts the timer, and the Stop call that follows leaves it idle.
        /// It only runs after HandleTestNetRes calls Start. With AutoReset false, each Start gives
        /// exactly one Elapsed.
        /// </summary>
        public BaseGameLogic()
        {

            m_testNetTimer.AutoReset = false;
            m_testNetTimer.Enabled = true;
            m_testNetTimer.Elapsed += new ElapsedEventHandler(sendTestMsg);
            m_testNetTimer.Stop();
        }

        /// <summary>
        /// Entry point for every received message. It looks at bMsgType alone and passes the raw
        /// buffer to the matching virtual handler, so subclasses can override either this switch or
        /// a single handler. Unknown types fall to the empty default and are dropped.
        /// </summary>
        public virtual void HandleNetMsg(int bMsgType, byte[] pMsg, int iLen, string strSocketDispatcherKey)
        {


            switch (bMsgType)
            {
                case (int)MSG_TYPE.MSG_AUTHENTICATION_S2C:
                    {
                        HandleAuthenRes(pMsg, iLen);
                    }
                    break;

                case (int)MSG_TYPE.MSG_ESCAPE_NOTICE:
                    {
                        HandleEscapeNotice(pMsg, iLen);
                    }
                    break;

                case (int)MSG_TYPE.MSG_KICK_OUT_SERVER:
                    {
                        HandleKickOutServerMsg(pMsg, iLen);
                    }
                    break;

                case (int)MSG_TYPE.MSG_MIDDLE_SERVERNUM_RES:
                    {
                        HandleMiddleServerNumRes(pMsg, iLen);
                    }
                    break;

                case (int)MSG_TYPE.MSG_PLAYER_INFO_NOTICE:
                    {
                        HandlePlayerInfoNotice(pMsg, iLen);
                    }
                    break;

                case (int)MSG_TYPE.MSG_READY_NOTICE:
                    {
                        HandleReadyNotice(pMsg, iLen);
                    }
                    break;

                case (int)MSG_TYPE.MSG_SITDOWN_RES:
                    {
                        HandleSitdownRes(pMsg, iLen);
                    }
                    break;

                case (int)MSG_TYPE.MSG_TEST_SPEED_RES:
                    {
                        HandleTestNetRes(pMsg, iLen);
                    }
                    break;

                case (int)MSG_TYPE.MSG_USER_PROP_RES:
                    {
                        HandleUserPropInfoRes(pMsg, iLen);
                    }
                    break;
                //牛牛发言的消息
                case (int)MSG_TYPE.MSG_BULL_NONCE:
                    {
                        // The parsed notice is forwarded unchanged as BULL_MESSAGE on the main
                        // game key.
                        BullNotice msg = XConvert.ToObject<BullNotice>(pMsg);
                        Debug.Log("HandleGameLogic");
                        InsideMsgUtil.SendInsideMsg(BulletGameLogic.BULL_MESSAGE, msg, GDUtil.globalParams.m_strKey);
                    }
                    break;
                // Message types with no case here are ignored without logging.
                default:
                    {
                    }
                    break;

            }
        }
        /// <summary>
        /// Bounds check used before any indexing of m_ArrSPlayers by a server-supplied seat. It
        /// returns false when the array is null or the index lies outside 0..Length-1; for a 6-seat
        /// array, -1 and 6 are rejected and 0..5 accepted.
        /// </summary>
        private bool IsSeatIndex(int iTableNumExtra)
        {
            FactoryPlayerNode[] sPlayers = GDUtil.tableItem.m_ArrSPlayers;
            return sPlayers != null && iTableNumExtra >= 0 && iTableNumExtra < sPlayers.Length;
        }

        /// <summary>
        /// Reverses the four bytes of a 32-bit unsigned value, always and whatever the host's byte
        /// order. For 0x11223344, the four masked terms are 0x44000000, 0x00330000, 0x00002200 and
        /// 0x00000011, which sum to 0x44332211. It exists because IPAddress.HostToNetworkOrder has
        /// no uint overload; it is used for the two money halves.
        /// </summary>
        private uint HostToNetworkOrder(uint data)
        {
            uint lvalue = 0;
            lvalue += (data & 0x000000FF) << 24;
            lvalue += (data & 0x0000FF00) << 8;
            lvalue += (data & 0x00FF0000) >> 8;
            lvalue += (data & 0xFF000000) >> 24;
            return lvalue;
        }

        //认证消息
        public virtual void HandleAuthenRes(byte[] pMsg, int iLen)
        {
            // Parses the authentication reply and fills the local player (GDUtil.myPlay) and the
            // table settings (GDUtil.tableItem) from it. It then turns the result code into
            // success or error messages.
            AuthenResBaseDef tmpAuthenRes = XConvert.ToObject<AuthenResBaseDef>(pMsg);

            FactoryPlayerNode playNode = GDUtil.myPlay;

            // IPAddress.HostToNetworkOrder swaps bytes on little-endian hosts, which turns the
            // big-endian wire value into the host value. The single-byte c-prefixed fields are
            // copied as they are.
            playNode.m_iUserID = IPAddress.HostToNetworkOrder(tmpAuthenRes.PlayerInfo.iUserID);
            playNode.m_strNickName = tmpAuthenRes.PlayerInfo.szNickName;
            playNode.m_iVipType = tmpAuthenRes.PlayerInfo.cVipType;
            playNode.m_iIconNum = tmpAuthenRes.PlayerInfo.cIconNum;
            playNode.m_iSeeTableNumExtra = tmpAuthenRes.PlayerInfo.cSeeTableNumExtra;
            playNode.m_iIfReady = tmpAuthenRes.PlayerInfo.cIfReady;
            playNode.m_iAreaID = IPAddress.HostToNetworkOrder(tmpAuthenRes.PlayerInfo.iAreaID);
            playNode.m_strAreaName = tmpAuthenRes.PlayerInfo.szAreaName;
            playNode.m_iLoginType = tmpAuthenRes.PlayerInfo.cLoginType;
            playNode.m_iAmount = IPAddress.HostToNetworkOrder(tmpAuthenRes.PlayerInfo.iAmount);
            // Money arrives as two 32-bit halves. Each half is byte-swapped, the high half is
            // shifted left 32 bits and the low half is added. With a 64-bit m_iMoney, high 1 and
            // low 5 give 4294967301.
            playNode.m_iMoney = HostToNetworkOrder(tmpAuthenRes.PlayerInfo.iMoneyHigh);
            playNode.m_iMoney = (playNode.m_iMoney << 32) + HostToNetworkOrder(tmpAuthenRes.PlayerInfo.iMoneyLow);
            playNode.m_iTableNum = tmpAuthenRes.PlayerInfo.cTableNum;
            playNode.m_iTableNumExtra = tmpAuthenRes.PlayerInfo.cTableNumExtra;
            playNode.m_iWinNum = IPAddress.HostToNetworkOrder(tmpAuthenRes.PlayerInfo.iWinNum);
            playNode.m_iLostNum = IPAddress.HostToNetworkOrder(tmpAuthenRes.PlayerInfo.iLostNum);
            playNode.m_iIntegral = IPAddress.HostToNetworkOrder(tmpAuthenRes.PlayerInfo.iIntegral);
            playNode.m_iExpTime = IPAddress.HostToNetworkOrder(tmpAuthenRes.PlayerInfo.iExpTime);
            playNode.m_iBuffA0 = IPAddress.HostToNetworkOrder(tmpAuthenRes.PlayerInfo.iBuffA0);
            playNode.m_iBuffA1 = IPAddress.HostToNetworkOrder(tmpAuthenRes.PlayerInfo.iBuffA1);
            playNode.m_iBuffA2 = IPAddress.HostToNetworkOrder(tmpAuthenRes.PlayerInfo.iBuffA2);
            playNode.m_iBuffB0 = IPAddress.HostToNetworkOrder(tmpAuthenRes.PlayerInfo.iBuffB0);
            playNode.m_iBuffB1 = IPAddress.HostToNetworkOrder(tmpAuthenRes.PlayerInfo.iBuffB1);
            playNode.m_iBuffB2 = IPAddress.HostToNetworkOrder(tmpAuthenRes.PlayerInfo.iBuffB2);
            playNode.m_iBuyMonthNum = tmpAuthenRes.iBuyMonthNum;

            // Copies the first ten entries of each purchase array. Both arrays in the message and
            // both arrays on the node must hold at least ten elements, or this loop throws.
            for (int i = 0; i < 10; i++)
            {
                playNode.m_iBuyGoldNum[i] = tmpAuthenRes.iBuyGoldNum[i];
                playNode.m_iBuyRedGemNum[i] = tmpAuthenRes.iBuyRedGemNum[i];

            }

            FactoryTableItem tableItem = GDUtil.tableItem;

            tableItem.m_iMinPoint = IPAddress.HostToNetworkOrder(tmpAuthenRes.iMinPoint);
            tableItem.m_iMaxPoint = IPAddress.HostToNetworkOrder(tmpAuthenRes.iMaxPoint);
            tableItem.m_iBasePoint = IPAddress.HostToNetworkOrder(tmpAuthenRes.iBasePoint);
            tableItem.m_iMinTime = IPAddress.HostToNetworkOrder(tmpAuthenRes.iMinTime);
            tableItem.m_iMaxTime = IPAddress.HostToNetworkOrder(tmpAuthenRes.iMaxTime);
            tableItem.m_iServerID = tmpAuthenRes.iServerID;
            tableItem.m_iCenterServerID = tmpAuthenRes.iCenterServerID;
            tableItem.m_iGameType = tmpAuthenRes.iGameType;
            tableItem.m_iServerTime = IPAddress.HostToNetworkOrder(tmpAuthenRes.iServerTime);
            tableItem.m_iPropMaxNum = IPAddress.HostToNetworkOrder(tmpAuthenRes.iPropMaxNum);
            tableItem.m_iIfChoiceMultiple = IPAddress.HostToNetworkOrder(tmpAuthenRes.iIfChoiceMultiple);


            // Result codes map to fixed display texts. Only LOGIN_SUCCESS posts the success
            // message; every other code, including unlisted ones, posts
            // LOGIN_AUTHENTICATION_ERROR.
            Debug.Log("result:" + tmpAuthenRes.cResult);

            switch (tmpAuthenRes.cResult)
            {
                case (int)LOGIN_ERROR.LOGIN_SUCCESS: { InsideMsgUtil.SendInsideMsg(LOGIN_AUTHENTICATION_SUCCESS, null); } break;
                case (int)LOGIN_ERROR.LOGIN_ERR_ROOM_FULL: { InsideMsgUtil.SendInsideMsg(LOGIN_AUTHENTICATION_ERROR, new object[] { "房间已满员，请选择其他房间!", tmpAuthenRes.cResult }); } break;
                case (int)LOGIN_ERROR.LIGON_ERR_OPERATION: { InsideMsgUtil.SendInsideMsg(LOGIN_AUTHENTICATION_ERROR, new object[] { "操作频繁，请稍后再试!", tmpAuthenRes.cResult }); } break;
                case (int)LOGIN_ERROR.LOGIN_ERR_AUTHENTICATE: { InsideMsgUtil.SendInsideMsg(LOGIN_AUTHENTICATION_ERROR, new object[] { "认证失败，请退出大厅后再登入", tmpAuthenRes.cResult }); } break;
                case (int)LOGIN_ERROR.LOGIN_ERR_NO_USER: { InsideMsgUtil.SendInsideMsg(LOGIN_AUTHENTICATION_ERROR, new object[] { "没有此用户，如有问题，请联系客服!", tmpAuthenRes.cResult }); } break;
                case (int)LOGIN_ERROR.LOGIN_ERR_NO_MONEY: { InsideMsgUtil.SendInsideMsg(LOGIN_AUTHENTICATION_ERROR, new object[] { "金币不足,无法进入游戏!", tmpAuthenRes.cResult }); } break;
                case (int)LOGIN_ERROR.LOGIN_ERR_NO_VERSION: { InsideMsgUtil.SendInsideMsg(LOGIN_AUTHENTICATION_ERROR, new object[] { "游戏版本过低，请重装之后\n再进入游戏!", tmpAuthenRes.cResult }); } break;
                case (int)LOGIN_ERROR.LOGIN_ERR_MAINTIAN: { InsideMsgUtil.SendInsideMsg(LOGIN_AUTHENTICATION_ERROR, new object[] { "游戏正在维护中，请稍后再进!", tmpAuthenRes.cResult }); } break;
                case (int)LOGIN_ERROR.LOGIN_ERR_MAX_MONEY: { InsideMsgUtil.SendInsideMsg(LOGIN_AUTHENTICATION_ERROR, new object[] { "您的金币已超过系统最大值\n请联系客服！", tmpAuthenRes.cResult }); } break;
                case (int)LOGIN_ERROR.LOGIN_ERR_TABLECLOSE: { InsideMsgUtil.SendInsideMsg(LOGIN_AUTHENTICATION_ERROR, new object[] { "房间已被关闭!", tmpAuthenRes.cResult }); } break;
                case (int)LOGIN_ERROR.LOGIN_ERR_NO_CENTERMONEY: { InsideMsgUtil.SendInsideMsg(LOGIN_AUTHENTICATION_ERROR, new object[] { "拖欠钱柜金币!", tmpAuthenRes.cResult }); } break;
                case (int)LOGIN_ERROR.LOGIN_ERR_OTHERPLACE: { InsideMsgUtil.SendInsideMsg(LOGIN_AUTHENTICATION_ERROR, new object[] { "您的帐号在别处登陆\n请重新登录大厅!", tmpAuthenRes.cResult }); } break;
                // This code also posts LOGIN_CLIP_ROOM with the center server and server ids just
                // stored in tableItem, so listeners can act on the room the account is held in.
                case (int)LOGIN_ERROR.LOGIN_ERR_POINT_CARD_ME: { InsideMsgUtil.SendInsideMsg(LOGIN_AUTHENTICATION_ERROR, new object[] { "帐号卡在游戏中,请重新登录", tmpAuthenRes.cResult });
                InsideMsgUtil.SendInsideMsg(LOGIN_CLIP_ROOM,new int[]{tableItem.m_iCenterServerID,tableItem.m_iServerID}); } break;
                case (int)LOGIN_ERROR.LOGIN_ERR_PLAY_OTHERPLACE: { InsideMsgUtil.SendInsideMsg(LOGIN_AUTHENTICATION_ERROR, new object[] { "此帐号已在另一个地方登入了!!", tmpAuthenRes.cResult }); } break;
                case (int)LOGIN_ERROR.LOGIN_ERR_NOT_COMMON: { InsideMsgUtil.SendInsideMsg(LOGIN_AUTHENTICATION_ERROR, new object[] { "您的帐号已被禁用,如有问题请联系客服!", tmpAuthenRes.cResult }); } break;
                case (int)LOGIN_ERROR.LOGIN_ERR_FANSHUI_MAX_MONEY: { InsideMsgUtil.SendInsideMsg(LOGIN_AUTHENTICATION_ERROR, new object[] { "您的金币已超过系统最大值\n请联系客服！", tmpAuthenRes.cResult }); } break;
                // Unlisted codes still produce an error, with the numeric code built into the
                // text.
                default: { InsideMsgUtil.SendInsideMsg(LOGIN_AUTHENTICATION_ERROR, new object[] { "认证失败,错误编号:" + tmpAuthenRes.cResult + "！", tmpAuthenRes.cResult }); } break;
            }
            // Every failure additionally posts the bare result code under
            // LOGIN_AUTHENTICATION_ERROR_DETAIL, after the text message above.
            if (tmpAuthenRes.cResult != (int)LOGIN_ERROR.LOGIN_SUCCESS)
            {
                InsideMsgUtil.SendInsideMsg(LOGIN_AUTHENTICATION_ERROR_DETAIL, tmpAuthenRes.cResult);

            }
        }


        //退出通知
        public virtual void HandleEscapeNotice(byte[] pMsg, int iLen)
        {
            // Handles the server's notice that a player left. It removes that player from both
            // seat arrays and then announces the seat.
            EscapeNoticeDef tmpEscapeNotice = XConvert.ToObject<EscapeNoticeDef>(pMsg);

            tmpEscapeNotice.iUserID = IPAddress.HostToNetworkOrder(tmpEscapeNotice.iUserID);
            tmpEscapeNotice.iExpTime = IPAddress.HostToNetworkOrder(tmpEscapeNotice.iExpTime);

            FactoryPlayerNode[] cPlayers =  GDUtil.tableItem.m_ArrCPlayers;
            // Searches the client-slot array for the leaving user id. It skips empty slots and
            // stops at the first match, so at most one slot is cleared.
            for (int i = 0; i < cPlayers.Length; i++)
            {
                FactoryPlayerNode node = cPlayers[i];


                if (node==null) continue;
                if (node.m_iUserID == tmpEscapeNotice.iUserID)
                {
                    // PLAYER_REMOVE is posted with the client slot before that slot and the
                    // matching server seat are set to null. The server seat is cleared only when
                    // the node's seat is inside the array.
                    InsideMsgUtil.SendInsideMsg(PLAYER_REMOVE,  i);


                    if (IsSeatIndex(node.m_iTableNumExtra))
                    {
                        GDUtil.tableItem.m_ArrSPlayers[ node.m_iTableNumExtra] = null;
                    }
                    cPlayers[i] = null;
                    break;
                }

            }

            //发消息通知那个人退出游戏了
            InsideMsgUtil.SendInsideMsg(ESCAPE_NOTICE_MSG, (int)tmpEscapeNotice.cTableNumExtra);

        }

        //强制退出游戏
        public virtual void HandleKickOutServerMsg(byte[] pMsg, int iLen)
        {
            // Turns a forced-disconnect notice into a display text keyed by cType and posts it
            // with the raw type. Types 19 and any unlisted type append the numeric type to the
            // text.
            KickOutServerDef tmpKickOutMsg = XConvert.ToObject<KickOutServerDef>(pMsg);

            string msg = "";
            switch (tmpKickOutMsg.cType)
            {
                case 3:
                    msg = "您的金币不足,请回大厅充值!";
                  break;

                case 4:
                    msg = "您被管理员踢出!";
                    break;
                case 8:
                    msg = "您带的金币过多!";
                    break;
                case 9:
                    msg = "帐号异常!";
                    break;
                case 11:
                    msg = "上级代理被禁!";
                    break;
                // Type 12 posts KICK_OUT_SERVER_MSG_COMMAND twice. The first post has an
                // empty-string payload and the second, after the switch, has the usual object[]
                // payload. Listeners must accept both payload shapes.
                case 12:
                    {
                        msg = "您的帐号已在别处登录,请重新登陆大厅!";
                        InsideMsgUtil.SendInsideMsg(KICK_OUT_SERVER_MSG_COMMAND, "");

                    }
                    break;
                case 13:
                    msg = "您的帐号已在别处登录,请重新登陆大厅!";
                    break;
                case 19:
                    msg = "检测到您的网络不稳定，请重新登陆游戏" + " type:" + tmpKickOutMsg.cType;
                    break;
                case 21:
                    msg = "决赛已经结束,请等待决赛结果!";
                    break;
                case 22:
                    msg = "您已完成决赛局数,请于22：10后在比赛专区中查看您的名次!";
                    break;
                case 29:
                    msg = "您已经完成PK比赛的局数，请等待结果!";
                    break;
                default:
                    msg = "帐号异常!!!" + tmpKickOutMsg.cType;
                    break;
            }



            InsideMsgUtil.SendInsideMsg(KICK_OUT_SERVER_MSG_COMMAND, new object[] { msg, tmpKickOutMsg.cType });


        }

        //返回中心服务器数量
        public virtual void HandleMiddleServerNumRes(byte[] pMsg, int iLen)
        {

            // The offset is passed by ref so that the server record parsed next starts right after
            // this header.
            int iOffset = 0;
            MiddleSeverNumResDef tmpMiddleRes = XConvert.ToObject<MiddleSeverNumResDef>(pMsg, ref iOffset);
            // A count of zero or less ends processing with NOT_CENTER_SERVER_NUM and leaves the
            // current connections unchanged.
            if (tmpMiddleRes.iSeverNum <= 0)
            {
                InsideMsgUtil.SendInsideMsg(NOT_CENTER_SERVER_NUM, null);
                return;
            }

            UnpackMiddleServerNum(pMsg, tmpMiddleRes.iSeverNum, ref iOffset);

        }

        /// <summary>
        /// Reads one SeverInfoDef at iOffset and reconnects the game socket to the address it
        /// gives. iMiddleNum is only logged here.
        /// </summary>
        private void UnpackMiddleServerNum(byte[] pMsg, int iMiddleNum,ref int iOffset)
        {
            FactoryGlobalParams globalParams = GDUtil.globalParams;
            

            Debug.Log("middleNum:" + iMiddleNum);

            SeverInfoDef severInfoDef = XConvert.ToObject<SeverInfoDef>(pMsg, ref iOffset);

            //设置ip

            string ip = severInfoDef.cServerIpOne + "." + severInfoDef.cServerIpTwo + "." + severInfoDef.cServerIpThree + "." + severInfoDef.cServerIpFour;

            string intranetIP = severInfoDef.cIntranetServerIpOne + "." + severInfoDef.cIntranetServerIpTwo + "." + severInfoDef.cIntranetServerIpThree + "." + severInfoDef.cIntranetServerIpFour;

            // The address and port passed to ChangeConnect below are read back from globalParams
            // after this call, not taken from the parsed record directly.
            globalParams.SetOnlyGameInfo(ip, severInfoDef.sServerPort,intranetIP,severInfoDef.sIntranetServerPort);


           

            Debug.Log("ip:"+globalParams.m_strIP+" port:"+globalParams.m_iPort);

            Debug.Log("intranetIp:" + globalParams.m_strIntranetIP + " intranetPort:" + globalParams.m_iIntranetPort);

           
            //修改游戏连接，这里不要主线程
            DispatcherUtil.GetDispatcher(globalParams.m_strKey).ChangeConnect(globalParams.m_strIP, globalParams.m_iPort,globalParams.m_strIntranetIP,globalParams.m_iIntranetPort);


            // The second dispatcher is reconnected only if one exists for m_strBullKey. It uses
            // the same two addresses but the bull ports kept in globalParams.
            if (DispatcherUtil.GetDispatcher(globalParams.m_strBullKey)!=null)
            {
                DispatcherUtil.GetDispatcher(globalParams.m_strBullKey).ChangeConnect(globalParams.m_strIP, globalParams.m_iBullPort, globalParams.m_strIntranetIP, globalParams.m_iIntranetBullPort);
            }


        }


        //玩家信息通知
        public virtual void HandlePlayerInfoNotice(byte[] pMsg, int iLen)
        {
            // Rebuilds the table's seats from a full player list. It then compares client slots
            // before and after to post add and remove messages.
            Debug.Log("HandlePlayerInfoNotice");

            // After the shared header is read, iOffset points at the first of cPlayerNum player
            // records that UnPackPlayerInfo reads in sequence.
            int iOffset = 0;

            //解析公共部分
            PlayerInfoNoticeDef tmpInfoNotice = XConvert.ToObject<PlayerInfoNoticeDef>(pMsg, ref iOffset);

            //解析其它玩家信息
            var playerInfos = this.UnPackPlayerInfo(pMsg, tmpInfoNotice.cPlayerNum, ref iOffset);

            //保存之前玩家数量
            int[] beforeUserIds = new int[GDUtil.tableItem.GetMaxPlayerNum()];
            // A user id of 0 in these snapshots marks an empty slot. Both id arrays are indexed by
            // client slot, so the comparison below works per on-screen position.
            int[] afterUserIds = new int[GDUtil.tableItem.GetMaxPlayerNum()];

            int[] beforeTableExtras = new int[GDUtil.tableItem.GetMaxPlayerNum()];
            int[] afterTableExtras = new int[GDUtil.tableItem.GetMaxPlayerNum()];



            //玩家数量
            GDUtil.tableItem.m_iPlayerNum = tmpInfoNotice.cPlayerNum;

            //保存之前玩家逻辑位置
            for (int i = 0; i < GDUtil.tableItem.m_ArrCPlayers.Length; i++)
            {
                if (GDUtil.tableItem.m_ArrCPlayers[i] != null)
                {
                    beforeUserIds[i] = GDUtil.tableItem.m_ArrCPlayers[i].m_iUserID;
                    beforeTableExtras[i] = GDUtil.tableItem.m_ArrCPlayers[i].m_iTableNumExtra;

                }
            }



            // Records whose seat is outside m_ArrSPlayers are skipped before any array access.
            for (int i = 0; i < playerInfos.Count; i++)
            {
                PlayerInfoResExtraDef playerInfo = playerInfos[i];

                if (!IsSeatIndex(playerInfo.cTableNumExtra))
                {
                    continue;
                }

                //过滤自己
                if (playerInfo.iUserID == GDUtil.globalParams.m_iUserId )
                {
                    GDUtil.tableItem.m_ArrSPlayers[playerInfo.cTableNumExtra] = GDUtil.myPlay;


                }
                else
                {

                    // A new node of the game-specific type from GDUtil.getPlayerType() is created
                    // only when the seat is empty or held by a different user. Otherwise the
                    // existing node is kept, and InitPlayInfo then leaves it unchanged.
                    if ((GDUtil.tableItem.m_ArrSPlayers[playerInfo.cTableNumExtra] == null )|| GDUtil.tableItem.m_ArrSPlayers[playerInfo.cTableNumExtra].m_iUserID != playerInfo.iUserID)
                    {
                        GDUtil.tableItem.m_ArrSPlayers[playerInfo.cTableNumExtra] = (FactoryPlayerNode)Activator.CreateInstance(GDUtil.getPlayerType());
                    }
                }


                this.InitPlayInfo(GDUtil.tableItem.m_ArrSPlayers[playerInfo.cTableNumExtra], playerInfo);



            }

            //根据自己位置得到物理位置

            for (int i = 0; i < GDUtil.tableItem.m_ArrSPlayers.Length; i++)
            {



                // Each server seat i, including null ones, is copied into the client slot that
                // SChangeC(i) returns. This must run after all server seats are updated, or the
                // client view would mix old and new occupants.
                GDUtil.tableItem.m_ArrCPlayers[DealPlayerDataUtil.SChangeC(i)] = GDUtil.tableItem.m_ArrSPlayers[i];

            }




            // Snapshots the remapped client slots for comparison with the snapshot taken before
            // the update.
            for (int i = 0; i < GDUtil.tableItem.m_ArrCPlayers.Length; i++)
            {
                if (GDUtil.tableItem.m_ArrCPlayers[i] != null)
                {
                    afterUserIds[i] = GDUtil.tableItem.m_ArrCPlayers[i].m_iUserID;
                    afterTableExtras[i] = GDUtil.tableItem.m_ArrCPlayers[i].m_iTableNumExtra;
                }
            }

            //下面检查是否有玩家移除，增加...


            for (int i = 0; i < beforeUserIds.Length; i++)
            {

                // Each slot yields at most one case. Empty to filled posts an add, filled to empty
                // posts a remove, and a different user posts a remove then an add. For example,
                // slot 2 going from 0 to 1001 posts PLAYER_ADD 2 and then PLAYER_ADD_SERVER with
                // 1001's seat.
                if (beforeUserIds[i] == 0 && afterUserIds[i] != 0)
                {
                    //加入了一个玩家
                    InsideMsgUtil.SendInsideMsg(PLAYER_ADD, i);

                    InsideMsgUtil.SendInsideMsg(PLAYER_ADD_SERVER, afterTableExtras[i]);

                }
                else if (beforeUserIds[i] != 0 && afterUserIds[i] == 0)
                {
                    //离开一个玩家

                    InsideMsgUtil.SendInsideMsg(PLAYER_REMOVE, i);

                    InsideMsgUtil.SendInsideMsg(PLAYER_REMOVE_SERVER, beforeTableExtras[i]);

                }
                else if (beforeUserIds[i] != afterUserIds[i])
                {
                    //某个位置上玩家变化了
                    //移除后增加...
                    InsideMsgUtil.SendInsideMsg(PLAYER_REMOVE, i);

                    InsideMsgUtil.SendInsideMsg(PLAYER_REMOVE_SERVER, beforeTableExtras[i]);


                    InsideMsgUtil.SendInsideMsg(PLAYER_ADD, i);

                    InsideMsgUtil.SendInsideMsg(PLAYER_ADD_SERVER, afterTableExtras[i]);
                }
                else//此时没有变化
                {

                }
            }

            



        }

        /// <summary>
        /// Reads iPlayerNum consecutive player records starting at iOffset, advancing it past each
        /// one. It converts every multi-byte field to host order, so InitPlayInfo copies values
        /// without further swapping. A count of 0 returns an empty list.
        /// </summary>
        private List<PlayerInfoResExtraDef> UnPackPlayerInfo(byte[] pMsg, int iPlayerNum, ref int iOffset)
        {

            List<PlayerInfoResExtraDef> playerInfos = new List<PlayerInfoResExtraDef>();

            for (int i = 0; i < iPlayerNum; i++)
            {
                PlayerInfoResExtraDef infoDef = XConvert.ToObject<PlayerInfoResExtraDef>(pMsg, ref iOffset);

                infoDef.iUserID = IPAddress.HostToNetworkOrder(infoDef.iUserID);
                infoDef.iAreaID = IPAddress.HostToNetworkOrder(infoDef.iAreaID);
                infoDef.iAmount = IPAddress.HostToNetworkOrder(infoDef.iAmount);
                // The money halves use the uint byte swap and are still separate here.
                // InitPlayInfo joins them into one value.
                infoDef.iMoneyHigh = HostToNetworkOrder(infoDef.iMoneyHigh);
                infoDef.iMoneyLow = HostToNetworkOrder(infoDef.iMoneyLow); 
                infoDef.iWinNum = IPAddress.HostToNetworkOrder(infoDef.iWinNum);
                infoDef.iLostNum = IPAddress.HostToNetworkOrder(infoDef.iLostNum);
                infoDef.iIntegral = IPAddress.HostToNetworkOrder(infoDef.iIntegral);
                infoDef.iExpTime = IPAddress.HostToNetworkOrder(infoDef.iExpTime);
                infoDef.iBuffA0 = IPAddress.HostToNetworkOrder(infoDef.iBuffA0);
                infoDef.iBuffA1 = IPAddress.HostToNetworkOrder(infoDef.iBuffA1);
                infoDef.iBuffA2 = IPAddress.HostToNetworkOrder(infoDef.iBuffA2);
                infoDef.iBuffB0 = IPAddress.HostToNetworkOrder(infoDef.iBuffB0);
                infoDef.iBuffB1 = IPAddress.HostToNetworkOrder(infoDef.iBuffB1);
                infoDef.iBuffB2 = IPAddress.HostToNetworkOrder(infoDef.iBuffB2);
                infoDef.iChitMoney = IPAddress.HostToNetworkOrder(infoDef.iChitMoney);
                playerInfos.Add(infoDef);
            }

            return playerInfos;

        }

        /// <summary>
        /// Copies a parsed record into a seat node, with two early exits for nodes already filled
        /// for the same user. Another player's node keeps its first values. The own node is filled
        /// once, on the first notice that carries it, and afterwards only login and other handlers
        /// change it.
        /// </summary>
        private void InitPlayInfo(FactoryPlayerNode playerNode, PlayerInfoResExtraDef playerExtra)
        {

            // A node whose id differs from the record's is always overwritten, which covers
            // freshly created nodes and seats that changed hands.
            if (playerNode.m_iUserID == playerExtra.iUserID)
            {


                //已经初始化过一次了,只有在与自己ID相同时才判断是否初始化过玩家
                if (playerExtra.iUserID != GDUtil.myPlay.m_iUserID)
                {

                    return;
                }



                //自己的这些信息需要跟随服务器而变化，这些信息自己的来源于login，角色可能实时变化，其它玩家不需要变化
                if (playerExtra.iUserID == GDUtil.myPlay.m_iUserID && this.m_bInitMyPlayData == true)
                {

                    return;
                }

            }


            playerNode.m_iUserID = playerExtra.iUserID;
            playerNode.m_strNickName = playerExtra.szNickName;
            playerNode.m_iVipType = playerExtra.cVipType;
            playerNode.m_iIconNum = playerExtra.cIconNum;
            playerNode.m_iSeeTableNumExtra = playerExtra.cSeeTableNumExtra;
            playerNode.m_iIfReady = playerExtra.cIfReady;
            playerNode.m_iAreaID = playerExtra.iAreaID;
            playerNode.m_strAreaName = playerExtra.szAreaName;
            playerNode.m_iLoginType = playerExtra.cLoginType;
            playerNode.m_iAmount = playerExtra.iAmount;



            // Money is not taken from the notice for the own player, so the value set during
            // authentication stays in place.
            if (playerExtra.iUserID != GDUtil.myPlay.m_iUserID)
            {
                playerNode.m_iMoney = playerExtra.iMoneyHigh;
                playerNode.m_iMoney = (playerNode.m_iMoney << 32) + playerExtra.iMoneyLow;
            }

            playerNode.m_iTableNum = playerExtra.cTableNum;
            playerNode.m_iTableNumExtra = playerExtra.cTableNumExtra;
            playerNode.m_iWinNum = playerExtra.iWinNum;
            playerNode.m_iLostNum = playerExtra.iLostNum;
            playerNode.m_iIntegral = playerExtra.iIntegral;
            playerNode.m_iExpTime = playerExtra.iExpTime;
            playerNode.m_iBuffA0 = playerExtra.iBuffA0;
            playerNode.m_iBuffA1 = playerExtra.iBuffA1;
            playerNode.m_iBuffA2 = playerExtra.iBuffA2;
            playerNode.m_iBuffB0 = playerExtra.iBuffB0;
            playerNode.m_iBuffB1 = playerExtra.iBuffB1;
            playerNode.m_iBuffB2 = playerExtra.iBuffB2;

            // Every fill resets the abandon flag to 0.
            playerNode.m_iIfAbandon = 0;






            // Setting the flag here makes later notices take the second early return above for the
            // own node.
            if (playerExtra.iUserID == GDUtil.myPlay.m_iUserID)
            {
                this.m_bInitMyPlayData = true;
            }


        }

        //游戏一方已经被等通知
        public virtual void HandleReadyNotice(byte[] pMsg, int iLen)
        {
            // Marks the seat named in the notice as ready by setting m_iIfReady to 1. Out-of-range
            // seats and empty seats are ignored, and no internal message is posted.
            ReadyNoticeDef tmpReadyNotice = XConvert.ToObject<ReadyNoticeDef>(pMsg);

            if (!IsSeatIndex(tmpReadyNotice.cTableNumExtra) || GDUtil.tableItem.m_ArrSPlayers[tmpReadyNotice.cTableNumExtra] == null)
            {
                return;
            }

            GDUtil.tableItem.m_ArrSPlayers[tmpReadyNotice.cTableNumExtra].m_iIfReady = 1;
        }

        //入座返回消息
        public virtual void HandleSitdownRes(byte[] pMsg, int iLen)
        {
            // Maps the sit-down result to either a success path or a USER_SITDOWN_ERROR text.
            // Unlisted codes produce an error text that contains the numeric code.
            SitDownResDef tmpSitdownRes = XConvert.ToObject<SitDownResDef>(pMsg);

            switch (tmpSitdownRes.cResult)
            {

                case (int)SITDOWN_ERROR.SITDOWN_ERR_GETSTATUS:
                    {
                        InsideMsgUtil.SendInsideMsg(USER_SITDOWN_ERROR, "入座状态异常!");
                    }
                    break;
                case (int)SITDOWN_ERROR.SITDOWN_ERR_USE_TABLE:
                    {
                        InsideMsgUtil.SendInsideMsg(USER_SITDOWN_ERROR, "该机台已经有人在游戏!");
                    }
                    break;
                case (int)SITDOWN_ERROR.SITDOWN_SUCCESS:
                    {
                        // On success the table, room and seat are written into myPlay. myPlay is
                        // then placed in that server seat, but only if the seat index is inside
                        // the array.
                        GDUtil.myPlay.m_iTableNum = tmpSitdownRes.iTableNum;
                        GDUtil.myPlay.m_iRoomNum = tmpSitdownRes.cRoomNum;
                        GDUtil.myPlay.m_iTableNumExtra = tmpSitdownRes.cTableNumExtra;


                        if (IsSeatIndex(GDUtil.myPlay.m_iTableNumExtra))
                        {
                            GDUtil.tableItem.m_ArrSPlayers[GDUtil.myPlay.m_iTableNumExtra] = GDUtil.myPlay;
                        }


                        // SUCCESS is posted after the seat assignment, so listeners already find
                        // myPlay in m_ArrSPlayers when the seat is valid.
                        InsideMsgUtil.SendInsideMsg(USER_SITDOWN_SUCCESS, tmpSitdownRes.cTableNumExtra);

                    }
                    break;
                case (int)SITDOWN_ERROR.SITDOWN_ERR_MONITOR:
                    {
                        InsideMsgUtil.SendInsideMsg(USER_SITDOWN_ERROR, "跟踪游戏中!");
                    }
                    break;
                case (int)SITDOWN_ERROR.SITDOWN_ERR_TRUCK_NO_USER:
                    {
                        InsideMsgUtil.SendInsideMsg(USER_SITDOWN_ERROR, "跟踪失败，会员不在服务器中!");
                    }
                    break;
                case (int)SITDOWN_ERROR.SITDOWN_ERR_TRUCK_USER:
                    {
                        InsideMsgUtil.SendInsideMsg(USER_SITDOWN_ERROR, "跟踪失败，该会员已经被其他GM跟踪!");
                    }
                    break;

                case (int)SITDOWN_ERROR.SITDOWN_ERR_FULL:
                    {
                        InsideMsgUtil.SendInsideMsg(USER_SITDOWN_ERROR, "房间已满员，请选择进入其他房间!");
                    }
                    break;

                case (int)SITDOWN_ERROR.SITDOWN_ERR_SEAT_FULL:
                    {

                        InsideMsgUtil.SendInsideMsg(USER_SITDOWN_ERROR, "您所选择的桌子已座满人,请另选其他桌子!");

                    }
                    break;

                case (int)SITDOWN_ERROR.SITDOWN_MATCH_END:
                    {
                        InsideMsgUtil.SendInsideMsg(USER_SITDOWN_ERROR, "比赛已经结束!");
                    }
                    break;

                case (int)SITDOWN_ERROR.SITDOWN_ERR_END:
                    {
                        InsideMsgUtil.SendInsideMsg(USER_SITDOWN_ERROR, "您已完成决赛局数,请于22：10后在比赛专区中查看您的名次!");
                    }
                    break;
                case (int)SITDOWN_ERROR.SITDOWN_GO:
                    {
                        InsideMsgUtil.SendInsideMsg(USER_SITDOWN_ERROR, "PK比赛还没有开始，请等待!");
                    }
                    break;
                case (int)SITDOWN_ERROR.SITDOWN_END:
                    {
                        InsideMsgUtil.SendInsideMsg(USER_SITDOWN_ERROR, "您已经完成PK比赛，请等待结果!");
                    }
                    break;
                default:
                    {
                        InsideMsgUtil.SendInsideMsg(USER_SITDOWN_ERROR, "帐号异常!!!" + tmpSitdownRes.cResult);
                    }
                    break;



            }
        }

        //网络测试返回 0 是自已收到，1是别人收到延迟时间、0~3
        public virtual void HandleTestNetRes(byte[] pMsg, int iLen)
        {
            // The speed test is a loop. A self-type message is echoed back with SendTestSecond.
            // Any other type reports a measured delay for a seat. When that seat is this player's
            // own, the one-shot timer is armed, and 4 s later it sends the next test.
            TestNetMsgDef tmpTestNetRes = XConvert.ToObject<TestNetMsgDef>(pMsg);

            if (tmpTestNetRes.cType == (int)TEST_NET_OPERATION.TEST_NET_OPERATION_SELF)
            {
                BaseSendMsg.SendTestSecond(tmpTestNetRes, GDUtil.globalParams.m_strKey);
            }
            else
            {
                // Reports for seats outside the array, or for empty seats, are dropped before the
                // delay is stored.
                if (!IsSeatIndex(tmpTestNetRes.cTableNumExtra) || GDUtil.tableItem.m_ArrSPlayers[tmpTestNetRes.cTableNumExtra] == null)
                {
                    return;
                }

                FactoryPlayerNode playerNode = GDUtil.tableItem.m_ArrSPlayers[tmpTestNetRes.cTableNumExtra];
                // The delay is narrowed to int with an unchecked cast.
                playerNode.m_iNetSpeed = (int)tmpTestNetRes.iDelayTime;
                InsideMsgUtil.SendInsideMsg(TEST_SPEED_REFUSE, tmpTestNetRes.cTableNumExtra);

                // Comparing seats rather than user ids picks out the own report. Only that report
                // re-arms the timer, which gives one test per round.
                if (playerNode.m_iTableNumExtra == GDUtil.myPlay.m_iTableNumExtra)
                {
                    m_testNetTimer.Start();
                }
            }
        }

        /// <summary>
        /// Elapsed handler of m_testNetTimer. It starts a new speed test on the main game
        /// connection, running on a timer thread.
        /// </summary>
        private void sendTestMsg(object source,ElapsedEventArgs e)
        {
            BaseSendMsg.SendTestNet(GDUtil.globalParams.m_strKey);
        }

        public virtual void HandleUserPropInfoRes(byte[] pMsg, int iLen)
        {
            int iOffset = 0;

            // The header gives the item count. iOffset then points at the first PropInfoDef
            // record.
            UserPropInfoResDef tmpUserPropInfoRes = XConvert.ToObject<UserPropInfoResDef>(pMsg, ref iOffset);

            Debug.Log("Get Props iNum:" + tmpUserPropInfoRes.iNum);

            this.UnPackUserPropInfo(pMsg, tmpUserPropInfoRes.iNum, ref iOffset);
        }


        /// <summary>
        /// Reads up to iPropNum records into the own player's prop dictionary, keyed by iPropID. It
        /// stops early when the buffer is null or the offset reaches its end. A repeated id
        /// overwrites the earlier entry, and ids absent from this message keep their old entries.
        /// </summary>
        private void UnPackUserPropInfo(byte[] pMsg, uint iPropNum, ref int iOffset)
        {
            for (int i = 0; i < iPropNum && pMsg != null && iOffset < pMsg.Length; i++)
            {
                PropInfoDef prop = XConvert.ToObject<PropInfoDef>(pMsg, ref iOffset);


                GDUtil.myPlay.m_dicUserProp[prop.iPropID] = prop;

            }
        }


        #region IGameLogicCommand 成员

        /// <summary>
        /// Empty base implementation of the interface member. Subclasses that need to react to
        /// internal messages override it.
        /// </summary>
        public virtual void HandleInsideMsg(string strMsgType, object msgContent)
        {
            
        }

        /// <summary>
        /// Empty periodic hook from the interface. Subclasses override it to run work on that tick.
        /// </summary>
        public virtual void UpdateFiftyMs()
        {
            
        }

        #endregion
    }
}
