using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine.EventSystems;

/// <summary>
/// Camera scroller.
/// </summary>
public class CameraScroller : MonoBehaviour {
	
	/// <summary>
	/// The on scroll.
	/// </summary>
	public Action<float> onScroll;
	
	/// <summary>
	/// The start.
	/// </summary>
	public Transform start;
	
	/// <summary>
	/// The end.
	/// </summary>
	public Transform end;
	
	/// <summary>
	/// The inertia.
	/// </summary>
	public float inertia;
	
	/// <summary>
	/// The user interface cam.
	/// </summary>
	public Camera uiCam;
	
	/// <summary>
	/// The camera.
	/// </summary>
	private Camera cam;
	
	/// <summary>
	/// State.
	/// </summary>
	private enum State {
		Idle,
		Touching,
		Dragging
	}
	
	/// <summary>
	/// The start transform position.
	/// </summary>
	private Vector3 startTransformPosition;
	
	/// <summary>
	/// The last transform position.
	/// </summary>
	private Vector3 lastTransformPosition;
	
	/// <summary>
	/// The start touch position.
	/// </summary>
	private Vector3 startTouchPosition;
	
	/// <summary>
	/// The last touch position.
	/// </summary>
	private Vector3 lastTouchPosition;
	
	/// <summary>
	/// The drag touch position.
	/// </summary>
	private Vector3 dragTouchPosition;
		
	/// <summary>
	/// The delta touch position.
	/// </summary>
	private Vector3 deltaTouchPosition;
		
	/// <summary>
	/// The state.
	/// </summary>
	private State state;
	
	/// <summary>
	/// The velocity.
	/// </summary>
	private float velocity;
			
	/// <summary>
	/// The process events.
	/// </summary>
	private bool processEvents = true;
	
	/// <summary>
	/// Awake this instance.
	/// </summary>
	private void Awake() {
		
		cam = GetComponent<Camera>();
		
		// Add some height for aspects less than 3/4
		
		AnimationCurve aspectCurveOffset = AnimationCurve.Linear(0.5625f, 1.3f, 0.75f, 2.6f);
		// The aspect is clamped to the curve's ends, e.g. 0.5625 gives 1.3 and 0.75 gives 2.6; the
		// scroll range widens by this amount at both ends.
		float offset = aspectCurveOffset.Evaluate(cam.aspect);
				
		start.position += Vector3.down * offset;
		end.position += Vector3.up * offset;
		
		// Resize for smaller aspects
		
		AnimationCurve aspectCurveOrthographicSize = AnimationCurve.Linear(0.5625f, 7.2f, 0.75f, 5.6f);		
		// Narrower screens get a larger view, e.g. an aspect of 0.5625 gives 7.2 and 0.75 gives
		// 5.6.
		cam.orthographicSize = aspectCurveOrthographicSize.Evaluate(cam.aspect);
		
	}
	
	/// <summary>
	/// Start this instance.
	/// </summary>
	private void Start() {
		
		// Start and end keep only their height; x and z follow the camera, so moving to either
		// bound never shifts sideways.
		start.position = new Vector3 (transform.position.x, start.position.y, transform.position.z);
		end.position = new Vector3 (transform.position.x, end.position.y, transform.position.z);
		
	}
	
	/// <summary>
	/// Update this instance.
	/// </summary>
	private void Update() {
		
		if (MenuManager.instance != null) {
			MenuManager w = MenuManager.instance;
			List<Menu> exceptions = new List<Menu> ();
			exceptions.Add (MapHUD.GetInstance ());
			// Any open popup other than the map HUD freezes scrolling and drops momentum.
			if (w.HasPopups (exceptions)) {
				state = State.Idle;
				velocity = 0;
				return;
			}
		}
		
		if (PanelMapLoading.isShowing) return;
			
		switch (state) {
			
		case State.Idle: {
			
			if (Input.GetMouseButton(0)) {
				
				startTransformPosition = transform.position;
				lastTouchPosition = startTouchPosition = uiCam.ScreenToWorldPoint(Input.mousePosition);
				
				state = State.Touching;
				
				velocity = 0;
				
			}
			else {
				
				// The scroll callback fires only while coasting faster than 0.01 units per second.
				if (Mathf.Abs(velocity) > 0.01f) {
					if (onScroll != null) {
						onScroll(velocity);
					}
				}
				
				// Bounce Top/Bottom
				
				Vector3 position = transform.position;
				
				// Below the start bound, outward velocity is pushed back with a spring force
				// proportional to the overshoot; once it has stopped or reversed, the camera eases
				// back to the bound.
				if (position.y < start.position.y) {
					if (velocity < 0) {
						velocity -= (transform.position.y - start.position.y) * Time.deltaTime * 200f;
					}
					else {
						transform.position = Vector3.Lerp (transform.position, start.position, Time.deltaTime * 10);
						velocity = 0;
						return;
					}
				}
				else if (transform.position.y > end.position.y) {
					if (velocity > 0) {
						velocity -= (transform.position.y - end.position.y) * Time.deltaTime * 200f;
					}
					else {
						transform.position = Vector3.Lerp (transform.position, end.position, Time.deltaTime * 10);
						velocity = 0;
						return;
					}
				}
				else {

					// Inside the bounds, a resting camera skips the move.
					if (velocity == 0) return;
					
					// Friction 
					
					if (velocity > 0) {
						// Friction slows the camera by 0.3 units per second each second and never
						// flips the sign; the lerp below then decays the rest at about twice the
						// frame time.
						velocity = Mathf.Max(velocity - Time.deltaTime * 0.3f, 0);
					}
					else {
						velocity = Mathf.Min (velocity + Time.deltaTime * 0.3f, 0);
					}
					
					// Acc
					
					velocity = Mathf.Lerp (velocity, 0, Time.deltaTime * 2);
					
				}
				
				transform.position += new Vector3(0, velocity * Time.deltaTime, 0);
				
			}
			
		}
		break;
			
		case State.Touching:
		case State.Dragging: {
			
			if (!Input.GetMouseButton(0)) {
				state = State.Idle;
				
				if (!processEvents) {
					// The input module was removed while dragging, so it is added back to restore
					// UI clicks once the finger lifts.
					if (EventSystem.current != null) EventSystem.current.gameObject.AddComponent<StandaloneInputModule>();
				}
				
				processEvents = true;
				
				return;

			}
			
			dragTouchPosition = uiCam.ScreenToWorldPoint(Input.mousePosition);
			deltaTouchPosition = dragTouchPosition - startTouchPosition;
			float y = startTransformPosition.y - deltaTouchPosition.y;
			
			// A move whose squared world distance exceeds 0.4 (about 0.63 units) turns a touch
			// into a drag, and UI input is disabled so buttons under the finger do not fire.
			if (state == State.Touching && deltaTouchPosition.sqrMagnitude > 0.4f) {
				state = State.Dragging;
				
				if (EventSystem.current != null && EventSystem.current.gameObject != null && EventSystem.current.gameObject.GetComponent<StandaloneInputModule>() != null) {
					Destroy (EventSystem.current.gameObject.GetComponent<StandaloneInputModule>());
				}
				processEvents = false;
			}
			
			if (deltaTouchPosition.y > 0) {
				// Past a bound the drag is damped: 70 percent of the overshoot is taken back, so
				// the map resists being pulled beyond its ends.
				if (y < start.position.y) deltaTouchPosition.y += (y - start.position.y) * 0.7f;
			}
			else if (deltaTouchPosition.y < 0) {
				if (y > end.position.y) deltaTouchPosition.y += (y - end.position.y) * 0.7f;
			}
			
			deltaTouchPosition.x = 0;
			// Velocity is a running average weighting the previous value eight to one against this
			// frame's finger speed, so the release momentum is smoothed.
			velocity = (velocity * 8f + (lastTouchPosition - dragTouchPosition).y / Time.deltaTime) / 9f;
			lastTouchPosition = dragTouchPosition;
			
			Vector3 goal = Vector3.Lerp (transform.position, startTransformPosition - deltaTouchPosition, Time.deltaTime * 20);
			transform.position = goal;
			
			if (onScroll != null) {
				onScroll(velocity);
			}
			
		}
		break;
			
		}
		
	}
	
	/// <summary>
	/// Jumps to.
	/// </summary>
	/// <param name="position">Position.</param>
	public void JumpTo(Vector3 position) {
		
		// Positions at or beyond a bound snap to that bound's full position, including its x and
		// z.
		if (position.y <= start.position.y) {
			transform.position = start.position;
		}
		else if (position.y >= end.position.y) {
			transform.position = end.position;
		}
		else {
			transform.position = new Vector3(transform.position.x, position.y, transform.position.z);
		}
		
	}
	
	/// <summary>
	/// Scrolls to.
	/// </summary>
	/// <returns>The to.</returns>
	/// <param name="goal">Goal.</param>
	public IEnumerator ScrollTo(Vector3 goal) {
		
		goal = new Vector3 (transform.position.x, Mathf.Clamp (goal.y, start.position.y, end.position.y), transform.position.z);
		
		float t = Time.time;
		// Eases for one second at a rate of 7 per second and then snaps, so the goal is always
		// reached exactly.
		while (Time.time - t < 1.0f) {
			transform.position = Vector3.Lerp (transform.position, goal, 7 * Time.deltaTime);
			yield return true;
		}
		
		transform.position = goal;
		
	}
	
}
