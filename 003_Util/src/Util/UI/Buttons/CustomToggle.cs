/*
 * Extends Unity's Toggle with click gating, an optional sound effect, state-driven sprite and text
 * swapping, and extra graphics that follow the color tint. A pointer click or submit first checks
 * the shared SelectableController.IsPress flag and returns early while it is set. Otherwise it
 * sets the flag, plays the sound and lets the base Toggle flip isOn and raise onValueChanged; the
 * listener that Awake adds then clears the flag again. Update keeps ChangeImage and ChangeText
 * matched to isOn, and Click fires the same path in code while leaving the flag as it found it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using Util.Sounds;
using Util.Singleton;

namespace Util.UI.Buttons
{
    public class CustomToggle : Toggle
    {
        [Tooltip("押下時にSEを鳴らすかどうか")]
        public bool IsPlaySe;
        /// <summary>
        /// Played only when IsPlaySe is true and SoundManager reports that it contains this SE.
        /// </summary>
        public SE Se;
        /// <summary> 押された後、チェックのイベントを登録したかどうか。 </summary>
        protected bool isAddedEvent = false;
        /// <summary>ボタンの状態変化と同期して色を変えたいパーツたち。</summary>
        public SubTargetGraphic[] SubTargetGraphics;
        /// <summary> ボタンが押された時に画像の切り替えをしたい場合の変化する画像。 </summary>
        public UnityEngine.UI.Image ChangeImage;
        /// <summary> ボタンが押されていた ⇔ ボタンが押されていなかった時に表示したいスプライト。</summary>
        [SerializeField] protected Sprite _OnSprite;
        /// <summary> ボタンが押されていた ⇔ ボタンが押されていなかった時に表示したいスプライト。</summary>
        [SerializeField] protected Sprite _OffSprite;
        /// <summary>
        /// The image updates at once only when the new sprite belongs to the current state; the
        /// other state's sprite is applied by Update after the next switch.
        /// </summary>
        public virtual Sprite OnSprite { get { return _OnSprite; } set { _OnSprite = value; if (isOn && ChangeImage != null) { ChangeImage.sprite = value; } } }
        public virtual Sprite OffSprite { get { return _OffSprite; } set { _OffSprite = value; if (!isOn && ChangeImage != null) { ChangeImage.sprite = value; } } }
        /// <summary> ボタンが押された時にテキストの切り替えをしたい場合の変化する文字列。 </summary>
        public Text ChangeText;
        /// <summary> ボタンが押されていた時に表示したいメッセージ。</summary>
        [SerializeField] protected string _OnMessage;
        /// <summary> ボタンが押されていなかった時に表示したいメッセージ。</summary>
        [SerializeField] protected string _OffMessage;
        /// <summary>
        /// Same rule as the sprites: only the message for the current state is pushed to ChangeText
        /// at once.
        /// </summary>
        public virtual string OnMessage { get { return _OnMessage; } set { _OnMessage = value; if (isOn && ChangeText != null) { ChangeText.text = value; } } }
        public virtual string OffMessage { get { return _OffMessage; } set { _OffMessage = value; if (!isOn && ChangeText != null) { ChangeText.text = value; } } }
        [Tooltip("押下後に押せない状況を解除するか")]
        public bool AfterPressOff = true;
        [Tooltip("押下後に押せない状況を解除するか")]
        public bool IsPressSet = true;
        protected override void Awake()
        {
            base.Awake();
            if (!isAddedEvent && AfterPressOff)
            {
                isAddedEvent = true;
                // The listener runs inside the base click, after isOn flips, so with both flags
                // true the gate is held only while that press is processed.
                onValueChanged.AddListener(flag => SelectableController.IsPress = false);
            }
        }


        #region 無視機能　onValueChanged以外を無視するために

        public override void OnPointerClick(PointerEventData eventData)
        {
            // Only the left button counts; right and middle clicks do nothing at all.
            if (eventData.button != PointerEventData.InputButton.Left) { return; }
            // IsPress is shared, so a press held by any other control blocks this toggle too.
            if (!enabled || !interactable || SelectableController.IsPress) { return; }

            if (IsPressSet)
            {
                SelectableController.IsPress = true;
            }
            //押された時にSEを鳴らす場合。
            if (IsPlaySe && SoundManager.Instance.IsContainsSE(Se))
            {
                SoundManager.Instance.PlaySE(Se);
            }

            // The flag is set and the sound started before the base toggles isOn and raises
            // onValueChanged.
            base.OnPointerClick(eventData);
        }
        /// <summary>
        /// The keyboard or controller path: the same gating as a click, but without a button check.
        /// </summary>
        public override void OnSubmit(BaseEventData eventData)
        {
            if (!enabled || !interactable || SelectableController.IsPress) { return; }

            //ボタン連打を防ぐ。
            if (IsPressSet)
            {
                SelectableController.IsPress = true;
            }
            //押された時にSEを鳴らす場合。
            if (IsPlaySe && SoundManager.Instance.IsContainsSE(Se))
            {
                SoundManager.Instance.PlaySE(Se);
            }

            base.OnSubmit(eventData);
        }

        #endregion

           #region SelectableControllerExtをカスタム

        /// <summary>
        /// Only with the ColorTint transition are the sub-graphics sent Color.white when the state
        /// is cleared.
        /// </summary>
        protected override void InstantClearState()
        {
            base.InstantClearState();

            //CustomSelectable用の処理。

            if (transition != Transition.ColorTint) return;

            //変化ボタンのパーツの色を通常時に戻す。
            if (SubTargetGraphics != null && SubTargetGraphics.Length != 0)
                foreach (var sub in SubTargetGraphics)
                    sub.StartColorTween(Color.white, true);
        }
        /// <summary>
        /// Mirrors each selection state onto the sub-graphics; the enum cast converts by numeric
        /// value, so SubTargetGraphic.SelectionState must list its states in Selectable's order.
        /// </summary>
        protected override void DoStateTransition(SelectionState state, bool instant)
        {
            base.DoStateTransition(state, instant);

            //カスタムセレクタブル用

            if (!gameObject.activeInHierarchy) return;

            if (transition != Transition.ColorTint) return;

            //変化ボタンのパーツたちの色の変化を制御する。
            if (SubTargetGraphics != null && SubTargetGraphics.Length != 0)
                foreach (var sub in SubTargetGraphics)
                    sub.StartColorTween((SubTargetGraphic.SelectionState)state, true);
        }

        #endregion

        /// <summary> ボタンを押したイベントを起こす。 </summary>
        public void Click()
        {
            //押された後でも、押したことにしたい時なのでボタンKeepするために。
            bool isPress = SelectableController.IsPress;

            // Lowered so that the simulated click passes the gate even while another press holds
            // it.
            SelectableController.IsPress = false;

            // A synthetic left-click event from the current EventSystem, so it passes the button
            // check in OnPointerClick.
            OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });

            // Restores the earlier value, overriding whatever the click itself set. Example:
            // IsPress true before, false during the call, set and cleared by the click, then true
            // again.
            SelectableController.IsPress = isPress;
        }
        /// <summary>
        /// Silences the sound for this one call by switching IsPlaySe off and then restoring it.
        /// </summary>
        public void Click(bool isMuteSe)
        {
            //SE鳴らさない場合
            if (isMuteSe)
            {
                bool isPlaySe = IsPlaySe;
                IsPlaySe = false;

                Click();

                IsPlaySe = isPlaySe;
            }
            else
            {
                Click();
            }
        }

        /// <summary> サブパーツの色をボタンの色に合わせる。 </summary>
        public void AlignSubGraphiscsToMain()
        {
            // Assumes SubTargetGraphics is assigned; each sub-graphic receives a copy of this
            // toggle's ColorBlock.
            foreach (var sub in SubTargetGraphics)
            {
                sub.colors = this.colors;
            }
        }

        protected override void Start()
        {
            base.Start();
            // Running Update once here makes the first frame already show the sprite and text that
            // match isOn.
            Update();
        }
        /// <summary>
        /// Each value is compared before assignment, so the sprite and text are set only when the
        /// state has changed.
        /// </summary>
        protected virtual void Update()
        {
            //ボタンが押された際に画像を変更したい場合。
            if (ChangeImage != null && ChangeImage.sprite != (isOn ? _OnSprite : _OffSprite))
            {
                ChangeImage.sprite = isOn ? _OnSprite : _OffSprite;
            }

            //ボタンが押された際にテキストを変更したい場合。
            if (ChangeText != null && !ChangeText.text.Equals(isOn ? _OnMessage : _OffMessage))
            {
                ChangeText.text = isOn ? _OnMessage : _OffMessage;
            }
        }

        /// <summary> 指定したゲームオブジェクトをオフ・オンを反転して表示/非表示する。</summary>
        public void ReverseActive(GameObject target)
        {
            // Inverse of the toggle: the target is active while the toggle is off, and hidden once
            // it turns on.
            target.SetActive(!isOn);
        }
        /// <summary> 指定したコンポーネントのオンオフを反転して有効/無効する。 </summary>
        public void ReverseEnabled(MonoBehaviour target)
        {
            target.enabled = !isOn;
        }
        /// <summary> 指定したボタンをオンオフを反転して操作可能状態にする。 </summary>
        public void ReverseInteractable(Selectable target)
        {
            target.interactable = !isOn;
        }
    }
}
