using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The player's progress, kept in Prefs: per level the best score and stars, the wins and the
/// failed attempts; the last unlocked and last played level; merged with the cloud copy of the
/// scores, whose keys ("level3", "stars3", "Count") friends read as well.
/// </summary>
public class LevelPersistence {
	private static LevelPersistence instance;

	/// <summary>
	/// Level files are TextAssets, addressed under Resources by path without this extension.
	/// </summary>
	public static readonly string levelExtension = ".txt";

	public static LevelPersistence GetInstance() {
		if (instance == null) {
			instance = new LevelPersistence();
		}
		return instance;
	}

	/// <summary>
	/// "Assets/Resources/L/7.txt" for folder "L" and level 7.
	/// </summary>
	public static string GetPathForLevel(string folder, int level) {
		return "Assets/Resources/" + folder + "/" + level + levelExtension;
	}

	static string ScoreKey(int level) { return "LevelScore" + level; }
	static string StarsKey(int level) { return "LevelStars" + level; }
	static string WinsKey(int level) { return "LevelWins" + level; }
	static string AttemptsKey(int level) { return "LevelAttempts" + level; }

	/// <summary>
	/// Highest level with anything recorded, so Clear and the cloud copy know where to stop.
	/// </summary>
	int maxRecordedLevel {
		get { return Prefs.GetInt("LevelMaxRecorded", 0); }
		set { Prefs.SetInt("LevelMaxRecorded", value); }
	}

	void Record(int level) {
		if (level > maxRecordedLevel) {
			maxRecordedLevel = level;
		}
	}

	/// <summary>
	/// The first level is always open.
	/// </summary>
	public int lastUnlockedLevel {
		get { return Mathf.Max(1, Prefs.GetInt("LastUnlockedLevel", 1)); }
		private set { Prefs.SetInt("LastUnlockedLevel", value); }
	}

	public int lastPlayedLevel {
		get { return Prefs.GetInt("LastPlayedLevel", lastUnlockedLevel); }
		set { Prefs.SetInt("LastPlayedLevel", value); }
	}

	/// <summary>
	/// Levels completed so far, reported with the metrics.
	/// </summary>
	public int progression {
		get { return lastUnlockedLevel - 1; }
	}

	/// <summary>
	/// Developer switch that opens every level without changing the progress.
	/// </summary>
	public bool unlockAll {
		get { return Prefs.GetInt("UnlockAll", 0) == 1; }
		set { Prefs.SetInt("UnlockAll", value ? 1 : 0); }
	}

	public bool IsLocked(int level) {
		return !unlockAll && level > lastUnlockedLevel;
	}

	public int GetScore(int level) {
		return Prefs.GetInt(ScoreKey(level), 0);
	}

	public int GetStars(int level) {
		return Prefs.GetInt(StarsKey(level), 0);
	}

	public int GetWins(int level) {
		return Prefs.GetInt(WinsKey(level), 0);
	}

	public int Attempts(int level) {
		return Prefs.GetInt(AttemptsKey(level), 0);
	}

	public void AddAttempt(int level) {
		Prefs.SetInt(AttemptsKey(level), Attempts(level) + 1);
		Record(level);
	}

	public void ResetAttempts(int level) {
		Prefs.DeleteKey(AttemptsKey(level));
	}

	/// <summary>
	/// A lost or abandoned try counts as an attempt.
	/// </summary>
	public void SetFail(int level) {
		AddAttempt(level);
		lastPlayedLevel = level;
	}

	/// <summary>
	/// A won level keeps its best score and stars and opens the next level.
	/// </summary>
	public void SetWin(int level, int score, int stars) {
		Prefs.SetInt(WinsKey(level), GetWins(level) + 1);
		Prefs.SetInt(ScoreKey(level), Mathf.Max(score, GetScore(level)));
		Prefs.SetInt(StarsKey(level), Mathf.Max(stars, GetStars(level)));
		lastPlayedLevel = level;
		if (level + 1 > lastUnlockedLevel) {
			lastUnlockedLevel = level + 1;
		}
		Record(level + 1);
	}

	public void Clear() {
		for (int level = 1; level <= maxRecordedLevel; level++) {
			Prefs.DeleteKey(ScoreKey(level));
			Prefs.DeleteKey(StarsKey(level));
			Prefs.DeleteKey(WinsKey(level));
			Prefs.DeleteKey(AttemptsKey(level));
		}
		Prefs.DeleteKey("LevelMaxRecorded");
		Prefs.DeleteKey("LastUnlockedLevel");
		Prefs.DeleteKey("LastPlayedLevel");
		Prefs.DeleteKey("UnlockAll");
	}

	/// <summary>
	/// The cloud copy: "level{n}" best score and "stars{n}" stars of each scored level, and
	/// "Count", the last unlocked level.
	/// </summary>
	public IDictionary<string, object> GetScoresDictionary() {
		Dictionary<string, object> scores = new Dictionary<string, object>();
		for (int level = 1; level <= maxRecordedLevel; level++) {
			if (GetScore(level) > 0) {
				scores["level" + level] = GetScore(level);
				scores["stars" + level] = GetStars(level);
			}
		}
		scores["Count"] = lastUnlockedLevel;
		return scores;
	}

	/// <summary>
	/// Keeps the better of the local and the cloud value of each entry, so progress made on
	/// either side survives; other keys of the record are ignored.
	/// </summary>
	public void UpdateDataFromCloudScores(IDictionary<string, object> scores) {
		if (scores == null) {
			return;
		}
		foreach (KeyValuePair<string, object> kv in scores) {
			int level;
			if (kv.Key == "Count") {
				int value = (int)UVUtil.ToLong(kv.Value);
				if (value > lastUnlockedLevel) {
					lastUnlockedLevel = value;
					Record(value);
				}
			} else if (kv.Key.StartsWith("level") && int.TryParse(kv.Key.Substring("level".Length), out level)) {
				Prefs.SetInt(ScoreKey(level), Mathf.Max((int)UVUtil.ToLong(kv.Value), GetScore(level)));
				Record(level);
			} else if (kv.Key.StartsWith("stars") && int.TryParse(kv.Key.Substring("stars".Length), out level)) {
				Prefs.SetInt(StarsKey(level), Mathf.Max((int)UVUtil.ToLong(kv.Value), GetStars(level)));
				Record(level);
			}
		}
	}
}
