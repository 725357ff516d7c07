/*
 * Shows battle log lines one at a time. Add queues a line and, when nothing is animating, starts a
 * coroutine that appends it, trims old lines to fit CustomText.MaxChara and tweens the view to the
 * bottom. When the tween completes, the line leaves the queue and the next one starts, so
 * LogAddStack[0] is the line in progress. WaveEnd saves the visible text to a static history,
 * which ShowWaveLog and ShowAllLog put in the log window.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Util.Layout.Element;
using Util.Singleton;
using Util.UI.Texts;
using static ConstValue;

/// <summary>戦闘ログウィンドウ上のログを操作するクラス</summary>
public class LogController : SingletonMonoBehaviour<LogController>, IDisposable
{
    /// <summary>戦闘中に表示するログ</summary>
    private readonly List<string> LogStack = new List<string>();

    /// <summary>新ログ表示スタック</summary>
    private readonly List<string> LogAddStack = new List<string>();

    /// <summary>戦闘中に表示する全ログ</summary>
    private static readonly List<string> AllLogStack = new List<string>();

    /// <summary>表示する戦闘ログ</summary>
    [SerializeField] private Text LogText;

    /// <summary>ウィンドウ上の全ログ</summary>
    [SerializeField] private Text LogWindowText;

    /// <summary>上記スクロールビュー</summary>
    [SerializeField] private ScrollRect Scroll;

    /// <summary>現在のログスクロールコルーチン</summary>
    private IEnumerator NowScroll;

    protected override void Initialize()
    {
        base.Initialize();
        LogText.text = LogWindowText.text = "";
    }

    public void Add(string log)
    {
        LogAddStack.Add(log);
        // A null NowScroll means no animation is running. Otherwise the line waits in the queue
        // until LogScrollComplete reaches it.
        if (NowScroll == null)
        {
            NowScroll = LogScrollAnime();
            StartCoroutine(NowScroll);
        }
    }

    private IEnumerator LogScrollAnime()
    {
        // The line is read here but not removed; it stays at index 0 until LogScrollComplete, and
        // RemoveLast and WaveEnd depend on that.
        LogStack.Add(LogAddStack[0]);
        string text = string.Join("\n", LogStack);
        // Whole lines are dropped from the oldest end until the joined text fits.
        while (CustomText.MaxChara < text.Length)
        {
            LogStack.RemoveAt(0);
            text = string.Join("\n", LogStack);
        }
        LogText.text = text;
        yield return null;
        // Tweens the normalized position to 0, the bottom of the view, over 0.2 seconds. It calls
        // LogScrollUpdate on each step and LogScrollComplete at the end.
        iTween.ValueTo(gameObject, iTween.Hash("from", Scroll.verticalNormalizedPosition, "to", 0f, "time", 0.2f, "onUpdateTarget", gameObject
                                             , "onUpdate", nameof(LogScrollUpdate), "onCompleteTarget", gameObject, "onComplete", nameof(LogScrollComplete)));
    }

    private void LogScrollUpdate(float value) => Scroll.verticalNormalizedPosition = value;
    private void LogScrollComplete()
    {
        LogAddStack.RemoveAt(0);
        if (0 < LogAddStack.Count)
        {
            NowScroll = LogScrollAnime();
            StartCoroutine(NowScroll);
        }
        else NowScroll = null;
    }

    /// <summary>
    /// 最後のログを削除する（スキルなしのＢスキル対応用）
    /// </summary>
    public void RemoveLast()
    {
        // The queue length shows how far the last line has got: 0 means it is already shown, 1
        // means it is mid-animation, and more means it is still waiting.
        switch (LogAddStack.Count)
        {
            case 0: // 普通の状況なら通常通り削除
                LogStack.RemoveAt(LogStack.Count - 1);
                LogText.text = string.Join("\n", LogStack);
                Scroll.verticalNormalizedPosition = 0;
                break;
            case 1: // ログ追加アニメ中でしかも当該ログがアニメ追加前なら
                    // アニメを始めから行う（冒頭に記載がない場合があり得るため）
                StopCoroutine(NowScroll);
                NowScroll = null;
                if (0 < iTween.Count(gameObject)) iTween.Stop(gameObject);
                LogAddStack.RemoveAt(0);
                goto case 0;
            default: // ログ追加アニメ中でしかも既に追加されていた場合は
                     // （アニメをスキップ）していたものなので該当ログだけ削除
                LogAddStack.RemoveAt(LogAddStack.Count - 1);
                break;
        }
    }

    /// <summary>ウェーブ終了時に出現してたログを記録する</summary>
    public void WaveEnd()
    {
        // With lines still queued, LogStack's last entry is also LogAddStack[0], so it is dropped
        // once to avoid a duplicate. Example: LogStack [a, b] and queue [b, c] give [a, b, c],
        // which is then trimmed to fit.
        switch (LogAddStack.Count)
        {
            case 0: // 全部表示してたパターン
                AllLogStack.Add(string.Join("\n", LogStack.Concat(LogAddStack)));
                break;
            default:
                List<string> stack = LogStack.Take(LogStack.Count - 1).Concat(LogAddStack).ToList();
                string sumLog = string.Join("\n", stack);
                while (CustomText.MaxChara < sumLog.Length)
                {
                    stack.RemoveAt(0);
                    sumLog = string.Join("\n", stack);
                }
                AllLogStack.Add(sumLog);
                break;
        }
    }

    /// <summary>
    /// Throws if WaveEnd has not yet recorded a wave.
    /// </summary>
    public void ShowWaveLog() => LogWindowText.text = AllLogStack[AllLogStack.Count - 1];
    public void ShowAllLog()
    {
        // Builds the full history only while the window text is empty, so it has no effect after
        // ShowWaveLog has filled it.
        if (string.IsNullOrEmpty(LogWindowText.text))
        {
            // Waves are separated by a blank line. The do loop runs at least once because the
            // length check before it already failed, and lines are dropped from the oldest end.
            string log = string.Join("\n\n", AllLogStack);
            if (CustomText.MaxChara < log.Length)
            {
                List<string> stack = log.Split('\n').ToList();
                do
                {
                    stack.RemoveAt(0);
                    log = string.Join("\n", stack);
                } while (CustomText.MaxChara < log.Length);
            }
            LogWindowText.text = log;
        }
    }

    public void Dispose()
    {
        // Clears only the static history; the per-instance stacks are left as they are.
        AllLogStack.Clear();
    }
}
