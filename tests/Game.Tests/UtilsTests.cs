/*
 * Pins down small helpers: CeilIntDiv's rounding and floor, FormatWithPrecision's flooring,
 * ListUtils on lists and null lists, RandomUtils.Shuffle, UITools.ChangeSprite on an inactive
 * object, and how ParallelCompositeActions completes and ends its actions.
 */
using System.Collections.Generic;
using Xunit;

namespace Game.Tests
{
	public class UtilsTests
	{
		/// <summary>
		/// 250/100 gives 3 and 200/100 gives 2; 0/100 gives 0, raised to the floor 1; 7/2 gives 4
		/// over floor 0; -150/100 gives -1, since rounding up moves toward zero, above the floor
		/// -5.
		/// </summary>
		[Theory]
		[InlineData(250, 100, 1, 3)]
		[InlineData(200, 100, 1, 2)]
		[InlineData(0, 100, 1, 1)]
		[InlineData(7, 2, 0, 4)]
		[InlineData(-150, 100, -5, -1)]
		public void CeilIntDiv_RoundsUpPositiveRemainders_WithAFloor(int num, int div, int min, int result)
		{
			Assert.Equal(result, MathUtils.CeilIntDiv(num, div, min));
		}

		/// <summary>
		/// Flooring, not rounding: 2.789 gives "2.78", -2.781 goes down to "-2.79", and 3.99 with
		/// no digits gives "3".
		/// </summary>
		[Theory]
		[InlineData(2.789f, 2, "2.78")]
		[InlineData(-2.781f, 2, "-2.79")]
		[InlineData(3.99f, 0, "3")]
		public void FormatWithPrecision_FloorsToTheDigits(float number, int precision, string text)
		{
			Assert.Equal(text, StringUtils.FormatWithPrecision(number, precision));
		}

		[Fact]
		public void ListUtils_RemoveIfRemovesOnlyTheFirstMatch_AndNullListsAreEmpty()
		{
			List<int> list = new List<int> { 1, 4, 2, 4 };
			// Only the first 4 goes, leaving 1, 2, 4, of which two are even.
			ListUtils.RemoveIf(list, x => x == 4);
			Assert.Equal(new List<int> { 1, 2, 4 }, list);
			Assert.Equal(2, ListUtils.CountIf(list, x => x % 2 == 0));

			// A null list acts as empty: no exception, nothing found, index -1, count 0.
			List<int> none = null;
			ListUtils.RemoveIf(none, x => true);
			Assert.Empty(ListUtils.FindAll(none, x => true));
			Assert.Equal(-1, ListUtils.FindIndex(none, x => true));
			Assert.Equal(0, ListUtils.CountIf(none, x => true));
		}

		[Fact]
		public void Shuffle_KeepsEveryElement_AndCanLeaveOneInPlace()
		{
			int inPlace = 0;
			for (int seed = 0; seed < 20; seed++)
			{
				UnityEngine.Random.InitState(seed);
				List<int> data = new List<int> { 0, 1, 2, 3, 4, 5 };
				RandomUtils.Shuffle(data);

				for (int i = 0; i < data.Count; i++)
					if (data[i] == i) inPlace++;
				// Comparing with a sorted set shows each of the six values is still present; a
				// duplicate would leave one out and fail.
				Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, new SortedSet<int>(data));
			}
			// Across the 20 seeds at least one element stays where it was, so the shuffle does not
			// force each element to move.
			Assert.True(inPlace > 0);
		}

		[Fact]
		public void ChangeSprite_ChangesAnInactiveSpriteWhereItIs()
		{
			UnityEngine.GameObject icon = new UnityEngine.GameObject("icon");
			UISprite sprite = icon.AddComponent<UISprite>();
			icon.SetActive(false);

			// The sprite name changes while the object stays inactive.
			UITools.ChangeSprite(icon, "pause_icon", false, false);

			Assert.Equal("pause_icon", sprite.spriteName);
			Assert.False(icon.activeSelf);
		}

		class Step : AbstractAction
		{
			public int frames, ends;

			/// <summary>
			/// Completes on the update that counts frames down to 0; with frames 3 that is the
			/// third update.
			/// </summary>
			public override void OnUpdate(float dt) { mCompleted = --frames <= 0; }

			public override void OnEnd() { ends++; }
		}

		class Parallel : ParallelCompositeActions
		{
			public Parallel(params AbstractAction[] actions) { mActions.AddRange(actions); }
		}

		[Fact]
		public void ParallelActions_CompleteWhenTheLastOneDoes_EndingEachOnce()
		{
			// frames are set after Start; Step reads them only in OnUpdate.
			Step shortStep = new Step(), longStep = new Step();
			Parallel both = new Parallel(shortStep, longStep);
			both.Start();
			shortStep.frames = 1;
			longStep.frames = 3;

			// The short step completes on update 1 and the long one on update 3, so the pair is
			// still running after updates 1 and 2.
			for (int frame = 1; frame <= 2; frame++)
			{
				both.OnUpdate(0.1f);
				Assert.False(both.isCompleted, "completed at frame " + frame);
			}
			both.OnUpdate(0.1f);
			Assert.True(both.isCompleted);
			// Each step ended once, so the short step's end does not run again on the updates
			// after it completed.
			Assert.Equal(1, shortStep.ends);
			Assert.Equal(1, longStep.ends);
		}
	}
}
