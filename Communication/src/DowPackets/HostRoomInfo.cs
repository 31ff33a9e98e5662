/*
 * Parses a hosted room announcement from a raw game packet into a value object. TryParse checks a
 * two-byte header and a minimum length, then reads the payload field by field with the DowPacket
 * cursor readers in a fixed order, skipping bytes it does not keep; any short or out-of-limit
 * field makes it return null. Equals, GetHashCode and the == and != operators all cover the same
 * fourteen properties, so two parses of the same room data compare equal.
 */
using System;
using System.Runtime.CompilerServices;

namespace Communication.DowPackets
{
    public class HostRoomInfo : DowPacket, IEquatable<HostRoomInfo>
    {
        public Guid Uid { get; set; }
        public string GameName { get; set; }
        public uint HostIp { get; set; }
        public ushort HostPort { get; set; }
        public string Password { get; set; }
        public string Version { get; set; }
        public string Mod { get; set; }
        public string Engine { get; set; }
        public string Map { get; set; }
        public string EngineVersion { get; set; }
        public int PlayersInGame { get; set; }
        public int TotalSlots { get; set; }
        public int TotalObservers { get; set; }
        public int ObserversInGame { get; set; }

        public static HostRoomInfo TryParse(Span<byte> data)
        {
            // Bytes 0 and 1 must be 8 and 1; the length check is only a floor, because every later
            // read checks its own bounds.
            if (data.Length < 47 || data[0] != 8 || data[1] != 1)
                return null;
            // Drops the two header bytes and the five bytes after them, so the GUID text starts at
            // offset 7.
            data = data.Slice(7, data.Length - 7);
            if (!TryParseAsciiGuid(ref data, out var uid))
                return null;
            if (!TrySkip(ref data, 1))
                return null;
            // Game name and password are UTF-16 with char-count prefixes, capped at 64 chars each.
            if (!TryReadUnicodeString(ref data, 64, out var gameName))
                return null;
            if (!TryReadUnicodeString(ref data, 64, out var password))
                return null;
            if (!TryReadInt32(ref data, out var playersInGame))
                return null;
            if (!TryReadInt32(ref data, out var totalSlots))
                return null;
            // Every offset depends on all earlier fields, so adding, removing or reordering a read
            // shifts each later field.
            if (!TrySkip(ref data, 9))
                return null;
            // The IPv4 address stays a raw UInt32 in machine byte order; ToString formats it
            // through Stringify.
            if (!TryReadUInt32(ref data, out var ip))
                return null;
            if (!TryReadUInt16(ref data, out var port))
                return null;
            if (!TrySkip(ref data, 17))
                return null;
            // Version, mod and engine version are single-byte strings while engine and map are
            // UTF-16, so each read must use the matching helper.
            if (!TryReadAsciiString(ref data, 64, out var version))
                return null;
            if (!TryReadAsciiString(ref data, 64, out var mod))
                return null;
            if (!TryReadUnicodeString(ref data, 64, out var engine))
                return null;
            if (!TryReadAsciiString(ref data, 64, out var engineVersion))
                return null;
            if (!TryReadUnicodeString(ref data, 64, out var map))
                return null;
            // The observer counts are the last fields read; any bytes after them are ignored.
            if (!TryReadInt32(ref data, out var totalObservers))
                return null;
            if (!TryReadInt32(ref data, out var observersInGame))
                return null;

            return new HostRoomInfo()
            {
                Uid = uid,
                TotalObservers = totalObservers,
                ObserversInGame = observersInGame,
                Engine = engine,
                Map = map,
                Mod = mod,
                Password = password,
                Version = version,
                EngineVersion = engineVersion,
                GameName = gameName,
                HostIp = ip,
                HostPort = port,
                TotalSlots = totalSlots,
                PlayersInGame = playersInGame
            };
        }

        public override string ToString()
        {
            // Multi-line text for display; it leaves out the Uid and the player and slot counts.
            return $"gamename:{GameName}\nIPEP:{Stringify.IpAddress(HostIp)}:{HostPort}\nversion:{Version}\nmod:{Mod}\nmap:{Map}\nengine:{Engine}\nengineVersion:{EngineVersion}\npassword:{Password}";
        }

        /// <summary>
        /// Strings compare with ==, an ordinal value comparison in which two nulls are equal.
        /// </summary>
        public bool Equals(HostRoomInfo other)
        {
            if (other is null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            return Uid.Equals(other.Uid) &&
                GameName == other.GameName &&
                HostIp == other.HostIp &&
                HostPort == other.HostPort &&
                Password == other.Password &&
                Version == other.Version &&
                Mod == other.Mod &&
                Engine == other.Engine &&
                Map == other.Map &&
                EngineVersion == other.EngineVersion &&
                PlayersInGame == other.PlayersInGame &&
                TotalSlots == other.TotalSlots &&
                TotalObservers == other.TotalObservers &&
                ObserversInGame == other.ObserversInGame;
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // Exact type check, so an instance of a derived type never equals a HostRoomInfo.
            if (obj.GetType() != this.GetType())
                return false;
            return Equals((HostRoomInfo)obj);
        }

        /// <summary>
        /// Hashes the same fields Equals compares, which keeps equal instances' hashes equal; a
        /// property added to one list must go into the other.
        /// </summary>
        public override int GetHashCode()
        {
            HashCode hash = new HashCode();
            hash.Add(Uid);
            hash.Add(GameName);
            hash.Add(HostIp);
            hash.Add(HostPort);
            hash.Add(Password);
            hash.Add(Version);
            hash.Add(Mod);
            hash.Add(Engine);
            hash.Add(Map);
            hash.Add(EngineVersion);
            hash.Add(PlayersInGame);
            hash.Add(TotalSlots);
            hash.Add(TotalObservers);
            hash.Add(ObserversInGame);
            return hash.ToHashCode();
        }

        public static bool operator ==(HostRoomInfo left, HostRoomInfo right)
        {
            // Resolves to static object.Equals, which handles null on either side before calling
            // the overridden Equals(object).
            return Equals(left, right);
        }

        public static bool operator !=(HostRoomInfo left, HostRoomInfo right)
        {
            return !Equals(left, right);
        }
    }
}
