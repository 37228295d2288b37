// Stand-in for Unity's UnityEngine.RectTransformUtility (no Unity here): the screen-point to rectangle maths, done for real.
namespace UnityEngine
{
	public static class RectTransformUtility
	{
		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			localPoint = Vector2.zero;
			Vector3 worldPoint;
			if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out worldPoint))
				return false;
			localPoint = rect.InverseTransformPoint(worldPoint);
			return true;
		}

		static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
		{
			worldPoint = Vector2.zero;
			// Without a camera (an overlay canvas) screen and world coincide: look straight down +z.
			Ray ray = cam != null ? cam.ScreenPointToRay(screenPoint) : new Ray(new Vector3(screenPoint.x, screenPoint.y, -100f), Vector3.forward);
			// Where the ray meets the rectangle's plane.
			Vector3 normal = rect.rotation * Vector3.back;
			float facing = Vector3.Dot(ray.direction, normal);
			if (Mathf.Approximately(facing, 0f))
				return false;
			float distance = Vector3.Dot(rect.position - ray.origin, normal) / facing;
			if (distance <= 0f)
				return false;
			worldPoint = ray.origin + ray.direction * distance;
			return true;
		}
	}
}
