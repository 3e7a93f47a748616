/*
 * Shows the current character's energy as a fill bar, a label and a restore timer, and polls the
 * character every frame. When the value changes, UpdateBarState jumps the bar to the new level and
 * lays a slice over the old-to-new range, tinted for gain or loss. The slice fades out over
 * deltaEffectTime while the icon plays its color tween. SetValue and SetEmpty set the display
 * directly and cancel any running delta effect, and the plus button opens the energy shop.
 */
using UnityEngine;

public class EnergyBar : MonoBehaviour {
	public UISprite imgIcon;
	public UIFilledSprite levelBar;
	public UILabel textValue;
	public GameObject timer;
	public UISpriteSlice deltaEnergy;
	
	public PopupSpawner spawner;
	public Vector3 spawnOffset;
	
	public float deltaEffectTime;
	public Color deltaEffectInc;
	public Color deltaEffectDec;
	
	private int currentValue;
	private TimerHelper timerHelper;
	private bool restoring;
	
	void Awake()
	{
		// TimerHelper must exist before Start or any RefreshData call, because SetRestore uses it.
		timerHelper = new TimerHelper();
		restoring = false;
	}
	
	// Use this for initialization
	void Start ()
	{
		if (!levelBar)
		{
			levelBar = transform.FindChild("pgsb_energybar").GetComponentInChildren<UIFilledSprite>();
		}

		if (!textValue)
		{
			textValue = transform.FindChild("txt_boxer_energy").GetComponent<UILabel>();
		}
		
		//add button listener
		GameObject plusBtn = transform.FindChild("btn_plus").gameObject;
		UIEventListener btnListener = plusBtn.GetComponent<UIEventListener>();
		btnListener.onPress = OnBtnPlus;
	}

	public void OnBtnPlus(GameObject go, bool pressed)
	{
		//fix issue with comming from a touch that passes through the store button
		if(SingletonMonobehavior<Tutorial>.Instance.TutorialInProgress)
			return;

		if (pressed)
		{
			//Show popup
			Shorcuts.GoToEnergyShop();
		}
	}

	public void RefreshData(Character character)
	{
		if (character != null)
		{
			SetValue(character);
		}
		else
		{
			SetEmpty();
		}
	}
	
	public void EnergyChanged(Character character, int delta)
	{
		//spawner
		spawner.SpawnLocal(imgIcon.transform.position, spawnOffset, delta);
		// This updates currentValue, so the next Update sees no difference and does not animate
		// the same change twice.
		UpdateBarState(character.energy);
	}
	
	public void SetEmpty()
	{
		currentValue = 0;
		levelBar.fillAmount = 0;
		textValue.text = string.Empty;
		StopRestore();
		StopDeltaAnim();
	}
	
	public void SetValue(Character character)
	{
		// currentValue is the last value shown. Update compares it with the live energy to catch
		// changes that arrived without EnergyChanged.
		currentValue = character.energy.value;
		levelBar.fillAmount = Mathf.Clamp01(character.energy.valuePercent());
		UITools.SetLabelValue(textValue, character.energy.value);
		SetRestore(character.energy);
		StopDeltaAnim();
	}
	
	void Update()
	{
		Character currentCharacter = CharacterManager.CurrentCharacter();
		if (currentCharacter == null)
			return;
		
		//check for energy updates
		if (currentCharacter.energy.value != currentValue)
		{
			UpdateBarState(currentCharacter.energy);
		}
		
		UpdateRestore(currentCharacter.energy);
		UpdateDeltaAnim();
	}
	
	private void StopRestore()
	{
		restoring = false;
		timer.SetActive(false);
	}
	
	private void SetRestore(RestorableEnergy energy)
	{
		if (energy.restoring)
		{
			restoring = true;
			// The time left until the next restore is the rate minus the elapsed restore time. For
			// example, a rate of 300 and a restoreTime of 120 leave 180.
			timerHelper.SetTime(energy.rate - energy.restoreTime);
			timerHelper.FormatTime(timer);
		}
		else
		{
			restoring = false;
			timerHelper.SetTime(-1);
			timer.SetActive(false);
		}
	}
	
	private void UpdateRestore(RestorableEnergy energy)
	{
		// A change in the restoring state re-runs the full setup, which shows or hides the timer.
		// Otherwise only the countdown is refreshed.
		if (restoring != energy.restoring)
		{
			SetRestore(energy);
		}
		else if (restoring)
		{
			timerHelper.UpdateTime(energy.rate - energy.restoreTime, timer);
		}
	}
	
	private void UpdateBarState(RestorableEnergy energy)
	{
		//set deltaAnim
		float value = energy.valuePercent();
		// Equal values fall into the decrease branch and use the decrease color.
		if (currentValue < energy.value)
		{
			//anim a inc
			PlayDeltaAnim(levelBar.fillAmount, value, deltaEffectInc);
		}
		else
		{
			//anim a dec
			PlayDeltaAnim(levelBar.fillAmount, value, deltaEffectDec);
		}
		
		currentValue = energy.value;
		levelBar.fillAmount = value;
		UITools.SetLabelValue(textValue, currentValue);
	}
	
	private void PlayDeltaAnim(float startValue, float endValue, Color deltaColor)
	{
		deltaEnergy.gameObject.SetActive(true);
		// The slice spans from the old fill to the new one, for example 0.4 to 0.6 on a gain,
		// which marks the changed portion.
		deltaEnergy.fillStart = startValue;
		deltaEnergy.fillAmount = endValue;
		deltaEnergy.alpha = 1.0f;
		deltaEnergy.color = deltaColor;
		TweenColor energySpriteColorAnim = imgIcon.GetComponent<TweenColor>();
		// Calling Play and then Reset restarts the icon tween from its beginning even if it was
		// mid-run. OnTweenComplete resets it again when it ends.
		energySpriteColorAnim.Play(true);
		energySpriteColorAnim.Reset();
		energySpriteColorAnim.onFinished = OnTweenComplete;
	}
	
	private void OnTweenComplete(UITweener tw)
	{
		tw.Reset();
	}
	
	private void StopDeltaAnim()
	{
		deltaEnergy.gameObject.SetActive(false);
		TweenColor energySpriteColorAnim = imgIcon.GetComponent<TweenColor>();
		energySpriteColorAnim.Sample(0.0f, false);
		energySpriteColorAnim.enabled = false;
	}
	
	private void UpdateDeltaAnim()
	{
		if (deltaEnergy.gameObject.activeSelf)
		{
			// Alpha drops by 1 over deltaEffectTime seconds. Once it falls to 0.05 or below, the
			// slice is hidden and the icon tween is cleared.
			deltaEnergy.alpha -= (Time.deltaTime / deltaEffectTime);
			if (deltaEnergy.alpha <= 0.05f)
			{
				StopDeltaAnim();
			}
		}
	}
}
