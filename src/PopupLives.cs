/*
 * Shows the Popup_Lives view in either Ask or Invite mode, and the mode decides which server text
 * table supplies the title and message, and which request type is sent. GetInstance attaches this
 * component to the view the first time it is needed. Show records the mode and then starts
 * LoadFriends, which builds the friend list selector once and fills it with every known friend.
 * Button_SendClick sends the request for the selected ids and records metrics only after Facebook
 * reports success.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;

/// <summary>
/// Lists the player's friends, all ticked, to ask them for lives or to invite them; sending
/// makes one Facebook request to the ticked friends.
/// </summary>
public class PopupLives : Menu {
	private static PopupLives instance;

	public enum State { Ask, Invite }

	/// <summary>
	/// Selects both the text table and the request type, so Show must set it before LoadFriends or
	/// sending reads it.
	/// </summary>
	private State state;
	private FriendListSelector friendList;

	public static PopupLives GetInstance() {
		if (instance == null) {
			instance = MakeInstance();
		}
		return instance;
	}

	private static PopupLives MakeInstance() {
		GameObject menuObject = GUILoader.FindView("Popup_Lives");
		if (menuObject == null) {
			Debug.LogError("menu not found!");
			return null;
		}
		return menuObject.AddComponent<PopupLives>();
	}

	/// <summary>
	/// Friends come from Facebook, so without a login the connect flow runs instead.
	/// </summary>
	public void Show(State state) {
		if (!UserManager.instance.isFBLoggedIn) {
			UserManager.instance.FBLogin();
			return;
		}
		gameObject.SetActive(true);
		isPopup = true;
		this.state = state;
		mapper.texts["Text_Title"].text = UserManager.TextOf(texts, "title");
		base.Show();
		StartCoroutine(LoadFriends());
	}

	Hashtable texts {
		get {
			if (ServerData.instance == null) {
				return null;
			}
			return state == State.Ask ? ServerData.instance.askForLivesHT : ServerData.instance.inviteRequestHT;
		}
	}

	IEnumerator LoadFriends() {
		if (friendList == null) {
			GameObject area = mapper.gameObjects["Area_Friends"];
			friendList = area.AddComponent<FriendListSelector>();
			friendList.SetArea(area.GetComponent<RectTransform>());
			if (mapper.textFields.ContainsKey("InputField_Search")) {
				friendList.SetSearchField(mapper.textFields["InputField_Search"]);
			}
			// The list clears its selection when it starts, so it is filled after that.
			yield return null;
		}
		// Each friend becomes a row with "fbid" and "name" keys; with no friends the list is empty
		// and nothing is selected.
		ArrayList rows = new ArrayList();
		List<string> ids = new List<string>();
		if (UserManager.instance.friends != null) {
			foreach (Friend friend in UserManager.instance.friends.Values) {
				Hashtable row = new Hashtable();
				row["fbid"] = friend.fbId;
				row["name"] = friend.name;
				rows.Add(row);
				ids.Add(friend.fbId);
			}
		}
		friendList.LoadFriends(rows);
		friendList.SelectGroup(ids);
	}

	public void Button_SendClick() {
		List<string> ids = friendList != null ? friendList.GetSelected() : null;
		if (ids == null || ids.Count == 0) {
			return;
		}
		// The mode and count are copied so the callback reports the request as it was sent, even
		// if Show changes the mode before the reply arrives.
		State sent = state;
		string version = UserManager.TextOf(texts, "version");
		int count = ids.Count;
		FB.AppRequest(UserManager.TextOf(texts, "message"), new List<string>(ids), null, null, null,
			sent == State.Ask ? "RequestLife" : "Invite", UserManager.TextOf(texts, "title"), result => {
				if (!string.IsNullOrEmpty(result.Error) || result.Cancelled) {
					return;
				}
				if (sent == State.Ask) {
					MetricsManager.GetInstance().NotifyRequestLifeSent(count);
				} else {
					MetricsManager.GetInstance().NotifyInviteMessageSent(count, version);
				}
			});
		// Closes at once rather than waiting for the Facebook reply.
		Hide();
	}

	public void Button_XClick() {
		Hide();
	}

	protected override void OnBack() {
		Button_XClick();
	}
}
