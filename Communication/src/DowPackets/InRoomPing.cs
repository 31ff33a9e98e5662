/*
 * Recognizes an in-room ping packet, exactly 19 bytes beginning 9, 1, 144; other input gives null.
 */
namespace Communication.DowPackets
{
    internal class InRoomPing
    {
        public static InRoomPing TryParse(byte[] data)
        {
            if (data.Length != 19 || data[0] != 9 || data[1] != 1 || data[2] != 144)
                return null;

            return new InRoomPing();
        }

        public override string ToString()
        {
            return "In room ping";
        }
    }
}
