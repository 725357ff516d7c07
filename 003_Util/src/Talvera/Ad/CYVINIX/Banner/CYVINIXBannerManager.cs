/*
 * Sets up and drives the ad SDK wrappers: top and bottom banners, up to three rectangles and up to
 * two interstitials, each paired with a properties entry set in the inspector. Initialize turns
 * configured sizes into SDK values using the screen dpi and the canvas scale, and fills each
 * wrapper. It also hooks reload handlers and shows each entry marked IsShow. InitializeAsync then
 * loads the interstitials once their wrappers report they can be called. SDK messages reaching the
 * public CYVINIX methods are only queued under a lock. Update drains that queue and invokes the
 * callbacks of every entry whose LocationID equals the message's trailing number. DestroyEvent
 * finishes the top and bottom wrappers, plus the rectangle and interstitial wrappers for each
 * configured entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Talvera.Ad.CYVINIX.Banner
{
    /// <summary>
    /// バナー管理
    /// </summary>
    [DefaultExecutionOrder(999)]
    public class CYVINIXBannerManager : Util.Singleton.SingletonMonoBehaviour<CYVINIXBannerManager>
    {
        /// <summary>広告の種類</summary>
        public enum CYVINIXType
        {
            /// <summary>
            /// Top selects the CYVINIXUnitySDK wrapper and Bottom selects CYVINIXBottom in
            /// ShowCYVINIX and HideCYVINIX.
            /// </summary>
            Top, Bottom,
        }

        /// <summary>水平方向</summary>
        public enum Horizontal
        {
            /// <summary>
            /// Member names reach the SDK through ToString, so renaming a member changes the string
            /// the SDK receives.
            /// </summary>
            LEFT,
            CENTER,
            RIGHT,
        }

        /// <summary>垂直方向</summary>
        public enum Vertical
        {
            /// <summary>
            /// The top and bottom banners always get TOP and BOTTOM; rectangle entries may use any
            /// member from their properties.
            /// </summary>
            TOP,
            CENTER,
            BOTTOM,
        }

        /// <summary>広告枠</summary>
        public enum AdSizeType
        {
            /// <summary>
            /// Every banner and rectangle wrapper is given FREE as AdType, passed by its member
            /// name.
            /// </summary>
            RECT,
            /// <summary>Free</summary>
            FREE,
        }

        /// <summary>トップバナー情報</summary>
        public CYVINIXBannerProperties TopBanner;

        /// <summary>ボトムバナー情報</summary>
        public CYVINIXBannerProperties BottomBanner;

        /// <summary>Rectangleバナー情報</summary>
        public List<CYVINIXRectangleProperties> RectangleBanner;

        /// <summary>Interstitialバナー情報</summary>
        public List<ADGISProperties> InterstitialBanner;

        /// <summary>
        /// Only localScale.x is read, once, in Initialize, and the reference is cleared afterwards;
        /// left empty, the canvas scale counts as 1.
        /// </summary>
        [Tooltip("キャンバススケールに合わせて広告サイズを調整する用\nしなくていいならnullのまま")]
        public Transform Canvas;

        /// <summary>dpi基準</summary>
        private const float mdpi = 160;

        /// <summary>dpi調整用</summary>
        private float Scale = 1;
        /// <summary>
        /// Multiplies every banner width, height and scale and every rectangle margin; it stays 1
        /// when no Canvas was assigned.
        /// </summary>
        private float CanvasScale = 1;

        /// <summary>
        /// Runs Screen.dpi / 160 and the canvas scale into every ad's size; Show calls made before
        /// it runs return without effect, and each slot set to show is shown once it is set up.
        /// </summary>
        protected override void Initialize()
        {
            // 初期化
            base.Initialize();

            // dpi倍率
            Scale = Screen.dpi / mdpi;

            // スケール
            CanvasScale = Canvas == null ? 1 : Canvas.localScale.x;
            // Clearing the reference fixes CanvasScale at the value read above, so later changes
            // to the canvas do not resize the ads.
            Canvas = null;

            // 準備完了
            Disable = false;

            #region SDKの基本情報
            CYVINIXUnitySDK.AdType = CYVINIXBannerManager.AdSizeType.FREE.ToString();
            // Sizes are divided by the dpi ratio, multiplied by the canvas scale and truncated.
            // With RealSize 641x100, dpi 320 (Scale 2) and canvas scale 1, Width is 320 and Height
            // is 50.
            CYVINIXUnitySDK.Width = (int)(TopBanner.RealSize.x / Scale * CanvasScale);
            CYVINIXUnitySDK.Height = (int)(TopBanner.RealSize.y / Scale * CanvasScale);
            CYVINIXUnitySDK.Scale = TopBanner.Scale / Scale * CanvasScale;
            CYVINIXUnitySDK.AndroidLocationID = TopBanner.LocationID;
            CYVINIXUnitySDK.Horizontal = CYVINIXBannerManager.Horizontal.CENTER.ToString();
            CYVINIXUnitySDK.Vertical = CYVINIXBannerManager.Vertical.TOP.ToString();
            // The top banner starts with zero margins on every side.
            CYVINIXUnitySDK.Margin = new int[4] { 0, 0, 0, 0 };
            CYVINIXUnitySDK.MessageObjName = gameObject.name;
            // When the SDK reports a failed receive for the top location, Update runs this
            // handler, which asks the wrapper to load again.
            TopBanner.CallBack[BannerCallBack.OnFailedToReceive] += () => CYVINIXUnitySDK.loadCYVINIX();
            // SetSpan runs before the first ShowCYVINIX, and ShowCYVINIX checks CheckShow.
            TopBanner.SetSpan();

            // Disable was cleared above, so this show call passes its guard instead of returning
            // early.
            if (TopBanner.IsShow)
            {
                // If the wrapper cannot be called yet, ShowCYVINIX calls initCYVINIX instead of
                // showCYVINIX.
                this.ShowCYVINIX(CYVINIXBannerManager.CYVINIXType.Top);
            }
            #endregion

            #region SDKの基本情報
            // SDKの基本情報
            CYVINIXBottom.AdType = CYVINIXBannerManager.AdSizeType.FREE.ToString();
            CYVINIXBottom.Width = (int)(BottomBanner.RealSize.x / Scale * CanvasScale);
            CYVINIXBottom.Height = (int)(BottomBanner.RealSize.y / Scale * CanvasScale);
            CYVINIXBottom.Scale = BottomBanner.Scale / Scale * CanvasScale;
            CYVINIXBottom.AndroidLocationID = BottomBanner.LocationID;
            CYVINIXBottom.Horizontal = CYVINIXBannerManager.Horizontal.CENTER.ToString();
            CYVINIXBottom.Vertical = CYVINIXBannerManager.Vertical.BOTTOM.ToString();
            // ChangeBottomPosition later copies this array and replaces only index 3.
            CYVINIXBottom.Margin = new int[4] { 0, 0, 0, 0 };
            CYVINIXBottom.MessageObjName = gameObject.name;
            BottomBanner.CallBack[BannerCallBack.OnFailedToReceive] += () => CYVINIXBottom.loadCYVINIX();
            BottomBanner.SetSpan();

            if (BottomBanner.IsShow)
            {
                this.ShowCYVINIX(CYVINIXBannerManager.CYVINIXType.Bottom);
            }
            #endregion

            #region Rectangle
            // Each rectangle block runs only when the list has that many entries. Entries after
            // the third get no wrapper setup.
            if (0 < RectangleBanner.Count)
            {
                int i = 0;
                CYVINIXRectangle1.AdType = CYVINIXBannerManager.AdSizeType.FREE.ToString();
                CYVINIXRectangle1.Width = (int)(RectangleBanner[i].RealSize.x / Scale * CanvasScale);
                CYVINIXRectangle1.Height = (int)(RectangleBanner[i].RealSize.y / Scale * CanvasScale);
                CYVINIXRectangle1.Scale = RectangleBanner[i].Scale / Scale * CanvasScale;
                CYVINIXRectangle1.AndroidLocationID = RectangleBanner[i].LocationID;
                CYVINIXRectangle1.Horizontal = RectangleBanner[i].Horizontal.ToString();
                CYVINIXRectangle1.Vertical = RectangleBanner[i].Vertical.ToString();
                // Rectangle margins are scaled by the canvas scale only, not divided by the dpi
                // ratio as width and height are.
                CYVINIXRectangle1.Margin = RectangleBanner[i].Margin(CanvasScale);
                CYVINIXRectangle1.MessageObjName = gameObject.name;
                RectangleBanner[i].CallBack[BannerCallBack.OnFailedToReceive] += () => CYVINIXRectangle1.loadCYVINIX();
                RectangleBanner[i].SetSpan();

                if (RectangleBanner[i].IsShow)
                {
                    this.ShowRectangle(i);
                }
            }
            // The second rectangle uses the same steps with CYVINIXRectangle2.
            if (1 < RectangleBanner.Count)
            {
                int i = 1;
                CYVINIXRectangle2.AdType = CYVINIXBannerManager.AdSizeType.FREE.ToString();
                CYVINIXRectangle2.Width = (int)(RectangleBanner[i].RealSize.x / Scale * CanvasScale);
                CYVINIXRectangle2.Height = (int)(RectangleBanner[i].RealSize.y / Scale * CanvasScale);
                CYVINIXRectangle2.Scale = RectangleBanner[i].Scale / Scale * CanvasScale;
                CYVINIXRectangle2.AndroidLocationID = RectangleBanner[i].LocationID;
                CYVINIXRectangle2.Horizontal = RectangleBanner[i].Horizontal.ToString();
                CYVINIXRectangle2.Vertical = RectangleBanner[i].Vertical.ToString();
                CYVINIXRectangle2.Margin = RectangleBanner[i].Margin(CanvasScale);
                CYVINIXRectangle2.MessageObjName = gameObject.name;
                RectangleBanner[i].CallBack[BannerCallBack.OnFailedToReceive] += () => CYVINIXRectangle2.loadCYVINIX();
                RectangleBanner[i].SetSpan();

                if (RectangleBanner[i].IsShow)
                {
                    this.ShowRectangle(i);
                }
            }
            // The third and last rectangle wrapper, CYVINIXRectangle3, is filled from entry 2.
            if (2 < RectangleBanner.Count)
            {
                int i = 2;
                CYVINIXRectangle3.AdType = CYVINIXBannerManager.AdSizeType.FREE.ToString();
                CYVINIXRectangle3.Width = (int)(RectangleBanner[i].RealSize.x / Scale * CanvasScale);
                CYVINIXRectangle3.Height = (int)(RectangleBanner[i].RealSize.y / Scale * CanvasScale);
                CYVINIXRectangle3.Scale = RectangleBanner[i].Scale / Scale * CanvasScale;
                CYVINIXRectangle3.AndroidLocationID = RectangleBanner[i].LocationID;
                CYVINIXRectangle3.Horizontal = RectangleBanner[i].Horizontal.ToString();
                CYVINIXRectangle3.Vertical = RectangleBanner[i].Vertical.ToString();
                CYVINIXRectangle3.Margin = RectangleBanner[i].Margin(CanvasScale);
                CYVINIXRectangle3.MessageObjName = gameObject.name;
                RectangleBanner[i].CallBack[BannerCallBack.OnFailedToReceive] += () => CYVINIXRectangle3.loadCYVINIX();
                RectangleBanner[i].SetSpan();

                if (RectangleBanner[i].IsShow)
                {
                    this.ShowRectangle(i);
                }
            }
            #endregion

            #region Interstital
            // Interstitials are set up only when there is at least one entry, and the second block
            // sits inside the first. With an empty list, InitializeAsync is never started.
            if (0 < InterstitialBanner.Count)
            {
                int i = 0;
                CYVINIXInterstitial1.AndroidInterLocationID = InterstitialBanner[i].LocationID;
                // Background and CloseButton are cast to byte for the wrapper, so their underlying
                // values must fit in a byte.
                CYVINIXInterstitial1.BackgroundType = (byte)InterstitialBanner[i].Background;
                CYVINIXInterstitial1.CloseButtonType = (byte)InterstitialBanner[i].CloseButton;
                CYVINIXInterstitial1.IsPercentage = false;
                CYVINIXInterstitial1.IsPreventAccidentClick = false;
                CYVINIXInterstitial1.IsInterstitialFullScreen = InterstitialBanner[i].IsFullScreen;
                CYVINIXInterstitial1.MessageObjName = gameObject.name;

                // A receive message marks entry 0 as loaded; ShowInterstitial resets the flag to
                // false before each show.
                InterstitialBanner[i].CallBack[BannerCallBack.OnReceive] += () => InterstitialBanner[0].IsLoaded = true;
                InterstitialBanner[i].CallBack[BannerCallBack.OnFailedToReceive] += () => CYVINIXInterstitial1.loadInterCYVINIX();
                // After an interstitial closes, it is loaded again for the next show and the
                // navigation bar is hidden again.
                InterstitialBanner[i].CallBack[BannerCallBack.OnInterstitialClose] += () => CYVINIXInterstitial1.loadInterCYVINIX();
                InterstitialBanner[i].CallBack[BannerCallBack.OnInterstitialClose] += () => HideNavigationBar();

                // Init runs before the load sequence in InitializeAsync, which waits until
                // canCallCYVINIX turns true.
                CYVINIXInterstitial1.initInterCYVINIX();
                InterstitialBanner[i].SetSpan();

                if (InterstitialBanner[i].IsShow)
                {
                    // This call happens before the load sequence in InitializeAsync, which asks
                    // again for IsShow entries once loading is done; CheckShow decides both times.
                    this.ShowInterstitial(i);
                }

                if (1 < InterstitialBanner.Count)
                {
                    i = 1;
                    CYVINIXInterstitial2.AndroidInterLocationID = InterstitialBanner[i].LocationID;
                    CYVINIXInterstitial2.BackgroundType = (byte)InterstitialBanner[i].Background;
                    CYVINIXInterstitial2.CloseButtonType = (byte)InterstitialBanner[i].CloseButton;
                    CYVINIXInterstitial2.IsPercentage = false;
                    CYVINIXInterstitial2.IsPreventAccidentClick = false;
                    CYVINIXInterstitial2.IsInterstitialFullScreen = InterstitialBanner[i].IsFullScreen;
                    CYVINIXInterstitial2.MessageObjName = gameObject.name;

                    InterstitialBanner[i].CallBack[BannerCallBack.OnReceive] += () => InterstitialBanner[1].IsLoaded = true;
                    InterstitialBanner[i].CallBack[BannerCallBack.OnFailedToReceive] += () => CYVINIXInterstitial2.loadInterCYVINIX();
                    InterstitialBanner[i].CallBack[BannerCallBack.OnInterstitialClose] += () => CYVINIXInterstitial2.loadInterCYVINIX();
                    InterstitialBanner[i].CallBack[BannerCallBack.OnInterstitialClose] += () => HideNavigationBar();

                    CYVINIXInterstitial2.initInterCYVINIX();
                    InterstitialBanner[i].SetSpan();

                    if (InterstitialBanner[i].IsShow)
                    {
                        this.ShowInterstitial(i);
                    }
                }

                // コール待ち
                StartCoroutine(InitializeAsync());
            }
            #endregion
        }

        /// <summary>
        /// 広告の準備が完了がし次第ロードを行う
        /// </summary>
        /// <returns></returns>
        IEnumerator InitializeAsync()
        {
            // Skips one frame before polling the wrappers.
            yield return null;

            #region Interstital
            if (0 < InterstitialBanner.Count)
            {
                int i = 0;
                // WaitUntil checks canCallCYVINIX every frame. The second interstitial's wait
                // starts only after the first has finished its sequence, so the second also waits
                // on the first.
                yield return new WaitUntil(CYVINIXInterstitial1.canCallCYVINIX);
                CYVINIXInterstitial1.loadInterCYVINIX();
                // The sequence ends with a load, so a load request is pending when the show check
                // below runs.
                CYVINIXInterstitial1.dismissInterCYVINIX();
                CYVINIXInterstitial1.loadInterCYVINIX();

                // The show check repeats the one in Initialize, now after the load calls.
                if (InterstitialBanner[i].IsShow)
                {
                    this.ShowInterstitial(i);
                }
            }
            if (1 < InterstitialBanner.Count)
            {
                int i = 1;
                // Reached only after the first interstitial's sequence above has run.
                yield return new WaitUntil(CYVINIXInterstitial2.canCallCYVINIX);
                CYVINIXInterstitial2.loadInterCYVINIX();
                CYVINIXInterstitial2.dismissInterCYVINIX();
                CYVINIXInterstitial2.loadInterCYVINIX();

                if (InterstitialBanner[i].IsShow)
                {
                    this.ShowInterstitial(i);
                }
            }
            #endregion
        }

        /// <summary>
        /// ナビゲーションバーを非表示化
        /// </summary>
        private void HideNavigationBar()
        {
            // The Java objects are taken from the current activity down to the decor view, each in
            // a using block so its reference is released when the block ends.
            Action action = new Action(() =>
            {
                using (var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                {
                    using (var currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
                    {
                        using (var window = currentActivity.Call<AndroidJavaObject>("getWindow"))
                        {
                            using (var decorView = window.Call<AndroidJavaObject>("getDecorView"))
                            {
                                // 0x1000 | 0x0400 | 0x0100 | 0x0004 | 0x0002 = 5382
                                decorView.Call("setSystemUiVisibility", 0x1000 | 0x0400 | 0x0100 | 0x0004 | 0x0002);
                            }
                        }
                    }
                }
            });

            // Android view changes must run on the UI thread, so the action is posted through
            // runOnUiThread rather than run on Unity's thread.
            using (var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                using (var currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
                {
                    currentActivity.Call("runOnUiThread", new AndroidJavaRunnable(action));
                }
            }
        }

        /// <summary>
        /// バナーの場所を調整
        /// </summary>
        /// <param name="up"></param>
        public void ChangeBottomPosition(int up)
        {
            // The margin is copied so the array held by CYVINIXBottom is never modified in place.
            int[] margin = new int[CYVINIXBottom.Margin.Length];
            // The copy keeps the other three margins as they are.
            CYVINIXBottom.Margin.CopyTo(margin, 0);
            // Only the dpi ratio applies here, not the canvas scale. At dpi 320 (Scale 2), up = 40
            // gives a margin of 80 at index 3, the slot that Margin(float) fills from
            // MarginBottom.
            margin[3] = (int)(up * Scale);
            CYVINIXBottom.changeMarginCYVINIX(margin);
        }

        #region Banner
        /// <summary>
        /// Stays true until Initialize runs, which blocks every Show call before setup.
        /// </summary>
        public bool Disable { get; set; } = true;

        /// <summary>
        /// 広告を表示
        /// </summary>
        /// <param name="type"></param>
        public void ShowCYVINIX(CYVINIXType type)
        {
            // Returns early until Initialize has cleared Disable.
            if (Disable)
            {
                return;
            }

            switch (type)
            {
                case CYVINIXType.Top:
                    // CheckShow gates every show, and UpdateLastShowTime below records this show
                    // on the entry.
                    if (TopBanner.CheckShow)
                    {
                        // If the wrapper cannot be called yet, init is called instead of show. The
                        // entry is marked visible either way.
                        if (!CYVINIXUnitySDK.canCallCYVINIX())
                        {
                            CYVINIXUnitySDK.initCYVINIX();
                        }
                        else
                        {
                            CYVINIXUnitySDK.showCYVINIX();
                        }
                        TopBanner.IsVisible = true;
                        TopBanner.UpdateLastShowTime();
                    }
                    break;

                // Same steps as Top, using the CYVINIXBottom wrapper and the BottomBanner entry.
                case CYVINIXType.Bottom:
                    if (BottomBanner.CheckShow)
                    {
                        if (!CYVINIXBottom.canCallCYVINIX())
                        {
                            CYVINIXBottom.initCYVINIX();
                        }
                        else
                        {
                            CYVINIXBottom.showCYVINIX();
                        }
                        BottomBanner.IsVisible = true;
                        BottomBanner.UpdateLastShowTime();
                    }
                    break;
            }
        }

        /// <summary>
        /// 広告を閉じる
        /// </summary>
        /// <param name="type"></param>
        public void HideCYVINIX(CYVINIXType type)
        {
            switch (type)
            {
                case CYVINIXType.Top:
                    // Hiding acts only on entries marked visible. The flag is cleared even when
                    // the wrapper could not be called, so a later Show runs its init or show path
                    // again.
                    if (TopBanner.IsVisible)
                    {
                        if (CYVINIXUnitySDK.canCallCYVINIX())
                        {
                            CYVINIXUnitySDK.hideCYVINIX();
                        }
                        TopBanner.IsVisible = false;
                    }
                    break;

                case CYVINIXType.Bottom:
                    if (BottomBanner.IsVisible)
                    {
                        if (CYVINIXBottom.canCallCYVINIX())
                        {
                            CYVINIXBottom.hideCYVINIX();
                        }
                        BottomBanner.IsVisible = false;
                    }
                    break;
            }
        }

        /// <summary>
        /// 広告を閉じる
        /// </summary>
        public void HideCYVINIX()
        {
            // Hides both banners; each call does nothing unless that banner is marked visible.
            HideCYVINIX(CYVINIXType.Top);
            HideCYVINIX(CYVINIXType.Bottom);
        }
        #endregion

        #region Rectangle
        /// <summary>
        /// 広告を表示
        /// </summary>
        /// <param name="index"></param>
        public void ShowRectangle(int index)
        {
            if (Disable)
            {
                return;
            }

            // The index must be below Count and the entry must pass CheckShow; only indices 0 to 2
            // reach a wrapper in the switch.
            if (index < RectangleBanner.Count && RectangleBanner[index].CheckShow)
            {
                switch (index)
                {
                    case 0:
                        if (!CYVINIXRectangle1.canCallCYVINIX())
                        {
                            CYVINIXRectangle1.initCYVINIX();
                        }
                        else
                        {
                            CYVINIXRectangle1.showCYVINIX();
                        }
                        break;

                    case 1:
                        if (!CYVINIXRectangle2.canCallCYVINIX())
                        {
                            CYVINIXRectangle2.initCYVINIX();
                        }
                        else
                        {
                            CYVINIXRectangle2.showCYVINIX();
                        }
                        break;

                    case 2:
                        if (!CYVINIXRectangle3.canCallCYVINIX())
                        {
                            CYVINIXRectangle3.initCYVINIX();
                        }
                        else
                        {
                            CYVINIXRectangle3.showCYVINIX();
                        }
                        break;
                }

                // The entry is marked visible and its show time is recorded whether init or show
                // was called.
                RectangleBanner[index].IsVisible = true;
                RectangleBanner[index].UpdateLastShowTime();
            }
        }

        /// <summary>
        /// 広告を閉じる
        /// </summary>
        public void HideRectangle()
        {
            // Hides every configured entry, visible or not.
            for (int i = 0; i < RectangleBanner.Count; i++)
            {
                HideRectangle(i);
            }
        }

        /// <summary>
        /// 広告を閉じる
        /// </summary>
        /// <param name="index"></param>
        public void HideRectangle(int index)
        {
            // Unlike HideCYVINIX, this does not check IsVisible first; it calls hide if the
            // wrapper is callable and always clears the flag.
            if (index < RectangleBanner.Count)
            {
                switch (index)
                {
                    case 0:
                        if (CYVINIXRectangle1.canCallCYVINIX())
                        {
                            CYVINIXRectangle1.hideCYVINIX();
                        }
                        break;

                    case 1:
                        if (CYVINIXRectangle2.canCallCYVINIX())
                        {
                            CYVINIXRectangle2.hideCYVINIX();
                        }
                        break;

                    case 2:
                        if (CYVINIXRectangle3.canCallCYVINIX())
                        {
                            CYVINIXRectangle3.hideCYVINIX();
                        }
                        break;
                }

                RectangleBanner[index].IsVisible = false;
            }
        }
        #endregion

        #region Interstital
        /// <summary>
        /// インタースティシャルの表示
        /// </summary>
        /// <param name="index"></param>
        public void ShowInterstitial(int index)
        {
            if (Disable)
            {
                return;
            }

            // IsLoaded is reset here, so it turns true again only when the next receive message
            // arrives.
            if (index < InterstitialBanner.Count && InterstitialBanner[index].CheckShow)
            {
                InterstitialBanner[index].IsLoaded = false;

                switch (index)
                {
                    case 0:
                        // When the wrapper cannot be called yet, it is initialised and show is
                        // then requested in the same call.
                        if (!CYVINIXInterstitial1.canCallCYVINIX())
                        {
                            CYVINIXInterstitial1.initInterCYVINIX();
                        }
                        CYVINIXInterstitial1.showInterCYVINIX();
                        break;

                    case 1:
                        if (!CYVINIXInterstitial2.canCallCYVINIX())
                        {
                            CYVINIXInterstitial2.initInterCYVINIX();
                        }
                        CYVINIXInterstitial2.showInterCYVINIX();
                        break;
                }
            }
        }

        /// <summary>
        /// インタースティシャルの非表示
        /// </summary>
        /// <param name="index"></param>
        public void HideInterCYVINIX(int index)
        {
            // Blocked while Disable is true. For index 0 or 1 the interstitial is dismissed and a
            // new load is requested at once; other indices do nothing.
            if (Disable)
            {
                return;
            }

            switch (index)
            {
                case 0:
                    CYVINIXInterstitial1.dismissInterCYVINIX();
                    CYVINIXInterstitial1.loadInterCYVINIX();
                    break;

                case 1:
                    CYVINIXInterstitial2.dismissInterCYVINIX();
                    CYVINIXInterstitial2.loadInterCYVINIX();
                    break;
            }
        }
        #endregion

        /// <summary>
        /// メッセージから関連付けた広告の場所を取得
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        private string MessageToLocationID(string msg)
        {
            // スペースで分割
            string[] msgs = msg.Split(' ');

            // 数値への変換ができるかどうか
            return int.TryParse(msgs[msgs.Length - 1], out int res) ? msgs[msgs.Length - 1] : null;
        }

        #region CallBack
        /// <summary>メッセージ受信待ちリスト</summary>
        private readonly Queue<CallBackAndId> ReceiveMsg = new Queue<CallBackAndId>();

        /// <summary>
        /// コールバック用キューに追加
        /// </summary>
        /// <param name="type"></param>
        /// <param name="msg"></param>
        private void AddMsg(BannerCallBack type, string msg)
        {
            // This is the same lock Update holds while draining, so a message added from another
            // thread never interleaves with the drain.
            lock (ReceiveMsg)
            {
                // The location ID is the last space-separated token when it parses as an int, for
                // example "ad 0123" gives "0123". The token itself is kept, so leading zeros
                // survive. A message with no numeric last token gives null.
                var locationId = MessageToLocationID(msg);
                // Empty messages are not queued. A non-empty message without a numeric token is
                // queued with a null ID.
                if (!string.IsNullOrEmpty(msg))
                {
                    ReceiveMsg.Enqueue(new CallBackAndId(type, locationId));
                }
            }
        }

        /// <summary>
        /// バナー広告を受信
        /// </summary>
        public void CYVINIXReceiveAd(string msg)
        {
            // The public message methods only queue; their callbacks run later, in Update.
            AddMsg(BannerCallBack.OnReceive, msg);
        }

        /// <summary>
        /// バナー広告受信の失敗
        /// </summary>
        public void CYVINIXFailedToReceiveAd(string msg)
        {
            AddMsg(BannerCallBack.OnFailedToReceive, msg);
        }

        /// <summary>
        /// バナー広告受信失敗の回数上限達成
        /// </summary>
        public void CYVINIXExceedErrorLimit(string msg)
        {
            AddMsg(BannerCallBack.OnExceedErrorLimit, msg);
        }

        /// <summary>
        /// AdGeneration利用時に必要な接続性が需要を満たしていないために表示ができなかった
        /// </summary>
        public void CYVINIXNeedConnection(string msg)
        {
            AddMsg(BannerCallBack.OnNeedConnection, msg);
        }

        /// <summary>
        /// インタースティシャルが閉じられた
        /// </summary>
        public void CYVINIXInterstitialClose(string msg)
        {
            AddMsg(BannerCallBack.OnInterstitialClose, msg);
        }
        #endregion

        /// <summary>
        /// キューを消費しながらコールバック呼び出し
        /// </summary>
        private void Update()
        {
            // The queue is emptied each frame while the lock is held. Because lock is reentrant, a
            // callback that queues a message on this thread adds it, and the while loop handles it
            // in the same pass.
            lock (ReceiveMsg)
            {
                // チェック
                while (0 < ReceiveMsg.Count)
                {
                    // 引っ張り出す
                    var message = ReceiveMsg.Dequeue();

                    // 紐付いているかチェック
                    if (TopBanner.LocationID == message.ID)
                    {
                        // A message type with no handler on this entry is skipped by the
                        // null-conditional call.
                        TopBanner.CallBack[message.Type]?.Invoke();
                    }
                    // The checks are independent, not else-if, so one message invokes every entry
                    // that shares its location ID.
                    if (BottomBanner.LocationID == message.ID)
                    {
                        BottomBanner.CallBack[message.Type]?.Invoke();
                    }
                    // Every rectangle entry is checked, including any past the third that has no
                    // wrapper.
                    for (int i=0; i < RectangleBanner.Count;++i)
                    {
                        if (RectangleBanner[i].LocationID == message.ID)
                        {
                            RectangleBanner[i].CallBack[message.Type]?.Invoke();
                        }
                    }
                    // An interstitial entry that matches runs its handlers, such as setting
                    // IsLoaded or reloading after a close.
                    for (int i = 0; i < InterstitialBanner.Count; ++i)
                    {
                        if (InterstitialBanner[i].LocationID == message.ID)
                        {
                            InterstitialBanner[i].CallBack[message.Type]?.Invoke();
                        }
                    }
                }
            }
        }

        protected override void DestroyEvent()
        {
            // The top and bottom wrappers are finished whether or not they were ever shown.
            CYVINIXUnitySDK.finishCYVINIX();
            CYVINIXBottom.finishCYVINIX();

            // Rectangle wrappers are finished only for configured entries, and at most three,
            // matching the cases below.
            for (int i = 0; i < RectangleBanner.Count; i++)
            {
                switch (i)
                {
                    case 0:
                        CYVINIXRectangle1.finishCYVINIX();
                        break;

                    case 1:
                        CYVINIXRectangle2.finishCYVINIX();
                        break;

                    case 2:
                        CYVINIXRectangle3.finishCYVINIX();
                        break;
                }
            }

            // Interstitial wrappers are finished per configured entry, at most two.
            for (int i = 0; i < InterstitialBanner.Count; i++)
            {
                switch (i)
                {
                    case 0:
                        CYVINIXInterstitial1.finishCYVINIX();
                        break;

                    case 1:
                        CYVINIXInterstitial2.finishCYVINIX();
                        break;
                }
            }

            // The base cleanup runs last, after every wrapper is finished.
            base.DestroyEvent();
        }
    }

    /// <summary>
    /// レクトバナー情報クラス
    /// </summary>
    [Serializable]
    public class CYVINIXRectangleProperties : CYVINIXBannerProperties
    {
        /// <summary>水平方向</summary>
        public CYVINIXBannerManager.Horizontal Horizontal;

        /// <summary>垂直方向</summary>
        public CYVINIXBannerManager.Vertical Vertical;

        /// <summary>基準サイズ調整後の大きさ</summary>
        public Vector2 BaseSize;

        /// <summary>左マージン</summary>
        public int MarginLeft;
        /// <summary>上マージン</summary>
        public int MarginTop;
        /// <summary>右マージン</summary>
        public int MarginRight;
        /// <summary>下マージン</summary>
        public int MarginBottom;

        /// <summary>マージンをintの配列に変換</summary>
        /// <returns></returns>
        public int[] Margin(float canvasScale)
        {
            // Each side is scaled and truncated, so MarginTop 15 at canvas scale 1.5 gives 22. The
            // order is left, top, right, bottom.
            return new int[4] { (int)(MarginLeft * canvasScale), 
                                (int)(MarginTop * canvasScale),
                                (int)(MarginRight * canvasScale),
                                (int)(MarginBottom * canvasScale) };
        }
    }
}
