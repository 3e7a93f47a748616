/*
 * Draws one challenge row and keeps it current. RefreshData stores the challenge and its
 * availability, then UpdateContents picks one of three states: locked with rematches, locked
 * waiting for new fights, or available. While the timer is shown, Update counts down to the unlock
 * date. When the date passes it hides the timer and sets _update, so the row redraws on the
 * following frame. Clicking the play button sends OnChallengeSelected upward with this row.
 */
using UnityEngine;
using System;

public class ChallengeListItem : MonoBehaviour
{
	public GameObject 	btnPlay;
	public GameObject 	timer;
	public GameObject 	energy;
	public GameObject 	prizes;
	public GameObject[] boxerHeads;
	public GameObject 	txtStatus;

	public Color		barColorMulti;
	public Color		barColorSingle;
	
	public Color 		pending;
	public Color		normal;
	
	public UISprite		imageBar;
	public UISprite		bacground;
	
	Challenge			_challenge;
	/// <summary>
	/// Copy of the challenge's is_available taken in RefreshData; it gates the play button in every
	/// state.
	/// </summary>
	bool				_available;
	bool				_update;
	/// <summary>
	/// Set to -1 when a waiting state starts; the countdown never produces -1, so it cannot match
	/// the first value.
	/// </summary>
	private int lastTime;

	void Start()
	{
	
	    UIEventListener.Get(btnPlay).onClick = (go) =>
	    {
	    	SendMessageUpwards("OnChallengeSelected", gameObject);
	    };
	}

	public bool update
	{
		// The assigned value is ignored: assigning anything, even false, requests a redraw.
		set { _update = true; }
	}

	void Update()
	{
		if(_update)
			UpdateContents(ChallengeClient.Now);
			
		if(timer.activeSelf)
		{
			// Seconds left, rounded up; negative once the unlock date has passed.
			int newTime = DateTimeUtils.CeilDeltaSeconds(_challenge.UnlockDate, ChallengeClient.Now);
			
			// time left
			if(newTime >= 0)
			{
				if(TimerHelper.CheckTimeChanged(lastTime, newTime))
				{
					UITools.SetLabelTime(timer, newTime);
					lastTime = newTime;
				}
			}
			else
			{
				// Hiding the timer stops the countdown; UpdateChallenge defers the redraw to the
				// next Update.
				timer.SetActive(false);
				UpdateChallenge();
			}
		}
	}

	public Challenge Descriptor { get { return _challenge;	} }

	public bool IsRecovery { get { return timer.activeSelf; } }

	public void RefreshData(Challenge arena)
	{
		_challenge 	= arena;
		_available 	= arena.is_available;
		UpdateContents(ChallengeClient.Now);
	}

	void UpdateContents(DateTime now)
	{		
	     if (_challenge.MultiMatch)
		{
	    	imageBar.color = barColorMulti;
		}
		else
		{
	        imageBar.color = barColorSingle;
		}


		// Locked with rematches shows opponent heads, locked without them shows the status text,
		// and unlocked shows costs and prizes.
		if(_challenge.IsLocked(now))
		{
            if (_challenge.HasRematches())
			{
                SetWaitingRematch();
			}
            else
			{
				SetWaitingForNewFights();
			}
		}
		else
		{
			SetAvailable();
		}

		_update = false;
	}

	public void SetWaitingForNewFights()
	{
		energy.SetActive(false);
		prizes.SetActive(false);
		// SetPrizes enables this label again when the row becomes available.
		transform.FindChild("txt_reward").GetComponent<UILabel>().enabled = false;
		UITools.SetLocalizedText(btnPlay, "TXT_fight_now");
		btnPlay.GetComponent<UIImageButtonEx>().isEnabled = _available;
		timer.SetActive(true);
		lastTime = -1;
		
		bacground.color = pending;
		txtStatus.SetActive(true);

		DisableHeads();
	}
	
	public void SetWaitingRematch()
	{
		energy.SetActive(false);
		prizes.SetActive(false);
		transform.FindChild("txt_reward").GetComponent<UILabel>().enabled = false;
		UITools.SetLocalizedText(btnPlay, "TXT_fight_now");
		btnPlay.GetComponent<UIImageButtonEx>().isEnabled = _available;
		timer.SetActive(true);
		lastTime = -1;

		bacground.color = pending;
		txtStatus.SetActive(false);

		SetBoxerHead();
	}

	public void SetAvailable()
	{
		SetEnergy();
		SetPrizes();
		UITools.SetLocalizedText(btnPlay, "TXT_confirm");
		// Unlike the waiting states, the button also needs HasFights here.
		btnPlay.GetComponent<UIImageButtonEx>().isEnabled = _available && _challenge.HasFights;
		timer.SetActive(false);
		bacground.color = normal;
		txtStatus.SetActive(false);

		bacground.color = normal;
		SetBoxerHead();
	}

	private void SetEnergy()
	{
		energy.SetActive(true);

		Transform t_txtlabel  	= energy.transform.GetChild(0);
		Transform t_txtvalue  	= energy.transform.GetChild(1);
		UITools.SetLocalizedText(t_txtlabel, "TXT_energy_cost");
		UITools.SetLabelDecrement(t_txtvalue, _challenge.EnergyCost);

		energy.GetComponent<TextRelativeLayout>().DoLayout();
	}

	private void SetPrizes()
	{
		prizes.SetActive(true);

		UITools.FillCreditsGain(prizes, _challenge.Reward.coins, _challenge.Reward.gems);

		// Position the reward label
		Bounds bounds 			= NGUIMath.CalculateRelativeWidgetBounds(prizes.transform);
		Transform txt_reward 	= transform.FindChild("txt_reward");
		txt_reward.GetComponent<UIWidget>().enabled = true;

		Vector3 newPos 			= txt_reward.localPosition;
		// Places the reward label 30 units left of the prizes' width; prizes at x 200 and 120 wide
		// put it at x 50.
		newPos.x 				= prizes.transform.localPosition.x - bounds.size.x - 30f;
		txt_reward.localPosition= newPos;
	}
	private void SetBoxerHead()
	{
		// A single match shows the name and puts the level bar at x 507; several matches hide the
		// name and use x -710 on each head.
		if(_challenge.NumMatches == 1)
		{
			boxerHeads[0].SetActive(true);
			boxerHeads[0].GetComponentInChildren<SnapTexture>().SetBoxer( _challenge.GetMatch(0).Model );
			UITools.SetActive(boxerHeads[0], "txt_boxer_name", true);
			UITools.SetFormattedText(boxerHeads[0].transform, "txt_boxer_name", "{0} \"{1}\"", _challenge.GetMatch(0).Name, _challenge.GetMatch(0).Alias);

			//move level label
			Transform t_level		= boxerHeads[0].transform.FindChild("level");
			Vector3 pos				= t_level.localPosition;
			pos.x					= 507f;
			t_level.localPosition 	= pos;

			t_level.GetComponent<LevelBar>().RefreshData(_challenge.GetMatch(0));
		}
		else
		{
			UITools.SetActive(boxerHeads[0], "txt_boxer_name", false);
			// Expects boxerHeads to hold at least NumMatches entries.
			for(int idx = 0; idx < _challenge.NumMatches; idx++)
			{
				boxerHeads[idx].SetActive(true);
				boxerHeads[idx].GetComponentInChildren<SnapTexture>().SetBoxer( _challenge.GetMatch(idx).Model );

				//move level label
				Transform level			= boxerHeads[idx].transform.FindChild("level");
				Vector3 pos				= level.localPosition;
				pos.x					= -710f;
				level.localPosition 	= pos;
				level.GetComponent<LevelBar>().RefreshData(_challenge.GetMatch(idx));
			}
		}

		// Heads beyond the match count are hidden.
		for(int i = _challenge.NumMatches; i < boxerHeads.Length; i++)
		{
			boxerHeads[i].SetActive(false);
		}
	}

	private void DisableHeads()
	{
		for(int i = 0; i < boxerHeads.Length; i++)
		{
			boxerHeads[i].SetActive(false);
		}
	}

	void UpdateChallenge()
	{
		_update = true;
	}
}
