/*
 * Walks the player around the town map with a simulated keyboard and checks position, facing,
 * camera place, tree sort order and step sounds. Each test logs in again through InTown. Hold and
 * Put drive the engine directly, while Play.Do sends the same keys through its script commands.
 * The walking speed is four units a second, so each held second moves four units.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

/// Walk the map.
public class WalkTests
{
    /// <summary>
    /// The root Player object is looked up on every access, so Me still finds the new one after a
    /// scene reload.
    /// </summary>
    static Transform Me => GameObject.Find("/Player").transform;

    static Play InTown()
    {
        var p = new Play();
        p.Enter("alice", "alice123");
        return p;
    }

    static void Hold(float seconds, params Key[] keys)
    {
        // All keys go down before the engine runs, so a diagonal is read in the same frames, and
        // they are released afterwards so they don't carry into the next step.
        foreach (var k in keys) Keyboard.current.Press(k);
        Engine.Run(seconds);
        foreach (var k in keys) Keyboard.current.Release(k);
    }

    /// <summary>
    /// Put places the player without walking, and the tenth of a second lets the camera, sorting
    /// and ground react to the new spot.
    /// </summary>
    static void Put(float x, float y) { Me.position = new Vector3(x, y, 0); Engine.Run(0.1f); }

    [Fact]
    public void WalksAtItsSpeedAndTheSignStopsIt()
    {
        using var p = InTown();
        p.Do("hold Right 1");
        // From the start at x 28, one second to the right ends at 32.
        Assert.Equal(32f, Me.position.x, 2);
        Assert.Equal("right", Movement.player_anim_direction);
        p.Do("hold Left 1", "hold Up 2");
        // After coming back to x 28, two seconds up stop at y -20.06 against the sign rather than
        // going the full eight units.
        Assert.Equal(0f, Vector2.Distance(new Vector2(28f, -20.06f), Me.position), 3);
        Assert.Equal("up", Movement.player_anim_direction);
    }

    [Fact]
    public void NothingMovesWhileNotAllowedOrTyping()
    {
        using var p = InTown();
        Globals.canMove = false;
        p.Do("hold Right 0.3");
        Globals.canMove = true;
        p.Do("press Enter", "hold Right 0.3");
        // Neither canMove false nor open typing after Enter moves the player off x 28, and once
        // Escape ends typing walking resumes.
        Assert.Equal(28f, Me.position.x);
        p.Do("press Escape", "hold Right 0.3");
        Assert.True(Me.position.x > 29f);
    }

    [Fact]
    public void KeepsFacingWhileItsKeyIsHeldAndSlidesAlongAWall()
    {
        using var p = InTown();
        Put(11f, -30f);
        Hold(0.5f, Key.LeftArrow, Key.UpArrow);
        Assert.Equal("left", Movement.player_anim_direction);
        // Left keeps the facing while it stays held with Up, and x stops at 10.36 against a wall
        // while y keeps rising.
        Assert.Equal(10.36f, Me.position.x, 2);
        Assert.True(Me.position.y > -28.8f);
    }

    [Fact]
    public void CameraAndTreeFollowThePlayersPlace()
    {
        using var p = InTown();
        var tree = GameObject.Find("/Tree").GetComponent<SpriteRenderer>();
        Assert.Equal(5, tree.sortingOrder);
        Put(30f, -25f);
        Assert.Equal(new Vector2(30f, -25f), (Vector2)MainCamera.Pos);
        Put(11f, -38f);
        // At (11, -38) the camera stops at (20, -32.5) instead of centering on the player.
        Assert.Equal(new Vector2(20f, -32.5f), (Vector2)MainCamera.Pos);
        Assert.Equal(3, tree.sortingOrder);
    }

    [Fact]
    public void StepsSoundOnlyWhileWalkingAndAsWaterInThePond()
    {
        using var p = InTown();
        p.Do("hold Right 0.2");
        var source = Me.GetComponent<AudioSource>();
        Assert.True(source.isPlaying);
        p.Do("wait 0.5");
        Assert.False(source.isPlaying);
        Assert.Equal(StepSurfaces.Surface.Stone, StepSurfaces.Ground(new Vector3Int(28, -26, 0)));
        Put(44f, -16f);
        // The same cell is asked both times but answers Water after the move, so the result
        // depends on where the player stands.
        Assert.Equal(StepSurfaces.Surface.Water, StepSurfaces.Ground(new Vector3Int(28, -26, 0)));
    }

    [Fact]
    public void LoggingInAgainPutsThePlayerWhereItWasLeft()
    {
        using var p = InTown();
        p.Do("hold Down 0.5", "hold Right 0.5", "wait 0.5");
        // Reloading the title scene and resetting the flag and the facing means that the place and
        // facing after Enter must come from where the player was left, from (28, -25) half a
        // second down and right to (30, -27).
        Engine.LoadFirstScene(Scenes.Title);
        Globals.characterFirstLoad = false;
        Movement.player_anim_direction = "down";
        p.Do("wait 0.2");
        p.Enter("alice", "alice123");
        Assert.Equal(0f, Vector2.Distance(new Vector2(30f, -27f), Me.position), 3);
        Assert.Equal("right", Movement.player_anim_direction);
    }
}
