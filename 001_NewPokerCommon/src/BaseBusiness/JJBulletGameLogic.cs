/*
 * Forwards JJ bulletin messages from the net to the main dispatcher as inside messages, and sends
 * JJ keep-alives on the bulletin key. HandleInsideMsg sets the link flag, and UpdateFiftyMs checks
 * that flag on every tick.
 */
using UnityEngine;
using System;
using New.PokerUtil;
using New.PokerCommon.Model.Msg;
using New.PokerCommon.Util;
using New.PokerCommon.Model.GlobalData;
using New.PokerCommon.Net;
using New.PokerCommon.Net.Interface;
using New.PokerCommon.MsgIntercept.Interface;

namespace New.PokerCommon.BaseBusiness
{
    public class JJBulletGameLogic : IGameLogicCommand
    {
        public const string JJBULL_MESSAGE = "JJ_bullMessage";

        private bool m_bLinkSuccess = false;

        private long m_lastKeepTime = 0;
        public void HandleNetMsg(int bMsgType, byte[] pMsg, int iLen, string strSocketDispatcherKey)
        {
            switch (bMsgType)
            {

                case (int)CommandMsgType.MSG_SC_BULLETIN:
                    CommBullMsgDef notice = XConvert.ToObject<CommBullMsgDef>(pMsg);
                    InsideMsgUtil.SendInsideMsg(JJBULL_MESSAGE, notice, GDUtil.globalParams.m_strKey);
                    break;
            }
        }

        public void HandleInsideMsg(string strMsgType, object msgContent)
        {
            switch (strMsgType)
            {
                case SocketStatusInfo.SOCKET_LINK_SUCCESS:
                    m_bLinkSuccess = true;
                    break;
            }
        }

        public void UpdateFiftyMs()
        {
            // Ticks divided by ten million give whole seconds. m_lastKeepTime starts at 0, so the
            // first tick after linking sends immediately; later sends need a gap above 20, so a
            // send at 100 is followed by one at 121.
            if (m_bLinkSuccess && DateTime.UtcNow.Ticks / 10000000 - m_lastKeepTime > 20)
            {
                JJBaseSendMsg.SendKeepAlive(GDUtil.globalParams.m_strBullKey);
                m_lastKeepTime = DateTime.UtcNow.Ticks / 10000000;
            }
        }
    }
}
