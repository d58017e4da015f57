/*
 * Keeps Unity assets and AssetBundles in static two-level caches, keyed first by an integer asset
 * type and then by a string key. Set* methods fill the caches, Get* methods look up an exact key
 * and then its lowercase form, and DestoryAsset/DestoryAssetBundle remove entries and unload what
 * they held. When a callback is installed with SetGetAssetCallback, GetAsset sends every request
 * to it and skips the asset cache. GetAssetPath picks the bundle folder for the running platform,
 * and ToFilePath adjusts separators for the local file system.
 */
namespace New.PokerCommon.Util
{
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// 这是素材提取工具，跨模块调用时，要求引用该类的引用需要写在最前面
    /// </summary>
    public class AssetUtil
    {
        /// <summary>
        /// 为了部分模块使用自己的素材路径而不是全部通过ResourceMgr加载
        /// </summary>
        public delegate Object GetAssetDelegate(string str);

        /// <summary>
        /// While this is set, GetAsset ignores iType and m_dicAssets and returns whatever the
        /// callback gives back, null included.
        /// </summary>
        private static GetAssetDelegate s_getAssetCallback = null;
	
        /// <summary>
        /// PC机存放Bundle路径
        /// </summary>
        public static string pcPath = Application.dataPath + "/bundle/data/";
        /// <summary>
        /// Android存放Bundle路径
        /// </summary>
        public static string andriodPath = Application.persistentDataPath + "/bundle/data/";
        /// <summary>
        /// IOS存放Bundle路径
        /// </summary>
        public static string iosPath = Application.persistentDataPath + "/bundle/data/";
        /// <summary>
        /// 打出来的素材的相对路径
        /// </summary>
        public static string resRelativeDir = "";

        /// <summary>
        /// 按素材类型缓存的素材
        /// </summary>
        public static Dictionary<int, Dictionary<string, Object>> m_dicAssets = new Dictionary<int, Dictionary<string, Object>>();

        /// <summary>
        /// 按素材类型缓存的AssetBundle
        /// </summary>
        public static Dictionary<int, Dictionary<string, AssetBundle>> m_dicAssetBundle = new Dictionary<int, Dictionary<string, AssetBundle>>();

        /// <summary>
        /// Turns a bundle path into a file path: backslashes only where they are the separator, so
        /// Android and iOS paths keep their slashes.
        /// </summary>
        public static string ToFilePath(string strPath)
        {
            if (System.IO.Path.DirectorySeparatorChar == '\\')
            {
                strPath = strPath.Replace("/", "\\");
                strPath = strPath.Replace("file:\\\\", "file://");
            }
            return strPath;
        }

        /// <summary>
        /// 返回存放Bundle 的文件路径【相关文件路径需要再对应平台的基础上添加子路径】
        /// </summary>
        /// <returns></returns>
        public static string GetAssetPath()
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                return andriodPath;
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                return iosPath;
            }
            else
            {
                // Any platform other than Android and iPhone uses pcPath, including the editor and
                // desktop players.
                return pcPath;
            }
        }

        /// <summary>
        /// 存储素材
        /// </summary>
        /// <param name="strKey">存储素材的key</param>
        /// <param name="asset">unity3d 素材</param>
        /// <param name="iType">素材类型</param>
        public static void SetAsset(int iType, string strKey, Object asset)
        {
            Dictionary<string, Object> dicAssets;

            if (m_dicAssets.ContainsKey(iType))
            {
                dicAssets = m_dicAssets[iType];
            }
            else
            {
                // The inner dictionary is created the first time a type is used.
                dicAssets = new Dictionary<string, Object>();
                m_dicAssets[iType] = dicAssets;
            }

            // Storing an existing key replaces the old asset without destroying it.
            dicAssets[strKey] = asset;
        }

        public static void SetGetAssetCallback(GetAssetDelegate callback)
        {
            s_getAssetCallback = callback;
        }

        /// <summary>
        /// 取得素材
        /// </summary>
        /// <param name="strKey"></param>
        /// <param name="iType"></param>
        /// <returns></returns>
        public static Object GetAsset(int iType, string strKey)
        {
            if (s_getAssetCallback != null)
            {
                return s_getAssetCallback(strKey);
            }
            else
            {
                // An unknown type returns null instead of throwing.
                if (!m_dicAssets.ContainsKey(iType))
                {
                    return null;
                }

                Dictionary<string, Object> dicAssets = m_dicAssets[iType];

                if (dicAssets.ContainsKey(strKey))
                {
                    return dicAssets[strKey];
                }
                else if (dicAssets.ContainsKey(strKey.ToLower()))
                {
                    return dicAssets[strKey.ToLower()];
                }

                return null;
            }
           
        }

        /// <summary>
        /// 删除暂用素材（特性：过度场景时使用，used）
        /// </summary>
        /// <param name="strKey"></param>
        /// <param name="itype"></param>
        public static void DestoryAsset(int iType, string strkey)
        {
            if (!m_dicAssets.ContainsKey(iType))
            {
                return;
            }

            Dictionary<string, Object> dicAssets = m_dicAssets[iType];

            if (!dicAssets.ContainsKey(strkey))
            {
                return;
            }

            // Object.Destroy takes effect at the end of the frame. The entry is removed right
            // away, and UnloadUnusedAssets then frees assets nothing else references.
            Object.Destroy(dicAssets[strkey]);
            dicAssets.Remove(strkey);
            Resources.UnloadUnusedAssets();
            
        }

        /// <summary>
        /// 删除相应类型的素材
        /// </summary>
        /// <param name="itype"></param>
        public static void DestoryAsset(int iType)
        {
            if (!m_dicAssets.ContainsKey(iType))
            {
                return;
            }

            Dictionary<string, Object> dicAssets = m_dicAssets[iType];

            foreach (var kvp in dicAssets)
            {
                if (kvp.Value is AudioClip)
                {
                    continue;
                }
                if (kvp.Value is GameObject)
                {
                    Object.Destroy(kvp.Value);

                }
            }
            // The emptied inner dictionary stays registered under iType, so a later SetAsset
            // reuses it.
            m_dicAssets[iType].Clear();
            DestroyUnusedAssets();
        }

        /// <summary>
        /// 销毁掉缓存的所有素材
        /// </summary>
        public static void DestoryAsset()
        {
            foreach (var kvpType in m_dicAssets)
            {
                var dicAssets = kvpType.Value;

                foreach (var kvp in dicAssets)
                {
                    if (kvp.Value is AudioClip)
                    {
                        continue;
                    }
                    if (kvp.Value is GameObject)
                    {
                        Object.Destroy(kvp.Value);
                    }
                }
            }

            // Unlike the per-type overload, this removes the outer entries too.
            m_dicAssets.Clear();

            DestroyUnusedAssets();
        }

        public static void DestroyUnusedAssets()
        {
            // Resources.UnloadUnusedAssets runs asynchronously, and its operation is not waited on
            // here.
            Resources.UnloadUnusedAssets();
        }


       /// <summary>
       /// 缓存素材
       /// </summary>
       /// <param name="iType">素材类型</param>
       /// <param name="strKey">存储素材的key</param>
       /// <param name="asset">unity3d 素材</param>
        public  static void SetAssetBundle(int iType, string strKey, AssetBundle asset)
        {
            Dictionary<string, AssetBundle> dicAssets;

            if (m_dicAssetBundle.ContainsKey(iType))
            {
                dicAssets = m_dicAssetBundle[iType];
            }
            else
            {
                dicAssets = new Dictionary<string, AssetBundle>();
                m_dicAssetBundle[iType] = dicAssets;
            }

            // Replacing an existing key drops the reference to the old bundle without unloading
            // it.
            dicAssets[strKey] = asset;
        }

        /// <summary>
        /// 根据相应的素材类型和素材的key值，取出素材
        /// </summary>
        /// <param name="iType">素材类型</param>
        /// <param name="strKey">素材的key</param>
        /// <returns></returns>
        public  static AssetBundle GetAssetBundle(int iType, string strKey)
        {
            if (!m_dicAssetBundle.ContainsKey(iType))
            {
                return null;
            }

            Dictionary<string, AssetBundle> dicAssets = m_dicAssetBundle[iType];

            if (dicAssets.ContainsKey(strKey))
            {
                return dicAssets[strKey];
            }
            else if (dicAssets.ContainsKey(strKey.ToLower()))
            {
                return dicAssets[strKey.ToLower()];
            }

            return null;
        }

        /// <summary>
        /// 根据素材类型和素材的key值，删除相应的素材，资源引用计数归零
        /// </summary>
        /// <param name="iType"></param>
        /// <param name="strkey"></param>
        public static void DestoryAssetBundle(int iType, string strkey)
        {
            if (!m_dicAssetBundle.ContainsKey(iType))
            {
                return;
            }

            Dictionary<string, AssetBundle> dicAssets = m_dicAssetBundle[iType];

            if (!dicAssets.ContainsKey(strkey))
            {
                return;
            }

            // Unload(true) also unloads every object loaded from this bundle, including ones still
            // in use.
            dicAssets[strkey].Unload(true);
            dicAssets.Remove(strkey);
            Resources.UnloadUnusedAssets();
        }

        /// <summary>
        /// 删除相应素材类型对应的素材
        /// </summary>
        /// <param name="iType"></param>
        public  static void DestoryAssetBundle(int iType)
        {
            if (!m_dicAssetBundle.ContainsKey(iType))
            {
                return;
            }

            Dictionary<string, AssetBundle> dicAssets = m_dicAssetBundle[iType];

            foreach (var kvp in dicAssets)
            {
                kvp.Value.Unload(true);
            }

            // The dictionary is cleared only after the loop, because changing it inside the
            // foreach would throw.
            m_dicAssetBundle[iType].Clear();

            Resources.UnloadUnusedAssets();
        }
    }

}
