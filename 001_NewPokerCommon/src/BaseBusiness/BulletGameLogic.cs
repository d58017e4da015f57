/*
 * Forwards bulletin notices arriving from the net to the main dispatcher as inside messages, and
 * keeps the bulletin connection alive once it has linked. HandleInsideMsg sets the link flag, and
 * UpdateFiftyMs checks that flag on each tick before sending a keep-alive on the bulletin key.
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
    public class BulletGameLogic : IGameLogicCommand
    {
        public const string BULL_MESSAGE = "bullMessage";

        private bool m_bLinkSuccess = false;

        private long m_lastKeepTime = 0;
        public void HandleNetMsg(int bMsgType, byte[] pMsg, int iLen, string strSocketDispatcherKey)
        {
            switch (bMsgType)
            {

                case (int)CommandMsgType.MSG_S2C_BULL:
                    BullNotice notice = XConvert.ToObject<BullNotice>(pMsg);
                    InsideMsgUtil.SendInsideMsg(BULL_MESSAGE, notice, GDUtil.globalParams.m_strKey);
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
            // Ticks divided by ten million give whole seconds. Since m_lastKeepTime starts at 0,
            // the first tick after linking sends at once; after that, a keep-alive goes out only
            // when the gap exceeds 20, so a send at 100 is followed by one at 121.
            if (m_bLinkSuccess && DateTime.UtcNow.Ticks / 10000000 - m_lastKeepTime > 20)
            {
                BaseSendMsg.SendKeepAlive(GDUtil.globalParams.m_strBullKey);
                m_lastKeepTime = DateTime.UtcNow.Ticks / 10000000;
            }
        }
    }
}
