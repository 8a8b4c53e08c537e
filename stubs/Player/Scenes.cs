// Stands in for the game's Unity scene files (Assets/Scenes/**.unity): each scene is a builder that
// lays out the objects, components and fields the scripts expect, registered with the engine.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
using TMPro;

public static class Scenes
{
    public const string Title = "Scenes/Reborn/Title";
    public const string CharacterSelect = "Scenes/Reborn/CharacterSelect";
    public const string CharacterCreation = "Scenes/Reborn/CharacterCreation";
    public const string Town = "Scenes/World/Town";
    public const string Inn = "Scenes/World/Inn";
    public const string WaitingRoom = "Scenes/World/WaitingRoom";

    /// <summary>Where the innkeeper of the town sends the player in the inn.</summary>
    public static readonly Vector2 InnArrival = new Vector2(6f, 2.5f);

    public static void RegisterAll()
    {
        Engine.RegisterScene(Title, () => { Screen<RebornTitle>("Title"); });
        Engine.RegisterScene(CharacterSelect, () => { Screen<RebornCharacterSelect>("CharacterSelect"); });
        Engine.RegisterScene(CharacterCreation, () => { Screen<RebornCharacterCreation>("CharacterCreation"); });
        Engine.RegisterScene(Town, BuildTown);
        Engine.RegisterScene(Inn, BuildInn);
        Engine.RegisterScene(WaitingRoom, BuildWaitingRoom);
    }

    // ---- building blocks -------------------------------------------------------------------
    // Roots are made inactive and switched on together at the end, so every component's fields are
    // set before its Awake, as when Unity loads a scene file.

    static readonly List<GameObject> roots = new List<GameObject>();
    static readonly Dictionary<string, Tile> tiles = new Dictionary<string, Tile>();

    static GameObject Root(string name, float x = 0f, float y = 0f)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        go.transform.position = new Vector3(x, y, 0f);
        roots.Add(go);
        return go;
    }

    static void Finish()
    {
        foreach (var go in roots) go.SetActive(true);
        roots.Clear();
    }

    static GameObject Child(GameObject parent, string name, float x = 0f, float y = 0f, bool rect = false)
    {
        var go = rect ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        go.transform.localPosition = new Vector3(x, y, 0f);
        return go;
    }

    static SpriteRenderer Art(GameObject go, string sheet, int order, int cell = -1)
    {
        var r = go.AddComponent<SpriteRenderer>();
        var all = Resources.LoadAll<Sprite>(sheet);
        if (all.Length > 0) r.sprite = all[cell >= 0 && cell < all.Length ? cell : 0];
        r.sortingOrder = order;
        return r;
    }

    static BoxCollider2D Box(GameObject go, float w, float h, float ox = 0f, float oy = 0f, bool trigger = false)
    {
        var c = go.AddComponent<BoxCollider2D>();
        c.size = new Vector2(w, h);
        c.offset = new Vector2(ox, oy);
        c.isTrigger = trigger;
        return c;
    }

    static Light2D Lamp(GameObject go, Light2D.LightType type, float intensity, Color colour)
    {
        var l = go.AddComponent<Light2D>();
        l.lightType = type;
        l.intensity = intensity;
        l.color = colour;
        return l;
    }

    static int Layer(string name) => LayerMask.NameToLayer(name);

    static void Screen<T>(string name) where T : MonoBehaviour
    {
        Root(name).AddComponent<T>();
        Root("EventSystem").AddComponent<EventSystem>().gameObject.AddComponent<InputSystemUIInputModule>();
        Finish();
    }

    // ---- what every map holds ----------------------------------------------------------------

    /// <summary>The map's config, floor (x0..x0+w, y0..y0+h, one tile per unit, named by
    /// `tile`) and a solid wall along each edge.</summary>
    static GameObject Map(MapConfig.MapKind kind, bool rain, string music, int x0, int y0, int w, int h, Func<int, int, string> tile)
    {
        var config = Root("MapConfig").AddComponent<MapConfig>();
        config.kind = kind;
        config.enableRain = rain;
        config.bgm = Resources.Load<AudioClip>(music);

        var map = Root("Map");
        var grid = Child(map, "Grid");
        grid.AddComponent<Grid>();
        var floor = Child(grid, "Floor");
        var tm = floor.AddComponent<Tilemap>();
        floor.AddComponent<TilemapRenderer>();
        for (int x = x0; x < x0 + w; x++)
            for (int y = y0; y < y0 + h; y++)
                tm.SetTile(new Vector3Int(x, y, 0), TileNamed(tile(x, y)));

        var walls = Child(map, "Walls");
        float cx = x0 + w / 2f, cy = y0 + h / 2f;
        Box(Child(walls, "North", cx, y0 + h + 0.5f), w + 2, 1);
        Box(Child(walls, "South", cx, y0 - 0.5f), w + 2, 1);
        Box(Child(walls, "West", x0 - 0.5f, cy), 1, h + 2);
        Box(Child(walls, "East", x0 + w + 0.5f, cy), 1, h + 2);
        return map;
    }

    static Tile TileNamed(string name)
    {
        if (!tiles.TryGetValue(name, out var t) || t == null)
        {
            t = ScriptableObject.CreateInstance<Tile>();
            t.name = name;
            tiles[name] = t;
        }
        return t;
    }

    /// <summary>The local player: Movement's root object, drawn in parts like a remote one.</summary>
    static GameObject Player(float x, float y)
    {
        var p = Root("Player", x, y);
        p.AddComponent<SortingGroup>().sortingOrder = 4;
        var rb = p.AddComponent<Rigidbody2D>();
        rb.bodyType = RigidbodyType2D.Kinematic;
        rb.sleepMode = RigidbodySleepMode2D.NeverSleep;
        Box(p, 0.7f, 0.5f, 0f, -0.7f);
        string[] parts = { "Skeleton", "Body", "Hairstyle", "Weapon", "Head" };
        for (int i = 0; i < parts.Length; i++) Child(p, parts[i]).AddComponent<SpriteRenderer>().sortingOrder = i;

        var tag = Child(p, "PlayerName", 0f, 1.1f, true);
        var canvas = tag.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.WorldSpace;
        var text = Child(tag, "Text", 0f, 0f, true).AddComponent<TextMeshProUGUI>();
        text.fontSize = 0.4f;
        text.alignment = TextAlignmentOptions.Center;

        Box(Child(p, "Hitbox"), 1f, 1f, 0f, 0f, true).enabled = false;

        p.AddComponent<OtherPlayerSetup>();
        p.AddComponent<SpriteFlash>();
        p.AddComponent<GreyWhenDead>();
        p.AddComponent<Footsteps>();
        p.AddComponent<ChatBubble>();
        p.AddComponent<Death>();
        p.AddComponent<Movement>();
        return p;
    }

    static void Camera(float x, float y)
    {
        var go = Root("Main Camera", x, y);
        go.transform.position = new Vector3(x, y, -10f);
        go.tag = "MainCamera";
        var cam = go.AddComponent<UnityEngine.Camera>();
        cam.orthographic = true;
        cam.orthographicSize = 7.5f;
        go.AddComponent<MainCamera>();
    }

    /// <summary>The HUD Experience drives: /UI/Canvas/ExperienceBar/Bar and MainBox/lvl_nb1, lvl_nb2.</summary>
    static void Hud()
    {
        var ui = Root("UI");
        var canvasGo = Child(ui, "Canvas", 0f, 0f, true);
        var canvas = canvasGo.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        var scaler = canvasGo.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(640f, 480f);
        scaler.matchWidthOrHeight = 1f;
        var xp = Resources.LoadAll<Sprite>("UI/xp");

        var barBed = Panel(canvasGo, "ExperienceBar", new Vector2(0.5f, 0f), new Vector2(640f, 6f), new Vector2(0f, 3f), xp, 0);
        var bar = Panel(barBed, "Bar", new Vector2(0f, 0.5f), new Vector2(0f, 6f), new Vector2(5f, 0f), xp, 1);
        bar.GetComponent<RectTransform>().pivot = new Vector2(0f, 0.5f);
        var box = Panel(canvasGo, "MainBox", new Vector2(0f, 1f), new Vector2(96f, 32f), new Vector2(52f, -20f), null, 0);
        var vie = Resources.LoadAll<Sprite>("UI/vie");
        Panel(box, "lvl_nb1", new Vector2(1f, 0.5f), new Vector2(8f, 8f), new Vector2(-19f, 0f), vie, 13);
        Panel(box, "lvl_nb2", new Vector2(1f, 0.5f), new Vector2(8f, 8f), new Vector2(-11f, 0f), vie, 12);
        ui.AddComponent<Experience>();
    }

    static GameObject Panel(GameObject parent, string name, Vector2 anchor, Vector2 size, Vector2 pos, Sprite[] sheet, int cell)
    {
        var go = Child(parent, name, 0f, 0f, true);
        var rt = go.GetComponent<RectTransform>();
        rt.anchorMin = rt.anchorMax = anchor;
        rt.sizeDelta = size;
        rt.anchoredPosition = pos;
        var img = go.AddComponent<Image>();
        if (sheet != null && cell < sheet.Length) img.sprite = sheet[cell];
        img.raycastTarget = false;
        return go;
    }

    /// <summary>Player, camera and HUD: what every map adds after its own pieces.</summary>
    static void Cast()
    {
        Player(Globals.g_pos_x, Globals.g_pos_y);
        Camera(Globals.g_pos_x, Globals.g_pos_y);
        Hud();
        Finish();
    }

    /// <summary>A talkable person: solid body and a zone below it (they face down) where the
    /// player stands.</summary>
    static GameObject Person(string name, float x, float y, int npcSheet)
    {
        var go = Root(name, x, y);
        Art(go, "Charsets/npc/" + npcSheet, 4, Charset.Part("down", Charset.Stand));
        Box(go, 1f, 1f);
        Box(go, 1.6f, 2.4f, 0f, -1f, true);
        return go;
    }

    static GameObject House(GameObject map, string name, float x, float y, float w, float h)
    {
        var go = Child(map, name, x, y);
        go.tag = "prop";
        go.layer = Layer("ShadowCaster");
        Art(go, "Chipsets/house", 3);
        Box(go, w, h);
        return go;
    }

    // ---- the maps ------------------------------------------------------------------------------

    /// <summary>The town of the seed data: x 10..50, y -40..-10; see the README for what stands
    /// where.</summary>
    static void BuildTown()
    {
        var map = Map(MapConfig.MapKind.Outside, true, "Musics/town", 10, -40, 40, 30, TownTile);

        var shop = House(map, "Shop", 20f, -13f, 6f, 4f);
        var inn = House(map, "InnHouse", 36f, -13f, 6f, 4f);
        var fence = Child(map, "Fence", 47f, -34f);
        fence.layer = Layer("ShadowSolid");
        Art(fence, "Chipsets/fence", 3);
        Box(fence, 1f, 6f);

        // Windows: the shop's lamp comes on from 20:00, the inn's glass follows the daylight.
        var lit = Child(shop, "Window", -1.5f, 0.5f);
        Art(lit, "Chipsets/window", 4).color = new Color(1f, 0.9f, 0.6f, 0f);
        Lamp(Child(lit, "Lamp"), Light2D.LightType.Point, 0f, new Color(1f, 0.8f, 0.5f));
        lit.AddComponent<LitWindow>();
        var glass = Child(inn, "Window", 1.5f, 0.5f);
        Art(glass, "Chipsets/window", 4).color = new Color(0.6f, 0.7f, 1f, 0f);
        Lamp(Child(glass, "Lamp"), Light2D.LightType.Point, 1.75f, Color.white);
        glass.AddComponent<NightWindow>();

        var sign = Root("Sign", 28f, -20f);
        Art(sign, "Chipsets/sign", 4);
        Box(sign, 1f, 0.6f, 0f, -0.2f);
        Box(sign, 1.6f, 2.4f, 0f, -1f, true);
        sign.AddComponent<Sign>().lines = new[] {
            "Bienvenue en ville ! La boutique est au nord-ouest, l'auberge au nord-est.",
            "Les monstres rodent au sud. Le portail de resurrection est a l'ouest." };

        var keeper = Person("ShopKeeper", 20f, -16f, 1).AddComponent<ShopKeeper>();
        keeper.items = new[] { 1, 2, 3 };
        keeper.equipment = new[] { 1, 2 };
        keeper.facing = ShopKeeper.Way.Down;

        var innkeeper = Person("Innkeeper", 36f, -16f, 2).AddComponent<Innkeeper>();
        innkeeper.teleportToScene = "Inn";
        innkeeper.coordX = InnArrival.x;
        innkeeper.coordY = InnArrival.y;
        innkeeper.coordDir = "up";
        innkeeper.price = 20;
        innkeeper.facing = ShopKeeper.Way.Down;

        var revival = Root("RevivalPoint", 16f, -25f);
        Art(Child(revival, "Portal"), "Events/evento2", 2).enabled = false;
        Box(revival, 1.5f, 1.5f, 0f, 0f, true);
        revival.AddComponent<RevivalPoint>();

        var pond = Root("Pond", 44f, -16.5f);
        Box(pond, 6f, 5f, 0f, 0f, true);
        pond.AddComponent<WaterZone>();
        var current = Child(pond, "Current");
        Art(current, "Chipsets/water", 1);
        current.AddComponent<LoopingSprite>().lengthInTiles = 6f;

        var lamp = Root("StreetLamp", 24f, -24f);
        Art(lamp, "Chipsets/lamppost", 4);
        Box(lamp, 0.4f, 0.3f, 0f, -0.8f);
        var glow = Child(lamp, "Glow", 0f, 0.8f);
        Art(glow, "Chipsets/glow", 6).color = new Color(1f, 0.9f, 0.6f, 0.8f);
        Lamp(Child(glow, "Light"), Light2D.LightType.Point, 1.2f, new Color(1f, 0.85f, 0.6f));
        glow.AddComponent<NightLight>();

        var fire = Root("Campfire", 40f, -24f);
        Box(fire, 1f, 1f, 0f, -0.5f);
        Child(fire, "Top", 0f, 0.5f).AddComponent<SpriteRenderer>();
        Child(fire, "Bottom", 0f, -0.5f).AddComponent<SpriteRenderer>();
        var flame = Child(fire, "Glow");
        Lamp(flame, Light2D.LightType.Point, 1f, new Color(1f, 0.6f, 0.3f));
        var flicker = flame.AddComponent<Flicker>();
        flicker.minIntensity = 0.8f;
        flicker.maxIntensity = 1.6f;
        fire.AddComponent<Foyer>();

        var tree = Root("Tree", 24f, -30f);
        tree.layer = Layer("ShadowCaster");
        Art(tree, "Chipsets/tree", 3);
        Box(tree, 0.6f, 0.4f, 0f, -1.2f);
        tree.AddComponent<AdjustLayerOrder>();

        Root("Sun").AddComponent<SunShadows>();
        Root("Cursor").AddComponent<RebornCursor>();
        Lamp(Root("Global Light 2D"), Light2D.LightType.Global, 1f, Color.white);
        if (Globals.netVersion == 1)
            Root("CharacterData").AddComponent<CharacterData>().playerPrefab = Resources.Load<GameObject>("Prefabs/OtherPlayer");
        Cast();
    }

    static string TownTile(int x, int y)
    {
        if (x >= 41 && x < 47 && y >= -19 && y < -14) return "water";
        if (x >= 26 && x < 31) return "stone";                      // the main street, north-south
        if (y >= -18 && y < -16) return "stone";                    // the street along the houses
        if (y < -28) return "dirt";                                 // the monsters' fields
        return "grass";
    }

    static void BuildInn()
    {
        var map = Map(MapConfig.MapKind.Interior, false, "Musics/inn", 0, 0, 12, 8, (x, y) => "wood");
        var bar = Child(map, "Counter", 6f, 6.5f);
        bar.tag = "prop";
        Art(bar, "Chipsets/counter", 3);
        Box(bar, 4f, 1f);
        Cast();
    }

    /// <summary>The waiting room of the seed data: x -10..10, y -8..6, the blue side on the left
    /// and the red one on the right, each room's entrance in its middle.</summary>
    static void BuildWaitingRoom()
    {
        Map(MapConfig.MapKind.City, false, "Musics/waitingroom", -10, -8, 20, 14, (x, y) => "stone");
        var room = Root("WaitingRoom");
        var wr = room.AddComponent<global::WaitingRoom>();
        wr.gameName = "Capture du drapeau";
        wr.teams = true;
        wr.entranceBlue = Child(room, "EntranceBlue", -5f, 2f).transform;
        wr.entranceRed = Child(room, "EntranceRed", 5f, 2f).transform;
        Zone("BlueZone", -5f, 2f, TeamZone.Side.Blue);
        Zone("RedZone", 5f, 2f, TeamZone.Side.Red);
        Cast();
    }

    static void Zone(string name, float x, float y, TeamZone.Side side)
    {
        var go = Root(name, x, y);
        Art(go, "Chipsets/carpet", 1).color = TeamZone.Colour(side);
        Box(go, 4f, 4f, 0f, 0f, true);
        go.AddComponent<TeamZone>().side = side;
    }
}
