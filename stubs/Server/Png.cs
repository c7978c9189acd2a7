// Stands in for the site's skin and image store: a small PNG encoder (RGBA, zlib via
// ZLibStream) and the pictures the server draws itself: skins, capes and mod icons.
using System.Buffers.Binary;
using System.IO.Compression;

namespace Server;

public static class Png
{
    private static readonly uint[] CrcTable = Enumerable.Range(0, 256).Select(n =>
    {
        var c = (uint)n;
        for (var k = 0; k < 8; k++)
        {
            c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
        }

        return c;
    }).ToArray();

    /// <summary>Encodes a width×height picture; pixel(x, y) gives 0xRRGGBBAA.</summary>
    public static byte[] Encode(int width, int height, Func<int, int, uint> pixel)
    {
        var raw = new MemoryStream();
        for (var y = 0; y < height; y++)
        {
            raw.WriteByte(0); // filter: none
            for (var x = 0; x < width; x++)
            {
                var rgba = new byte[4];
                BinaryPrimitives.WriteUInt32BigEndian(rgba, pixel(x, y));
                raw.Write(rgba);
            }
        }

        var packed = new MemoryStream();
        using (var zlib = new ZLibStream(packed, CompressionLevel.Optimal, true))
        {
            zlib.Write(raw.ToArray());
        }

        var header = new byte[13];
        BinaryPrimitives.WriteInt32BigEndian(header, width);
        BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), height);
        header[8] = 8; // bit depth
        header[9] = 6; // colour type: RGBA
        var png = new MemoryStream();
        png.Write([0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A]);
        Chunk(png, "IHDR", header);
        Chunk(png, "IDAT", packed.ToArray());
        Chunk(png, "IEND", []);
        return png.ToArray();
    }

    /// <summary>Width and height of a PNG, or null when the bytes are not one.</summary>
    public static (int Width, int Height)? Size(byte[]? data) =>
        data is { Length: > 24 } && data.AsSpan(0, 8).SequenceEqual(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A })
            ? (BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(16)), BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(20)))
            : null;

    /// <summary>A 64×64 skin in the standard layout: hair, face, shirt, trousers and shoes; slim
    /// arms are 3 pixels wide, so their outer columns (x 54–55, y 20–31) stay transparent.</summary>
    public static byte[] Skin(uint shirt, uint trousers, uint hair, bool slim) => Encode(64, 64, (x, y) =>
    {
        const uint skin = 0xC69C7DFF, shoes = 0x3C3C3CFF, eyes = 0x3F4BB0FF, white = 0xFFFFFFFF;
        var arm = slim ? 3 : 4;
        if ((y < 8 && x is >= 8 and < 24) || (y is >= 8 and < 16 && x < 32))
        {
            return y < 10 ? hair : y == 12 && x is 9 or 14 ? white : y == 12 && x is 10 or 13 ? eyes : skin;
        }

        bool Leg(int top, int left) => (y >= top && y < top + 4 && x >= left + 4 && x < left + 12) || (y >= top + 4 && y < top + 16 && x >= left && x < left + 16);
        bool Arm(int top, int left) => (y >= top && y < top + 4 && x >= left + 4 && x < left + 4 + 2 * arm) || (y >= top + 4 && y < top + 16 && x >= left && x < left + 8 + 2 * arm);
        if (Leg(16, 0) || Leg(48, 16))
        {
            return y % 16 >= 12 ? shoes : trousers;
        }

        if ((y is >= 16 and < 20 && x is >= 20 and < 36) || (y is >= 20 and < 32 && x is >= 16 and < 40))
        {
            return shirt;
        }

        if (Arm(16, 40) || Arm(48, 32))
        {
            return y % 16 < 8 ? shirt : skin;
        }

        return 0; // transparent
    });

    /// <summary>A 64×32 cape: the cape's faces coloured, the rest transparent.</summary>
    public static byte[] Cape(uint colour) => Encode(64, 32, (x, y) => x < 22 && y < 17 ? colour : 0);

    /// <summary>A 32×32 icon: a colour square with a darker frame.</summary>
    public static byte[] Icon(uint colour) => Encode(32, 32, (x, y) => x is 0 or 31 || y is 0 or 31 ? 0x202020FF : colour);

    private static void Chunk(Stream output, string type, byte[] data)
    {
        var buffer = new byte[12 + data.Length];
        BinaryPrimitives.WriteInt32BigEndian(buffer, data.Length);
        System.Text.Encoding.ASCII.GetBytes(type, buffer.AsSpan(4));
        data.CopyTo(buffer, 8);
        var crc = 0xFFFFFFFFu;
        foreach (var b in buffer.AsSpan(4, 4 + data.Length))
        {
            crc = CrcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
        }

        BinaryPrimitives.WriteUInt32BigEndian(buffer.AsSpan(8 + data.Length), crc ^ 0xFFFFFFFF);
        output.Write(buffer);
    }
}
