using UnityEngine;

/// <summary>
/// A training boost shop entry, buyable only for the chosen training and only while it adds a
/// boost the training does not have yet.
/// </summary>
public class ShopTrainingBoost : ShopBaseItem
{
	public void CheckItemEnabled(TrainingActivity training, TrainingBoost current)
	{
		bool enable = training != null && product != null;
		if (enable && !string.IsNullOrEmpty(item.train_cat))
			enable = item.train_cat == training.category;
		if (enable && current != null)
		{
			enable = false;
			foreach (ItemAction action in item.actions)
			{
				for (int i = 0; i < CharacterAttributes.numStats; i++)
				{
					if (action.descriptor.IsStatSet(i) && current.GetBoost(CharacterAttributes.stats[i]) < action.updgradeValues[0])
						enable = true;
				}
			}
		}
		UIImageButtonEx button = btnBuy.GetComponent<UIImageButtonEx>();
		if (button != null)
			button.isEnabled = enable;
	}
}
