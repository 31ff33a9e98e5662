/*
 * Recognizes the leave-room packet, which must be exactly the three bytes 254, 254, 104; TryParse
 * returns null for anything else and the result has no fields.
 */
using System.Runtime.CompilerServices;

namespace Communication.DowPackets
{
    internal class LeaveRoom : DowPacket
    {
        public static LeaveRoom TryParse(byte[] data)
        {
            if (data.Length != 3 || data[0] != 254 || data[1] != 254 || data[2] != 104)
                return null;

            return new LeaveRoom();
        }

        public override string ToString()
        {
            return "Leave room";
        }
    }
}
