/*
 * Checks, with xUnit theories, that each of the four bit-vector types splits its bits into
 * sections and single-bit masks, reads and writes them through its indexers, and builds, copies,
 * compares and prints itself. Every theory runs once per type from Vectors, and Width gives the
 * expectations that depend on size. The helpers reach each static factory, indexer and operator by
 * reflection, so one body serves every type. Bit builds expected words with the word type's own
 * shift, so results are compared against that type's arithmetic rather than against literals.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Reflection;
using Xunit;

/// <summary>
/// Runs every job on all four vector types. Their members are reached by name, as each type
/// declares them; vectors stay boxed so that indexer writes land in them, and the BigMath words are
/// dynamic so that their own operators build the masks.
/// </summary>
public class BitVectorTests
{
    public static TheoryData<Type> Vectors => new TheoryData<Type>
    {
        typeof(BitVectorUInt128), typeof(BitVectorInt128), typeof(BitVectorUInt256), typeof(BitVectorInt256),
    };

    /// <summary>
    /// The width comes only from the type name's suffix, so a new vector type must end in 128 or
    /// 256.
    /// </summary>
    private static int Width(Type type) => type.Name.EndsWith("256") ? 256 : 128;

    private static dynamic Invoke(Type type, string name, BindingFlags how, object target, params object[] args)
    {
        // DoNotWrapExceptions lets an exception thrown inside the member reach Assert.Throws as
        // its own type, rather than wrapped in a TargetInvocationException.
        const BindingFlags members = BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance | BindingFlags.DoNotWrapExceptions;
        return type.InvokeMember(name, how | members, null, target, args);
    }

    private static dynamic Section(Type type, params object[] args) => Invoke(type, "CreateSection", BindingFlags.InvokeMethod, null, args);

    private static dynamic Mask(Type type, params object[] args) => Invoke(type, "CreateMask", BindingFlags.InvokeMethod, null, args);

    /// <summary>
    /// An indexer is the property named Item, and its key picks the overload, so a section reads a
    /// number and a word mask reads a bool.
    /// </summary>
    private static dynamic Get(object vector, object key) => Invoke(vector.GetType(), "Item", BindingFlags.GetProperty, vector, key);

    private static void Set(object vector, object key, object value) => Invoke(vector.GetType(), "Item", BindingFlags.SetProperty, vector, key, value);

    private static dynamic Data(object vector) => Invoke(vector.GetType(), "Data", BindingFlags.GetProperty, vector);

    /// <summary>
    /// Reads the static Zero field of whatever type the Data property has.
    /// </summary>
    private static dynamic Zero(Type type) => type.GetProperty("Data").PropertyType.GetField("Zero").GetValue(null);

    /// <summary>The word with only bit <paramref name="index"/> set, made by the word's own shift.</summary>
    private static dynamic Bit(Type type, int index)
    {
        // GetConstructors returns only public constructors, and each stub word type declares one,
        // so index 0 is it. Convert.ChangeType turns 1 into its long or ulong parameter.
        var constructor = type.GetProperty("Data").PropertyType.GetConstructors()[0];
        dynamic one = constructor.Invoke(new[] { Convert.ChangeType(1, constructor.GetParameters()[0].ParameterType) });
        return one << index;
    }

    /// <summary>
    /// Operators are called by their metadata names, such as op_Equality, because the sections are
    /// not typed here.
    /// </summary>
    private static bool Compare(string op, object a, object b) => Invoke(a.GetType(), op, BindingFlags.InvokeMethod, null, a, b);

    [Theory, MemberData(nameof(Vectors))]
    public void HeaderExampleSectionsHoldTheirValues(Type type)
    {
        var a = Section(type, (ushort) 4);
        var b = Section(type, (ushort) 2, a);
        var c = Section(type, (ushort) 128, b);
        // Each section starts right above the one before: 3 bits, then 2, then 8.
        Assert.Equal(new[] { 0x7, 0, 0x3, 3, 0xFF, 5 }, new int[] { a.Mask, a.Offset, b.Mask, b.Offset, c.Mask, c.Offset });
        var vector = Activator.CreateInstance(type);
        Set(vector, a, (ushort) 3);
        Set(vector, b, (ushort) 1);
        Set(vector, c, (ushort) 104);
        // The indexer values come back as ushort, and the casts to int let them match the int
        // array.
        Assert.Equal(new[] { 3, 1, 104 }, new int[] { Get(vector, a), Get(vector, b), Get(vector, c) });
    }

    [Theory, MemberData(nameof(Vectors))]
    public void SectionsFillTheVectorUpToTheTopBitWithoutOverlap(Type type)
    {
        int width = Width(type);
        // 4 bits, then 16-bit sections (the one at offset 52 crosses bit 64), then 12 bits ending at the top.
        var sections = new List<dynamic> { Section(type, (ushort) 0xF) };
        for (int i = 0; i < (width - 16) / 16; i++)
            sections.Add(Section(type, ushort.MaxValue, sections[^1]));
        sections.Add(Section(type, (ushort) 0xFFF, sections[^1]));
        Assert.Equal(width - 12, (int) sections[^1].Offset);
        // No bit is left above the last section, so even a 1-bit section is refused.
        Assert.Throws<ArgumentException>(() => Section(type, (ushort) 1, sections[^1]));

        var vector = Activator.CreateInstance(type);
        for (int i = 0; i < sections.Count; i++)
            Set(vector, sections[i], (ushort) (sections[i].Mask - i));
        for (int i = 0; i < sections.Count; i++)
            Assert.Equal(sections[i].Mask - i, (int) Get(vector, sections[i]));
        Assert.True(Get(vector, Bit(type, width - 1)));

        // A write replaces the old contents and leaves the neighbours alone.
        Set(vector, sections[4], (ushort) 1);
        Assert.Equal(new int[] { sections[3].Mask - 3, 1, sections[5].Mask - 5 },
            new int[] { Get(vector, sections[3]), Get(vector, sections[4]), Get(vector, sections[5]) });
    }

    [Theory, MemberData(nameof(Vectors))]
    public void SectionsRefuseValuesTooLargeAndAZeroMaximum(Type type)
    {
        object section = Section(type, (ushort) 5);
        var vector = Activator.CreateInstance(type);
        // Maximum 5 gives mask 0x7. The value 8 is refused, but 7 is accepted even though it is
        // above 5, so a write is checked against the mask, not the maximum.
        Assert.Throws<ArgumentException>(() => Set(vector, section, (ushort) 8));
        // A write that is refused leaves the vector equal to a new one.
        Assert.Equal(Activator.CreateInstance(type), vector);
        Set(vector, section, (ushort) 7);
        Assert.Throws<ArgumentOutOfRangeException>(() => Section(type, (ushort) 0));
    }

    [Theory, MemberData(nameof(Vectors))]
    public void MasksChainUpToTheTopBit(Type type)
    {
        int width = Width(type);
        var vector = Activator.CreateInstance(type);
        var mask = Mask(type);
        // With no argument, CreateMask gives the same result as starting from the zero word, which
        // is bit 0.
        Assert.Equal(mask, Mask(type, Zero(type)));
        for (int i = 0; i < width; i++)
        {
            Assert.Equal(Bit(type, i), mask);
            Set(vector, mask, true);
            // The loop stops before asking for a mask above the top bit, which throws
            // InvalidOperationException.
            if (i < width - 1)
                mask = Mask(type, mask);
        }
        Assert.Equal(~Zero(type), Data(vector));
    }

    [Theory, MemberData(nameof(Vectors))]
    public void BooleanIndexerActsOnAllBitsOfTheMask(Type type)
    {
        int width = Width(type);
        var vector = Activator.CreateInstance(type);
        var low = Bit(type, 1);
        var high = Bit(type, width - 1);
        // A multi-bit mask sets all its bits. A read is true only when every bit of the mask is
        // set, so low|bit 2 reads false.
        Set(vector, low | high, true);
        Assert.True(Get(vector, high));
        Assert.True(Get(vector, low | high));
        Assert.False(Get(vector, low | Bit(type, 2)));
        Set(vector, high, false);
        Assert.Equal(low, Data(vector));
    }

    [Theory, MemberData(nameof(Vectors))]
    public void CreateMaskRefusesMasksItCannotMoveUp(Type type)
    {
        int width = Width(type);
        Assert.Throws<ArgumentException>(() => Mask(type, Bit(type, 0) | Bit(type, 2)));
        Assert.Throws<InvalidOperationException>(() => Mask(type, Bit(type, width - 1)));
        // The top bit is tested before the bit count, so it wins over a second bit.
        Assert.Throws<InvalidOperationException>(() => Mask(type, Bit(type, width - 1) | Bit(type, 0)));
    }

    [Theory, MemberData(nameof(Vectors))]
    public void ConstructionFromDataOrAnotherVector(Type type)
    {
        int width = Width(type);
        // Bit 70 lies in the high 64-bit word of a 128-bit value, so the test also covers the
        // upper word.
        var data = Bit(type, 0) | Bit(type, 70) | Bit(type, width - 1);
        var vector = Activator.CreateInstance(type, (object) data);
        Assert.Equal(data, Data(vector));
        // Passing the boxed vector selects the constructor that copies another vector. Changing
        // the copy afterwards leaves the original unchanged.
        var copy = Activator.CreateInstance(type, vector);
        Assert.Equal(vector, copy);
        Assert.Equal(vector.GetHashCode(), copy.GetHashCode());

        Set(copy, Bit(type, 70), false);
        Assert.NotEqual(vector, copy);
        Assert.True(Get(vector, Bit(type, 70)));
        // A vector is never equal to its raw Data word, even when the bits match.
        Assert.False(vector.Equals((object) data));
        Assert.False(vector.Equals(null));
    }

    [Theory, MemberData(nameof(Vectors))]
    public void ToStringListsEveryBitTopFirst(Type type)
    {
        int width = Width(type);
        var vector = Activator.CreateInstance(type, (object) (Bit(type, width - 1) | Bit(type, 1)));
        // At width 128 this expects bit 127 as 1, then 125 zeros for bits 126 to 2, then 1 for bit
        // 1 and 0 for bit 0.
        Assert.Equal(type.Name + "{1" + new string('0', width - 3) + "10}", vector.ToString());
    }

    [Theory, MemberData(nameof(Vectors))]
    public void SectionsPrintAndCompareByMaskAndOffset(Type type)
    {
        var a = Section(type, (ushort) 4);
        var b = Section(type, (ushort) 2, a);
        var again = Section(type, (ushort) 2, a);
        var atZero = Section(type, (ushort) 2);
        // The mask prints in hexadecimal and the offset in decimal.
        Assert.Equal("Section{0x7, 0}", a.ToString());
        Assert.Equal("Section{0x3, 3}", b.ToString());
        // Two sections built separately with the same maximum and predecessor compare equal.
        Assert.True(Compare("op_Equality", b, again));
        Assert.False(Compare("op_Inequality", b, again));
        // atZero differs from a in its mask alone, and from b in its offset alone.
        Assert.Equal(new[] { false, true, false, true }, new bool[] {
            Compare("op_Equality", a, atZero), Compare("op_Inequality", a, atZero),
            Compare("op_Equality", b, atZero), Compare("op_Inequality", b, atZero) });
        Assert.True(b.Equals(again));
        Assert.False(b.Equals(atZero));
    }
}
