/*
 * Routes messages inside the client through IHandleMsgDispatcher instances registered under their
 * own GetKey(). SendInsideMsg hands a message key and an object to the default or a named
 * dispatcher. SendNetMsg turns one object or a list into bytes with XConvert.ToByte and passes the
 * buffer and its length to HandleMsgDispatcher, in the form a received network message takes.
 * Register a dispatcher before sending, because lookups use the indexer and throw for unknown
 * keys.
 */
using New.PokerCommon.MsgIntercept.Interface;
using New.PokerUtil;
using System.Collections.Generic;
using System.Linq;

namespace New.PokerCommon.Util
{
    /// <summary>
    /// 内部消息工具类
    /// </summary>
    public class InsideMsgUtil
    {
        private static string m_sDefaultDispatcherKey = "";

        private static Dictionary<string, IHandleMsgDispatcher> m_dicHandleMsgDispatcher =
            new Dictionary<string, IHandleMsgDispatcher>();

        /// <summary>
        /// 注册内部消息分发器
        /// </summary>
        /// <param name="handleMsgDispatcher"></param>
        public static void RegisterHandleMsgDispatcher(IHandleMsgDispatcher handleMsgDispatcher)
        {
            // Registering a second dispatcher with the same key replaces the first.
            m_dicHandleMsgDispatcher[handleMsgDispatcher.GetKey()] = handleMsgDispatcher;
        }

        /// <summary>
        /// 注册内部消息默认分发器
        /// </summary>
        /// <param name="handleMsgDispatcher">消息拦截分发器</param>
        public static void RegisterDefaultHandleMsgDispatcher(IHandleMsgDispatcher handleMsgDispatcher)
        {
            // The last default registration wins.
            m_sDefaultDispatcherKey = handleMsgDispatcher.GetKey();
            RegisterHandleMsgDispatcher(handleMsgDispatcher);
        }

        /// <summary>
        /// 发送内部消息
        /// </summary>
        /// <param name="msgKey">消息标记</param>
        /// <param name="content">要发送的类对象</param>
        public static void SendInsideMsg(string msgKey, object content)
        {
            SendInsideMsg(msgKey, content, m_sDefaultDispatcherKey);
        }

        /// <summary>
        /// 发送内部消息
        /// </summary>
        /// <param name="msgKey">消息标记</param>
        /// <param name="content">要发送的类对象</param>
        /// <param name="dispatcherKey">消息分发器</param>
        public static void SendInsideMsg(string msgKey, object content, string dispatcherKey)
        {
            // Throws KeyNotFoundException when no dispatcher is registered under dispatcherKey.
            m_dicHandleMsgDispatcher[dispatcherKey].HandleInteralMsgDispatcher(msgKey, content);
        }

        /// <summary>
        /// 发送网络消息
        /// </summary>
        /// <param name="iMsgType">消息类型</param>
        /// <param name="msgStruct">消息体</param>
        /// <param name="dispatcherKey">消息分发器</param>
        public static void SendNetMsg(int iMsgType, object msgStruct, string dispatcherKey)
        {
            byte[] bBuff = XConvert.ToByte(msgStruct);
            int length = bBuff.Length;
            // The length passed is always the full size of the converted buffer.
            m_dicHandleMsgDispatcher[dispatcherKey].HandleMsgDispatcher(iMsgType, bBuff, length);
        }

        public static void SendNetMsg(int iMsgType, List<object> msgStructs, string dispatcherKey)
        {
            List<byte> lBuff = new List<byte>();
            for (int i = 0; i < msgStructs.Count; i++)
            {
                // The bytes are joined in list order with no separators. For example, objects that
                // convert to 8 and 12 bytes give a 20-byte buffer with a length of 20.
                lBuff.AddRange(XConvert.ToByte(msgStructs[i]));
            }

            byte[] bBuff = lBuff.ToArray();
            int length = bBuff.Length;
            m_dicHandleMsgDispatcher[dispatcherKey].HandleMsgDispatcher(iMsgType, bBuff, length);
        }
    }
}
