/*
 * Loads asset bundles from disk into a shared cache over repeated timer ticks. StartLoad runs the
 * primary scanner, and ListenLoadAssetPathFinal then ListenOtherLoadAssetPathFinal poll until it
 * and each extra scanner in turn have given their paths. SearchDependAsset prefixes those paths,
 * adds manifest dependencies and drops entries already cached, and BatchLoadAsset then drives
 * LoadAsset and Next through the list. When the list is empty or finished, the frame-rate cap is
 * restored, the primary scanner is released, this component is destroyed and LoadAssetFinal is
 * called.
 */
using System.Collections.Generic;
using New.PokerCommon.Util;
using System.IO;
using UnityEngine;

namespace New.PokerCommon.Resource
{
    public class AssetBundleLoad : MonoBehaviour ,IAssetLoad
    {
        private IAssetLoadEvent m_assetLoadEvent = null;
        private IAssetScanMode m_assetScanMode = null;
        private List<IAssetScanMode> m_lisOtherAssetScanMode = new List<IAssetScanMode>();
        private int m_iOtherCurIndex = 0;
        private int m_iOtherMax = 0;

        private string m_strAssetBundlePath;


        private int m_iType = 0;

        private List<string> m_lisLoadAssetPath = new List<string>();

        private int m_iCurLoadIndex = 0;
        private GameObject m_warehouse;

        /// <summary>
        /// Set when the extra scanner at m_iOtherCurIndex has been started, and cleared when its
        /// paths are taken, so each scanner is started once and only polled after that.
        /// </summary>
        private bool m_bAlreadyStarScan = false;

        private List<AssetBundle> m_lisAssetBundle;

        private int m_iOrginFrameRate = 0;

        public void StartLoad(IAssetScanMode assetScanMode, List<IAssetScanMode> lisOtherAssetScanMode, IAssetLoadEvent assetLoadEvent, int iType, GameObject warehouse)
        {
            m_iOrginFrameRate = Application.targetFrameRate;
            // Unity treats -1 as the platform's default rate, which lifts the app's own cap while
            // loading runs.
            Application.targetFrameRate = -1;
            m_strAssetBundlePath = AssetUtil.GetAssetPath();

            m_warehouse = warehouse;
            m_assetLoadEvent = assetLoadEvent;
            m_assetScanMode = assetScanMode;
            m_iType = iType;
            m_lisOtherAssetScanMode = lisOtherAssetScanMode;
            // The extra list is counted here, so it must not be null; an empty list sends the
            // loader straight from the primary scan to SearchDependAsset.
            m_iOtherMax = lisOtherAssetScanMode.Count;
            m_assetScanMode.ScanningAssert();
            InvokeRepeating("ListenLoadAssetPathFinal", 0.01f, 0.01f);
            DontDestroyOnLoad(m_warehouse);
        }

        public void SetLisAssetBundle(List<AssetBundle> lisAssetBundle)
        {
            m_lisAssetBundle = lisAssetBundle;
        }
        /// <summary>
        /// Manifest entries, looked up by prefixed path; the table is static and only filled while
        /// empty, so every loader after the first reuses the parsed file.
        /// </summary>
        static Dictionary<string, string[]> m_dicDepInfo = new Dictionary<string, string[]>();

        private void ListenLoadAssetPathFinal()
        {
            if (!m_assetScanMode.IsDone())
            {
                return;
            }
            m_lisLoadAssetPath = m_assetScanMode.GetAssertPath();
            CancelInvoke("ListenLoadAssetPathFinal");
            InvokeRepeating("ListenOtherLoadAssetPathFinal", 0.1f, 0.01f);

        }
        /// <summary>
        /// Runs the extra scanners one at a time: one tick starts the current scanner, later ticks
        /// wait for IsDone, and then its paths are appended and the index moves on. Past the last
        /// scanner the timer is cancelled and dependency search begins.
        /// </summary>
        private void ListenOtherLoadAssetPathFinal()
        {
            if (m_iOtherCurIndex >= m_iOtherMax)
            {
                CancelInvoke("ListenOtherLoadAssetPathFinal");
                SearchDependAsset();
                return;
            }
            if (!m_bAlreadyStarScan)
            {
                m_bAlreadyStarScan = true;
                m_lisOtherAssetScanMode[m_iOtherCurIndex].ScanningAssert();
                return;
            }
            if (m_bAlreadyStarScan && (!m_lisOtherAssetScanMode[m_iOtherCurIndex].IsDone()))
            {
                return;
            }
            m_lisLoadAssetPath.AddRange(m_lisOtherAssetScanMode[m_iOtherCurIndex].GetAssertPath());
            m_bAlreadyStarScan = false;
            m_iOtherCurIndex++;
        }

        /// <summary>
        /// Turns the scanned names into the final ordered load list: it prefixes them, expands each
        /// with its manifest dependencies, removes entries already cached and starts batch loading.
        /// </summary>
        private void SearchDependAsset()
        {

            for (int i = 0; i < m_lisLoadAssetPath.Count; i++)
            {
                m_lisLoadAssetPath[i] = "Resources/" +AssetUtil.resRelativeDir + m_lisLoadAssetPath[i];
            }

            if (m_dicDepInfo.Count == 0)
            {
                // The manifest file is taken from the part of the bundle path before its last
                // "data/" segment, so that segment must be present.
                string strDependencyPath = m_strAssetBundlePath.Substring(0, m_strAssetBundlePath.LastIndexOf("data/")) + "file_game.dat";
                strDependencyPath = AssetUtil.ToFilePath(strDependencyPath);

                string strDependencyText = File.ReadAllText(strDependencyPath);

                string[] fileListText = strDependencyText.Split(new char[] { '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries);
                // Only lines after a "</files>" line are dependency entries; without that line
                // iBegin stays 0 and every line is parsed as one.
                int iBegin = 0;
                for (int i = 0; i < fileListText.Length; i++)
                {
                    if (fileListText[i] == "</files>")
                    {
                        iBegin = i + 1;
                        break;
                    }
                }
                for (int i = iBegin; i < fileListText.Length; i++)
                {
                    string[] lineText = fileListText[i].Split(':');
                    // Each entry reads "key:dep1,dep2"; a line with no ':' or a repeated key
                    // throws, since lineText[1] and Dictionary.Add require them.
                    m_dicDepInfo.Add(lineText[0], lineText[1].Split(','));
                }
            }

            // Dependencies are listed before the asset that needs them, and each name appears
            // once: if A needs C and B needs C and A, the list becomes C, A, B.
            List<string> lisCombineFile = new List<string>();
            for (int i = 0; i < m_lisLoadAssetPath.Count; i++)
            {
                List<string> whole = new List<string>();
                if (m_dicDepInfo.ContainsKey(m_lisLoadAssetPath[i]))
                {
                    whole.AddRange(m_dicDepInfo[m_lisLoadAssetPath[i]]);
                }
                whole.Add(m_lisLoadAssetPath[i]);

                //去掉已经打在一起关联的资源
                for (int j = 0; j < whole.Count; j++)
                {
                    if (lisCombineFile.Contains(whole[j]))
                        continue;
                    lisCombineFile.Add(whole[j]);
                }
            }

            m_lisLoadAssetPath = lisCombineFile;

            // This must come before the index reset and the timer, because it removes entries that
            // are already cached.
            ProcessLoadedAsset();

            m_iCurLoadIndex = 0;
            InvokeRepeating("BatchLoadAsset", 0.001f, 0.001f);

        }

        /// <summary>
        /// The cache key of a queued path: the path without the prefix SearchDependAsset gave it.
        /// </summary>
        private static string GetAssetKey(string strPath)
        {
            // Replace strips every occurrence of the prefix, not just a leading one.
            return strPath.Replace("Resources/" + AssetUtil.resRelativeDir, "");
        }

        /// <summary>
        /// Moves cached instances into the current warehouse and drops their paths from the load
        /// list. The parent of the last cached GameObject found is taken as the previous warehouse;
        /// all its children are reparented, and that emptied parent is destroyed.
        /// </summary>
        private void ProcessLoadedAsset()
        {
            GameObject objParent = null;
            for (int i = 0; i < m_lisLoadAssetPath.Count; i++)
            {
                Object objectPrefab = AssetUtil.GetAsset(m_iType, GetAssetKey(m_lisLoadAssetPath[i]));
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
                    // Reparenting removes the child from objParent, so index 0 always names the
                    // next one and the loop runs for the original child count.
                    objParent.transform.GetChild(0).parent = m_warehouse.transform;
                }
            }

            for (int i = 0; i < m_lisLoadAssetPath.Count; i++)
            {
                string strName = GetAssetKey(m_lisLoadAssetPath[i]);
                Object objectPrefab = AssetUtil.GetAsset(m_iType, strName);
                if (objectPrefab != null)
                {
                    m_lisLoadAssetPath.RemoveAt(i);
                    i--;
                }
            }
            if (objParent != null)
            {
                Object.Destroy(objParent);
            }
            Debug.Log("m_lisLoadAssetPathCount:" + m_lisLoadAssetPath.Count);
        }
        /// <summary>
        /// Each timer tick loads up to five entries.
        /// </summary>
        private void BatchLoadAsset()
        {
            for (int i = 0; i < 5; i++)
            {
                LoadAsset();
                // Checked after each call, so once the loader has finished, no further LoadAsset
                // runs in the same tick.
                if (!(m_lisLoadAssetPath.Count > 0) || m_iCurLoadIndex >= m_lisLoadAssetPath.Count)
                {
                    CancelInvoke();
                    return;
                }
            }

        }

        /// <summary>
        /// Loads the bundle at m_iCurLoadIndex and caches its main asset under the unprefixed key;
        /// an empty list finishes at once, with progress reported as 1 of 1.
        /// </summary>
        private void LoadAsset()
        {

            if (!(m_lisLoadAssetPath.Count > 0))
            {
                if (m_assetLoadEvent != null)
                {
                    m_assetLoadEvent.SetCurrentProcess(1, 1);
                }
                Application.targetFrameRate = m_iOrginFrameRate;
                Resources.UnloadUnusedAssets();
                if (m_assetScanMode is Object)
                {
                     Object.Destroy(m_assetScanMode as Object);
                }
                else
                {
                    m_assetScanMode = null;
                }
                // Destroy takes effect at the end of the frame, so the LoadAssetFinal call below
                // still runs.
                Object.Destroy(this);

                m_assetLoadEvent.LoadAssetFinal();
                CancelInvoke();
                return;
            }

            string path = m_strAssetBundlePath + m_lisLoadAssetPath[m_iCurLoadIndex]+".dat";
            path = AssetUtil.ToFilePath(path);
            // A missing bundle file is skipped but still counted in progress, so the reported
            // count still reaches the list length.
            if (!File.Exists(path))
            {
                if (m_assetLoadEvent != null)
                {
                    m_assetLoadEvent.SetCurrentProcess(m_lisLoadAssetPath.Count, m_iCurLoadIndex + 1);
                }
                Next();
                return;
            }
            AssetBundle assetBundle = AssetBundle.LoadFromFile(path);
            Object obj = assetBundle.mainAsset;
            // The asset outlives its bundle, so the bundle can be loaded again later.
            assetBundle.Unload(false);
            path = GetAssetKey(m_lisLoadAssetPath[m_iCurLoadIndex]);
            if (obj is GameObject)
            {
                GameObject go = Object.Instantiate(obj) as GameObject;
                // Loaded GameObjects are cached as inactive instances under the warehouse, renamed
                // without "(Clone)" to match their prefab; other assets are cached as loaded.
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
            Next();
        }

        /// <summary>
        /// Advances the index; past the last entry it performs the same teardown as the empty-list
        /// branch of LoadAsset.
        /// </summary>
        private void Next()
        {

            m_iCurLoadIndex++;
            if (m_iCurLoadIndex < m_lisLoadAssetPath.Count)
            {
                return;
            }

            Application.targetFrameRate = m_iOrginFrameRate;
            Resources.UnloadUnusedAssets();
            if (m_assetScanMode is Object)
            {
                Object.Destroy(m_assetScanMode as Object);
            }
            else
            {
                m_assetScanMode = null;
            }
            Object.Destroy(this);

            m_assetLoadEvent.LoadAssetFinal();

            CancelInvoke();
        }
    }

}
