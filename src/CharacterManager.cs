/*
 * Keeps the list of character prefabs in a singleton that survives scene loads. It stores the
 * selected index in PlayerPrefs, so the choice lasts across sessions. The index reads as 0 when
 * nothing has been saved.
 */
using UnityEngine;

public class CharacterManager : MonoBehaviour
{
    public GameObject[] characters;

    public static readonly string Selected_Character_Key = "ONEFALL_CURRENT_CHARACTER";
    public int SelectedIndex
    {
        get
        {
            return PlayerPrefs.GetInt(Selected_Character_Key, 0);
        }
        set
        {   
            PlayerPrefs.SetInt(Selected_Character_Key, value);
            // Each set is written to disk at once.
            PlayerPrefs.Save();
        }
    }

    public static CharacterManager Instance { get; private set; }

    private void Awake()
    {
        // Later copies destroy themselves, so the first instance and its array stay in use.
        if (Instance)
        {
            DestroyImmediate(gameObject);
        }
        else
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
    }
}
