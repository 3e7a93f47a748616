/*
 * Holds three xorshift-family generators. XorShift1024 fills its 16 words from XorShift64 and
 * steps a rotating index. XorShift128 seeds its two words by hashing the seed and then hashing
 * that result.
 */
namespace Rng
{
	public class XorShift1024
	{
		ulong[] s;
		int p;

		public XorShift1024 (ulong seed)
		{
			XorShift64 r = new XorShift64 (seed);
			s = new ulong[16];
			p = 0;

			for (int i = 0; i < 16; i++) {
				s [i] = r.next ();
			}
		}

		public ulong next ()
		{
			ulong s0 = s [p];
			// The index wraps through & 15, so after 15 it goes back to 0, and the new word is
			// written into that slot.
			ulong s1 = s [p = (p + 1) & 15];
			s1 ^= s1 << 31;
			s1 ^= s1 >> 11;
			s0 ^= s0 >> 30;
			return (s [p] = s0 ^ s1) * 1181783497276652981L;
		}
	}

	public class XorShift64
	{
		private ulong s;

		public XorShift64 (ulong seed)
		{
			s = seed;
		}

		public ulong next ()
		{
			s ^= s >> 12;
			s ^= s << 25;
			s ^= s >> 27;
			return s * 2685821657736338717UL;
		}
	}

	public class XorShift128
	{
		ulong[] s = new ulong[2];

		public XorShift128 (ulong seed)
		{
			s=new ulong [2] ;
			s [0] = MurmurHashGenerator.HashValue(seed);
			s [1] = MurmurHashGenerator.HashValue(s[0]);
		}

		public ulong next ()
		{
			ulong s1 = s [0];
			ulong s0 = s [1];


			s [0] = s0;
			s1 ^= s1 << 23;
			return (s [1] = (s1 ^ s0 ^ (s1 >> 17) ^ (s0 >> 26))) + s0;
		}
	}

}
