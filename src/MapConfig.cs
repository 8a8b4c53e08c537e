using System.Collections;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering.Universal;
using UnityEngine.Tilemaps;
using UnityEngine.U2D;

public class MapConfig : MonoBehaviour {
    // How bright an outdoor map is at night.
    const float OutdoorNight = 0.28f;
    // Full light by day.
    const float OutdoorDay = 1f;

    // Whether this map darkens at night, carries the sun's flare and shows
    // the light on the water: every kind of map but an Interior.
    public bool DarkensAtNight => kind != MapKind.Interior;
    /// <summary>
    /// Any new MapKind that is not Interior darkens and gets the flare automatically.
    /// </summary>
    public bool HasSunFlare => kind != MapKind.Interior;
    // Rain, fireflies and leaves are outdoor phenomena - never on an Interior
    // whatever its flag says.
    public bool CanRain => kind != MapKind.Interior && enableRain;
    public bool CanFireflies => kind != MapKind.Interior && enableFireflies;
    public bool CanLeaves => kind != MapKind.Interior && enableLeaves;

    // Outside and City always use the one sky; only an Interior uses its own values.
    public float NightLightUsed => kind != MapKind.Interior ? OutdoorNight : nightLight;
    public float DayLightUsed => kind != MapKind.Interior ? OutdoorDay : dayLight;

    public enum MapKind
    {
        Outside,   // darkens at night; plays the night music instead
        City,      // darkens at night; keeps whatever is playing - a busy town shouldn't fall silent at eight
        Interior   // never darkens; keeps whatever is playing
    }

    [Tooltip("Outside = darkens at night and swaps to night.ogg.\nCity = darkens at night, keeps its own music.\nInterior = never darkens, keeps its own music.")]
    public MapKind kind = MapKind.City;

    [Tooltip("Rain showers on this map. Never happens on an Interior whatever this says.")]
    public bool enableRain = true;
    [Tooltip("Fireflies after dark on this map.")]
    public bool enableFireflies = true;
    [Tooltip("Leaves blowing past in the daytime on this map.")]
    public bool enableLeaves = true;

    [Tooltip("INTERIOR MAPS ONLY - ignored on Outside and City, which always use the one sky.\n\nHow bright this room is at NIGHT. A lit inn 0.7, a cavern the same as Day so it never changes.")]
    public float nightLight = 0.7f;

    [Tooltip("INTERIOR MAPS ONLY - ignored on Outside and City.\n\nHow bright this room is at NOON. A lit inn 0.8. Set it EQUAL to Night Light for a place the sun never reaches - a cave, a basement - and the cycle stops affecting it.")]
    public float dayLight = 0.8f;

    [Header("Camera boundaries")]
    [Tooltip("Bottom-left corner of the area the camera stays inside, in tiles.\n\nKeep both at 0 to fall back to the automatic boundaries calculator.")]
    public Vector2Int cameraMin = Vector2Int.zero;
    [Tooltip("Top-right corner. Keep both at 0 to fall back to the automatic calculator.")]
    public Vector2Int cameraMax = Vector2Int.zero;

    
    // This map's music, assigned in the Inspector.
    public AudioClip bgm;

    /// <summary>
    /// Needs max strictly above min on both axes; the default all-zero pair fails, so the floor
    /// bounds are used.
    /// </summary>
    public bool HasCameraBounds => cameraMax.x > cameraMin.x && cameraMax.y > cameraMin.y;

    public static MapConfig Current;


    // ---- Bounds, as the Scene view sees them ----
    //
    // A WIREFRAME ONLY, drawn by OnDrawGizmos in the editor: the floor
    // tilemap's bounds in white and the camera area in cyan.
    /// <summary>The floor's bounds, or the box set by cameraMin and cameraMax.</summary>
    public Bounds CameraArea (Bounds floor)
    {
        if (!HasCameraBounds) return floor;
        Bounds area = new Bounds();
        area.SetMinMax(new Vector3(cameraMin.x, cameraMin.y, 0),
                       new Vector3(cameraMax.x, cameraMax.y, 0));
        return area;
    }

    private void OnDrawGizmos ()
    {
        GameObject floor = GameObject.Find("Map/Grid/Floor");
        if (floor == null) return;
        Tilemap tm = floor.GetComponent<Tilemap>();
        if (tm == null) return;

        Bounds b = tm.localBounds; // localBounds is already grid-local, which is what we want
        Gizmos.color = new Color(1f, 1f, 1f, 0.35f);
        Gizmos.DrawWireCube(b.center, new Vector3(b.size.x, b.size.y, 0));

        if (!HasCameraBounds) return;
        Bounds cb = CameraArea(b);
        Gizmos.color = Color.cyan;
        Gizmos.DrawWireCube(cb.center, new Vector3(cb.size.x, cb.size.y, 0));
    }
    public bool safeZone = false;
    public static bool SafeZone = true;
    private void Awake()
    {
        WaterZone.Off();
    }
    void Start() {
        // Start replaces Current, so the last map to start is the one other code sees.
        Current = this;
        SafeZone = true;
        Globals.canChat = true;
        StartCoroutine(RunMapConfig());
    }
    IEnumerator RunMapConfig() {
        if (Globals.characterFirstLoad == false) {
            GameObject.Find("/Player").transform.position = new Vector3(Globals.g_pos_x, Globals.g_pos_y, 0);
            Globals.characterFirstLoad = true;
        } else {
            GameObject.Find("/Player").transform.position = new Vector3(Globals.g_pos_x_save, Globals.g_pos_y_save, 0);
            Movement.player_anim_direction = Globals.g_pos_dir_save;
        }
        TextMeshProUGUI tmp = GameObject.Find("/Player/PlayerName/Text").GetComponent<TextMeshProUGUI>();
        TextStyle.Apply(tmp, "Fonts & Materials/PlayerName");
        tmp.SetText(Globals.nickname);
        Loading.close = true;
        
		// Only builds a player if none exists; a player carried over from the previous scene is
		// left to UpdateNightMusic.
		MusicPlayer.Ensure(WantedClip());
        yield return null;
    }

    /// <summary>What should be playing here RIGHT NOW. One Outside map, and
    /// that is the night track - every other map either wants its own clip or
    /// doesn't care.</summary>
    AudioClip WantedClip ()
    {
        // If the night clip fails to load, NightClip is null and the day bgm plays at night too.
        if (kind == MapKind.Outside && !GameClock.IsDay && NightClip != null)
            return NightClip;
        return bgm;
    }

    AudioClip nightClip;
    AudioClip NightClip =>
        nightClip != null ? nightClip : (nightClip = Resources.Load<AudioClip>("Musics/night"));

    /// <summary>Watches the clock rather than asking to be told.</summary>
    void UpdateNightMusic ()
    {
        // Leave the music alone while the player isn't alive.
        if (!Globals.alive) return;
        var player = MusicPlayer.Instance;
        if (player == null) return;
        AudioClip wanted = WantedClip();
        if (wanted == null || player.CurrentClip == wanted) return;
        // Off the Outside map only the night track is replaced; any other
        // music keeps playing.
        if (kind != MapKind.Outside && player.CurrentClip != NightClip) return;
        // Outdoors the change follows the sunset or sunrise and is slow; elsewhere only a leftover
        // is replaced, so it is quick.
        float secs = kind == MapKind.Outside ? MusicPlayer.CrossfadeSeconds : MusicPlayer.QuickFadeSeconds;
        MusicPlayer.Play(wanted, secs);
    }

    int autosave;
    void FixedUpdate () {
        UpdateNightMusic();
        // Counts fixed ticks: the load request goes at tick 6, the save at 12. After reset the
        // counter restarts at 1, so later saves come every 12 ticks.
        if (autosave == 6 && Globals.netVersion == 1)
			CharacterData.loadPlayers = true;
        // Every 12 ticks, store where the player is and ask for a save.
		if (autosave >= 12) {
			Globals.g_pos_x = GameObject.Find("/Player").transform.position.x;
			Globals.g_pos_y = GameObject.Find("/Player").transform.position.y;
			Globals.g_pos_dir = Movement.player_anim_direction;
			// Keeps the scene path relative to the World folder without the extension, for example
			// Assets/Scenes/World/Town.unity gives Town.
			Globals.g_map = SceneManager.GetActiveScene().path.Replace("Assets/Scenes/World/", "").Replace(".unity", "");
            if (Globals.netVersion == 1)
				CharacterData.save = true;
			autosave = 0;
		}
        autosave++;
    }
}
