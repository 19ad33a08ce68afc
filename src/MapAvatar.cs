using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A face on the map at a level: the player's own at the last unlocked level, or one for the
/// friends who reached the same level, naming them all.
/// </summary>
public class MapAvatar : MonoBehaviour {
	public bool me;
	public string[] names;
	public string[] fbIds;
	public int level;

	/// <summary>
	/// The factory sets the fields after adding the component, so placing waits for Start.
	/// </summary>
	void Start() {
		MapPanel map = MapPanel.GetInstance();
		if (map != null) {
			transform.SetParent(map.transform, false);
			transform.position = map.GetAvatarPosition(level);
			// In front of the map, as MapPanel keeps it while walking.
			transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, -700);
		}
		ObjectMapper mapper = new ObjectMapper(gameObject);
		if (mapper.texts.ContainsKey("Text_Name")) {
			mapper.texts["Text_Name"].text = string.Join(", ", names);
		}
		if (mapper.gameObjects.ContainsKey("Frame_Me")) {
			mapper.gameObjects["Frame_Me"].SetActive(me);
		}
		Image picture;
		// A picture needs a sprite to take its size from, and an id to look up.
		if (fbIds != null && fbIds.Length > 0 && !string.IsNullOrEmpty(fbIds[0]) && ProfilePicsManager.instance != null
			&& mapper.images.TryGetValue("Image_Profile", out picture) && picture.sprite != null) {
			picture.gameObject.AddComponent<ProfilePic>().GetSprite(fbIds[0]);
		}
	}

	public void Kill() {
		Destroy(gameObject);
	}
}
