/*
 * Reads an XML asset list from a Resources text file and returns the path attribute of each entry
 * listed under one scene. ScanningAssert loads and parses the file synchronously; if the file is
 * missing it only logs, and IsDone stays false.
 */
using System.Collections.Generic;
using New.PokerCommon.Util;
using System.Xml;
using UnityEngine;

namespace New.PokerCommon.Resource
{
    public class AssetScanResourceXmlMode : IAssetScanMode
    {
        private string m_strFileName = null;
        private string m_strSceneName = null;

        private List<string> m_lisLoadAssetPath = new List<string>();
        private bool m_bDone = false;
        private string xmlContent = "";

        public AssetScanResourceXmlMode(string strFileName, string strSceneName)
        {
            m_strFileName = AssetUtil.resRelativeDir + strFileName;
            m_strSceneName = strSceneName;
        }
        public void ScanningAssert()
        {
            TextAsset asset = Resources.Load(m_strFileName, typeof(TextAsset)) as TextAsset;
            if (asset == null)
            {
                Debug.Log("this " + m_strFileName + " not exists");
            }
            else
            {
                xmlContent = asset.text;
                readConfInfo();
                m_bDone = true;
            }
        }

        public List<string> GetAssertPath()
        {
            return m_lisLoadAssetPath;
        }

        public bool IsDone()
        {
            return m_bDone;
        }
        private void readConfInfo()
        {
            XmlDocument xmlDoc = new XmlDocument();
            // A null resolver stops the parser from fetching external entities or DTDs.
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(xmlContent);
            // Expected shape: a documents root whose child elements carry a name attribute, each
            // holding child elements with a path attribute; for example, a scene child holding two
            // entries gives their two paths in document order.
            XmlNodeList xmlNodeLists = xmlDoc.SelectSingleNode("documents").SelectNodes("*");
            XmlElement currentScene = null;
            foreach (XmlNode xns in xmlNodeLists)
            {
                XmlElement xe = (XmlElement)xns;
                // The first child whose name matches is used, and any later one with the same name
                // is ignored.
                if (xe.GetAttribute("name") == m_strSceneName)
                {
                    currentScene = xe;
                    break;
                }
            }
            if (currentScene == null)
            {
                // No matching scene leaves the list empty, yet ScanningAssert still marks the scan
                // done.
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
