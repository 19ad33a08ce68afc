/*
 * Loads a profile picture by id through ProfilePicsManager and, when it arrives, puts it on the
 * object's renderer material (GetTexture) or on its UI Image sprite (GetSprite).
 */
using UnityEngine;
using UnityEngine.UI;

public class ProfilePic : MonoBehaviour
{
		public string fbId;
		private Image profileImage;
	
		public void GetTexture (string fbId)
		{
				this.fbId = fbId;
				ProfilePicsManager.instance.GetTextureAsync (fbId, OnCompleteTexture);
		}
	
		private void OnCompleteTexture (Texture texture)
		{
				GetComponent<Renderer> ().material.mainTexture = texture;
		}

		public void GetSprite (string fbId)
		{
				this.fbId = fbId;
				profileImage = this.gameObject.GetComponent<Image> ();
				ProfilePicsManager.instance.GetSpriteAsync (fbId, profileImage.sprite.rect, Vector2.zero, 200.0f, OnCompleteSprite);
		}
	
		private void OnCompleteSprite (Sprite sprite)
		{
				profileImage.sprite = sprite;
		}
}
