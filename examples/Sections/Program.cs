// Runs the example from the header comment of src/BitVectorUInt128.cs (sections A, B and C), then
// the same on the 256-bit signed vector, and sets the first two bits of each with CreateMask.
using System;
using System.Collections.Specialized;

var vector = new BitVectorUInt128();
var A = BitVectorUInt128.CreateSection(4);
var B = BitVectorUInt128.CreateSection(2, A);
var C = BitVectorUInt128.CreateSection(128, B);
vector[A] = 3;
vector[B] = 1;
vector[C] = 104;
if (vector[A] != 3 || vector[B] != 1 || vector[C] != 104)
    throw new InvalidOperationException();
Console.WriteLine($"A {A} = {vector[A]}, B {B} = {vector[B]}, C {C} = {vector[C]}");
var first = BitVectorUInt128.CreateMask();
var second = BitVectorUInt128.CreateMask(first);
Console.WriteLine($"bit 0 {vector[first]}, bit 1 {vector[second]}");
Console.WriteLine(vector);

var wide = new BitVectorInt256();
var wideA = BitVectorInt256.CreateSection(4);
var wideB = BitVectorInt256.CreateSection(2, wideA);
var wideC = BitVectorInt256.CreateSection(256, wideB);
wide[wideA] = 3;
wide[wideB] = 1;
wide[wideC] = 104;
if (wide[wideA] != 3 || wide[wideB] != 1 || wide[wideC] != 104)
    throw new InvalidOperationException();
Console.WriteLine($"A {wideA} = {wide[wideA]}, B {wideB} = {wide[wideB]}, C {wideC} = {wide[wideC]}");
var wideFirst = BitVectorInt256.CreateMask();
var wideSecond = BitVectorInt256.CreateMask(wideFirst);
Console.WriteLine($"bit 0 {wide[wideFirst]}, bit 1 {wide[wideSecond]}");
Console.WriteLine(wide);
