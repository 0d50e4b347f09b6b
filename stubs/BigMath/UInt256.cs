/*
 * Stand-in for the BigMath library's UInt256, which no package registry here serves. It holds only
 * the members that src/ calls, and does real 256-bit two's-complement arithmetic on two 128-bit
 * halves. Shift counts are taken modulo 256.
 */
namespace BigMath
{
    /// <summary>
    /// Builds the UInt128 scheme again with two UInt128 halves. Subtraction asks UInt128.LessThan
    /// whether the low half must borrow. A shift of 128 or more moves one half whole into the
    /// other.
    /// </summary>
    public struct UInt256
    {
        public static readonly UInt256 Zero;

        private readonly UInt128 _high;
        private readonly UInt128 _low;

        internal UInt256(UInt128 high, UInt128 low)
        {
            _high = high;
            _low = low;
        }

        public UInt256(ulong value) : this(UInt128.Zero, new UInt128(value))
        {
        }

        public static implicit operator UInt256(ulong value)
        {
            return new UInt256(value);
        }

        public static explicit operator ushort(UInt256 value)
        {
            return (ushort) value._low;
        }

        public static UInt256 operator &(UInt256 a, UInt256 b)
        {
            return new UInt256(a._high & b._high, a._low & b._low);
        }

        public static UInt256 operator |(UInt256 a, UInt256 b)
        {
            return new UInt256(a._high | b._high, a._low | b._low);
        }

        public static UInt256 operator ~(UInt256 a)
        {
            return new UInt256(~a._high, ~a._low);
        }

        public static UInt256 operator -(UInt256 a, UInt256 b)
        {
            // The low half borrows one from the high half when it has to wrap.
            UInt128 borrow = UInt128.LessThan(a._low, b._low) ? 1UL : 0UL;
            return new UInt256(a._high - b._high - borrow, a._low - b._low);
        }

        public static UInt256 operator <<(UInt256 a, int shift)
        {
            shift &= 255;
            if (shift == 0)
                return a;
            if (shift >= 128)
                return new UInt256(a._low << (shift - 128), UInt128.Zero);
            return new UInt256((a._high << shift) | (a._low >> (128 - shift)), a._low << shift);
        }

        public static UInt256 operator >>(UInt256 a, int shift)
        {
            shift &= 255;
            if (shift == 0)
                return a;
            if (shift >= 128)
                return new UInt256(UInt128.Zero, a._high >> (shift - 128));
            return new UInt256(a._high >> shift, (a._low >> shift) | (a._high << (128 - shift)));
        }

        public static bool operator ==(UInt256 a, UInt256 b)
        {
            return a._high == b._high && a._low == b._low;
        }

        public static bool operator !=(UInt256 a, UInt256 b)
        {
            return !(a == b);
        }

        public override bool Equals(object o)
        {
            return o is UInt256 && this == (UInt256) o;
        }

        public override int GetHashCode()
        {
            return _high.GetHashCode() * 31 + _low.GetHashCode();
        }
    }
}
