/*
 * Stays alive across scenes, starts loading LevelLoader after one second but holds activation
 * until three seconds after start, then, once that scene has loaded, hides the loading screen at
 * 3.5 seconds and destroys itself 1.3 seconds later.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LevelAsyncLoader : MonoBehaviour
{
    void Awake()
    {
        DontDestroyOnLoad(gameObject);
        StartCoroutine(Load());
        SceneManager.sceneLoaded += OnLevelLoaded;
    }

    float startTime;

    IEnumerator Load()
    {
        startTime = Time.time;
        yield return new WaitForSeconds(1.0f);
        var loading = SceneManager.LoadSceneAsync("LevelLoader");
        loading.allowSceneActivation = false;
        while (Time.time - startTime < 3f)
        {
            yield return true;
        }

        loading.allowSceneActivation = true;
    }

    void OnLevelLoaded(Scene scene, LoadSceneMode mode)
    {
        if (scene.name == "LevelLoader")
        {
            StartCoroutine(GoOut());
        }
    }

    IEnumerator GoOut()
    {
        while (Time.time - startTime < 3.5f)
        {
            yield return true;
        }

        LoadingLevel.instance.Hide();
        yield return new WaitForSeconds(1.3f);
        // Unsubscribes before destruction so the handler doesn't outlive the object.
        SceneManager.sceneLoaded -= OnLevelLoaded;
        Destroy(gameObject);
    }
}
