/*
 * Shows the daily word as five letter sprites, full for collected letters and empty for the rest,
 * and reports where each letter sits on screen. GetInstance attaches the component to the scene
 * object Banner_Letters and caches it. Show runs Setup, which removes the whole banner when no
 * daily word is active and otherwise builds the five letter renderers once. UpdateLetters then
 * picks each sprite from the letter manager.
 */
using UnityEngine;

public class WordOfTheDayBanner : Menu {
    public static WordOfTheDayBanner instance;

    public static WordOfTheDayBanner GetInstance() {
        if(instance != null){
            return instance;
        }
        GameObject g = GameObject.Find( "Banner_Letters");
        if (g == null) {
            UnityEngine.Debug.LogError("menu not found!");
            return null;
        }
        instance = g.AddComponent<WordOfTheDayBanner>();
        return instance;
    }

    private bool setup;
    private SpriteRenderer[] letterRenderers;

    /// <summary>
    /// The active check comes before the setup guard, so the banner is destroyed on any Show after
    /// the daily word ends. Destroy takes effect at the end of the frame, so the rest of Show still
    /// runs.
    /// </summary>
    void Setup(){
        if(!DailyWordManager.IsActive()){
            Destroy(this.gameObject);
            return;
        }

        if(setup){
            return;
        }

        setup = true;

        letterRenderers = new SpriteRenderer[5];
        for(int i=0; i<letterRenderers.Length; i++){
            GameObject l = GameObject.Instantiate((GameObject) Resources.Load("Prefabs/Elements_Letter_Full"));
            // Slots are named Letter_01 to Letter_05; the single-digit suffix works only because
            // there are five.
            l.transform.parent = mapper.gameObjects["Letter_0"+(i+1).ToString()].transform;
            l.transform.localPosition = Vector3.zero;
            l.transform.localScale = Vector3.one;

            letterRenderers[i] = l.GetComponent<SpriteRenderer>();
        }
    }

    /// <summary>
    /// Returns early if Setup never built the renderers. Words longer than five letters would index
    /// past the five renderers.
    /// </summary>
    public void UpdateLetters(){
        string word = DailyWordManager.GetInstance().GetWord();

        if(letterRenderers == null){
            return;
        }
        for(int i=0; i<word.Length; i++){
            if(DailyWordManager.GetInstance().IsLetterCollected(i)){
                letterRenderers[i].sprite = SpritesLettersManager.GetInstance().GetFull(word[i]);
            }
            else{
                letterRenderers[i].sprite = SpritesLettersManager.GetInstance().GetEmpty(word[i]);
            }
        }
    }

    public override void Show ()
    {
        gameObject.SetActive(true);

        this.isHiding = false;

        Setup();

        UpdateLetters();

        base.Show ();
    }

    public override void Hide(){
        base.Hide ();
    }

    /// <summary>
    /// Index 0 maps to Letter_01, matching the slot order used by Setup.
    /// </summary>
    public Vector3 GetPositionOfLetter(int index){
        return mapper.gameObjects["Letter_0"+(index+1).ToString()].transform.position;
    }

    public Vector3 GetViewportPositionOfLetter(int index){
        return HUD.instance.uiCam.WorldToViewportPoint(GetPositionOfLetter(index));
    }
}
