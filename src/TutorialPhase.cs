/// <summary>
/// Steps of the main tutorial, in order; the number is the step number.
/// </summary>
public enum TutorialPhase
{
	Step1_PopupTutGym1 = 1,
	Step2_InsertName = 2,
	Step3_PopupTutGym3 = 3,
	Step4_ArrowMarket = 4,
	Step5_ArrowBuy = 5,
	Step6_ConfirmBuy = 6,
	Step7_PopupTutGym7 = 7,
	Step8_ArrowFight = 8,
	Step12_ArrowStartChallenge = 12,
	Step13_ArrowFight = 13,
	Step14_StartMatch = 14,
	Step15_MatchResult = 15,
	Step16_Reward = 16,
	Step17_New_Congratulations = 17,
	Step19_RedeemMission = 19,
	Step20_PopupEndTutorial = 20,
}

/// <summary>
/// Steps of the second (fight) tutorial; the number is the step number.
/// </summary>
public enum FightTutorSteps
{
	Fight_Step4_PlayMatch = 4,
	Fight_Step5_ConfirmChallenge = 5,
	Fight_Step6_PopupInfoOpponent = 6,
	Fight_Step7_ConfirmInfoOpponent = 7,
	Fight_Step8_PopupFightItem = 8,
	Fight_Step9_ConfirmFightItem = 9,
	Fight_Step10_ConfirmFight = 10,
}

/// <summary>
/// Tutor, hint and help texts; each name is also its localisation key.
/// </summary>
public enum TutorText
{
	HELP_BOOST_SHOP,
	HELP_BOXERS,
	HELP_BOXER_HIRED,
	HELP_BUYCENTRAL,
	HELP_BUYWORLD,
	HELP_SELLWORLD,
	HELP_SHOP,
	HELP_SHOP_EQUIP,
	HELP_TOURNAMENTS_LDB,
	HINT_BOOST_1,
	HINT_BOOST_2,
	HINT_BUY_ITEM,
	HINT_SLOT_UNLOCKED,
	TUTOR_BETTING_STEP_1,
	TUTOR_BETTING_STEP_3,
	TUTOR_FIGHT_STEP_3,
	TUTOR_FIGHT_STEP_4,
	TUTOR_GYM_STEP_1,
	TUTOR_GYM_STEP_3,
	TUTOR_GYM_STEP_7,
	TUTOR_GYM_STEP_17,
	TUTOR_GYM_STEP_20,
}

/// <summary>
/// Screens whose first visit is reported once.
/// </summary>
public enum FirstTimeEvent
{
	GymRankingGlobal,
	GymTrophies,
}
