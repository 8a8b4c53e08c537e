/*
 * Drives levelling and its HUD on every fixed step. FixedUpdate plays the level-up sound when
 * Globals.level rises, recomputes Globals.requiredExp, and redraws the XP bar and the two level
 * digits. It then feeds any XP queued in Functions.AddXp to AddXP, which carries leftover XP
 * across levels up to MaxLevel. At MaxLevel the bar switches to a full, max-level sprite.
 */
using UnityEngine;
public class Experience : MonoBehaviour
{
    private RectTransform xpBar;
    private Sprite[] digitSprites; // for the level display, loaded at Start

    public const int FirstLevelXp = 50;

    // Growth of the required XP from one level to the next.
    public const float Steepness = 1.6f;
    public const int MaxLevel = 15;
    
	private void Start()
	{
   		xpBar = GameObject.Find("/UI/Canvas/ExperienceBar/Bar").GetComponent<RectTransform>();
        digitSprites = Resources.LoadAll<Sprite>("UI/vie");

        // apply the level cap right away rather than waiting for a gain
        if (Globals.level >= MaxLevel)
        {
            ChangeXPBarToMaxLevel();
        }
    }
    private void FixedUpdate()
    {
        // -1 is the "not seen yet" start, so signing in at any level
        // doesn't play the level-up sound.
        if (shownLevel >= 0 && Globals.level > shownLevel)
        {
            // This catches levels raised by other code. Levels gained inside AddXP are already
            // recorded in shownLevel, so their sound isn't played twice.
            Sfx.Play(gameObject, "Levelup", 1f);
        }
        shownLevel = Globals.level;

        // Recomputed on every step, so a level set elsewhere gets its matching requirement before
        // the bar and AddXP use it.
        Globals.requiredExp = CalculateRequiredXP(Globals.level);

        UpdateXPBar();
        UpdateLevel();

        if (Functions.AddXp > 0)
        {
            AddXP(Functions.AddXp);
            Functions.AddXp = 0;
        }
    }
    private int CalculateRequiredXP(int level)
    {
        if (level >= MaxLevel)
        {
            return 0;
        }

        // Level 1 needs 50, level 2 needs 80, level 3 needs 128 and level 4 needs floor(204.8) =
        // 204. At MaxLevel the requirement is 0.
        return Mathf.FloorToInt(FirstLevelXp * Mathf.Pow(Steepness, level - 1));
    }
    public void AddXP(int xp)
    {
        if (Globals.level >= MaxLevel)
        {
            Debug.Log("Max level reached. No more XP can be gained.");
            return;
        }

        Globals.exp += xp;
        Debug.Log("Added XP: " + xp + ", Current XP: " + Globals.exp);

        // leftover-carrying loop: one award can cross several level
        // thresholds at once
        while (Globals.exp >= Globals.requiredExp && Globals.level < MaxLevel)
        {
            // Example: at level 1 with 140 XP after a gain, 140 - 50 = 90 leaves level 2. Then 90
            // - 80 = 10 leaves level 3, where 10 < 128 stops the loop.
            Globals.exp -= Globals.requiredExp;
            Globals.level++;
            Sfx.Play(gameObject, "Levelup", 1f);
            // Each level gained is persisted at once when a NetSync instance exists.
            if (NetSync.instance != null) NetSync.instance.PersistNow();
            Globals.requiredExp = CalculateRequiredXP(Globals.level);
            Debug.Log("Leveled up! Current Level: " + Globals.level);
            Debug.Log("XP needed for next level: " + Globals.requiredExp);
        }
        // Already played above, so FixedUpdate does not play it again for these levels.
        shownLevel = Globals.level;

        if (Globals.level >= MaxLevel)
        {
            ChangeXPBarToMaxLevel();
        }
    }
    private void UpdateXPBar()
    {
        if (Globals.level >= MaxLevel)
        {
            // Full bar at the cap, independent of what exp is left over
            xpBar.sizeDelta = new Vector2(630, xpBar.sizeDelta.y);
            return;
        }
        // Progress is exp over requiredExp, scaled to a 630 px bar. For example, 40 of 80 XP gives
        // 315 px.
        float progress = (float)Globals.exp / Globals.requiredExp;
        int barWidth = Mathf.RoundToInt(630 * progress);

        xpBar.sizeDelta = new Vector2(barWidth, xpBar.sizeDelta.y);
    }

    private void ChangeXPBarToMaxLevel()
    {
        // Takes the fourth sprite of the UI/xp sheet as the max-level bar.
        Sprite xpMaxLevelSprite = Resources.LoadAll<Sprite>("UI/xp")[3];

        // Assign the sprite to the Xp bar Image component
        xpBar.GetComponent<UnityEngine.UI.Image>().sprite = xpMaxLevelSprite;

        xpBar.sizeDelta = new Vector2(630, xpBar.sizeDelta.y);
    }

    private void UpdateLevel()
    {
        // get gamobject path for two digit display
        GameObject firstDigit = GameObject.Find("/UI/Canvas/MainBox/lvl_nb1");
        GameObject secondDigit = GameObject.Find("/UI/Canvas/MainBox/lvl_nb2");

        string levelString = Globals.level.ToString();
        int[] levelDigits = new int[levelString.Length];

        for (int i = 0; i < levelString.Length; i++)
        {
            // store each digit into array
            levelDigits[i] = int.Parse(levelString[i].ToString());
        }       

        Sprite[] levelSprites = digitSprites;
        UnityEngine.UI.Image firstImage = firstDigit.GetComponent<UnityEngine.UI.Image>();
        UnityEngine.UI.Image secondImage = secondDigit.GetComponent<UnityEngine.UI.Image>();

        if (Globals.level >= MaxLevel)
        {
            firstImage.sprite = levelSprites[23]; // "1"
            secondImage.sprite = levelSprites[27]; // "5"
        }
        else 
        {
            if (levelDigits.Length > 0)
            {
                // Digit sprites start at index 12 of the sheet, so digit 7 maps to sprite 19.
                firstImage.sprite = levelSprites[levelDigits[0] + 12];
            }
            if (levelDigits.Length > 1)
            {
                secondImage.sprite = levelSprites[levelDigits[1] + 12];
            }
        }
        // A single-digit level hides the second image with zero alpha and moves the first to x =
        // -19. Two digits move it to -23.
        if (Globals.level <=9)
        {
            // hide the second digit
            secondDigit.GetComponent<UnityEngine.UI.Image>().color = new Color(1f, 1f, 1f, 0f);

            RectTransform firstRectTransform = firstDigit.GetComponent<RectTransform>();
            firstRectTransform.anchoredPosition = new Vector2(-19, firstRectTransform.anchoredPosition.y);

        }
        else
        {
            // Set the second digit's alpha back to 1 if Globals.level is above 9
            secondDigit.GetComponent<UnityEngine.UI.Image>().color = new Color(1f, 1f, 1f, 1f);
            RectTransform firstRectTransform = firstDigit.GetComponent<RectTransform>();
            firstRectTransform.anchoredPosition = new Vector2(-23, firstRectTransform.anchoredPosition.y);

        }
    }

    private int shownLevel = -1;
}
