/*
 * Checks the Digital bit helpers on byte, ushort, uint, int, long and ulong values. It covers
 * single-bit masks, setting, clearing and testing bits, extracting and inserting fields (also
 * across a two-word array), reading little-endian integers and zero-ended strings from raw bytes,
 * powers of two, bit counts, checksums and range checks. Each helper with an out argument also
 * returns the new value, so one assert checks the result and the out variable carries it into the
 * next call.
 */
using Xunit;

namespace MidaVia.Tests
{
    public class DigitalTests
    {
        [Fact]
        public void MasksOnEachWidth()
        {
            Assert.Equal(0x08, Digital.Mask8(3));
            Assert.Equal(0x8000, Digital.Mask16(15));
            Assert.Equal(0x80000000u, Digital.Mask32(31));
            Assert.Equal(0x80000000ul, Digital.Mask64(31));
            // Bit 40 gives 1 shifted left 40 places, 0x100_0000_0000, so the 64-bit mask is built
            // without 32-bit overflow.
            Assert.Equal(0x100_0000_0000ul, Digital.Mask64(40));
            Assert.Equal(0x8000_0000_0000_0000ul, Digital.Mask64(63));

            // A bit number outside the width gives no mask, so a bit test of it reads true and a
            // mask test of the empty mask reads false.
            Assert.Equal(0, Digital.Mask8(8));
            Assert.Equal(0u, Digital.Mask32(-1));
            Assert.True(Digital.TestBit(8, (byte)0));
            Assert.False(Digital.TestMask((byte)0, (byte)0xFF));

            // Each NotNN constant has every bit set except bit NN: 0xFFFEFFFF lacks bit 16 only.
            Assert.Equal(0xFFFEFFFFu, Digital.Not16);
            Assert.Equal(0xFF7FFFFFu, Digital.Not23);
            Assert.Equal(0xFFFFFFFFu, Digital.Longword00);
        }

        [Fact]
        public void SetClearMakeAndTestOnEachWidth()
        {
            // Bit 3 is 0x08, and 0x01 | 0x08 = 0x09. Clearing it returns 0x01, and making bit 7 On
            // then gives 0x81.
            Assert.Equal(0x09, Digital.SetBit(3, (byte)0x01, out byte b));
            Assert.Equal(0x01, Digital.ClearBit(3, b, out b));
            Assert.Equal(0x81, Digital.MakeBit(7, b, Digital.On, out b));
            Assert.True(Digital.TestBit(7, b));

            Assert.Equal(0x8001, Digital.SetBit(15, (ushort)0x0001, out ushort u16));
            Assert.Equal(0x0001, Digital.MakeBit(15, u16, Digital.Off, out u16));
            // The mask comes first and the value second: 0xFFFF with bits 0x00F0 cleared is
            // 0xFF0F.
            Assert.Equal(0xFF0F, Digital.ClearMask((ushort)0x00F0, (ushort)0xFFFF, out u16));

            Assert.Equal(0x00010000u, Digital.SetMask(Digital.Bit16, 0u, out uint u32));
            Assert.Equal(0u, Digital.ClearBit(16, u32, out u32));
            Assert.True(Digital.TestMask(0x0000_00F0u, 0x0000_0FF0u));
            // Setting bit 31 in an int sets its sign bit, so the result is int.MinValue.
            Assert.Equal(int.MinValue, Digital.MakeBit(31, 0u, Digital.On, out int signed));

            Assert.Equal(0x8000_0000_0000_0001ul, Digital.SetBit(63, 1ul, out ulong u64));
            Assert.Equal(1ul, Digital.ClearMask(0x8000_0000_0000_0000ul, u64, out u64));
            Assert.False(Digital.TestBit(40, u64));
        }

        [Fact]
        public void MaskRightExtractAndInsert()
        {
            Digital.MaskRight(0, out uint none);
            Digital.MaskRight(32, out uint all);
            Digital.MaskRight(64, out ulong all64);
            Assert.Equal(0u, none);
            Assert.Equal(0xFFFFFFFFu, all);
            Assert.Equal(ulong.MaxValue, all64);

            // The field starts at bit 4 and is 8 bits wide. 0x0AB0 shifted right by 4 is 0xAB, and
            // its low 8 bits are 0xAB.
            Assert.Equal(0xAB, Digital.Extract(0x0000_0AB0, 4, 8));
            // A negative source is shifted as unsigned, unless it is first widened to 64 bits.
            Assert.Equal(0x0F, Digital.Extract(-1, 28, 8));
            Assert.Equal(0x0FL, Digital.Extract(-1L, 60, 8));
            Digital.Extract(28, 8, -1, out int widened);
            Assert.Equal(0xFF, widened);
            // Bits 28 to 35 span both words: the top nibble B of the low word and the bottom
            // nibble A of the high word give 0xAB.
            Digital.Extract(28, 8, new uint[] { 0xB0000000, 0x0000000A }, out ulong field);
            Assert.Equal(0xABul, field);

            // Bits 4 to 7 of 0x1FF (the F) are replaced by 0xA, giving 0x1AF. The bits above stay
            // unchanged.
            Assert.Equal(0x1AF, Digital.Insert(0xA, 4, 4, 0x1FF));
            Assert.Equal(0x1_0000_00AFL, Digital.Insert(0xAL, 4, 4, 0x1_0000_00FFL));
            // Inserting 0xAB at bit 28 puts its low nibble B into the top of the low word
            // (0xBFFFFFFF) and its high nibble A into the bottom of the high word.
            Digital.Insert(28, 8, 0xAB, new uint[] { 0xFFFFFFFF, 0 }, out uint low, out uint high);
            Assert.Equal(0xBFFFFFFFu, low);
            Assert.Equal(0x0Au, high);
        }

        [Fact]
        public unsafe void BytesConvertFromTheirStartIndex()
        {
            byte[] bytes = { 0x41, 0x42, 0x43, 0x00, 0x44, 0x45, 0x46, 0x47, 0x48, 0x49 };

            fixed (byte* p = bytes)
            {
                // The string stops at the zero byte at index 3, so a length of 5 still gives
                // "ABC".
                Assert.Equal("ABC", Digital.BytesToString(p, 0, 5));
                Assert.Equal("DE", Digital.BytesToString(p, 4, 2));
                // Bytes are little-endian from the start index. Index 1 and 2 hold 0x42 and 0x43,
                // giving 0x4342. Four bytes 42 43 00 44 give 0x44004342.
                Assert.Equal(0x00004342u, Digital.BytesToUInt32(p, 1, 2));
                Assert.Equal(0x44004342u, Digital.BytesToUInt32(p, 1, 4));
                Assert.Equal(0x4948474645440043ul, Digital.BytesToUInt64(p, 2, 8));
            }

            Assert.Equal("ABC", Digital.ByteArrayToString(bytes, 0, 5));
        }

        [Fact]
        public void PowersCountsAndChecksums()
        {
            Assert.Equal(1L, Digital.TwoPower(0));
            // 1 shifted to bit 63 lands on the sign bit of a long. Exponents of 64 or more, or
            // below 0, give 0.
            Assert.Equal(long.MinValue, Digital.TwoPower(63));
            Assert.Equal(0L, Digital.TwoPower(64));
            Assert.Equal(0L, Digital.TwoPower(-1));

            // 0xF3 is 1111 0011, which has 4 + 2 = 6 set bits.
            Assert.Equal(6, Digital.BitCount(0x0000_00F3));

            Assert.Equal(-197L, Digital.Checksum("AB", false, false));
            // The two flags make the checksum ignore case and white space, so "ab" and " A\tB "
            // match "AB" only when the matching flag is set.
            Assert.Equal(-197L, Digital.Checksum("ab", true, false));
            Assert.Equal(-197L, Digital.Checksum(" A\tB ", false, true));
            Assert.NotEqual(-197L, Digital.Checksum("ab", false, false));
            Assert.Equal(-1L, Digital.Checksum("", false, false));
            // From 64 characters on, the checksum is a plain sum.
            Assert.Equal(-(64L * 'A') - 1, Digital.Checksum(new string('A', 64), false, false));
        }

        [Fact]
        public void PercentParityAndLimits()
        {
            // The result is truncated: 2 of 3 is 66.67, which gives 66.
            Assert.Equal(66, Digital.Percent(2, 3));
            Assert.True(Digital.IsOdd(-3));
            Assert.True(Digital.IsEven(-4));

            // IsInRange and WithinLimits include both ends, while InsideLimits excludes them.
            // WithoutLimits counts an end as outside; OutsideLimits does not.
            Assert.True(Digital.IsInRange(10, 5, 10));
            Assert.False(Digital.IsInRange(11, 5, 10));
            Assert.True(Digital.WithinLimits(5, 5, 10));
            Assert.False(Digital.InsideLimits(5, 5, 10));
            Assert.True(Digital.InsideLimits(5.5f, 5f, 10f));
            Assert.True(Digital.WithoutLimits(10, 5, 10));
            Assert.False(Digital.OutsideLimits(10, 5, 10));
            Assert.True(Digital.OutsideLimits(10.5f, 5f, 10f));
        }
    }
}
