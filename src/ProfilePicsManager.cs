/*
 * Keeps one manager that downloads Facebook profile pictures and caches them as textures by id.
 * Both GetTextureAsync overloads answer from the cache at once when they can; otherwise they start
 * a coroutine that waits for network reachability and downloads. The Friend path also waits while
 * too many downloads are in flight, and for a silhouette friend it neither downloads nor calls
 * back. GetSpriteAsync wraps the texture call and builds a sprite covering the whole texture.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ProfilePicsManager : MonoBehaviour
{
		public static ProfilePicsManager instance;
		public Dictionary<string, Texture2D> textures;
		public Texture defaultPic;

		public int requestCount;
		private int maxReqests = 50;
		private void Awake ()
		{
				// A second instance only logs and keeps the first as instance; its own textures
				// dictionary stays null.
				if (instance != null) {
						Debug.LogError ("Singleton violation on ProfilePicsManager");
						return;
				}
				DontDestroyOnLoad (this);
				instance = this;

				textures = new Dictionary<string, Texture2D> ();
		}

		public void GetTextureAsync (string fbId, System.Action<Texture2D> callback)
		{
				if (textures.ContainsKey (fbId)) {
						callback (textures [fbId]);
						return;
				}
				StartCoroutine (GetPicDo (fbId, callback));
		}
		
		public void GetTextureAsync (Friend friend, System.Action<Texture2D> callback)
		{
				if (textures.ContainsKey (friend.fbId)) {
						callback (textures [friend.fbId]);
						return;
				}

				if (!friend.silhouette) {
						StartCoroutine (GetPicDo (friend, callback));
				}
		}

		private string GetProfilePicURL (string fbId, string picType)
		{
				// picType is not used; the URL always asks for a 100 by 100 picture.
				return "https://graph.facebook.com/" + fbId + "/picture?width=100&height=100";
		}

		IEnumerator GetPicDo (string fbId, System.Action<Texture2D> callback)
		{
				while (Application.internetReachability == NetworkReachability.NotReachable) {
						yield return true;
				}
				WWW url = new WWW (GetProfilePicURL (fbId, "normal"));
				yield return url;
				// Unlike the Friend overload, a failed download is still handed on, but it is not
				// cached, so a later call tries again.
				if (string.IsNullOrEmpty (url.error)) {
						textures [fbId] = url.texture;
				}
				callback (url.texture);
		}


		IEnumerator GetPicDo (Friend friend, System.Action<Texture2D> callback)
		{
				while (Application.internetReachability == NetworkReachability.NotReachable) {
						yield return true;
				}

				// A coroutine passes when the count is 50 or less and then increments it, so at
				// most 51 downloads run at once.
				while (requestCount > maxReqests) {
						yield return true;
				}

				requestCount++;
				WWW url = new WWW (friend.profilePicURL);
				yield return url;
				requestCount--;
				// On error nothing is cached and the callback is not called.
				if (!string.IsNullOrEmpty (url.error)) {
						Debug.Log ("Error : " + url.error);
						Debug.Log (url.url);
						yield break;
				}
				textures [friend.fbId] = url.texture;
				callback (url.texture);
		}

		public void GetSpriteAsync (string fbId, Rect rect, Vector2 v2, float pixelsPerUnit, System.Action<Sprite> callback)
		{
				// A null or empty id answers null at once without any download.
				if(string.IsNullOrEmpty(fbId))
				{
						callback(null);
						return;
				}

				this.GetTextureAsync (fbId, delegate(Texture2D texture) {
						// The rect argument is not used; the sprite always spans the full texture.
						Sprite sprite = Sprite.Create (texture, new Rect (0, 0, texture.width, texture.height), v2, pixelsPerUnit);
						callback (sprite);
				}
				);
		}

		public void GetSpriteAsync (Friend friend, Rect rect, Vector2 v2, float pixelsPerUnit, System.Action<Sprite> callback)
		{
				Debug.LogWarning ("GetSpriteAsync " + friend.profilePicURL);
				this.GetTextureAsync (friend, delegate(Texture2D texture) {
						Sprite sprite = Sprite.Create (texture, new Rect (0, 0, texture.width, texture.height), v2, pixelsPerUnit);
						callback (sprite);
				}
				);
		}
}
