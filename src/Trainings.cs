using UnityEngine;

/// <summary>
/// The current boxer's trainings and minigames, those of its weight; a tap opens the details of the
/// one chosen, which the context keys "Training/Activity/TrainingId" and "TrainingCat" name.
/// </summary>
public class Trainings : MonoBehaviour
{
	public GameObject detailsView;
	public BasicList scrollList;

	void RefreshContents()
	{
		Character boxer = CharacterManager.CurrentCharacter();
		TrainingDB activities = Singleton<GameDatabase>.Instance.TrainingActivities;

		scrollList.Clear(false);
		foreach (TrainingActivity training in activities.trainings.FindAll(t => t.weight_category == boxer.Weight))
		{
			AddRow(training, boxer);
		}
		foreach (TrainingActivity mini in activities.minigames.FindAll(t => t.weight_category == boxer.Weight))
		{
			AddRow(mini, boxer);
		}

		// The minigames' play counters and rests as the server keeps them, for the details' checks.
		Singleton<MiniGameManager>.Instance.Synchronize().Send();
	}

	void AddRow(TrainingActivity activity, Character boxer)
	{
		GameObject row = scrollList.Add();
		UITools.SetLocalizedText(row.transform, "txt_name", activity.activity_id);
		UITools.SetLabelDecrement(row.transform, "txt_energy", activity.GetEnergyCost(boxer));
		UITools.FillPrice(row.transform.FindChild("price").gameObject, activity.price);
		UITools.SetActive(row.transform, "running", boxer.RunningTasks().Exists(t => t.subActivity == activity));
		UIEventListener.Get(row).onClick = (GameObject go) => OnTrainingSelected(activity);
	}

	void OnTrainingSelected(TrainingActivity activity)
	{
		UIManager.Context.SetString("Training/Activity/TrainingId", activity.id);
		UIManager.Context.SetString("Training/Activity/TrainingCat", activity.category);
		UIManager.ShowView(detailsView, UIManager.OpenMode.SubPanel);
	}
}
