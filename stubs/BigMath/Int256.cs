/*
 * Stand-in for the BigMath library's Int256, which no package registry here serves. It holds only
 * the members that src/ calls, and does real 256-bit two's-complement arithmetic on the bits of a
 * UInt256. Right shifts are arithmetic, and shift counts are taken modulo 256.
 */
namespace BigMath
{
    public struct Int256
    {
        public static readonly Int256 Zero;

        private readonly UInt256 _bits;

        private Int256(UInt256 bits)
        {
            _bits = bits;
        }

        public Int256(long value) : this(SignExtend(value))
        {
        }

        private static UInt256 SignExtend(long value)
        {
            ulong fill = value < 0 ? ulong.MaxValue : 0;
            return new UInt256(new UInt128(fill, fill), new UInt128(fill, unchecked((ulong) value)));
        }

        public static implicit operator Int256(long value)
        {
            return new Int256(value);
        }

        public static explicit operator ushort(Int256 value)
        {
            return (ushort) value._bits;
        }

        public static Int256 operator &(Int256 a, Int256 b)
        {
            return new Int256(a._bits & b._bits);
        }

        public static Int256 operator |(Int256 a, Int256 b)
        {
            return new Int256(a._bits | b._bits);
        }

        public static Int256 operator ~(Int256 a)
        {
            return new Int256(~a._bits);
        }

        public static Int256 operator -(Int256 a, Int256 b)
        {
            return new Int256(a._bits - b._bits);
        }

        public static Int256 operator <<(Int256 a, int shift)
        {
            return new Int256(a._bits << shift);
        }

        public static Int256 operator >>(Int256 a, int shift)
        {
            // A negative value fills the freed top bits with ones: its complement is shifted and
            // then complemented back.
            bool negative = (a._bits >> 255) != UInt256.Zero;
            return new Int256(negative ? ~(~a._bits >> shift) : a._bits >> shift);
        }

        public static bool operator ==(Int256 a, Int256 b)
        {
            return a._bits == b._bits;
        }

        public static bool operator !=(Int256 a, Int256 b)
        {
            return a._bits != b._bits;
        }

        public override bool Equals(object o)
        {
            return o is Int256 && this == (Int256) o;
        }

        public override int GetHashCode()
        {
            return _bits.GetHashCode();
        }
    }
}
