/*
 * Tests the asset loaders, the AssetUtil cache, MusicManage and AdaptiveUtil, each run in a fresh
 * temporary folder that the constructor makes current and Dispose removes. Files are written under
 * Application.dataPath, and scene lists are built from SCENES. A loader component is started
 * through Load, which steps frames until LoadEvents shows the load has ended. Loaders fill
 * AssetUtil's cache per type number and report progress and completion through IAssetLoadEvent,
 * which LoadEvents records for the asserts. The music and camera tests use assets put in that same
 * cache and check the resulting AudioSource and Camera values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using New.PokerCommon.Music;
using New.PokerCommon.Resource;
using New.PokerCommon.Util;
using New.PokerUtil;
using UnityEngine;
using Xunit;

namespace NewPoker.Tests
{
    public class LoadEvents : IAssetLoadEvent
    {
        /// <summary>
        /// One (total, current) pair per progress call, in call order.
        /// </summary>
        public readonly List<(int, int)> Process = new List<(int, int)>();
        /// <summary>
        /// Number of times the loader reported its end; every finished load here must give exactly
        /// 1.
        /// </summary>
        public int Finals;

        public void SetCurrentProcess(int iTotalNum, int iCurrentNum) => Process.Add((iTotalNum, iCurrentNum));
        public void LoadAssetFinal() => Finals++;
    }

    /// <summary>
    /// Each test runs in a temporary folder whose Assets folder is Application.dataPath.
    /// </summary>
    public sealed class ResourceTests : IDisposable
    {
        /// <summary>
        /// Scene list with Hall filled from {0} and Other from {1}, each holding asset elements
        /// made by Assets.
        /// </summary>
        private const string SCENES = "<documents><scene name=\"Hall\">{0}</scene><scene name=\"Other\">{1}</scene></documents>";
        private readonly string m_strOldDir = Environment.CurrentDirectory;
        private readonly string m_strDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public ResourceTests()
        {
            Directory.CreateDirectory(m_strDir);
            Environment.CurrentDirectory = m_strDir;
            // Bundle loads read under bundle/data/ in the data folder; the cache is cleared so no
            // test sees assets left by another.
            AssetUtil.pcPath = Application.dataPath + "/bundle/data/";
            AssetUtil.DestoryAsset();
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = m_strOldDir;
            Directory.Delete(m_strDir, true);
        }

        private static void Write(string strPath, string strText = "")
        {
            string strFile = Path.Combine(Application.dataPath, strPath);
            // Creates missing folders so nested paths such as "Resources/ui/Card.prefab" can be
            // written in one call.
            Directory.CreateDirectory(Path.GetDirectoryName(strFile));
            File.WriteAllText(strFile, strText);
        }

        private static string Assets(params string[] paths) => string.Concat(paths.Select(p => "<asset path=\"" + p + "\"/>"));

        private static LoadEvents Load<T>(IAssetScanMode scan, List<IAssetScanMode> extra, int iType, GameObject warehouse, Func<LoadEvents, bool> until) where T : MonoBehaviour, IAssetLoad, new()
        {
            LoadEvents events = new LoadEvents();
            new GameObject("loader").AddComponent<T>().StartLoad(scan, extra, events, iType, warehouse);
            Frames.Until(() => until(events));
            // Extra frames after the condition let anything the loader does after its final
            // callback happen before the asserts.
            Frames.For(50);
            return events;
        }

        [Fact]
        public void ResourceLoadCachesEveryListedAsset()
        {
            // Hall lists three assets and Other lists Chip; Other is passed as an extra scan.
            Write("Resources/scenes.xml", string.Format(SCENES, Assets("ui/Card", "ui/Text", "sound/Click"), Assets("Chip")));
            Write("Resources/ui/Card.prefab");
            Write("Resources/ui/Text.txt", "hello");
            Write("Resources/sound/Click.wav");
            Write("Resources/Chip.prefab");
            TextAsset cached = new TextAsset("cached");
            // ui/Text is cached before the load so the test can see it is not replaced.
            AssetUtil.SetAsset(1, "ui/Text", cached);
            GameObject warehouse = new GameObject("warehouse");

            LoadEvents events = Load<AssetResourceLoad>(new AssetScanResourceXmlMode("scenes", "Hall"),
                new List<IAssetScanMode> { new AssetScanResourceXmlMode("scenes", "Other") }, 1, warehouse, e => e.Finals > 0);

            Assert.Equal(1, events.Finals);
            // Progress counts only the three Hall assets, even though Chip from the extra scan is
            // loaded as well.
            Assert.Equal(new[] { (3, 1), (3, 2), (3, 3) }, events.Process);
            Assert.Same(cached, AssetUtil.GetAsset(1, "ui/Text"));
            Assert.IsType<AudioClip>(AssetUtil.GetAsset(1, "sound/Click"));
            foreach (string strPath in new[] { "ui/Card", "Chip" })
            {
                // Prefabs are cached as inactive GameObjects named after the file and placed under
                // the warehouse.
                GameObject go = (GameObject)AssetUtil.GetAsset(1, strPath);
                Assert.Equal((Path.GetFileName(strPath), false), (go.name, go.activeSelf));
                Assert.Same(warehouse.transform, go.transform.parent);
            }

            LoadEvents empty = Load<AssetResourceLoad>(new AssetScanResourceXmlMode("scenes", "Nowhere"), new List<IAssetScanMode>(), 1, warehouse, e => e.Finals > 0);
            // An empty scene still reports one step, (1, 1), and one final.
            Assert.Equal(new[] { (1, 1) }, empty.Process);
            Assert.Equal(1, empty.Finals);
            UnityEngine.Object.Destroy(warehouse);
        }

        [Fact]
        public void CoroutineLoadTakesOneAssetAFrame()
        {
            Write("Resources/scenes.xml", string.Format(SCENES, Assets("Card", "Text"), ""));
            Write("Resources/Card.prefab");
            Write("Resources/Text.txt", "hello");
            GameObject warehouse = new GameObject("warehouse");
            LoadEvents events = new LoadEvents();
            new GameObject("loader").AddComponent<AssetCoroutineResourceLoad>().StartLoad(new AssetScanResourceXmlMode("scenes", "Hall"), null, events, 2, warehouse);

            // After the first step the load has not finished; one more frame loads the second
            // asset and ends it, so one asset is taken per frame.
            Frames.Until(() => events.Process.Count == 1);
            Assert.Equal(0, events.Finals);
            UnityHost.StepFrame();
            Assert.Equal(new[] { (2, 1), (2, 2) }, events.Process);
            Assert.Equal(1, events.Finals);
            Assert.Equal("hello", AssetUtil.GetAsset(2, "Text").ToString());
            Assert.Equal(("Card", false), (AssetUtil.GetAsset(2, "Card").name, ((GameObject)AssetUtil.GetAsset(2, "Card")).activeSelf));

            LoadEvents empty = Load<AssetCoroutineResourceLoad>(new AssetScanResourceXmlMode("scenes", "Nowhere"), null, 2, warehouse, e => e.Finals > 0);
            Assert.Equal(new[] { (1, 1) }, empty.Process);
            Assert.Equal(1, empty.Finals);
            UnityEngine.Object.Destroy(warehouse);
        }

        [Fact]
        public void BundleLoadReadsDependenciesFirstAndOnce()
        {
            Write("bundle/data/Resources/scenes.dat", string.Format(SCENES, Assets("a", "b", "gone"), Assets("c")));
            // Dependency lines map an asset to what it needs: a needs dep and shared, and b needs
            // shared.
            Write("bundle/file_game.dat", "<files>\nResources/a\n</files>\nResources/a:Resources/dep,Resources/shared\nResources/b:Resources/shared\n");
            foreach (string strName in new[] { "dep", "shared", "a", "b", "c" })
            {
                Write("bundle/data/Resources/" + strName + ".dat", "text of " + strName);
            }
            GameObject scans = new GameObject("scans");
            AssetScanXmlMode main = scans.AddComponent<AssetScanXmlMode>();
            main.Init("scenes", "Hall");
            AssetScanXmlMode other = scans.AddComponent<AssetScanXmlMode>();
            other.Init("scenes", "Other");
            // Set before the load so the assert after it shows the load leaves the frame rate at
            // 30.
            Application.targetFrameRate = 30;
            // a prefab cached by an earlier load moves to the new warehouse, and its old one goes
            GameObject oldStore = new GameObject("OldStore"), gone = new GameObject("gone");
            gone.transform.parent = oldStore.transform;
            AssetUtil.SetAsset(3, "gone", gone);
            GameObject warehouse = new GameObject("warehouse");

            // "gone" is already cached, so only dep, shared, a, b and c are loaded, giving the
            // five steps asserted below.
            LoadEvents events = Load<AssetBundleLoad>(main, new List<IAssetScanMode> { other }, 3, warehouse, e => e.Finals > 0);

            Assert.Equal(1, events.Finals);
            Assert.Equal(Enumerable.Range(1, 5).Select(i => (5, i)), events.Process);
            // Dependencies are cached before the assets that need them, and shared, needed by both
            // a and b, appears once.
            Assert.Equal(new[] { "gone", "dep", "shared", "a", "b", "c" }, AssetUtil.m_dicAssets[3].Keys);
            Assert.Same(warehouse.transform, gone.transform.parent);
            // Unity's bool test is false for destroyed objects: OldStore, emptied by the move, has
            // been destroyed, and so has the main scan component.
            Assert.False(oldStore);
            Assert.Equal("text of shared", AssetUtil.GetAsset(3, "shared").ToString());
            Assert.Equal(30, Application.targetFrameRate);
            Assert.False(main);
        }

        [Fact]
        public void PathScanListsBundlesDeeperFirst()
        {
            // Only .unity3d files count; the manifest, the text file and the file starting with
            // "skip_" are left out.
            foreach (string strFile in new[] { "scan/top.unity3d", "scan/deep/low.unity3d", "scan/deep/low.unity3d.manifest", "scan/deep/skip_me.unity3d", "scan/note.txt" })
            {
                Write(strFile);
            }
            AssetScanPathMode scan = new AssetScanPathMode("scan", new[] { "skip_" });
            // The scan runs at once, so IsDone is already true when it returns.
            scan.ScanningAssert();
            Assert.True(scan.IsDone());
            // Deeper folders come first; the Select strips the data folder and collapses a doubled
            // slash for the comparison.
            Assert.Equal(new[] { "scan/deep/low.unity3d", "scan/top.unity3d" }, scan.GetAssertPath().Select(p => p.Substring(Application.dataPath.Length + 1).Replace("//", "/")));
        }

        [Fact]
        public void AssetCache()
        {
            GameObject card = new GameObject("card");
            AudioClip clip = new AudioClip();
            AssetUtil.SetAsset(4, "Card", card);
            AssetUtil.SetAsset(4, "clip", clip);
            Assert.Same(card, AssetUtil.GetAsset(4, "Card"));
            // The asserts pin the matching rules: "CLIP" finds the clip stored as "clip", "card"
            // finds nothing for "Card", and another type number finds nothing.
            Assert.Same(clip, AssetUtil.GetAsset(4, "CLIP"));
            Assert.Null(AssetUtil.GetAsset(4, "card"));
            Assert.Null(AssetUtil.GetAsset(5, "Card"));
            // The callback receives only the name and answers for a type that has no entries; it
            // is reset so later lookups do not reach it.
            AssetUtil.SetGetAssetCallback(key => key == "any" ? clip : null);
            Assert.Same(clip, AssetUtil.GetAsset(9, "any"));
            AssetUtil.SetGetAssetCallback(null);

            AssetUtil.DestoryAsset(4, "Card");
            Assert.False(card);
            Assert.Null(AssetUtil.GetAsset(4, "Card"));
            GameObject chip = new GameObject("chip");
            AssetUtil.SetAsset(4, "chip", chip);
            // Clearing type 4 destroys the chip GameObject while the clip object stays alive, and
            // both entries are removed.
            AssetUtil.DestoryAsset(4);
            Assert.Equal((false, true), ((bool)chip, (bool)clip));
            Assert.Null(AssetUtil.GetAsset(4, "clip"));
            GameObject other = new GameObject("other");
            AssetUtil.SetAsset(6, "other", other);
            // With no arguments every type is cleared and the dictionary is left empty.
            AssetUtil.DestoryAsset();
            Assert.False(other);
            Assert.Empty(AssetUtil.m_dicAssets);

            Write("b.dat", "bundle");
            AssetBundle first = AssetBundle.LoadFromFile(Application.dataPath + "/b.dat");
            AssetBundle second = AssetBundle.LoadFromFile(Application.dataPath + "/b.dat");
            // A missing file gives null, while the same file can be loaded twice as separate
            // bundles.
            Assert.Null(AssetBundle.LoadFromFile(Application.dataPath + "/none.dat"));
            AssetUtil.SetAssetBundle(4, "first", first);
            AssetUtil.SetAssetBundle(4, "second", second);
            Assert.Same(first, AssetUtil.GetAssetBundle(4, "FIRST"));
            Assert.Null(AssetUtil.GetAssetBundle(7, "first"));
            // Only the named bundle is unloaded; the other stays until its whole type is cleared.
            AssetUtil.DestoryAssetBundle(4, "first");
            Assert.Equal((false, true), ((bool)first, (bool)second));
            Assert.Null(AssetUtil.GetAssetBundle(4, "first"));
            AssetUtil.DestoryAssetBundle(4);
            Assert.Equal((false, null), ((bool)second, AssetUtil.GetAssetBundle(4, "second")));
        }

        /// <summary>
        /// Reads a private static AudioSource field of MusicManage by name, so the sources it
        /// creates can be inspected.
        /// </summary>
        private static AudioSource Source(string strField) => (AudioSource)typeof(MusicManage).GetField(strField, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        [Fact]
        public void MusicSources()
        {
            GameObject cam = new GameObject("camera");
            cam.AddComponent<Camera>();
            cam.transform.position = new Vector3(1, 2, 3);
            AudioClip bg = new AudioClip(), hit = new AudioClip(), boom = new AudioClip();
            AssetUtil.SetAsset(0, "music/bg", bg);
            AssetUtil.SetAsset(0, "music/hit", hit);
            AssetUtil.SetAsset(0, "sfx/boom", boom);

            // The second argument sets the 2D effect volume and the third the background volume.
            MusicManage.Init("music", 0.5f, 0.8f);
            AudioSource bgSource = Source("m_bgAudio"), effSource = Source("m_effAudio");
            Assert.Equal((0.8f, 0.5f), (MusicManage.GetBgMusicVolum(), MusicManage.Get2DEffMusicVolum()));
            // The effect source is placed at the camera's position, z = 3.
            Assert.Equal(3f, effSource.transform.position.z);

            MusicManage.PlayBackMusic("missing");
            Assert.False(MusicManage.IsPlayingBackMusic());
            // A short name is looked up under the "music" folder given to Init, so "bg" becomes
            // "music/bg"; "missing" has no asset and nothing plays.
            MusicManage.PlayBackMusic("bg");
            Assert.Equal((bg, true, true), (bgSource.clip, bgSource.loop, MusicManage.IsPlayingBackMusic()));
            MusicManage.StopBackMusic();
            Assert.False(MusicManage.IsPlayingBackMusic());
            // Resume starts playback again, and mute and volume changes apply to the playing
            // source.
            MusicManage.ResumeBackMusic();
            MusicManage.MuteBackMusic(true);
            MusicManage.ChangeBgMusicVolum(0.3f);
            Assert.Equal((true, true, 0.3f), (MusicManage.IsPlayingBackMusic(), bgSource.mute, MusicManage.GetBgMusicVolum()));
            // The Absolute form takes a full cache path with no "music/" prefix.
            MusicManage.PlayBackMusicAbsolute("sfx/boom");
            Assert.Same(boom, bgSource.clip);

            MusicManage.Play2DEffMusic("hit");
            // A one-shot effect plays without setting the source's clip; only the looping form
            // sets clip and loop.
            Assert.Equal((null, true), (effSource.clip, MusicManage.IsPlaying2DEffMusic()));
            MusicManage.Play2DEffMusicLoop("hit");
            Assert.Equal((hit, true), (effSource.clip, effSource.loop));
            MusicManage.Stop2DEffMusicLoop();
            Assert.Equal((false, false), (effSource.loop, MusicManage.IsPlaying2DEffMusic()));
            MusicManage.Play2DEffMusicAbsolute("sfx/boom");
            MusicManage.Mute2DEffMusic(true);
            MusicManage.Change2DEffMusicVolum(0.1f);
            Assert.Equal((true, true, 0.1f), (MusicManage.IsPlaying2DEffMusic(), effSource.mute, MusicManage.Get2DEffMusicVolum()));

            AudioSource voice = MusicManage.AddMusicSource("voice", false).GetComponent<AudioSource>();
            MusicManage.OtherPlayMusic("voice", "hit");
            Assert.Equal((hit, true), (voice.clip, voice.isPlaying));
            MusicManage.OtherStopMusic("voice");
            Assert.False(voice.isPlaying);
            // Resuming with another clip name keeps the current clip, hit, as the assert below
            // shows.
            MusicManage.OtherResumeMusic("voice", "bg");
            MusicManage.OtherMuteMusic("voice", true);
            MusicManage.ChangeOtherMusicVolum("voice", 0.2f);
            MusicManage.SetOtherMusicLoop("voice", true);
            // ChangeOtherMusicVolum called with only a name returns the volume.
            Assert.Equal((hit, true, true, 0.2f, true), (voice.clip, voice.isPlaying, voice.mute, MusicManage.ChangeOtherMusicVolum("voice"), voice.loop));
            MusicManage.OtherPlayMusicAbsolute("voice", "sfx/boom");
            Assert.Same(boom, voice.clip);
            // Calls for an unknown source raise no error, and its volume reads as 0.
            MusicManage.OtherPlayMusic("nobody", "hit");
            MusicManage.OtherMuteMusic("nobody", true);
            Assert.Equal(0f, MusicManage.ChangeOtherMusicVolum("nobody"));

            MusicManage.Destroy();
            // Destroy removes the added sources and the background source; Init after it must work
            // again.
            Assert.Equal((false, false), ((bool)voice, (bool)bgSource));
            MusicManage.Init("music", 1f, 1f);
            MusicManage.Destroy();
            UnityEngine.Object.Destroy(cam);
        }

        [Fact]
        public void AdaptiveCameraKeepsTheBaseWidth()
        {
            GameObject go = new GameObject("camera");
            Camera cam = go.AddComponent<Camera>();
            cam.aspect = 4f / 3f;
            AdaptiveUtil adaptive = go.AddComponent<AdaptiveUtil>();
            adaptive.m_camera = cam;
            adaptive.InitOrthographic(5f, 16f / 9f);
            UnityHost.StepFrame();
            // A base size of 5 at 16:9 gives a width of 5 × 16/9 ≈ 8.889; at aspect 4/3 the size
            // becomes 8.889 / (4/3) ≈ 6.667, so size × aspect stays at the base width.
            Assert.Equal(5f * 16f / 9f, cam.orthographicSize * cam.aspect, 3);
            UnityEngine.Object.Destroy(go);
        }
    }
}
