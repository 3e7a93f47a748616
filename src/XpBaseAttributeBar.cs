/*
 * Base bar for XP-driven attributes. It fills the level bar from the attribute's value percent,
 * fills the XP bar from its XP residual when showXpDetails is set, and writes the value label.
 * ExecuteInEditMode makes it run in the editor as well.
 */
using UnityEngine;

[ExecuteInEditMode]
public class XpBaseAttributeBar : MonoBehaviour
{	
	public UIFilledSprite levelBar;
	public UILabel value;
	public UIFilledSprite xpFill;
	public bool showXpDetails = true;

	public void ResetBar()
	{
		if (levelBar)
		{
			levelBar.fillAmount = 0.0f;
		}
		
		if (xpFill)
		{
			xpFill.fillAmount = 0.0f;
		}
		
		if (value)
		{
			value.text = string.Empty;
		}
	}
	
	public void UpdateBar(XpBasedAttribute attribute)
	{
		// Any running StatBarAnimation is stopped and seeded with the attribute's capped XP, so
		// its next animation starts from the value shown here.
		if (GetComponent<StatBarAnimation>())
        {
            StatBarAnimation anim = GetComponent<StatBarAnimation>();
            anim.Stop();
            if (attribute != null)
            {
                anim.xp = attribute.cappedXp;
            }
        }

		if (attribute != null)
        {
			if (levelBar)
			{
				levelBar.fillAmount = attribute.valuePercent();
			}
			
            value.text = attribute.value.ToString();

            if (showXpDetails)
            {
				float xpPercent = attribute.GetXpResidual();

	            if (xpFill)
	            {
					xpFill.fillAmount = xpPercent;
	            }
			}
        }
        else
        {
			UITools.SetLabelValue(value, 0);
        }
	}
}
