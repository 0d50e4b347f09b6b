/*
 * Stand-in for the BigMath library's Int128, which no package registry here serves. It holds only
 * the members that src/ calls, and does real 128-bit two's-complement arithmetic on the bits of a
 * UInt128. Right shifts are arithmetic, and shift counts are taken modulo 128.
 */
namespace BigMath
{
    public struct Int128
    {
        public static readonly Int128 Zero;

        private readonly UInt128 _bits;

        private Int128(UInt128 bits)
        {
            _bits = bits;
        }

        public Int128(long value) : this(new UInt128(value < 0 ? ulong.MaxValue : 0, unchecked((ulong) value)))
        {
        }

        public static implicit operator Int128(long value)
        {
            return new Int128(value);
        }

        public static explicit operator ushort(Int128 value)
        {
            return (ushort) value._bits;
        }

        public static Int128 operator &(Int128 a, Int128 b)
        {
            return new Int128(a._bits & b._bits);
        }

        public static Int128 operator |(Int128 a, Int128 b)
        {
            return new Int128(a._bits | b._bits);
        }

        public static Int128 operator ~(Int128 a)
        {
            return new Int128(~a._bits);
        }

        public static Int128 operator -(Int128 a, Int128 b)
        {
            return new Int128(a._bits - b._bits);
        }

        public static Int128 operator <<(Int128 a, int shift)
        {
            return new Int128(a._bits << shift);
        }

        public static Int128 operator >>(Int128 a, int shift)
        {
            // A negative value fills the freed top bits with ones: its complement is shifted and
            // then complemented back.
            bool negative = (a._bits >> 127) != UInt128.Zero;
            return new Int128(negative ? ~(~a._bits >> shift) : a._bits >> shift);
        }

        public static bool operator ==(Int128 a, Int128 b)
        {
            return a._bits == b._bits;
        }

        public static bool operator !=(Int128 a, Int128 b)
        {
            return a._bits != b._bits;
        }

        public override bool Equals(object o)
        {
            return o is Int128 && this == (Int128) o;
        }

        public override int GetHashCode()
        {
            return _bits.GetHashCode();
        }
    }
}
