/// <summary>
/// Carries the level chosen on the map into the level scene ("LevelLoader"), which reads it when
/// it builds the board.
/// </summary>
public static class LevelLoader {
	/// <summary>
	/// Set by LevelSelect before the scene loads; the first level until then.
	/// </summary>
	public static int levelToLoad = 1;
}
