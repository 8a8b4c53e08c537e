/*
 * Checks pure rules with no engine or server: combat formulae, the game clock's phases, daylight
 * and rain, the numbering of sprite-sheet parts, chat text sanitising, locale-independent numbers,
 * and how instruments map keys to notes and pitches. The values are fixed expectations, checked
 * one formula or parser at a time.
 */
using System;
using System.Globalization;
using System.Threading;
using Xunit;

// The game's statics and the engine stand-in are shared by every test, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// The rules the scripts hold: formulae and small parsers.
public class CombatRulesTests
{
    [Fact]
    public void MaxHpGrowsWithLevelAndVitalityAndNeverFallsBelowOne()
    {
        Assert.Equal(111, Combat.MaxHp(10, 25));
        // A level of 0 with a very negative vitality gives 1.
        Assert.Equal(1, Combat.MaxHp(0, -1000));
        // Mana is not floored.
        Assert.Equal(-15, Combat.MaxMp(0, 0));
    }

    [Fact]
    public void AttackAndDefenseFollowLevelStatsAndGear()
    {
        Assert.Equal(47, Combat.PlayerAttack(10, 25, 5));
        Assert.Equal(32, Combat.PlayerDefense(10, 25, 5));
    }

    [Fact]
    public void DamageStaysWithinItsSwingAndAboveTheFloor()
    {
        for (int i = 0; i < 200; i++)
        {
            // Damage is random. Over 200 draws, an attack of 47 against a defence of 30 always
            // lands between 26 and 32.
            int d = Combat.Damage(47, 30);
            Assert.InRange(d, 26, 32);
            // With no attack against a defence of 1000, the floor of 1 still applies.
            Assert.Equal(1, Combat.Damage(0, 1000));
        }
    }

    [Fact]
    public void CritChanceIsClampedBetweenZeroAndFifty()
    {
        Assert.Equal(10f, Combat.CritChance(1, 125, 25), 3);
        // A stat far above the first case is capped at 50, and a low one is floored at 0.
        Assert.Equal(50f, Combat.CritChance(1, 600, 25));
        Assert.Equal(0f, Combat.CritChance(1, 10, 25));
    }
}

public class GameClockRulesTests
{
    // An epoch at the top of a real hour.
    const double Hour = 3600.0 * 480000;

    [Theory]
    [InlineData(100, GameClock.Phase.Day)]
    [InlineData(2000, GameClock.Phase.Sunset)]
    [InlineData(3000, GameClock.Phase.Night)]
    [InlineData(3500, GameClock.Phase.Sunrise)]
    public void PhasesFollowTheSecondsIntoTheHour(int seconds, GameClock.Phase phase)
    {
        // The phase depends only on how many seconds into the hour the server time is. For
        // example, 3000 s gives Night.
        GameClock.SetServerTime(Hour + seconds);
        Assert.Equal(phase, GameClock.Current);
        // IsDay is true through Day and Sunset, and false through Night and Sunrise.
        Assert.Equal(phase == GameClock.Phase.Day || phase == GameClock.Phase.Sunset, GameClock.IsDay);
    }

    [Fact]
    public void DaylightFallsAcrossTheSunsetAndTheDayStartsAtSix()
    {
        GameClock.SetServerTime(Hour + 2010);
        // At 2010 s into the hour, the daylight is about halfway through its fall.
        Assert.InRange(GameClock.Daylight, 0.45f, 0.55f);
        GameClock.SetServerTime(Hour);
        // The top of the hour is 6:00 game time, which is 360 minutes.
        Assert.Equal(6 * 60, GameClock.GameMinutes);
    }

    [Fact]
    public void RainFadesInAtTheStartOfTheNextWindowAndIsFullInside()
    {
        double dry = Hour;
        // Steps forward in 10-minute steps until the sky is dry, which gives a known starting
        // point.
        for (GameClock.SetServerTime(dry); GameClock.IsRaining; GameClock.SetServerTime(dry)) dry += 600;
        // MinutesUntilRain is given in minutes, so it is turned into seconds to find when rain
        // starts.
        double start = dry + GameClock.MinutesUntilRain() * 60.0;
        GameClock.SetServerTime(start - 30);
        Assert.False(GameClock.IsRaining);
        GameClock.SetServerTime(start + 10);
        // Ten seconds into the window the rain is partly faded in. A minute in, it is full and the
        // weather reads as rain.
        Assert.InRange(GameClock.RainAmount, 0.4f, 0.6f);
        GameClock.SetServerTime(start + 60);
        Assert.Equal(1f, GameClock.RainAmount);
        Assert.Equal(GameClock.Sky.Rain, GameClock.Weather);
    }
}

public class CharsetRulesTests
{
    [Fact]
    public void PartsAreNumberedThreePerDirectionWithUnknownAsDown()
    {
        // Left standing is part 10.
        Assert.Equal(10, Charset.Part("left", Charset.Stand));
        // A null direction is treated as down. An unknown name such as "north" is not a direction.
        Assert.Equal(Charset.Dir("down"), Charset.Dir(null));
        Assert.False(Charset.IsDir("north"));
    }

    [Fact]
    public void WeaponCellsAndTheAttackPartSwitch()
    {
        Assert.Equal(34, Charset.WeaponAttack("down", 4));
        Assert.Equal(43, Charset.WeaponWalk("down", Charset.Stand));
        // Attack frame 6 uses the direction's part 0, and frame 7 switches to part 1.
        Assert.Equal(Charset.Part("up", 0), Charset.AttackPart("up", 6));
        Assert.Equal(Charset.Part("up", 1), Charset.AttackPart("up", 7));
    }
}

public class TextRulesTests
{
    [Fact]
    public void SafeDropsTagBrackets()
    {
        // Only the angle brackets are removed from "a<b>c". The letters inside them stay.
        Assert.Equal("abc", ChatStyle.Safe("a<b>c"));
        Assert.Equal("", ChatStyle.Safe(null));
        // A tag in the speaker's name is also removed from the formatted chat line.
        Assert.DoesNotContain("<i>", ChatStyle.Said("Village", "<i>Bob", "x"));
    }

    [Fact]
    public void NumbersAreWrittenAndReadWithADotWhateverTheLocale()
    {
        CultureInfo before = Thread.CurrentThread.CurrentCulture;
        try
        {
            // French number formatting uses a comma, so Num must still write a dot, and ParseNum
            // must accept the comma.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("fr-FR");
            Assert.Equal("-25.5", Functions.Num(-25.5f));
            Assert.Equal(-25.5f, Functions.ParseNum("-25,5"));
            // Text that cannot be parsed as a number reads as 0.
            Assert.Equal(0f, Functions.ParseNum("abc"));
        }
        finally
        {
            Thread.CurrentThread.CurrentCulture = before;
        }
    }
}

public class InstrumentRulesTests
{
    [Fact]
    public void KeysMapToNotesByStartOrByMap()
    {
        Instrument guitar = Instrument.Get(Instrument.Guitar);
        Assert.Equal(0, guitar.NoteFor(0));
        // Key 25 is past the guitar's notes, so NoteFor gives -1.
        Assert.Equal(-1, guitar.NoteFor(25));
        Instrument drum = Instrument.Get(Instrument.Drum);
        Assert.Equal(-1, drum.NoteFor(5));
        Assert.Equal(-1, drum.NoteFor(99));
        // An unknown instrument id falls back to the guitar instance.
        Assert.Same(guitar, Instrument.Get(99));
    }

    [Fact]
    public void SampledInstrumentsRepitchTheNearestSample()
    {
        // Key 7 on the ocarina is its sample raised seven semitones, 2^(7/12). The guitar plays at
        // its unchanged pitch of 1.
        Assert.Equal(Math.Pow(2, 7 / 12.0), Instrument.Get(Instrument.Ocarina).Pitch(7), 3);
        Assert.Equal(1f, Instrument.Get(Instrument.Guitar).Pitch(7));
        Assert.Equal(25, Instrument.Get(Instrument.Ocarina).NoteCount);
    }
}
