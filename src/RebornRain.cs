/*
 * Drives camera-relative rain. Each frame, Update computes two 0..1 ramps from
 * GameClock.IsRaining, one for droplets and one for splashes. It then tops the live lists up to
 * each ramp times its maximum count. Objects are rented from the pools and handed to RainDroplet
 * or RainSplash through Init, which passes this component along so they can come back through
 * ReturnDroplet or ReturnSplash. Losing the session, camera, rain-enabled map or living player
 * empties both lists at once. Only rain that ends while still allowed fades out gradually.
 */
using UnityEngine;
using System.Collections.Generic;

// Rain over the camera's view: pooled droplets and splashes that ramp in while it rains on a map
// that allows it, and fade back out once it stops.
//
// The droplet count ramps up over `rampSeconds` from when it starts raining and back down to 0
// once the rain ends. Splashes only start after `splashDelaySeconds` of rain and ramp on their
// own clock, which is why they are split off from the droplets rather than sharing one fade.
public class RebornRain : MonoBehaviour {
    [Header("Droplets")]
    public int maxDroplets = 480;
    public float fallSpeed = 20.0f;
    /// <summary>
    /// Added on top of the distance needed to cross the view and its margins, so each droplet's
    /// travel goes further than that.
    /// </summary>
    public float extraFallDistance = 10.0f;
    /// <summary>
    /// Percent of the half height and half width added beyond each view edge. With orthographicSize
    /// 5 this gives a vertical margin of 1.5.
    /// </summary>
    public float edgeMarginPercent = 30.0f;

    [Header("Splashes")]
    public int maxConcurrentSplashes = 30;
    // how long to keep raining before the first splash appears - the ground only starts to
    // look wet after a while, and a puddle the instant it starts is jarring
    public float splashDelaySeconds = 5.0f;
    public float splashFrameSeconds = 0.05f; // how long each splash frame stays before the next

    [Header("Both")]
    // ease-in-expo on the way up, a straight fade on the way down
    public float rampSeconds = 10.0f;

    // Droplets (streaks falling across the view, see RainDroplet) and splashes (where one lands,
    // see RainSplash) are pooled separately, because they animate and layer differently.
    private readonly List<GameObject> liveDroplets = new List<GameObject>();
    private readonly List<GameObject> liveSplashes = new List<GameObject>();
    private readonly List<GameObject> dropletPool = new List<GameObject>();
    private readonly List<GameObject> splashPool = new List<GameObject>();

    /// <summary>
    /// Normalised (2, -5), about (0.371, -0.928): a fall slanting to the right.
    /// </summary>
    private static readonly Vector2 FallDirection = new Vector2(2.0f, -5.0f).normalized;

    private Camera main;
    private MapConfig map;
    private float dropletT;     // 0..1, ramped up via EaseInExpo
    /// <summary>
    /// Splash counterpart of dropletT. It ramps on its own clock and only after splashDelaySeconds
    /// of rain.
    /// </summary>
    private float splashT;
    private float wetSeconds;   // how long it has been raining this cycle, for splashDelaySeconds
    private float dropletRiseSeconds, splashRiseSeconds; // clocked separately - see the update loop
    private bool resumeFill;    // rain was cut off; when it comes back, spread it along the fall at once
    private Transform rainsParent;

    // The droplets' current 0..1 fade, for anything that should fade in with the rain.
    public static float Intensity => instance != null ? instance.dropletT : 0f;

    private static RebornRain instance;

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void Bootstrap() {
        // Instance is not set here: AddComponent runs Awake, which sets it.
        if (FindFirstObjectByType<RebornRain>() != null) return;
        var rainCarrier = new GameObject("RebornRain");
        rainCarrier.AddComponent<RebornRain>();
        DontDestroyOnLoad(rainCarrier);
    }
    const int CatchUpBurst = 3; // more droplets missing than this and new ones start part-way down their fall
    const int DropletOrder = 1000;
    /// <summary>
    /// Droplets draw above most sprites. Splashes at -1 sit below sprites at the default order 0 in
    /// the same sorting layer, so they read as lying on the ground.
    /// </summary>
    const int SplashOrder = -1;

    private void Awake() {
        instance = this;

        var parent = new GameObject("Rains");
        // Every pooled object is parented under this child, so the whole pool persists with the
        // DontDestroyOnLoad carrier.
        parent.transform.SetParent(transform, false);
        rainsParent = parent.transform;
    }

    private void Update() {
        // no session, nothing to rain on
        if (!RebornSession.Active) {
            // Without a session everything resets, the rise clocks and wetSeconds included, so the
            // next rain starts its ramps from zero.
            ReturnAll(liveDroplets, dropletPool);
            ReturnAll(liveSplashes, splashPool);
            dropletT = splashT = wetSeconds = 0f;
            dropletRiseSeconds = splashRiseSeconds = 0f;
            return;
        }

        // A destroyed Unity object compares equal to null, so both references are fetched again
        // after a scene change.
        if (main == null)       main       = Camera.main;
        if (map  == null) map  = FindFirstObjectByType<MapConfig>();

        // no camera, no map that allows rain, or a dead player: clear it all, and refill at once
        // once rain is allowed again
        if (main == null || map == null || !map.CanRain || !Globals.alive) {
            // Unlike the no-session branch, this keeps wetSeconds and the rise clocks, so the
            // ramps pick up where they were. resumeFill makes the refill spread droplets along the
            // fall.
            ReturnAll(liveDroplets, dropletPool);
            ReturnAll(liveSplashes, splashPool);
            dropletT = splashT = 0f;
            resumeFill = true;
            return;
        }

        // The flag is consumed on the first allowed frame, whether or not it is raining then.
        bool resume = resumeFill;
        resumeFill = false;

        bool shouldBeRaining = GameClock.IsRaining;

        // already fully gone, and nothing said it should start - no point stepping the fade below
        if (!shouldBeRaining && dropletT <= 0f && splashT <= 0f) {
            wetSeconds = 0f;
            return;
        }

        // Linear fade-out per frame. With rampSeconds 10, a full fade takes 10 s, and a
        // rampSeconds of 0 or less empties it in one frame.
        var step = rampSeconds > 0f ? Time.deltaTime / rampSeconds : 1f;

        if (shouldBeRaining) {
            dropletRiseSeconds += Time.deltaTime;
            // With rampSeconds 10, after 5 s t = 0.5 gives 2^-5 ≈ 0.031, about 15 of 480 droplets.
            // After 9 s it gives 0.5, 240 droplets.
            dropletT = EaseInExpo(rampSeconds > 0f ? dropletRiseSeconds / rampSeconds : 1f);
        } else {
            dropletRiseSeconds = 0f;
            dropletT = Mathf.MoveTowards(dropletT, 0f, step);
        }

        wetSeconds = shouldBeRaining ? wetSeconds + Time.deltaTime : 0f;

        // With the defaults, round(splashT × 30) first reaches 1 once splashT ≥ 1/60. That happens
        // about 4.1 s into the splash ramp, so roughly 9.1 s after rain begins.
        if (shouldBeRaining && wetSeconds >= splashDelaySeconds) {
            splashRiseSeconds += Time.deltaTime;
            splashT = EaseInExpo(rampSeconds > 0f ? splashRiseSeconds / rampSeconds : 1f);
        } else {
            splashRiseSeconds = 0f;
            splashT = Mathf.MoveTowards(splashT, 0f, step);
        }

        // a big gap (coming back, or a jump in the fade) fills in spread along the fall,
        // not all lined up at the top.
        if (DropletSprite() != null) {
            // Counts only grow here. Live objects leave the lists only through ReturnDroplet,
            // ReturnSplash or ReturnAll.
            int dropletMax = Mathf.RoundToInt(dropletT * maxDroplets);
            // A gap larger than CatchUpBurst, such as a target of 240 with 10 live, places the
            // filler at random points up to 98% along the fall instead of all at the top edge.
            bool cameFromAbove = resume || dropletMax - liveDroplets.Count > CatchUpBurst;
            while (liveDroplets.Count < dropletMax)
                SpawnDroplet(cameFromAbove ? Random.Range(0f, 0.98f) : 0f);
        }

        int splashMax = Mathf.RoundToInt(splashT * maxConcurrentSplashes);
        while (liveSplashes.Count < splashMax)
            SpawnSplash();
    }

    /// <summary>
    /// Clamped exponential. Just above t = 0 it gives about 0.001, and t = 0.9 gives 0.5.
    /// </summary>
    private static float EaseInExpo(float t) {
        if (t <= 0f) return 0f;
        if (t >= 1f) return 1f;
        return Mathf.Pow(2f, 10f * (t - 1f));
    }

    /// <summary>
    /// Null entries are skipped rather than pooled. The live list is always left empty.
    /// </summary>
    private static void ReturnAll(List<GameObject> live, List<GameObject> pool) {
        for (int i = 0; i < live.Count; i++) {
            var go = live[i];
            if (go != null) { go.SetActive(false); pool.Add(go); }
        }
        live.Clear();
    }

    /// <summary>
    /// Deactivates one droplet and moves it from the live list to the pool. RentDroplet reuses it
    /// from there.
    /// </summary>
    public void ReturnDroplet(GameObject go) {
        go.SetActive(false);
        liveDroplets.Remove(go);
        dropletPool.Add(go);
    }

    public void ReturnSplash(GameObject go) {
        go.SetActive(false);
        liveSplashes.Remove(go);
        splashPool.Add(go);
    }

    // Starts above the view (plus a margin), wide enough that the slanted fall still covers the
    // whole view; `alreadyFallen` moves it that fraction of the way along its fall.
    private void SpawnDroplet(float alreadyFallen) {
        if (main == null || DropletSprite() == null) return;

        float height     = main.orthographicSize;
        float halfWidth  = height * main.aspect;
        float marginX    = halfWidth * edgeMarginPercent * 0.01f;
        float marginY    = height    * edgeMarginPercent * 0.01f;

        // The view height plus both margins, stretched along the slant. With size 5 and a 30%
        // margin: (5 + 1.5) × 2 / 0.928 + 10 ≈ 24.0, so travelX ≈ 8.9.
        float travel       = (height + marginY) * 2f / Mathf.Abs(FallDirection.y) + extraFallDistance;
        float travelX      = travel * FallDirection.x;
        // The range reaches further left by travelX, the sideways drift over the whole fall. This
        // lets droplets that start left of the view slant in across its left side.
        float unitVariance = Random.Range(-halfWidth - marginX - travelX, halfWidth + marginX);

        float startX = main.transform.position.x + unitVariance;
        float startY = main.transform.position.y + height + marginY;

        // The droplet is moved that far along its path and given only the remaining distance, so
        // it ends at the same point as one starting at the top.
        float progress = travel * Mathf.Clamp01(alreadyFallen);
        var from       = new Vector2(startX, startY) + FallDirection * progress;

        var go = RentDroplet();
        go.transform.position = new Vector3(from.x, from.y, 0f);
        go.GetComponent<RainDroplet>().Init(this, FallDirection, fallSpeed, travel - progress);
        go.SetActive(true);
        liveDroplets.Add(go);
    }

    private void SpawnSplash() {
        if (main == null) return;

        // landed anywhere in the current view, not just the edges - splashes appear wherever
        // droplets happen to hit the ground, not along a margin.
        float height    = main.orthographicSize;
        float halfWidth = height * main.aspect;
        float marginX   = halfWidth * edgeMarginPercent * 0.01f;
        float marginY   = height    * edgeMarginPercent * 0.01f;

        float x = main.transform.position.x + Random.Range(-halfWidth - marginX, halfWidth + marginX);
        float y = main.transform.position.y + Random.Range(-height    - marginY, height    + marginY);

        var go = RentSplash();
        go.transform.position = new Vector3(x, y, 0f);
        go.GetComponent<RainSplash>().Init(this, splashFrameSeconds);
        go.SetActive(true);
        liveSplashes.Add(go);
    }

    /// <summary>
    /// Pops from the end of the pool. A new object is created inactive under rainsParent, and its
    /// renderer and RainDroplet are added once, so reused objects keep them.
    /// </summary>
    private GameObject RentDroplet() {
        if (dropletPool.Count > 0) {
            int last = dropletPool.Count - 1;
            var reused = dropletPool[last];
            dropletPool.RemoveAt(last);
            return reused;
        }

        var go = new GameObject("Rain droplet");
        go.SetActive(false);
        go.transform.SetParent(rainsParent, false);
        var sr = go.AddComponent<SpriteRenderer>();
        sr.sprite = DropletSprite();
        sr.sortingOrder = DropletOrder;
        go.AddComponent<RainDroplet>();
        return go;
    }

    private GameObject RentSplash() {
        if (splashPool.Count > 0) {
            int last = splashPool.Count - 1;
            var reused = splashPool[last];
            splashPool.RemoveAt(last);
            return reused;
        }

        var go = new GameObject("Rain splash");
        go.SetActive(false);
        go.transform.SetParent(rainsParent, false);
        var sr = go.AddComponent<SpriteRenderer>();
        // Unlike droplets, no sprite is assigned here.
        sr.sortingOrder = SplashOrder;
        go.AddComponent<RainSplash>();
        return go;
    }

    // The droplet frame, looked up by name among the sprites under Resources/Weather/rain_droplet.
    private static Sprite dropletSprite;

    private static Sprite DropletSprite() {
        // Only a successful lookup is cached. If no sprite matches, every call repeats the load
        // and the warning.
        if (dropletSprite != null) return dropletSprite;

        foreach (var sprite in Resources.LoadAll<Sprite>("Weather/rain_droplet")) {
            if (sprite.name == "rain_droplet_0") { dropletSprite = sprite; break; }
        }

        if (dropletSprite == null)
            Debug.LogWarning("[RebornRain] no sprite named rain_droplet_0 under Resources/Weather/rain_droplet - rain will be invisible.");
        return dropletSprite;
    }
}
