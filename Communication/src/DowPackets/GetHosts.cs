/*
 * Recognizes the host-list request packet, exactly the two bytes 7 and 1; any other input returns
 * null.
 */
namespace Communication.DowPackets
{
    public class GetHosts : DowPacket
    {
        public static GetHosts TryParse(byte[] data)
        {
            if (data.Length != 2 || data[0] != 7 || data[1] != 1)
                return null;

            return new GetHosts();
        }

        public override string ToString()
        {
            return "Get hosts";
        }
    }
}
