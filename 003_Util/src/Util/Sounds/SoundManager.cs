/*
 * Singleton that plays background music on the single AudioSource of its object, and each sound
 * effect on its own AudioSource added to the same object. Clips are loaded asynchronously from
 * Resources, either one enum value at a time from fixed folders or in bulk from a SoundsObject
 * asset whose clip names must parse as BGM or SE values. Start begins bulk loads from the two
 * configured paths and sets completion flags when they finish. Play methods throw for a clip that
 * is not loaded, so callers wait for these flags or a load callback first. Fades tween the stored
 * volume to zero with iTween, stop the targets, then restore the earlier volume.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Util.Singleton;

namespace Util.Sounds
{
    [RequireComponent(typeof(AudioSource))]
    public class SoundManager : SingletonMonoBehaviour<SoundManager>
    {
        /// <summary>
        /// Volumes applied when a sound starts; the Change methods also update sounds that are
        /// already playing.
        /// </summary>
        public float BGMVolume = 1f;
        public float SEVolume = 1f;

        /// <summary>
        /// Shared by every BGM, so only one BGM sounds at a time.
        /// </summary>
        private AudioSource bgmSource;

        [SerializeField,Tooltip("開始時に読み込むBGMのSoundObjectsのパス")]
        private string startBGMPath = "ScriptableObjects/Sounds/BGM";
        [SerializeField,Tooltip("開始時に読み込むSEのSoundObjectsのパス")]
        private string startSEPath = "ScriptableObjects/Sounds/SE";

        /// <summary>
        /// Folder prefixes for loading by enum value; the resource file name must equal the enum
        /// name.
        /// </summary>
        private const string bgmDir = "Sounds/BGM/";
        private string seDir = "Sounds/SE/";


        /// <summary>
        /// BGM keeps bare clips, while each SE gets a dedicated AudioSource. Different SEs can
        /// overlap, but one SE cannot overlap itself.
        /// </summary>
        private Dictionary<BGM, AudioClip> bgmDict;
        private Dictionary<SE, AudioSource> seDict;

        /// <summary>
        /// Set by the Pause methods and cleared by PlayBGM and ResumBGM; ResumBGM acts only while
        /// it is set.
        /// </summary>
        private bool isPause;

        void Start()
        {
            bgmSource = gameObject.GetComponent<AudioSource>();

            bgmSource.playOnAwake = false;
            bgmSource.loop = true;

            bgmDict = new Dictionary<BGM, AudioClip>();
            seDict = new Dictionary<SE, AudioSource>();

            // An empty path counts as loaded at once.
            if (string.IsNullOrEmpty(startBGMPath)){
                IsCompleteLoadStartBGM = true;
            }
            else{
                LoadBGMAsync(startBGMPath, () => IsCompleteLoadStartBGM = true);
            }

            if (string.IsNullOrEmpty(startSEPath)){
                IsCompleteLoadStartSE = true;
            }
            else{
                LoadSEAsync(startSEPath, () => IsCompleteLoadStartSE = true);
            }
        }

        public bool IsPlayBgm
        {
            get { return bgmSource.isPlaying; }
        }

        public bool IsPlaySe
        {
            get
            {
                // True if the source of any loaded SE is playing.
                foreach (SE se in seDict.Keys)
                {
                    if (IsPlaySE(se))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool IsCompleteLoadStartBGM { get; private set; }
        public bool IsCompleteLoadStartSE { get; private set; }

        public void PlaySE(SE se, bool loop = false, float delay = 0.0f, bool restart = false)
        {
            if (!seDict.ContainsKey(se))
            {
                throw new ArgumentException(string.Format("SE file [{0}] is not found.", se));
            }

            // Without restart, an SE that is already playing is left alone. With restart, it is
            // played again with the current volume and loop settings.
            if (restart || !IsPlaySE(se))
            {
                seDict[se].volume = SEVolume;
                seDict[se].loop = loop;
                seDict[se].PlayDelayed(delay);
            }
        }

        public void PlayBGM(BGM bgm, bool restart = false)
        {
            if (!bgmDict.ContainsKey(bgm))
            {
                throw new ArgumentException(string.Format("BGM file [{0}] is not found.", bgm));
            }

            // Without restart, asking for the BGM that is already playing does nothing. Assigning
            // a new clip and calling Play replaces whatever the source was playing.
            if (restart || !IsPlayBGM(bgm))
            {
                StopBGM(bgm);

                bgmSource.clip = bgmDict[bgm];
                bgmSource.volume = BGMVolume;
                bgmSource.Play();
                isPause = false;
            }
        }

        /// <summary>
        /// Visits every loaded BGM; only the one matching the current clip actually stops the
        /// source.
        /// </summary>
        public void StopBGM(bool pauseStopFlag = false)
        {
            foreach (BGM bgm in bgmDict.Keys)
            {
                StopBGM(bgm, pauseStopFlag);
            }
        }

        public void StopBGM(BGM bgm, bool pauseStopFlag = false)
        {
            // && binds tighter than ||, so this stops when this BGM is playing, or when
            // pauseStopFlag is set and the current clip, even if paused, is named after this BGM.
            if (IsPlayBGM(bgm) || pauseStopFlag && (bgmSource.clip != null) && (bgmSource.clip.name.Equals(bgm.ToString())))
            {
                bgmSource.Stop();
                bgmSource.clip = null;
            }
        }

        public void StopSE()
        {
            foreach (SE se in seDict.Keys)
            {
                StopSE(se);
            }
        }

        public void StopSE(SE se)
        {
            if (IsPlaySE(se))
            {
                seDict[se].Stop();
            }
        }

        public void ChangeBGMVolume(float volume)
        {
            bgmSource.volume = volume;
            BGMVolume = volume;
        }

        public void ChangeSEVolume(float volume)
        {
            // Only SEs that are playing take the new volume now; the others get SEVolume on their
            // next PlaySE.
            foreach (KeyValuePair<SE, AudioSource> se in seDict)
            {
                if (IsPlaySE(se.Key))
                {
                    se.Value.volume = volume;
                }
            }
            SEVolume = volume;
        }

        public bool IsPlayBGM(BGM bgm)
        {
            // A BGM is identified by its clip's name matching the enum name, which is also how
            // clips are keyed when loaded.
            return bgmSource.isPlaying && (bgmSource.clip != null) && (bgmSource.clip.name.Equals(bgm.ToString()));
        }

        public bool IsPlaySE(SE se)
        {
            return seDict.ContainsKey(se) && seDict[se].isPlaying;
        }

        public void PauseBGM()
        {
            // Pauses whichever BGM is playing; the overload below pauses only when the given BGM
            // is playing.
            if (bgmSource.isPlaying)
            {
                bgmSource.Pause();
                isPause = true;
            }
        }

        public void PauseBGM(BGM bgm)
        {
            if (IsPlayBGM(bgm))
            {
                bgmSource.Pause();
                isPause = true;
            }
        }

        public void ResumBGM()
        {
            if (isPause)
            {
                bgmSource.Play();
                isPause = false;
            }
        }

        public void LoadBGMAsync(BGM bgm, Action onComplete = null)
        {
            StartCoroutine(loadBGMAsync(bgm, onComplete));
        }

        public void LoadBGMAsync(List<BGM> bgmList, Action onComplete = null)
        {
            StartCoroutine(loadBGMAsync(bgmList, onComplete));
        }

        /// <summary>
        /// SoundsObjectでインポートします。
        /// </summary>
        /// <param name="soundsObjectPath">SoundsObjectがあるフォルダ名</param>
        /// <param name="onComplete"></param>
        public void LoadBGMAsync(string soundsObjectPath, Action onComplete = null)
        {
            StartCoroutine(loadBGMAsync(soundsObjectPath, onComplete));
        }

        public void LoadSEAsync(SE se, Action onComplete = null)
        {
            StartCoroutine(loadSEAsync(se, onComplete));
        }

        public void LoadSEAsync(List<SE> seList, Action onComplete = null)
        {
            StartCoroutine(loadSEAsync(seList, onComplete));
        }

        /// <summary>
        /// SoundsObjectでインポートします。
        /// </summary>
        /// <param name="soundsObjectPath">SoundsObjectのあるフォルダ名</param>
        /// <param name="onComplete"></param>
        public void LoadSEAsync(string soundsObjectPath, Action onComplete = null)
        {
            StartCoroutine(loadSEAsync(soundsObjectPath, onComplete));
        }

        public bool IsContainsBGM(BGM bgm)
        {
            return bgmDict.ContainsKey(bgm);
        }

        public bool IsContainsSE(SE se)
        {
            return seDict.ContainsKey(se);
        }

        /// <summary>
        /// Each SE gets a new, non-looping AudioSource component on the manager's object.
        /// </summary>
        private AudioSource createAudioSource(AudioClip clip)
        {
            var audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.playOnAwake = false;
            audioSource.loop = false;
            audioSource.clip = clip;
            return audioSource;
        }

        private IEnumerator loadBGMAsync(BGM bgm, Action onComplete = null)
        {
            // An SE or BGM that is already loaded is skipped, but onComplete still runs.
            if (!bgmDict.ContainsKey(bgm))
            {
                var clip = Resources.LoadAsync<AudioClip>(bgmDir + bgm.ToString());
                while (!clip.isDone) yield return null;
                bgmDict.Add(bgm, (AudioClip)clip.asset);
            }

            if (onComplete != null)
            {
                onComplete();
            }
        }

        private IEnumerator loadBGMAsync(List<BGM> bgmList, Action onComplete = null)
        {
            foreach (var bgm in bgmList)
            {
                // Items load one after another, and onComplete runs once after the last.
                yield return loadBGMAsync(bgm);
            }

            if (onComplete != null)
            {
                onComplete();
            }
        }

        private IEnumerator loadBGMAsync(string soundsObjectPath, Action onComplete = null)
        {
            var soundsObject = Resources.LoadAsync<SoundsObject>(soundsObjectPath);
            while(!soundsObject.isDone)
            {
                yield return null;
            }
            // Each clip is keyed by parsing its name as a BGM. Enum.Parse throws for a name that
            // is not a member, and Add throws for a key that is already present, for example when
            // the same asset is loaded twice.
            foreach (var sound in ((SoundsObject)soundsObject.asset).Sounds)
            {
                bgmDict.Add((BGM)Enum.Parse(typeof(BGM), sound.name), sound);
            }

            if (onComplete != null)
            {
                onComplete();
            }
        }

        private IEnumerator loadSEAsync(SE se, Action onComplete = null)
        {
            if (!seDict.ContainsKey(se))
            {
                var clip = Resources.LoadAsync<AudioClip>(seDir + se.ToString());
                while(!clip.isDone) yield return null;
                seDict.Add(se, createAudioSource((AudioClip)clip.asset));
            }

            if (onComplete != null)
            {
                onComplete();
            }
        }

        private IEnumerator loadSEAsync(List<SE> seList, Action onComplete = null)
        {
            foreach (var se in seList)
            {
                yield return loadSEAsync(se);
            }

            if (onComplete != null)
            {
                onComplete();
            }
        }

        private IEnumerator loadSEAsync(string soundsObjectPath, Action onComplete = null)
        {
            var soundsObject = Resources.LoadAsync<SoundsObject>(soundsObjectPath);
            while (!soundsObject.isDone)
            {
                yield return null;
            }
            foreach (var sound in ((SoundsObject)soundsObject.asset).Sounds)
            {
                // Same keying as for BGM, and the same exceptions, but each clip is wrapped in its
                // own AudioSource.
                seDict.Add((SE)Enum.Parse(typeof(SE), sound.name), createAudioSource(sound));
            }

            if (onComplete != null)
            {
                onComplete();
            }
        }

        /// <summary>
        /// 指定した時間でBGMをフェードアウトする処理
        /// </summary>
        /// <param name="time"></param>
        /// <param name="targets"></param>
        public void FadeOutBGM(float time, params BGM[] targets)
        {
            // Targets and saved volume live in single fields, so starting a second fade before the
            // first ends overwrites them.
            FadeTargetsBGM = targets;
            BeforeBGMVolume = BGMVolume;
            // iTween sends the callbacks by method name, so renaming OnUpdateFadeBGM or
            // OnCompleteFadeBGM silently breaks the fade.
            iTween.ValueTo(this.gameObject, iTween.Hash(
                "from", BeforeBGMVolume
                , "to", 0f
                , "easeType", iTween.EaseType.linear
                , "time", time
                , "onUpdateTarget", this.gameObject
                , "onUpdate", "OnUpdateFadeBGM"
                , "onCompleteTarget", this.gameObject
                , "onComplete", "OnCompleteFadeBGM"
                ));
        }

        private void OnUpdateFadeBGM(float value)
        {
            // Moves both the source volume and BGMVolume, so BGMVolume tracks the tween while it
            // runs.
            ChangeBGMVolume(value);
        }

        private BGM[] FadeTargetsBGM;

        private void OnCompleteFadeBGM()
        {
            // Only the listed targets stop. With none listed, the volume goes 0.8 → 0 and is then
            // set back to 0.8 without stopping anything.
            foreach (var target in FadeTargetsBGM)
            {
                StopBGM(target);
            }
            FadeTargetsBGM = null;
            ChangeBGMVolume(BeforeBGMVolume);
        }

        public void FadeOutSE(float time, params SE[] targets)
        {
            FadeTargetsSE = targets;
            BeforeSEVolume = SEVolume;
            // Same fade for SEs; only SEs that are playing follow the tween.
            iTween.ValueTo(this.gameObject, iTween.Hash(
                "from", BeforeSEVolume
                , "to", 0f
                , "easeType", iTween.EaseType.linear
                , "time", time
                , "onUpdateTarget", this.gameObject
                , "onUpdate", "OnUpdateFadeSE"
                , "onCompleteTarget", this.gameObject
                , "onComplete", "OnCompleteFadeSE"
                ));
        }

        private void OnUpdateFadeSE(float value)
        {
            ChangeSEVolume(value);
        }

        private SE[] FadeTargetsSE;

        private void OnCompleteFadeSE()
        {
            foreach (var target in FadeTargetsSE)
            {
                StopSE(target);
            }
            FadeTargetsSE = null;
            ChangeSEVolume(BeforeSEVolume);
        }

        /// <summary>
        /// Volumes saved when a fade starts and restored when it completes.
        /// </summary>
        private float BeforeBGMVolume;
        private float BeforeSEVolume;
    }
}
