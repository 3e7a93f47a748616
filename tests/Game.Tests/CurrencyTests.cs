/*
 * Tests parsing "coins:gems" into Credits, conversion at 100 coins per gem with coins-to-gems
 * rounding up, and a RestorableAttribute held between 0 and its maximum.
 */
using Xunit;

namespace Game.Tests
{
	public class CurrencyTests
	{
		[Fact]
		public void Credits_ParseAndConvertAtTheGemRatio()
		{
			VirtualCurrency.Credits price = VirtualCurrency.ParseCredits("20:3");

			Assert.Equal(20, price.coins);
			Assert.Equal(3, price.gems);
			// 20 coins plus 3 gems × 100 gives 320.
			Assert.Equal(320, VirtualCurrency.ComputeTotalCoins(price));
			Assert.Equal(300, VirtualCurrency.ConvertToCoins(3));
			Assert.Equal(0, VirtualCurrency.ConvertCoinsToGems(0));
			Assert.Equal(1, VirtualCurrency.ConvertCoinsToGems(100));
			Assert.Equal(2, VirtualCurrency.ConvertCoinsToGems(101));
		}

		[Fact]
		public void RestorableAttribute_StaysBetweenZeroAndMax()
		{
			RestorableAttribute energy = new RestorableAttribute();
			energy.Set(30);

			energy.Consume(25);
			Assert.Equal(5, energy.current);
			// Percentages are taken of the maximum of 30: 10% adds 3 (5 to 8) and 50% adds 15 (8
			// to 23). Restore and Consume clamp at 30 and at 0.
			energy.RestorePerc(10);
			Assert.Equal(8, energy.current);
			energy.RestorePerc(50);
			Assert.Equal(23, energy.current);
			energy.Restore(100);
			Assert.Equal(30, energy.current);
			energy.Consume(100);
			Assert.Equal(0, energy.current);
		}
	}
}
