using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// The local player, on the scene's root object "Player": the arrows walk, Z talks or swings, C
/// hides in a crate and L lights the lantern. The look is drawn by the OtherPlayerSetup beside it;
/// NetSync sends what is read here (State, Seq, mx, my) to the others.
/// </summary>
public class Movement : MonoBehaviour
{
    /// <summary>The way the player faces: "up", "right", "down" or "left".</summary>
    public static string player_anim_direction = "down";

    /// <summary>Units per second.</summary>
    const float Speed = 4f;

    /// <summary>The gap kept between the body and a wall, so the next cast does not start inside it.</summary>
    const float Skin = 0.01f;

    /// <summary>How long a hit keeps the state on "hurt".</summary>
    const float HurtTime = 0.3f;

    /// <summary>The walk input, -1, 0 or 1 on each axis; both 0 while standing or not allowed to walk.</summary>
    public int mx, my;

    /// <summary>"idle", "walk", "attack" or "hurt".</summary>
    public string State { get; private set; } = "idle";

    /// <summary>Raised on every new state, so the same state twice in a row still counts twice.</summary>
    public int Seq { get; private set; }

    private Rigidbody2D rb;
    private ContactFilter2D solidOnly;
    private readonly RaycastHit2D[] hits = new RaycastHit2D[8];

    private OtherPlayerSetup look;
    private Footsteps footsteps;
    private ChatBubble bubble;
    private int seenChatSeq;

    private Transform hitbox;
    private BoxCollider2D hitboxCollider;
    private readonly HashSet<string> alreadyHit = new HashSet<string>();
    private float attackStart = -1f;
    private float hurtUntil = -1f;

    private void Awake()
    {
        // Walked by this script alone: kinematic, and never asleep so casts and triggers keep working.
        rb = GetComponent<Rigidbody2D>();
        if (rb == null) rb = gameObject.AddComponent<Rigidbody2D>();
        rb.bodyType = RigidbodyType2D.Kinematic;
        rb.sleepMode = RigidbodySleepMode2D.NeverSleep;
        solidOnly = new ContactFilter2D();
        solidOnly.useTriggers = false;

        look = GetComponent<OtherPlayerSetup>();
        if (look == null) look = gameObject.AddComponent<OtherPlayerSetup>();
        footsteps = GetComponent<Footsteps>();
        if (footsteps == null) footsteps = gameObject.AddComponent<Footsteps>();
        bubble = GetComponent<ChatBubble>();
        if (bubble == null) bubble = gameObject.AddComponent<ChatBubble>();

        hitbox = transform.Find("Hitbox");
        if (hitbox != null) hitboxCollider = hitbox.GetComponent<BoxCollider2D>();
        if (hitboxCollider == null) Debug.LogError("[Movement] the Player has no 'Hitbox' child with a BoxCollider2D - the sword will hit nothing.", gameObject);
        else hitboxCollider.enabled = false;
        SpriteRenderer hitboxArt = hitbox != null ? hitbox.GetComponent<SpriteRenderer>() : null;
        if (hitboxArt != null) hitboxArt.enabled = false;

        // A line said before this scene is not shown again over the new one.
        seenChatSeq = Chat.Seq;
    }

    private void Start()
    {
        if (!Charset.IsDir(player_anim_direction)) player_anim_direction = "down";
        UpdateSkin();
    }

    /// <summary>Copies the race, skins and name from Globals into the look.</summary>
    public void UpdateSkin()
    {
        if (look == null) return;
        look.uid = Globals.uid;
        look.nickname = Globals.nickname;
        look.race = Globals.race;
        look.skin_head = Globals.skin_head;
        look.skin_hairstyle = Globals.skin_hairstyle;
        look.skin_body = Globals.skin_body;
        look.skin_weapon = Globals.skin_weapon;
    }

    /// <summary>Shows a hit taken: the state turns to "hurt" for a moment (NetSync calls it).</summary>
    public void Hurt()
    {
        hurtUntil = Time.time + HurtTime;
        // A second hit while still hurt is a new state too.
        if (State == "hurt" && !Attacking) Seq++;
    }

    private bool Attacking { get { return attackStart >= 0f; } }

    /// <summary>Nothing typed, open or asked, and the player allowed to move.</summary>
    private static bool Free
    {
        get
        {
            return Globals.canMove && !Globals.preventEverything && !Chat.Typing && !Dialog.Open
                && !MatchPrompt.Open && !MenuShop.Open && !MenuInn.Busy && !MainMenu.Open;
        }
    }

    private void Update()
    {
        bool free = Free && !CarriedBody.Carried;

        // Z: someone to talk to first, the sword otherwise. Not on the frame a dialog closed,
        // or the key that closed it would open it again.
        if (free && Keys.Confirm && !Dialog.JustClosed && !Attacking)
        {
            if (!(NetNpc.TryUse() || Sign.TryUse() || ShopKeeper.TryUse() || Innkeeper.TryUse())
                && Globals.canAttack && Globals.alive)
                Swing();
        }
        if (free && Keys.Pressed(Key.C) && Globals.alive) Crate.Toggle();
        if (free && Keys.Pressed(Key.L)) RebornLantern.Toggle();

        // The arrows; the player stands still through a swing.
        mx = 0;
        my = 0;
        if (free && !Attacking)
        {
            if (Keys.Held(Key.RightArrow)) mx++;
            if (Keys.Held(Key.LeftArrow)) mx--;
            if (Keys.Held(Key.UpArrow)) my++;
            if (Keys.Held(Key.DownArrow)) my--;
        }
        Face();

        Vector3 before = transform.position;
        if (mx != 0 || my != 0) Walk();
        bool moved = (transform.position - before).sqrMagnitude > 0.0000001f;

        int frame = UpdateSwing();
        UpdateState();

        // What the look draws.
        look.horizontalInput = mx;
        look.verticalInput = my;
        look.g_pos_dir = player_anim_direction;
        look.attackFrame = frame;
        look.boxed = Crate.Active;
        Crate.Draw(transform, player_anim_direction, look.Step);

        footsteps.Tick(moved);

        if (Chat.Seq != seenChatSeq)
        {
            seenChatSeq = Chat.Seq;
            bubble.Show(Chat.MyLine);
        }
    }

    /// <summary>Keeps the facing while its key is still held, else turns to the key that is.</summary>
    private void Face()
    {
        string dir = player_anim_direction;
        bool keeps = (dir == "right" && mx > 0) || (dir == "left" && mx < 0)
                  || (dir == "up" && my > 0) || (dir == "down" && my < 0);
        if (keeps) return;
        if (mx != 0) player_anim_direction = mx > 0 ? "right" : "left";
        else if (my != 0) player_anim_direction = my > 0 ? "up" : "down";
    }

    /// <summary>One frame's step, each axis on its own so a wall on one side still lets the player slide along it.</summary>
    private void Walk()
    {
        float speed = Speed * (Crate.Active ? Crate.SpeedFactor : 1f);
        Vector2 step = new Vector2(mx, my).normalized * speed * Time.deltaTime;
        Physics2D.SyncTransforms();
        if (step.x != 0f) Move(new Vector2(step.x, 0f));
        if (step.y != 0f) Move(new Vector2(0f, step.y));
    }

    private void Move(Vector2 delta)
    {
        Vector2 dir = delta.normalized;
        float allowed = delta.magnitude;
        int n = rb.Cast(dir, solidOnly, hits, allowed + Skin);
        for (int i = 0; i < n; i++)
        {
            Collider2D other = hits[i].collider;
            if (other == null || other.transform.IsChildOf(transform)) continue;
            // Other players are walked through; a body already overlapping is let out.
            if (NetEnemy.IsPlayerCollider(other) || hits[i].distance <= 0f) continue;
            // Only a surface facing the move stops it.
            if (Vector2.Dot(dir, hits[i].normal) >= 0f) continue;
            allowed = Mathf.Min(allowed, Mathf.Max(0f, hits[i].distance - Skin));
        }
        if (allowed <= 0f) return;
        transform.position += (Vector3)(dir * allowed);
        Physics2D.SyncTransforms();
    }

    private void Swing()
    {
        attackStart = Time.time;
        alreadyHit.Clear();
        Sfx.Play(gameObject, Sfx.Sword(), 1f);
    }

    /// <summary>The swing's frame (-1 when none), with the hitbox live for its first frames.</summary>
    private int UpdateSwing()
    {
        int frame = -1;
        if (attackStart >= 0f)
        {
            frame = (int)((Time.time - attackStart) / Charset.AttackFrameTime);
            if (frame >= Charset.AttackFrames) { attackStart = -1f; frame = -1; }
        }
        if (hitboxCollider == null) return frame;

        bool hitting = frame >= 0 && frame < Charset.AttackHitboxFrames && Globals.alive;
        if (frame >= 0) hitbox.localPosition = Charset.AttackHitboxOffset(player_anim_direction);
        if (hitboxCollider.enabled != hitting) hitboxCollider.enabled = hitting;
        if (hitting) SwingHit.Apply(hitboxCollider, Globals.uid, alreadyHit);
        return frame;
    }

    private void UpdateState()
    {
        string now = Attacking ? "attack"
                   : Time.time < hurtUntil ? "hurt"
                   : (mx != 0 || my != 0) ? "walk"
                   : "idle";
        if (now == State) return;
        State = now;
        Seq++;
    }
}
