using UnityEngine;
using System;

/// <summary>
/// Decides when to ask the player for a store review: never after rating, only from a few
/// sessions and levels in, and then at most every few days; the ask starts with DoYouLikePopup.
/// </summary>
public class RateUsManager : SingletonMonoBehaviour<RateUsManager> {
	public static readonly int minSessions = 3;
	public static readonly int minLevel = 8;
	public static readonly double daysBetweenAsks = 3;

	bool rated {
		get { return Prefs.GetInt("RateUsRated", 0) == 1; }
		set { Prefs.SetInt("RateUsRated", value ? 1 : 0); }
	}

	/// <summary>
	/// Stored as tick strings; never asked reads as the earliest time.
	/// </summary>
	DateTime lastAsk {
		get { return new DateTime(long.Parse(Prefs.GetString("RateUsLastAsk", "0"))); }
		set { Prefs.SetString("RateUsLastAsk", value.Ticks.ToString()); }
	}

	public bool ShouldShowRateUs() {
		if (rated) {
			return false;
		}
		if (ServerData.GetSessions() < minSessions) {
			return false;
		}
		if (LevelPersistence.GetInstance().lastUnlockedLevel < minLevel) {
			return false;
		}
		return (DateTime.Now - lastAsk).TotalDays >= daysBetweenAsks;
	}

	public void AskForReview() {
		lastAsk = DateTime.Now;
		DoYouLikePopup.GetInstance().Show();
	}

	/// <summary>
	/// Opens the game's store page; a player who went there is not asked again.
	/// </summary>
	public void GoToReview() {
		rated = true;
		Application.OpenURL("market://details?id=" + ServerData.GetInstance().bundleId);
	}
}
