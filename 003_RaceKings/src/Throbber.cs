/*
 * Pulses the object's uniform scale between 1 and Max over each Period, shaped by the chosen
 * easing curve; with Bounce it grows and shrinks within one period, otherwise it grows and then
 * snaps back.
 */
using UnityEngine;

public class Throbber : MonoBehaviour
{
    [SerializeField] private EasingFunctions.Name Easing = EasingFunctions.Name.Quartic;

    [SerializeField] private bool Bounce = true;

    [SerializeField] private float Period = 1.0f;

    [SerializeField] private float Max = 1.15f;

    private float Elapsed = 0.0f;

    private System.Func<float, float> Function;

    private void Awake()
    {
        Function = EasingFunctions.Get(Easing);
    }

    private void OnEnable()
    {
        // Each enable restarts the pulse from normal size.
        Elapsed = 0.0f;
    }

    private void OnDisable()
    {
        // Leaves the object at normal size if it is disabled mid-pulse.
        transform.localScale = Vector3.one;
    }

    private void Update()
    {
        if (Period == 0.0f)
        {
            return;
        }

        Elapsed = (Elapsed + Time.deltaTime) % Period;

        float Animation = 0.0f;

        if (Bounce)
        {
            if (Elapsed > Period / 2.0f)
            {
                // Mirrors the rise: with Period 1, Elapsed 0.75 gives (1 - 0.75) / 0.5 = 0.5, the
                // same as Elapsed 0.25.
                Animation = (Period - Elapsed) / (Period / 2.0f);
            }
            else
            {
                Animation = Elapsed / (Period / 2.0f);
            }
        }
        else
        {
            Animation = Elapsed / Period;
        }

        transform.localScale = Vector3.one * (1.0f + (Max - 1.0f) * Function(Animation));
    }
}
