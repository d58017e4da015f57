namespace New.PokerCommon.MsgIntercept.Interface
{
    /// <summary>
    /// 消息处理的命令.
    /// 所有消息拦截处理与逻辑的处理都应该实现这个接口。
    /// </summary>
    public interface IGameLogicCommand
    {
        /// <summary>
        /// 处理网络传上来的消息
        /// </summary>
        void HandleNetMsg(int iMsgType, byte[] pMsg, int iLen, string strSocketDispatcherKey);

        /// <summary>
        /// 处理内部消息
        /// </summary>
        void HandleInsideMsg(string strMsgType, object msgContent);

        /// <summary>
        /// 通知逻辑处理器，50毫秒到了
        /// </summary>
        void UpdateFiftyMs();
    }
}
