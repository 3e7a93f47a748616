/*
 * PCG32 generator: next advances a 64-bit linear congruential state and returns 32 bits permuted
 * from the old state.
 */
namespace Rng
{
	public class Pcg32
	{
		private ulong state = 0x853c49e6748fea9bUL;
		private ulong inc = 0xda3e39cb94b95bdbUL;

		public Pcg32()
		{
			
		}

		public Pcg32 (long seed, int seq)
		{
			state = 0;
			inc = (ulong)(seq << 1) | 1;
			next ();
			state += (ulong)seed;
			next ();
		}

		public uint next ()
		{
			ulong oldstate = state;
			state = oldstate * 6364136223846793005UL + inc;
			uint xorshifted = (uint)(((oldstate >> 18) ^ oldstate) >> 27);
			// The top 5 bits give a rotation of 0 to 31, and (-rot) & 31 turns a rotation of 0
			// into a left shift of 0.
			int rot = (int)(oldstate >> 59);
			return (xorshifted >> rot) | (xorshifted << ((-rot) & 31));
		}

		private void setSeeed (long seed, int seq)
		{
			state = 0;
			inc = (ulong)(seq << 1) | 1;
			next ();
			state += (ulong)seed;
			next ();
		}
	}
}
