/*
 * Chat ban on an account, with a reason and an optional pardon time.
 */
using System;

namespace Communication.RESTAPI
{
    public class ChatBanPostRequest
    {
        public int AccountId { get; set; }
        public string Reason { get; set; }
        public DateTime? PardonDateTime { get; set; }
    }
}
