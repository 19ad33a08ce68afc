// Stand-in for UnityEngine.Animator, AnimatorStateInfo and RuntimeAnimatorController: keeps the parameters the
// scripts set and a current state that Play places; no state machine runs (triggers and Update change nothing), nothing is drawn.
using System.Collections.Generic;
namespace UnityEngine
{
    public class RuntimeAnimatorController : Object { }

    public struct AnimatorStateInfo
    {
        internal int nameHash;
        public int shortNameHash { get { return nameHash; } }
        public bool IsName(string name) { return Animator.StringToHash(name) == nameHash; }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<int, object> parameters = new Dictionary<int, object>();
        AnimatorStateInfo state;
        public RuntimeAnimatorController runtimeAnimatorController;

        /// <summary>A stable 32-bit hash (FNV-1a) of a parameter or state name.</summary>
        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (char c in name ?? "") { h ^= c; h *= 16777619; }
            return (int)h;
        }

        T Get<T>(int id) { return parameters.TryGetValue(id, out var v) && v is T t ? t : default(T); }
        public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
        public void SetBool(int id, bool value) { parameters[id] = value; }
        public bool GetBool(string name) { return GetBool(StringToHash(name)); }
        public bool GetBool(int id) { return Get<bool>(id); }
        public void SetInteger(string name, int value) { SetInteger(StringToHash(name), value); }
        public void SetInteger(int id, int value) { parameters[id] = value; }
        public int GetInteger(string name) { return GetInteger(StringToHash(name)); }
        public int GetInteger(int id) { return Get<int>(id); }
        public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
        public void SetTrigger(int id) { }
        public void ResetTrigger(string name) { ResetTrigger(StringToHash(name)); }
        public void ResetTrigger(int id) { }

        /// <summary>Makes the named state current from its start.</summary>
        public void Play(string stateName) { state = new AnimatorStateInfo { nameHash = StringToHash(stateName) }; }
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return state; }
        public void Update(float deltaTime) { }
    }
}
