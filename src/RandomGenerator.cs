namespace Boxing.Common
{
	public interface IRandomGenerator
	{
		/// <summary>
		/// Integer in [min;max[.
		/// </summary>
		int Range(int min, int max);

		/// <summary>
		/// Value in [0;1].
		/// </summary>
		float Random();
	}
}

/// <summary>
/// Seeded PCG32 stream: the same seed and sequence always draw the same values.
/// </summary>
public class RandomGenerator : Rng.RandomNumberGenerator, Boxing.Common.IRandomGenerator
{
	private Rng.Pcg32 _pcg = new Rng.Pcg32();

	public void SetSeed(long seed, int seq)
	{
		_pcg = new Rng.Pcg32(seed, seq);
	}

	public override uint Next()
	{
		return _pcg.next();
	}

	public float Random()
	{
		return Value();
	}
}
