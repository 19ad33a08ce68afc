using UnityEngine;
using UnityEngine.UI;
using System;

/// <summary>
/// One row of the messages popup for a group of requests: who sent them and how many lives;
/// its button hands the row to onClick.
/// </summary>
public class GroupRequestItem : MonoBehaviour {
	public GameRequestGroup group;
	public Action<GroupRequestItem> onClick;
	private ObjectMapper mapper;

	void Awake() {
		mapper = new ObjectMapper(gameObject);
		foreach (Button button in mapper.buttons.Values) {
			button.onClick.AddListener(OnClick);
		}
	}

	/// <summary>
	/// The group is set after the component is added, so the texts are filled here.
	/// </summary>
	void Start() {
		if (group == null) {
			return;
		}
		if (mapper.texts.ContainsKey("Text_Names")) {
			mapper.texts["Text_Names"].text = string.Join(", ", group.names);
		}
		if (mapper.texts.ContainsKey("Number_Lives")) {
			// Gifts give their lives; a request asks one life of each friend.
			int lives = group.type == GameRequest.RequestType.RequestLife ? group.names.Length : group.energy;
			mapper.texts["Number_Lives"].text = lives.ToString();
		}
	}

	void OnClick() {
		if (onClick != null) {
			onClick(this);
		}
	}
}
