/*
 * Stand-in for the BigMath library's UInt128, which no package registry here serves. It holds only
 * the members that src/ calls, and does real 128-bit two's-complement arithmetic on two 64-bit
 * words. Shift counts are taken modulo 128.
 */
namespace BigMath
{
    /// <summary>
    /// Each operator works word by word. A shift of 64 or more moves one word whole into the other,
    /// and a smaller shift carries the bits that cross the boundary. Equality and LessThan compare
    /// the high word first.
    /// </summary>
    public struct UInt128
    {
        public static readonly UInt128 Zero;

        internal readonly ulong High;
        internal readonly ulong Low;

        internal UInt128(ulong high, ulong low)
        {
            High = high;
            Low = low;
        }

        public UInt128(ulong value) : this(0, value)
        {
        }

        public static implicit operator UInt128(ulong value)
        {
            return new UInt128(value);
        }

        public static explicit operator ushort(UInt128 value)
        {
            return (ushort) value.Low;
        }

        public static UInt128 operator &(UInt128 a, UInt128 b)
        {
            return new UInt128(a.High & b.High, a.Low & b.Low);
        }

        public static UInt128 operator |(UInt128 a, UInt128 b)
        {
            return new UInt128(a.High | b.High, a.Low | b.Low);
        }

        public static UInt128 operator ~(UInt128 a)
        {
            return new UInt128(~a.High, ~a.Low);
        }

        public static UInt128 operator -(UInt128 a, UInt128 b)
        {
            // The low word borrows one from the high word when it has to wrap.
            ulong borrow = a.Low < b.Low ? 1UL : 0UL;
            return new UInt128(a.High - b.High - borrow, a.Low - b.Low);
        }

        public static UInt128 operator <<(UInt128 a, int shift)
        {
            shift &= 127;
            if (shift == 0)
                return a;
            if (shift >= 64)
                return new UInt128(a.Low << (shift - 64), 0);
            return new UInt128((a.High << shift) | (a.Low >> (64 - shift)), a.Low << shift);
        }

        public static UInt128 operator >>(UInt128 a, int shift)
        {
            shift &= 127;
            if (shift == 0)
                return a;
            if (shift >= 64)
                return new UInt128(0, a.High >> (shift - 64));
            return new UInt128(a.High >> shift, (a.Low >> shift) | (a.High << (64 - shift)));
        }

        public static bool operator ==(UInt128 a, UInt128 b)
        {
            return a.High == b.High && a.Low == b.Low;
        }

        public static bool operator !=(UInt128 a, UInt128 b)
        {
            return !(a == b);
        }

        internal static bool LessThan(UInt128 a, UInt128 b)
        {
            return a.High < b.High || (a.High == b.High && a.Low < b.Low);
        }

        public override bool Equals(object o)
        {
            return o is UInt128 && this == (UInt128) o;
        }

        public override int GetHashCode()
        {
            return High.GetHashCode() * 31 + Low.GetHashCode();
        }
    }
}
