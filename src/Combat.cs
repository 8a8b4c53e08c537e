/*
 * Turns level, stat points and gear points into attack, defence, HP, MP and crit chance, each stat
 * counted as an offset from StatBase or a per-point rate. MyDamageTo is the path for a player hit:
 * MyAttack reads Globals and DebugAtkBonus, Damage applies the curve and a random swing against
 * the target's defence, then luck against that same defence rolls the crit. The final figure and
 * crit flag are also left in LastDamage and LastWasCrit.
 */
using UnityEngine;

/// The combat formulae in one place.
public static class Combat
{
    public const int BaseAttack = 21;
    public const int AttackPerLevel = 2;
    public const int DefensePerLevel = 2;

    /// The neutral stat.
    public const int StatBase = 25;

    public const int BaseHp = 41;
    public const int HpPerLevel = 7;

    public const float VitHpPerPoint = 2f;

    public const int BaseMp = 35;
    public const int MpPerLevel = 3;

    public const float MagMpPerPoint = 2f;
    public const float AtkPointValue = 0.2f;
    public const float DefPointValue = 0.4f;

    /// +/-12%, and never zero.
    public const int VariancePercent = 12;

    /// The last hit MyDamageTo dealt.
    public static int LastDamage;
    public static bool LastWasCrit;

    /// The floor.
    public const int MinDamage = 1;

    /// Raised by the debug keys.
    public static int DebugAtkBonus;

    public static int MaxHp(int level, int vit = StatBase)
    {
        // Level 5 with vit 20 gives 41 + 35 + round(-5 * 2) = 66; the Max keeps very low vitality
        // from reaching zero or below.
        return Mathf.Max(1, BaseHp + level * HpPerLevel +
                            Mathf.RoundToInt((vit - StatBase) * VitHpPerPoint));
    }

    public static int MaxMp(int level, int mag = StatBase)
    {
        return BaseMp + level * MpPerLevel +
               Mathf.RoundToInt((mag - StatBase) * MagMpPerPoint);
    }

    public const float CritPerPoint = 0.1f;   // percent
    public const float CritMultiplier = 2f;
    public const float CritChanceMax = 50f;

    public static float PvpDefenseFactor = 1.0f;

    /// Luck over the target's defence, x 0.1 percent, floored at zero and
    /// capped at 50.
    public static float CritChance(int level, int luck, int targetDefense)
    {
        // Luck 80 against defence 30 gives (80 - 30) * 0.1 = 5 percent; luck at or below the
        // defence gives 0.
        return Mathf.Clamp((luck - targetDefense) * CritPerPoint, 0f, CritChanceMax);
    }

    /// The player's hit on a target, doubled on a crit.
    public static int MyDamageTo(int targetDefense, out bool crit)
    {
        int amount = Damage(MyAttack(), targetDefense);

        // Random.value runs 0 to 1, so it is scaled to match the percent; a 0 chance never crits.
        crit = Random.value * 100f < CritChance(Globals.level, MyLuck(), targetDefense);
        // The crit doubles the amount after the variance swing has already been applied.
        if (crit) amount = Mathf.RoundToInt(amount * CritMultiplier);

        LastDamage = amount;
        LastWasCrit = crit;
        return amount;
    }

    public static int PlayerAttack(int level, int statAtk, int gearAtk)
    {
        return BaseAttack + level * AttackPerLevel +
               Mathf.RoundToInt((statAtk + gearAtk) * AtkPointValue);
    }

    public static int PlayerDefense(int level, int statDef, int gearDef)
    {
        return level * DefensePerLevel +
               Mathf.RoundToInt((statDef + gearDef) * DefPointValue);
    }

    /// The standard curve - attack squared over attack plus defence, +/-12%.
    public static int Damage(int attack, int defense)
    {
        if (attack < 1) attack = 1;
        if (defense < 0) defense = 0;

        // Attack 30 against defence 10 gives 900 / 40 = 22.5, and Mathf.RoundToInt turns that into
        // 22.
        int core = Mathf.RoundToInt((attack * attack) / (float)(attack + defense));
        int swing = Mathf.Max(1, Mathf.RoundToInt(core * 0.12f));
        // The integer Random.Range excludes its top, hence swing + 1; with core 22 and swing 3 the
        // hit lands from 19 to 25.
        return Mathf.Max(MinDamage, core + Random.Range(-swing, swing + 1));
    }

    /// Mine, from the stats a save carries.
    public static int MyAttack()
    {
        return PlayerAttack(Globals.level, Globals.stat_atk + DebugAtkBonus, Globals.gear_atk);
    }

    public static int MyDefense()
    {
        return PlayerDefense(Globals.level, Globals.stat_def, Globals.gear_def);
    }

    public static int MyMaxHp() { return MaxHp(Globals.level, Globals.stat_vit + Globals.gear_vit); }
    public static int MyMaxMp() { return MaxMp(Globals.level, Globals.stat_mag + Globals.gear_mag); }
    public static int MyLuck()  { return Globals.stat_luck + Globals.gear_luck; }
}
