using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The results of the minigame just played: its rank and stat gains. Proceeding sends
/// MiniGameCompleted, gives the gains to the boxer, counts the play and goes back to the details.
/// </summary>
public class MinigameResults : MonoBehaviour
{
	public GameObject gains;
	public GameObject btnProceed;

	MinigameConfiguration config;

	void Start()
	{
		UIEventListener.Get(btnProceed).onClick = OnProceed;
	}

	void RefreshContents()
	{
		config = Singleton<MiniGameManager>.Instance.MiniConfig;
		UITools.SetLocalizedText(transform, "txt_title", config.gameInfo.activity_id);
		UITools.SetLabelText(transform, "txt_rank", config.results.performance.ToString());
		UITools.FillStatsGains(gains, config.results.statsGains);
	}

	void OnProceed(GameObject btn)
	{
		MiniGameCompleted cmd = new MiniGameCompleted(config.gameInfo, config.results, config.boxer);
		cmd.OnComplete += (AsyncCommand obj) => {
			Singleton<TrainingManager>.Instance.ApplyGains(config.gameInfo, new SortedList<string, int>(config.results.statsGains), null, config.boxer);
			Singleton<MiniGameManager>.Instance.UpdateMinigameCounter(config.gameInfo, config.boxer.id);
			UIManager.Instance.Back(1);
		};
		cmd.Send();
	}
}
