using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Util.Sounds;
using Util.Singleton;

namespace Talvera.Ad.CYVINIX.Movie
{
    /// <summary>
    /// 動画広告の処理保持クラス
    /// </summary>
    [DefaultExecutionOrder(999)]
    public class CYVINIXMovieManager : SingletonMonoBehaviour<CYVINIXMovieManager>
    {
        public bool IsLoaded { get; private set; }
        public readonly Dictionary<MovieCallBack, Action> CallBack = new Dictionary<MovieCallBack, Action>();
        [SerializeField, Tooltip("Android用のページID")]
        private string AndroidPlacementId = default;
        /// <summary>IOS用のページID</summary>
        [SerializeField, Tooltip("iOS用のページID")]
        private string IOSPlacementId = default;
#if UNITY_IOS
        private string PlacementId => IOSPlacementId;
#else
        private string PlacementId => AndroidPlacementId;
#endif
        public bool IsShowing { get; private set; } = false;
        private readonly Queue<MovieCallBack> ReceiveMsg = new Queue<MovieCallBack>();
        public CYVINIXMovieManager()
        {
            // コールバックをDictionaryで管理するための処理
            foreach (MovieCallBack type in Enum.GetValues(typeof(MovieCallBack)))
            {
                CallBack.Add(type, default);
            }
            // 広告を閉じたときのコールバック
            CallBack[MovieCallBack.onClose] += () => SoundManager.Instance.ResumBGM();
            CallBack[MovieCallBack.onClose] += () => IsShowing = false;
            CallBack[MovieCallBack.onClose] += VAMPUnitySDK.load;
            CallBack[MovieCallBack.onFailedToLoad] += () =>
            {
                if (Application.internetReachability == NetworkReachability.NotReachable)
                {
                    StartCoroutine(OnFailedReLoadAsync());
                }
                else
                {
                    VAMPUnitySDK.load();
                }
            };
        }
        /// <summary>
        /// 初期化処理
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            VAMPUnitySDK.setDebugMode(false);
            StartCoroutine(InitAsync());
        }
        /// <summary>
        /// 初期化処理
        /// </summary>
        /// <returns></returns>
        private IEnumerator InitAsync()
        {
            while (Application.internetReachability == NetworkReachability.NotReachable)
            {
                yield return null;
            }
            VAMPUnitySDK.initVAMP(gameObject, PlacementId);
            if (!VAMPUnitySDK.isReady())
            {
                VAMPUnitySDK.load();
            }
        }
        /// <summary>
        /// 動画広告のロード 失敗時のリトライ
        /// </summary>
        /// <returns></returns>
        private IEnumerator OnFailedReLoadAsync()
        {
            yield return new WaitForSeconds(30);
            while (Application.internetReachability == NetworkReachability.NotReachable)
            {
                yield return null;
            }
            if (!VAMPUnitySDK.isReady())
            {
                VAMPUnitySDK.load();
            }
        }
        // ---- SDKとのやり取りで呼ばれるメソッド群 ----
        private void VAMPDidReceive(string placementId_adnwName)
        {
            lock (ReceiveMsg) { ReceiveMsg.Enqueue(MovieCallBack.onReceive); }
        }
        private void VAMPDidFailToLoad(string error_placementId)
        {
            lock (ReceiveMsg) { ReceiveMsg.Enqueue(MovieCallBack.onFailedToLoad); }
        }
        private void VAMPDidFailToShow(string error_placementId)
        {
            lock (ReceiveMsg) { ReceiveMsg.Enqueue(MovieCallBack.onFailedToShow); }
        }
        private void VAMPDidFail(string placementId_error)
        {
            lock (ReceiveMsg) { ReceiveMsg.Enqueue(MovieCallBack.onFail); }
        }
        private void VAMPDidComplete(string placementId_adnwName)
        {
            lock (ReceiveMsg) { ReceiveMsg.Enqueue(MovieCallBack.onComplete); }
        }
        private void VAMPDidClose(string placementId_adnwName)
        {
            lock (ReceiveMsg) { ReceiveMsg.Enqueue(MovieCallBack.onClose); }
        }
        private void VAMPDidExpired(string placementId)
        {
            lock (ReceiveMsg) { ReceiveMsg.Enqueue(MovieCallBack.onExpired); }
        }
        private void VAMPLoadStart(string placementId_adnwName)
        {
            lock (ReceiveMsg) { ReceiveMsg.Enqueue(MovieCallBack.onLoadStart); }
        }
        private void VAMPLoadResult(string placementId_success_adnwName_message)
        {
            lock (ReceiveMsg) { ReceiveMsg.Enqueue(MovieCallBack.onLoadResult); }
        }
        // ---- 更新処理 ----
        void Update()
        {
            // コールバックの処理
            lock (ReceiveMsg)
            {
                while (0 < ReceiveMsg.Count)
                {
                    CallBack[ReceiveMsg.Dequeue()]?.Invoke();
                }
            }
            // ロード完了フラグの更新
            if (!IsShowing && IsLoaded && !VAMPUnitySDK.isReady())
            {
                VAMPUnitySDK.load();
            }
            IsLoaded = VAMPUnitySDK.isReady();
        }
        // ---- 呼び出し用メソッド群 ----
        public void Show(Action onComplete = null)
        {
            if (IsLoaded)
            {
                if (onComplete != null)
                {
                    // 不正な登録を避けるため、動画停止後自分の登録を解除する処理
                    Action onCompleteWrapper = null;
                    onCompleteWrapper = () =>
                    {
                        CallBack[MovieCallBack.onClose] -= onCompleteWrapper;
                        onComplete();
                    };
                    CallBack[MovieCallBack.onClose] += onCompleteWrapper;
                }
                IsShowing = true;
                SoundManager.Instance.PauseBGM();
                SoundManager.Instance.StopSE();
                VAMPUnitySDK.show();
            }
        }
    }
}
