/*
 * Runs a photo mode for the player's car in the hub. Touch drags are routed by the selected
 * control button: they steer the front wheels, spin the car, or slide it within a circle, or they
 * are left to the hub camera for orbit, zoom and pan. Each drag feeds a damped velocity that is
 * integrated into steering angle, yaw or position each frame, so motion eases in and coasts out
 * after release. Start records the camera target, car pose and movement bounds, and ResetPositions
 * tweens back to them when the screen is destroyed. TakePhoto plays a flash, renders the view
 * through a hidden copy of the hub camera, saves a JPG, offers a gallery copy on Android and logs
 * a server event.
 */
using GameSparks.Api.Responses;
using GameSparks.Core;
using GameSparks.Api.Requests;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Screen used to take photos of the player profile car to post to social media
/// </summary>
public class HubScreenPhoto : UIScreen
{
    /// <summary>
    /// Horizontal drag times the force gives a target steering rate, and damping is its smoothing
    /// factor. Max is the steering limit in degrees each side. ClampDamping is the time in seconds
    /// within which the capped rate would just reach that limit, so steering slows as it nears Max.
    /// </summary>
    [UnityEngine.SerializeField]
    private float WheelRotationForce = 7.0f;
    [UnityEngine.SerializeField]
    private float WheelRotationDamping = 0.25f;
    [UnityEngine.SerializeField]
    private float WheelRotationMax = 45.0f;
    [UnityEngine.SerializeField]
    private float WheelRotationClampDamping = 0.05f;
    [UnityEngine.SerializeField]
    private float CarRotationForce = 7.0f;
    [UnityEngine.SerializeField]
    private float CarRotationDamping = 0.75f;
    [UnityEngine.SerializeField]
    private float CarMovementForce = 0.2f;
    [UnityEngine.SerializeField]
    private float CarMovementDamping = 0.75f;
    /// <summary>
    /// Indexed by eControlButton value. ControlButtonGlows needs at least as many entries, because
    /// SetControlButton walks both arrays with the same index.
    /// </summary>
    [UnityEngine.SerializeField]
    private Button[] ControlButtons = null;
    [UnityEngine.SerializeField]
    private Image[] ControlButtonGlows = null;
    [UnityEngine.SerializeField, KeyboardShortcut(KeyCode.Escape)]
    private Button QuitButton = null;
    [UnityEngine.SerializeField, KeyboardShortcut(KeyCode.Space)]
    private Button TakePhotoButton = null;
    [UnityEngine.SerializeField]
    private Button ShareButton = null;
    [UnityEngine.SerializeField]
    private Image CameraFlash = null;
    /// <summary>
    /// The position of this marker and its narrower horizontal scale define the circle the car may
    /// move in. Start reads it and then hides it.
    /// </summary>
    [UnityEngine.SerializeField]
    private Transform CarPosExtents = null;
    private HubCamera HubCamera;
    private CarVisuals CarVisuals;
    private CarPhysics CarPhysics;    
    private Vector3 InitialTargetPos;
    private Vector3 InitialCarPos;
    private Vector3 CarMovementCentre;
    private float CarMovementRadius;
    private Quaternion InitialCarRotation;
    private bool CarLightsOn = true;
    private eControlButton ActiveControlButton = eControlButton.Free;
    private float WheelRotationVel;
    private float CarRotationVel;
    private Vector3 CarPosVel;
    private string ScreenshotPath;
    private Camera ScreenshotCamera;
    private GameObject FTUE_Share = null;
    private string CarName;
    /// <summary>
    /// Name of the last stage StagedUpdate reached. It is null only after a frame completes, which
    /// lets Update report where an exception was thrown.
    /// </summary>
    private string UpdateStage;

    /// <summary>
    /// Values are passed to SetControlButton as ints and used as button indices. Free is 5, so with
    /// five buttons it matches none of them.
    /// </summary>
    private enum eControlButton
    {
        RotateWheels,
        RotateCar,
        MoveCar,
        CameraZoom,
        CameraPan,
        Free,
    }
        
    protected override void Awake()
    {
        base.Awake();

        CameraFlash.enabled = false;
        ShareButton.gameObject.SetActive(false);

        GlobalTouchInput.EnsureExists();

        // Starts in Free mode, so drags go to the hub camera until a car control is chosen.
        SetControlButton((int)eControlButton.Free);        
    }
    
    protected override void Start()
    {
        base.Start();

        HubCamera = Object.FindObjectOfType<HubCamera>();
        if (HubCamera == null)
        {
            Debug.LogError("Can't find HubCamera component!");
        }

        GameObject playerCar = CarLoader.GetCar(CarLoader.eSlot.Player);
        if (playerCar == null)
        {
            Debug.LogError("Can't find player car!");
            return;
        }
        CarPhysics = playerCar.GetComponent<CarPhysics>();
        CarVisuals = playerCar.GetComponent<CarVisuals>();
        
        // ResetPositions tweens back to these three values when the screen is destroyed.
        InitialTargetPos = HubCamera.Target.position;
        InitialCarPos = CarVisuals.transform.position;
        InitialCarRotation = playerCar.transform.localRotation;
        
        CarMovementCentre = CarPosExtents.position;
        // The centre takes the car's height, and movement forces have no y part, so the radius
        // check in StagedUpdate measures only horizontal offset.
        CarMovementCentre.y = InitialCarPos.y;
        // Half the narrower horizontal scale, minus the body's half-length along z, keeps the car
        // inset. For example, a 10 by 8 marker with a 2.2 extent gives 4 - 2.2 = 1.8.
        CarMovementRadius = Mathf.Min(CarPosExtents.localScale.x, CarPosExtents.localScale.z) * 0.5f;
        CarMovementRadius -= CarVisuals.LocalBodyBounds.extents.z;
        CarPosExtents.gameObject.SetActive(false); // Keep this as a reference, but no need to render it

        var screenshotDir = Path.Combine(Application.persistentDataPath, "Screenshots");
        ScreenshotPath = Path.Combine(screenshotDir, "HubScreenshot.jpg");
        if (!Directory.Exists(screenshotDir)) { Directory.CreateDirectory(screenshotDir); }
        
        // The screenshot camera copies the hub camera's settings once. Its GameObject is
        // deactivated so it does not draw each frame, and it renders only when TakePhotoCoroutine
        // calls Render.
        var screenshotCameraGO = new GameObject("ScreenshotCamera");
        ScreenshotCamera = screenshotCameraGO.AddComponent<Camera>();
        ScreenshotCamera.CopyFrom(HubCamera.Camera);
        screenshotCameraGO.SetActive(false);

        // First time photo share FTUE
        PlayerProfile profile = ProfileManager.PlayerProfile;
        // The flag is set as soon as the hint is shown, so the hint appears only once even if it
        // is never touched. StagedUpdate destroys it on the first touch or click.
        if (!profile.IsOnboardingFlagSet(eOnboardingFlag.PhotoShareIntroduced))
        {
            MessageBox shareMessage = MessageBox.Create(MessageBoxType.Mentor);
            shareMessage.Text = "TEXT_FTUE_PHOTO_SHARE";
            shareMessage.gameObject.AddComponent<LayoutElement>().ignoreLayout = true;
            shareMessage.ArrowSide = MessageBoxSide.Right;
            shareMessage.AttachToObject(ShareButton.gameObject);
            FTUE_Share = shareMessage.gameObject;

            profile.SetOnboardingFlag(eOnboardingFlag.PhotoShareIntroduced);
        }
        
        // Get current car name to append to subject + body text of email
        CarName = profile.GetActiveCar().CarInstance.Item.FullName;

        MemoryCleanupManager.StartBackgroundCleanup("HubScreenPhoto.Start()", null);

        // Drop back into HubScreen after 1.5 seconds
        Testdroid.DeferredAction(1.5f, () => UI_CreateScreenAndRemoveThisScreen(nameof(HubScreen)));
    }    

    protected override void OnDestroy()
    {
        base.OnDestroy();
        ResetPositions();
    }

    /// <summary>
    /// Re-enables camera orbit with zoom and pan off. Over 0.3 s it eases the camera target, car
    /// pose, field of view and front steering back to their start values. It returns early if Start
    /// found no HubCamera.
    /// </summary>
    public void ResetPositions()
    {
        if (HubCamera == null) 
        {
            Debug.LogError("HubCamera is null - not resetting positions");
            return; 
        }

        HubCamera.ControlsEnabled = true;
        HubCamera.CameraZoomingEnabled = false;
        HubCamera.CameraPanningEnabled = false;

        SetObjectPos(HubCamera.Target, InitialTargetPos);
        SetObjectPosAndRotation(CarVisuals.transform, InitialCarPos, InitialCarRotation);
        CarLightsOn = true;

        float oldFov = HubCamera.Camera.fieldOfView;
        // Read from the right wheel only, since StagedUpdate keeps both front wheels at the same
        // angle.
        float oldSteerAngle = CarPhysics.WheelColliders[CarWheel.FrontRight].steerAngle;

        NewCoroutineLoop(0.3f, new CoroutineLoop.CoroutineLoopDelegate((float t) =>
        {
            t = EasingFunctions.SineEaseInOut(t);
            HubCamera.Camera.fieldOfView = Mathf.Lerp(oldFov, HubCamera.FovZoomDefault, t);
            float newSteerAngle = Mathf.Lerp(oldSteerAngle, 0.0f, t);
            CarPhysics.WheelColliders[CarWheel.FrontRight].steerAngle = newSteerAngle;
            CarPhysics.WheelColliders[CarWheel.FrontLeft].steerAngle = newSteerAngle;
        })).Start();
    }

    public void ToggleCarLights()
    {
        CarLightsOn = !CarLightsOn;
    }

    /// <summary>
    /// The chosen button becomes non-interactable and glows; the others become interactable with
    /// their glow off.
    /// </summary>
    public void SetControlButton(int button)
    {
        ActiveControlButton = (eControlButton)button;
        for (int i = 0; i < ControlButtons.Length; ++i)
        {
            ControlButtons[i].interactable = (i != button);
            ControlButtonGlows[i].enabled = (i == button);
        }
    }

    protected override void Update()
    {
        base.Update();

        // The finally block runs whether StagedUpdate returns or throws. Only a throw leaves
        // UpdateStage non-null, so the log names the failing stage while the exception still
        // propagates.
        try
        {
            UpdateStage = "start";

            StagedUpdate();

            UpdateStage = null;
        }
        finally
        {
            if (UpdateStage != null)
            {
                Debug.LogError("Only got to stage {0} in HubScreenPhoto.StagedUpdate()", UpdateStage.Quote());
            }
        }
    }

    private void StagedUpdate()
    {
        if(FTUE_Share != null)
        {
            if(Input.touchCount > 0 || Input.GetMouseButton(0))
            {
                Destroy(FTUE_Share);
                FTUE_Share = null;
            }
        }        

        ///////////////////////////////
        UpdateStage = "update hub controls";

        // Allow free dragging when not manipulating the car, for enabling camera angles etc.
        HubCamera.ControlsEnabled = (
            ActiveControlButton != eControlButton.RotateWheels && 
            ActiveControlButton != eControlButton.RotateCar && 
            ActiveControlButton != eControlButton.MoveCar);
        // In Free mode the camera can orbit but cannot zoom or pan.
        HubCamera.CameraZoomingEnabled = ActiveControlButton == eControlButton.CameraZoom;
        HubCamera.CameraPanningEnabled = ActiveControlButton == eControlButton.CameraPan;

        // Read once and shared by all stages. Each stage uses it only while its own button is
        // active and otherwise gets a zero target.
        Vector2 dragDelta = GetTouchDrags();

        ///////////////////////////////
        UpdateStage = "wheel rotation";

        if (CarVisuals.WheelMeshes[CarWheel.FrontLeft] != null &&
            CarVisuals.WheelMeshes[CarWheel.FrontRight] != null &&
            CarPhysics.WheelColliders[CarWheel.FrontLeft] != null &&
            CarPhysics.WheelColliders[CarWheel.FrontRight] != null)
        {
            // Smoothed as vel = vel*d + target*(1-d). After release the target is zero, so the
            // rate decays frame by frame instead of stopping dead.
            float newWheelRotation = ActiveControlButton == eControlButton.RotateWheels ? -dragDelta.x * WheelRotationForce : 0.0f;
            float wheelDamping = HubCamera.GetTimeAdjustedFilterDamping(WheelRotationDamping);
            WheelRotationVel = WheelRotationVel * wheelDamping + newWheelRotation * (1.0f - wheelDamping);
            float wheelSteerAngle = CarPhysics.WheelColliders[CarWheel.FrontLeft].steerAngle;
            // Caps the rate so steering cannot pass ±Max within one ClampDamping interval. With
            // Max 45, ClampDamping 0.05 and steer at 40, the cap is (45-40)/0.05 = 100 deg/s,
            // about 1.7 degrees per frame at 60 fps, and it shrinks as steer nears 45.
            WheelRotationVel = Mathf.Clamp(WheelRotationVel, (-WheelRotationMax - wheelSteerAngle) / WheelRotationClampDamping, (WheelRotationMax - wheelSteerAngle) / WheelRotationClampDamping);
            wheelSteerAngle += WheelRotationVel * Time.deltaTime;
            CarPhysics.WheelColliders[CarWheel.FrontRight].steerAngle = wheelSteerAngle;
            CarPhysics.WheelColliders[CarWheel.FrontLeft].steerAngle = wheelSteerAngle;
            // The wheel colliders hold the steering state; the meshes are only redrawn to match.
            CarVisuals.UpdateVisualWheels(CarPhysics.WheelColliders, 0.0f, 0.0f, 0.0f);
        }

        ///////////////////////////////
        UpdateStage = "car rotation";

        // Uses the same smoothing as steering and yaws the car about its own up axis, with no
        // limit.
        float newRotationalForce = ActiveControlButton == eControlButton.RotateCar ? -dragDelta.x * CarRotationForce : 0.0f;
        float rotationalDamping = HubCamera.GetTimeAdjustedFilterDamping(CarRotationDamping);
        CarRotationVel = CarRotationVel * rotationalDamping + newRotationalForce * (1.0f - rotationalDamping);
        CarVisuals.transform.Rotate(0.0f, CarRotationVel * Time.deltaTime, 0.0f);

        ///////////////////////////////
        UpdateStage = "car movement";

        Vector3 forces = Vector3.zero;
        if(ActiveControlButton == eControlButton.MoveCar)
        {
            Vector3 cameraDirection = HubCamera.Camera.transform.forward;
            // Flattens the camera forward onto the ground. Right is that vector turned 90 degrees
            // about y, so (0,0,1) gives (1,0,0). GetTouchDrags already negated y, so the extra
            // minus makes an upward drag push the car away from the camera.
            Vector3 cameraForward = new Vector3(cameraDirection.x, 0.0f, HubCamera.Camera.transform.forward.z).normalized;
            forces += cameraForward * -dragDelta.y * CarMovementForce;
            Vector3 cameraRight = new Vector3(cameraForward.z, 0.0f, -cameraForward.x);
            forces += cameraRight * dragDelta.x * CarMovementForce;
        }

        ///////////////////////////////
        UpdateStage = "car movement damping";

        float movementDamping = HubCamera.GetTimeAdjustedFilterDamping(CarMovementDamping);
        // Forces stay zero outside MoveCar, so the car coasts to a stop.
        CarPosVel = CarPosVel * movementDamping + forces * (1.0f - movementDamping);
        CarVisuals.transform.position += CarPosVel * Time.deltaTime;

        ///////////////////////////////
        UpdateStage = "delta pos";

        Vector3 deltaPos = CarVisuals.transform.position - CarMovementCentre;
        float deltaPosMag = deltaPos.magnitude;
        // Pulls the car back onto the circle's edge. For example, radius 1.8 at distance 2.4
        // scales the offset by 0.75.
        if (deltaPosMag > CarMovementRadius) // only do magnitude calcs if we're over the limit
        {
            CarVisuals.transform.position = CarMovementCentre + deltaPos * (CarMovementRadius / deltaPosMag);
        }

        ///////////////////////////////
        UpdateStage = "double tap";

        foreach (MutableTouch touch in GlobalTouchInput.Touches)
        {
            // A double tap that hits the car moves the camera target to the hit point over 0.3 s.
            if (touch.tapCount == 2 && touch.phase == TouchPhase.Began)
            {
                SetCameraTargetPos(touch.position);
            }
        }
        
        // Lights are reapplied each update from CarLightsOn, which ToggleCarLights flips.
        CarVisuals.UpdateLights(false, CarLightsOn, false);
    }

    /// <summary>
    /// Compares each moved touch with its previous position, matched by fingerId. Horizontal and
    /// vertical parts are averaged separately and scaled by the camera's PPI factor. The y result
    /// is negated.
    /// </summary>
    private Vector2 GetTouchDrags()
    {
        Vector2 dragDelta = Vector2.zero;

        int numVertDrags = 0;
        int numHorDrags = 0;

        foreach (MutableTouch touch in GlobalTouchInput.Touches)
        {
            if (touch.phase == TouchPhase.Moved)
            {
                Vector2 moveDelta = Vector2.zero;

                // A moved touch with no match keeps a zero delta. Atan2(0,0) is 0, so it counts as
                // a vertical drag and lowers the vertical average.
                int prevTouchIndex = GlobalTouchInput.LastTouches.FindIndex(t => t.fingerId == touch.fingerId);
                if (prevTouchIndex != -1)
                {
                    moveDelta = touch.position - GlobalTouchInput.LastTouches[prevTouchIndex].position;
                }

                // Ignore drags at a 60 degree angle
                float angle = Mathf.Atan2(Mathf.Abs(moveDelta.x), Mathf.Abs(moveDelta.y)) * Mathf.Rad2Deg;
                // The angle is 0 for a straight vertical drag and 90 for horizontal. Above 30
                // counts as horizontal and below 60 as vertical, so drags between 30 and 60 count
                // for both. For example, (10, 2) gives about 79 degrees, horizontal only.
                if (Mathf.Abs(angle) > 30) // Horizontal drag
                {
                    dragDelta.x += moveDelta.x;
                    numHorDrags++;
                }
                if (Mathf.Abs(angle - 90) > 30) // Vertical drag
                {
                    dragDelta.y -= moveDelta.y;
                    numVertDrags++;
                }
            }
        }

        // Averaging means two fingers dragging together move things as far as one.
        if (numHorDrags > 0)
        {
            dragDelta.x /= numHorDrags;
        }
        if (numVertDrags > 0)
        {
            dragDelta.y /= numVertDrags;
        }

        dragDelta *= HubCamera.PPIScale;

        return dragDelta;
    }

    private void SetCameraTargetPos(Vector2 screenPos)
    {
        Ray ray;
        RaycastHit hit;
        ray = HubCamera.Camera.ScreenPointToRay(new Vector3(screenPos.x, screenPos.y, 0.0f));
        // Only hits within 100 units on the car collision layers move the target; a miss leaves it
        // where it is.
        if (Physics.Raycast(ray, out hit, 100.0f, HubCamera.CarCollisionLayerMask))
        {
            SetObjectPos(HubCamera.Target, hit.point);
        }
    }

    private void SetObjectPos(Transform trans, Vector3 pos)
    {
        Vector3 oldPos = trans.transform.position;
        NewCoroutineLoop(0.3f, new CoroutineLoop.CoroutineLoopDelegate((float t) =>
        {
            t = EasingFunctions.SineEaseInOut(t);
            trans.transform.position = Vector3.Lerp(oldPos, pos, t);
        })).Start();
    }

    /// <summary>
    /// Also refreshes the wheel meshes at each step so the wheels follow the moving body.
    /// </summary>
    private void SetObjectPosAndRotation(Transform trans, Vector3 pos, Quaternion rotation)
    {
        Vector3 oldPos = trans.transform.position;
        Quaternion oldRotation = trans.transform.localRotation;
        NewCoroutineLoop(0.3f, new CoroutineLoop.CoroutineLoopDelegate((float t) =>
        {
            t = EasingFunctions.SineEaseInOut(t);
            trans.transform.position = Vector3.Lerp(oldPos, pos, t);
            trans.transform.rotation = Quaternion.Lerp(oldRotation, rotation, t);
            CarVisuals.UpdateVisualWheels(CarPhysics.WheelColliders, 0.0f, 0.0f, 0.0f);
        })).Start();
    }

    public void TakePhoto()
    {
        AudioManager.PlaySfx(SFX.UI.TakePhoto);
        StartCoroutine(TakePhotoCoroutine());
    }

    private IEnumerator TakePhotoCoroutine()
    {
        HubCamera.ResetMotion();

        //Flash
        CameraFlash.enabled = true;
        // t rises by 4 per second, so the flash lasts about 0.25 s. Alpha follows sin(2πt) up to 1
        // at t = 0.25, then sin((t+0.5)/1.5·π), which is 1 at 0.25 and 0 at 1. The result is a
        // fast rise and a slower fade.
        for (float t = 0.0f; t < 1.0f; t += Time.deltaTime * 4.0f)
        {
            float frac = t < 0.25f ? Mathf.Sin(t * 2.0f * Mathf.PI) : Mathf.Sin(((t + 0.5f) / 1.5f) * Mathf.PI);
            CameraFlash.color = new Color(1, 1, 1, frac);
            yield return null;
        }
        CameraFlash.enabled = false;

        yield return null;

        // Create render target at current resolution (with fixed aspect ratio)
        // Scale factor of 4 while in editor so images are useful for trailers/store etc.
        int resScale = UnityEngine.Application.isEditor ? 4 : 1;
        // Width is the screen width times resScale, capped at the largest texture size, and height
        // keeps the screen's aspect. A 1920x1080 editor view gives 7680x4320, or 4096x2304 under a
        // 4096 cap.
        int width = Mathf.Min(UnityEngine.Screen.width * resScale, UnityEngine.SystemInfo.maxTextureSize);
        int height = (int)(width * ((float)UnityEngine.Screen.height / (float)UnityEngine.Screen.width));
        RenderTexture newRenderTarget = RenderTexture.GetTemporary(width, height, 24);
        newRenderTarget.name = "HubScreenPhoto render";
        ScreenshotCamera.targetTexture = newRenderTarget;
        
        // Pose and field of view are copied on each shot because the hub camera moves between
        // shots.
        ScreenshotCamera.transform.position = HubCamera.Camera.transform.position;
        ScreenshotCamera.transform.rotation = HubCamera.Camera.transform.rotation;
        ScreenshotCamera.fieldOfView = HubCamera.Camera.fieldOfView;

        ScreenshotCamera.Render();

        // Need to wait for draw call to be queued before calling  ReadPixels 
        yield return new WaitForEndOfFrame();
        
        // ReadPixels copies from the active render target, so it is set before reading and cleared
        // afterwards.
        RenderTexture.active = newRenderTarget;
        
        // Read render target data to texture
        Texture2D tex = new Texture2D(width, height);
        tex.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        
        // Broadcast texture to GPU
        tex.Apply();

        // Cleanup
        ScreenshotCamera.targetTexture = null;
        // The temporary texture is released only after its pixels are in tex.
        RenderTexture.ReleaseTemporary(newRenderTarget);
        RenderTexture.active = null;

        yield return MemoryCleanupManager.WaitForCleanup("HubScreenPhoto.TakePhotoCoroutine()");
        
        // Scale down if highres to fit into GameSparks 1mb limit
        if(resScale != 1)
        {
            var t = Stopwatch.StartNew();

            // Use bilinear linear method - just on this one because it's the only which was performant enough on lower-spec mobile, bilinear currently on all targets
            ResizeTexture.Bilinear(tex, width / 2, height / 2);
        }

        // Encode JPG and save to disk
        int quality = UnityEngine.Application.isEditor ? 100 : 90;       
        // Each photo overwrites the same file, which TakePhotoAndroid then copies.
        byte[] bytes = tex.EncodeToJPG(quality);
        System.IO.File.WriteAllBytes(ScreenshotPath, bytes);
        
        // Take a copy in the gallery
        yield return StartCoroutine(TakePhotoAndroid());

        // Started through CoroutineHelper rather than this screen, and not awaited.
        CoroutineHelper.StartCoroutine(InformServerOfPictureTaken());

        yield return null;
    }

    private IEnumerator TakePhotoAndroid()
    {
        // Android requires a permission to write to external storage (for saving to gallery)
        var result = new WrappedValue<bool>();
        // GrantPermission writes its outcome into result; if it is false, the gallery copy is
        // skipped.
        yield return StartCoroutine(SimpleSingleton<AndroidPermissionGranter>.Instance.GrantPermission(result, AndroidPermission.WRITE_EXTERNAL_STORAGE));

        // If we got permission, save copy to gallery
        if (result.Value)
        {
            // Copies the saved JPG by path, passing the car name, then shows a localised toast.
            Prime31.EtceteraAndroid.saveImageToGallery(ScreenshotPath, CarName);
            Prime31.EtceteraAndroid.showToast(Language.Get("TEXT_IMAGE_SAVED_TO_GALLERY"), true);
        }
    }

    IEnumerator InformServerOfPictureTaken()
    {
        LogEventRequest request = new LogEventRequest();
        // On success the response goes to RankManager.SetRank; errors are dropped.
        request.SetEventKey("PictureTaken");

        yield return request.AwaitResponse((LogEventResponse response) => 
            {
                if (response.HasErrors)
                {
                    // No gamesparks connection, silently fail and move on
                    return;
                }

                // Update player rank if required
                RankManager.SetRank(response);
            });
    }
}
