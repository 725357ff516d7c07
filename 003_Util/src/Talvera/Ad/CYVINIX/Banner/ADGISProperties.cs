/*
 * Adds interstitial display options to the shared banner settings: background color, close-button
 * language and full-screen mode. It also makes showing wait until the ad has loaded.
 */
using System;
using UnityEngine;

namespace Talvera.Ad.CYVINIX.Banner
{
    /// <summary>
    /// インタースティシャルの表示ラベル設定
    /// </summary>
    [Serializable]
    public class ADGISProperties : CYVINIXBannerProperties
    {
        public enum BackgroundType : byte
        {
            Normal,
            White,
            Black,
            Blue,
            Orange,
        }
        public enum CloseButtonType : byte
        {
            Japanese,
            English,
        }

        /// <summary>
        /// 背景色
        /// </summary>
        public BackgroundType Background = default;
        /// <summary>
        /// 閉じるボタンタイプ
        /// </summary>
        public CloseButtonType CloseButton = default;
        /// <summary>
        /// フルスクリーンモードかどうか
        /// </summary>
        public bool IsFullScreen = default;
        /// <summary>
        /// ロード完了しているかどうか
        /// </summary>
        public bool IsLoaded { get; set; }
        /// <summary>
        /// The base check runs first and short-circuits, so its CheckSpan counter advances even
        /// when IsLoaded is still false.
        /// </summary>
        public override bool CheckShow => base.CheckShow && IsLoaded;
    }
}
