// Stand-in for UnityEngine.UI.ScrollRect: keeps its horizontal scroll position (0..1) and scrolls nothing.
namespace UnityEngine.UI
{
    public class ScrollRect : MonoBehaviour
    {
        float h;
        public float horizontalNormalizedPosition { get { return h; } set { h = Mathf.Clamp01(value); } }
    }
}
