/*
 * Tests that HexDigits writes two lower-case digits per byte, high nibble first, and returns an
 * empty string for no bytes.
 */
using Xunit;

namespace Game.Tests
{
	public class HexEncoderTests
	{
		[Fact]
		public void HexDigits_WritesLowerCaseHighNibbleFirst()
		{
			Assert.Equal("000f3aff", HexEncoder.HexDigits(new byte[] { 0x00, 0x0f, 0x3a, 0xff }));
			Assert.Equal("", HexEncoder.HexDigits(new byte[0]));
		}
	}
}
