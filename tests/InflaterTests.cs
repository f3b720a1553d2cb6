using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Xunit;

public class InflaterTests
{
    private static readonly byte[] Text = Encoding.ASCII.GetBytes(string.Concat(Enumerable.Range(0, 300).Select(i => $"line {i * i % 97} of the switch; ")));

    /// <summary>
    /// Packs a string of bits, in stream order, into bytes (first bit in the low bit).
    /// </summary>
    private static byte[] Pack(string bits)
    {
        var bytes = new byte[(bits.Length + 7) / 8];
        for (int i = 0; i < bits.Length; i++)
        {
            bytes[i / 8] |= (byte)((bits[i] - '0') << (i % 8));
        }
        return bytes;
    }

    /// <summary>
    /// A real encoder's single final block, with its 2-bit block type widened to this format's 4-bit one.
    /// </summary>
    private static byte[] Encode(byte[] data, CompressionLevel level, int expectedType)
    {
        var raw = new MemoryStream();
        using (var deflate = new DeflateStream(raw, level))
        {
            deflate.Write(data);
        }
        string bits = string.Concat(raw.ToArray().Select(b => new string(Convert.ToString(b, 2).PadLeft(8, '0').Reverse().ToArray())));
        Assert.Equal(expectedType, (bits[1] - '0') | (bits[2] - '0') << 1);
        string type = expectedType == 1 ? "0011" : "0110";   // 12 and 6, low bit first
        return Pack(bits[0] + type + bits.Substring(3));
    }

    /// <summary>
    /// A stream that hands over at most one byte a read, as a network stream may.
    /// </summary>
    private sealed class TrickleStream(byte[] data) : MemoryStream(data)
    {
        public override int Read(byte[] buffer, int offset, int count) => base.Read(buffer, offset, Math.Min(count, 1));
    }

    private static byte[] Inflate(byte[] stream)
    {
        var output = new MemoryStream();
        Inflater.Decompress(new MemoryStream(stream), output);
        return output.ToArray();
    }

    [Fact]
    public void Decompress_RestoresStoredFixedAndDynamicBlocks()
    {
        byte[] stored = new byte[] { 0x0F, (5 ^ 38281) & 0xFF, (5 ^ 38281) >> 8 }.Concat(Text.Take(5)).ToArray();
        Assert.Equal(Text.Take(5), Inflate(stored));
        var output = new MemoryStream();
        Inflater.Decompress(new TrickleStream(stored), output);
        Assert.Equal(Text.Take(5), output.ToArray());

        Assert.Equal(Text.Take(40), Inflate(Encode(Text.Take(40).ToArray(), CompressionLevel.Fastest, 1)));
        Assert.Equal(Text, Inflate(Encode(Text, CompressionLevel.Optimal, 2)));
    }

    [Theory]
    [InlineData("1" + "0011" + "0000001" + "00000")]               // a match before any byte
    [InlineData("1" + "0011" + "10010001" + "0000001" + "11110")]  // 'a', then distance code 30, which has no meaning
    [InlineData("1" + "1110" + "000" + "1101000110101001" + "10000110")]  // a stored block of two bytes that ends after one
    public void Decompress_RejectsABadStream(string bits)
    {
        Assert.Throws<InvalidDataException>(() => Inflate(Pack(bits)));
    }

    [Fact]
    public void InflateStream_SkipsAndDiscards()
    {
        var inflater = new Inflater.InflateStream(new MemoryStream(Encode(Text, CompressionLevel.Optimal, 2)));
        byte[] buffer = new byte[10];

        Assert.True(inflater.Skip(2000));
        Assert.Equal(10, inflater.Read(buffer, 0, 10));
        Assert.Equal(Text.Skip(2000).Take(10), buffer);
        inflater.DiscardAll();
        Assert.Equal(0, inflater.Read(buffer, 0, 10));
        Assert.False(new Inflater.InflateStream(new MemoryStream(Encode(Text, CompressionLevel.Optimal, 2))).Skip(Text.Length + 1));
    }
}
