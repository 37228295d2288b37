/*
 * Draws a full-screen quad after the camera renders, using a vignette shader. Keywords switch the
 * shader between vignette-plus-fade and fade-only. The fade amount comes from one of three
 * sources: direct sets, which are ignored while a fade coroutine runs; the FadeToBlack and
 * FadeToTransparent coroutines; or a non-negative override that replaces it at draw time. The
 * coroutines must be run through StartCoroutine by the caller.
 */
using UnityEngine;
using System.Collections;

namespace RaceKings.CameraSequencer {
    // Place on the cs camera and adjust the inspector to add some cinematic vignetting.
    [ExecuteInEditMode]
    public class CS_FadeOutQuad : MonoBehaviour {

        public float VignetteScale;
        public float VignettePower;
        public float VignetteCentreX;
        public float VignetteCentreY;
        public float VignetteRadiusX;
        public float VignetteRadiusY;

        /// <summary>
        /// The material is created in Awake and, if still null, by the IsVignettingEnabled setter.
        /// Drawing and parameter updates do nothing while it is null.
        /// </summary>
        public Material mat;
        private float _fadeToBlackAmount;
        private bool _isVignettingEnabled = true;
        public bool IsVignettingEnabled {
            get {
                return _isVignettingEnabled;
            }

            set {
                if (mat == null) {
                    mat = new Material(Shader.Find("Drift/Vignette"));
                    SetVignetteOptions(1.12f, 1.82f, 0f, 0f, 1.76f, 1.08f);
                }
                // Exactly one of the two keywords is enabled at a time.
                if (value) {
                    mat.EnableKeyword("_OVERLAY_VIGNETTE");
                    mat.DisableKeyword("_OVERLAY_FADETOBLACKONLY");
                }
                else {
                    mat.EnableKeyword("_OVERLAY_FADETOBLACKONLY");
                    mat.DisableKeyword("_OVERLAY_VIGNETTE");
                }

                _isVignettingEnabled = value;
            }
        }

        public bool IsFading { get; private set; }

        public float FadeToBlackAmount {
            get {
                return _fadeToBlackAmount;
            }
            // While IsFading is set, writes are dropped. This stops per-frame ApplyValuesToCamera
            // calls from fighting a running coroutine.
            set {
                if (!IsFading) {
                    _fadeToBlackAmount = value;
                }
            }
        }

        /// <remarks>
        /// Special hack that allows fading amount to be changed without breaking the integrity of the original tweening.
        /// If set to 0 or more, is the override value, thus fade to black tweeening continues in the background but is not affected by the original function.
        /// This is required when attempting to write a visual grade for rendering videos.
        /// </remarks>
        public float FadeToBlackAmountOverride = -1;
        /// <summary>
        /// Any negative value means no override; OnPostRender only honours values of 0 or more.
        /// </summary>
        public void DisableFadeToBlackOverride() {
            FadeToBlackAmountOverride = -1;
        }

        public static CS_FadeOutQuad GetComponent(Camera camera) {
            // Looks up the component on the camera and adds one when the lookup yields null.
            return camera.GetComponent<CS_FadeOutQuad>() ?? camera.gameObject.AddComponent<CS_FadeOutQuad>();
        }
        #region Lifecycle
        private void Awake() {
            IsFading = false;
            mat = new Material(Shader.Find("Drift/Vignette"));
            // SetVignetteOptions writes back into the public vignette fields, so these defaults
            // replace any serialized inspector values.
            SetVignetteOptions(1.12f, 1.82f, 0f, 0f, 1.76f, 1.08f);
        }

        public void RefreshVignette() {
            // Pushes the current public fields to the material, for example after editing them in
            // the inspector.
            SetVignetteOptions(VignetteScale, VignettePower, VignetteCentreX, VignetteCentreY, VignetteRadiusX, VignetteRadiusY);
        }

        public void SetVignetteOptions(float scale, float power, float centreX, float centreY, float radiusX, float radiusY) {
            if (mat == null) {
                return;
            }
            // Each assignment expression stores the value in the public field and passes the same
            // value to the shader.
            mat.SetFloat("_Scale", VignetteScale = scale);
            mat.SetFloat("_Power", VignettePower = power);
            mat.SetFloat("_CentreX", VignetteCentreX = centreX);
            mat.SetFloat("_CentreY", VignetteCentreY = centreY);
            mat.SetFloat("_RadiusX", VignetteRadiusX = radiusX);
            mat.SetFloat("_RadiusY", VignetteRadiusY = radiusY);
        }

        void OnPostRender() {
            if (!mat) {
                return;
            }

            // Drawing is skipped only when nothing would be visible: no vignette, a fade below
            // 0.01, and no override.
            if (!_isVignettingEnabled && (_fadeToBlackAmount < 0.01f) && (FadeToBlackAmountOverride < 0f)) {
                return;
            }

            if (FadeToBlackAmountOverride >= 0f) {
                // The override is also copied into the stored fade amount, so the getter reports
                // what was drawn.
                mat.SetFloat("_FadeToBlackAmount", _fadeToBlackAmount = FadeToBlackAmountOverride);
            }
            else {
                mat.SetFloat("_FadeToBlackAmount", _fadeToBlackAmount);
            }

            mat.SetPass(0);
            GL.PushMatrix();
            // LoadOrtho maps 0–1 onto the viewport, so these four vertices cover the whole screen.
            GL.LoadOrtho();
            GL.Begin(GL.QUADS);
            GL.Vertex3(0, 0, 0);
            GL.Vertex3(0, 1, 0);
            GL.Vertex3(1, 1, 0);
            GL.Vertex3(1, 0, 0);
            GL.End();
            GL.PopMatrix();
        }

        void OnDestroy() {
            StopAllCoroutines();
        }

        #endregion
    
        /// <summary>
        /// The loop runs time/duration from 1 down to 0, and Lerp(0, start, ease) goes from the
        /// start amount to 0. For example, with start 1 and duration 2, after 1 second t = 0.5, the
        /// eased value is 0.5, and the amount is 0.5. If duration is 0 or less, the amount jumps
        /// straight to the target.
        /// </summary>
        public IEnumerator FadeToTransparent(float duration, System.Action onFinish = null, bool setOverrideValue = false) {
            this.IsFading = true;

            float time = duration;

            if (setOverrideValue) {
                float startAmount = FadeToBlackAmountOverride = _fadeToBlackAmount;
                // The loop also stops early once the value exactly reaches the target.
                while (time > 0 && FadeToBlackAmountOverride != 0) {
                    FadeToBlackAmountOverride = Mathf.Lerp(0, startAmount, CS_Easing.LerpTransform(time / duration, EaseType.InOutSmoother));
                    time -= Time.deltaTime;
                    yield return null;
                }

                // Snaps to the exact target, because the last frame usually stops short of it. The
                // override stays set until DisableFadeToBlackOverride is called.
                FadeToBlackAmountOverride = 0;
            } else {
                float startAmount = _fadeToBlackAmount;
                while (time > 0 && _fadeToBlackAmount != 0) {
                    _fadeToBlackAmount = Mathf.Lerp(0, startAmount, CS_Easing.LerpTransform(time / duration, EaseType.InOutSmoother));
                    time -= Time.deltaTime;
                    yield return null;
                }

                _fadeToBlackAmount = 0;
            }

            // IsFading is cleared before onFinish runs, so the callback can set the fade amount
            // again.
            this.IsFading = false;

            if (onFinish != null) {
                onFinish();
            }
        }
        /// <summary>
        /// Same as FadeToTransparent but with 1 as the target. In override mode the override stays
        /// at 1 afterwards.
        /// </summary>
        public IEnumerator FadeToBlack(float duration, System.Action onFinish = null, bool setOverrideValue = false) {

            this.IsFading = true;

            float time = duration;

            if (setOverrideValue) {
                float startAmount = FadeToBlackAmountOverride = _fadeToBlackAmount;
                while (time > 0 && FadeToBlackAmountOverride != 1) {
                    FadeToBlackAmountOverride = Mathf.Lerp(1, startAmount, CS_Easing.LerpTransform(time / duration, EaseType.InOutSmoother));
                    time -= Time.deltaTime;
                    yield return null;
                }

                FadeToBlackAmountOverride = 1;
            }
            else {
                float startAmount = _fadeToBlackAmount;
                while (time > 0 && _fadeToBlackAmount != 1) {
                    _fadeToBlackAmount = Mathf.Lerp(1, startAmount, CS_Easing.LerpTransform(time / duration, EaseType.InOutSmoother));
                    time -= Time.deltaTime;
                    yield return null;
                }

                _fadeToBlackAmount = 1;
            }

            this.IsFading = false;

            if (onFinish != null) {
                onFinish();
            }
        }
    }
}
