/*
 * Pins down two generators: Pcg32's output for one seeding against a fixed sequence, and the
 * bounds WangDoubleHash.Range keeps.
 */
using System;
using Rng;
using Xunit;

namespace Game.Tests
{
	public class RngTests
	{
		[Fact]
		public void Pcg32_SeededStream_GivesThePcgReferenceSequence()
		{
			Pcg32 rng = new Pcg32(42, 54);

			uint[] expected = { 0xa15c02b7u, 0x7b47f409u, 0xba1d3330u, 0x83d2f293u, 0xbfa4784bu, 0xcbed606eu };
			foreach (uint value in expected)
				Assert.Equal(value, rng.next());
		}

		[Fact]
		public void HashRange_IsHalfOpen_AndEqualBoundsDivideByZero()
		{
			WangDoubleHash hash = new WangDoubleHash(7);
			bool[] seen = new bool[3];
			// Over 300 inputs, Range(2, 5) must stay within 2..4 and hit all three values, so the
			// upper bound is excluded.
			for (int data = 0; data < 300; data++)
			{
				int v = hash.Range(2, 5, data);
				Assert.InRange(v, 2, 4);
				seen[v - 2] = true;
			}
			Assert.All(seen, Assert.True);

			Assert.Throws<DivideByZeroException>(() => hash.Range(4, 4, 0));
		}
	}
}
