/*
 * Builds one map section out of its MapWorld children and answers level queries for the section as
 * a whole. Setup attaches a MapWorld to each matching child transform, forwards that world's level
 * clicks to onLevelClick, and registers it through Add. Add widens the group's lowest and highest
 * marker transforms and its combined level range. Most per-level calls (button and avatar lookups,
 * animation setup) go to the first world in insertion order whose own range contains the level.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class MapWorldGroup : MonoBehaviour {
    public List<MapWorld> worlds;

    public Transform bottom;
    public Transform top;
    public int index;

    public Action<int> onLevelClick;

    /// <summary>
    /// Index is padded to two digits, so index 3 gives "Map/Map_World_03".
    /// </summary>
    public string texturePath {
        get {
            return "Map/Map_World_" + index.ToString("00");
        }
    }

    /// <summary>
    /// Only children whose names begin with "Wor" become worlds. A child name needs at least three
    /// characters, because Substring(0, 3) throws on shorter names.
    /// </summary>
    public void Setup() {
        foreach (Transform t in transform) {
            if (t.gameObject.name.Substring(0, 3) == "Wor") {
                MapWorld world = SetupWorld(t);

                Add(world);
            }
        }
    }

    /// <summary>
    /// Clicks bubble up in two steps: a MapWorld's click goes to OnLevelClick, which passes it to
    /// whoever subscribed to onLevelClick.
    /// </summary>
    MapWorld SetupWorld(Transform worldTransform) {
        MapWorld world = worldTransform.gameObject.AddComponent<MapWorld>();
        world.onLevelClick += OnLevelClick;
        return world;
    }

    void OnLevelClick(int level) {
        if (onLevelClick != null) {
            onLevelClick(level);
        }
    }

    /// <summary>
    /// The first world added seeds bottom and top. After that, bottom keeps the marker with the
    /// lowest world-space y and top keeps the one with the highest, so the pair spans the whole
    /// group.
    /// </summary>
    public void Add(MapWorld world) {
        if (worlds == null) {
            worlds = new List<MapWorld>();
        }
        worlds.Add(world);

        if (bottom == null || top == null) {
            bottom = world.bottom;
            top = world.top;
        } else {
            if (bottom.position.y > world.bottom.position.y) {
                bottom = world.bottom;
            }
            if (top.position.y < world.top.position.y) {
                top = world.top;
            }
        }

        // fromLevel starts at int.MaxValue and toLevel at int.MinValue, so the first world's range
        // is taken as is. Worlds 1–20 and 21–40 give 1–40.
        fromLevel = Mathf.Min(fromLevel, world.fromLevel);
        toLevel = Mathf.Max(toLevel, world.toLevel);
    }

    public void Hide() {
        foreach (MapWorld world in worlds) {
            world.Hide();
        }
    }

    public void Unload() {
    }

    public void UpdateButtons() {
        foreach (MapWorld world in worlds) {
            StartCoroutine(world.UpdateButtons());
        }
    }

    /// <summary>
    /// A world is prepared if it holds either the newly unlocked level or the completed one.
    /// </summary>
    public void SetupBeforeAnimation(LevelSelect.UnlockAnimation unlockAnimation) {
        foreach (MapWorld world in worlds) {
            if (world.InRange(unlockAnimation.toLevel) || world.InRange(unlockAnimation.completedLevel)) {
                world.DoSetupBeforeAnimation(unlockAnimation);
            }
        }
    }

    /// <summary>
    /// Each matching world's completion coroutine runs to its end before the loop checks the next
    /// world.
    /// </summary>
    public IEnumerator DoComplete(LevelSelect.UnlockAnimation unlockAnimation) {
        foreach (MapWorld world in worlds) {
            if (world.InRange(unlockAnimation.completedLevel)) {
                yield return StartCoroutine(world.DoCompleteLevel(unlockAnimation));
            }
        }
    }

    public void OnScroll(Transform bottomMarker, Transform topMarker, float scrollDirection) {
        foreach (MapWorld world in worlds) {
            if (world == null) {
                return;
            }
            world.OnScroll(bottomMarker, topMarker);
        }
    }

    public void OnStopScroll(Transform bottomMarker, Transform topMarker) {
        foreach (MapWorld world in worlds) {
            if (world == null) {
                return;
            }
            world.OnStopScroll(bottomMarker, topMarker);
        }
    }

    public MapButton GetButton(int level) {
        foreach (MapWorld world in worlds) {
            if (world == null) {
                return null;
            }
            if (world.InRange(level)) {
                return world.GetButton(level);
            }
        }

        return null;
    }

    public bool inScene;
    public int fromLevel = int.MaxValue;
    public int    toLevel = int.MinValue;
    /// <summary>
    /// Clamp equals the level only inside [fromLevel, toLevel]. With range 21–40, level 45 clamps
    /// to 40, so the result is false.
    /// </summary>
    public bool InRange(int level) {
        return level == Mathf.Clamp(level, fromLevel, toLevel);
    }

    /// <summary>
    /// Returns Vector3.zero when no world holds the level, so a miss can't be told apart from a
    /// real origin position.
    /// </summary>
    public Vector3 GetButtonPosition(int level) {
        foreach (MapWorld world in worlds) {
            if (world.InRange(level)) {
                Vector3 position = world.GetButtonPosition(level);
                return position;
            }
        }
        return Vector3.zero;
    }

    public Vector3 GetAvatarPosition(int level) {
        foreach (MapWorld world in worlds) {
            if (world.InRange(level)) {
                Vector3 position = world.GetAvatarPosition(level);
                return position;
            }
        }
        return Vector3.zero;
    }

    public void Disable() {
        Hide();
    }
}
