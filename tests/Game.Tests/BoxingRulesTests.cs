/*
 * Checks the loading of the boxing rule tables. ScoreSystem.Load reads two CSV tables from one
 * string: score rows keyed by weight class, then the gym power increments per level. Each table
 * has a header line and a type line before its rows. The tests also check GymPower's level
 * clamping and unknown weights, culture-independent decimals, and SimulationParams.FromCSV, which
 * fills fields from PARAM;VALUE rows.
 */
using System.Globalization;
using BoxingRules;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class BoxingRulesTests
	{
		/// <summary>
		/// The second table starts at the LEVEL header. Each weight's five damage columns become
		/// its damageScores, in column order.
		/// </summary>
		const string ScoreData =
			"WEIGHT;RoundScore;KoScore;BonusKO;LowestDamage;LowDamage;NormalDamage;HighDamage;HighestDamage\n" +
			"string;int;int;int;int;int;int;int;int\n" +
			"LIGHT;100;300;200;1;2;4;6;10\n" +
			"MIDDLE;110;310;210;1;2;4;6;11\n" +
			"HEAVY;120;320;220;1;2;4;6;12\n" +
			"LEVEL;LIGHT;MIDDLE;HEAVY\n" +
			"int;float;float;float\n" +
			"0;0;0;0\n" +
			"1;0.05;0.1;0.2\n" +
			"2;0.25;0.5;0.75\n";

		static ScoreSystem Load()
		{
			ScoreSystem scores = new ScoreSystem();
			scores.Load(ScoreData);
			return scores;
		}

		[Fact]
		public void ScoreSystem_LoadsScoreRowsByWeightAndTheGymPowerTable()
		{
			ScoreSystem scores = Load();

			Assert.Equal(3, scores.scoreMultipliers.Count);
			ScoreParams heavy = scores.scoreMultipliers["HEAVY"];
			Assert.Equal(120, heavy.RoundScore);
			Assert.Equal(320, heavy.KoScore);
			Assert.Equal(220, heavy.BonusKO);
			Assert.Equal(new[] { 1, 2, 4, 6, 12 }, heavy.damageScores);
			Assert.Equal(0.5f, scores.gpTable.GetIncrement("MIDDLE", 2));

			// A machine that writes decimals with a comma reads the same dot-decimal data.
			CultureInfo culture = CultureInfo.CurrentCulture;
			// de-DE writes 0.5 as "0,5". Parsing under it still has to read the data's dot
			// decimals, and the finally block restores the culture for later tests.
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				Assert.Equal(0.5f, Load().gpTable.GetIncrement("MIDDLE", 2));
				CSVImporter importer = new CSVImporter("rate\nfloat\n0.5\n", true, true);
				// MoveNext steps onto the first data row, after the header and type lines.
				importer.MoveNext();
				Assert.Equal(0.5f, importer.GetFloat(0));
			}
			finally
			{
				CultureInfo.CurrentCulture = culture;
			}
		}

		/// <summary>
		/// Levels clamp to the table's range 0–2: HEAVY 99 gives level 2's 0.75 and LIGHT -3 gives
		/// level 0's 0. Weight lookup is case-sensitive, so "light" and SUPER both give 0.
		/// </summary>
		[Theory]
		[InlineData("LIGHT", 1, 0.05f)]
		[InlineData("HEAVY", 1, 0.2f)]
		[InlineData("HEAVY", 99, 0.75f)]
		[InlineData("LIGHT", -3, 0f)]
		[InlineData("light", 2, 0f)]
		[InlineData("SUPER", 2, 0f)]
		public void GymPower_ClampsTheLevel_AndUnknownWeightsGiveZero(string weight, int level, float increment)
		{
			Assert.Equal(increment, Load().gpTable.GetIncrement(weight, level));
		}

		[Fact]
		public void SimulationParams_ReadRowsInOrder_AndKeepCounterAttackWithoutItsRow()
		{
			const string data =
				"PARAM;VALUE\nstring;value\n" +
				"ROUND_TIME;45\nNUM_ROUNDS;5\nNUM_ROUNDS_TO_WIN;3\nKO_TIMEOUT;8\n" +
				"MAX_KO_RECOVERY;8\nMIN_KO_RECOVERY;3\nKO_RECOVERY_MAX_EXTRA_TIME;2\nKOREC_K1;2\nKOREC_K2;-10\n" +
				"TUTORIAL_ATT_BEFORE_CRIT;4\nMIN_DAMAGE;2\nSUPER_ATTACK_START;20\nSUPER_DEFENSE_START;25\n" +
				"RESET_INSTANT_ROUND_START;\nRESET_INSTANT_AFTER_KO;0\n";
			SimulationParams sim = ScriptableObject.CreateInstance<SimulationParams>();
			// The data has no USE_COUNTER_ATTACK row, so the value set here must survive FromCSV.
			sim.USE_COUNTER_ATTACK = false;

			sim.FromCSV(data);

			Assert.Equal(45f, sim.ROUND_TIME);
			Assert.Equal(5, sim.NUM_ROUNDS);
			Assert.Equal(-10f, sim.KOREC_K2);
			Assert.Equal(25, sim.SUPER_DEFENSE_START);
			Assert.False(sim.RESET_INSTANT_ROUND_START);
			Assert.True(sim.RESET_INSTANT_AFTER_KO);
			Assert.False(sim.USE_COUNTER_ATTACK);
		}
	}
}
