/*
 * Routes the Escape key, which Unity also reports for the Android back button, to registered
 * handlers. Handlers are appended with Add and taken out with Remove. Each frame, Update polls for
 * Escape key-up and invokes the handler that Last picks from the list, so a single press runs one
 * handler, not all of them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Util.Singleton;
using Util.Arrays;

namespace Util.UI.Buttons
{
    /// <summary> アンドロイドの端末の戻るボタン(ESC)に対応するためのクラス。 </summary>
    public class AndroidEscapeController : SingletonMonoBehaviour<AndroidEscapeController>
    {
        /// <summary>
        /// Kept in registration order; Add appends, so the newest registration sits at the tail.
        /// </summary>
        private List<Action> KeyUpEscapes;

        protected override void Initialize()
        {
            base.Initialize();

            KeyUpEscapes = new List<Action>();
        }

        protected override void Awake()
        {
            base.Awake();
        }

        private void KeyUpEscape()
        {
            //ボタンの押された処理を受け取ったのが最後尾の物にしても良いのではないだろうか。
            if (0 < KeyUpEscapes.Count)
            {
                // The null-conditional call skips a null entry instead of throwing.
                KeyUpEscapes.Last()?.Invoke();
            }
        }
        public void Add(Action act)
        {
            // Delegate equality rejects a duplicate registration, so a handler appears at most
            // once and a single Remove fully unregisters it.
            if (KeyUpEscapes.Contains(act)) { return; }
            KeyUpEscapes.Add(act);
        }
        public void Remove(Action act)
        {
            if (!KeyUpEscapes.Contains(act)) { return; }
            KeyUpEscapes.Remove(act);
        }

        public void Update()
        {
            // Fires on release, not on press, so holding the key triggers a handler only once.
            if (Input.GetKeyUp(KeyCode.Escape))
            {
                KeyUpEscape();
            }
        }
    }
}
