using System;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Rng
{
    //----------------------------------
    /// <summary>
    /// Basic Random Number Generator interface
    /// </summary>
    public abstract class RandomNumberGenerator
    {
        public abstract uint Next();

        /// <summary>
        /// Return value in range [0;1]
        /// </summary>
        public float Value()
        {
            // Dividing by uint.MaxValue makes both 0 and 1 reachable, and float rounding also maps
            // values near the top to 1.0.
            return Next() / 4294967295.0f;
        }

        /// <summary>
        /// Return integer in [min;max[ range
        /// </summary>
        public int Range(int min, int max)
        {
            // Requires max > min, since equal bounds divide by zero. The modulo slightly favours
            // low values when 2^32 is not a multiple of the span.
            return min + (int)(Next() % (max - min));
        }

        /// <summary>
        /// Return value in [min;max] range
        /// </summary>
        public float Range(float min, float max)
        {
            return min + Next() * (max - min) / 4294967295.0f;
        }

        /// <summary>
        /// Exponentially distributed RNG
        /// </summary>
        public float ExpoVariate(float lambda)
        {
            float val = Value();
            // Values near zero are redrawn so Log never returns negative infinity. lambda must be
            // positive for a non-negative result.
            while (val <= 0.000001f)
                val = Value();
            return -Mathf.Log(val) / lambda;
        }
    }

    //----------------------------------
    /// <summary>
    /// Base clas for hash-based functions
    /// </summary>
    public abstract class HashFunction
    {
        /// <summary>
        /// Internal data to hash accessor
        /// </summary>
        public abstract uint GetHash(int data);

        /// <summary>
        /// Return hashed data value in [0;1] range
        /// </summary>
        public float Value(int data)
        {
            return GetHash(data) / 4294967295.0f;
        }

        /// <summary>
        /// Return hashed data value in [min;max[ range
        /// </summary>
        public int Range(int min, int max, int data)
        {
            return min + (int)(GetHash(data) % (max - min));
        }

        /// <summary>
        /// Return hashed data value in [min;max] range
        /// </summary>
        public float Range(float min, float max, int data)
        {
            return min + GetHash(data) * (max - min) / 4294967295.0f;
        }
    }

    //----------------------------------
    /// <summary>
    /// Simple double-hash version of Wang algorithm
    /// </summary>
    public class WangDoubleHash : HashFunction
    {
        private uint s;

        public WangDoubleHash(int seedValue)
        {
            // The seed is hashed once, and GetHash keeps no state, so equal seed and data always
            // give the same value in any call order.
            s = HashValue((uint)seedValue);
        }

        public override uint GetHash(int data)
        {
            return HashValue(s ^ (uint)data);
        }

        /// <summary>
        /// Make single hashing step on provided data
        /// </summary>
        public static uint HashValue(uint data)
        {
            uint r = data;
            // These steps rely on uint multiplication wrapping modulo 2^32; in a checked context
            // they would throw OverflowException.
            r = r ^ 61 ^ (r >> 16);
            r *= 9;
            r = r ^ (r >> 4);
            r *= 668265261;
            r = r ^ (r >> 15);

            r = r ^ 61 ^ (r >> 16);
            r *= 9;
            r = r ^ (r >> 4);
            r *= 668265261;
            r = r ^ (r >> 15);
            return r;
        }
    }

    //----------------------------------
    /// <summary>
    /// Hash-based generator using the MurmurHash3 finalizer mixing steps
    /// </summary>
    public class MurmurHashGenerator : HashFunction
    {
        ulong s;

        public MurmurHashGenerator(ulong seed)
        {
            s = seed;
        }

        public ulong Next()
        {
            // Next advances the 64-bit state. GetHash uses only its low 32 bits, so its result
            // changes after each Next call.
            s = HashValue(s);
            return s;
        }

        public override uint GetHash(int data)
        {
            return HashValue32((uint)s ^ (uint)data);
        }

        public static uint HashValue32(uint h)
        {
            h ^= h >> 16;
            h *= 0x85ebca6bU;
            h ^= h >> 13;
            h *= 0xc2b2ae35U;
            h ^= h >> 16;
            return h;
        }

        public static ulong HashValue(ulong val)
        {
            val ^= val >> 33;
            val *= 0xff51afd7ed558ccdu;
            val ^= val >> 33;
            val *= 0xc4ceb9fe1a85ec53u;
            return val;
        }
    }
}
