using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the game's sounds through a few AudioSources kept across scenes: one looping music source
/// and a ring of effect sources. A sound is found by name among the assigned clips, or loaded from
/// Resources/Sounds; a missing clip plays silence. Mute comes from the "Mute" pref.
/// </summary>
public class AudioManager : MonoBehaviour
{
    public static AudioManager instance;

    /// <summary>Clips named after the SoundEvent (or other key) they play.</summary>
    public AudioClip[] clips;

    const int EFFECT_SOURCES = 8;
    /// <summary>Landing and elimination sounds of one cascade are played once per this interval.</summary>
    const float REPEAT_INTERVAL = 0.05f;

    AudioSource music;
    AudioSource[] effects;
    int nextEffect;
    string currentMusic;
    float lastLand = -1f;
    float lastEliminate = -1f;
    readonly Dictionary<string, AudioClip> clipCache = new Dictionary<string, AudioClip>();

    void Awake()
    {
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);

        music = gameObject.AddComponent<AudioSource>();
        music.loop = true;
        effects = new AudioSource[EFFECT_SOURCES];
        for (int i = 0; i < EFFECT_SOURCES; i++)
        {
            effects[i] = gameObject.AddComponent<AudioSource>();
        }
        if (clips != null)
        {
            foreach (AudioClip clip in clips)
            {
                if (clip != null) clipCache[clip.name] = clip;
            }
        }
        SetMute(Prefs.GetInt("Mute", 0) == 1);
    }

    public void Play(SoundEvent soundEvent, float pitch = 1f)
    {
        // The two music events loop on the music source; starting the tune already playing does
        // not restart it.
        if (soundEvent == SoundEvent.MainMenuMusic || soundEvent == SoundEvent.MapMusic)
        {
            PlayMusic(soundEvent.ToString());
            return;
        }
        PlayClip(soundEvent.ToString(), null, pitch);
    }

    public void PlayDelay(float delay, SoundEvent soundEvent, float pitch = 1f)
    {
        StartCoroutine(DoPlayDelay(delay, soundEvent, pitch));
    }

    IEnumerator DoPlayDelay(float delay, SoundEvent soundEvent, float pitch)
    {
        yield return new WaitForSeconds(delay);
        Play(soundEvent, pitch);
    }

    /// <summary>A button's own clip ("Button_Play") if there is one, else the common click.</summary>
    public void ButtonClick(string buttonName)
    {
        PlayClip(buttonName, "ButtonClick", 1f);
    }

    public void PanelIn(string panelName)
    {
        PlayClip(panelName + "_In", SoundEvent.PanelIn.ToString(), 1f);
    }

    public void PanelOut(string panelName)
    {
        PlayClip(panelName + "_Out", "PanelOut", 1f);
    }

    /// <summary>
    /// The pop of a piece going away, per block type; pieces cleared together share one sound.
    /// </summary>
    public void Eliminate(BlockType blockType, CellActionType action)
    {
        if (Time.time - lastEliminate < REPEAT_INTERVAL) return;
        lastEliminate = Time.time;
        // Pieces taken by a line, bomb or super candy are lower, so the special's own sound leads.
        float pitch = action == CellActionType.ExplodeFromLine || action == CellActionType.ExplodeFromBomb ||
                      action == CellActionType.ExplodeFromSuperCandy ? 0.8f : Random.Range(0.9f, 1.1f);
        PlayClip("Eliminate" + blockType, "Eliminate", pitch);
    }

    /// <summary>The tap of a piece landing after a fall; a column landing together taps once.</summary>
    public void Land(CellDescriptor descriptor)
    {
        if (Time.time - lastLand < REPEAT_INTERVAL) return;
        lastLand = Time.time;
        PlayClip("Land" + descriptor.blockType, "Land", Random.Range(0.95f, 1.05f));
    }

    public void SetMute(bool mute)
    {
        if (music == null) return;
        music.mute = mute;
        foreach (AudioSource source in effects)
        {
            source.mute = mute;
        }
    }

    void PlayMusic(string key)
    {
        if (currentMusic == key) return;
        currentMusic = key;
        music.Stop();
        music.clip = GetClip(key);
        music.Play();
    }

    void PlayClip(string key, string fallback, float pitch)
    {
        if (effects == null) return;
        AudioClip clip = GetClip(key);
        if (clip == null && fallback != null) clip = GetClip(fallback);
        AudioSource source = effects[nextEffect];
        nextEffect = (nextEffect + 1) % effects.Length;
        source.clip = clip;
        source.pitch = pitch;
        source.Play();
    }

    AudioClip GetClip(string key)
    {
        AudioClip clip;
        if (!clipCache.TryGetValue(key, out clip))
        {
            clip = Resources.Load<AudioClip>("Sounds/" + key);
            clipCache[key] = clip;
        }
        return clip;
    }

    void OnDestroy()
    {
        if (instance == this) instance = null;
    }
}
