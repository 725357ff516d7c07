/*
 * Shows Unity log output in a UI Text as an in-game console. Initialize subscribes LogCallback to
 * Application.logMessageReceived and can hook scene changes to Clear. LogCallback filters each
 * message by type, picks a rich-text color and, for errors, raises OnError. It then hands the line
 * to WriteLog, which static AddLog also reaches through Instance. DestroyEvent removes both
 * subscriptions.
 */
using System;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

using Util.Singleton;
using Util.UI.Texts;



#pragma warning disable CS1591
namespace Util.Debugs
{
    /// <summary>
    /// Runs this component's Unity events ahead of scripts at the default order of 0.
    /// </summary>
    [DefaultExecutionOrder(-999)]
    public class DebugLogPanel : SingletonMonoBehaviour<DebugLogPanel>
    {
        // Unityコンソールの代わりにログを表示する機能

        // ログを受け取る
        [SerializeField]
        private bool IsLogMessageReceived = true;
        // ログ表示する/しない
        [SerializeField]
        private bool IsShowNormlal = false;
        // エラー/ワーニング/エクセプション表示する/しない
        [SerializeField]
        private bool IsShowWarning = true;
        [SerializeField]
        private bool IsShowError = true;
        // シーン変更で削除する/しない
        [SerializeField]
        private bool IsCleanSceneChange = false;



        // =====================================================
        // インスペクタプロパティ
        // =====================================================
        [SerializeField]
        private Text LogText;
        // =====================================================
        // イベント
        // =====================================================
        [SerializeField]
        private UnityEvent OnError;



        // =====================================================
        // イベント
        // =====================================================
        protected override void Awake()
        {
            // このオブジェクトを削除する
            Destroy(gameObject);
        }

        protected override void Initialize()
        {
            // Base setup runs before any log or scene handler is attached.
            base.Initialize();

            // Unityコンソールの代わりにログを表示する
            if (IsLogMessageReceived)
            {
                // ログコールバック登録
                Application.logMessageReceived += LogCallback;
            }

            // シーン切替でログを表示クリアする
            if (ShouldDontDestroy && IsCleanSceneChange)
            {
                // Clearing on scene change is hooked only when the object persists across scenes
                // and IsCleanSceneChange is set.
                SceneManager.activeSceneChanged += SceneChangedAction;
            }
        }

        // Unityコンソールの代わり
        protected virtual void LogCallback(string condition, string stackTrace, LogType type)
        {
            // = Application.logMessageReceivedのとき =

            // 描画色
            string color = null;

            // 状態により処理分ける
            switch (type)
            {
                // ログ
                case LogType.Log:
                    // A filtered message returns here, so nothing is written.
                    if (!IsShowNormlal) return;
                    color = "#ffffff";
                    break;

                // ワーニング
                case LogType.Warning:
                    if (!IsShowWarning) return;
                    color = "#ffff00";
                    break;

                // エラー
                case LogType.Error:
                // Assert and Exception share the error path, flag and color with Error.
                case LogType.Assert:
                case LogType.Exception:
                    // This return comes before OnError, so hidden errors do not fire the event
                    // either.
                    if (!IsShowError) return;

                    // エラーイベントを呼ぶ
                    OnError.Invoke();

                    color = "#ff0000";
                    break;
            }

            // 文字列書き込み
            WriteLog($"<color={color}>{type} {condition}\n{stackTrace}</color>");
        }

        // static経由でログ追加する
        public static void AddLog(string log)
        {
            // With no live instance the text is dropped without error.
            if (Instance != null)
            {
                Instance.WriteLog(log);
            }
        }

        // ログウィンドウに1行追加
        protected virtual void WriteLog(string log)
        {
            // 既存のログの後ろに追加する
            string prefix = string.IsNullOrEmpty(LogText.text) ? "" : $"{LogText.text}\n";
            // With existing text "A" and log "B" this gives "A\nB"; with empty text it gives just
            // "B", avoiding a leading newline.
            string text = $"{prefix}{log}";

            // もし表示文字数オーバーしていたら、末尾から収まる分だけ残す
            if (CustomText.MaxChara < text.Length)
            {
                // Keeps the newest end, e.g. with MaxChara 10 and a 14-character text,
                // Substring(4, 10) drops the oldest 4 characters.
                text = text.Substring(text.Length - CustomText.MaxChara, CustomText.MaxChara);
            }

            LogText.text = text;
        }

        // シーン遷移でログクリアする
        void SceneChangedAction(Scene a, Scene b)
        {
            // ログクリア
            Clear();
        }

        protected override void DestroyEvent()
        {
            // シーン遷移でログクリアするならば、イベント解除する
            if (ShouldDontDestroy && IsCleanSceneChange)
            {
                // Uses the same condition as the registration in Initialize, so only a handler
                // that was added is removed.
                SceneManager.activeSceneChanged -= SceneChangedAction;
            }
            // ログコールバック解除
            Application.logMessageReceived -= LogCallback;

            // Base teardown runs after both handlers are detached.
            base.DestroyEvent();
        }



        // =====================================================
        // ログの表示を全部消す
        // =====================================================
        public void Clear()
        {
            // Also called from SceneChangedAction when scene-change clearing is on.
            LogText.text = "";
        }
    }
}
#pragma warning restore CS1591
