/*
 * Stores 256 bits in one Int256 and offers two ways of reaching them. Section values pair a mask
 * with an offset and move small numbers in and out through the ushort indexer. Raw Int256 masks
 * test, set or clear bits through the Boolean indexer. CreateSection starts each section just
 * above the one given, so sections stay separate only when built one after another from each
 * predecessor. CreateMask walks single-bit masks upward one position per call. ToString prints all
 * 256 bits, highest first.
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
    // BitVectorInt256 vector = new BitVectorInt256();
    // var A = BitVectorInt256.CreateSection(4);
    // var B = BitVectorInt256.CreateSection(2, A);
    // var C = BitVectorInt256.CreateSection(256, B);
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
    public struct BitVectorInt256
    {

        #region Constructors

        /// <summary>
        /// Starts with the same bit pattern as the given vector.
        /// </summary>
        public BitVectorInt256(BitVectorInt256 value)
        {
            _bits = value._bits;
        }

        /// <summary>
        /// Treats the raw value as the bit pattern, so bits already set in data appear through
        /// sections and masks immediately.
        /// </summary>
        public BitVectorInt256(Int256 data)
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
        public ushort this[BitVectorInt256.Section section]
        {
            get
            {
                // Shifts the section to bit 0 and masks it to its width, which drops anything
                // above it. Example: bits 0b1010_0000 with mask 0xF at offset 4 give 0b1010, which
                // is 10.
                return (ushort) ((_bits >> section.Offset) & section.Mask);
            }
            set
            {
                // Keeps the value inside the section so that it cannot overwrite the next field.
                // With mask 0xF, the value 16 throws.
                if (value > section.Mask)
                    throw new ArgumentException("Value too large to fit in section");
                // Clears the section's bits before writing, so the new value replaces the old. For
                // example, mask 0xF at offset 4 clears bits 4 through 7.
                _bits &= ~(((Int256) section.Mask) << section.Offset);
                // Writes the value at the offset. Value 10 at offset 4 sets bits 5 and 7, and
                // nothing outside the section changes.
                _bits |= (((Int256) value) << section.Offset);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Creates a mask suitable for or-ing or and-ing with this vector
        /// </summary>
        /// <returns>a suitable mask</returns>
        public static Int256 CreateMask()
        {
            // A mask chain starts at bit 0, the same value CreateMask gives for Zero.
            return One;
        }

        /// <summary>
        /// Creates a mask suitable for bitwise operations with this
        /// vector.
        /// </summary>
        /// <param name="previous">the prior mask</param>
        /// <returns>the mask</returns>
        public static Int256 CreateMask(Int256 previous)
        {
            // Zero starts the chain again, so CreateMask(Zero) returns the same bit 0 as
            // CreateMask().
            if (previous == Zero)
            {
                return One;
            }
            // Bit 255 is the top bit, and shifting it further would leave no bit, so the chain
            // ends here. This test runs before the count, so a mask with bit 255 and other bits
            // set gets this exception, not the ArgumentException.
            if ((previous & HighBit) != Zero)
            {
                throw new InvalidOperationException("all bits set");
            }
            // Only a single-bit mask can be continued. For example, 0x3 has two bits and is
            // refused.
            if (CountBits(previous) != 1)
            {
                // Not required, but gives expected results
                throw new ArgumentException("Invalid mask - more then one bit set", "previous");
            }
            // Shifts the single bit up by one: 0x4 gives 0x8.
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
        public static BitVectorInt256.Section CreateSection(ushort maxValue)
        {
            // An empty previous section, mask 0 at offset 0, makes the new one start at bit 0,
            // because HighestSetBit(0) is 0.
            return CreateSection(maxValue, new BitVectorInt256.Section(0, 0));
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
        public static BitVectorInt256.Section CreateSection(ushort maxValue, BitVectorInt256.Section previous)
        {
            // A zero maximum would need a zero-width field with an empty mask, so it is refused.
            if (maxValue == 0)
                throw new ArgumentOutOfRangeException("maxValue", "maxValue must be > 0");
            // This is the number of bits the maximum needs: 2 gives 2, 100 gives 7 and 65535 gives
            // 16. A ushort maximum therefore limits each section to 16 bits, matching the ushort
            // the indexer returns.
            var bits = (ushort) (HighestSetBit(maxValue));
            // Builds an all-ones mask of that width. Seven bits give 0x7F, and 16 bits give
            // 0xFFFF, which still fits in a ushort.
            var mask = (ushort) ((1 << (bits)) - 1);
            // The previous mask is all ones, so its bit length equals its width, and the new
            // section starts directly above it. For example, a previous mask 0x7F at offset 10
            // gives offset 17.
            var offset = (ushort) (previous.Offset + (HighestSetBit(previous.Mask)));
            // A section may end exactly at bit 256. Offset 248 with 8 bits passes, while offset
            // 249 with 8 bits throws.
            if ((offset + bits) > 256)
                throw new ArgumentException("Sections cannot exceed 256 bits in total");
            // After the check the offset is at most 255. The Section offset here is a ushort, so
            // it holds that value unchanged.
            return new BitVectorInt256.Section(mask, offset);
        }

        #endregion

        #region System::Object overrides

        ///<summary>
        ///summary>
        /// Determines if a System.Collections.Specialized.BitVectorInt256 object is equal to
        /// this instance.
        /// /summary>
        /// summary>
        /// Two BitVectorInt256 objects are equal if they represent the same set of bits.
        /// /summary>
        /// name=o">An object to compare with this instance.</name>
        /// returns>
        /// true if obj is a System.Collections.Specialized.BitVectorInt256 and the bit data
        /// they represent equal; otherwise false.
        /// /returns>
        ///</summary>
        public override bool Equals(object o)
        {
            // True only for another BitVectorInt256 with identical bits. Null or any other type
            // gives false.
            return (o is BitVectorInt256) && this._bits == ((BitVectorInt256) o)._bits;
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
            // Hashes the underlying bits, so vectors that compare equal hash the same.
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
            // Hands off to the static ToString, which lists every one of the 256 bits.
            return ToString(this);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Access to the underlying bits.
        /// </summary>
        /// <returns>the set of bits</returns>
        public Int256 Data
        {
            get
            {
                return _bits;
            }
        }

        /// <summary>
        /// A Boolean view through a raw mask, such as one from CreateMask. A mask with several bits
        /// treats them as a group.
        /// </summary>
        public System.Boolean this[Int256 bit]
        {
            get
            {
                // Reads true only when every bit of the mask is set. With bits 0b1001, mask 0b1000
                // reads true and mask 0b1100 reads false. A zero mask always reads true.
                return (_bits & bit) == bit;
            }
            set
            {
                // True ORs in all the mask's bits, and false clears all of them. The remaining
                // bits are left alone.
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

        public static string ToString(BitVectorInt256 value)
        {
            var sb = new System.Text.StringBuilder();
            sb.Append("BitVectorInt256{");
            Int256 bits = value._bits;
            // Each of the 256 passes tests bit 255 and then shifts left, so digits appear from the
            // most significant bit down. The braces always enclose exactly 256 of them.
            for (int i = 0; i < 256; i++)
            {
                sb.Append(((bits & HighBit) == Zero) ? '0' : '1');
                bits = bits << 1;
            }
            sb.Append('}');
            return sb.ToString();
        }

        /// <summary>
        /// Returns the bit length, one past the index of the highest set bit: 1 gives 1, 2 gives 2
        /// and 0 gives 0. A ushort stops the loop within 16 passes.
        /// </summary>
        private static int HighestSetBit(ushort i)
        {
            int index = 0;
            while ((i >> index) != 0)
                index++;
            return index;
        }

        // Restrict mask to 256 bits
        private static int CountBits(Int256 mask)
        {
            // Counts set bits by clearing the lowest one per pass, so the number of passes equals
            // the number of set bits.
            int count = 0;
            while (mask != Zero)
            {
                count++;
                // Subtracting one flips the lowest set bit and the zeros below it, and the AND
                // clears that bit. For example, 0b0110 becomes 0b0100 and then 0, giving 2.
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
            /// An all-ones mask aligned at bit 0 that fixes the width. The indexer moves it up by
            /// the offset.
            /// </summary>
            private readonly ushort _mask;
            /// <summary>
            /// The lowest bit of the section. A ushort is used because offsets here reach 255, and
            /// CreateSection keeps them within that.
            /// </summary>
            private readonly ushort _offset;
            
            /// <summary>
            /// Internal, so outside code can obtain a section only from CreateSection or as the
            /// default value, mask 0 at offset 0.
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
                // Always gives the opposite of ==, true when the mask or the offset differs.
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
                // Shifts an int, whose shift count C# reduces modulo 32, so offsets from 32 to 255
                // wrap around. Distinct sections can then collide in hash, and Equals still
                // distinguishes them.
                return (_mask << _offset).GetHashCode();
            }

            public override string ToString()
            {
                return Section.ToString(this);
            }

            public static string ToString(Section value)
            {
                // Shows the mask in hex and the offset in decimal, for example Section{0x7f, 10}.
                // The doubled braces become literal braces.
                return String.Format("Section{{0x{0:x}, {1}}}", value.Mask, value.Offset);
            }
        }

        #endregion

        #region Variables

        /// <summary>
        /// This is the vector's only state, and a default vector has all 256 bits clear.
        /// </summary>
        Int256 _bits;
        private static readonly Int256 Zero = Int256.Zero;
        private static readonly Int256 One = new Int256(1);
        /// <summary>
        /// Bit 255 alone. CreateMask cannot move a mask past it, and ToString checks each digit
        /// against it.
        /// </summary>
        private static readonly Int256 HighBit = One << 255;

        #endregion

    }
}
