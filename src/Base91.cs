/*
 * Converts bytes to and from basE91 text. Encode packs the input bits least significant first and
 * writes each 13- or 14-bit group as two alphabet indices, low digit first. Decode rebuilds each
 * value from a pair of characters and picks 13 or 14 bits with the same test, so the two stay in
 * step. Bits left over at the end become one or two characters.
 */
using System.Collections.Generic;
using System.Text;

namespace JMine2;

/// <summary>
/// The standard basE91 encoding: 13 or 14 bits at a time become two characters of the alphabet.
/// Characters outside the alphabet are skipped when decoding.
/// </summary>
public static class Base91
{
    private const string ALPHABET =
        "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789!#$%&()*+,./:;<=>?@[]^_`{|}~\"";

    public static string Encode(byte[] data)
    {
        var result = new StringBuilder();
        int bits = 0, count = 0;
        foreach (var b in data)
        {
            bits |= b << count;
            count += 8;
            if (count > 13)
            {
                // 13 bits suffice unless their value is 88 or less; then a 14th bit is taken.
                var value = bits & 8191;
                if (value > 88)
                {
                    bits >>= 13;
                    count -= 13;
                }
                else
                {
                    value = bits & 16383;
                    bits >>= 14;
                    count -= 14;
                }
                // Example: a value of 1000 gives index 1000 % 91 = 90 first, then 1000 / 91 = 10.
                result.Append(ALPHABET[value % 91]).Append(ALPHABET[value / 91]);
            }
        }
        if (count > 0)
        {
            result.Append(ALPHABET[bits % 91]);
            // A lone byte 255 gives index 73 and then index 2, because count is 8; a second
            // character is needed whenever the leftover may reach 91 or more.
            if (count > 7 || bits > 90)
                result.Append(ALPHABET[bits / 91]);
        }
        return result.ToString();
    }

    public static byte[] Decode(string text)
    {
        var result = new List<byte>();
        int bits = 0, count = 0, value = -1;
        foreach (var c in text)
        {
            var digit = ALPHABET.IndexOf(c);
            if (digit < 0)
                continue;
            if (value < 0)
            {
                value = digit;
                continue;
            }
            value += digit * 91;
            bits |= value << count;
            // This uses the same threshold as Encode, so a value whose low 13 bits are 88 or less
            // counts as 14 bits.
            count += (value & 8191) > 88 ? 13 : 14;
            do
            {
                result.Add((byte)bits);
                bits >>= 8;
                count -= 8;
            } while (count > 7);
            value = -1;
        }
        if (value >= 0)
            result.Add((byte)(bits | value << count));
        return result.ToArray();
    }
}
