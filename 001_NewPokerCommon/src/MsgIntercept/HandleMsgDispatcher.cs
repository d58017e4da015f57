/*
 * Pumps one connection's traffic into game logic. This Unity component, every frame, drains the
 * socket statuses and decoded messages queued by the dispatcher registered under its KEY. It
 * passes each to every command, then to every mediator, that Init collected from a namespace.
 * Statuses go out as internal messages before that frame's network messages. The same handlers get
 * UpdateFiftyMs once at least 50 ms of wall-clock time have passed; this is checked once per
 * frame, so the real interval grows with frame time.
 */
using System;
using System.Collections.Generic;
using New.PokerCommon.MsgIntercept.Interface;
using New.PokerCommon.Net.Interface;
using New.PokerCommon.Util;
using UnityEngine;

namespace New.PokerCommon.MsgIntercept
{
    /// <summary>
    /// 消息处理分发器
    /// 每帧取出同KEY连接器的状态和消息，交给登记的命令和中介处理，每50毫秒通知它们一次。
    /// </summary>
    public class HandleMsgDispatcher : MonoBehaviour, IHandleMsgDispatcher
    {
        private string m_strKey = "";
        private List<IGameLogicCommand> m_lisCommand = new List<IGameLogicCommand>();
        private List<IGameLogicMediator> m_lisMediator = new List<IGameLogicMediator>();
        /// <summary>
        /// Because this starts at 0, the first Update always runs UpdateFiftyMs, since the current
        /// time in milliseconds is far above 50.
        /// </summary>
        private long m_lLastFiftyMs = 0;

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="strKey">连接器与分发器的KEY</param>
        /// <param name="strCommandNameSpace">命令与中介所在的命名空间</param>
        public void Init(string strKey, string strCommandNameSpace)
        {
            m_strKey = strKey;
            // Init replaces both lists, so calling it again drops the handlers found before.
            m_lisCommand = CommandGetterUtil.GetCommand(strCommandNameSpace);
            m_lisMediator = CommandGetterUtil.GetMediator(strCommandNameSpace);
        }

        // Explicit, since a member may not take the class's name.
        void IHandleMsgDispatcher.HandleMsgDispatcher(int iMsgType, byte[] pMsg, int iLen)
        {
            // Indexed loops, so a handler that clears the logic ends the pass.
            for (int i = 0; i < m_lisCommand.Count; i++)
            {
                m_lisCommand[i].HandleNetMsg(iMsgType, pMsg, iLen, m_strKey);
            }
            for (int i = 0; i < m_lisMediator.Count; i++)
            {
                m_lisMediator[i].HandleNetMsg(iMsgType, pMsg, iLen, m_strKey);
            }
        }

        public void HandleInteralMsgDispatcher(string sMsg, object content)
        {
            for (int i = 0; i < m_lisCommand.Count; i++)
            {
                m_lisCommand[i].HandleInsideMsg(sMsg, content);
            }
            for (int i = 0; i < m_lisMediator.Count; i++)
            {
                m_lisMediator[i].HandleInsideMsg(sMsg, content);
            }
        }

        public void ClearGameLogic()
        {
            // After clearing, Update still drains the dispatcher's queues but hands them to
            // nobody, so those statuses and messages are lost.
            m_lisCommand.Clear();
            m_lisMediator.Clear();
        }

        public string GetKey()
        {
            return m_strKey;
        }

        private void Update()
        {
            IDispatcher dispatcher = DispatcherUtil.GetDispatcher(m_strKey);
            if (dispatcher != null)
            {
                // 连接状态作为内部消息
                for (SocketStatusInfo status = dispatcher.GetSocketStatus(); status != null; status = dispatcher.GetSocketStatus())
                {
                    HandleInteralMsgDispatcher(status.m_strMsgType, status.m_content);
                }
                // 网络消息
                for (Decompression msg = dispatcher.GetMsg(); msg != null; msg = dispatcher.GetMsg())
                {
                    ((IHandleMsgDispatcher)this).HandleMsgDispatcher(msg.iMsgType, msg.pMsg, msg.iLen);
                }
            }

            // Ticks count 100 ns, so dividing by 10000 gives milliseconds; with the last run at
            // 1000 ms, a frame at 1030 ms does nothing and one at 1050 ms fires.
            long lNow = DateTime.UtcNow.Ticks / 10000;
            if (lNow - m_lLastFiftyMs >= 50)
            {
                m_lLastFiftyMs = lNow;
                for (int i = 0; i < m_lisCommand.Count; i++)
                {
                    m_lisCommand[i].UpdateFiftyMs();
                }
                for (int i = 0; i < m_lisMediator.Count; i++)
                {
                    m_lisMediator[i].UpdateFiftyMs();
                }
            }
        }
    }
}
