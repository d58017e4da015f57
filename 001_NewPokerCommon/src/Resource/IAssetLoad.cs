/*
 * Starts loading assets from one scan mode and a list of scan modes, reporting through an
 * IAssetLoadEvent and receiving a type code and a warehouse GameObject.
 */
using System.Security;
using System.Collections.Generic;
using UnityEngine;

namespace New.PokerCommon.Resource
{
    /// <summary>
    /// 接口定义：资源加载的方法
    /// </summary>
    public interface IAssetLoad
    {
        void StartLoad(IAssetScanMode assetScanMode, List<IAssetScanMode> lisAssetScanMode,
            IAssetLoadEvent assetLoadEvent, int iType, GameObject warehouse);
    }

}
