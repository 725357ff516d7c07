/*
 * Switches Unity scenes by build index, mostly by loading and unloading additive scenes inside
 * async jobs started through TaskController. Every job and every wait uses the one CancelToken.
 * Before a switch, ChangeSceneCommon records the active scene in BeforeScene so later steps know
 * what to unload. The fade paths first add the _NowLoading scene to cover the screen, pause,
 * unload BeforeScene and then load the target. AddSceneAsyncTask is the awaitable add routine that
 * the other routines reuse.
 */
using UniRx.Async;
using System;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using Util.Singleton;
using Util.Sounds;
using Util.Tasks;
using Util.UI;

namespace Util.Scenes
{
    /// <summary> シーン切り替え </summary>
    public class SceneController : SingletonBase<SceneController>
    {
        /// <summary>
        /// 開いてるシーンのタスク呼び出し用キー
        /// シーンを開く呼び出し時にシーン毎のキーにすれば別個でタスクキャンセルを実行できます
        /// </summary>
        public const int TaskKey = 10000;
        /// <summary>
        /// Created once in the constructor and passed to every TaskRun and every wait, so
        /// cancelling this one source stops all pending scene jobs together.
        /// </summary>
        private CancellationTokenSource CancelToken;
        /// <summary>
        /// Assigned only by ChangeSceneCommon and by the _DelayInit remap in FadeChangeScene; the
        /// fade and title paths read it to pick the scene to unload.
        /// </summary>
        public Scene BeforeScene { get; private set; }

        public SceneController()
        {
            CancelToken = new CancellationTokenSource();
        }

        /// <summary>
        /// フェードでシーン遷移
        /// </summary>
        public void FadeChangeScene(Scene next, BGM? stopBGM = null, SE? stopSe = null)
        {
            // All fade switches share key TaskKey + _NowLoading (10008), while ChangeSceneAsync,
            // AddSceneAsync and CloseScene use TaskKey plus the target scene's index.
            TaskController.Instance.TaskRun(TaskKey + (int)Scene._NowLoading, CancelToken, async () =>
            {
                // Recorded before _NowLoading is added. An additive load does not change Unity's
                // active scene, so this still names the scene being left.
                ChangeSceneCommon();
                // When the scene being left is _DelayInit, the later unload targets _Title
                // instead.
                if (BeforeScene == Scene._DelayInit)
                    BeforeScene = Scene._Title;
                var load = SceneManager.LoadSceneAsync((int)Scene._NowLoading, LoadSceneMode.Additive);
                await UniTaskUtil.WaitUntil(() => load.isDone, CancelToken);

                // The sound step runs only when a track to stop was given, and it first waits for
                // the SoundManager singleton to exist.
                if (stopBGM != null || stopSe != null)
                {
                    await UniTaskUtil.WaitUntil(() => SoundManager.Instance != null, CancelToken);
                    // Each track is faded over 0.5 only if it is currently playing; a stopped
                    // track is skipped.
                    if (stopBGM != null && SoundManager.Instance.IsPlayBGM(stopBGM.Value))
                        SoundManager.Instance.FadeOutBGM(0.5f, stopBGM.Value);
                    if (stopSe != null && SoundManager.Instance.IsPlaySE(stopSe.Value))
                        SoundManager.Instance.FadeOutSE(0.5f, stopSe.Value);
                }

                // Pauses with the overlay up before tearing down the old scene. This method does
                // not unload _NowLoading itself.
                await UniTaskUtil.Delay(CancelToken, 500);

                var close = SceneManager.UnloadSceneAsync((int)BeforeScene);
                await UniTaskUtil.WaitUntil(() => close.isDone, CancelToken);

                var loadNext = SceneManager.LoadSceneAsync((int)next, LoadSceneMode.Additive);
                await UniTaskUtil.WaitUntil(() => loadNext.isDone, CancelToken);
                // Runs only after the next scene has finished loading.
                StaminaController.Instance.IsShow(next);
            });
        }

        public void GotoTitle()
        {
            // Shares the fade key, so it runs under the same key as FadeChangeScene and FadeInOut.
            TaskController.Instance.TaskRun(TaskKey + (int)Scene._NowLoading, CancelToken, GotoTitleAsync);
        }

        async UniTask GotoTitleAsync()
        {
            ChangeSceneCommon();
            // Save data is disposed before any scene work starts.
            SaveData.Instance.Dispose();
            var load = SceneManager.LoadSceneAsync((int)Scene._NowLoading, LoadSceneMode.Additive);
            await UniTaskUtil.WaitUntil(() => load.isDone, CancelToken);
            await UniTaskUtil.Delay(CancelToken, 500);

            var close = SceneManager.UnloadSceneAsync((int)BeforeScene);
            await UniTaskUtil.WaitUntil(() => close.isDone, CancelToken);
            StaminaController.Instance.IsShow(Scene._Title);
            // Awaited directly inside this job, so the title load runs under the fade key rather
            // than a key of its own. It also passes no loading scene.
            await AddSceneAsyncTask(Scene._Title, null);
            SoundManager.Instance.StopBGM(true);
            // The overlay fades out only after the BGM is stopped, the old scene is unloaded and
            // the title is loaded.
            NowLoadingWindow.Instance.FadeOut();
        }


        /// <summary>
        /// フェードでシーン遷移のように画面を覆っている間に切り替えを行いたい時に使用
        /// </summary>
        public void FadeInOut(Action act, bool isAfterOff = true)
        {
            // Does not call ChangeSceneCommon, so BeforeScene keeps its earlier value.
            TaskController.Instance.TaskRun(TaskKey + (int)Scene._NowLoading, CancelToken, async () =>
            {
                var load = SceneManager.LoadSceneAsync((int)Scene._NowLoading, LoadSceneMode.Additive);
                await UniTaskUtil.WaitUntil(() => load.isDone, CancelToken);
                await UniTaskUtil.Delay(CancelToken, 500);
                // Runs while the overlay covers the screen; a null action is skipped.
                act?.Invoke();
                NowLoadingWindow.Instance.FadeOut();
                // With the default isAfterOff of true, this resets SelectableController.IsPress
                // after the fade-out is started.
                if (isAfterOff) SelectableController.IsPress = false;
            });
        }

        /// <summary>
        /// シーンをロードする
        /// </summary>
        /// <param name="nextScene">次のシーン</param>
        public void ChangeScene(Scene nextScene)
        {
            ChangeSceneCommon();
            // A synchronous load without a mode uses Single, which replaces every open scene.
            SceneManager.LoadScene((int)nextScene);
        }

        /// <summary>
        /// シーンを非同期ロードする
        /// </summary>
        /// <param name="nextScene">次のシーン</param>
        /// <param name="nowLoading">現在のシーンを隠すロード中シーン。nullの場合はnowLoadingは表示されない</param>
        /// <param name="isNowLoadingClose">次のシーンをロードした後にロード中シーンを非表示にするか</param>
        /// <param name="delay">ロード中シーンの切り替えに待機時間を作る必要がある際は遅延時間を挿入</param>
        public void ChangeSceneAsync(Scene nextScene, BGM? bgm = null, Scene? nowLoading = null, bool isNowLoadingClose = true, int delay = 0)
        {
            // Keyed by the target scene, so switches to different scenes get separate keys.
            TaskController.Instance.TaskRun(TaskKey + (int)nextScene, CancelToken, async () =>
            {
                ChangeSceneCommon();
                if (nowLoading != null)
                {
                    // Loading the cover scene in Single mode drops every current scene. nextScene
                    // is then added on top, and the cover is removed afterwards.
                    var load = SceneManager.LoadSceneAsync((int)nowLoading, LoadSceneMode.Single);
                    await UniTaskUtil.WaitUntil(() => load.isDone, CancelToken);

                    if (bgm.HasValue)
                    {
                        // Starts the BGM load, polls IsContainsBGM until the track is present, and
                        // only then plays it.
                        SoundManager.Instance.LoadBGMAsync(bgm.Value);
                        await UniTaskUtil.WaitUntil(() => SoundManager.Instance.IsContainsBGM(bgm.Value), CancelToken);
                        SoundManager.Instance.PlayBGM(bgm.Value);
                    }

                    await AddSceneAsyncTask(nextScene);

                    if (isNowLoadingClose)
                    {
                        // Only a positive delay waits. For example, a delay of 300 holds the cover
                        // for 300 before it is unloaded, while 0 or a negative value skips the
                        // wait.
                        if (0 < delay)
                            await UniTaskUtil.Delay(CancelToken, delay);
                        var unload = SceneManager.UnloadSceneAsync((int)nowLoading);
                        await UniTaskUtil.WaitUntil(() => unload.isDone, CancelToken);
                    }
                }
                else
                {
                    // Without a cover scene the order differs: the delay comes first, then the
                    // BGM, then a Single load of nextScene that replaces everything.
                    if (0 < delay)
                        await UniTaskUtil.Delay(CancelToken, delay);

                    if (bgm.HasValue)
                    {
                        SoundManager.Instance.LoadBGMAsync(bgm.Value);
                        await UniTaskUtil.WaitUntil(() => SoundManager.Instance.IsContainsBGM(bgm.Value), CancelToken);
                        SoundManager.Instance.PlayBGM(bgm.Value);
                    }

                    var next = SceneManager.LoadSceneAsync((int)nextScene, LoadSceneMode.Single);
                    await UniTaskUtil.WaitUntil(() => next.isDone, CancelToken);
                }
            });
        }

        /// <summary> 切り替え前のシーンを記録 </summary>
        private void ChangeSceneCommon()
        {
            // The build index is cast straight to Scene, so the Scene values must match the build
            // order.
            BeforeScene = (Scene)SceneManager.GetActiveScene().buildIndex;
        }

        /// <summary>
        /// 既に開いてるシーンの上に被さるようにシーンを開く
        /// </summary>
        /// <param name="addScene">追加するシーン名</param>
        public void AddScene(Scene addScene)
        {
            // A synchronous additive load that is not run through TaskController and cannot be
            // cancelled.
            SceneManager.LoadScene((int)addScene, LoadSceneMode.Additive);
        }

        /// <summary>
        /// 非同期で既に開いてるシーンの上に被さるようにシーンを開く
        /// </summary>
        /// <param name="addScene">追加するシーン名</param>
        /// <param name="nowLoading">シーンロード中に表示するシーンを指定。nullだと表示無し</param>
        /// <param name="isNowLoadingClose">ロード後にロード中シーンを閉じるか</param>
        /// <param name="beforeDelay">データロード前の待機時間</param>
        /// <param name="afterDelay">データロード後の待機時間</param>
        public void AddSceneAsync(Scene addScene, Scene? nowLoading = null, bool isNowLoadingClose = true, int beforeDelay = 0, int afterDelay = 0)
        {
            // Keyed by the added scene, the same key that ChangeSceneAsync and CloseScene use for
            // that scene.
            TaskController.Instance.TaskRun(TaskKey + (int)addScene, CancelToken, async () =>
            {
                await AddSceneAsyncTask(addScene, nowLoading, isNowLoadingClose, beforeDelay, afterDelay);
            });
        }

        public async UniTask AddSceneAsyncTask(Scene addScene, Scene? nowLoading = null, bool isNowLoadingClose = true, int beforeDelay = 0, int afterDelay = 0)
        {
            // The order is cover in, then beforeDelay, then addScene added, then afterDelay, then
            // cover out.
            if (nowLoading != null)
            {
                var load = SceneManager.LoadSceneAsync((int)nowLoading, LoadSceneMode.Additive);
                await UniTaskUtil.WaitUntil(() => load.isDone, CancelToken);
            }
            if (0 < beforeDelay)
                await UniTaskUtil.Delay(CancelToken, beforeDelay);
            var add = SceneManager.LoadSceneAsync((int)addScene, LoadSceneMode.Additive);
            await UniTaskUtil.WaitUntil(() => add.isDone, CancelToken);

            // afterDelay applies only when a cover scene is being closed. For example, with
            // nowLoading null, beforeDelay still waits but afterDelay is ignored.
            if (nowLoading != null && isNowLoadingClose)
            {
                if (0 < afterDelay)
                    await UniTaskUtil.Delay(CancelToken, afterDelay);
                var unload = SceneManager.UnloadSceneAsync((int)nowLoading);
                await UniTaskUtil.WaitUntil(() => unload.isDone, CancelToken);
            }
        }

        /// <summary>
        /// 開いてるシーンを閉じる
        /// </summary>
        /// <param name="closeScene">閉じるシーン名</param>
        public void CloseScene(Scene closeScene)
        {
            // The unload is started but not awaited, and it bypasses TaskController and
            // CancelToken.
            SceneManager.UnloadSceneAsync((int)closeScene);
        }
        /// <summary>
        /// 開いてるシーンを閉じる(非同期で実行し、シーンが閉じ終わったら何かしたい処理が出来る)
        /// </summary>
        /// <param name="closeScene">閉じるシーン名</param>
        /// <param name="act">シーンが閉じた後に実行</param>
        public void CloseScene(Scene closeScene, Action act)
        {
            // A null callback falls back to the untracked unload above.
            if (act == null)
            {
                CloseScene(closeScene);
                return;
            }

            TaskController.Instance.TaskRun(TaskKey + (int)closeScene, CancelToken, async () =>
            {
                var close = SceneManager.UnloadSceneAsync((int)closeScene);
                await UniTaskUtil.WaitUntil(() => close.isDone, CancelToken);
                // Called only after the unload has completed; cancelling CancelToken before then
                // skips it.
                act();
            });
        }
    }
}
