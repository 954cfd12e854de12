/*
 * Turns a mine map and its width into a text string and back. Encoding puts the width in byte 0,
 * hashes those bytes with SHA-1, builds an AES key from the hash, gzip-compresses and
 * AES-ECB-encrypts the bytes, appends the hash and encodes the result with Base91. Decoding splits
 * the hash off, rebuilds the same key, decrypts and decompresses, then rejects the result unless
 * its SHA-1 matches the carried hash. The key comes from the hash, so the string must carry the
 * hash.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;

namespace JMine2;

public static class MapConverter
{
    public static string ToString(uint width, sbyte[] map)
    {
        // Width must fit in the single leading byte, so widths above 255 are clamped; a clamped
        // width no longer matches the map's real row length.
        if (width > byte.MaxValue) width = byte.MaxValue;
        var raw = ConvertMapToBytes(map, (byte)width);
        var key = SHA1.HashData(raw);
        var encrypted = CreateAes(key).EncryptEcb(Compress(raw), PaddingMode.PKCS7);
        return Base91.Encode(AttachHash(encrypted, key));
    }

    /// <summary>
    /// Buffer.BlockCopy copies bit patterns, so a mine cell of -1 is stored as 0xFF and comes back
    /// as -1 through ConvertBytesToMap.
    /// </summary>
    internal static byte[] ConvertMapToBytes(sbyte[] map, byte width)
    {
        var result = new byte[map.Length + 1];
        result[0] = width;
        Buffer.BlockCopy(map, 0, result, 1, map.Length);
        return result;
    }

    internal static byte[] Compress(byte[] data)
    {
        using var msO = new MemoryStream();
        // The GZipStream is disposed before ToArray so that its final block and footer reach the
        // memory stream.
        using (var gz = new GZipStream(msO, CompressionMode.Compress))
            gz.Write(data);
        return msO.ToArray();
    }

    internal static byte[] AttachHash(byte[] data, byte[] hash)
    {
        int size = 0;
        var result = new byte[data.Length + hash.Length];
        // The layout is data followed by hash; DetachHash relies on the hash being the last
        // SHA1.HashSizeInBytes (20) bytes.
        new ReadOnlySpan<byte>(data).CopyTo(new Span<byte>(result).Slice(size, data.Length)); size += data.Length;
        new ReadOnlySpan<byte>(hash).CopyTo(new Span<byte>(result).Slice(size, hash.Length));
        return result;
    }

    public static sbyte[] ToMap(string str, out uint width)
    {
        var (data, hash) = DetachHash(Base91.Decode(str));

        data = Decompress(CreateAes(hash).DecryptEcb(data, PaddingMode.PKCS7));
        // The check runs on the decompressed bytes, the same bytes hashed in ToString, width byte
        // included.
        if (!SHA1.HashData(data).SequenceEqual(hash))
            throw new InvalidDataException("Map data is defective or tampered.");
        width = data[0];
        return ConvertBytesToMap(data);
    }

    private static (byte[] data, byte[] hash) DetachHash(byte[] data)
        => (data[..^SHA1.HashSizeInBytes], data[^SHA1.HashSizeInBytes..]);

    internal static byte[] Decompress(byte[] data)
    {
        using var msI = new MemoryStream(data);
        using var gz = new GZipStream(msI, CompressionMode.Decompress);
        using var msO = new MemoryStream();
        gz.CopyTo(msO);
        return msO.ToArray();
    }

    internal static sbyte[] ConvertBytesToMap(byte[] data)
    {
        var result = new sbyte[data.Length - 1];
        Buffer.BlockCopy(data, 1, result, 0, result.Length);
        return result;
    }

    private static Aes CreateAes(byte[] hash)
    {
        var aes = Aes.Create();
        aes.Key = GenerateKey(hash);
        return aes;
    }

    /// <summary>
    /// Ten inserts and two appends grow the 20-byte SHA-1 hash to 32 bytes, a valid AES-256 key
    /// size. Each Insert shifts later bytes, so an index in a later line refers to the list as it
    /// stands at that point, not to the original hash position.
    /// </summary>
    internal static byte[] GenerateKey(byte[] hash)
    {
        var hex = new List<byte>(hash);

        hex.Insert(1, hex[0].Xor(0x03));
        hex.Insert(3, hex[2].Xor(0x8d));
        hex.Insert(7, hex[4].Xor(0x3b));
        hex.Insert(9, hex[8].Xor(0x1a));
        hex.Insert(13, hex[10].Xor(0x35));
        hex.Insert(15, hex[14].Xor(0x3a));
        hex.Insert(21, hex[20].Xor(0x61));
        hex.Insert(23, hex[22].Xor(0x5d));
        hex.Insert(27, hex[1].Xor(0x17));
        hex.Insert(29, hex[3].Xor(0x54));

        hex.Add(hex[0].Xor(0x3e));
        hex.Add(hex[9].Xor(0x40));

        return hex.ToArray();
    }
}
