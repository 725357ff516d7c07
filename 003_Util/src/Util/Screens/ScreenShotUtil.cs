/*
 * Captures camera output or the whole screen to PNG files under Application.persistentDataPath.
 * GetCaptchaScreenTexture renders one camera into a screen-sized RenderTexture and reads the
 * requested rect into a new Texture2D, which it yields last; CaptchaScreen runs it as a nested
 * coroutine, takes wait.Current, encodes and writes the file. SynthesisCaptchaScreen stacks
 * several cameras' captures into one image, and the parameterless CaptchaScreen hands capture to
 * ScreenCapture and waits for the file.
 */
using System.Collections;
using System;
using System.IO;

using UnityEngine;

using Util.Arrays;

namespace Util.Screens {
    public static class ScreenShotUtil {
        /// <summary>
        /// The timestamp has one-second resolution, so two captures in the same second get the same
        /// name and the later write replaces the earlier file.
        /// </summary>
        public static string FileName { get { return string.Format("cap_{0}.png", DateTime.Now.ToString("yyyyMMdd_HHmmss")); } }

        public static IEnumerator CaptchaScreen(Camera camera, bool isTargetOverlay, Rect? rect = null, string fileName = "") {
            IEnumerator wait = GetCaptchaScreenTexture(camera, isTargetOverlay, rect);
            yield return wait;
            // Once the nested coroutine ends, Current holds its last yielded value, the texture;
            // it is destroyed right after encoding because this caller owns it.
            Texture2D screenShot = (Texture2D) wait.Current;
            byte[] bytes = screenShot.EncodeToPNG();
            UnityEngine.Object.Destroy(screenShot);

            if (string.IsNullOrEmpty(fileName)) {
                fileName = FileName;
            }
            File.WriteAllBytes(string.Format("{0}/{1}", Application.persistentDataPath, fileName), bytes);
        }

        public static IEnumerator GetCaptchaScreenTexture(Camera camera, bool isTargetOverlay, Rect? rect = null) {
            Rect _rect = !rect.HasValue ? new Rect(0, 0, Screen.width, Screen.height) : rect.Value;
            // The texture is sized to the floored rect while the RenderTexture covers the full
            // screen, so ReadPixels copies just the rect region into the texture's origin; RGB24
            // keeps no alpha.
            Texture2D screenShot = new Texture2D(Mathf.FloorToInt(_rect.width), Mathf.FloorToInt(_rect.height), TextureFormat.RGB24, false);
            RenderTexture rt = new RenderTexture(Screen.width, Screen.height, 24);
            RenderTexture prev = camera.targetTexture;

            camera.targetTexture = rt;
            camera.Render();
            // The camera's own target is restored right away; ReadPixels reads from
            // RenderTexture.active, which stays set to rt until the pixels are read.
            camera.targetTexture = prev;
            RenderTexture.active = rt;

            // With overlay targets, two end-of-frame waits pass before reading, while
            // RenderTexture.active still points at rt.
            if (isTargetOverlay) {
                yield return new WaitForEndOfFrame();
                yield return new WaitForEndOfFrame();
            }
            screenShot.ReadPixels(_rect, 0, 0);
            screenShot.Apply();
            RenderTexture.active = null;
            UnityEngine.Object.Destroy(rt);

            yield return screenShot;
        }

        public static IEnumerator SynthesisCaptchaScreen(Rect? rect, string fileName, params ScreenShotOption[] options) {
            if (!ArrayUtil.IsNullOrEmpty(options)) {
                if (options.Length == 1) {
                    yield return CaptchaScreen(options[0]._Camera, options[0].IsTargetOverlay, rect, fileName);
                }
                else {
                    // One pixel array per option, in option order; option 0 has the highest
                    // priority in the merge below.
                    Color[][] screenShots = new Color[options.Length][];
                    Rect _rect = !rect.HasValue ? new Rect(0, 0, Screen.width, Screen.height) : rect.Value;

                    for (int i = 0; i < options.Length; i++) {
                        IEnumerator wait = GetCaptchaScreenTexture(options[i]._Camera, options[i].IsTargetOverlay, rect);
                        yield return wait;
                        Texture2D screenShot = (Texture2D) wait.Current;
                        Color[] pixels = screenShot.GetPixels();
                        UnityEngine.Object.Destroy(screenShot);

                        screenShots[i] = new Color[pixels.Length];
                        for (int j = 0; j < screenShots[i].Length; j++) {
                            // A pixel whose r, g and b exactly equal that camera's backgroundColor
                            // becomes fully transparent; the others keep the alpha of 1 that RGB24
                            // reads give.
                            screenShots[i][j] = pixels[j].r == options[i]._Camera.backgroundColor.r && pixels[j].g == options[i]._Camera.backgroundColor.g && pixels[j].b == options[i]._Camera.backgroundColor.b ? new Color(0f, 0f, 0f, 0f) : pixels[j];
                        }
                    }
                    // Every capture used the same rect, so each pixel array has this texture's
                    // width times height entries.
                    Texture2D synthesis = new Texture2D(Mathf.FloorToInt(_rect.width), Mathf.FloorToInt(_rect.height), TextureFormat.RGBA32, false);
                    Color[] synthesisPixels = new Color[screenShots[0].Length];

                    // Each pixel takes the first opaque value in option order; e.g. if layer 0
                    // shows background and layer 1 is opaque red, red wins. If every layer is
                    // background, the pixel stays (0,0,0,0) and its alpha is forced to 1, giving
                    // opaque black.
                    for (int i = 0; i < synthesisPixels.Length; i++) {
                        synthesisPixels[i] = screenShots[0][i];

                        if (synthesisPixels[i].a < 1f) {
                            for (int j = 1; j < screenShots.Length; j++) {
                                if (screenShots[j][i].a == 1f) {
                                    synthesisPixels[i] = screenShots[j][i];

                                    break;
                                }
                            }

                            if (synthesisPixels[i].a < 1f) {
                                synthesisPixels[i].a = 1f;
                            }
                        }
                    }

                    synthesis.filterMode = FilterMode.Point;
                    synthesis.SetPixels(synthesisPixels);
                    synthesis.Apply();
                    byte[] bytes = synthesis.EncodeToPNG();
                    UnityEngine.Object.Destroy(synthesis);

                    if (string.IsNullOrEmpty(fileName)) {
                        fileName = FileName;
                    }
                    File.WriteAllBytes(string.Format("{0}/{1}", Application.persistentDataPath, fileName), bytes);
                }
            }
        }

        public static IEnumerator CaptchaScreen(string fileName = "") {
            // The generated name is stored once, so the capture and the file wait use the same
            // string.
            if (string.IsNullOrEmpty(fileName)) {
                fileName = FileName;
            }
            // On the phone a relative file name is placed under persistentDataPath, so the wait
            // polls that path until the file appears.
            ScreenCapture.CaptureScreenshot(fileName);

            yield return new WaitUntil(() => { return File.Exists(Path.Combine(Application.persistentDataPath, fileName)); });
        }
    }
}
