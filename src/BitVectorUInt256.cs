/*
 * Packs 256 bits into one UInt256 and gives two access routes. Section values, each a mask plus an
 * offset, read and write small numbers through the ushort indexer. Raw UInt256 masks test, set or
 * clear bits through the Boolean indexer. CreateSection places each new section immediately above
 * the one passed in, so fields keep apart only when every section is derived from the previous
 * one. CreateMask steps single-bit masks upward one place per call. ToString writes out all 256
 * bits, top first.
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
    // BitVectorUInt256 vector = new BitVectorUInt256();
    // var A = BitVectorUInt256.CreateSection(4);
    // var B = BitVectorUInt256.CreateSection(2, A);
    // var C = BitVectorUInt256.CreateSection(256, B);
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
    public struct BitVectorUInt256
    {

        #region Constructors

        /// <summary>
        /// Takes on the same bit pattern as the given vector.
        /// </summary>
        public BitVectorUInt256(BitVectorUInt256 value)
        {
            _bits = value._bits;
        }

        /// <summary>
        /// Adopts the raw value as the bit pattern, so bits already set in data can be read at once
        /// through sections and masks.
        /// </summary>
        public BitVectorUInt256(UInt256 data)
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
        public ushort this[BitVectorUInt256.Section section]
        {
            get
            {
                // Shifts the section down to bit 0, and the mask trims it to its width. Example:
                // bits 0b11000 with mask 0x3 at offset 3 give 0b11, which is 3.
                return (ushort) ((_bits >> section.Offset) & section.Mask);
            }
            set
            {
                // Refuses a value wider than the section, which would otherwise leak into the
                // adjacent field. With mask 0x3, the value 4 throws.
                if (value > section.Mask)
                    throw new ArgumentException("Value too large to fit in section");
                // Empties the section before writing so that old bits cannot survive the OR. For
                // example, mask 0x3 at offset 3 clears bits 3 and 4.
                _bits &= ~(((UInt256) section.Mask) << section.Offset);
                // Puts the value in place. Value 2 at offset 3 sets bit 4 only, and bits outside
                // the section are not touched.
                _bits |= (((UInt256) value) << section.Offset);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Creates a mask suitable for or-ing or and-ing with this vector
        /// </summary>
        /// <returns>a suitable mask</returns>
        public static UInt256 CreateMask()
        {
            // Bit 0 opens a chain of masks, the same as CreateMask(Zero).
            return One;
        }

        /// <summary>
        /// Creates a mask suitable for bitwise operations with this
        /// vector.
        /// </summary>
        /// <param name="previous">the prior mask</param>
        /// <returns>the mask</returns>
        public static UInt256 CreateMask(UInt256 previous)
        {
            // Zero begins the chain anew, so CreateMask(Zero) and CreateMask() agree on bit 0.
            if (previous == Zero)
            {
                return One;
            }
            // Bit 255 is the top bit, and no bit remains above it, so the chain stops. Since this
            // check precedes the count, a mask holding bit 255 along with other bits throws this
            // exception, not the ArgumentException.
            if ((previous & HighBit) != Zero)
            {
                throw new InvalidOperationException("all bits set");
            }
            // Only one-bit masks may be extended. For example, 0x9 has two bits set and is
            // refused.
            if (CountBits(previous) != 1)
            {
                // Not required, but gives expected results
                throw new ArgumentException("Invalid mask - more then one bit set", "previous");
            }
            // Shifts the single bit up one position: 0x20 gives 0x40.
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
        public static BitVectorUInt256.Section CreateSection(ushort maxValue)
        {
            // An empty previous section, mask 0 at offset 0, puts the new section at bit 0,
            // because HighestSetBit(0) yields 0.
            return CreateSection(maxValue, new BitVectorUInt256.Section(0, 0));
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
        public static BitVectorUInt256.Section CreateSection(ushort maxValue, BitVectorUInt256.Section previous)
        {
            // A zero maximum would mean a section with no bits and an empty mask, so it is
            // refused.
            if (maxValue == 0)
                throw new ArgumentOutOfRangeException("maxValue", "maxValue must be > 0");
            // This is the bit length of maxValue: 3 gives 2, 1000 gives 10 and 65535 gives 16. A
            // ushort maximum thus caps a section at 16 bits, the same width as the ushort the
            // indexer returns.
            var bits = (ushort) (HighestSetBit(maxValue));
            // Forms an all-ones mask of that width. Ten bits give 0x3FF, and 16 bits give 0xFFFF,
            // which is still a valid ushort.
            var mask = (ushort) ((1 << (bits)) - 1);
            // The previous mask is all ones, so its bit length is its width, and the new section
            // starts just past it. For example, a previous mask 0x3FF at offset 6 gives offset 16.
            var offset = (ushort) (previous.Offset + (HighestSetBit(previous.Mask)));
            // A section may end exactly at bit 256. Offset 240 with 16 bits passes, while offset
            // 241 with 16 bits throws.
            if ((offset + bits) > 256)
                throw new ArgumentException("Sections cannot exceed 256 bits in total");
            // Past the check, the offset is at most 255, which the Section's ushort offset holds
            // directly.
            return new BitVectorUInt256.Section(mask, offset);
        }

        #endregion

        #region System::Object overrides

        ///<summary>
        ///summary>
        /// Determines if a System.Collections.Specialized.BitVectorUInt256 object is equal to
        /// this instance.
        /// /summary>
        /// summary>
        /// Two BitVectorUInt256 objects are equal if they represent the same set of bits.
        /// /summary>
        /// name=o">An object to compare with this instance.</name>
        /// returns>
        /// true if obj is a System.Collections.Specialized.BitVectorUInt256 and the bit data
        /// they represent equal; otherwise false.
        /// /returns>
        ///</summary>
        public override bool Equals(object o)
        {
            // Matches only another BitVectorUInt256 with the same bits. Null or any other type
            // gives false.
            return (o is BitVectorUInt256) && this._bits == ((BitVectorUInt256) o)._bits;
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
            // Takes the hash of the bits, keeping equal vectors' hashes equal.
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
            // Hands off to the static ToString for the full binary listing.
            return ToString(this);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Access to the underlying bits.
        /// </summary>
        /// <returns>the set of bits</returns>
        public UInt256 Data
        {
            get
            {
                return _bits;
            }
        }

        /// <summary>
        /// A Boolean view through a raw mask, such as one from CreateMask. A mask with several bits
        /// acts on them all at once.
        /// </summary>
        public System.Boolean this[UInt256 bit]
        {
            get
            {
                // Reads true only if all bits of the mask are set. With bits 0b0111, mask 0b0011
                // reads true and mask 0b1001 reads false. A zero mask always reads true.
                return (_bits & bit) == bit;
            }
            set
            {
                // True sets each bit of the mask and false clears each one. Bits not in the mask
                // stay as they were.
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

        public static string ToString(BitVectorUInt256 value)
        {
            var sb = new System.Text.StringBuilder();
            sb.Append("BitVectorUInt256{");
            UInt256 bits = value._bits;
            // Each of the 256 passes looks at bit 255 and then shifts left, so the digits run from
            // the most significant bit downward. The result always contains exactly 256 of them
            // inside the braces.
            for (int i = 0; i < 256; i++)
            {
                sb.Append(((bits & HighBit) == Zero) ? '0' : '1');
                bits = bits << 1;
            }
            sb.Append('}');
            return sb.ToString();
        }

        /// <summary>
        /// Returns the bit length, one more than the index of the top set bit: 1 gives 1, 3 gives 2
        /// and 0 gives 0. A ushort ends the loop within 16 passes.
        /// </summary>
        private static int HighestSetBit(ushort i)
        {
            int index = 0;
            while ((i >> index) != 0)
                index++;
            return index;
        }

        // Restrict mask to 256 bits
        private static int CountBits(UInt256 mask)
        {
            // Counts set bits by removing the lowest one each pass, so the loop runs once per set
            // bit.
            int count = 0;
            while (mask != Zero)
            {
                count++;
                // Subtracting one turns the lowest set bit off and the zeros below it on, and the
                // AND then clears that bit. For example, 0b1001 becomes 0b1000 and then 0, giving
                // 2.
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
            /// An all-ones mask based at bit 0 that defines the width. The indexer shifts it by the
            /// offset.
            /// </summary>
            private readonly ushort _mask;
            /// <summary>
            /// The starting bit of the section. It is a ushort so that offsets up to 255 fit, and
            /// CreateSection keeps them in that range.
            /// </summary>
            private readonly ushort _offset;

            /// <summary>
            /// Internal, so callers outside the type only get sections from CreateSection or the
            /// default, mask 0 at offset 0.
            /// </summary>
            internal Section(ushort mask, ushort offset)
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
            public ushort Offset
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
                // Matches the negation of ==, true when the mask or the offset is different.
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
                // Uses an int shift, whose count C# takes modulo 32, so offsets of 32 and higher
                // wrap around. Different sections may then share a hash, and Equals still decides
                // between them.
                return (_mask << _offset).GetHashCode();
            }

            public override string ToString()
            {
                return Section.ToString(this);
            }

            public static string ToString(Section value)
            {
                // Formats the mask in hex and the offset in decimal, for example Section{0x3ff,
                // 6}. The doubled braces come out as literal braces.
                return String.Format("Section{{0x{0:x}, {1}}}", value.Mask, value.Offset);
            }
        }

        #endregion

        #region Variables

        /// <summary>
        /// Holds all of the vector's state, and a default vector has every bit clear.
        /// </summary>
        UInt256 _bits;
        private static readonly UInt256 Zero = UInt256.Zero;
        private static readonly UInt256 One = new UInt256(1);
        /// <summary>
        /// Bit 255 alone. CreateMask halts once a mask reaches it, and ToString reads every digit
        /// through it.
        /// </summary>
        private static readonly UInt256 HighBit = One << 255;

        #endregion

    }
}
