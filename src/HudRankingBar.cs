/*
 * Drives a HUD bar whose filled width shows a rank value, with a localized label for the rank
 * category and three separator marks for score thresholds. UpdateRank sets a target width and
 * records the gap from the current width. Update then eases the sprite toward that target each
 * frame and keeps the label at the bar's end. Separators are placed from a MiniGameScore in Start
 * or ConfigureBar, whichever runs later, because both need the background width cached in Start.
 */
using UnityEngine;

public class HudRankingBar : MonoBehaviour
{

    public UISlicedSprite sprite, background;
    public UILabel rankLabel;
    float filledAmount;
    public GameObject separator_normal, separator_good, separator_perfect;
    public float tweenSpeed = 1.0f;
    Vector3 cachedScale;
    Vector3 textOffset;
    float scaleError;
    float newBarScale;
    MiniGameScore miniScore;
    bool started = false;

    public float GetBarWidth()
    {
        // The width is the background width times the fill fraction, rounded and never below 2:
        // 200 * 0.37 gives 74, and a fill of 0 gives 2.
        return Mathf.Max(2.0f, Mathf.Round(cachedScale.x * filledAmount));
    }

    void Start()
    {
        cachedScale = background.transform.localScale;
        // Stores the label's offset from the point "sprite position minus sprite scale", so Update
        // can keep the same offset as the width changes.
        textOffset = (rankLabel.transform.localPosition) - (sprite.transform.localPosition - sprite.transform.localScale);
        filledAmount = 0;
        scaleError = 0;
        rankLabel.text = string.Empty;
        UpdateSpriteScale();
        started = true;
        if (miniScore != null)
        {
            ConfigureSeparator(separator_normal, miniScore.gameCompletedNormal);
            ConfigureSeparator(separator_good, miniScore.gameCompletedGood);
            ConfigureSeparator(separator_perfect, miniScore.gameCompletedPerfect);
        }
    }

    public void Reset()
    {
        filledAmount = 0;
        rankLabel.text = string.Empty;
        UpdateSpriteScale();
    }

    public void ConfigureBar(MiniGameScore score)
    {
        miniScore = score;
        if (started)
        {
            ConfigureSeparator(separator_normal, miniScore.gameCompletedNormal);
            ConfigureSeparator(separator_good, miniScore.gameCompletedGood);
            ConfigureSeparator(separator_perfect, miniScore.gameCompletedPerfect);
        }
    }

    void ConfigureSeparator(GameObject sep, int percent)
    {

        Vector3 pos = sep.transform.localPosition;
        // Places the separator that percent of the background width away from the sprite origin
        // toward negative x; a width of 200 and 50 percent puts it 100 units to the left.
        pos.x = sprite.transform.localPosition.x - cachedScale.x * percent / 100.0f;
        sep.transform.localPosition = pos;
        sep.GetComponentInChildren<UISprite>().MakePixelPerfect();
    }

    private void UpdateSpriteScale()
    {
        Vector3 scale = cachedScale;
        scale.x = GetBarWidth();
        sprite.transform.localScale = scale;
    }

    public void UpdateRank(float rankValue, QTERank rankCategory)
    {
        filledAmount = rankValue;
        newBarScale = GetBarWidth();
        // The gap is the current width minus the target, so Update starts from the current width
        // and closes in; going from 100 to 60 gives a gap of 40.
        scaleError = sprite.transform.localScale.x - newBarScale;
        rankLabel.text = RankText(rankCategory);


    }

    public void Update()
    {
        if (Mathf.Abs(scaleError) > 0.01f)
        {
            //we apply the amount of scale we need to climb
            float newScale = newBarScale + scaleError;
            //we store the scale left to climb
            scaleError *= tweenSpeed;
            //the sprite need an integer scale to look good
            newScale = Mathf.Floor(newScale);
            //we copy because its a vector3
            Vector3 newScaleVector = cachedScale;
            newScaleVector.x = newScale;
            //we apply the whole new scale
            sprite.transform.localScale = newScaleVector;
            //we update the rank text position
            rankLabel.transform.localPosition = sprite.transform.localPosition - sprite.transform.localScale + textOffset;
            rankLabel.MakePositionPerfect();
        }
    }

    public string RankText(QTERank rank)
    {
        string key;
        switch (rank)
        {
            case QTERank.Normal:
                key = "TXT_hud_normal_hit";
                break;
            case QTERank.Good:
                key = "TXT_hud_good_hit";
                break;
            case QTERank.Perfect:
                key = "TXT_hud_perfect_hit";
                break;
            case QTERank.Bad:
                key = "TXT_hud_poor_hit";
                break;
            case QTERank.Null:
            default:
                key = "TXT_hud_tooslow_hit";
                break;

        }
        return TextManager.GetText(key);
    }
}
