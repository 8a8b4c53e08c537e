using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Rendering;

/// <summary>Another player on this map, driven by the state the server sends: position interpolated between snapshots, appearance, attacks, chat and music.</summary>
public class RemotePlayerV2 : MonoBehaviour
{
    /// <summary>
    /// Past this many units the new position is jumped to, since gliding across a gap that size
    /// would drag the player through whatever lies between.
    /// </summary>
    private const float SnapDistance = 3f;
    /// <summary>
    /// At least this many snapshots are kept for Sample. When full, Push drops the oldest, so the
    /// buffer always holds the most recent ones in time order.
    /// </summary>
    private const int SnapshotCount = 12;
    private readonly Snapshot[] snapshots = new Snapshot[SnapshotCount];
    private int snapshotN;
    /// <summary>
    /// The RenderDelay must stay shorter than the time the buffer spans, or Sample would ask for a
    /// time older than the oldest snapshot and stand still at it.
    /// </summary>
    private const float RenderDelay = 0.2f;   // seconds the view lags behind the wire, so it always has two snapshots to lean between
    private bool primed;

    private int mx, my;
    private string dir = "down";

    /// <summary>Uid of the player carrying them; empty while they stand on their own feet.</summary>
    public string heldBy = "";
    /// <summary>
    /// Starts at -1 so the first chat sequence seen differs from it and a bubble already on the
    /// wire is shown.
    /// </summary>
    private int lastChatSeq = -1;

    // dmgSeq is raised by the server once per hit taken, so a change since the last one seen means a new hit.
    private int seenDmgSeq = -1;

    private const float HurtFlashTime = 1f;
    private const int HurtFlashes = 4;
    private const float DeadAlpha = 0.6f;

    /// <summary>
    /// Set again on every snap, so a state already on the wire when the player first appears does
    /// not replay its attack, hurt or item effect.
    /// </summary>
    private int lastSeq = -1;
    private float attackStart = -1f;

    private ChatBubble bubble;

    public bool pvp;
    public TeamZone.Side team;

    /// <summary>Plays the music this player sends.</summary>
    private MusicVoice voice;

    /// <summary>Which icon to draw over this fighter's head while they play music.</summary>
    private MusicIcon musicIcon;

    /// <summary>Targets already struck by the current swing.</summary>
    private readonly HashSet<string> alreadyHit = new HashSet<string>();

    /// <summary>The character setup, fed from the wire instead of from the keyboard.</summary>
    private OtherPlayerSetup look;

    private SpriteFlash flash;

    /// <summary>Which frame of the attack they are on: -1 while <see cref="attackStart"/> is still -1.</summary>
    private int CurrentAttackFrame()
    {
        // -1 means no swing is running.
        if (attackStart < 0f) return -1;

        // Each frame lasts 0.0324 s, so frames 0 to 8 cover about 0.29 s. At 0.1 s into a swing,
        // 0.1 / 0.0324 gives frame 3.
        int f = (int)((Time.time - attackStart) / Charset.AttackFrameTime);
        // Reaching frame 9 ends the swing, and the reset makes Attacking false again.
        if (f >= Charset.AttackFrames) { attackStart = -1f; return -1; }
        return f;
    }

    /// <summary>Moves the hitbox to the facing of the current attack frame; the collider is on for its first frames.</summary>
    private void UpdateHitbox(int frame)
    {
        if (hitboxCollider == null) return;

        bool hitting = false;
        if (frame >= 0)
        {
            hitbox.localPosition = Charset.AttackHitboxOffset(dir);
            hitting = frame < Charset.AttackHitboxFrames;
        }
        // A fresh swing clears the set of targets struck, so each swing can hit each target once.
        if (hitting && !hitboxCollider.enabled) alreadyHit.Clear();

        // Assigned only on a change, so the collider is not toggled every frame.
        if (hitboxCollider.enabled != hitting) hitboxCollider.enabled = hitting;
        if (hitting) SwingHit.Apply(hitboxCollider, uid, alreadyHit);
    }

    /// <summary>See <see cref="Combat.PlayerDefense"/>: computed from the level the other player's max hp puts them at, scaled by <see cref="Combat.PvpDefenseFactor"/>.</summary>
    public int Defense() => Mathf.RoundToInt(
        Combat.PlayerDefense(Mathf.Clamp(Mathf.RoundToInt((maxHp - Combat.BaseHp) / 7f), 1, Experience.MaxLevel), 0, 0) * Combat.PvpDefenseFactor);

    public string uid;
    public int hp;
    public int maxHp;

    /// <summary>How many updates in a row have missed this player; reset whenever one arrives.</summary>
    public int misses;

    /// <summary>The child that carries this player's sword hitbox.</summary>
    private UnityEngine.Transform hitbox;

    /// <summary>The rectangle of this player's sword reach. Moved along with the swing, and on while it can strike.</summary>
    private BoxCollider2D hitboxCollider;

    public string Facing { get { return dir; } }

    public bool Held => !string.IsNullOrEmpty(heldBy);

    public bool IsAlive => hp > 0;

    public bool Attacking => attackStart >= 0f;

    /// <summary>Draw order relative to the local player, who is looked up by <see cref="UpdateSorting"/> whenever it is not known yet.</summary>
    private const int OrderBehindPlayer = 3;
    private const int OrderInFrontOfPlayer = 5;
    private SortingGroup sorting;
    private Transform localPlayer;

    private void Awake()
    {
        sorting = GetComponent<SortingGroup>();

        look = GetComponent<OtherPlayerSetup>();
        // The component is added if the prefab lacks it, so later code can use look without a null
        // check.
        if (look == null) look = gameObject.AddComponent<OtherPlayerSetup>();

        flash = GetComponent<SpriteFlash>();
        if (flash == null) flash = gameObject.AddComponent<SpriteFlash>();

        bubble = GetComponent<ChatBubble>();
        if (bubble == null) bubble = gameObject.AddComponent<ChatBubble>();

        // Driven from the wire, not by physics: kinematic, and no sleeping either, so Unity never freezes it between those updates.
        Rigidbody2D rb = GetComponent<Rigidbody2D>();
        if (rb != null)
        {
            rb.bodyType = RigidbodyType2D.Kinematic;
            rb.sleepMode = RigidbodySleepMode2D.NeverSleep;
        }

        hitbox = transform.Find("Hitbox");
        if (hitbox == null || hitbox.GetComponent<BoxCollider2D>() == null)
        {
            // Without this child remote players' swings have no reach at all.
            Debug.LogError("[RemotePlayerV2] Resources/Prefabs/OtherPlayer has no 'Hitbox' child with a BoxCollider2D. Remote players' attacks will do nothing: no damage, no aggro.", gameObject);
        }

        if (hitbox != null)
        {
            hitboxCollider = hitbox.GetComponent<BoxCollider2D>();
            // Kept off from the start. UpdateHitbox is the only place that turns it on.
            if (hitboxCollider != null) hitboxCollider.enabled = false;

            SpriteRenderer hitboxVisual = hitbox.GetComponent<SpriteRenderer>();
            // Any sprite on the hitbox child is debug art and stays hidden.
            if (hitboxVisual != null) hitboxVisual.enabled = false;
        }
    }

    public void Receive(NetPlayer p, NetAppearance a)
    {
        uid = p.uid;
        misses = 0;
        hp = p.hp;
        maxHp = p.maxHp;
        // seenDmgSeq >= 0 skips the first update, so damage taken before this player came into
        // view is not shown as a fresh number. Nothing is shown while the local player is dead.
        if (seenDmgSeq >= 0 && p.dmgSeq != seenDmgSeq && p.dmg > 0 && Globals.alive) DamageNumber.Show(transform, p.dmg);   // damage this player took, as reported by the server
        seenDmgSeq = p.dmgSeq;

        if (flash != null) flash.SetBaseAlpha(IsAlive ? 1f : DeadAlpha);

        mx = p.mx;
        my = p.my;
        dir = string.IsNullOrEmpty(p.dir) ? "down" : p.dir;

        // Moving stops the player's music and hides the icon, even if music keeps arriving later
        // in this same update.
        if (mx != 0 || my != 0) if (voice != null && voice.Playing) { voice.Playing = false; if (musicIcon != null) musicIcon.Show(false, 0); }

        // The first position ever seen, or one too far away, is jumped to: otherwise they would glide in from wherever they had last been.
        Vector2 target = new Vector2(p.x, p.y);
        if (!primed || Vector2.Distance(transform.position, target) > SnapDistance)
        {
            primed = true;
            // Emptying the buffer throws away snapshots from the old position, so Sample cannot
            // blend back toward them.
            snapshotN = 0;
            transform.position = new Vector3(target.x, target.y, 0f);
            // Marks the current state as seen, so it does not fire as a new event right after the
            // jump.
            lastSeq = p.seq;
        }

        Push(target);

        // Plays the music the player sends and stops once they stop sending it.
        if (!string.IsNullOrEmpty(p.music))
        {
            if (voice == null) voice = gameObject.AddComponent<MusicVoice>();
            voice.Feed(p.music);

            // The icon above their head names the instrument being played.
            if (musicIcon == null) musicIcon = gameObject.AddComponent<MusicIcon>();
            musicIcon.Show(voice.Playing, Instrument.Get(voice.Which).icon);
        }
        else if (voice != null && voice.Playing) { voice.Playing = false; if (musicIcon != null) musicIcon.Show(false, 0); }

        // The chat sequence changes per message, so the same text sent twice still shows twice,
        // and repeats of one message show once. An empty chat only moves the sequence on.
        if (p.chatSeq != lastChatSeq && bubble != null)
        {
            lastChatSeq = p.chatSeq;
            if (!string.IsNullOrEmpty(p.chat))
            {
                bubble.Show(p.chat);
                // Also kept in the chat log, under the player's nickname.
                Chat.Said("Village", a.name, p.chat);
            }
        }

        look.boxed = p.boxed == 1;

        // A null heldBy is stored as empty, so Held relies only on IsNullOrEmpty.
        heldBy = p.heldBy == null ? "" : p.heldBy;

        pvp = p.pvp == 1;
        team = (TeamZone.Side)p.team;

        // On every update, not only when the state changes: the appearance is kept current regardless of seq.
        look.uid = p.uid;
        look.nickname = a.name;
        look.race = a.race;
        look.skin_head = a.head;
        look.skin_hairstyle = a.hairstyle;
        look.skin_body = a.body;
        look.skin_weapon = a.weapon;

        // Events fire once per server state change, not once per update received.
        if (p.seq != lastSeq)
        {
            lastSeq = p.seq;

            if (p.state == "attack")
            {
                attackStart = Time.time;
                Sfx.PlayAt(gameObject, Sfx.Sword(), transform.position, 1f);
            }
            else if (p.state == "hurt")
            {
                if (flash != null) flash.Play(HurtFlashTime, HurtFlashes);
                Sfx.PlayAt(gameObject, "Hurt", transform.position, 1f);
            }
            else if (p.state == "item")
            {
                ItemEffect.PlayOn(transform);
            }
        }
    }

    private void Update()
    {
        // Until the first Receive there is no position to show.
        if (!primed) return;

        Transform carrier = Held ? NetProp.CarrierTransform(heldBy) : null;
        string lookDir = dir;

        if (carrier != null)
        {
            lookDir = NetProp.CarrierFacing(heldBy);
            Vector2 riding = NetProp.Carried(carrier.position, lookDir);
            transform.position = new Vector3(riding.x, riding.y, 0f);
        }
        else transform.position = Sample(Time.time - RenderDelay);

        // The same drive Movement gives its own character, from the wire state instead of keys held.
        look.horizontalInput = mx;
        look.verticalInput = my;
        look.g_pos_dir = lookDir;

        int frame = CurrentAttackFrame();
        look.attackFrame = frame;
        UpdateHitbox(frame);

        // While carried, the draw order follows the carrier instead of the local player.
        if (carrier != null) SortAsCarried(lookDir, carrier);
        else UpdateSorting();
    }

    /// <summary>1 below the carrier when facing up, 1 above it otherwise.</summary>
    private void SortAsCarried(string face, Transform carrier)
    {
        if (sorting == null) return;

        // Used when the carrier has no SortingGroup of its own.
        int behind = 4;
        SortingGroup carrierSorting = carrier != null ? carrier.GetComponent<SortingGroup>() : null;
        if (carrierSorting != null) behind = carrierSorting.sortingOrder;

        // Facing up, the carried player's back is toward the viewer, so they are drawn behind the
        // carrier. Facing any other way, they are drawn in front.
        sorting.sortingOrder = face == "up" ? behind - 1 : behind + 1;
    }

    /// <summary>Whoever stands lower on the map is drawn in front of whoever stands higher.</summary>
    private void UpdateSorting()
    {
        if (sorting == null) return;

        if (localPlayer == null)
        {
            // The search runs again on later frames until the local player exists. The result is
            // cached after that.
            GameObject local = GameObject.Find("/Player");
            if (local == null) return;
            localPlayer = local.transform;
        }

        // At equal height the remote player is drawn behind the local player.
        sorting.sortingOrder = transform.position.y < localPlayer.position.y ? OrderInFrontOfPlayer : OrderBehindPlayer;
    }

    private void Push(Vector2 pos)
    {
        if (snapshotN < SnapshotCount)
        {
            snapshots[snapshotN].time = Time.time;
            snapshots[snapshotN].pos = pos;
            snapshotN++;
            return;
        }

        // Shifts everything down one place, which is linear in SnapshotCount and acceptable for 12
        // entries.
        for (int i = 1; i < SnapshotCount; i++) snapshots[i - 1] = snapshots[i];
        snapshots[SnapshotCount - 1].time = Time.time;
        snapshots[SnapshotCount - 1].pos = pos;
    }

    /// <summary>The position at <paramref name="renderTime"/>, interpolated between the two snapshots around it.</summary>
    private Vector3 Sample(float renderTime)
    {
        // With no data the player stays where they are. With a single snapshot they sit on it.
        if (snapshotN == 0) return transform.position;
        if (snapshotN == 1) return new Vector3(snapshots[0].pos.x, snapshots[0].pos.y, 0f);
        // A render time before the oldest snapshot, or after the newest, holds at that end rather
        // than extrapolating.
        if (renderTime <= snapshots[0].time) return new Vector3(snapshots[0].pos.x, snapshots[0].pos.y, 0f);

        Vector2 last = snapshots[snapshotN - 1].pos;
        if (renderTime >= snapshots[snapshotN - 1].time) return new Vector3(last.x, last.y, 0f);

        for (int i = 0; i < snapshotN - 1; i++)
        {
            if (renderTime < snapshots[i].time || renderTime > snapshots[i + 1].time) continue;

            float span = snapshots[i + 1].time - snapshots[i].time;
            // Two snapshots with the same time would divide by zero, so the earlier one is used.
            float t = span > 0.0001f ? (renderTime - snapshots[i].time) / span : 0f;
            Vector2 pos = Vector2.Lerp(snapshots[i].pos, snapshots[i + 1].pos, t);
            return new Vector3(pos.x, pos.y, 0f);
        }

        // Reached only if the times are out of order. Falls back to the newest position.
        return new Vector3(last.x, last.y, 0f);
    }

    private struct Snapshot
    {
        public float time;
        public Vector2 pos;
    }
}
