using UnityEngine;

/// <summary>
/// The map's shared art: the avatar, star and unlock effect prefabs, the level button sprites
/// and the button press curve. References not set on the object are loaded from Resources.
/// </summary>
public class GUIData : MonoBehaviour {
	public static GUIData instance;

	public GameObject mapAvatarPrefab;
	public GameObject mapStarsAnimationPrefab;
	public GameObject newLevelExplodePrefab;
	public Sprite mapButtonPast;
	public Sprite mapButtonCurrent;
	public Sprite mapButtonFuture;
	public AnimationCurve mapButtonSquashCurve;

	void Awake() {
		instance = this;
		if (mapAvatarPrefab == null) mapAvatarPrefab = Resources.Load<GameObject>("Prefabs/Map/MapAvatar");
		if (mapStarsAnimationPrefab == null) mapStarsAnimationPrefab = Resources.Load<GameObject>("Prefabs/Map/MapStarsAnimation");
		if (newLevelExplodePrefab == null) newLevelExplodePrefab = Resources.Load<GameObject>("Prefabs/Map/NewLevelExplode");
		if (mapButtonPast == null) mapButtonPast = Resources.Load<Sprite>("Sprites/Map/MapButtonPast");
		if (mapButtonCurrent == null) mapButtonCurrent = Resources.Load<Sprite>("Sprites/Map/MapButtonCurrent");
		if (mapButtonFuture == null) mapButtonFuture = Resources.Load<Sprite>("Sprites/Map/MapButtonFuture");
		if (mapButtonSquashCurve == null) {
			// A press swells the button to its widest halfway and lets it settle back.
			mapButtonSquashCurve = new AnimationCurve(new Keyframe(0f, 0f, 0f, 0f), new Keyframe(0.5f, 1f, 0f, 0f), new Keyframe(1f, 0f, 0f, 0f));
		}
	}
}
