/*
 * Drives the stat bars that are its direct children, refreshing or locking all of them. A stat
 * gain goes to the child named after the stat, whose StatBarAnimation animates toward the stat's
 * capped XP while the XP gain clip plays. FlashStat shows a child's white overlay, runs its alpha
 * tween and hides the overlay when the tween finishes.
 */
using UnityEngine;

public class StatsPanel : MonoBehaviour
{
	public AudioClip xpGainClip;
	
	public void RefreshData(AbstractCharacter character)
	{
		foreach (Transform child in transform)
		{
			CharacterStat stat = child.GetComponent<CharacterStat>();
			if (stat)
			{
				stat.RefreshData(character);
			}
		}
	}
	
	public void SetTrainingLocked(bool locked)
	{
		foreach (Transform child in transform)
		{
			UITools.SetActive(child, "slc_locked", locked);
		}
	}
	
	public void OnStatGainAction(BonusAnimations.BonusAction action)
	{
		XpBasedAttribute attribute = CharacterManager.CurrentCharacter().GetStat(action.actionParam);
		PlayStatUpgrade(CharacterManager.CurrentCharacter(), attribute, action.actionGain);
		NGUITools.PlaySound(xpGainClip);
	}
	
	public void OnUpdateStat(string statName, int delta)
	{
		XpBasedAttribute attribute = CharacterManager.CurrentCharacter().GetStat(statName);
		PlayStatUpgrade(CharacterManager.CurrentCharacter(), attribute, delta);
		NGUITools.PlaySound(xpGainClip);
	}

	public void FlashStat(string statName)
	{
		Transform statPanel = transform.FindChild(statName);

		TweenAlpha tween = statPanel.FindChild("white").GetComponent<TweenAlpha>();
		tween.gameObject.SetActive(true);
		tween.Reset();
		tween.Play(true);
		
		tween.onFinished = delegate (UITweener tweener)
		{	
			tweener.gameObject.SetActive(false);			
		};
	}

	private void PlayStatUpgrade(AbstractCharacter character, XpBasedAttribute stat, int delta)
	{
		Transform statPanel = transform.FindChild(stat.name);
		// The target is the stat's capped XP; delta is used only as the popup text.
		statPanel.GetComponent<StatBarAnimation>().SetNewValue(stat.name, stat.cappedXp, delta);
	}
}
