/*
 * Starts flying bonus icons that travel from spawnPosition to endPosition through the
 * BonusAnimations singleton, each carrying an action that applies a coin, gem or stat gain to
 * target. Each method returns the resulting DOTween Sequence, or null when the gain is zero or
 * negative.
 */
using UnityEngine;
using DG.Tweening;

public class PlayBonusAnimation : MonoBehaviour {

    public Transform spawnPosition;
    public Transform endPosition;
    public GameObject target;

    public enum BonusType
    {
        COINS,
        GEMS,
        STAT
    }

    public Sequence PlayCoinsGain(int gain)
    {
        if(gain > 0)
            return BonusAnimations.Instance.SpawnBonus("ico_coins", false, spawnPosition.position, endPosition.position, BonusAnimations.BonusAction.CreateCreditsGainAction(gain, VirtualCurrency.Type.Coins, target), true);

        // Callers must handle null here, because a gain of 0 or less spawns nothing.
        return null;
    }

    public Sequence PlayGemsGain(int gain)
    {
        if(gain > 0)
            return BonusAnimations.Instance.SpawnBonus("ico_dollars", false, spawnPosition.position, endPosition.position, BonusAnimations.BonusAction.CreateCreditsGainAction(gain, VirtualCurrency.Type.Gems, target), true);

        return null;
    }

    public Sequence PlayStatGain(string statName, int gain)
    {
        // statName must be a key of IconMapping.stats_icons, and the same name goes to the stat
        // action.
        if (gain > 0)
            return BonusAnimations.Instance.SpawnBonus(IconMapping.stats_icons[statName], true, spawnPosition.position, endPosition.position, BonusAnimations.BonusAction.CreateStatGainAction(gain, statName, target), true);

        return null;
    }
}
