using UnityEngine;

/// <summary>
/// Starts the TitleScreen scene, as LevelSelect starts the map's: loads the shared GUI views and
/// shows the title menu.
/// </summary>
public class TitleScreenLoader : MonoBehaviour
{
    void Start()
    {
        GUILoader.Load();
        TitleScreen.GetInstance().Show();
    }
}
