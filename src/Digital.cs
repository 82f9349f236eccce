/*
 * Static helpers for bit-level work on 8, 16, 32 and 64-bit unsigned values, plus a few numeric,
 * conversion and string-hash utilities. The Mask overloads turn a bit number into a single-bit
 * mask and return zero for any number outside the width. TestBit, SetBit, ClearBit and MakeBit all
 * build on them, so an out-of-range bit number leaves a value unchanged. MaskRight builds a run of
 * low one-bits, which the Extract and Insert overloads shift into place to read or replace a bit
 * field. All members are static, and the bucket and stopwatch properties are shared mutable state
 * that every caller sees.
 */
using System;
using System.Diagnostics;
using System.Text;

namespace MidaVia
{
    public static class Digital
    {
        /// <summary>
        /// On and Off are the states MakeBit compares against. Off is false, so any true state sets
        /// the bit.
        /// </summary>
        public const bool On = true;
        public const bool Off = false;
        public const byte None = 0x00;
        /// <summary>
        /// Each Bit constant uses the narrowest unsigned type that holds it: Bit00 to Bit07 are
        /// byte, Bit08 to Bit15 ushort and Bit16 to Bit31 uint. Each equals 1 shifted left by its
        /// number, so Bit10 is 1 &lt;&lt; 10 = 1024.
        /// </summary>
        public const byte Bit00 = 1;
        public const byte Bit01 = 2;
        public const byte Bit02 = 4;
        public const byte Bit03 = 8;
        public const byte Bit04 = 16;
        public const byte Bit05 = 32;
        public const byte Bit06 = 64;
        public const byte Bit07 = 128;
        /// <summary>
        /// CLSCompliant(false) marks members whose unsigned types are outside the Common Language
        /// Specification, so languages without unsigned types may be unable to use them.
        /// </summary>
        [CLSCompliant(false)]
        public const ushort Bit08 = 256;
        [CLSCompliant(false)]
        public const ushort Bit09 = 512;
        [CLSCompliant(false)]
        public const ushort Bit10 = 1024;
        [CLSCompliant(false)]
        public const ushort Bit11 = 2048;
        [CLSCompliant(false)]
        public const ushort Bit12 = 4096;
        [CLSCompliant(false)]
        public const ushort Bit13 = 8192;
        [CLSCompliant(false)]
        public const ushort Bit14 = 16384;
        [CLSCompliant(false)]
        public const ushort Bit15 = 32768;
        [CLSCompliant(false)]
        public const uint Bit16 = 65536;
        [CLSCompliant(false)]
        public const uint Bit17 = 131072;
        [CLSCompliant(false)]
        public const uint Bit18 = 262144;
        [CLSCompliant(false)]
        public const uint Bit19 = 524288;
        [CLSCompliant(false)]
        public const uint Bit20 = 1048576;
        [CLSCompliant(false)]
        public const uint Bit21 = 2097152;
        [CLSCompliant(false)]
        public const uint Bit22 = 4194304;
        [CLSCompliant(false)]
        public const uint Bit23 = 8388608;
        [CLSCompliant(false)]
        public const uint Bit24 = 16777216;
        [CLSCompliant(false)]
        public const uint Bit25 = 33554432;
        [CLSCompliant(false)]
        public const uint Bit26 = 67108864;
        [CLSCompliant(false)]
        public const uint Bit27 = 134217728;
        [CLSCompliant(false)]
        public const uint Bit28 = 268435456;
        [CLSCompliant(false)]
        public const uint Bit29 = 536870912;
        [CLSCompliant(false)]
        public const uint Bit30 = 1073741824;
        [CLSCompliant(false)]
        public const uint Bit31 = 2147483648;

        /// <summary>
        /// Each Not constant is the matching Bit constant with every other bit of the same width
        /// set. The ~ operator works on at least int, so the byte and ushort results are cast back
        /// with unchecked to drop the high bits. For example, ~Bit03 is -9 as an int and 0xF7 (247)
        /// as a byte.
        /// </summary>
        public const byte Not00 = unchecked((byte)~Bit00);
        public const byte Not01 = unchecked((byte)~Bit01);
        public const byte Not02 = unchecked((byte)~Bit02);
        public const byte Not03 = unchecked((byte)~Bit03);
        public const byte Not04 = unchecked((byte)~Bit04);
        public const byte Not05 = unchecked((byte)~Bit05);
        public const byte Not06 = unchecked((byte)~Bit06);
        public const byte Not07 = unchecked((byte)~Bit07);
        [CLSCompliant(false)]
        public const ushort Not08 = unchecked((ushort)~Bit08);
        [CLSCompliant(false)]
        public const ushort Not09 = unchecked((ushort)~Bit09);
        [CLSCompliant(false)]
        public const ushort Not10 = unchecked((ushort)~Bit10);
        [CLSCompliant(false)]
        public const ushort Not11 = unchecked((ushort)~Bit11);
        [CLSCompliant(false)]
        public const ushort Not12 = unchecked((ushort)~Bit12);
        [CLSCompliant(false)]
        public const ushort Not13 = unchecked((ushort)~Bit13);
        [CLSCompliant(false)]
        public const ushort Not14 = unchecked((ushort)~Bit14);
        [CLSCompliant(false)]
        public const ushort Not15 = unchecked((ushort)~Bit15);
        /// <summary>
        /// For uint, ~ already stays 32 bits wide, so no cast is needed: Not16 is 0xFFFEFFFF.
        /// </summary>
        [CLSCompliant(false)]
        public const uint Not16 = ~Bit16;
        [CLSCompliant(false)]
        public const uint Not17 = ~Bit17;
        [CLSCompliant(false)]
        public const uint Not18 = ~Bit18;
        [CLSCompliant(false)]
        public const uint Not19 = ~Bit19;
        [CLSCompliant(false)]
        public const uint Not20 = ~Bit20;
        [CLSCompliant(false)]
        public const uint Not21 = ~Bit21;
        [CLSCompliant(false)]
        public const uint Not22 = ~Bit22;
        [CLSCompliant(false)]
        public const uint Not23 = ~Bit23;
        [CLSCompliant(false)]
        public const uint Not24 = ~Bit24;
        [CLSCompliant(false)]
        public const uint Not25 = ~Bit25;
        [CLSCompliant(false)]
        public const uint Not26 = ~Bit26;
        [CLSCompliant(false)]
        public const uint Not27 = ~Bit27;
        [CLSCompliant(false)]
        public const uint Not28 = ~Bit28;
        [CLSCompliant(false)]
        public const uint Not29 = ~Bit29;
        [CLSCompliant(false)]
        public const uint Not30 = ~Bit30;
        [CLSCompliant(false)]
        public const uint Not31 = ~Bit31;

        /// <summary>
        /// Nybble constants mark each group of four bits, counted from the least significant:
        /// Nybble00 is bits 0 to 3 and Nybble07 is bits 28 to 31.
        /// </summary>
        public const byte Nybble00 = 0x0F;
        public const byte Nybble01 = 0xF0;
        [CLSCompliant(false)]
        public const ushort Nybble02 = 0x0F00;
        [CLSCompliant(false)]
        public const ushort Nybble03 = 0xF000;
        [CLSCompliant(false)]
        public const uint Nybble04 = 0x000F0000;
        [CLSCompliant(false)]
        public const uint Nybble05 = 0x00F00000;
        [CLSCompliant(false)]
        public const uint Nybble06 = 0x0F000000;
        [CLSCompliant(false)]
        public const uint Nybble07 = 0xF0000000;
        /// <summary>
        /// The Byte, Word and Longword masks are sums of smaller masks, and because their bits
        /// never overlap, adding equals OR. Byte00 = 0x0F + 0xF0 = 0xFF, Byte01 = 0xFF00 and Byte02
        /// = 0x00FF0000, and Byte03 shifts Byte02 left eight bits to 0xFF000000.
        /// </summary>
        public const byte Byte00 = (byte)(Nybble00 + Nybble01);
        [CLSCompliant(false)]
        public const ushort Byte01 = (ushort)(Nybble02 + Nybble03);
        [CLSCompliant(false)]
        public const uint Byte02 = Nybble04 + Nybble05;
        [CLSCompliant(false)]
        public const uint Byte03 = Byte02 << 8;

        /// <summary>
        /// Word00 = 0x00FF + 0xFF00 = 0xFFFF covers the low 16 bits, and Word01 covers the high 16
        /// bits as 0xFFFF0000.
        /// </summary>
        [CLSCompliant(false)]
        public const ushort Word00 = (ushort)(Byte00 + Byte01);
        [CLSCompliant(false)]
        public const uint Word01 = Byte02 + Byte03;

        /// <summary>
        /// Longword00 = 0x0000FFFF + 0xFFFF0000 = 0xFFFFFFFF, which is every bit of a uint.
        /// </summary>
        [CLSCompliant(false)]
        public const uint Longword00 = Word00 + Word01;

        /// <summary>
        /// Entry n holds 2 to the power n for n from 0 to 63 and is read by TwoPower. The last
        /// entry needs an unchecked cast because 0x8000000000000000 does not fit a long literal. As
        /// a long it is the sign bit alone, the most negative value.
        /// </summary>
        private static readonly long[] _powersOf2 = new[]
        {
            0x0000000000000001, 0x0000000000000002, 0x0000000000000004, 0x0000000000000008,
            0x0000000000000010, 0x0000000000000020, 0x0000000000000040, 0x0000000000000080,
            0x0000000000000100, 0x0000000000000200, 0x0000000000000400, 0x0000000000000800,
            0x0000000000001000, 0x0000000000002000, 0x0000000000004000, 0x0000000000008000,
            0x0000000000010000, 0x0000000000020000, 0x0000000000040000, 0x0000000000080000,
            0x0000000000100000, 0x0000000000200000, 0x0000000000400000, 0x0000000000800000,
            0x0000000001000000, 0x0000000002000000, 0x0000000004000000, 0x0000000008000000,
            0x0000000010000000, 0x0000000020000000, 0x0000000040000000, 0x0000000080000000,
            0x0000000100000000, 0x0000000200000000, 0x0000000400000000, 0x0000000800000000,
            0x0000001000000000, 0x0000002000000000, 0x0000004000000000, 0x0000008000000000,
            0x0000010000000000, 0x0000020000000000, 0x0000040000000000, 0x0000080000000000,
            0x0000100000000000, 0x0000200000000000, 0x0000400000000000, 0x0000800000000000,
            0x0001000000000000, 0x0002000000000000, 0x0004000000000000, 0x0008000000000000,
            0x0010000000000000, 0x0020000000000000, 0x0040000000000000, 0x0080000000000000,
            0x0100000000000000, 0x0200000000000000, 0x0400000000000000, 0x0800000000000000,
            0x1000000000000000, 0x2000000000000000, 0x4000000000000000,
            unchecked((long)0x8000000000000000),
        };

        private static bool _bitBucket;

        public static string ClassName { get { return "Digital"; } }
        public static string FullClassName { get { return "MidaVia.Digital"; } }

        public static bool BitBucket { get { return _bitBucket; } set { _bitBucket = value; } }

        private static char _byteBucket;
        public static char ByteBucket { get { return _byteBucket; } set { _byteBucket = value; } }

        private static int _intBucket;
        public static int IntBucket { get { return _intBucket; } set { _intBucket = value; } }

        private static long _longBucket;
        public static long LongBucket { get { return _longBucket; } set { _longBucket = value; } }

        /// <summary>
        /// These Stopwatch instances are created once per process and shared by every caller. The
        /// setters can replace them, which changes what every other user of the property sees.
        /// </summary>
        private static Stopwatch _stopwatch = new Stopwatch();
        public static Stopwatch Stopwatch { get { return _stopwatch; } set { _stopwatch = value; } }

        private static Stopwatch _stopwatch1 = new Stopwatch();
        public static Stopwatch Stopwatch1 { get { return _stopwatch1; } set { _stopwatch1 = value; } }

        private static Stopwatch _stopwatch2 = new Stopwatch();
        public static Stopwatch Stopwatch2 { get { return _stopwatch2; } set { _stopwatch2 = value; } }

        /// <summary>
        /// Returns the same mask as the byte Mask overload, for callers that want a return value
        /// instead of an out parameter.
        /// </summary>
        public static byte Mask8(int bitNumber)
        {
            byte resultMask;
            Mask(bitNumber, out resultMask);
            return resultMask;
        }
        /// <summary>
        /// Bit numbers 0 through 7 give a one-bit mask, so 5 gives 0x20. Negative or larger numbers
        /// give 0, and every caller in this class relies on that to turn an invalid bit number into
        /// no change.
        /// </summary>
        public static void Mask(int bitNumber, out byte resultMask)
        {
            if ((bitNumber >= 0x00) && (bitNumber <= 0x07))
                resultMask = (byte)(1 << bitNumber);
            else
                resultMask = 0;
        }

        [CLSCompliant(false)]
        public static ushort Mask16(int bitNumber)
        {
            ushort resultMask;
            Mask(bitNumber, out resultMask);
            return resultMask;
        }
        /// <summary>
        /// The valid range is 0 to 15. The shift 1 &lt;&lt; bitNumber is computed as int and cast
        /// down, which loses nothing in this range.
        /// </summary>
        [CLSCompliant(false)]
        public static void Mask(int bitNumber, out ushort resultMask)
        {
            if ((bitNumber >= 0x00) && (bitNumber <= 0x0F))
                resultMask = (ushort)(1 << bitNumber);
            else
                resultMask = 0;
        }

        [CLSCompliant(false)]
        public static uint Mask32(int bitNumber)
        {
            uint resultMask;
            Mask(bitNumber, out resultMask);
            return resultMask;
        }
        /// <summary>
        /// The valid range is 0 to 31. The 1u literal keeps the shift in uint, so bit 31 gives
        /// 0x80000000 instead of a negative int.
        /// </summary>
        [CLSCompliant(false)]
        public static void Mask(int bitNumber, out uint resultMask)
        {
            if ((bitNumber >= 0x00) && (bitNumber <= 0x1F))
                resultMask = 1u << bitNumber;
            else
                resultMask = 0;
        }

        [CLSCompliant(false)]
        public static ulong Mask64(int bitNumber)
        {
            ulong resultMask;
            Mask(bitNumber, out resultMask);
            return resultMask;
        }
        /// <summary>
        /// Builds a 64-bit mask from 32-bit int shifts. For bit numbers above 31, the int mask for
        /// bitNumber - 32 is multiplied by 2^32 to move it into the upper half, so 40 gives 1
        /// &lt;&lt; 8 = 256, times 2^32 = 2^40. For 63, 1 &lt;&lt; 31 is negative and its widened
        /// form has ones in bits 31 to 63; the multiplication pushes all but bit 63 out of range,
        /// leaving 0x8000000000000000.
        /// </summary>
        [CLSCompliant(false)]
        public static void Mask(int bitNumber, out ulong resultMask)
        {
            if ((bitNumber >= 0x00) && (bitNumber <= 0x3F))
            {
                if (bitNumber <= 0x1F)
                    resultMask = (ulong)(1 << bitNumber);
                else
                    resultMask = (ulong)(1 << (bitNumber - 32)) * 0x00000001_00000000;
                // Needed because 1 << 31 as an int is negative, and converting it to ulong
                // sign-extends it to 0xFFFFFFFF80000000. Replacing it with Bit31 gives the single
                // bit 0x80000000.
                if (bitNumber == 31)
                    resultMask = Bit31;
            }
            else
                resultMask = 0;
        }

        /// <summary>
        /// Counts set bits by walking a single-bit test mask from bit 0 to bit 31 and asking
        /// TestMask whether each bit is present. For example, 0x0B (binary 1011) gives 3 and 0
        /// gives 0.
        /// </summary>
        [CLSCompliant(false)]
        public static int BitCount(uint subjectMask)
        {
            int count = 0;
            uint test = 1;
            for (int loop = 0; loop < 32; loop++)
            {
                if (TestMask(test, subjectMask))
                    count++;
                test <<= 1;
            }

            return count;
        }

        /// <summary>
        /// returns a 32 bit mask which has bits zero through
        /// the specified One being one (inclusive)
        /// </summary>
        /// <param name="bits">the last bit in the mask</param>
        /// <param name="resultMask">the mask</param>
        [CLSCompliant(false)]
        public static void MaskRight(int bits, out uint resultMask)
        {
            // The result has the lowest `bits` bits set, that is, bits 0 through bits - 1. So 3
            // gives 0b111 = 7, 0 gives 0 and 32 gives 0xFFFFFFFF, and values outside 0 to 32 also
            // give 0.
            uint mask = 0x00000000;

            if ((bits >= 0x00) && (bits <= 0x20))
            {
                for (int loop = 0; loop < bits; loop++)
                {
                    mask |= 1;
                    // The shift is skipped on the final pass so the last one-bit ORed in stays at
                    // bit 0. Otherwise 3 would give 0b1110, and 32 would push the top bit out.
                    // Trace for 3: 1, shifted to 2, then 3, shifted to 6, then 7.
                    if (loop < bits - 1)
                        mask <<= 1;
                }
                resultMask = mask;
            }
            else
                resultMask = 0;
        }

        /// <summary>
        /// returns a 64 bit mask which has bits zero through
        /// the specified One being one (inclusive)
        /// </summary>
        /// <param name="bits">the last bit in the mask</param>
        /// <param name="resultMask">the mask</param>
        [CLSCompliant(false)]
        public static void MaskRight(int bits, out ulong resultMask)
        {
            ulong mask = 0x00000000;

            // Uses the same construction as the 32-bit form but accepts 0 to 64 bits, and 64 gives
            // all ones. The Extract and Insert overloads pass their length straight in, so a
            // length beyond 64 (or beyond 32 for uint) yields an empty mask.
            if ((bits >= 0x00) && (bits <= 0x40))
            {
                for (int loop = 0; loop < bits; loop++)
                {
                    mask |= 1;
                    if (loop < bits - 1)
                        mask <<= 1;
                }
                resultMask = mask;
            }
            else
                resultMask = 0;
        }

        /// <summary>
        /// TestBit is true when the subject has the bit set. An out-of-range bit number makes Mask
        /// return 0, and any value ANDed with 0 equals 0, so the comparison is then true. TestMask,
        /// in contrast, rejects a zero mask.
        /// </summary>
        public static bool TestBit(int bitNumber, byte subjectMask)
        {
            byte testMask;
            Mask(bitNumber, out testMask);
            return (subjectMask & testMask) == testMask;
        }
        [CLSCompliant(false)]
        public static bool TestBit(int bitNumber, ushort subjectMask)
        {
            ushort testMask;
            Mask(bitNumber, out testMask);
            return (subjectMask & testMask) == testMask;
        }
        [CLSCompliant(false)]
        public static bool TestBit(int bitNumber, uint subjectMask)
        {
            uint testMask;
            Mask(bitNumber, out testMask);
            return (subjectMask & testMask) == testMask;
        }
        /// <summary>
        /// Relies on the 64-bit Mask, including its handling of bit 31 and of bits 32 to 63.
        /// </summary>
        [CLSCompliant(false)]
        public static bool TestBit(int bitNumber, ulong subjectMask)
        {
            ulong testMask;
            Mask(bitNumber, out testMask);
            return (subjectMask & testMask) == testMask;
        }

        /// <summary>
        /// True only when the mask is non-zero and every one of its bits is set in the subject.
        /// Mask 0x06 against 0x0E is true, but against 0x04 it is false because bit 1 is missing. A
        /// zero mask always gives false.
        /// </summary>
        public static bool TestMask(byte testMask, byte subjectMask)
        {
            return (testMask != None) && ((subjectMask & testMask) == testMask);
        }
        [CLSCompliant(false)]
        public static bool TestMask(ushort testMask, ushort subjectMask)
        {
            return (testMask != None) && ((subjectMask & testMask) == testMask);
        }
        [CLSCompliant(false)]
        public static bool TestMask(uint testMask, uint subjectMask)
        {
            return (testMask != None) && ((subjectMask & testMask) == testMask);
        }
        [CLSCompliant(false)]
        public static bool TestMask(ulong testMask, ulong subjectMask)
        {
            return (testMask != None) && ((subjectMask & testMask) == testMask);
        }
        #region InRange Methods
        /// <summary>
        /// Both ends are inclusive, so IsInRange(5, 1, 5) is true and IsInRange(6, 1, 5) is false.
        /// If startingValue exceeds endingValue, no value passes.
        /// </summary>
        public static bool IsInRange(int parameter, int startingValue, int endingValue)
        {
            if (parameter < startingValue)
                return false;
            if (parameter > endingValue)
                return false;
            return true;
        }
        #endregion
        #region WithinLimits Methods
        /// <summary>
        /// The four limit tests form two opposite pairs for ints: WithinLimits (inclusive) against
        /// OutsideLimits, and InsideLimits (exclusive) against WithoutLimits. With limits 0 and 10,
        /// the value 10 is within but not inside, and it is without but not outside.
        /// </summary>
        public static bool WithinLimits(int property, int lowLimit, int highLimit)
        {
            return (property >= lowLimit) && (property <= highLimit);
        }
        /// <summary>
        /// Any comparison with NaN is false. A NaN property or limit therefore makes WithinLimits
        /// and InsideLimits false and also makes WithoutLimits and OutsideLimits false, so for
        /// floats the pairs stop being opposites in that case.
        /// </summary>
        public static bool WithinLimits(float property, float lowLimit, float highLimit)
        {
            return (property >= lowLimit) && (property <= highLimit);
        }
        public static bool InsideLimits(int property, int lowLimit, int highLimit)
        {
            return (property > lowLimit) && (property < highLimit);
        }
        public static bool InsideLimits(float property, float lowLimit, float highLimit)
        {
            return (property > lowLimit) && (property < highLimit);
        }
        public static bool WithoutLimits(int property, int lowLimit, int highLimit)
        {
            return (property <= lowLimit) || (property >= highLimit);
        }
        public static bool WithoutLimits(float property, float lowLimit, float highLimit)
        {
            return (property <= lowLimit) || (property >= highLimit);
        }
        public static bool OutsideLimits(int property, int lowLimit, int highLimit)
        {
            return (property < lowLimit) || (property > highLimit);
        }
        public static bool OutsideLimits(float property, float lowLimit, float highLimit)
        {
            return (property < lowLimit) || (property > highLimit);
        }
        #endregion

        /// <summary>
        /// Sets the bit when subjectState is On and clears it when Off, then both returns the
        /// result and stores it in resultMask. The byte ~bit is computed as int, so the AND result
        /// is cast back to byte. An out-of-range bit number gives a zero bit and returns the
        /// subject unchanged.
        /// </summary>
        public static byte MakeBit(int bitNumber, byte subjectMask, bool subjectState, out byte resultMask)
        {
            byte bit;
            Mask(bitNumber, out bit);
            if (subjectState == Off)
                return resultMask = (byte)(subjectMask & ~bit);
            else
                return resultMask = (byte)(subjectMask | bit);
        }
        [CLSCompliant(false)]
        public static ushort MakeBit(int bitNumber, ushort subjectMask, bool subjectState, out ushort resultMask)
        {
            ushort bit;
            Mask(bitNumber, out bit);
            if (subjectState == Off)
                return resultMask = (ushort)(subjectMask & ~bit);
            else
                return resultMask = (ushort)(subjectMask | bit);
        }
        [CLSCompliant(false)]
        public static uint MakeBit(int bitNumber, uint subjectMask, bool subjectState, out uint resultMask)
        {
            uint bit;
            Mask(bitNumber, out bit);
            if (subjectState == Off)
                return resultMask = subjectMask & ~bit;
            else
                return resultMask = subjectMask | bit;
        }

        /// <summary>
        /// Works in uint and converts the result to int, so setting bit 31 gives a negative int:
        /// setting bit 31 on 0 returns int.MinValue.
        /// </summary>
        [CLSCompliant(false)]
        public static int MakeBit(int bitNumber, uint subjectMask, bool subjectState, out int resultMask)
        {
            uint bit;
            Mask(bitNumber, out bit);
            if (subjectState == Off)
                return resultMask = (int)(subjectMask & ~bit);
            else
                return resultMask = (int)(subjectMask | bit);
        }

        [CLSCompliant(false)]
        public static ulong MakeBit(int bitNumber, ulong subjectMask, bool subjectState, out ulong resultMask)
        {
            ulong bit;
            Mask(bitNumber, out bit);
            if (subjectState == Off)
                return resultMask = subjectMask & ~bit;
            else
                return resultMask = subjectMask | bit;
        }

        /// <summary>
        /// ORs in the bit for bitNumber and leaves the other bits alone. Setting a bit that is
        /// already set, or passing an out-of-range number, leaves the value as it was.
        /// </summary>
        public static byte SetBit(int bitNumber, byte subjectMask, out byte resultMask)
        {
            byte bit;
            Mask(bitNumber, out bit);
            return resultMask = (byte)(subjectMask | bit);
        }
        [CLSCompliant(false)]
        public static ushort SetBit(int bitNumber, ushort subjectMask, out ushort resultMask)
        {
            ushort bit;
            Mask(bitNumber, out bit);
            return resultMask = (ushort)(subjectMask | bit);
        }
        [CLSCompliant(false)]
        public static uint SetBit(int bitNumber, uint subjectMask, out uint resultMask)
        {
            uint bit;
            Mask(bitNumber, out bit);
            return resultMask = subjectMask | bit;
        }
        [CLSCompliant(false)]
        public static ulong SetBit(int bitNumber, ulong subjectMask, out ulong resultMask)
        {
            ulong bit;
            Mask(bitNumber, out bit);
            return resultMask = subjectMask | bit;
        }

        /// <summary>
        /// ORs in every bit of bitsMask at once, so SetMask(0x05, 0x10) gives 0x15. A zero mask
        /// changes nothing.
        /// </summary>
        [CLSCompliant(false)]
        public static byte SetMask(byte bitsMask, byte subjectMask, out byte resultMask)
        {
            return resultMask = (byte)(subjectMask | bitsMask);
        }
        [CLSCompliant(false)]
        public static ushort SetMask(ushort bitsMask, ushort subjectMask, out ushort resultMask)
        {
            return resultMask = (ushort)(subjectMask | bitsMask);
        }
        [CLSCompliant(false)]
        public static uint SetMask(uint bitsMask, uint subjectMask, out uint resultMask)
        {
            return resultMask = subjectMask | bitsMask;
        }
        [CLSCompliant(false)]
        public static ulong SetMask(ulong bitsMask, ulong subjectMask, out ulong resultMask)
        {
            return resultMask = subjectMask | bitsMask;
        }

        /// <summary>
        /// ANDs with the complement of the single-bit mask. For an out-of-range number the mask is
        /// 0 and its complement is all ones, so nothing is cleared.
        /// </summary>
        public static byte ClearBit(int bitNumber, byte subjectMask, out byte resultMask)
        {
            byte bit;
            Mask(bitNumber, out bit);
            return resultMask = (byte)(subjectMask & ~bit);
        }
        [CLSCompliant(false)]
        public static ushort ClearBit(int bitNumber, ushort subjectMask, out ushort resultMask)
        {
            ushort bit;
            Mask(bitNumber, out bit);
            return resultMask = (ushort)(subjectMask & ~bit);
        }
        [CLSCompliant(false)]
        public static uint ClearBit(int bitNumber, uint subjectMask, out uint resultMask)
        {
            uint bit;
            Mask(bitNumber, out bit);
            return resultMask = subjectMask & ~bit;
        }
        [CLSCompliant(false)]
        public static ulong ClearBit(int bitNumber, ulong subjectMask, out ulong resultMask)
        {
            ulong bit;
            Mask(bitNumber, out bit);
            return resultMask = subjectMask & ~bit;
        }

        /// <summary>
        /// Removes every bit of bitsMask, so ClearMask(0x05, 0x17) gives 0x12.
        /// </summary>
        [CLSCompliant(false)]
        public static byte ClearMask(byte bitsMask, byte subjectMask, out byte resultMask)
        {
            return resultMask = (byte)(subjectMask & ~bitsMask);
        }
        [CLSCompliant(false)]
        public static ushort ClearMask(ushort bitsMask, ushort subjectMask, out ushort resultMask)
        {
            return resultMask = (ushort)(subjectMask & ~bitsMask);
        }
        [CLSCompliant(false)]
        public static uint ClearMask(uint bitsMask, uint subjectMask, out uint resultMask)
        {
            return resultMask = subjectMask & ~bitsMask;
        }
        [CLSCompliant(false)]
        public static ulong ClearMask(ulong bitsMask, ulong subjectMask, out ulong resultMask)
        {
            return resultMask = subjectMask & ~bitsMask;
        }

        /// <summary>
        /// Reads dataArray[0] as the low 32 bits and dataArray[1] as the high 32 bits of one 64-bit
        /// value, so the array needs at least two elements. It then shifts right by position and
        /// keeps length bits, so a field may cross the boundary between the two words. Example: low
        /// 0xABCD0000, high 0x1, position 16 and length 20 give 0x1ABCD ANDed with 0xFFFFF, which
        /// is 0x1ABCD.
        /// </summary>
        [CLSCompliant(false)]
        public static void Extract(int position, int length, uint[] dataArray, out ulong bitfield)
        {
            ulong high = dataArray[1];
            ulong low = dataArray[0];
            ulong source = low | (high << 32);
            ulong data = source >> position;
            ulong mask;
            MaskRight(length, out mask);
            bitfield = data & mask;
        }
        /// <summary>
        /// The source is reinterpreted as uint before shifting, so zeros come in from the left
        /// instead of copies of the sign bit; -1 with position 28 and length 8 gives 0xF = 15. C#
        /// uses only the low five bits of a uint shift count, so position 32 behaves as 0.
        /// </summary>
        public static int Extract(int source, int position, int length)
        {
            uint data = (uint)source >> position;
            uint mask;
            MaskRight(length, out mask);
            return (int)(data & mask);
        }
        /// <summary>
        /// The 64-bit form of the same logic. The ulong conversion makes the shift logical, and
        /// shift counts use only their low six bits.
        /// </summary>
        public static long Extract(long source, int position, int length)
        {
            ulong data = (ulong)source >> position;
            ulong mask;
            MaskRight(length, out mask);
            return (long)(data & mask);
        }
        /// <summary>
        /// Unlike the int-returning overload, this one widens the int to ulong, which sign-extends
        /// a negative value, so one-bits lie above bit 31 and can enter the field. Here -1 with
        /// position 28 and length 8 gives 255, not 15. For non-negative values the two overloads
        /// agree.
        /// </summary>
        public static void Extract(int position, int length, int dataItem, out int bitfield)
        {
            ulong data = (ulong)dataItem >> position;
            ulong mask;
            MaskRight(length, out mask);
            bitfield = (int)(data & mask);
        }
        /// <summary>
        /// Same steps as the long-returning Extract, with the field delivered through an out
        /// parameter.
        /// </summary>
        public static void Extract(int position, int length, long dataItem, out long bitfield)
        {
            ulong data = (ulong)dataItem >> position;
            ulong mask;
            MaskRight(length, out mask);
            bitfield = (long)(data & mask);
        }

        /// <summary>
        /// Replaces length bits of receiver, starting at position, with the low bits of bitfield.
        /// Trace: bitfield 5, position 4, length 3 and receiver 0xFF give a shifted field of 0x50
        /// and replaceMask 7 &lt;&lt; 4 = 0x70, so the result is (0xFF &amp; ~0x70) | 0x50 = 0x8F |
        /// 0x50 = 0xDF. The bitfield is not trimmed to length, so any of its bits above length also
        /// land in the result; callers keep it within length bits.
        /// </summary>
        public static int Insert(int bitfield, int position, int length, int receiver)
        {
            int result = receiver;
            int shiftedBitfield = bitfield << position;
            int replaceMask;
            uint mask;
            MaskRight(length, out mask);
            // A 32-bit mask of all ones becomes -1 as an int, which still shifts and complements
            // correctly.
            replaceMask = (int)mask << position;
            result = (result & ~replaceMask) | shiftedBitfield;
            return result;
        }
        /// <summary>
        /// The 64-bit version of the same replace step, with the same rule that bitfield must fit
        /// in length bits.
        /// </summary>
        public static long Insert(long bitfield, int position, int length, long receiver)
        {
            long result = receiver;
            long shiftedBitfield = bitfield << position;
            long replaceMask;
            ulong mask;
            MaskRight(length, out mask);
            replaceMask = (long)mask << position;
            result = (result & ~replaceMask) | shiftedBitfield;
            return result;
        }

        /// <summary>
        /// Joins dataArray[0] (low) and dataArray[1] (high) into one 64-bit value and replaces
        /// length bits at position with bitfield. It returns the two halves through dataLow and
        /// dataHigh without writing the array, so callers store the halves back if they want the
        /// array updated.
        /// </summary>
        [CLSCompliant(false)]
        public static void Insert(int position, int length, ulong bitfield, uint[] dataArray, out uint dataLow, out uint dataHigh)
        {
            ulong high = dataArray[1];
            ulong low = dataArray[0];
            ulong source = low | (high << 32);
            ulong data = bitfield << position;
            ulong mask;
            MaskRight(length, out mask);
            ulong repmask = mask << position;
            source = (source & ~repmask) | data;
            // The low 32 bits go to dataLow and the next 32 to dataHigh, the reverse of the join
            // above, so a field crossing bit 32 is split between them.
            dataLow = (uint)(source & 0xFFFFFFFF);
            dataHigh = (uint)((source >> 32) & 0xFFFFFFFF);
        }

        /// <summary>
        /// Reads up to four bytes starting at byteArray[startIndex] and returns them as a uint in
        /// the byte order BitConverter uses on this machine. On a little-endian machine, bytes 0x34
        /// 0x12 with length 2 give 0x1234. Lengths above four are cut to four, and zero or negative
        /// lengths give 0. The pointer is not range-checked, so every byte read must lie inside the
        /// caller's buffer.
        /// </summary>
        [CLSCompliant(false)]
        public unsafe static uint BytesToUInt32(
            byte* byteArray, int startIndex, int length)
        {
            int index;
            int maxBytes = 4;
            length = length <= maxBytes ? length : maxBytes;
            byte[] buff = new byte[maxBytes];
            // The bytes from startIndex go to the start of the buffer. Bytes not copied stay zero.
            for (index = 0; index < length; index++)
                buff[index] = byteArray[startIndex + index];
            for (; index < maxBytes; index++)
                buff[index] = 0;
            return BitConverter.ToUInt32(buff, 0);
        }

        /// <summary>
        /// The eight-byte counterpart of BytesToUInt32. At most eight bytes are read, the rest of
        /// the value stays zero, and byte order follows BitConverter.ToUInt64.
        /// </summary>
        [CLSCompliant(false)]
        public unsafe static ulong BytesToUInt64(
            byte* byteArray, int startIndex, int length)
        {
            int index;
            int maxBytes = 8;
            length = length <= maxBytes ? length : maxBytes;
            byte[] buff = new byte[maxBytes];
            for (index = 0; index < length; index++)
                buff[index] = byteArray[startIndex + index];
            for (; index < maxBytes; index++)
                buff[index] = 0;
            return BitConverter.ToUInt64(buff, 0);
        }

        /// <summary>
        /// Each byte becomes the char with the same code, 0 to 255, so no multi-byte text encoding
        /// is decoded. The range of length bytes from startIndex must lie inside the caller's
        /// buffer.
        /// </summary>
        [CLSCompliant(false)]
        public unsafe static string BytesToString(
            byte* byteArray, int startIndex, int length)
        {
            StringBuilder s = new StringBuilder();
            // Copying stops at the first zero byte or after length bytes, as in ByteArrayToString.
            for (int index = startIndex; (index < startIndex + length) && (byteArray[index] != 0); index++)
                s.Append(Convert.ToChar(byteArray[index]));
            return s.ToString();
        }

        /// <summary>
        /// Builds a string from length bytes starting at startIndex, stopping early at the first
        /// zero byte and mapping each byte to the char with the same code, so bytes 72, 105, 0, 33
        /// give "Hi". A zero or negative length gives an empty string. The length check runs before
        /// the array read, but a range past the array's end throws IndexOutOfRangeException unless
        /// a zero byte stops the loop first.
        /// </summary>
        [CLSCompliant(false)]
        public static string ByteArrayToString(
            byte[] byteArray, int startIndex, int length)
        {
            StringBuilder s = new StringBuilder();
            for (int index = startIndex; (index < startIndex + length) && (byteArray[index] != 0); index++)
                s.Append(Convert.ToChar(byteArray[index]));
            return s.ToString();
        }

        /// <summary>
        /// Widens each short into an int at the same position. A null input returns a one-element
        /// array holding 0, not an empty array, so callers see Length 1.
        /// </summary>
        public static int[] ShortsToInts(short[] shortArray)
        {
            if (shortArray == null)
                return new int[1];
            int[] intArray = new int[shortArray.Length];
            for (int index = 0; index < intArray.Length; index++)
                intArray[index] = shortArray[index];
            return intArray;
        }

        /// <summary>
        /// Computes progress as a percentage of goal in double and truncates toward zero, so 1 of 3
        /// gives 33 and 2 of 3 gives 66. A goal of 0 makes the quotient infinite or NaN, and
        /// converting such a value to int has no defined result.
        /// </summary>
        public static int Percent(int progress, int goal)
        {
            double numerator = Convert.ToDouble(progress);
            double denominator = Convert.ToDouble(goal);
            return (int)((numerator / denominator) * 100.0);
        }

        /// <summary>
        /// C# % keeps the sign of the dividend, so -3 % 2 is -1. Testing for non-zero instead of
        /// equality with 1 makes negative odd numbers count as odd.
        /// </summary>
        public static bool IsOdd(int value)
        {
            return (value % 2) != 0;
        }

        public static bool IsEven(int value)
        {
            return (value % 2) == 0;
        }

        /// <summary>
        /// Runs the mask routines over every bit of each width. For each position it builds a
        /// single-bit mask, clears that bit (leaving 0), sets it again, then clears it wherever
        /// TestBit reports it set, so every array ends all zeros. Nothing is returned or compared.
        /// </summary>
        public static void TestInternal()
        {
            // using bit masks
            byte m;
            ushort n;
            uint o;
            ulong p;

            byte[] mMask = new byte[8];
            ushort[] nMask = new ushort[16];
            uint[] oMask = new uint[32];
            ulong[] pMask = new ulong[64];

            for (int loop = 0; loop < 8; loop++)
            {
                Mask(loop, out m);
                mMask[loop] = m;
            }
            for (int loop = 0; loop < 16; loop++)
            {
                Mask(loop, out n);
                nMask[loop] = n;
            }
            for (int loop = 0; loop < 32; loop++)
            {
                Mask(loop, out o);
                oMask[loop] = o;
            }
            // The 64-bit loop covers bit 31 and bits 32 to 63, where Mask(int, out ulong) takes
            // its special paths.
            for (int loop = 0; loop < 64; loop++)
            {
                Mask(loop, out p);
                pMask[loop] = p;
            }

            for (int loop = 0; loop < 8; loop++)
            {
                ClearBit(loop, mMask[loop], out m);
                mMask[loop] = m;
            }
            for (int loop = 0; loop < 16; loop++)
            {
                ClearBit(loop, nMask[loop], out n);
                nMask[loop] = n;
            }
            for (int loop = 0; loop < 32; loop++)
            {
                ClearBit(loop, oMask[loop], out o);
                oMask[loop] = o;
            }
            for (int loop = 0; loop < 64; loop++)
            {
                ClearBit(loop, pMask[loop], out p);
                pMask[loop] = p;
            }

            for (int loop = 0; loop < 8; loop++)
            {
                SetBit(loop, mMask[loop], out m);
                mMask[loop] = m;
            }
            for (int loop = 0; loop < 16; loop++)
            {
                SetBit(loop, nMask[loop], out n);
                nMask[loop] = n;
            }
            for (int loop = 0; loop < 32; loop++)
            {
                SetBit(loop, oMask[loop], out o);
                oMask[loop] = o;
            }
            for (int loop = 0; loop < 64; loop++)
            {
                SetBit(loop, pMask[loop], out p);
                pMask[loop] = p;
            }

            // TestBit is true here because the previous loop set exactly this bit, so each element
            // is cleared. Passing the array element as the out argument updates it in place.
            for (int loop = 0; loop < 8; loop++)
            {
                if (Digital.TestBit(loop, mMask[loop]))
                    Digital.ClearBit(loop, mMask[loop], out mMask[loop]);
            }
            for (int loop = 0; loop < 16; loop++)
            {
                if (Digital.TestBit(loop, nMask[loop]))
                    Digital.ClearBit(loop, nMask[loop], out nMask[loop]);
            }
            for (int loop = 0; loop < 32; loop++)
            {
                if (Digital.TestBit(loop, oMask[loop]))
                    Digital.ClearBit(loop, oMask[loop], out oMask[loop]);
            }
            for (int loop = 0; loop < 64; loop++)
            {
                if (Digital.TestBit(loop, pMask[loop]))
                    Digital.ClearBit(loop, pMask[loop], out pMask[loop]);
            }
        }

        /// <summary>
        /// returns the 64 bit value representing
        /// the specified power of 2
        /// </summary>
        [CLSCompliant(false)]
        public static long TwoPower(int power)
        {
            // Negative powers and powers above 63 both return 0. TwoPower(10) returns 1024, and
            // TwoPower(63) returns the sign-bit entry, a negative long.
            if (power < 0)
                return 0;
            if (power > 63)
                return 0; // NOTE:  NOT 0x8000_0000_0000_0000!!!!
            return _powersOf2[power];
        }

        /// <summary>
        /// Folds character codes into a long, multiplying the running total by 2 before each
        /// character when the input has fewer than 64 characters and by 1 otherwise. With doubling,
        /// position matters: "AB" gives 65, then 65 * 2 + 66 = 196, then -196 and finally -197.
        /// From 64 characters on it is a plain sum, so reordering the characters does not change
        /// it. An empty string gives -1, and a null input throws at input.Length.
        /// </summary>
        public static long Checksum(string input, bool ignoreCase, bool ignoreWhiteSpace)
        {
            long checksum = 0;

            // The multiplier is chosen from the length before any characters are skipped, so
            // characters dropped by ignoreWhiteSpace still count toward the 64-character
            // threshold.
            int multiplier = input.Length < 64 ? 2 : 1;

            // ASCII.ToUpper replaces the whole string once before the loop, so both the length
            // used by the loop and the codes it adds come from the converted text.
            if (ignoreCase)
                input = ASCII.ToUpper(input);

            for (int index = 0; index < input.Length; index++)
            {
                if (ignoreWhiteSpace)
                {
                    // Only characters for which ASCII.IsBlackSpace is true are folded in. Other
                    // characters skip both the multiply and the add, leaving the total untouched.
                    if (ASCII.IsBlackSpace(input, index))
                    {
                        checksum *= multiplier;
                        checksum += input[index];
                    }
                }
                else
                {
                    checksum *= multiplier;
                    checksum += input[index];
                }
            }

            checksum = -checksum;  // hash against false positive matches
            checksum--;            // hash against empty strings

            return checksum;
        }

        /// <summary>
        /// Splits the string at Length / 2, so for odd lengths the second half is one character
        /// longer: "abcde" splits into "ab" and "cde". A null input throws.
        /// </summary>
        public static long FlatHash64(string input)
        {
            string firstHalf = input.Substring(0, input.Length / 2);
            // The second half's hash is cast to uint before the OR so a negative hash does not
            // sign-extend and overwrite the high 32 bits filled by the first half.
            string secondHalf = input.Substring(input.Length / 2);
            // String.GetHashCode is not guaranteed to stay the same between processes or runtimes,
            // so this value should not be persisted. The first half's hash fills the high 32 bits
            // and the second half's the low 32 bits.
            return ((long)firstHalf.GetHashCode() << 32) | (uint)secondHalf.GetHashCode();
        }

        /// <summary>
        /// Walks inward from both ends at once, subtracting left-side character codes from low and
        /// adding right-side codes to high. For odd lengths the middle character is counted in
        /// both. "AB" gives low -65 and high 66, and the result is 0xFFFFFFBF00000042. An empty
        /// string gives 0.
        /// </summary>
        public static long FoldHash64(string input)
        {
            long low = 0x00000000_00000000;
            long high = 0x00000000_00000000;
            for (int left = 0, right = input.Length - 1;
                (left <= right);
                left++, right--)
            {
                low -= input[left];
                high += input[right];
            }
            // Shifting low left 32 bits leaves its bottom 32 bits zero, so high fills them as long
            // as it stays below 2^32. Low's own bits above bit 31 are shifted out.
            return (low << 32) | high;
        }
    }
}
