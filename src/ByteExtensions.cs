/*
 * Extension that XORs a byte with a mask and returns a byte.
 */
namespace JMine2;

public static class ByteExtensions
{
    public static byte Xor(this byte value, byte mask)
        =>
        (byte)(value ^ mask);
}
