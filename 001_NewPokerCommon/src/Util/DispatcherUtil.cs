using New.PokerCommon.Net.Interface;
using System.Collections.Generic;

namespace New.PokerCommon.Util
{
    /// <summary>
    /// 消息分发器工具
    /// </summary>
    public class DispatcherUtil
    {
        /// <summary>
        /// Maps a key to a connection dispatcher. Registering an existing key replaces the old
        /// dispatcher without closing it.
        /// </summary>
        private static Dictionary<string, IDispatcher> m_dicDispatcher = new Dictionary<string, IDispatcher>();

        /// <summary>
        /// Stays empty until RegisterDefaultDispatcher runs. Until then the default-key sends reach
        /// only a dispatcher registered under "".
        /// </summary>
        private static string m_strDefaultDispatcherKey = "";

        /// <summary>
        /// 设置默认dispatcher
        /// </summary>
        /// <param name="strKey">dispatcher标记</param>
        /// <param name="dispatcher">系统默认的dispatcher</param>
        public static void RegisterDefaultDispatcher(string strKey, IDispatcher dispatcher)
        {
            // The key is stored before registering, so a later call moves the default to the new
            // key. The old dispatcher stays registered.
            m_strDefaultDispatcherKey = strKey;
            RegisterDispatcher(strKey, dispatcher);
        }

        /// <summary>
        /// 设置dispatcher
        /// </summary>
        /// <param name="strKey">dispatcher标记</param>
        /// <param name="dispatcher">要注册的dispatcher</param>
        public static void RegisterDispatcher(string strKey, IDispatcher dispatcher)
        {
            m_dicDispatcher[strKey] = dispatcher;
        }

        /// <summary>
        /// 发送数据
        /// </summary>
        /// <param name="msgType">消息类型</param>
        /// <param name="obj">数据</param>
        /// <param name="strDispatcherKey">表示找哪个连接器</param>
        public static void SendMsg(int msgType, object obj, string strDispatcherKey)
        {
            // An unknown key drops the message silently, with no error and no queueing.
            if (!m_dicDispatcher.ContainsKey(strDispatcherKey)) return;
            m_dicDispatcher[strDispatcherKey].SendMsg(obj, msgType);
        }

        /// <summary>
        /// 发送数据
        /// </summary>
        /// <param name="msgType">消息类型</param>
        /// <param name="objs">数据</param>
        /// <param name="strDispatcherKey">表示找哪个连接器</param>
        public static void SendMsg(int msgType, List<object> objs, string strDispatcherKey)
        {
            if (!m_dicDispatcher.ContainsKey(strDispatcherKey)) return;
            m_dicDispatcher[strDispatcherKey].SendMsg(objs, msgType);
        }

        /// <summary>
        /// 通过默认连接器发送数据
        /// </summary>
        /// <param name="iMsgType">消息类型</param>
        /// <param name="obj">数据</param>
        public static void SendMsg(int iMsgType, object obj)
        {
            // Sends through whichever key was last set as the default.
            SendMsg(iMsgType, obj, m_strDefaultDispatcherKey);
        }

        /// <summary>
        /// 通过默认连接器发送数据
        /// </summary>
        /// <param name="iMsgType">消息类型</param>
        /// <param name="objs">数据</param>
        public static void SendMsg(int iMsgType, List<object> objs)
        {
            SendMsg(iMsgType, objs, m_strDefaultDispatcherKey);
        }

        /// <summary>
        /// 发送数据
        /// </summary>
        /// <param name="iMsgType">消息类型</param>
        /// <param name="obj">数据</param>
        /// <param name="otherData">附加数据</param>
        /// <param name="iTimeOut">超时时间</param>
        /// <param name="iReplayTime">重发次数</param>
        /// <param name="strDispatcherKey">表示找哪个连接器</param>
        public static void SendOtherMsg(int iMsgType, object obj, string otherData, int iTimeOut, int iReplayTime,
            string strDispatcherKey)
        {
            // As with SendMsg, an unregistered key discards the message. Timeout and resend count
            // go to the dispatcher unchecked.
            if (!m_dicDispatcher.ContainsKey(strDispatcherKey)) return;
            m_dicDispatcher[strDispatcherKey].SendMsg(obj, iMsgType, otherData, iTimeOut, iReplayTime);
        }

        /// <summary>
        /// 发送数据
        /// </summary>
        /// <param name="iMsgType">消息类型</param>
        /// <param name="objs">数据</param>
        /// <param name="otherData">附加数据</param>
        /// <param name="iTimeOut">超时时间</param>
        /// <param name="iReplayTime">重发次数</param>
        /// <param name="strDispatcherKey">表示找哪个连接器</param>
        public static void SendOtherMsg(int iMsgType, List<object> objs, string otherData, int iTimeOut, int iReplayTime,
            string strDispatcherKey)
        {
            if (!m_dicDispatcher.ContainsKey(strDispatcherKey)) return;
            m_dicDispatcher[strDispatcherKey].SendMsg(objs, iMsgType, otherData,iTimeOut,iReplayTime);
        }

        /// <summary>
        /// 取得连接器
        /// </summary>
        /// <param name="strKey">名称</param>
        /// <returns></returns>
        public static IDispatcher GetDispatcher(string strKey)
        {
            // Returns null for an unknown key instead of throwing, so callers must check the
            // result.
            if (!m_dicDispatcher.ContainsKey(strKey)) return null;
            return m_dicDispatcher[strKey];
        }

        /// <summary>
        /// 关闭并移除连接器
        /// </summary>
        /// <param name="strKey">连接器标记</param>
        public static void DestorySocketDispatcher(string strKey)
        {
            IDispatcher dispatcher = GetDispatcher(strKey);
            if (dispatcher == null) return;
            // Closes the dispatcher before removing it. An unknown key does nothing.
            dispatcher.Close();
            m_dicDispatcher.Remove(strKey);
        }
    }
}
