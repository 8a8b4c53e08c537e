/*
 * Reacts to the player's alive state by polling Globals.alive and acting only on transitions. On
 * death it swaps every tilemap, and every sprite under "prop"-tagged objects, to one shared
 * greyscale material. It also dims this character, mutes the area music through MusicPlayer and
 * starts a looping sad clip. On revival it restores the cached materials and the alpha, destroys
 * the sad-music object, fades the music back and plays a sound. The Grey material is built once
 * and is also used by GreyWhenDead.
 */
using UnityEngine;

// What the player sees while dead: the map goes greyscale, his body turns
// translucent and a sad theme plays.

public class Death : MonoBehaviour
{
    private UnityEngine.SpriteRenderer[] parts;
    private SpriteFlash flash;

    private const float DeadAlpha = 0.6f;

    // The sad theme, played on a hidden AudioSource of this script's own.
    private static UnityEngine.AudioSource sadMusic;

    // How long the area music takes to fade.
    private const float MuteSeconds = 0.6f;
    private bool wasDead;

    private void Start()
    {
        parts = GetComponentsInChildren<UnityEngine.SpriteRenderer>(true);
        flash = GetComponent<SpriteFlash>();

        // Standing up already dead (loaded with no HP) gets the feedback too.
        wasDead = !Globals.alive;
        // Start syncs straight to the current state. Muting with a zero duration avoids an audible
        // fade when the character loads already dead.
        SetMood(wasDead);
        SetAlpha(wasDead ? DeadAlpha : 1f);
        if (wasDead)
        {
            MusicPlayer.SetMaster(0f, 0f);
        }
    }

    private void Update()
    {
        bool dead = !Globals.alive;
        if (dead == wasDead)
        {
            return;
        }

        wasDead = dead;
        SetMood(dead);
        SetAlpha(dead ? DeadAlpha : 1f);
        MusicPlayer.SetMaster(dead ? 0f : 1f, MuteSeconds);
        if (!dead)
        {
            Sfx.Play(gameObject, "absorb2", 1f);
        }
    }

    /// <summary>
    /// Starts far in the past so the first Revive call is never throttled.
    /// </summary>
    private static float askedAt = -99f;

    // Asks for a revive while dead, at most once a second.
    public static void Revive()
    {
        if (Globals.alive) return;
        // Calls within one second of the last accepted one are dropped. For example, if a revive
        // was asked at 10.0 s, a call at 10.7 s is ignored.
        if (UnityEngine.Time.time - askedAt < 1f) return;
        askedAt = UnityEngine.Time.time;
        Inventory.Revive();
        Dialog.Show(new string[] { "Vous avez ressuscité !" });
    }

    private void SetMood(bool dead)
    {
        GreyTilemaps(dead);
        if (dead)
        {
            StartSadMusic();
        }
        else
        {
            StopSadMusic();
        }
    }

    public static Material Grey
    {
        get
        {
            if (greyMat != null)
            {
                return greyMat;
            }
            // While the shader is missing, greyMat stays null, so every access retries the load
            // and logs the error again.
            Shader shader = UnityEngine.Resources.Load<Shader>("Shaders/Greyscale");
            if (shader == null)
            {
                UnityEngine.Debug.LogError("[Death] Resources/Shaders/Greyscale not found.");
                return null;
            }
            greyMat = new Material(shader);
            return greyMat;
        }
    }

    // Swaps the tilemaps and tagged props to the greyscale material and back.
    // Skipped while the shader is missing.
    private void GreyTilemaps(bool grey)
    {
        // Renderers and their materials are captured on first use only, so objects that appear
        // later never go grey.
        if (mapRenderers == null)
        {
            CacheMapRenderers();
        }
        if (grey && Grey == null)
        {
            return;
        }
        for (int i = 0; i < mapRenderers.Length; i++)
        {
            if (mapRenderers[i] == null)
            {
                continue;
            }
            // Restoring writes back the materials recorded at capture time. sharedMaterial is
            // used, so every greyed renderer shares the single grey material.
            mapRenderers[i].sharedMaterial = grey ? greyMat : originalMats[i];
        }
    }

    private Renderer[] mapRenderers;
    private Material[] originalMats;

    private const string PropTag = "prop";

    private void CacheMapRenderers()
    {
        System.Collections.Generic.List<Renderer> list = new System.Collections.Generic.List<Renderer>();
        foreach (UnityEngine.Tilemaps.TilemapRenderer r in
            UnityEngine.Object.FindObjectsByType<UnityEngine.Tilemaps.TilemapRenderer>(UnityEngine.FindObjectsSortMode.None))
        {
            list.Add(r);
        }

        try
        {
            // FindGameObjectsWithTag throws UnityException when the tag is not defined, and the
            // catch below turns that into a warning.
            foreach (UnityEngine.GameObject prop in UnityEngine.GameObject.FindGameObjectsWithTag(PropTag))
            {
                foreach (UnityEngine.SpriteRenderer sr
                    in prop.GetComponentsInChildren<UnityEngine.SpriteRenderer>(true))
                {
                    list.Add(sr);
                }
            }
        }
        catch (UnityEngine.UnityException)
        {
            // No "prop" tag defined: the maps alone still go grey.
            UnityEngine.Debug.LogWarning("[Death] no 'prop' tag defined - doors and other "
                + "scenery will stay in colour while dead.");
        }

        mapRenderers = list.ToArray();

        originalMats = new Material[mapRenderers.Length];
        for (int i = 0; i < mapRenderers.Length; i++)
        {
            originalMats[i] = mapRenderers[i].sharedMaterial;
        }
    }

    private void SetAlpha(float a)
    {
        // When a SpriteFlash is present, the alpha goes through its base alpha and the renderer
        // colours are left alone.
        if (flash != null)
        {
            flash.SetBaseAlpha(a);
            return;
        }

        if (parts == null) return;

        foreach (UnityEngine.SpriteRenderer sr in parts)
        {
            if (sr == null) continue;
            UnityEngine.Color c = sr.color;
            c.a = a;
            sr.color = c;
        }
    }

    // Played on its own looping AudioSource, kept across scenes.
    private static void StartSadMusic()
    {
        // Calling this again while the clip is already playing does nothing, so repeated death
        // transitions don't restart it.
        if (sadMusic != null && sadMusic.isPlaying)
        {
            return;
        }

        if (sadMusic == null)
        {
            UnityEngine.AudioClip clip = UnityEngine.Resources.Load<UnityEngine.AudioClip>("Musics/sad");
            if (clip == null)
            {
                UnityEngine.Debug.LogWarning("[Death] no clip at Resources/Musics/sad");
                return;
            }
            UnityEngine.GameObject muse = new UnityEngine.GameObject("DeathMusic");
            UnityEngine.Object.DontDestroyOnLoad(muse);
            sadMusic = muse.AddComponent<UnityEngine.AudioSource>();
            sadMusic.clip = clip;
            sadMusic.loop = true;
            sadMusic.playOnAwake = false;
        }

        sadMusic.Play();
    }

    private static void StopSadMusic()
    {
        if (sadMusic == null)
        {
            return;
        }
        // The whole object is destroyed, so the next death reloads the clip and builds a new
        // source.
        UnityEngine.Object.Destroy(sadMusic.gameObject);
        sadMusic = null;
    }

    private static Material greyMat;
}
