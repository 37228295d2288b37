using UnityEngine;
using Fabric;
using RaceKings.CameraSequencer;

/// <summary>
/// Dynamically creates/loads a car of the character provided or from the player profile
/// </summary>
public class CarCreator : MonoBehaviour
{
	#region Public vars

	public Transform CarTransform;
	public SplineLightingNode LightingNode;

	public CarLoader.eSlot CarLoadSlot
	{
		get;
		set;
	}

	public bool DealerMode
	{
		get;
		set;
	}

	public string DealerCarVariant
	{
		get;
		set;
	}

	public System.Action<GameObject> LoadFinishedCallback
	{
		get;
		set;
	}

	public bool PendingLoad
	{
		get;
		private set;
	}

	public bool WaitingForLoad
	{
		get;
		private set;
	}

	public float DealerCarRotation = 80.0f;

	#endregion

	#region Private vars

	private GameObject CurrentCarGameObject;

	#endregion

	#region Public functions

	/// <summary>
	/// Gets the car variant to show: the dealer variant in dealer mode, otherwise the player's active car.
	/// </summary>
	/// <returns>The car variant id, or <c>null</c> if there is none.</returns>
	private string GetCarVariant()
	{
		// Try to get the new one...
		//
		if (DealerMode)
		{
			return DealerCarVariant;
		}

		PlayerProfile currentPlayerProfile = ProfileManager.PlayerProfile;
		if (currentPlayerProfile == null)
		{
			return null;
		}

		var activeCar = currentPlayerProfile.GetActiveCar();
		if (activeCar == null)
		{
			return null;
		}

		return activeCar.CarInstance.Item.CarVariantID;
	}

	/// <summary>
	/// Awake this instance.
	/// </summary>
	private void Awake()
	{
		CarLoadSlot = CarLoader.eSlot.Player;
	}

	/// <summary>
	/// Called on the first frame
	/// </summary>
	private void Start()
	{
		// These cubemaps are released in OnDestroy.
		ReflectionCubemaps.Load();
	}

	/// <summary>
	/// Has the car changed?
	/// </summary>
	/// <returns><c>true</c>, if the car changed, <c>false</c> otherwise.</returns>
	public bool CarChanged()
	{
		string newCarVariant = GetCarVariant();
		// A null or empty variant never counts as a change, so no load starts.
		if (string.IsNullOrEmpty(newCarVariant))
		{
			return false;
		}

		var currentCarVariant = CarLoader.GetCarVariantID(CarLoadSlot);
		return (currentCarVariant != newCarVariant);
	}

	/// <summary>
	/// This function is called every frame, if the MonoBehaviour is enabled.
	/// </summary>
	private void Update()
	{
		string newCarVariant = GetCarVariant();
		if (string.IsNullOrEmpty(newCarVariant))
		{
			return;
		}

		var changed = CarChanged();
		// Only one load runs at a time. A change seen while a load is pending or in flight is
		// acted on in a later frame, once both flags are clear.
		if (!WaitingForLoad && !PendingLoad)
		{
			if (changed)
			{
				LoadCar(newCarVariant);
			}
		}

		if (CurrentCarGameObject != null)
		{
			UpdateLighting(CurrentCarGameObject);
		}
	}

	private void LoadCar(string carVariant)
	{
		var doCarLoad = new System.Action(() =>
			{
				WaitingForLoad = true;
				var asimage = true;
				CoroutineHelper.StartCoroutine(CarLoader.LoadCoroutine(CarLoadSlot, carVariant, asimage, LoadFinished));
			});
		
		if (ScreenManager.TopScreen is DealerScreen)
		{
			var fadeQuad = CS_FadeOutQuad.GetComponent(Camera.main);
			//If Fading in progress dont load this car.
			if (!fadeQuad.IsFading )
			{

				var hubCamera = FindObjectOfType<HubCamera>();
				var projMatrix = (ScreenManager.TopScreen as DealerScreen).DealerProjectionMatrix;
				// On the first hub-to-dealer switch the fade is skipped. The screen is forced
				// fully black and the load starts at once.
				if(hubCamera.SwitchedFromHubscreenToDealer) //This will be true when swithision from Hub to Dealer happens for the first time after a screen load.
				{
					hubCamera.ResetCamera();
					hubCamera.Camera.projectionMatrix = projMatrix;
					hubCamera.SwitchedFromHubscreenToDealer = false;
					// LoadFinished clears this override once the fade to transparent ends.
					fadeQuad.FadeToBlackAmountOverride = 1;
					doCarLoad();
				}
				else
				{
					// This covers the 0.25 second fade before doCarLoad sets WaitingForLoad, so
					// Update cannot start a second load meanwhile.
					PendingLoad = true;
					StartCoroutine(fadeQuad.FadeToBlack(0.25f, delegate() {
						PendingLoad = false;
						hubCamera.HubscreenCameraSequencer.Stop();
						hubCamera.Camera.projectionMatrix = projMatrix;
						doCarLoad();
				   }));
				}
			}
		}
		else
		{
			doCarLoad();
		}
	}
	
	/// <summary>
	/// This function is called when the MonoBehaviour will be destroyed.
	/// </summary>
	void OnDestroy()
	{
		ReflectionCubemaps.Free();
	}

	/// <summary>
	/// Updates the lighting.
	/// </summary>
	/// <param name="go">Go.</param>
	private void UpdateLighting(GameObject go)
	{
		var visuals = go.GetComponent<CarVisuals>();
		var physics = go.GetComponent<CarPhysics>();
		
		if(LightingNode != null)
		{
			var visualBodyCentre = visuals.GetVisualBodyCentre();
			var lighting = SplineLighting.GetLighting(LightingNode, visualBodyCentre);
			var reflections = ReflectionCubemaps.GetActiveReflections(visualBodyCentre);

			visuals.UpdateLighting(lighting, reflections);
		}
		
		visuals.UpdateVisualWheels(physics.WheelColliders, 0, 0, 0);
	}


	/// <summary>
	/// Loads the finished. Callback from the asset loading system.
	/// </summary>
	/// <param name="obj">Object.</param>
	private void LoadFinished(GameObject obj)
	{
		//Unfade the camera
		if(ScreenManager.TopScreen is DealerScreen)
		{
			var hubCamera = FindObjectOfType<HubCamera>();
			hubCamera.ResetCamera();
			 var quad = CS_FadeOutQuad.GetComponent(hubCamera.Camera);
			StartCoroutine(quad.FadeToTransparent(0.5f,delegate() {
				quad.DisableFadeToBlackOverride();
			} ));
		}

		// Unity's overloaded == reports a destroyed component as null, and this callback can
		// arrive after the CarCreator has been destroyed.
		if (this == null)
		{
			Debug.LogWarning(Topic.Flow, "Yikes! The CarCreator has been destroyed before it's finished.");
			return;
		}		

		WaitingForLoad = false;

		// Move the new one in
		//
		CurrentCarGameObject = obj;

		if (CurrentCarGameObject != null)
		{
			SetupCar(CurrentCarGameObject);
			// This runs after SetupCar has copied CarTransform's rotation, so in dealer mode it
			// replaces that rotation.
			if (DealerMode)
				CurrentCarGameObject.transform.rotation = Quaternion.Euler(0, DealerCarRotation, 0);
		}
		else
		{
			Debug.LogWarning(Topic.Flow, "Car load returned null");
		}

		// The callback also runs when the load returned null.
		if (LoadFinishedCallback != null)
		{
			LoadFinishedCallback(CurrentCarGameObject);
		}
	}

	public void SetupCar(GameObject go)
	{
		// SetupCar is public and may be called after destruction, so it uses the same Unity null
		// check.
		if (this == null)
		{
			return;
		}

		go.transform.position = CarTransform.position;
		go.transform.rotation = CarTransform.rotation;
		
		var physics = go.GetComponent<CarPhysics>();
		if (physics != null)
		{
			physics.SettleCar(true, null, Vector3.zero);
		}
		
		UpdateLighting(go);
		
		var visuals = go.GetComponent<CarVisuals>();
		if (visuals != null)
		{
			visuals.AddDepthProxyMeshColliders();
		}
	}

	#endregion
}
