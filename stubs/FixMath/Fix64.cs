// Stand-in for FixMath.NET's Fix64 (outside code, not served by NuGet): a small working
// Q31.32 fixed-point number with the members SpawningEngine uses.
using System;

namespace FixMath.NET
{
	public struct Fix64
	{
		const int FRACTIONAL_BITS = 32;
		const long ONE = 1L << FRACTIONAL_BITS;
		const long LN2 = 0xB17217F8L;

		readonly long rawValue;

		public static readonly Fix64 Zero = new Fix64(0L);
		static readonly Fix64 One = new Fix64(ONE);

		Fix64(long rawValue)
		{
			this.rawValue = rawValue;
		}

		public static explicit operator Fix64(int value) => new Fix64((long)value << FRACTIONAL_BITS);
		public static explicit operator Fix64(float value) => new Fix64((long)Math.Round(value * (double)ONE));
		public static explicit operator int(Fix64 value) => (int)(value.rawValue >> FRACTIONAL_BITS);

		public static Fix64 operator +(Fix64 a, Fix64 b) => new Fix64(a.rawValue + b.rawValue);
		public static Fix64 operator -(Fix64 a, Fix64 b) => new Fix64(a.rawValue - b.rawValue);
		public static Fix64 operator -(Fix64 a) => new Fix64(-a.rawValue);
		public static Fix64 operator *(Fix64 a, Fix64 b) => new Fix64(MulRaw(a.rawValue, b.rawValue));
		public static Fix64 operator /(Fix64 a, Fix64 b) => new Fix64((long)(((Int128)a.rawValue << FRACTIONAL_BITS) / b.rawValue));
		public static bool operator >(Fix64 a, Fix64 b) => a.rawValue > b.rawValue;
		public static bool operator <(Fix64 a, Fix64 b) => a.rawValue < b.rawValue;

		static long MulRaw(long a, long b) => (long)(((Int128)a * b) >> FRACTIONAL_BITS);

		/// Rounds to the nearest integral value; halves go to the even one.
		public static Fix64 Round(Fix64 value)
		{
			long fraction = value.rawValue & (ONE - 1);
			long integral = value.rawValue - fraction;
			if (fraction > ONE / 2 || (fraction == ONE / 2 && (integral & ONE) != 0))
				integral += ONE;
			return new Fix64(integral);
		}

		/// b raised to exp, for b >= 0, as 2^(exp * log2(b)).
		public static Fix64 Pow(Fix64 b, Fix64 exp)
		{
			if (b.rawValue == 0)
				return exp.rawValue == 0 ? One : Zero;
			return Exp2(MulRaw(exp.rawValue, Log2(b.rawValue)));
		}

		static long Log2(long x)
		{
			long result = 0;
			while (x < ONE)
			{
				x <<= 1;
				result -= ONE;
			}
			while (x >= 2 * ONE)
			{
				x >>= 1;
				result += ONE;
			}
			long bit = ONE >> 1;
			for (int i = 0; i < FRACTIONAL_BITS; i++)
			{
				x = MulRaw(x, x);
				if (x >= 2 * ONE)
				{
					x >>= 1;
					result += bit;
				}
				bit >>= 1;
			}
			return result;
		}

		static Fix64 Exp2(long x)
		{
			long integral = x >> FRACTIONAL_BITS;
			long fraction = MulRaw(x & (ONE - 1), LN2);
			long result = ONE;
			long term = ONE;
			for (int i = 1; term != 0; i++)
			{
				term = MulRaw(term, fraction) / i;
				result += term;
			}
			return new Fix64(integral >= 0 ? result << (int)integral : result >> (int)-integral);
		}
	}
}
