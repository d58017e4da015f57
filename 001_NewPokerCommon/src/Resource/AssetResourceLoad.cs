/*
 * Loads asset paths gathered from several scanners through Resources.Load into a shared cache, one
 * asset per timer tick. StartLoad puts the primary scanner ahead of the extra ones and starts the
 * first; ListenLoadAssetPathFinal polls it, appends its paths when done and starts the next. After
 * the last scanner, ProcessLoadedAsset moves already cached instances into the new warehouse and
 * drops their paths. LoadAsset then runs repeatedly until the list is exhausted, at which point
 * every scanner is released, this component destroys itself and LoadAssetFinal is called.
 */
using System.Collections.Generic;
using New.PokerCommon.Util;
using UnityEngine;

namespace New.PokerCommon.Resource
{
    public class AssetResourceLoad : MonoBehaviour, IAssetLoad
    {
        private IAssetLoadEvent m_assetLoadEvent = null;
        private List<IAssetScanMode> m_lisAssetScanMode = new List<IAssetScanMode>();

        private int m_iType = 0;

        private List<string> m_lisLoadAssetPath = new List<string>();

        /// <summary>
        /// Index into m_lisAssetScanMode of the scanner being waited on; the scanners run strictly
        /// one after another.
        /// </summary>
        private int m_iCurScanPathIndex = 0;

        private int m_iCurLoadIndex = 0;
        private GameObject m_warehouse;

        public void StartLoad(IAssetScanMode assetScanMode, List<IAssetScanMode> lisAssetScanMode, IAssetLoadEvent assetLoadEvent, int iType, GameObject warehouse)
        {
            m_warehouse = warehouse;
            m_assetLoadEvent = assetLoadEvent;
            m_lisAssetScanMode.Add(assetScanMode);
            // The extra list must not be null; the primary scanner is always entry 0.
            m_lisAssetScanMode.AddRange(lisAssetScanMode);
            m_iType = iType;
            m_lisAssetScanMode[m_iCurScanPathIndex].ScanningAssert();
            InvokeRepeating("ListenLoadAssetPathFinal", 0.01f, 0.01f);
            DontDestroyOnLoad(m_warehouse);
        }


        private void ListenLoadAssetPathFinal()
        {
            IAssetScanMode assetScanMode = m_lisAssetScanMode[m_iCurScanPathIndex];
            if (assetScanMode.IsDone())
            {
                m_lisLoadAssetPath.AddRange(assetScanMode.GetAssertPath());

                m_iCurScanPathIndex++;
                // The next scanner starts in the same tick that the previous one completes.
                if (m_iCurScanPathIndex < m_lisAssetScanMode.Count)
                {
                    assetScanMode = m_lisAssetScanMode[m_iCurScanPathIndex];
                    assetScanMode.ScanningAssert();
                }
                else
                {
                    // ProcessLoadedAsset runs before loading starts, so LoadAsset sees only
                    // entries not yet in the cache.
                    ProcessLoadedAsset();
                    CancelInvoke("ListenLoadAssetPathFinal");
                    InvokeRepeating("LoadAsset", 0.001f, 0.001f);
                }
            }
        }

        /// <summary>
        /// Works like the bundle loader's step, but with cache keys equal to the scanned paths: the
        /// parent of the last cached GameObject found is emptied into m_warehouse and destroyed,
        /// and cached paths leave the list.
        /// </summary>
        private void ProcessLoadedAsset()
        {
            GameObject objParent = null;
            for (int i = 0; i < m_lisLoadAssetPath.Count; i++)
            {
                Object objectPrefab = AssetUtil.GetAsset(m_iType, m_lisLoadAssetPath[i]);
                if (objectPrefab != null && objectPrefab is GameObject && (objectPrefab as GameObject).transform.parent != null)
                {
                    objParent = (objectPrefab as GameObject).transform.parent.gameObject;
                }
            }
            if (objParent != null)
            {
                int descNumChildren = objParent.transform.childCount;
                for (int i = 0; i < descNumChildren; ++i)
                {
                    // Reparenting shrinks objParent's child list, so GetChild(0) reaches each
                    // original child in turn.
                    objParent.transform.GetChild(0).parent = m_warehouse.transform;
                }
            }

            for (int i = 0; i < m_lisLoadAssetPath.Count; i++)
            {
                Object objectPrefab = AssetUtil.GetAsset(m_iType, m_lisLoadAssetPath[i]);
                if (objectPrefab != null)
                {
                    m_lisLoadAssetPath.RemoveAt(i);
                    // Stepping back after RemoveAt stops the next entry, now at index i, from
                    // being skipped.
                    i--;
                }
            }
            if (objParent != null)
            {
                Object.Destroy(objParent);
            }
            Debug.Log("m_lisLoadAssetPathCount:" + m_lisLoadAssetPath.Count);
        }

        private void LoadAsset()
        {

            if (!(m_lisLoadAssetPath.Count > 0))
            {
                // An empty list reports progress as 1 of 1 and finishes on the first tick.
                m_assetLoadEvent.SetCurrentProcess(1, 1);
                Resources.UnloadUnusedAssets();
                CancelInvoke();
                for (int i = 0; i < m_lisAssetScanMode.Count; i++)
                {

                    if (m_lisAssetScanMode[i] is Object)
                    {
                        Object.Destroy(m_lisAssetScanMode[i] as Object);
                    }
                    else
                    {
                        // Scanners that are not Unity objects are only dropped from the list.
                        m_lisAssetScanMode[i] = null;
                    }
                }
                m_lisAssetScanMode.Clear();
                Object.Destroy(this);
                m_assetLoadEvent.LoadAssetFinal();
                return;
            }
            string path = m_lisLoadAssetPath[m_iCurLoadIndex];

            Object obj = Resources.Load(AssetUtil.resRelativeDir + path);
            if (obj is GameObject)
            {
                GameObject go = Object.Instantiate(obj) as GameObject;
                go.transform.parent = m_warehouse.transform;
                go.SetActive(false);
                go.name = go.name.Replace("(Clone)", "");
                AssetUtil.SetAsset(m_iType, path, go);
            }
            else
            {
                AssetUtil.SetAsset(m_iType, path, obj);
            }
            if (m_assetLoadEvent != null)
            {
                m_assetLoadEvent.SetCurrentProcess(m_lisLoadAssetPath.Count, m_iCurLoadIndex + 1);
            }

            // Completion is tested before the increment: with three paths, the call at index 2
            // finds 3 < 3 false and finishes the loader.
            if (!(m_iCurLoadIndex + 1 < m_lisLoadAssetPath.Count))
            {
                Resources.UnloadUnusedAssets();
                CancelInvoke();
                for (int i = 0; i < m_lisAssetScanMode.Count; i++)
                {

                    if (m_lisAssetScanMode[i] is Object)
                    {

                        Object.Destroy(m_lisAssetScanMode[i] as Object);
                    }
                    else
                    {
                        m_lisAssetScanMode[i] = null;
                    }
                }
                m_lisAssetScanMode.Clear();
                Object.Destroy(this);
                m_assetLoadEvent.LoadAssetFinal();
            }
            m_iCurLoadIndex++;
        }
    }
}
