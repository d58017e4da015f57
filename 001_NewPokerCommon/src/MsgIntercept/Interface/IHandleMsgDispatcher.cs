namespace New.PokerCommon.MsgIntercept.Interface
{
    /// <summary>
    /// 消息处理分发器接口
    /// 
    /// 他们怎么工作：
    /// 1，接收分发器发过来的消息。
    /// 2，通过对应的IGameLogicCommand command处理掉。
    /// 3，通过发送消息给service。主要是通过routeServer home service character center mainserver。
    /// 4，通过MsgDispatcher进行分发消息给view.
    /// </summary>
    public interface IHandleMsgDispatcher
    {
        /// <summary>
        /// socket数据进行分发投递.
        /// </summary>
        /// <param name="iMsgType">消息类型，主要是命令字</param>
        /// <param name="pMsg">数据构体</param>
        /// <param name="iLen">数据内容</param>
        void HandleMsgDispatcher(int iMsgType, byte[] pMsg, int iLen);

        /// <summary>
        /// 清空登记的所有游戏业务逻辑处理对象.(游戏里面一般都是控制中心。)
        /// </summary>
        void ClearGameLogic();

        /// <summary>
        /// 远程服务器的处理一个消息
        /// </summary>
        /// <param name="sMsg">消息内容</param>
        /// <param name="content">内容</param>
        void HandleInteralMsgDispatcher(string sMsg, object content);

        /// <summary>
        /// 返回KEY
        /// </summary>
        string GetKey();
    }
}
