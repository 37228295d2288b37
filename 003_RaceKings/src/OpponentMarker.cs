using UnityEngine;
using UnityEngine.Serialization;

public class OpponentMarker : MonoBehaviour
{
	[FormerlySerializedAs("m_maximumAheadDistance")]
	[SerializeField] float MaximumAheadDistance = 50.0f;
	[FormerlySerializedAs("m_maximumBehindDistance")]
	[SerializeField] float MaximumBehindDistance = 50.0f;

	UIOpponentMarker UiMarker;
	CarController Root; // The car this is attached to
	CarController Target; // The opponent car tracked by this arrow
	Vector3 TargetOffset; // How far the car.position is above the car's base
	bool Visible;

	public bool IsVisible { get { return Visible; } }

	public void Init (CarController root, CarController target)
	{
		UiMarker = GetComponent<UIOpponentMarker>();
		Root = root;
		Target = target;
		// Uses the full body height, so the marker aims at the top of the car.
		TargetOffset = new Vector3(0.0f, Target.Visuals.LocalBodyBounds.size.y, 0.0f);

        if (RaceInfo.OpponentAvatarID > 0)
        {
            // The social sprite is preferred, with the numbered avatar resource as fallback.
            UiMarker.SetAvatar(SocialManager.Get.OpponentFacebookSprite ?? Resources.Load<Sprite>("avatar_" + RaceInfo.OpponentAvatarID));
        }
	}

	public void Destroy ()
	{
		Root = null;
		Target = null;
	}

	public void Show (bool visible)
	{
		Visible = visible;
		UiMarker.Show(visible);
	}

	void Update ()
	{
		// Does nothing until Init has run, and stops after Destroy clears Target.
		if (UiMarker == null || Target == null || !Visible) {
			return;
		}

        PhaseTimer.UpdateStart("OpponentMarker");

        // Calculate in 3D first as the centre of the target might be off-screen
        Vector3 toTarget = Target.Visuals.VisualBodyTransform.position - Camera.main.transform.position;
        Vector3 targetCentre = Target.Visuals.VisualBodyTransform.position + TargetOffset;
        Vector3 screenPosition = Camera.main.WorldToScreenPoint(targetCentre);

        // Then flatten the direction to the target onto the screen plane
        Vector3 flat = new Vector3(
			Vector3.Dot(Camera.main.transform.right, toTarget),
			Vector3.Dot(Camera.main.transform.up, toTarget),
			0.0f);
		flat.Normalize();

		// Scale out to reach one screen-width from the centre
		flat *= Screen.width;

		// Finally translate the flat vector into screen co-ords
		Vector3 edgePosition = flat + new Vector3(Screen.width / 2, Screen.height / 2, 0.0f);

		// Blend between screen-edge and target based on closeness to camera
		float flatten = Mathf.Clamp01(
			Vector3.Dot(Camera.main.transform.forward, toTarget.normalized) * 10.0f - 0.1f);
		Vector3 finalPosition = Vector3.Lerp(edgePosition, screenPosition, flatten);

		UiMarker.SetScreenPosition(finalPosition);

		float distance = Root.CalculateDistanceTo(Target);
		UiMarker.SetDistance(distance);

		// Positive distance is checked against the behind limit, negative against the ahead limit.
		bool visibility = false;
		if (distance > 0) {
			visibility = distance <= MaximumBehindDistance;
		} else {
			visibility = -distance <= MaximumAheadDistance;
		}

		// This toggles only the UI marker; Visible stays set, so Update keeps running and can show
		// it again.
		if (visibility != UiMarker.IsVisible) {
			UiMarker.Show(visibility);
		}

		PhaseTimer.UpdateStop("OpponentMarker");
	}
}
