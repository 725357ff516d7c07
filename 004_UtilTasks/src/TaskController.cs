using System;
using System.Collections.Generic;
using System.Threading;

using UniRx.Async;

using Util.Singleton;

namespace Util.Tasks
{
    /// <summary>
    /// Tracks running jobs by key; a key frees up when its job finishes or is cancelled, so it can
    /// be reused afterwards.
    /// </summary>
    public class TaskController : SingletonBase<TaskController>
    {
        // タスクをためておく辞書
        public readonly Dictionary<int, CancellationTokenSource> TaskDict;

        // コンストラクタ
        public TaskController()
        {
            TaskDict = new Dictionary<int, CancellationTokenSource>();
        }

        // タスクを追加して動かす
        public void TaskRun(int key, CancellationTokenSource cancelTokenSource, Func<UniTask> actionValue)
        {
            // 既存のキーと一致したらエラー
            if (TaskDict.ContainsKey(key))
            {
                throw new Exception("key重複です : " + key);
            }
            //キャンセルされた状態だったらエラー
            if (cancelTokenSource.IsCancellationRequested)
            {
                throw new Exception("既にキャンセルされたトークンソースです : " + key);
            }
            // 辞書に追加
            TaskDict.Add(key, cancelTokenSource);
            // 実行と破棄
            Func<UniTask> awaitDeleteTask = async () =>
            {
                try
                {
                    await actionValue();
                }
                finally
                {
                    // Runs also when the job throws or is cancelled, so its key frees up.
                    CompleteTask(key, cancelTokenSource);
                }
            };
            awaitDeleteTask().Forget();
        }

        // タスクを追加して動かす
        public void TaskRun<T>(int key, CancellationTokenSource cancelTokenSource, Func<T, UniTask> actionValue, T argument)
        {
            TaskRun(key, cancelTokenSource, async () => { await actionValue(argument); });
        }

        // タスク完了時の削除
        private void CompleteTask(int key, CancellationTokenSource cancelTokenSource)
        {
            // 辞書にあったらキーを削除
            if (TaskDict.ContainsKey(key) && TaskDict[key] == cancelTokenSource)
            {
                // The key may already be gone, or taken by a later job, if this job was cancelled
                // before it finished, hence the check.
                TaskDict.Remove(key);
            }
        }

        // 特定のタスクを止める
        public void CancelTask(int key)
        {
            // 辞書にあったらキャンセルして辞書から削除
            if (TaskDict.ContainsKey(key))
            {
                TaskDict[key].Cancel();
                // Removal here means a later finish of the same job finds no key and does nothing.
                TaskDict.Remove(key);
            }
        }

        // 動いているすべてのタスクを止める
        public void CancelTask()
        {
            // 辞書内のしかるべきオブジェクトをキャンセル
            foreach (var token in TaskDict.Values)
            {
                // Every pending job is signalled before the dictionary is cleared, so none keeps a
                // registered key.
                token.Cancel();
            }
            // 辞書のクリア
            TaskDict.Clear();
        }

        // 破棄
        public override void Dispose()
        {
            // Cancels all jobs before the base disposal runs.
            CancelTask();
            base.Dispose();
        }
    }
}
