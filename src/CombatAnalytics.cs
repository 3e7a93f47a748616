using UnityEngine;

/// <summary>
/// Sends analytics and tutorial progress for match skip, pause and start actions. Every method does
/// nothing when the PlayerData singleton is missing. Fight simulations report under FIGHT_SKIP, and
/// every other simulation mode reports under BET_FIGHT_SKIP.
/// </summary>
public static class CombatAnalytics
{
	public static void SkipSecond(SimulationConfig.SimulationMode simMode)
	{
		if (Singleton<PlayerData>.Instance == null) return;
		// While the tutorial is incomplete, a second skip reports nothing.
		if (Singleton<PlayerData>.Instance.Tutorial.Completed)
		{
			if (simMode == SimulationConfig.SimulationMode.FIGHT_SIM)
			{
				Analytics.SendDesignEvent(Analytics.EventArea.GP, "FIGHT_SKIP", "SecondSkip", "View");
			}
			else
			{
				Analytics.SendDesignEvent(Analytics.EventArea.GP, "BET_FIGHT_SKIP", "SecondSkip", "View");
			}
		}
	}

	public static void Skip(SimulationConfig.SimulationMode simMode)
	{
		if (Singleton<PlayerData>.Instance == null) return;
		// During the tutorial, the first skip is logged as a tutorial step instead of a design
		// event.
		if (!Singleton<PlayerData>.Instance.Tutorial.Completed)
			Analytics.SendOptionalEvent(Analytics.EventArea.NULL, "TUTORIAL", "Step14.1_op_Skip1Match", true);
		else
		{
			if (simMode == SimulationConfig.SimulationMode.FIGHT_SIM)
			{
				Analytics.SendDesignEvent(Analytics.EventArea.GP, "FIGHT_SKIP", "FirstSkip");
			}
			else
			{
				Analytics.SendDesignEvent(Analytics.EventArea.GP, "BET_FIGHT_SKIP", "FirstSkip");
			}
		}
	}
	public static void StartMatch()
	{
		if (Singleton<PlayerData>.Instance == null) return;

		// This only advances the tutorial; once the tutorial is completed, starting a match sends
		// nothing.
		if (!Singleton<PlayerData>.Instance.Tutorial.Completed)
		{
			Singleton<PlayerData>.Instance.Tutorial.mainTutorial.DoStep(TutorialPhase.Step14_StartMatch);
		}
	}

	public static void OnPause(SimulationConfig.SimulationMode simMode)
	{
		if (Singleton<PlayerData>.Instance == null) return;
		// Reports the same SecondSkip view event as SkipSecond, under the same tutorial condition.
		if (Singleton<PlayerData>.Instance.Tutorial.Completed)
		{
			if (simMode == SimulationConfig.SimulationMode.FIGHT_SIM)
			{
				Analytics.SendDesignEvent(Analytics.EventArea.GP, "FIGHT_SKIP", "SecondSkip", "View");
			}
			else
			{
				Analytics.SendDesignEvent(Analytics.EventArea.GP, "BET_FIGHT_SKIP", "SecondSkip", "View");
			}
		}
	}
}
