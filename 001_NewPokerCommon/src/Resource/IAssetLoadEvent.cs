namespace New.PokerCommon.Resource
{
    /// <summary>
    /// 资源加载，信息接口
    /// </summary>
    public interface IAssetLoadEvent
    {
        /// <summary>
        /// 设置当前的进度
        /// </summary>
        /// <param name="iTotalNum">预加载总数量</param>
        /// <param name="iCurrentNum">已加载数量</param>
        void SetCurrentProcess(int iTotalNum, int iCurrentNum);

        /// <summary>
        /// 资源全部加载完毕后，最后执行。
        /// </summary>
        void LoadAssetFinal();
    }
}
