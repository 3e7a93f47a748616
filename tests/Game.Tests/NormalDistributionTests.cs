/*
 * Checks the normal-distribution helpers in URandom: Normalize turns a uniform value into its
 * standard normal quantile, divides it by the given scale and maps it through the logistic curve;
 * StdNormalCDF and StdNormalINV are checked against reference values.
 */
using System;
using URandom;
using Xunit;

namespace Game.Tests
{
	public class NormalDistributionTests
	{
		[Fact]
		public void Normalize_MapsUniformThroughNormalAndLogistic()
		{
			Assert.Equal(0.5, NormalDistribution.Normalize(0.5, 3f), 9);
			// 0.975 maps to z = 1.96, giving 1/(1+e^(-1.96/3)) ≈ 0.658.
			Assert.Equal(1 / (1 + Math.Exp(-1.959963984540054 / 3)), NormalDistribution.Normalize(0.975, 3f), 7);
			// Scale 1 leaves z = 1.96 undivided, giving about 0.876.
			Assert.True(NormalDistribution.Normalize(0.975, 1f) > NormalDistribution.Normalize(0.975, 3f));
			Assert.True(NormalDistribution.Normalize(0.025, 3f) < 0.5);
		}

		[Theory]
		[InlineData(0.0, 0.5)]
		[InlineData(0.5, 0.6914624612740131)]
		[InlineData(-1.96, 0.024997895148220435)]
		[InlineData(2.5, 0.9937903346742238)]
		[InlineData(-6.0, 9.865876450376946e-10)]
		[InlineData(5.0, 0.9999997133484281)]
		public void StdNormalCDF_MatchesTheNormalDistribution(double u, double p)
		{
			// Twelve decimals, so the far tail at -6 must also match.
			Assert.Equal(p, NormalDistribution.StdNormalCDF(u), 12);
		}

		[Theory]
		[InlineData(0.5, 0.0)]
		[InlineData(0.975, 1.959963984540054)]
		[InlineData(0.001, -3.090232306167813)]
		[InlineData(1e-7, -5.199337582192817)]
		[InlineData(0.0, double.NegativeInfinity)]
		[InlineData(1.0, double.PositiveInfinity)]
		[InlineData(-0.1, double.NaN)]
		[InlineData(1.5, double.NaN)]
		public void StdNormalINV_GivesQuantiles_InfinitiesAtEnds_NaNOutside(double p, double z)
		{
			Assert.Equal(z, NormalDistribution.StdNormalINV(p), 7);
		}
	}
}
