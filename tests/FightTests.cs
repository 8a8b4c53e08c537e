using System;
using System.Net.Http;
using UnityEngine;
using Xunit;

/// Fight monsters, gain experience and levels (alice's Alicia in the town).
public class FightTests : IDisposable
{
    readonly Play play = new Play();
    public void Dispose() { Combat.DebugAtkBonus = 0; play.Dispose(); }

    static NetEnemy Enemy(string id) => GameObject.Find("Enemy " + id).GetComponent<NetEnemy>();
    static Transform Me => GameObject.Find("/Player").transform;

    /// Alicia as the server keeps her (the character list of her account).
    string Saved()
    {
        using var http = new HttpClient();
        return http.GetStringAsync(play.Server.Url + "/characters.php?uid=" + Globals.uid + "&token=" + Uri.EscapeDataString(Globals.token)).Result;
    }

    [Fact]
    public void KillingTheBugGivesItsExperienceAndItComesBackHome()
    {
        play.Enter("alice", "alice123");
        // F6 three times: a swing too strong for the bug's 30 hp.
        play.Do("press F6", "press F6", "press F6", "hold Right 0.5", "hold Down 1.5", "press Z", "wait 0.3");
        var bug = Enemy("bug1");
        Assert.True(bug.IsDead);
        Assert.NotNull(GameObject.Find("DeathPuff"));
        play.Do("wait 0.3");
        Assert.Equal(3, Globals.level);
        Assert.Equal(50, Globals.exp);
        Assert.Contains("\"exp\":50", Saved());
        // Experience goes out once: no more on the following rosters.
        play.Do("wait 0.5");
        Assert.Equal(50, Globals.exp);

        play.Do("wait 7.5");
        Assert.False(bug.IsDead);
        Assert.Equal(30, bug.currentHp);
        Assert.True(Vector2.Distance(bug.transform.position, new Vector2(30, -32)) < 1f);
    }

    [Fact]
    public void TheSlimeChasesAndHurtsItsAttackerThenGivesUpAndWalksHome()
    {
        play.Enter("alice", "alice123");
        play.Do("hold Right 2.5", "hold Down 1", "press Z", "wait 0.3");
        var slime = Enemy("slime1");
        Assert.Equal("chase", slime.state);
        Assert.Equal(Globals.uid, slime.aggroUid);
        Assert.NotNull(GameObject.Find("BattleMusic"));
        play.Do("hold Up 0.5", "wait 1.5");
        Assert.True(Vector2.Distance(slime.transform.position, Me.position) < 0.3f);
        Assert.True(Globals.currentHP < Globals.maxHP);

        // Past its give-up distance it calms, the server drops its target, and it walks home.
        slime.GetComponent<EnemyChase>().giveUpDistance = 2f;
        play.Do("wait 0.2");
        Assert.Equal("evade", slime.state);
        Assert.Equal("", slime.aggroUid);
        play.Do("wait 2");
        Assert.Equal("idle", slime.state);
        Assert.Equal("", slime.aggroUid);
        Assert.True(Vector2.Distance(slime.transform.position, new Vector2(38, -30)) <= 0.5f);
        play.Do("wait 3");
        Assert.Null(GameObject.Find("BattleMusic"));
        AudioSource map = System.Array.Find(MusicPlayer.Instance.GetComponents<AudioSource>(), a => a.clip == MusicPlayer.Instance.CurrentClip);
        Assert.Equal(1f, map.volume, 2);
    }

    [Fact]
    public void TheBugHopsUntouchableAndRoutesGoAroundWalls()
    {
        play.Enter("alice", "alice123");
        play.Do("hold Right 0.5", "hold Down 1");
        var bug = Enemy("bug1");
        Vector2 from = bug.transform.position;
        bug.RequestAction("jump");
        for (int i = 0; i < 40 && !bug.hidden; i++) play.Do("wait 0.05");
        Assert.True(bug.hidden && bug.untouchable && bug.busy);
        Assert.False(bug.GetComponent<SpriteRenderer>().enabled);
        Assert.True(GameObject.Find("Bug in the air").GetComponent<SpriteRenderer>().enabled);
        Assert.True(GameObject.Find("Enemy bug1/Bug shadow").GetComponent<SpriteRenderer>().enabled);
        // A swing right onto the body in the air finds nothing to hit.
        Me.position = bug.transform.position + new Vector3(0f, 1.13f, 0f);
        play.Do("press Z", "wait 0.6");
        Assert.Equal(30, bug.currentHp);

        Assert.False(bug.hidden || bug.untouchable || bug.busy);
        Assert.True(bug.GetComponent<SpriteRenderer>().enabled);
        Assert.InRange(Vector2.Distance(from, bug.transform.position), 3.9f, 5.1f);

        // The tree's trunk stands in the cell (24, -32); a route from one side to the other skirts it.
        var route = new System.Collections.Generic.List<Vector2>();
        Assert.False(EnemyPath.Walkable(EnemyPath.Cell(new Vector2(24f, -31.2f))));
        Assert.True(EnemyPath.Find(new Vector2(22.5f, -31.2f), new Vector2(25.5f, -31.2f), route));
        Assert.True(route.Count > 3);
        Assert.All(route, p => Assert.True(EnemyPath.Walkable(EnemyPath.Cell(p))));
        // Behind the town's south wall there is no way.
        Assert.False(EnemyPath.Find(new Vector2(30f, -39.5f), new Vector2(30f, -41.5f), route));
        Assert.Empty(route);
    }

    [Fact]
    public void LevelsCarryTheRestOverAndStopFullAtFifteen()
    {
        play.Enter("alice", "alice123");
        var xp = UnityEngine.Object.FindFirstObjectByType<Experience>();
        var bar = GameObject.Find("/UI/Canvas/ExperienceBar/Bar").GetComponent<RectTransform>();
        // Level 3 needs 128, level 4 204: 40 + 300 crosses both and leaves 8.
        xp.AddXP(300);
        play.Do("wait 0.1");
        Assert.Equal(5, Globals.level);
        Assert.Equal(8, Globals.exp);
        Assert.Equal("vie_17", GameObject.Find("/UI/Canvas/MainBox/lvl_nb1").GetComponent<UnityEngine.UI.Image>().sprite.name);
        Assert.Equal(Mathf.RoundToInt(630f * 8 / 327), (int)bar.sizeDelta.x);

        // F8: 50 experience and 10 Kimas, with a chat line.
        play.Do("press F8", "wait 0.1");
        Assert.Equal(58, Globals.exp);
        Assert.Equal(130, Globals.kimas);
        Assert.Contains("+10 Kimas", Chat.Log[Chat.Log.Count - 1]);

        xp.AddXP(1000000);
        play.Do("wait 0.1");
        Assert.Equal(15, Globals.level);
        int left = Globals.exp;
        xp.AddXP(50);
        Assert.Equal(left, Globals.exp);
        Assert.Equal(630, (int)bar.sizeDelta.x);
        Assert.Equal("xp_3", bar.GetComponent<UnityEngine.UI.Image>().sprite.name);
    }

    [Fact]
    public void ADropletStopsOnAWallOrMarksThePlayerItHitsOnce()
    {
        play.Enter("alice", "alice123");
        // Fired at the town's south wall from 1 unit away, it stops there rather than flying its 4 tiles.
        WaterDroplet.Fire(null, new Vector2(20f, -38.7f), new Vector2(20f, -45f));
        play.Do("wait 0.4");
        Assert.True(GameObject.Find("Water droplet").transform.position.y > -40.2f);

        var bug = Enemy("bug1");
        Vector2 feet = (Vector2)Me.position + new Vector2(0f, -0.7f);
        WaterDroplet.Fire(bug, feet + new Vector2(2f, 0f), feet);
        for (int i = 0; i < 20 && Globals.currentHP == Globals.maxHP; i++) play.Do("wait 0.1");
        int hurt = Globals.maxHP - Globals.currentHP;
        Assert.True(hurt > 0);
        // Hurt once by the droplet, not again each second after.
        play.Do("wait 2");
        Assert.Equal(hurt, Globals.maxHP - Globals.currentHP);
    }
}
