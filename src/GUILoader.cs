using UnityEngine;

/// <summary>
/// Loads the GUI views that every scene shares (the UI camera, the visible canvas with the menus,
/// the hidden holder, the event system and the map) from Resources once, and keeps them across scenes.
/// </summary>
public static class GUILoader {
	/// <summary>
	/// Root views under Resources/Prefabs/GUI, each named as the scripts find it.
	/// </summary>
	public static readonly string[] views = { "UICamera", "Canvas", "NoCanvas", "EventSystem", "Map" };

	/// <summary>
	/// True once Load has run; HUD waits for it before mapping the views.
	/// </summary>
	public static bool loaded;

	/// <summary>
	/// A view already in the scene is kept and not loaded again, so calling this from every
	/// scene's start loads each view once.
	/// </summary>
	public static void Load() {
		foreach (string view in views) {
			if (GameObject.Find(view) != null) {
				continue;
			}
			GameObject prefab = Resources.Load<GameObject>("Prefabs/GUI/" + view);
			if (prefab == null) {
				Debug.LogWarning("GUI view not found : " + view);
				continue;
			}
			GameObject go = (GameObject)Object.Instantiate(prefab);
			// Scripts find the views by name, so the clone keeps the prefab's name.
			go.name = view;
			Object.DontDestroyOnLoad(go);
		}
		loaded = true;
	}

	/// <summary>
	/// Finds a view by name like GameObject.Find, and also when it waits inactive under the
	/// canvas or the hidden holder, where GameObject.Find does not look.
	/// </summary>
	public static GameObject FindView(string name) {
		GameObject go = GameObject.Find(name);
		if (go != null) {
			return go;
		}
		foreach (string holder in new string[] { "Canvas", "NoCanvas" }) {
			GameObject root = GameObject.Find(holder);
			Transform child = root != null ? root.transform.Find(name) : null;
			if (child != null) {
				return child.gameObject;
			}
		}
		return null;
	}
}
