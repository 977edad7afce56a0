// Stand-in for the Unity engine (UnityEngine): Camera. Draws nothing; holds its settings and does
// Unity's point conversions through its transform and projection matrix (orthographic: the game is 2D).
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        // New cameras are orthographic, as in a 2D project; perspective projection is not modelled.
        public bool orthographic = true;
        public float orthographicSize = 5f;
        public Color backgroundColor = new Color(0.192f, 0.302f, 0.475f, 0f);
        public int cullingMask = -1;
        public Rect rect = new Rect(0f, 0f, 1f, 1f);
        public RenderTexture targetTexture;

        const float nearClipPlane = 0.3f, farClipPlane = 1000f;
        bool customProjection;
        Matrix4x4 projection;
        internal int renderCount;

        // The first enabled camera on an active object tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (GameObject go in GameObject.FindGameObjectsWithTag("MainCamera"))
                {
                    Camera cam = go.GetComponent<Camera>();
                    if (cam != null && cam.enabled)
                        return cam;
                }
                return null;
            }
        }

        public float aspect { get { return PixelWidth / PixelHeight; } }

        // Once set, kept until set again (as in Unity, later orthographicSize changes do not affect it).
        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (customProjection)
                    return projection;
                float h = orthographicSize, w = h * aspect;
                return Matrix4x4.Ortho(-w, w, -h, h, nearClipPlane, farClipPlane);
            }
            set
            {
                projection = value;
                customProjection = true;
            }
        }

        // Nothing is drawn; the call is only counted.
        public void Render()
        {
            renderCount++;
        }

        float TargetWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
        float TargetHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }
        float PixelWidth { get { return rect.width * TargetWidth; } }
        float PixelHeight { get { return rect.height * TargetHeight; } }

        // Camera space looks down -z, as in Unity; the transform's scale does not count.
        Matrix4x4 CameraToWorld
        {
            get { return Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one) * Matrix4x4.Scale(new Vector3(1f, 1f, -1f)); }
        }

        // z of the result is the distance in front of the camera.
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 v = CameraToWorld.inverse.MultiplyPoint3x4(position);
            Vector3 c = projectionMatrix.MultiplyPoint(v);
            return new Vector3((c.x + 1f) * 0.5f, (c.y + 1f) * 0.5f, -v.z);
        }

        // z of the input is the distance in front of the camera.
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Matrix4x4 inv = projectionMatrix.inverse;
            float nx = 2f * position.x - 1f, ny = 2f * position.y - 1f;
            Vector3 a = inv.MultiplyPoint(new Vector3(nx, ny, -1f)), b = inv.MultiplyPoint(new Vector3(nx, ny, 1f));
            float t = (-position.z - a.z) / (b.z - a.z);
            return CameraToWorld.MultiplyPoint3x4(a + (b - a) * t);
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            return new Vector3(rect.x * TargetWidth + position.x * PixelWidth, rect.y * TargetHeight + position.y * PixelHeight, position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            return ViewportToScreenPoint(WorldToViewportPoint(position));
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector3 viewport = new Vector3((position.x - rect.x * TargetWidth) / PixelWidth, (position.y - rect.y * TargetHeight) / PixelHeight, position.z);
            return ViewportToWorldPoint(viewport);
        }
    }
}
