/*
 * Request applying a command with an integer argument to a socket id, paired with a response that
 * returns an error code and an integer arg; neither type has a parameterless constructor.
 */
namespace Communication.LocalHook
{
    public class IOCtlSocketRequest : ILocalHookBasePacket
    {
        public int sockId;
        public IOCtlSocketCommand cmd;
        public int arg;

        public IOCtlSocketRequest(int sockId, IOCtlSocketCommand cmd, int arg)
        {
            this.sockId = sockId;
            this.cmd = cmd;
            this.arg = arg;
        }
    }

    public class IOCtlSocketResponse
    {
        public int error;
        public int arg;

        public IOCtlSocketResponse(int error, int arg)
        {
            this.error = error;
            this.arg = arg;
        }
    }
}
