/*
 * Supplies cursor-style readers for parsing game network packets. Each Try method takes a ref
 * Span<byte>, reads a value from its front and, on success, replaces the span with the remaining
 * bytes, so a parser calls them in sequence, one per field. On a short or invalid field it returns
 * false with a zero, null or empty Guid result. Strings come in two encodings, UTF-16 with a
 * character-count prefix and single-byte with a byte-count prefix, each bounded by a limit the
 * caller passes.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Communication.DowPackets
{
    /// <summary>
    /// Abstract, but declares no abstract members; packet types inherit the static helpers and add
    /// their own static TryParse.
    /// </summary>
    public abstract class DowPacket
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool TryReadInt32(ref Span<byte> bytes, out int result)
        {
            // Fewer than 4 bytes: result is 0 and the span is left as it was.
            if (bytes.Length < 4)
            {
                result = 0;
                return false;
            }
            // BitConverter uses the machine's byte order.
            result = BitConverter.ToInt32(bytes);
            bytes = bytes.Slice(4, bytes.Length - 4);
            return true;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool TryReadUInt32(ref Span<byte> bytes, out uint result)
        {
            if (bytes.Length < 4)
            {
                result = 0;
                return false;
            }
            result = BitConverter.ToUInt32(bytes);
            bytes = bytes.Slice(4, bytes.Length - 4);
            return true;
        }

        public static bool TrySkip(ref Span<byte> bytes, int count)
        {
            if (bytes.Length < count)
                return false;
            bytes = bytes.Slice(count, bytes.Length - count);
            return true;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool TryReadUInt16(ref Span<byte> bytes, out ushort result)
        {
            if (bytes.Length < 2)
            {
                result = 0;
                return false;
            }
            result = BitConverter.ToUInt16(bytes);
            bytes = bytes.Slice(2, bytes.Length - 2);
            return true;
        }

        public static bool TryReadUnicodeString(ref Span<byte> bytes, int limit, out string result)
        {
            if (bytes.Length < 4)
            {
                result = null;
                return false;
            }
            // The prefix counts UTF-16 chars, not bytes; its 4 bytes are consumed before the
            // length is checked, so on a bad length the span has already moved past them.
            var length = BitConverter.ToInt32(bytes);
            bytes = bytes.Slice(4, bytes.Length - 4);
            return TryReadUnicodeString(ref bytes, length, limit, out result);
        }

        public static bool TryReadUnicodeString(ref Span<byte> bytes, int length, int limit, out string result)
        {
            // Zero length succeeds with an empty string before the limit check and consumes
            // nothing more.
            if (length == 0)
            {
                result = string.Empty;
                return true;
            }

            // The limit test runs before length * 2, so a huge length fails there rather than
            // reaching the multiplication; e.g. length 5 with limit 64 needs at least 10 bytes
            // left.
            if (length < 0 || length > limit || length * 2 > bytes.Length)
            {
                result = null;
                return false;
            }

            // Reinterprets each byte pair as a char in the machine's byte order; the copy happens
            // only when the string is built.
            var span = MemoryMarshal.Cast<byte, char>(bytes.Slice(0, length * 2));
            bytes = bytes.Slice(length * 2, bytes.Length - length * 2);
            result = new string(span);
            return true;
        }

        public static bool TryReadAsciiString(ref Span<byte> bytes, int limit, out string result)
        {
            if (bytes.Length < 4)
            {
                result = null;
                return false;
            }
            var length = BitConverter.ToInt32(bytes);
            bytes = bytes.Slice(4, bytes.Length - 4);
            return TryReadAsciiString(ref bytes, length, limit, out result);
        }

        public static bool TryReadAsciiString(ref Span<byte> bytes, int length, int limit, out string result)
        {
            if (length == 0)
            {
                result = string.Empty;
                return true;
            }

            if (length < 0 || length > limit || length > bytes.Length)
            {
                result = null;
                return false;
            }

            // The stack buffer size is bounded by limit, since larger lengths were rejected above.
            Span<char> chars = stackalloc char[length];
            for (int i = 0; i < chars.Length; i++)
            {
                // Each byte widens to the char with the same code, so values above 127 become
                // Latin-1 chars instead of being rejected.
                chars[i] = (char)bytes[i];
            }
            bytes = bytes.Slice(length, bytes.Length - length);
            result = new string(chars);
            return true;
        }

        public static bool TryParseAsciiGuid(ref Span<byte> bytes, out Guid result)
        {
            // 36 is the length of the hyphenated 8-4-4-4-12 GUID text.
            if (bytes.Length < 36)
            {
                result = new Guid();
                return false;
            }
            Span<char> chars = stackalloc char[36];
            for (int i = 0; i < chars.Length; i++)
            {
                chars[i] = (char)bytes[i];
            }
            // The 36 bytes are consumed before Guid.TryParse runs, so a malformed GUID still
            // advances the span.
            bytes = bytes.Slice(chars.Length, bytes.Length - chars.Length);
            return Guid.TryParse(chars, out result);
        }
    }
}
