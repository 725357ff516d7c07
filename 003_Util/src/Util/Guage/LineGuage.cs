/*
 * Drives a fill-type UI gauge that can span several Image segments laid end to end, mapping a
 * logical Value in 0..GuageMaxValue onto the segments' combined ValueLength. GuageReset, run from
 * Start or Init, sums the segment lengths and sets the first fills. SetValue and AddValue record
 * the new Value and pass the previous one to updateGuage, which builds iTween ValueTo settings
 * that tween between the two. The tweens call the fill methods back by name each frame, and those
 * methods recolor the bar from colorBoundaryList while optional damage and heal shadows trail or
 * lead it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Util.Guage
{
    public class LineGuage : MonoBehaviour
    {
        [Tooltip("ゲージの初期値")]
        public float GuageDefaultValue = 0f;
        [Tooltip("ゲージの最大値")]
        public float GuageMaxValue = 100f;
        [Tooltip("ゲージ増減時のアニメーション有無")]
        public bool ChangedAnimation = true;
        [Tooltip("ゲージ増減の時間　秒")]
        public float AnimationTime = 1.0f;
        [Tooltip("ゲージ増減時の影の使用有無")]
        public bool OnShadow = false;
        [Tooltip("影の増減時間　秒")]
        public float ShadowTime = 2.0f;
        [Tooltip("影の増減までのディレイ")]
        public float ShadowDelay = 2.0f;
        [Tooltip("ゲージ減少時の影の色")]
        [SerializeField]
        private Color damegeShadowColor = Color.red;
        [Tooltip("ゲージ回復時の影の色")]
        [SerializeField]
        private Color healShadowColor = Color.green;
        [Tooltip("ゲージ背景の色")]
        [SerializeField]
        private Color bgColor = Color.black;
        public iTween.EaseType Easetype = iTween.EaseType.easeOutExpo;
        public iTween.EaseType ShadowEasetype = iTween.EaseType.easeOutExpo;
        /// <summary>
        /// Fired by SetValue right after the change whenever the new value is 0 or below, before
        /// any animation has finished.
        /// </summary>
        public Action<float> OnChangeValueZero;
        /// <summary>
        /// Fired once a change to 0 or below has finished animating, or at once when animation is
        /// off; see onCompleteAction and onCompleteValueZeroAction.
        /// </summary>
        public Action<float> OnCompleteValueZero;

        [Tooltip("複数段用ゲージ")]
        public List<GuageImage> GuageImages;
        [Tooltip("ゲージの背景Image")]
        public Image BGImage;
        
        /// <summary>
        /// changeGuageColor searches this front to back and stops at the first Boundary at or above
        /// the current percentage, so entries must be in ascending Boundary order.
        /// </summary>
        [Tooltip("Boundary昇順")]
        [SerializeField]
        private ColorBoundary[] colorBoundaryList;
        
        /// <summary>
        /// Write-only; setting it paints every segment's value image. GuageImages must hold at
        /// least one entry, because only the first image's color is compared to skip redundant
        /// writes.
        /// </summary>
        public Color GuageValueColor
        {
            set
            {
                if ( GuageImages[0].ValueImage.color != value )
                {
                    foreach ( GuageImage guageImage in GuageImages )
                    {
                        guageImage.ValueImage.color = value;
                    }
                }
            }
        }
        /// <summary>
        /// Keeps the color for later resets and repaints the damage shadow of each segment that has
        /// one; segments without one are skipped.
        /// </summary>
        public Color DamegeShadowColor
        {
            set
            {
                if ( damegeShadowColor != value )
                {
                    damegeShadowColor = value;
                    foreach ( GuageImage guageImage in GuageImages )
                    {
                        if ( guageImage.DamegeShadow != null )
                        {
                            guageImage.DamegeShadow.color = value;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Same as DamegeShadowColor, but for the heal shadow images.
        /// </summary>
        public Color HealShadowColor
        {
            set
            {
                if ( healShadowColor != value )
                {
                    healShadowColor = value;
                    foreach ( GuageImage guageImage in GuageImages )
                    {
                        if ( guageImage.HealShadow != null )
                        {
                            guageImage.HealShadow.color = value;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Kept even when BGImage is null; GuageReset applies it to BGImage whenever one is set.
        /// </summary>
        public Color BGColor
        {
            set
            {
                if ( bgColor != value )
                {
                    bgColor = value;
                    if ( BGImage != null )
                    {
                        BGImage.color = value;
                    }
                }
            }
        }
        /// <summary>
        /// Logical gauge value, set by GuageReset and SetValue. It is not clamped, so a value above
        /// GuageMaxValue simply fills every segment.
        /// </summary>
        public float Value
        {
            get;
            protected set;
        }
        
        /// <summary>
        /// Set by GuageReset so that Start does not reset again after Init has already configured
        /// the gauge.
        /// </summary>
        protected bool resetFlag;

        /// <summary>
        /// 値変更時の処理
        /// </summary>
        public Action<float> OnChangeValue { get; set; }
        /// <summary>
        /// ゲージ更新時の処理
        /// </summary>
        public Action<float> UpdateAction { get; set; }
        /// <summary>
        /// ゲージ更新完了時の処理
        /// </summary>
        public Action<float> OnComplete { get; set; }

        /// <summary>
        /// Sum of every segment's ValueLength, computed in GuageReset; the fill methods scale by
        /// guageLength / GuageMaxValue, so they depend on a reset having run first.
        /// </summary>
        private float guageLength;

        public void Start()
        {
            if ( !resetFlag )
            {
                GuageReset();
            }
        }

        /// <summary>
        /// ゲージを初期化
        /// </summary>
        public virtual void GuageReset()
        {
            resetFlag = true;
            Value = GuageDefaultValue;

            guageLength = 0;
            foreach ( GuageImage guageImage in GuageImages )
            {
                guageLength += guageImage.ValueLength;
            }
            // Converts the value into length along all segments, then fills the segments in order.
            // Example: two segments of length 50, GuageMaxValue 200 and Value 150 give 75; the
            // first segment is full and 25 carries over, which fills the second to 0.5.
            float guageValueAmount = Value * guageLength / GuageMaxValue;
            for ( int index = 0; index < GuageImages.Count; index++ )
            {
                // A segment shorter than what remains is full; otherwise it takes the remaining
                // share, and a remaining 0 leaves it empty.
                GuageImages[index].ValueImage.fillAmount =  GuageImages[index].ValueLength < guageValueAmount
                    ? 1f : guageValueAmount / GuageImages[index].ValueLength;
                // Guards against a zero maximum; the ratio is the same on every pass of the loop.
                changeGuageColor( Mathf.Approximately( 0, GuageMaxValue ) ? 0 : GuageDefaultValue / GuageMaxValue );
                // Carries the leftover length to the next segment without going below 0.
                guageValueAmount = Mathf.Max( 0, guageValueAmount - GuageImages[index].ValueLength );
            
                if ( GuageImages[index].DamegeShadow != null )
                {
                    // Shadows start at the same fill as the value bar, so no trail shows until the
                    // first change.
                    GuageImages[index].DamegeShadow.enabled = OnShadow;
                    GuageImages[index].DamegeShadow.color         = damegeShadowColor;
                    GuageImages[index].DamegeShadow.fillAmount = GuageImages[index].ValueImage.fillAmount;
                }
                if ( GuageImages[index].HealShadow != null )
                {
                    GuageImages[index].HealShadow.enabled   = OnShadow;
                    GuageImages[index].HealShadow.color           = healShadowColor;
                    GuageImages[index].HealShadow.fillAmount = GuageImages[index].ValueImage.fillAmount;
                }
                if ( BGImage != null )
                {
                    BGImage.color  = bgColor;
                }
            }
        }

        /// <summary>
        /// ゲージ値設定
        /// </summary>
        /// <param name="value">設定値</param>
        public void SetValue(float value)
        {
            SetValue( value, ShadowTime, ShadowDelay );
        }

        /// <summary>
        /// ゲージ値設定
        /// </summary>
        /// <param name="value">設定値</param>
        /// <param name="shadowTime">影の時間</param>
        /// <param name="shadowDelay">影のディレイ</param>
        public virtual void SetValue(float value, float shadowTime, float shadowDelay)
        {
            // The previous Value becomes the tween start. It is the previous target, so a change
            // that interrupts a running tween restarts from that target rather than from the fill
            // shown on screen.
            float beforeValue = Value;
            Value = value;
            updateGuage( shadowTime, shadowDelay, beforeValue );
            // Value callbacks run as soon as the tweens are started, not when they finish.
            OnChangeValue?.Invoke( value );
            // The zero check uses the requested value, so any value of 0 or below counts.
            if ( value <= 0 )
            {
                OnChangeValueZero?.Invoke( value );
            }
        }

        /// <summary>
        /// ゲージ値を加算
        /// </summary>
        /// <param name="value">追加ゲージ量</param>
        public void AddValue(float value)
        {
            // Adds to the current logical Value, not to the displayed fill, and the sum is not
            // clamped.
            SetValue( Value + value );
        }
        /// <summary>
        /// ゲージ値を加算
        /// </summary>
        /// <param name="value">追加ゲージ量</param>
        /// <param name="shadowTime">影の時間</param>
        /// <param name="shadowDelay">影のディレイ</param>
        public void AddValue(float value, float shadowTime, float shadowDelay)
        {
            SetValue( Value + value, shadowTime, shadowDelay );
        }

        /// <summary>
        /// ゲージ更新
        /// </summary>
        /// <param name="shadowTime">影の時間</param>
        /// <param name="shadowDelay">影のディレイ</param>
        /// <param name="beforeValue">元のゲージ値</param>
        protected void updateGuage(float shadowTime, float shadowDelay, float beforeValue)
        {
            // Settings for the value bar: AnimationTime and Easetype, plus one oncomplete method
            // name that iTween calls by name on this gameObject. onCompleteAction already covers
            // the zero callback, which is why the zero-only completion is chosen only when
            // OnComplete is null.
            Hashtable defaultHash = iTween.Hash(
                "time", AnimationTime
            );
            if ( OnComplete != null )
            {
                defaultHash.Add( "oncompletetarget", this.gameObject );
                defaultHash.Add( "oncomplete", "onCompleteAction" );
            }
            else if ( OnCompleteValueZero != null && Value <= 0 )
            {
                defaultHash.Add( "oncompletetarget", this.gameObject );
                defaultHash.Add( "oncomplete", "onCompleteValueZeroAction" );
            }
            defaultHash.Add( "easetype",        Easetype );

            // Settings for the slower shadow motion: ShadowTime after ShadowDelay with
            // ShadowEasetype, and no completion callback.
            Hashtable defaultDelayHash = iTween.Hash(
                "time", shadowTime,
                "delay", shadowDelay,
                "easetype", ShadowEasetype
            );

            updateFillAmount( defaultHash, defaultDelayHash, beforeValue );
        }

        /// <summary>
        /// 百分率取得
        /// </summary>
        protected float Percentage
        {
            get{
                // A zero maximum gives 0 instead of dividing by zero.
                if ( Mathf.Approximately( 0, GuageMaxValue ) )
                    {
                        return 0f;
                    }
                    return Value / GuageMaxValue;
            }
        }

        /// <summary>
        /// ゲージ更新
        /// </summary>
        /// <param name="defaultHash">ゲージ変更用設定</param>
        /// <param name="defaultDelayHash">影変更用設定</param>
        /// <param name="beforeValue">変更前のゲージ値</param>
        protected void updateFillAmount(Hashtable defaultHash, Hashtable defaultDelayHash, float beforeValue)
        {
            // Both hashes tween from the previous value to the new one; the onUpdate names added
            // below are the methods iTween calls each frame with the current tweened number.
            float amountValue = Value;
            defaultHash.Add( "from", beforeValue );
            defaultHash.Add( "to", amountValue );
            defaultDelayHash.Add( "from", beforeValue );
            defaultDelayHash.Add( "to", amountValue );
            defaultHash.Add( "onupdatetarget", this.gameObject );
            if ( ChangedAnimation )
            {
                if ( OnShadow )
                {
                    // Each branch first calls GuageStop to cancel value tweens that are still
                    // running, so old and new tweens do not both write the fills.
                    if ( amountValue < beforeValue )
                    {
                        GuageStop();
                        // Decrease: the bar and the heal shadow drop over AnimationTime, while the
                        // damage shadow waits ShadowDelay and then follows, leaving the lost
                        // amount visible in damage color. oncomplete is removed from the heal
                        // shadow copy so the completion callback fires once, from the bar's tween.
                        Hashtable gageValueHash = (Hashtable)defaultHash.Clone();
                        Hashtable shadowDamegeHash = (Hashtable)defaultDelayHash.Clone();
                        Hashtable shadowHealHash   = (Hashtable)defaultHash.Clone();
                        gageValueHash.Add( "onUpdate", "updateFillAmountActionGuageValue" );
                        shadowDamegeHash.Add( "onUpdate", "updateFillAmountActionDamegeShadow" );
                        shadowHealHash.Add( "onUpdate", "updateFillAmountActionHealShadow" );
                        shadowHealHash.Remove( "oncomplete" );
                        iTween.ValueTo( this.gameObject, gageValueHash );
                        iTween.ValueTo( this.gameObject, shadowDamegeHash );
                        iTween.ValueTo( this.gameObject, shadowHealHash );
                    }
                    else
                    {
                        GuageStop();
                        // Increase or no change: the heal shadow moves ahead over AnimationTime
                        // and carries the completion callback, while the bar and the damage shadow
                        // follow after ShadowDelay with the shadow timing, so the gained amount
                        // shows in heal color first.
                        Hashtable gageValueHash = (Hashtable)defaultDelayHash.Clone();
                        Hashtable shadowDamegeHash = (Hashtable)defaultDelayHash.Clone();
                        Hashtable shadowHealHash   = (Hashtable)defaultHash.Clone();
                        gageValueHash.Add( "onUpdate", "updateFillAmountActionGuageValue" );
                        shadowDamegeHash.Add( "onUpdate", "updateFillAmountActionDamegeShadow" );
                        shadowHealHash.Add( "onUpdate", "updateFillAmountActionHealShadow" );
                        iTween.ValueTo( this.gameObject,   gageValueHash );
                        iTween.ValueTo( this.gameObject,    shadowDamegeHash );
                        iTween.ValueTo( this.gameObject, shadowHealHash );
                    }
                }
                else
                {
                    // Without shadows only the bar is tweened.
                    GuageStop();
                    defaultHash.Add( "onUpdate", "updateFillAmountActionGuageValue" );
                    iTween.ValueTo( this.gameObject, defaultHash );
                }
            }
            else
            {
                // Animation off: the final fill, the completion callbacks and, when OnShadow is
                // set, both shadows are all applied at once within this call.
                updateFillAmountActionGuageValue( amountValue );
                onCompleteAction();
                if ( OnShadow )
                {
                    updateFillAmountActionDamegeShadow( amountValue );
                    updateFillAmountActionHealShadow( amountValue );
                }
                
            }
        }

        /// <summary>
        /// ゲージ更新
        /// </summary>
        /// <param name="value">変更するゲージ値</param>
        protected virtual void updateFillAmountActionGuageValue(float value)
        {
            // rate is the plain fraction of GuageMaxValue that goes to UpdateAction and
            // changeGuageColor; value is rescaled into segment length and spread across the
            // segments as in GuageReset.
            float rate = value / GuageMaxValue;
            value *= guageLength / GuageMaxValue;
            for ( int index = 0; index < GuageImages.Count; index++ )
            {
                GuageImages[index].ValueImage.fillAmount =  GuageImages[index].ValueLength < value
                    ? 1f : value / GuageImages[index].ValueLength;
                value = Mathf.Max( 0, value - GuageImages[index].ValueLength );
            }
            UpdateAction?.Invoke( rate );
            changeGuageColor( rate );
        }

        /// <summary>
        /// ゲージ更新(減少時の影)
        /// </summary>
        /// <param name="value">変更するゲージ値</param>
        protected virtual void updateFillAmountActionDamegeShadow(float value)
        {
            // The remaining length is reduced only past segments that have a damage shadow, so a
            // segment without one consumes none of it.
            value *= guageLength / GuageMaxValue;
            for ( int index = 0; index < GuageImages.Count; index++ )
            {
                if ( GuageImages[index].DamegeShadow != null )
                {    
                    GuageImages[index].DamegeShadow.fillAmount = GuageImages[index].ValueLength < value
                        ? 1f : value / GuageImages[index].ValueLength;
                    value = Mathf.Max( 0, value - GuageImages[index].ValueLength );
                }
            }
        }

        /// <summary>
        /// ゲージ更新(回復時の影)
        /// </summary>
        /// <param name="value">変更するゲージ値</param>
        protected virtual void updateFillAmountActionHealShadow(float value)
        {
            // As with the damage shadow, only segments that have a heal shadow consume the
            // remaining length.
            value *= guageLength / GuageMaxValue;
            for ( int index = 0; index < GuageImages.Count; index++ )
            {
                if ( GuageImages[index].HealShadow != null )
                {
                    
                    GuageImages[index].HealShadow.fillAmount = GuageImages[index].ValueLength < value
                        ? 1f : value / GuageImages[index].ValueLength;
                    value = Mathf.Max( 0, value - GuageImages[index].ValueLength );
                }
            }
        }
        
        protected virtual void onCompleteAction()
        {
            // OnComplete runs first, then the zero callback when the final Value is 0 or below;
            // updateGuage relies on this to avoid registering a second completion.
            OnComplete?.Invoke( Value );
            if ( Value <= 0 )
            {
                OnCompleteValueZero?.Invoke( Value );
            }
        }

        /// <summary>
        /// ゲージアニメーション停止
        /// </summary>
        public virtual void GuageStop()
        {
            try
            {
                // Unity's destroyed-object check on gameObject and the tween count both gate the
                // call. Only tweens of type value, the ones ValueTo starts, are stopped, and any
                // exception is logged rather than thrown.
                if ( this.gameObject && 0 < iTween.Count( this.gameObject ) )
                {
                    iTween.Stop( this.gameObject, "value" );
                }
            }
            catch ( Exception e )
            {
                Debug.Log( e.StackTrace + "\n" + e.Message + "\n" + iTween.Count( this.gameObject ) );
            }
        }

        /// <summary>
        /// ゲージアニメーション一時停止
        /// </summary>
        public virtual void GuagePause()
        {
            try
            {
                // Uses the same guards as GuageStop; paused value tweens continue from where they
                // were when GuageRestart resumes them.
                if ( this.gameObject && 0 < iTween.Count( this.gameObject ) )
                {
                    iTween.Pause( this.gameObject, "value" );	
                }	
            }
            catch (Exception e)
            {
                Debug.Log( e.StackTrace + "\n" + e.Message + "\n" + iTween.Count( this.gameObject ) );
            }
        }

        /// <summary>
        /// ゲージアニメーション再開
        /// </summary>
        public virtual void GuageRestart()
        {
            try
            {
                if ( this.gameObject && 0 < iTween.Count( this.gameObject ) )
                {
                    iTween.Resume( this.gameObject, "value" );	
                }	
            }
            catch (Exception e)
            {
                Debug.Log( e.StackTrace + "\n" + e.Message + "\n" + iTween.Count( this.gameObject ) );
            }
        }

        protected virtual void onCompleteValueZeroAction()
        {
            // updateGuage registers this only when OnCompleteValueZero is set and Value is 0 or
            // below.
            OnCompleteValueZero( Value );
        }

        public void OnDestroy()
        {
            // Stops any value tweens on this gameObject when the component is destroyed.
            GuageStop();
        }

        /// <summary>
        /// ゲージ初期化(定義後にstart以外で生成したい場合はこっち)
        /// </summary>
        /// <param name="defaultValue">初期値</param>
        /// <param name="maxValue">最大値</param>
        public virtual void Init(float? defaultValue = null, float? maxValue = null)
        {
            // A null argument keeps the current inspector value. GuageReset then rebuilds the
            // fills and sets resetFlag, so a later Start does not reset again.
            if ( defaultValue.HasValue )
            {
                GuageDefaultValue = defaultValue.Value;
            }
            if ( maxValue.HasValue )
            {
                GuageMaxValue = maxValue.Value;
            }
            GuageReset();
        }

        /// <summary>
        /// 現在のゲージに合わせて色を変更(今はゲージ自体を変更しているが背景に変えるのもあり)
        /// </summary>
        /// <param name="value"></param>
        private void changeGuageColor(float value)
        {
            // An empty list leaves the current color in place.
            if ( colorBoundaryList.Length == 0 )
            {
                return;
            }
            // Turns the ratio into a percent to match Boundary. Example: boundaries 20, 50 and 100
            // with ratio 0.35 give 35, which skips 20 and takes the color at 50; a percent above
            // every boundary keeps the current color.
            value *= 100;
            for ( int index = 0; index < colorBoundaryList.Length; index++ )
            {
                if ( value <= colorBoundaryList[index].Boundary )
                {
                    GuageValueColor = colorBoundaryList[index].Color;
                    return;
                }
            }
        }

        public void SetColorBoundaryList( ColorBoundary[] colorBoundaryList )
        {
            this.colorBoundaryList = colorBoundaryList;
        }
    }
}
