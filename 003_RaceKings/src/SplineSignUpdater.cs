/*
 * Switches signs on and off as the car passes their trigger windows. Start finds the car and calls
 * ResetSigns, which sets each sign instantly from the car's current position. Update then compares
 * the previous frame's position with the current one and fades a sign in or out when the position
 * crosses a window's start or end. Positions are segment index plus fraction, and triggers come
 * from the SplineSignManager on the same object.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(SplineSignManager))]
public class SplineSignUpdater : MonoBehaviour
{
    // car restricts signs to its track
    public CurvySpline Spline { get { return Car == null ? null : Car.SplineData.Spline; } }

    private SplineSignManager Manager;
    private CarController Car;
    private float LastPosition;

    private void Start()
    {
        // Only one CarController is used, even if the scene contains several.
        Car = FindObjectOfType<CarController>();
        if (Car == null)
            Debug.LogError("No CarController car found");

        // Setting the signs instantly here means they match the car's starting position without
        // any fade.
        ResetSigns();
    }

    private List<SplineSignTrigger> GetTriggers()
    {
        if (Manager == null)
        {
            // The manager is looked up on first use and cached.
            Manager = gameObject.GetComponent<SplineSignManager>();
        }

        if (Manager.Triggers == null)
        {
            // This is required for OnGUI debug display with SigneEditor OR for use of the in-game debug menu.
            Manager.BuildTriggerList();
        }

        return Manager.Triggers;
    }

    public void ResetSigns()
    {
        // find out where
        float position = 0;
        if (Car != null && Car.SplineSegment != null)
        {
            // For example, segment 4 at fraction 0.3 gives position 4.3.
            position = Car.SplineSegment.SegmentIndex + Car.SplineSegmentFraction;
        }

        // set on/off state based on it
        foreach (var trigger in GetTriggers())
        {
            // The window is half-open. For 2.25 to 3.25, a position of 3.25 is off. Because &&
            // binds tighter than ||, ForceOn alone turns the sign on.
            if (trigger.Sign.ForceOn || position >= trigger.StartPoint && position < trigger.EndPoint)
            {
                trigger.Sign.InstantOn();
            }
            else
            {
                trigger.Sign.InstantOff();
            }
        }
    }

    public void ResetSign(SplineSign sign)
    {
        // find out where
        float position = 0;
        if (Car != null && Car.SplineSegment != null)
        {
            position = Car.SplineSegment.SegmentIndex + Car.SplineSegmentFraction;
        }

        // set on/off state based on it
        float startPoint = sign.TriggerControlPoint + sign.TriggerLocalF;
        float endPoint = startPoint + sign.Duration;

        if (position >= startPoint && position < endPoint)
        {
            sign.InstantOn();
        }
        else
        {
            sign.InstantOff();
        }
    }

    public void ShowSigns()
    {
        // Turns every sign in the trigger list on, whatever the car's position.
        foreach (var trigger in GetTriggers())
        {
            trigger.Sign.InstantOn();
        }
    }

    private void Update()
    {
        // Without a car or segment nothing changes, and LastPosition keeps its old value.
        if (Car == null || Car.SplineSegment == null)
            return;

        float position = Car.SplineSegment.SegmentIndex + Car.SplineSegmentFraction;
        foreach (var trigger in GetTriggers())
        {
            // Only forward crossings fire. Going from 2.2 to 2.3 crosses 2.25 and fades the sign
            // in. A frame that jumps past both start and end starts both fades in the same frame.
            if (LastPosition < trigger.StartPoint && position >= trigger.StartPoint)
                trigger.Sign.TurnOn();
            if (LastPosition < trigger.EndPoint && position >= trigger.EndPoint)
                trigger.Sign.TurnOff();
        }
        LastPosition = position;
    }
}
