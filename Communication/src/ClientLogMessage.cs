/*
 * Log entry from a client: text, nickname, source account token and an integer level.
 */
namespace Communication
{
    public sealed class ClientLogMessage
    {
        public string Message { get; set; }
        public string Nickname { get; set; }
        public byte[] LogSourceAccountToken { get; set; }
        public int LogEventLevel { get; set; }
    }
}
