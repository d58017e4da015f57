/*
 * Collects, in one synchronous pass, the full paths of .unity3d files under a folder of
 * Application.dataPath, leaving out any path that contains an excluded substring. ScanningAssert
 * does the whole walk and then marks the scan done, so IsDone is true as soon as it returns.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace New.PokerCommon.Resource
{
    public class AssetScanPathMode : IAssetScanMode
    {

        private string m_strPath = "";
        private string[] m_strArrNotLoadAssetPath = new string[0];
        private List<string> m_lisLoadAssetPath = new List<string>();
        private bool m_bDone = false;
        public AssetScanPathMode(string strPath, string[] strArrNotLoadAssetPath)
        {
            m_strPath = Application.dataPath + "/" + strPath;
            m_strArrNotLoadAssetPath = strArrNotLoadAssetPath;
        }

        public void ScanningAssert()
        {
            // Each call scans again and appends to the same list, so a second call adds
            // duplicates.
            scanning(m_strPath, m_strArrNotLoadAssetPath);
            m_bDone = true;
        }

        public bool IsDone()
        {
            return m_bDone;
        }

        public List<string> GetAssertPath()
        {
            return m_lisLoadAssetPath;
        }

        /// <summary>
        /// Depth-first, so files in subdirectories are listed before the directory's own files.
        /// </summary>
        private void scanning(string strPath,string[] strArrNotLoadAssetPath)
        {
            string[] strArrDirs = Directory.GetDirectories(strPath);
            foreach (string str in strArrDirs)
            {
                scanning(str + "/",strArrNotLoadAssetPath);
            }

            bool isExcluded = false;
            string[] paths = Directory.GetFiles(strPath);
            foreach (string path in paths)
            {
                if (!path.Contains(".unity3d"))
                {
                    continue;
                }

                // A path containing ".unity3d." has a further extension after .unity3d and is
                // skipped.
                if (path.Contains(".unity3d."))
                {
                    continue;
                }

                isExcluded = false;
                for (int j = 0; j < strArrNotLoadAssetPath.Length; j++)
                {
                    // Exclusions match anywhere in the full path, folder names included.
                    if (path.Contains(strArrNotLoadAssetPath[j]))
                    {
                        isExcluded = true;
                        break;
                    }
                }

                if (isExcluded)
                {
                    continue;
                }

                m_lisLoadAssetPath.Add(path);
            }
        }

    }
}
