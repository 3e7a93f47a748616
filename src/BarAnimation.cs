/*
 * Animates a fill bar toward a new percentage over about animTime seconds, pulsing the icon tint
 * while it moves and spawning a popup that shows the change. SetNewValue sets the target and a
 * fixed speed, Update moves the fill each frame until it is within 0.005 of the target, and Stop
 * resets the tint and halts the motion.
 */
using UnityEngine;

public class BarAnimation : MonoBehaviour 
{
	public float animTime;
	public Color tweenColor;
	public float tweenPeriod;
	public UILabel textValue;
	public UIFilledSprite levelBar;
	public UISprite imgIcon;
	
	public PopupSpawner spawner;
	public Vector3 spawnOffset;
	
	private bool playing;
	private float newValue;
	
	private float tweenFactor;
	private float tweenDirection;
	private float deltaEnergy;
	private float energyVelocity;

	public void SetNewValue(int val, int valDelta)
	{
		// A call made while already playing keeps the current tint phase and only changes the
		// bar's target.
		if (!playing)
		{
			tweenFactor = 0.0f;
			tweenDirection = 1.0f;
		}
		
		// val is a percentage, so 75 becomes a fill of 0.75. The speed comes from the remaining
		// gap so the bar arrives in about animTime seconds: a gap of 0.5 over 2 s gives 0.25 per
		// second.
		newValue = val * 0.01f;
		deltaEnergy = newValue - levelBar.fillAmount;
		energyVelocity = deltaEnergy / animTime;
		Vector3 popupPos = spawner.transform.InverseTransformPoint(imgIcon.transform.position);
		popupPos += spawnOffset;
		spawner.Spawn(popupPos,UITools.FormatRelValue(valDelta));
		playing = true;
	}
	
	public void Stop()
	{
		imgIcon.tint = Color.white;
		playing = false;
	}
	
	public void Update()
	{
		if (playing)
		{
			//handle energy value
			if (Mathf.Abs(newValue - levelBar.fillAmount) > 0.005f)
			{
				deltaEnergy -= energyVelocity * Time.deltaTime;
				// deltaEnergy and energyVelocity share a sign until the target is passed. A
				// negative product means the remaining gap crossed zero, so the bar snaps to the
				// target.
				if (deltaEnergy * energyVelocity < 0)
				{
					deltaEnergy = 0;
				}
				float newLevelValue = newValue - deltaEnergy;
				if (newLevelValue < 0)
				{
					newLevelValue = 0;
				}
				else if (newLevelValue > 1.0f)
				{
					newLevelValue = 1.0f;
				}
				levelBar.fillAmount = newLevelValue;
				
				//tween icon color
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
			else
			{
				levelBar.fillAmount = newValue;
				imgIcon.tint = Color.white;
				playing = false;
			}
			
			UITools.SetLabelValue(textValue, Mathf.CeilToInt(levelBar.fillAmount * 100));
		}
	}
}
