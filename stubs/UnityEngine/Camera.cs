// Stand-in for UnityEngine.Camera: an orthographic projection against Screen's size. The view is
// centred on the camera's position and looks along its forward axis; orthographicSize is half the
// view height in world units. Nothing is rendered.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        float? aspectSet;

        public float orthographicSize = 5f;
        /// <summary>Width over height: the screen's unless set.</summary>
        public float aspect { get { return aspectSet ?? (float)Screen.width / Screen.height; } set { aspectSet = value; } }

        /// <summary>The first active, enabled camera tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (var go in Engine.objects)
                    if (!go.destroyed && go.activeInHierarchy && go.tag == "MainCamera")
                        foreach (var c in go.components) if (c is Camera cam && cam.enabled) return cam;
                return null;
            }
        }

        /// <summary>Viewport (0..1, z = distance along forward) to world.</summary>
        public Vector3 ViewportToWorldPoint(Vector3 p)
        {
            float h = orthographicSize, w = h * aspect;
            var local = new Vector3((p.x * 2f - 1f) * w, (p.y * 2f - 1f) * h, p.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            float h = orthographicSize, w = h * aspect;
            var local = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            return new Vector3((local.x / w + 1f) * 0.5f, (local.y / h + 1f) * 0.5f, local.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 p) { return ViewportToWorldPoint(new Vector3(p.x / Screen.width, p.y / Screen.height, p.z)); }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var v = WorldToViewportPoint(p);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }
    }
}
