/*
 * Socket control commands as distinct bits: FIONBIO is 1, FIONREAD 2.
 */
namespace Communication.LocalHook
{
    public enum IOCtlSocketCommand : int
    {
        FIONBIO = 1 << 0,
        FIONREAD = 1 << 1,
    }
}
