// Stand-in for UnityEngine.MonoBehaviour: a script component. Its messages (Awake, Start, Update...)
// are called by name by Engine; coroutines run in Engine's frame loop.
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = Engine.FindMethod(GetType(), methodName, value == null ? 0 : 1) ?? Engine.FindMethod(GetType(), methodName, 1);
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            var routine = (IEnumerator)Engine.Call(this, m, value);
            return routine == null ? null : StartCoroutine(routine);
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new System.NullReferenceException("routine is null");
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return Coroutine.Begin(this, routine);
        }

        public void StopAllCoroutines() { foreach (var c in coroutines.ToArray()) c.Stop(); }

        public static void print(object message) { Debug.Log(message); }
    }
}
