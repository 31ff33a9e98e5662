/*
 * Counts and total sizes for all files, replay files and unknown replays; counts are 32-bit ints,
 * sizes 64-bit longs.
 */
namespace Communication.RESTAPI
{
    public class ReplayCleanupResponse
    {
        public int AllFilesCount { get; set; }
        public long AllFilesSize { get; set; }

        public int ReplayFilesCount { get; set; }
        public long ReplayFilesSize { get; set; }

        public int UnknownReplaysCount { get; set; }
        public long UnknownReplaysSize { get; set; }
    }
}
