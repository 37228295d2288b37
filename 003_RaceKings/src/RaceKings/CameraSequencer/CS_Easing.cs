/*
 * Easing functions that map a 0–1 progress value onto a shaped 0–1 curve. The camera fades use
 * them with EaseType.InOutSmoother.
 */
using UnityEngine;

namespace RaceKings.CameraSequencer {

    public static class CS_Easing {

        public static float LerpTransform(float linearInterpolationValue,  EaseType easeType, AnimationCurve curve = null) {
            float returnValue = linearInterpolationValue;

            // An EaseType not handled here leaves the input unchanged. The Linear and Curve
            // branches do not clamp the input.
            switch (easeType) {
                case EaseType.Linear:
                    returnValue = linearInterpolationValue;
                    break;
                case EaseType.InOutSmooth:
                    returnValue = InOutSmooth(linearInterpolationValue);
                    break;
                case EaseType.InOutSmoother:
                    returnValue = InOutSmoother(linearInterpolationValue);
                    break;
                case EaseType.Curve:
                    if (curve != null) {
                        returnValue = curve.Evaluate(linearInterpolationValue);
                    }
                    else {
                        // When the curve is missing, the error is logged and the raw linear value
                        // is returned.
                        Debug.LogError("No Interpolation Curve Found");
                    }
                    break;
            }
            return returnValue;
        }

        // Smooth step - https://en.wikipedia.org/wiki/Smoothstep
        public static float InOutSmooth(float linearInterpolationValue) {
            float returnValue = Mathf.Clamp01(linearInterpolationValue);
            // Computes 3x² − 2x³. For example, 0.25 gives 0.0625 × 2.5 = 0.15625.
            returnValue = returnValue * returnValue * (3.0f - 2.0f * returnValue);
            return returnValue;
        }

        public static float InOutSmoother(float linearInterpolationValue) {
            float returnValue = Mathf.Clamp01(linearInterpolationValue);
            // Computes 6x⁵ − 15x⁴ + 10x³, written in nested form. For example, 0.25 gives 0.015625
            // × 6.625 ≈ 0.1035, which is flatter near the ends than InOutSmooth.
            returnValue = returnValue * returnValue * returnValue * (returnValue * (6f * returnValue - 15f) + 10f);
            return returnValue;
        }

        public static float EaseInQuad(float linearInterpolationValue) {
            float returnValue = Mathf.Clamp01(linearInterpolationValue);
            returnValue = returnValue * returnValue;
            return returnValue;
        }

        public static float EaseOutQuad(float linearInterpolationValue) {
            // Computes (x − 1)². Inputs 0, 0.5 and 1 give 1, 0.25 and 0.
            float returnValue = (Mathf.Clamp01(linearInterpolationValue) - 1);
            returnValue *= returnValue;
            return returnValue;
        }
    }
}
