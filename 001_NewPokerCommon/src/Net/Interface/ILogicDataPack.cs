namespace New.PokerCommon.Net.Interface
{
    public interface ILogicDataPack
    {
        /// <summary>
        /// 打包游戏逻辑协议
        /// </summary>
        /// <param name="pData">需要缓存的数据</param>
        /// <param name="iMsgType">游戏中各个命令</param>
        void Pack(byte[] pData, int iMsgType);

        /// <summary>
        /// 解包游戏逻辑协议
        /// </summary>
        /// <returns>0为开始，其它为处理完成</returns>
        int UnPack(byte[] pData);
    }
}
