/*
 * Animates a stat's XP toward a target and updates the XP fill, level bar and level label as
 * levels are crossed. SetNewValue looks up the stat's XP chart, spawns a gain popup and sets the
 * target and a per-second speed. Update then steps the XP each frame, pulses the icon tint and
 * fades a white flash. On a level change, CheckNewLevel sets the label and level bar, plays
 * particles and starts a scale bounce on the label, which UpdateLevel runs. It needs a sibling
 * XpBaseAttributeBar for the fill sprites and uses the xp setter to seed the starting XP.
 */
using UnityEngine;

public static class Easing
{
    /// <summary>
    /// The time value is shifted to t-1, giving b + c*sqrt(1-(t-1)^2). This is b at t=0 and b+c at
    /// t=1, rising fast at first and flattening near the end; for example, t=0.5 gives b + 0.866c.
    /// </summary>
    public static float Circular(float time, float b, float c)
    {
        time--;
        return c * Mathf.Sqrt(1 - time*time) + b;
    }
}

public class StatBarAnimation : MonoBehaviour
{
    public Color tweenColor;
    public float tweenPeriod;
    public UISprite imgIcon;
    public UILabel textValue;

    public PopupSpawner spawner;
    public Vector3 spawnOffset;

    public float animTime;
    public float lvlUpScale = 80;
    public float lvlTweenTime = 0.3f;
    public float flashTime = 0.2f;
    public ParticleSystem particles;

    public UISprite whiteBG;

    private int newXp;
    private int currentXp;
    public int xp
    {
        set
        {
            currentXp = value;
        }
    }
    private float tweenXp;
    private float deltaXp;

    private float tweenFactor;
    private float tweenDirection;

    private XpChart xpChart;
    private float xpVelocity;

    private int lastLvl;
    private Vector3 fontOriginalScale;
    private float tweenLevel;
    private bool playing;
    private bool playLevelAnim;

    public void SetNewValue(string stat, int endXp, int statGain)
    {
        xpChart = Singleton<GameDatabase>.Instance.XpChart.GetChart(stat);

        Vector3 popupPos = spawner.transform.InverseTransformPoint(imgIcon.transform.position) + spawnOffset;
        spawner.Spawn(popupPos, UITools.FormatIncString(statGain));

        // Only a fresh run resets the tween, the starting XP and the flash. Calls during a run
        // retarget from the current tweened position, so the bar keeps moving without a jump.
        if (!playing)
        {
            tweenFactor = 0.0f;
            tweenDirection = 1.0f;
            tweenXp = currentXp;
            playing = true;
            playLevelAnim = false;

            lastLvl = xpChart.GetLevel(currentXp);
      
       
            whiteBG.enabled = true;
            whiteBG.alpha = 0.95f;
        }

        newXp = endXp;
        // deltaXp is the signed remaining distance, current minus target, so going from 120 to 200
        // gives -80. The velocity is that distance over animTime, so each frame moves deltaXp
        // toward zero.
        deltaXp = tweenXp - endXp;
        xpVelocity = deltaXp / animTime;
    }

    public void Stop()
    {
        imgIcon.tint = Color.white;
        playing = false;

        if (textValue.GetComponent<TweenScale>())
        {
            textValue.GetComponent<TweenScale>().enabled = false;
        }
    }

    void Start()
    {
        fontOriginalScale = textValue.transform.localScale;
    }

    public void Update()
    {
        if (playing)
        {
            whiteBG.alpha = Mathf.Clamp01(whiteBG.alpha - Time.deltaTime / flashTime);

            if (currentXp != newXp)
            {
                UpdateXp();
                UpdateColor();
            } else
            {
                textValue.transform.localScale = fontOriginalScale;

                whiteBG.alpha = 0;
                whiteBG.enabled = false;
                imgIcon.tint = Color.white;
    
                playing = false;
            }
        }

        UpdateLevel();
    }

    private void CheckNewLevel(int level, int nextXp, int curXp)
    {
        if (level != lastLvl)
        {
            lastLvl = level;

            if (lvlTweenTime < 0)
            {
                lvlTweenTime = -lvlTweenTime;
            }

            UITools.SetLabelValue(textValue, level);
            textValue.transform.localScale = fontOriginalScale;

            // Each level change moves the sibling level bar straight to that level's place along
            // the chart.
            GetComponent<XpBaseAttributeBar>().levelBar.fillAmount = getLevel01(level);

            tweenLevel = 0.0f;
            playLevelAnim = true;

            particles.Play(true);
        }
    }

    private void UpdateXp()
    {
        // tweenXp is taken from the remaining distance before that distance shrinks this frame,
        // and currentXp is floored to a whole number.
        tweenXp = newXp + deltaXp;
        deltaXp -= Time.deltaTime * xpVelocity;
        currentXp = Mathf.FloorToInt(tweenXp);
        // A rising run (negative deltaXp) that floors above the target, or a falling run that
        // floors below it, is clamped to the target. That equality then ends the run in Update.
        if (deltaXp < 0 && currentXp > newXp)
        {
            currentXp = newXp;
        }
        else if (deltaXp > 0 && currentXp < newXp)
        {
            currentXp = newXp;
        }

        int level = xpChart.GetLevel(currentXp);
		
		
		int curXp = xpChart.GetXpForLevel(level);
		int nextXp = xpChart.GetXpForLevel(level+1);
		// If the chart has no higher level, nextXp is not above curXp, so the XP fill is set to 0
		// and no span is divided.
		if(nextXp > curXp)
		{
			GetComponent<XpBaseAttributeBar>().xpFill.fillAmount = getXp01(currentXp, curXp, nextXp);
		}
		else
		{
			GetComponent<XpBaseAttributeBar>().xpFill.fillAmount = 0;
		}

        //check for level up
		CheckNewLevel(level, nextXp, curXp);
    }

    private float getXp01(int currentXp, int baseXp, int nextXp)
    {
        // Gives the fraction of the way through the current level: 150 XP between 100 and 200
        // gives 0.5.
        return Mathf.Clamp01((float)(currentXp - baseXp) / (nextXp - baseXp));
    }

    private float getLevel01(int level)
    {
        // Level 1 maps to 0 and the top level maps to 1, so level 3 of 5 gives 0.5.
        return (level - 1f) / (xpChart.NumLevels - 1);
    }

    private void UpdateColor()
    {
        tweenFactor += tweenDirection * Time.deltaTime / tweenPeriod;
        imgIcon.tint = Color.Lerp(Color.white, tweenColor, Mathf.Clamp01(tweenFactor));

        if (tweenFactor >= 1.0f)
        {
            tweenDirection = -1.0f;
        }
        else if (tweenFactor <= 0.0f)
        {
            tweenDirection = 1.0f;
        }
    }

    private void UpdateLevel()
    {
        if (playLevelAnim)
        {
            // tweenLevel rises while lvlTweenTime is positive and falls once it is negated at 1.
            // Reaching 0 negates it back and ends the bounce, and CheckNewLevel makes it positive
            // again before a restart.
            tweenLevel = Mathf.Clamp01(tweenLevel + Time.deltaTime / lvlTweenTime);
            if (tweenLevel >= 1.0f)
            {
                lvlTweenTime = -lvlTweenTime;
            }
            else if (tweenLevel <= 0.0f)
            {
                lvlTweenTime = -lvlTweenTime;
                playLevelAnim = false;
            }

            Vector3 scale = textValue.cachedTransform.localScale;

            if (lvlTweenTime > 0)
            {
                float val = Easing.Circular(tweenLevel, fontOriginalScale.x, lvlUpScale);
                scale.x = val;
                scale.y = val;
            }
            else
            {
                float val = Easing.Circular(tweenLevel, lvlUpScale, fontOriginalScale.x);
                scale.x = val;
                scale.y = val;
            }

            textValue.cachedTransform.localScale = scale;
        }
    }
}
