/*
 * Message listing event ids with an integer timeout; waitForAll is an int, and WaitForAll treats
 * any nonzero value as true, e.g. 2 gives true.
 */
namespace Communication.LocalHook
{
    public class WSAWaitForMultipleEvents : ILocalHookBasePacket
    {
        public int[] events;
        public int waitForAll;
        public int timeout;

        public bool WaitForAll => waitForAll != 0;

        public WSAWaitForMultipleEvents(int[] events, int waitForAll, int timeout)
        {
            this.events = events;
            this.waitForAll = waitForAll;
            this.timeout = timeout;
        }
    }
}
