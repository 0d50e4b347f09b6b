/*
 * Holds 128 bits in one Int128 and lets callers address them in two ways. The first is by Section,
 * a mask and offset pair read or written as a small number through the ushort indexer. The second
 * is by a raw Int128 mask, tested or set through the Boolean indexer. CreateSection places each
 * new section directly above the one passed in, so sections only stay apart when each is built
 * from the one before it. CreateMask chains single-bit masks the same way, moving one place up per
 * call. ToString renders all 128 bits, highest first.
 */
using System;
using BigMath;
namespace System.Collections.Specialized
{
    //
    // summary>
    // Manipulates a bit vector *very* efficiently via user defined sections or masks.
    // note>
    // The section functions are varargs to enable simplified usage:
    // <example>
    // BitVectorInt128 vector = new BitVectorInt128();
    // var A = BitVectorInt128.CreateSection(4);
    // var B = BitVectorInt128.CreateSection(2, A);
    // var C = BitVectorInt128.CreateSection(128, B);
    // /** check values **/
    // if (
    //   A.Mask != 0xF ||
    //   B.Mask != 0x3 ||
    //   C.Mask != 0xFF ||
    //   A.Offset != 0 ||
    //   B.Offset != 4 ||
    //   C.Offset != B.Offset + 2)
    //  throw new InvalidOperationException();
    // /** use "sections" **/
    // vector[A] = 3;
    // vector[B] = 1;
    // vector[C] = 104;
    // if (vector[A]!=3 || vector[B]!=1 || vector[C]!=104)
    //  throw new InvalidOperationException();
    // </example>
    // /note>
    // summary>
    public struct BitVectorInt128
    {

        #region Constructors

        /// <summary>
        /// Starts from the same bit pattern as the given vector.
        /// </summary>
        public BitVectorInt128(BitVectorInt128 value)
        {
            _bits = value._bits;
        }

        /// <summary>
        /// Takes the raw value as the bit pattern, so any bits already set in data can be read at
        /// once through sections and masks.
        /// </summary>
        public BitVectorInt128(Int128 data)
        {
            _bits = data;
        }

        #endregion

        #region Operators

        ///<summary>
        ///summary>
        /// Manipulates by section of a bit vector (i.e. Byte, Word, DWord, etc.)
        /// /summary>
        ///summary>
        public ushort this[BitVectorInt128.Section section]
        {
            get
            {
                // Shifts the section down to bit 0, then the mask keeps only its width, so
                // whatever sits above it is dropped. Example: bits 0b110110 with mask 0x3 at
                // offset 4 give 0b11, which is 3.
                return (ushort) ((_bits >> section.Offset) & section.Mask);
            }
            set
            {
                // Keeps the write inside the section, since a larger value would carry bits into
                // the next field. With mask 0x3, the value 4 throws.
                if (value > section.Mask)
                    throw new ArgumentException("Value too large to fit in section");
                // Clears the old contents first so the OR below replaces the field instead of
                // merging into it. For example, mask 0x3 at offset 4 clears bits 4 and 5.
                _bits &= ~(((Int128) section.Mask) << section.Offset);
                // Places the value at the section's offset. Value 1 at offset 4 sets bit 4 only,
                // and bits outside the section stay as they were.
                _bits |= (((Int128) value) << section.Offset);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Creates a mask suitable for or-ing or and-ing with this vector
        /// </summary>
        /// <returns>a suitable mask</returns>
        public static Int128 CreateMask()
        {
            // The first mask of a chain is bit 0, the same result CreateMask gives for Zero.
            return One;
        }

        /// <summary>
        /// Creates a mask suitable for bitwise operations with this
        /// vector.
        /// </summary>
        /// <param name="previous">the prior mask</param>
        /// <returns>the mask</returns>
        public static Int128 CreateMask(Int128 previous)
        {
            // Zero starts a new chain, so CreateMask(Zero) and CreateMask() both give bit 0.
            if (previous == Zero)
            {
                return One;
            }
            // Bit 127 is the top bit, and shifting it left would leave no bit, so the chain ends
            // here. This test runs before the count, so a mask holding bit 127 plus other bits
            // throws this exception rather than the ArgumentException.
            if ((previous & HighBit) != Zero)
            {
                throw new InvalidOperationException("all bits set");
            }
            // Only a single-bit mask can be continued. For example, 0x6 has two bits set and is
            // refused.
            if (CountBits(previous) != 1)
            {
                // Not required, but gives expected results
                throw new ArgumentException("Invalid mask - more then one bit set", "previous");
            }
            // Moves the single bit one place up: 0x8 gives 0x10.
            return previous << 1;
        }

        /// <summary>
        /// summary>
        /// Creates a sub-section in this bit vector for direct access to specified bits.
        /// /summary>
        /// summary>
        /// Sections and bit masks may not overlap.
        /// /summary>
        /// </summary>
        /// <param name="maxValue">
        /// the maximum value for this section.  Also determines section bit length
        /// </param>
        /// <returns a bit vector that identifies this section</returns>
        public static BitVectorInt128.Section CreateSection(ushort maxValue)
        {
            // An empty previous section, mask 0 at offset 0, makes the new section start at bit 0,
            // because HighestSetBit(0) is 0.
            return CreateSection(maxValue, new BitVectorInt128.Section(0, 0));
        }

        ///<summary>
        ///summary>
        /// Creates a sub-section in this bit vector for direct access to specified bits.
        /// /summary>
        /// summary>
        /// Sections and bit masks may not overlap.
        /// /summary>
        /// name="maxValue">
        /// the maximum value for this section.  Also determines section bit length</param>
        ///<name="previous">the prior section</name>
        ///<returns>a bit vector that identifies this section</returns>
        public static BitVectorInt128.Section CreateSection(ushort maxValue, BitVectorInt128.Section previous)
        {
            // A zero maximum would need no bits and give an empty mask, so it is refused.
            if (maxValue == 0)
                throw new ArgumentOutOfRangeException("maxValue", "maxValue must be > 0");
            // This is the bit length of the largest value: maxValue 4 (binary 100) gives 3, and
            // 255 gives 8. Because maxValue is a ushort, a section is at most 16 bits wide, which
            // matches the ushort the indexer returns.
            var bits = (ushort) (HighestSetBit(maxValue));
            // Builds an all-ones mask of that width. Three bits give 0x7, and 16 bits give 0xFFFF,
            // which still fits the ushort cast.
            var mask = (ushort) ((1 << (bits)) - 1);
            // The previous mask is all ones, so its bit length equals its width, and the new
            // section starts just above it. For example, a previous mask 0x7 at offset 0 puts the
            // new section at offset 3.
            var offset = previous.Offset + (HighestSetBit(previous.Mask));
            // A section may end exactly at bit 128. Offset 120 with 8 bits passes, while offset
            // 121 with 8 bits throws.
            if ((offset + bits) > 128)
                throw new ArgumentException("Sections cannot exceed 128 bits in total");
            // Offset plus at least one bit is at most 128, so the offset is at most 127 and the
            // byte cast keeps it intact.
            return new BitVectorInt128.Section(mask, (byte) offset);
        }

        #endregion

        #region System::Object overrides

        ///<summary>
        ///summary>
        /// Determines if a System.Collections.Specialized.BitVectorInt128 object is equal to
        /// this instance.
        /// /summary>
        /// summary>
        /// Two BitVectorInt128 objects are equal if they represent the same set of bits.
        /// /summary>
        /// name=o">An object to compare with this instance.</name>
        /// returns>
        /// true if obj is a System.Collections.Specialized.BitVectorInt128 and the bit data
        /// they represent equal; otherwise false.
        /// /returns>
        ///</summary>
        public override bool Equals(object o)
        {
            // Compares only the bits. A null or an object of any other type, including another
            // vector type with the same bits, gives false.
            return (o is BitVectorInt128) && this._bits == ((BitVectorInt128) o)._bits;
        }

        ///<summary>
        ///summary>
        /// Returns the hash code for this instance.
        /// /summary>
        /// returns>
        /// The hash code for this instance.
        /// /returns>
        ///</summary>
        public override int GetHashCode()
        {
            // Hashes the bit pattern, so vectors that Equals treats as equal hash alike.
            return _bits.GetHashCode();
        }

        ///<summary>
        ///summary>
        /// Returns a System.String that represents this instance.
        /// /summary>
        /// returns>A System.String that represents this instance.
        /// /returns>
        ///</summary>
        public override string ToString()
        {
            // Hands off to the static ToString, which prints all 128 binary digits.
            return ToString(this);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Access to the underlying bits.
        /// </summary>
        /// <returns>the set of bits</returns>
        public Int128 Data
        {
            get
            {
                return _bits;
            }
        }

        /// <summary>
        /// Gives a Boolean view through a raw mask such as one from CreateMask. A mask with several
        /// bits acts on all of them together.
        /// </summary>
        public System.Boolean this[Int128 bit]
        {
            get
            {
                // Returns true only when every bit of the mask is set. With bits 0b101, mask 0b101
                // reads true and mask 0b111 reads false. A zero mask always reads true.
                return (_bits & bit) == bit;
            }
            set
            {
                // True ORs in every bit of the mask, and false clears every bit of it. No other
                // bit changes.
                if (value)
                {
                    _bits |= bit;
                }
                else
                {
                    _bits &= ~bit;
                }
            }
        }

        #endregion

        #region Statics

        public static string ToString(BitVectorInt128 value)
        {
            var sb = new System.Text.StringBuilder();
            sb.Append("BitVectorInt128{");
            Int128 bits = value._bits;
            // Each pass tests bit 127 and then shifts left, so digits come out most significant
            // first. The string always holds exactly 128 of them between the braces.
            for (int i = 0; i < 128; i++)
            {
                sb.Append(((bits & HighBit) == Zero) ? '0' : '1');
                bits = bits << 1;
            }
            sb.Append('}');
            return sb.ToString();
        }

        /// <summary>
        /// Returns one more than the index of the highest set bit, that is, the bit length: 1 gives
        /// 1, 4 gives 3 and 0 gives 0. A ushort ends the loop within 16 passes.
        /// </summary>
        private static int HighestSetBit(ushort i)
        {
            int index = 0;
            while ((i >> index) != 0)
                index++;
            return index;
        }

        // Restrict mask to 128 bits
        private static int CountBits(Int128 mask)
        {
            // Counts set bits by removing the lowest one per pass, so the loop runs once per set
            // bit.
            int count = 0;
            while (mask != Zero)
            {
                count++;
                // Subtracting one flips the lowest set bit and the zeros below it, and the AND
                // removes that bit. For example, 0b1100 becomes 0b1000 and then 0, giving a count
                // of 2.
                mask &= (mask - One);
            }
            return count;
        }

        /// <summary>
        /// A bit vector slice.  It's a section from the beginning of the bit vector.  The
        /// number checked in the slice are determined by the size of the section.
        /// </summary>
        public struct Section
        {
            /// <summary>
            /// An all-ones mask aligned at bit 0 that gives the section width. The indexer shifts
            /// it up by the offset.
            /// </summary>
            private readonly ushort _mask;
            /// <summary>
            /// The position of the section's lowest bit. CreateSection keeps it below 128.
            /// </summary>
            private readonly byte _offset;

            /// <summary>
            /// The constructor is internal, so outside code gets sections only from CreateSection
            /// or as the default value, mask 0 at offset 0.
            /// </summary>
            internal Section(ushort mask, byte offset)
            {
                _mask = mask;
                _offset = offset;
            }

            /// <summary>
            /// The mask that determines the number of valid bits in the
            /// slice.
            /// </summary>
            /// <returns>the section mask</returns>
            public ushort Mask
            {
                get
                {
                    return _mask;
                }
            }

            /// <summary>
            /// The bit offset of the slice, counting from the lowest bit on
            /// the right.
            /// </summary>
            /// <returns>the offset</returns>
            public byte Offset
            {
                get
                {
                    return _offset;
                }
            }

            public static bool operator ==(Section a, Section b)
            {
                return a._mask == b._mask && a._offset == b._offset;
            }

            /// <summary>
            /// Gives the negation of ==, true when either the mask or the offset differs.
            /// </summary>
            public static bool operator !=(Section a, Section b)
            {
                return a._mask != b._mask || !a._offset.Equals(b._offset);
            }

            public bool Equals(Section obj)
            {
                return _mask == obj._mask && _offset == obj._offset;
            }

            public override bool Equals(object o)
            {
                if (!(o is Section))
                {
                    return false;
                }
                var c = (Section) o;
                return _mask == c._mask && _offset == c._offset;
            }

            public override int GetHashCode()
            {
                // C# takes an int shift count modulo 32, so offsets of 32 and above wrap. Distinct
                // sections may then share a hash, and Equals still tells them apart.
                return (_mask << _offset).GetHashCode();
            }

            public override string ToString()
            {
                return Section.ToString(this);
            }

            public static string ToString(Section value)
            {
                // Prints the mask in hex and the offset in decimal, for example Section{0x7, 3}.
                // The doubled braces print as literal braces.
                return String.Format("Section{{0x{0:x}, {1}}}", value.Mask, value.Offset);
            }
        }

        #endregion

        #region Variables

        /// <summary>
        /// This is the whole state of the vector, and a default vector has every bit clear.
        /// </summary>
        Int128 _bits;
        private static readonly Int128 Zero = Int128.Zero;
        private static readonly Int128 One = new Int128(1);
        /// <summary>
        /// Bit 127 alone. CreateMask stops when a mask reaches it, and ToString reads every digit
        /// through it.
        /// </summary>
        private static readonly Int128 HighBit = One << 127;

        #endregion

    }
}
