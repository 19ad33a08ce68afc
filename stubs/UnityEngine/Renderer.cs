// Stand-in for UnityEngine.Renderer and SpriteRenderer: keep material, sprite, colour and sorting; draw nothing.
namespace UnityEngine
{
    public class Renderer : Component
    {
        Material shared;
        [System.NonSerialized] Material instance;   // a clone shares the material in use and copies it on first use
        public bool enabled = true;
        public int sortingOrder;
        public string sortingLayerName = "Default";
        public Material sharedMaterial { get { return shared; } set { shared = value; instance = null; } }
        /// <summary>This renderer's own material: on first use a copy of the shared one replaces it, as in Unity.</summary>
        public Material material
        {
            get { if (instance == null) shared = instance = shared != null ? new Material(shared) : new Material(); return instance; }
            set { shared = instance = value; }
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }
}
