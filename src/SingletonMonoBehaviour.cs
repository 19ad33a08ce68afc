using UnityEngine;

/// <summary>
/// Base for a behaviour of which one instance lives across scenes: the first one to wake keeps
/// the static instance, a later one is removed, and GetInstance builds one when none exists.
/// </summary>
public class SingletonMonoBehaviour<T> : MonoBehaviour where T : MonoBehaviour {
	public static T instance;

	public static T GetInstance() {
		if (instance == null) {
			// AddComponent runs Awake at once, which sets instance.
			GameObject go = new GameObject(typeof(T).Name);
			go.AddComponent<T>();
		}
		return instance;
	}

	protected virtual void Awake() {
		if (instance != null && instance != this) {
			Debug.LogError("Singleton violation " + typeof(T).Name);
			Destroy(this);
			return;
		}
		instance = this as T;
		DontDestroyOnLoad(gameObject);
	}
}
