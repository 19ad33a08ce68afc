using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One entry of a level's leaderboard in the level popup: rank, first name, score and picture,
/// with the player's own entry marked.
/// </summary>
public class LeaderboardAvatar : MonoBehaviour {
	public void Show(bool me, string name, string fbId, int score, int rank) {
		ObjectMapper mapper = new ObjectMapper(gameObject);
		mapper.texts["Text_Name"].text = name;
		mapper.texts["Number_Score"].text = score.ToString();
		mapper.texts["Number_Rank"].text = rank.ToString();
		if (mapper.gameObjects.ContainsKey("Frame_Me")) {
			mapper.gameObjects["Frame_Me"].SetActive(me);
		}
		Image picture;
		if (!string.IsNullOrEmpty(fbId) && ProfilePicsManager.instance != null
			&& mapper.images.TryGetValue("Image_Profile", out picture) && picture.sprite != null) {
			picture.gameObject.AddComponent<ProfilePic>().GetSprite(fbId);
		}
		gameObject.SetActive(true);
	}

	public void Remove() {
		Destroy(gameObject);
	}
}
