/*
 * Instantiates one background prefab from Resources for a world, chosen directly or from a level,
 * and ignores all calls after the first.
 */
using System;
using UnityEngine;

public class BGManager : MonoBehaviour
{
	public GameObject bgGO;

	private bool loaded;

	private readonly string bgPrefix = "Prefabs/Ingame_BG/Ingame_BG_";

	public void LoadBGForLevel(int level)
	{
		LoadBGWorld(MapPanel.GetInstance().WorldForLevel(level));
	}

	public void LoadBGWorld(int world)
	{
		if (loaded)
		{
			return;
		}
		loaded = true;
		// World 3 gives the suffix "03", and if no prefab exists under that name the world 01
		// prefab is used.
		if (Resources.Load<GameObject>(this.bgPrefix + world.ToString("00")) != null)
		{
			this.bgGO = UnityEngine.Object.Instantiate<GameObject>(Resources.Load<GameObject>(this.bgPrefix + world.ToString("00")));
		}
		else
		{
			this.bgGO = UnityEngine.Object.Instantiate<GameObject>(Resources.Load<GameObject>(this.bgPrefix + "01"));
		}
	}
}
