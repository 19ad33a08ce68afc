using UnityEngine;

/// <summary>
/// The letter sprites of the word of the day: a full and an empty sprite per letter A-Z, assigned
/// in the scene or loaded from Resources/Sprites/Letters ("Full_A", "Empty_A"); where that art is
/// missing, a blank sprite of the same name stands in.
/// </summary>
public class SpritesLettersManager : SingletonMonoBehaviour<SpritesLettersManager>
{
    public Sprite[] fullLetters = new Sprite[26];
    public Sprite[] emptyLetters = new Sprite[26];

    public Sprite GetFull(char letter)
    {
        return Get(fullLetters, "Full_", letter);
    }

    public Sprite GetEmpty(char letter)
    {
        return Get(emptyLetters, "Empty_", letter);
    }

    static Sprite Get(Sprite[] sprites, string prefix, char letter)
    {
        int index = char.ToUpper(letter) - 'A';
        if (index < 0 || index >= sprites.Length) return null;
        if (sprites[index] == null) sprites[index] = Resources.Load<Sprite>("Sprites/Letters/" + prefix + char.ToUpper(letter)) ?? Blank(prefix + char.ToUpper(letter));
        return sprites[index];
    }

    static Sprite Blank(string name)
    {
        Sprite sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f), 100f);
        sprite.name = name;
        return sprite;
    }
}
