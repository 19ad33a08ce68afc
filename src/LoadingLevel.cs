/// <summary>
/// Loading screen shown before the first levels while the level scene loads behind it;
/// LevelAsyncLoader hides it once the level is in.
/// </summary>
public class LoadingLevel : LoadingScreen<LoadingLevel> {
}
