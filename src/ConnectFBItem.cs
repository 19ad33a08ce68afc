using UnityEngine;
using UnityEngine.Events;
using System;

/// <summary>
/// Connect facebook item.
/// </summary>
public class ConnectFBItem : MonoBehaviour {
	
	/// <summary>
	/// The object mapper.
	/// </summary>
	private ObjectMapper mapper;
	
	/// <summary>
	/// The on connect to FB.
	/// </summary>
	public Action onConnectToFB;
	
	/// <summary>
	/// Awake this instance.
	/// </summary>
	private void Awake() {
		
		mapper = new ObjectMapper();
		mapper.MapAll(gameObject);
		
		// Expects a child button named "Button_Send"; the action is left to whoever sets
		// onConnectToFB.
		mapper.buttons["Button_Send"].onClick.AddListener(OnClick);
		
	}
	
	/// <summary>
	/// Raises the click event.
	/// </summary>
	private void OnClick() {
		// Nothing happens when no handler is assigned.
		if (onConnectToFB != null) onConnectToFB();
	}
	
}
