using System.Collections.Generic;

namespace New.PokerCommon.Resource
{
    /// <summary>
    /// 资源预加载方式
    /// 类似于扫描方式的接口，
    /// </summary>
    public interface IAssetScanMode
    {
        /// <summary>
        /// 资源预加载方式
        /// </summary>
        void ScanningAssert();

        /// <summary>
        /// 资源加载扫描是否结束
        /// </summary>
        bool IsDone();

        /// <summary>
        /// 返回资源加载路径
        /// </summary>
        List<string> GetAssertPath();
    }

}
