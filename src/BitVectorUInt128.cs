/*
 * Keeps 128 bits in one UInt128 and exposes them two ways. Section values, each a mask and offset,
 * read and write small numbers through the ushort indexer. Raw UInt128 masks test, set or clear
 * bits through the Boolean indexer. CreateSection puts each new section right above the one passed
 * in, so fields stay apart only when each is made from its predecessor. CreateMask chains
 * single-bit masks by moving one place up per call. ToString writes all 128 bits, top bit first.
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
    // BitVectorUInt128 vector = new BitVectorUInt128();
    // var A = BitVectorUInt128.CreateSection(4);
    // var B = BitVectorUInt128.CreateSection(2, A);
    // var C = BitVectorUInt128.CreateSection(128, B);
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
    public struct BitVectorUInt128
    {

        #region Constructors

        /// <summary>
        /// Begins with the same bit pattern as the given vector.
        /// </summary>
        public BitVectorUInt128(BitVectorUInt128 value)
        {
            _bits = value._bits;
        }

        /// <summary>
        /// Uses the raw value as the bit pattern, so bits already set in data show through sections
        /// and masks straight away.
        /// </summary>
        public BitVectorUInt128(UInt128 data)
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
        public ushort this[BitVectorUInt128.Section section]
        {
            get
            {
                // Brings the section down to bit 0, and the mask then keeps only its width.
                // Example: bits 0b011100 with mask 0x7 at offset 2 give 0b111, which is 7.
                return (ushort) ((_bits >> section.Offset) & section.Mask);
            }
            set
            {
                // Stops values wider than the section, which would otherwise spill into the
                // neighbouring field. With mask 0x7, the value 8 throws.
                if (value > section.Mask)
                    throw new ArgumentException("Value too large to fit in section");
                // Wipes the section first so that the OR below replaces its contents. For example,
                // mask 0x7 at offset 2 clears bits 2 through 4.
                _bits &= ~(((UInt128) section.Mask) << section.Offset);
                // Writes the value at the offset. Value 5 at offset 2 sets bits 2 and 4, and bits
                // outside the section keep their state.
                _bits |= (((UInt128) value) << section.Offset);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Creates a mask suitable for or-ing or and-ing with this vector
        /// </summary>
        /// <returns>a suitable mask</returns>
        public static UInt128 CreateMask()
        {
            // A chain of masks begins at bit 0, which matches CreateMask(Zero).
            return One;
        }

        /// <summary>
        /// Creates a mask suitable for bitwise operations with this
        /// vector.
        /// </summary>
        /// <param name="previous">the prior mask</param>
        /// <returns>the mask</returns>
        public static UInt128 CreateMask(UInt128 previous)
        {
            // Zero restarts the chain, so CreateMask(Zero) equals CreateMask().
            if (previous == Zero)
            {
                return One;
            }
            // Bit 127 is the highest, and one more shift would leave nothing, so the chain cannot
            // go on. Because this runs before the bit count, a mask with bit 127 and others set
            // raises this exception instead of the ArgumentException.
            if ((previous & HighBit) != Zero)
            {
                throw new InvalidOperationException("all bits set");
            }
            // Only a mask with exactly one bit can be extended. For example, 0x5 has two bits and
            // is refused.
            if (CountBits(previous) != 1)
            {
                // Not required, but gives expected results
                throw new ArgumentException("Invalid mask - more then one bit set", "previous");
            }
            // Moves the single bit up one place: 0x1 gives 0x2, and 0x40 gives 0x80.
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
        public static BitVectorUInt128.Section CreateSection(ushort maxValue)
        {
            // An empty previous section, mask 0 at offset 0, starts the new section at bit 0,
            // since HighestSetBit(0) returns 0.
            return CreateSection(maxValue, new BitVectorUInt128.Section(0, 0));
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
        public static BitVectorUInt128.Section CreateSection(ushort maxValue, BitVectorUInt128.Section previous)
        {
            // A zero maximum would give a zero-width section and an empty mask, so it is refused.
            if (maxValue == 0)
                throw new ArgumentOutOfRangeException("maxValue", "maxValue must be > 0");
            // This is the bit length of maxValue: 7 gives 3, 8 gives 4 and 65535 gives 16. A
            // ushort maximum therefore caps the width at 16 bits, in line with the ushort indexer.
            var bits = (ushort) (HighestSetBit(maxValue));
            // Builds an all-ones mask of that width. Four bits give 0xF, and 16 bits give 0xFFFF,
            // which still fits the ushort.
            var mask = (ushort) ((1 << (bits)) - 1);
            // The previous mask is all ones, so its bit length is its width, and the new section
            // begins right after it. For example, a previous mask 0xF at offset 3 gives offset 7.
            var offset = previous.Offset + (HighestSetBit(previous.Mask));
            // A section may end exactly at bit 128. Offset 112 with 16 bits passes, while offset
            // 113 with 16 bits throws.
            if ((offset + bits) > 128)
                throw new ArgumentException("Sections cannot exceed 128 bits in total");
            // Having passed the check, the offset is at most 127, so the byte cast does not lose
            // any of it.
            return new BitVectorUInt128.Section(mask, (byte) offset);
        }

        #endregion

        #region System::Object overrides

        ///<summary>
        ///summary>
        /// Determines if a System.Collections.Specialized.BitVectorUInt128 object is equal to
        /// this instance.
        /// /summary>
        /// summary>
        /// Two BitVectorUInt128 objects are equal if they represent the same set of bits.
        /// /summary>
        /// name=o">An object to compare with this instance.</name>
        /// returns>
        /// true if obj is a System.Collections.Specialized.BitVectorUInt128 and the bit data
        /// they represent equal; otherwise false.
        /// /returns>
        ///</summary>
        public override bool Equals(object o)
        {
            // Equal only when the other object is a BitVectorUInt128 with the same bits. A null or
            // any other type gives false.
            return (o is BitVectorUInt128) && this._bits == ((BitVectorUInt128) o)._bits;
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
            // Uses the hash of the bits, so equal vectors produce equal hashes.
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
            // Hands off to the static ToString, which spells out every bit.
            return ToString(this);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Access to the underlying bits.
        /// </summary>
        /// <returns>the set of bits</returns>
        public UInt128 Data
        {
            get
            {
                return _bits;
            }
        }

        /// <summary>
        /// A Boolean view through a raw mask, such as one from CreateMask. Several bits in the mask
        /// are handled as one group.
        /// </summary>
        public System.Boolean this[UInt128 bit]
        {
            get
            {
                // Reads true only if all the mask's bits are set. With bits 0b110, mask 0b100
                // reads true and mask 0b101 reads false. A zero mask always reads true.
                return (_bits & bit) == bit;
            }
            set
            {
                // True sets every bit of the mask and false clears every bit of it. Bits outside
                // the mask are untouched.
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

        public static string ToString(BitVectorUInt128 value)
        {
            var sb = new System.Text.StringBuilder();
            sb.Append("BitVectorUInt128{");
            UInt128 bits = value._bits;
            // Each of the 128 passes checks bit 127 and then shifts left, so the output starts at
            // the most significant bit. It always carries 128 digits inside the braces.
            for (int i = 0; i < 128; i++)
            {
                sb.Append(((bits & HighBit) == Zero) ? '0' : '1');
                bits = bits << 1;
            }
            sb.Append('}');
            return sb.ToString();
        }

        /// <summary>
        /// Returns the bit length, one more than the index of the highest set bit: 1 gives 1, 7
        /// gives 3 and 0 gives 0. At most 16 passes are needed for a ushort.
        /// </summary>
        private static int HighestSetBit(ushort i)
        {
            int index = 0;
            while ((i >> index) != 0)
                index++;
            return index;
        }

        // Restrict mask to 128 bits
        private static int CountBits(UInt128 mask)
        {
            // Counts set bits by stripping the lowest one on each pass, so the loop runs once per
            // set bit.
            int count = 0;
            while (mask != Zero)
            {
                count++;
                // Subtracting one turns the lowest set bit to zero and the zeros below it to ones,
                // and the AND keeps only the higher bits. For example, 0b1010 becomes 0b1000 and
                // then 0, giving 2.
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
            /// An all-ones mask at bit 0 that sets the width. The indexer shifts it into place by
            /// the offset.
            /// </summary>
            private readonly ushort _mask;
            /// <summary>
            /// The index of the section's lowest bit. CreateSection keeps it under 128.
            /// </summary>
            private readonly byte _offset;

            /// <summary>
            /// Internal, so callers can only get sections from CreateSection or the default value,
            /// which is mask 0 at offset 0.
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

            public static bool operator !=(Section a, Section b)
            {
                // Gives the same result as negating ==, true when either the mask or the offset
                // differs.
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
                // The shift is on an int, and C# uses only the low five bits of the count, so
                // offsets of 32 or more wrap. Some distinct sections then share a hash, while
                // Equals still separates them.
                return (_mask << _offset).GetHashCode();
            }

            public override string ToString()
            {
                return Section.ToString(this);
            }

            public static string ToString(Section value)
            {
                // Writes the mask in hex and the offset in decimal, for example Section{0xf, 3}.
                // The doubled braces print as single braces.
                return String.Format("Section{{0x{0:x}, {1}}}", value.Mask, value.Offset);
            }
        }

        #endregion

        #region Variables

        /// <summary>
        /// This is all of the vector's state, and a default vector starts with every bit clear.
        /// </summary>
        UInt128 _bits;
        private static readonly UInt128 Zero = UInt128.Zero;
        private static readonly UInt128 One = new UInt128(1);
        /// <summary>
        /// Bit 127 alone. CreateMask refuses to go past it, and ToString samples each digit through
        /// it.
        /// </summary>
        private static readonly UInt128 HighBit = One << 127;

        #endregion

    }
}
