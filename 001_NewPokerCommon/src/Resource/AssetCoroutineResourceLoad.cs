/*
 * Loads the paths from one scanner through Resources.Load, one per coroutine frame, caching each
 * asset under its scanned path. StartLoad starts the scan and polls ListenLoadAssetPathFinal until
 * it is done, and then StarLoadAsset walks the list. LoadFinal frees unused assets, releases the
 * scanner, destroys this component and reports completion, either once the last path is counted or
 * at once when the list is empty.
 */
using System.Collections;
using System.Collections.Generic;
using New.PokerCommon.Util;
using UnityEngine;

namespace New.PokerCommon.Resource
{
    public class AssetCoroutineResourceLoad : MonoBehaviour ,IAssetLoad
    {
        private IAssetLoadEvent m_assetLoadEvent = null;
        private IAssetScanMode m_assetScanMode = null;

        private int m_iType = 0;

        private List<string> m_lisLoadAssetPath = new List<string>();

        private int m_iCurLoadIndex = 0;
        private GameObject m_warehouse;

        public void StartLoad(IAssetScanMode assetScanMode, List<IAssetScanMode> lisAssetScanMode, IAssetLoadEvent assetLoadEvent, int iType, GameObject warehouse)
        {
            m_warehouse = warehouse;
            m_assetLoadEvent = assetLoadEvent;
            m_assetScanMode = assetScanMode;
            m_iType = iType;

            m_assetScanMode.ScanningAssert();
            InvokeRepeating("ListenLoadAssetPathFinal", 0.01f, 0.01f);
        }


        private void ListenLoadAssetPathFinal()
        {
          
            if (!m_assetScanMode.IsDone())
            {
                return;
            }
            m_lisLoadAssetPath = m_assetScanMode.GetAssertPath();
            CancelInvoke("ListenLoadAssetPathFinal");
            StartCoroutine(StarLoadAsset());
          
        }
      
        private IEnumerator StarLoadAsset()
        {
            // An empty list counts as complete progress and finishes, as the other loaders do.
            if (m_lisLoadAssetPath.Count == 0)
            {
                if (m_assetLoadEvent != null)
                {
                    m_assetLoadEvent.SetCurrentProcess(1, 1);
                }
                LoadFinal();
            }
            for (int i = 0; i < m_lisLoadAssetPath.Count; i++)
            {
                LoadAsset(m_lisLoadAssetPath[i]);
                // Yielding after each LoadAsset spreads the list over frames, one asset per frame.
                yield return 0;
            }
        }
        private void LoadAsset(string path)
        {
            // Resources.Load returns null for a name it can't find, and that null is cached as it
            // is.
            Object obj = Resources.Load(AssetUtil.resRelativeDir+path);
            if (obj is GameObject)
            {
                GameObject go = Object.Instantiate(obj) as GameObject;
                go.transform.parent = m_warehouse.transform;
                go.SetActive(false);
                go.name = go.name.Replace("(Clone)", "");
                // GameObjects are cached as inactive instances under the warehouse, with "(Clone)"
                // removed so the name matches the prefab's.
                AssetUtil.SetAsset(m_iType, path, go);
            }
            else
            {
                AssetUtil.SetAsset(m_iType, path, obj);
            }

            m_iCurLoadIndex++;

            if (m_assetLoadEvent != null)
            {
                m_assetLoadEvent.SetCurrentProcess(m_lisLoadAssetPath.Count, m_iCurLoadIndex);
            }
            // The counter, not the loop, decides completion: with three paths, LoadFinal runs on
            // the third call, when m_iCurLoadIndex becomes 3.
            if (!(m_iCurLoadIndex < m_lisLoadAssetPath.Count))
            {
                LoadFinal();
            }
        }

        // 加载结束，销毁加载器
        private void LoadFinal()
        {
            Resources.UnloadUnusedAssets();
            CancelInvoke();

            if (m_assetScanMode is Object)
            {
                Object.Destroy(m_assetScanMode as Object);
            }
            else
            {
                m_assetScanMode = null;
            }
            // Destroy is deferred to the end of the frame, so LoadAssetFinal still runs.
            Object.Destroy(this);
            m_assetLoadEvent.LoadAssetFinal();
        }
    }
}
