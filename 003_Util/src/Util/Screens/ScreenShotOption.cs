/*
 * Serializable per-camera setting for SynthesisCaptchaScreen: the camera to capture, falling back
 * to Camera.main when none is set, and whether to wait for overlays.
 */
using System;

using UnityEngine;

namespace Util.Screens {
    [Serializable]
    public struct ScreenShotOption {
        [SerializeField]
        private Camera m_Camera;

        public bool IsTargetOverlay;
        public Camera _Camera { get { return m_Camera == null ? Camera.main : m_Camera; } }

        public ScreenShotOption(Camera camera, bool isTargetOverlay) {
            m_Camera = camera;
            IsTargetOverlay = isTargetOverlay;
        }
    }
}
