/*
 * Builds a map avatar by instantiating the prefab from GUIData, adding a MapAvatar component and
 * assigning the caller's flag, names, fbIds and level to it.
 */
using UnityEngine;

public class MapAvatarFactory {

	public MapAvatarFactory() {

	}

	public MapAvatar CreateAvatar(bool me, string[] names, string[] fbIds, int level) {
		GameObject avatarGO = GameObject.Instantiate(GUIData.instance.mapAvatarPrefab) as GameObject;
		MapAvatar mapAvatar = avatarGO.AddComponent<MapAvatar>();

		mapAvatar.me = me;
		mapAvatar.fbIds = fbIds;
		mapAvatar.names = names;
		mapAvatar.level = level;

		return mapAvatar;
	}
}
