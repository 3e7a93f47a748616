/*
 * Checks that XpTable turns semicolon-separated text (column names, then types, then one row per
 * level) into one XpChart per column. It checks that a chart's level is the count of thresholds
 * reached, and that XpBasedAttribute combines base XP, modifier and boost and caps earned XP.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace Game.Tests
{
	public class XpTableTests
	{
		/// <summary>
		/// The empty training_level cell at level 3 makes that column expect two levels while
		/// strength expects three.
		/// </summary>
		const string XpData =
			"LEVEL;strength;training_level\n" +
			"int;int;int\n" +
			"1;0;0\n" +
			"2;100;50\n" +
			"3;250;\n";

		const string LevelData =
			"LEVEL;LIGHT;HEAVY\n" +
			"int;int;int\n" +
			"1;0;0\n" +
			"2;200;300\n";

		/// <summary>
		/// Builds a chart directly from ascending thresholds, bypassing table parsing.
		/// </summary>
		static XpChart Chart(params int[] thresholds)
		{
			XpChart chart = new XpChart("test");
			chart.SetChart(new List<int>(thresholds));
			return chart;
		}

		[Fact]
		public void Tables_LoadChartsPerColumn_AndGiveLevels()
		{
			XpTable table = new XpTable();
			table.LoadXpTable(XpData);
			table.LoadLevelTable(LevelData);

			XpChart strength = table.GetChart("strength");
			Assert.Equal(3, strength.NumLevels);
			// 120 reaches thresholds 0 and 100 but not 250, giving level 2.
			Assert.Equal(2, strength.GetLevel(120));
			Assert.Equal(2, table.GetChart("training_level").NumLevels);
			Assert.Equal(300, table.GetChart("HEAVY").GetXpForLevel(2));
			Assert.Equal(200, table.GetChart("LIGHT").MaxXp());
		}

		[Theory]
		[InlineData(0, 1)]
		[InlineData(99, 1)]
		[InlineData(100, 2)]
		[InlineData(249, 2)]
		[InlineData(250, 3)]
		[InlineData(100000, 3)]
		public void GetLevel_IsTheNumberOfThresholdsReached(int xp, int level)
		{
			Assert.Equal(level, Chart(0, 100, 250).GetLevel(xp));
		}

		[Fact]
		public void LoadXpTable_ReplacesCharts_LoadLevelTable_RefusesAnExistingName()
		{
			XpTable table = new XpTable();
			table.LoadXpTable(XpData);
			table.LoadXpTable(XpData);

			// The XP loader accepts reloading, but the level loader rejects column names already
			// present.
			Assert.Throws<ArgumentException>(() => table.LoadLevelTable(XpData));
		}

		[Fact]
		public void Attribute_AppliesModifierThenBoost_AndCapsEarnedXp()
		{
			XpBasedAttribute attr = new XpBasedAttribute("strength", Chart(0, 100, 250));
			attr.SetCurrentXp(150);
			attr.modifier = 10;
			attr.SetXpBoost(20);
			Assert.Equal(198, attr.moddedXp);
			Assert.Equal(2, attr.value);

			// From 150, earning 500 stops at the top threshold 250, so only 100 is credited; value
			// stays 2 until LevelUp.
			Assert.Equal(100, attr.EarnXp(500));
			Assert.Equal(250, attr.baseXp);
			Assert.Equal(2, attr.value);
			Assert.True(attr.LevelUp());
			Assert.Equal(3, attr.value);
			Assert.True(attr.isCapped);
			Assert.False(attr.LevelUp());
		}
	}
}
