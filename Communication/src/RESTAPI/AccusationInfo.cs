/*
 * Report pairing a bug type with a message.
 */
using Communication.Enums;

namespace Communication.RESTAPI;

public class AccusationInfo
{
    public BugType BugType { get; set; }
    public string Message { get; set; }
}
