/*
 * Message with three socket-id arrays, for read, write and exception checks, and a 64-bit timeout;
 * the constructor keeps the array references it is given.
 */
namespace Communication.LocalHook
{
    public class Select : ILocalHookBasePacket
    {
        public int[] readSockId;
        public int[] writeSockId;
        public int[] exceptSockId;
        public long timeout;

        public Select()
        {
        }

        public Select(int[] readSockId, int[] writeSockId, int[] exceptSockId, long timeout)
        {
            this.readSockId = readSockId;
            this.writeSockId = writeSockId;
            this.exceptSockId = exceptSockId;
            this.timeout = timeout;
        }
    }
}
