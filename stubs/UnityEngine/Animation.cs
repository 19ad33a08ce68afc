// Stand-in for UnityEngine.Animation, AnimationState and AnimationClip: a legacy clip player that keeps its clips
// (one AnimationState each, enumerable), plays one at a time and reports isPlaying from scaled time.
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public float length = 1f;
    }

    public class AnimationState
    {
        public string name;
        public AnimationClip clip;
        public float speed = 1f;
        internal bool enabled;
        internal float startTime;
        /// <summary>Still running: started by Play and not yet through its clip at its speed.</summary>
        internal bool playing { get { return enabled && clip != null && (Time.time - startTime) * speed < clip.length; } }
    }

    public class Animation : Behaviour, IEnumerable
    {
        List<AnimationState> states = new List<AnimationState>();   // not readonly: Instantiate copies the clips

        /// <summary>Starts the named clip and stops the others; false when there is no such clip.</summary>
        public bool Play(string animation)
        {
            var st = states.Find(s => s.name == animation);
            if (st == null) return false;
            foreach (var s in states) s.enabled = false;
            st.enabled = true;
            st.startTime = Time.time;
            return true;
        }
        public void Stop() { foreach (var s in states) s.enabled = false; }
        public bool isPlaying { get { return states.Exists(s => s.playing); } }
        public IEnumerator GetEnumerator() { return states.ToArray().GetEnumerator(); }
    }
}
