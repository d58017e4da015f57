/*
 * Reads the same scene-keyed XML asset list as the Resources variant, but from the main asset of a
 * bundle file on disk. Init must run before ScanningAssert to build the file path; the scan is
 * synchronous and marks itself done once parsed. Because it is a MonoBehaviour, the loaders
 * destroy it with Object.Destroy when it is among the scanners they release.
 */
using System.Collections.Generic;
using New.PokerCommon.Util;
using UnityEngine;
using System.Xml;

namespace New.PokerCommon.Resource
{
    public class AssetScanXmlMode : MonoBehaviour,IAssetScanMode
    {
        private string m_strFileName = null;
        private string m_strSceneName = null;

        private List<string> m_lisLoadAssetPath = new List<string>();
        private bool m_bDone = false;
        private string xmlContent = "";

        public void Init(string strFileName, string strSceneName)
        {
            // The file is the .dat bundle under the Resources folder of AssetUtil.GetAssetPath(),
            // the same layout that AssetBundleLoad reads.
            m_strFileName = AssetUtil.GetAssetPath() + "Resources/" + AssetUtil.resRelativeDir + strFileName + ".dat";
            m_strSceneName = strSceneName;
            m_strFileName = AssetUtil.ToFilePath(m_strFileName);

        }
        public void ScanningAssert()
        {
            AssetBundle assetBundle = AssetBundle.LoadFromFile(m_strFileName);
            Object obj = assetBundle.mainAsset;

            // The main asset's string form is taken as the XML text.
            xmlContent = obj.ToString();
            readConfInfo();
            // Unload(true) also frees the loaded main asset; the text is already held in
            // xmlContent by this point.
            assetBundle.Unload(true);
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


        private void readConfInfo()
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(xmlContent);
            XmlNodeList xmlNodeLists = xmlDoc.SelectSingleNode("documents").SelectNodes("*");
            XmlElement currentScene = null;
            foreach (XmlNode xns in xmlNodeLists)
            {
                XmlElement xe = (XmlElement)xns;
                if (xe.GetAttribute("name") == m_strSceneName)
                {
                    currentScene = xe;
                    break;
                }
            }
            if (currentScene == null)
            {
                // Without a matching scene the list stays empty, though ScanningAssert still sets
                // m_bDone.
                return;
            }
            XmlNodeList prefabNodeList = currentScene.SelectNodes("*");
            foreach (XmlNode xns1 in prefabNodeList)
            {
                XmlElement xe1 = (XmlElement)xns1;
                m_lisLoadAssetPath.Add(xe1.GetAttribute("path"));

            }


        }
    }
}
