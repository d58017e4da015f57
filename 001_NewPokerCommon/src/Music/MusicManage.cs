/*
 * Plays game audio through Unity AudioSource components on GameObjects it creates. Init builds a
 * background source and a 2D effect source. AddMusicSource can add more sources, and the Other*
 * methods drive them by name. Every play call first gets a clip from GetAudio or GetAudioAbsolute,
 * which load it through AssetUtil.GetAsset and keep it in a static cache keyed by the name passed
 * in. All state is static and shared, so Init must run before the background and effect methods,
 * which use the captured sources without checks. Destroy removes every source and empties the clip
 * cache.
 */
using New.PokerCommon.Util;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace New.PokerCommon.Music
{
    /// <summary>
    /// 音乐管理类
    /// </summary>
    public class MusicManage
    {
        /// <summary>
        /// 背景音乐标记
        /// </summary>
        public const string BG_MUSIC_KEY = "bgMusic";

        /// <summary>
        /// 2D音效标记
        /// </summary>
        public const string EFF_2D_MUSIC_KEY = "eff2dMusic";

        /// <summary>
        /// GetAudio joins this prefix as path + "/" + name; until Init or ChangeDefaultMusicPath
        /// sets it, lookups use "/" + name.
        /// </summary>
        private static string m_strCommonMusicPath = "";
        /// <summary>
        /// The two sources made by Init are also registered in m_dicAudioResources under
        /// BG_MUSIC_KEY and EFF_2D_MUSIC_KEY, so the Other* methods can reach them by those keys.
        /// </summary>
        private static GameObject m_bgMusic = null;
        private static GameObject m_effMusic = null;
        private static AudioSource m_bgAudio = null;
        private static AudioSource m_effAudio = null;
        /// <summary>
        /// Shared by GetAudio and GetAudioAbsolute and keyed by the string each receives, so a name
        /// cached by one lookup is returned by the other without loading again.
        /// </summary>
        private static Dictionary<string, AudioClip> m_dicAudioClips = new Dictionary<string, AudioClip>();
        /// <summary>
        /// Holds every source created by AddMusicSource, including the two from Init.
        /// </summary>
        private static Dictionary<string, GameObject> m_dicAudioResources = new Dictionary<string, GameObject>();

        /// <summary>
        /// 初始化背景音乐和2D音效
        /// </summary>
        /// <param name="strCommonMusicPath">默认音乐路径</param>
        /// <param name="f2DEffVolumm">2D音效音量</param>
        /// <param name="fBgVolum">背景音乐音量</param>
        public static void Init(string strCommonMusicPath, float f2DEffVolumm, float fBgVolum)
        {
            // Dictionary.Add throws for a key that is already registered, so calling Init a second
            // time throws unless Destroy has cleared the sources first.
            m_bgMusic = AddMusicSource(BG_MUSIC_KEY, true);
            m_effMusic = AddMusicSource(EFF_2D_MUSIC_KEY, true);
            // Kept so the background and effect methods can use the sources without calling
            // GetComponent each time.
            m_bgAudio = m_bgMusic.GetComponent<AudioSource>();
            m_effAudio = m_effMusic.GetComponent<AudioSource>();
            // The volumes are applied after the sources are captured, because the volume setters
            // write through m_effAudio and m_bgAudio.
            ChangeDefaultMusicPath(strCommonMusicPath);
            Change2DEffMusicVolum(f2DEffVolumm);
            ChangeBgMusicVolum(fBgVolum);
        }

        /// <summary>
        /// 添加一个音源
        /// </summary>
        /// <param name="musicName">音源名称</param>
        /// <param name="b2D">是否2D音源（放在主摄像机的位置）</param>
        public static GameObject AddMusicSource(string musicName, bool b2D)
        {
            GameObject musicObject = new GameObject(musicName);
            musicObject.AddComponent<AudioSource>();
            if (b2D)
            {
                // Camera.main must exist here. Its position is copied once, so the source does not
                // follow the camera afterwards.
                musicObject.transform.position = Camera.main.transform.position;
            }
            // Names must be unique, because Add throws for a name that is already registered.
            m_dicAudioResources.Add(musicName, musicObject);
            return musicObject;
        }

        /// <summary>
        /// 播放背景音乐（默认路径下）
        /// </summary>
        public static void PlayBackMusic(string bgMusic)
        {
            // If the clip cannot be found, the current background music is left untouched.
            AudioClip clip = GetAudio(bgMusic);
            if (clip != null)
            {
                AudioSource source = m_bgAudio;
                source.loop = true;
                source.clip = clip;
                // Stopping before Play restarts the clip from its beginning, even when the same
                // clip is already playing.
                source.Stop();
                source.Play();
            }
        }

        /// <summary>
        /// 播放背景音乐（完整路径）
        /// </summary>
        public static void PlayBackMusicAbsolute(string bgMusic)
        {
            // Same flow as PlayBackMusic, but the string is used as the whole asset path and also
            // as the cache key.
            AudioClip clip = GetAudioAbsolute(bgMusic);
            if (clip != null)
            {
                AudioSource source = m_bgAudio;
                source.loop = true;
                source.clip = clip;
                source.Stop();
                source.Play();
            }
        }

        public static void StopBackMusic()
        {
            m_bgAudio.Stop();
        }

        public static void ResumeBackMusic()
        {
            // After StopBackMusic has run, Play starts the clip again from its beginning.
            m_bgAudio.Play();
        }

        public static void MuteBackMusic(bool bMute)
        {
            // A muted source keeps playing silently, so IsPlayingBackMusic still returns true.
            m_bgAudio.mute = bMute;
        }

        public static bool IsPlayingBackMusic()
        {
            return m_bgAudio.isPlaying;
        }

        public static void ChangeBgMusicVolum(float volum)
        {
            m_bgAudio.volume = volum;
        }

        public static float GetBgMusicVolum()
        {
            return m_bgAudio.volume;
        }

        /// <summary>
        /// 播放一次2D音效（默认路径下）
        /// </summary>
        public static void Play2DEffMusic(string effMusic)
        {
            AudioClip clip = GetAudio(effMusic);
            if (clip != null)
            {
                // PlayOneShot leaves the source's clip unchanged and can overlap other sounds. It
                // still uses this source's volume and mute settings.
                m_effAudio.PlayOneShot(clip);
            }
        }

        /// <summary>
        /// 播放一次2D音效（完整路径）
        /// </summary>
        public static void Play2DEffMusicAbsolute(string effMusic)
        {
            AudioClip clip = GetAudioAbsolute(effMusic);
            if (clip != null)
            {
                m_effAudio.PlayOneShot(clip);
            }
        }

        /// <summary>
        /// 循环播放2D音效
        /// </summary>
        public static void Play2DEffMusicLoop(string effMusic)
        {
            AudioClip clip = GetAudio(effMusic);
            if (clip != null)
            {
                AudioSource source = m_effAudio;
                // The looping clip goes onto the same source as the one-shots, so Mute2DEffMusic
                // and Change2DEffMusicVolum affect both.
                source.clip = clip;
                source.loop = true;
                source.Play();
            }
        }

        public static void Stop2DEffMusicLoop()
        {
            AudioSource source = m_effAudio;
            // Loop is cleared so that a later Play on this source does not keep repeating.
            source.loop = false;
            source.Stop();
        }

        public static void Mute2DEffMusic(bool bMute)
        {
            m_effAudio.mute = bMute;
        }

        public static bool IsPlaying2DEffMusic()
        {
            return m_effAudio.isPlaying;
        }

        public static void Change2DEffMusicVolum(float volum)
        {
            m_effAudio.volume = volum;
        }

        public static float Get2DEffMusicVolum()
        {
            return m_effAudio.volume;
        }

        /// <summary>
        /// 用指定音源播放音乐（默认路径下）
        /// </summary>
        /// <param name="key">音源名称</param>
        /// <param name="effMusic">音乐名称</param>
        public static void OtherPlayMusic(string key, string effMusic)
        {
            // For an unknown key nothing happens, and the clip is not even loaded.
            if (!m_dicAudioResources.ContainsKey(key)) return;
            AudioClip clip = GetAudio(effMusic);
            if (clip != null)
            {
                // The loop setting is not changed here; SetOtherMusicLoop controls it for these
                // sources.
                AudioSource source = m_dicAudioResources[key].GetComponent<AudioSource>();
                source.clip = clip;
                source.Stop();
                source.Play();
            }
        }

        /// <summary>
        /// 用指定音源播放音乐（完整路径）
        /// </summary>
        /// <param name="key">音源名称</param>
        /// <param name="effMusic">音乐完整路径</param>
        public static void OtherPlayMusicAbsolute(string key, string effMusic)
        {
            if (!m_dicAudioResources.ContainsKey(key)) return;
            AudioClip clip = GetAudioAbsolute(effMusic);
            if (clip != null)
            {
                AudioSource source = m_dicAudioResources[key].GetComponent<AudioSource>();
                source.clip = clip;
                source.Stop();
                source.Play();
            }
        }

        public static void OtherStopMusic(string key)
        {
            if (!m_dicAudioResources.ContainsKey(key)) return;
            m_dicAudioResources[key].GetComponent<AudioSource>().Stop();
        }

        public static void OtherResumeMusic(string key, string effMusic)
        {
            if (!m_dicAudioResources.ContainsKey(key)) return;
            // Plays whatever clip the named source already holds.
            m_dicAudioResources[key].GetComponent<AudioSource>().Play();
        }

        public static void OtherMuteMusic(string key, bool bMute)
        {
            if (!m_dicAudioResources.ContainsKey(key)) return;
            m_dicAudioResources[key].GetComponent<AudioSource>().mute = bMute;
        }

        public static void ChangeOtherMusicVolum(string key, float volum)
        {
            if (!m_dicAudioResources.ContainsKey(key)) return;
            m_dicAudioResources[key].GetComponent<AudioSource>().volume = volum;
        }

        /// <summary>
        /// 取得指定音源的音量，音源不存在时返回0
        /// </summary>
        public static float ChangeOtherMusicVolum(string key)
        {
            if (!m_dicAudioResources.ContainsKey(key)) return 0f;
            return m_dicAudioResources[key].GetComponent<AudioSource>().volume;
        }

        public static void SetOtherMusicLoop(string key, bool loop)
        {
            if (!m_dicAudioResources.ContainsKey(key)) return;
            m_dicAudioResources[key].GetComponent<AudioSource>().loop = loop;
        }

        public static void ChangeDefaultMusicPath(string strCommonMusicPath)
        {
            // Names that are already cached keep their clip, so only names loaded later use the
            // new path.
            m_strCommonMusicPath = strCommonMusicPath;
        }

        /// <summary>
        /// 销毁所有音源并清空缓存的音乐
        /// </summary>
        public static void Destroy()
        {
            // Destroys every registered source, including the two from Init. The cached clips are
            // dropped from the dictionary but not unloaded here.
            foreach (KeyValuePair<string, GameObject> kvp in m_dicAudioResources)
            {
                UnityEngine.Object.Destroy(kvp.Value);
            }
            m_dicAudioResources.Clear();
            m_dicAudioClips.Clear();
        }

        /// <summary>
        /// 从默认路径下取得音乐
        /// </summary>
        private static AudioClip GetAudio(string musicName)
        {
            // On a cache miss the clip is loaded as asset type 0. For example, a path of "Sound"
            // and a name of "win" give "Sound/win".
            if (!m_dicAudioClips.ContainsKey(musicName))
            {
                UnityEngine.Object asset = AssetUtil.GetAsset(0, m_strCommonMusicPath + "/" + musicName);
                if (asset != null)
                {
                    // If the asset is not an AudioClip, null is stored, and every later call for
                    // this name returns null.
                    m_dicAudioClips[musicName] = asset as AudioClip;
                }
                else
                {
                    // A missing asset is not cached, so the next call tries to load it again.
                    return null;
                }
            }
            return m_dicAudioClips[musicName];
        }

        /// <summary>
        /// 按完整路径取得音乐
        /// </summary>
        private static AudioClip GetAudioAbsolute(string musicName)
        {
            // Same as GetAudio, except that the given string is both the full asset path and the
            // cache key.
            if (!m_dicAudioClips.ContainsKey(musicName))
            {
                UnityEngine.Object asset = AssetUtil.GetAsset(0, musicName);
                if (asset != null)
                {
                    m_dicAudioClips[musicName] = asset as AudioClip;
                }
                else
                {
                    return null;
                }
            }
            return m_dicAudioClips[musicName];
        }
    }

    /// <summary>
    /// 音乐初始化信息
    /// </summary>
    public class MusicInitInfo
    {
        /// <summary>
        /// These fields match the three parameters of Init, with both volumes defaulting to 1 and
        /// the path to empty.
        /// </summary>
        public string defaultMusicPath = "";
        public float default2DEffVolum = 1f;
        public float defaultBgVolum = 1f;
    }
}
