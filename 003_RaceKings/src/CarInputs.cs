/*
 * Turns screen touches and arrow keys into throttle, handbrake and rear view flags for a human
 * player, plus handbrake press and release edges. EarlyUpdate rebuilds the flags from scratch on
 * each call, so a flag holds only while a touch or key keeps it down. The edge properties compare
 * against the previous call's handbrake value.
 */
using UnityEngine;

public class CarInputs : EarlyUpdates
{
    public bool Throttle { get; private set; }
    public bool Handbrake { get; private set; }
    public bool RearView { get; private set; }

    /// <summary>
    /// True only on the call where the handbrake goes from up to down.
    /// </summary>
    public bool WasHandbrakeJustPressed { get { return !LastFrameHandbrake && Handbrake; } }
    public bool WasHandbrakeJustReleased { get { return LastFrameHandbrake && !Handbrake; } }

    private bool HumanPlayer;
    private bool LastFrameHandbrake;

    /// <summary>
    /// Also clears throttle and handbrake, since a non-human car's EarlyUpdate returns early and
    /// would otherwise keep them.
    /// </summary>
    public void SetHumanPlayer(bool humanPlayer)
    {
        HumanPlayer = humanPlayer;
        ResetInputs();
    }

    protected override void EarlyUpdate()
    {
        // While the debug panel is open, or the car is not human, the flags keep their last
        // values.
        if (DebugPanel.IsOpen)
            return;
        if (!HumanPlayer)
            return;

        // Update TouchInputs if necessary
        GlobalTouchInput.EnsureExists();

        // Must be saved before the clear below, or both edge properties would always read false.
        LastFrameHandbrake = Handbrake;

        Throttle = false;
        Handbrake = false;
        RearView = false;

        for (int i = 0; i < GlobalTouchInput.Touches.Count; ++i)
        {
            MutableTouch touch = GlobalTouchInput.Touches[i];
            if ((touch.phase == TouchPhase.Began || touch.phase == TouchPhase.Stationary || touch.phase == TouchPhase.Moved))
            {
                // Zones use integer thirds and halves. On a 1920 by 1080 screen, x below 640 with
                // y below 540 is handbrake, and x below 640 otherwise is rear view. x above 1280
                // with y below 540 is throttle, and the middle third sets nothing.
                if (touch.position.x < Screen.width / 3)
                {
                    if (touch.position.y < Screen.height / 2)
                        Handbrake = true;
                    else
                        RearView = true;
                }
                else if (touch.position.x > Screen.width * 2 / 3 && touch.position.y < Screen.height / 2)
                    Throttle = true;
            }
        }

        // Keys only add to what touches set; they never clear a flag.
        if (Input.GetKey(KeyCode.LeftArrow))
            Handbrake = true;
        if (Input.GetKey(KeyCode.RightArrow))
            Throttle = true;
        if (Input.GetKey(KeyCode.DownArrow))
            RearView = true;
    }

    private void ResetInputs()
    {
        Throttle = false;
        Handbrake = false;
    }
}
