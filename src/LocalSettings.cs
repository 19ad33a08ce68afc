/*
 * Lazily loads the Settings/LocalSettings JSON text from Resources and decodes it into a Hashtable
 * on the first GetSettings call; later calls return that same cached table.
 */
using UnityEngine;
using System.Collections;

public static class LocalSettings 
{
    static Hashtable settings;

    public static Hashtable GetSettings()
    {
        if(settings == null)
        {
            TextAsset settingsText = (TextAsset)Resources.Load("Settings/LocalSettings");
            settings = (Hashtable) MiniJSON.jsonDecode(settingsText.text);
        }

        return settings;
    }

}
