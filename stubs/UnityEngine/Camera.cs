// Stand-in for Unity's UnityEngine.Camera (no Unity here): holds its settings, renders nothing; the point conversions do the real projection maths.
using System;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3 }

    public sealed class Camera : Behaviour
    {
        public delegate void CameraCallback(Camera cam);
        public static event CameraCallback onPostRender;

        // Unity's main camera is the first enabled one tagged "MainCamera": there are no scenes here and the game tags none.
        public static Camera main { get { return null; } }

        // Set only while a camera renders; no camera renders here.
        public static Camera current { get { return null; } }

        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public int cullingMask { get; set; } = -1;
        public int eventMask { get; set; } = -1;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }
        public RenderTexture targetTexture { get; set; }

        public Matrix4x4 projectionMatrix { get; set; } = Matrix4x4.identity;
        public void ResetProjectionMatrix() { projectionMatrix = Matrix4x4.identity; }

        public int pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
        public int pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }
        public float aspect { get { return pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight; } }

        public void CopyFrom(Camera other)
        {
            if (other == null) return;
            clearFlags = other.clearFlags; backgroundColor = other.backgroundColor; cullingMask = other.cullingMask;
            eventMask = other.eventMask; orthographic = other.orthographic; orthographicSize = other.orthographicSize;
            fieldOfView = other.fieldOfView; nearClipPlane = other.nearClipPlane; farClipPlane = other.farClipPlane;
            depth = other.depth; targetTexture = other.targetTexture; projectionMatrix = other.projectionMatrix;
            transform.position = other.transform.position;
            transform.rotation = other.transform.rotation;
        }

        // Nothing is drawn here.
        public void Render() { }
        public bool RenderToCubemap(Cubemap cubemap) { return false; }

        // Half extents of the view at distance 1 (perspective) or the view box (orthographic).
        private Vector2 HalfExtents(float distance)
        {
            float h = orthographic ? orthographicSize : distance * (float)Math.Tan(fieldOfView * 0.5f * Math.PI / 180.0);
            return new Vector2(h * aspect, h);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Quaternion r = transform.rotation;
            Vector3 local = new Quaternion(-r.x, -r.y, -r.z, r.w) * (position - transform.position);
            Vector2 half = HalfExtents(orthographic ? 1f : Math.Abs(local.z) < 1e-6f ? 1e-6f : local.z);
            return new Vector3(0.5f + 0.5f * local.x / half.x, 0.5f + 0.5f * local.y / half.y, local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Vector2 half = HalfExtents(position.z);
            Vector3 local = new Vector3((position.x - 0.5f) * 2f * half.x, (position.y - 0.5f) * 2f * half.y, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            return new Vector3(position.x * pixelWidth, position.y * pixelHeight, position.z);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            float w = pixelWidth == 0 ? 1 : pixelWidth, h = pixelHeight == 0 ? 1 : pixelHeight;
            Vector3 near = ViewportToWorldPoint(new Vector3(position.x / w, position.y / h, nearClipPlane));
            Vector3 far = ViewportToWorldPoint(new Vector3(position.x / w, position.y / h, nearClipPlane + 1f));
            return new Ray(near, far - near);
        }
    }
}
