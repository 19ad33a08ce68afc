// Stand-in for UnityEngine.Component and UnityEngine.Behaviour: parts attached to a GameObject;
// lookups go through the owning GameObject.
using System;
namespace UnityEngine
{
    public class Component : Object
    {
        // lifecycle bookkeeping used by Engine
        internal bool awoken, started, enableSent;

        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }
        internal override string GetName() { return gameObject != null ? gameObject.name : base.GetName(); }
        internal override void SetName(string value) { if (gameObject != null) gameObject.name = value; else base.SetName(value); }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public Component GetComponent(Type type) { return gameObject.GetComponent(type); }
    }

    public class Behaviour : Component
    {
        internal bool enabledField = true;

        /// <summary>Switching it sends OnEnable/OnDisable when the object is active, as in Unity.</summary>
        public bool enabled
        {
            get { return enabledField; }
            set
            {
                if (enabledField == value) return;
                enabledField = value;
                Engine.EnabledChanged(this);
            }
        }
        public bool isActiveAndEnabled { get { return enabledField && gameObject != null && gameObject.activeInHierarchy; } }
    }
}
