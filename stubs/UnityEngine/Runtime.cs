// Stand-in for Unity's runtime services (Debug, Time, Application, Resources, AssetBundle, assets,
// PlayerPrefs, WWW): the members this project calls, working on files and the network for real.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }

    public static class Time
    {
        private static readonly Stopwatch s_watch = Stopwatch.StartNew();
        public static float realtimeSinceStartup => (float)s_watch.Elapsed.TotalSeconds;
    }

    public enum RuntimePlatform
    {
        WindowsPlayer = 2,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
    }

    public static class Application
    {
        public static string dataPath => Environment.CurrentDirectory + "/Assets";
        /// <summary>
        /// The same folder as dataPath here; in Unity it is a separate writable per-user folder.
        /// </summary>
        public static string persistentDataPath => dataPath;
        /// <summary>
        /// Always LinuxPlayer, whatever the host.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static int targetFrameRate = -1;
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
        public override string ToString() => text;
    }

    public class AudioClip : Object { }

    public static class Resources
    {
        /// <summary>
        /// Reads &lt;dataPath&gt;/Resources/&lt;path&gt;.&lt;ext&gt;: .wav is an AudioClip, .prefab a GameObject,
        /// anything else a TextAsset; null when missing.
        /// </summary>
        public static Object Load(string path) => Load(path, typeof(Object));

        public static Object Load(string path, Type systemTypeInstance)
        {
            string strFile = Application.dataPath + "/Resources/" + path;
            string strDir = Path.GetDirectoryName(strFile);
            if (!Directory.Exists(strDir)) return null;
            foreach (string strFound in Directory.GetFiles(strDir, Path.GetFileName(strFile) + ".*"))
            {
                string strName = Path.GetFileNameWithoutExtension(strFound);
                Object asset;
                switch (Path.GetExtension(strFound))
                {
                    case ".wav": asset = new AudioClip { name = strName }; break;
                    // A prefab gives an empty GameObject named after the file, and the file's
                    // contents are not read.
                    case ".prefab": asset = new GameObject(strName); break;
                    default: asset = new TextAsset(File.ReadAllText(strFound)) { name = strName }; break;
                }
                if (systemTypeInstance.IsInstanceOfType(asset)) return asset;
            }
            return null;
        }

        /// <summary>
        /// Does nothing in this stub; Unity frees unreferenced assets.
        /// </summary>
        public static void UnloadUnusedAssets() { }
    }

    public class AssetBundle : Object
    {
        public Object mainAsset { get; private set; }

        /// <summary>
        /// Null for a missing file; otherwise the bundle's main asset is the file's text.
        /// </summary>
        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path)) return null;
            string strName = Path.GetFileName(path.Replace('\\', '/')).Split('.')[0];
            return new AssetBundle { name = strName, mainAsset = new TextAsset(File.ReadAllText(path)) { name = strName } };
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects) Destroy(mainAsset);
            Destroy(this);
        }
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Kept in memory only and never written to disk, unlike Unity's PlayerPrefs.
        /// </summary>
        private static readonly Dictionary<string, string> s_dicValues = new Dictionary<string, string>();

        public static string GetString(string key, string defaultValue) => s_dicValues.TryGetValue(key, out string value) ? value : defaultValue;
        public static void SetString(string key, string value) => s_dicValues[key] = value;
    }

    /// <summary>
    /// A real HTTP GET, done on a worker thread.
    /// </summary>
    public class WWW
    {
        private volatile bool m_bDone;

        public WWW(string url)
        {
            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                    request.Proxy = null;
                    using (WebResponse response = request.GetResponse())
                    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    {
                        text = reader.ReadToEnd();
                    }
                }
                catch (Exception e)
                {
                    error = e.Message;
                }
                m_bDone = true;
            });
        }

        public bool isDone => m_bDone;
        public string text { get; private set; }
        public string error { get; private set; }
    }
}
