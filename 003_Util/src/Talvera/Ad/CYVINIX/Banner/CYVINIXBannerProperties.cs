using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using UnityEngine;

namespace Talvera.Ad.CYVINIX.Banner
{
    /// <summary>
    /// バナーに設定できるパラメータ
    /// </summary>
    [Serializable]
    public class CYVINIXBannerProperties
    {
        public string LocationID =>
#if UNITY_IOS
            IosLocationID;
#else
            AndroidLocationID;
#endif
        /// <summary>iOSの広告ID</summary>
        [SerializeField, Tooltip("iOSの広告ID")]
        private string IosLocationID = default;
        /// <summary>Androidの広告ID</summary>
        [SerializeField, Tooltip("Androidの広告ID")]
        private string AndroidLocationID = default;
        /// <summary>生成時のサイズ調整用</summary>
        [Tooltip("サイズ調整用")]
        public float Scale = 1f;
        /// <summary>実際に表示するサイズ</summary>
        [Tooltip("実際の表示予定サイズ")]
        public Vector2 RealSize = default;
        /// <summary>表示中かどうか</summary>
        public bool IsVisible { get; set; }
        /// <summary>インターバル</summary>
        [Tooltip("表示間隔の時間制限")]
        public int IntervalSeconds = default;
        /// <summary>画面ロード時の表示状態</summary>
        [Tooltip("画面ロード時の表示状態")]
        public bool IsShow = default;
        /// <summary>x回～y回に1回表示</summary>
        [Tooltip("x回～y回に1回表示")]
        public Vector2Int Span = Vector2Int.zero;
        /// <summary>x～yをランダムに取得した値</summary>
        public int SpanCount { get; private set; } = 0;
        public int NowSpan { get; private set; } = 0;
        /// <summary>最終表示時刻</summary>
        private DateTime DisplayLastTime = default;
        public readonly Dictionary<BannerCallBack, Action> CallBack = new Dictionary<BannerCallBack, Action>();
        /// <summary>表示していい状態かどうか</summary>
        public virtual bool CheckShow => !IsVisible && CheckInterval() && CheckSpan();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CYVINIXBannerProperties()
        {
            foreach (BannerCallBack type in Enum.GetValues(typeof(BannerCallBack)))
            {
                CallBack.Add(type, default);
            }
        }
        /// <summary>
        /// 最終表示時間更新
        /// </summary>
        public void UpdateLastShowTime()
        {
            DisplayLastTime = DateTime.Now;
        }

        public bool CheckInterval()
        {
            if (IntervalSeconds <= 0)
            {
                return true;
            }
            // 表示してからの経過時間
            TimeSpan timeSpan = DateTime.Now - DisplayLastTime;
            if (IntervalSeconds < timeSpan.TotalSeconds)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 表示回数をランダムで更新する
        /// </summary>
        public void SetSpan()
        {
            if (0 < Span.x && 0 < Span.y)
            {
                if (Span.x == Span.y)
                {
                    SpanCount = Span.x;
                }
                else
                {
                    SpanCount = UnityEngine.Random.Range(Span.x, Span.y + 1);
                }
            }
            NowSpan = 0;
        }
        /// <summary>
        /// 表示回数指定かどうか
        /// </summary>
        /// <returns></returns>
        public bool CheckSpan()
        {
            if (0 < SpanCount)
            {
                if (SpanCount > ++NowSpan)
                {
                    return false;
                }
                else
                {
                    SetSpan();
                    return true;
                }
            }
            return true;
        }
    }
}
