using System.Collections.Generic;

namespace CyvaNex.BusinessHandlers.Entities
{
    /// <summary>
    /// Access logs with a status text: "success", or why no logs came back.
    /// </summary>
    public class RequestLogResult
    {
        public string Message { get; set; }
        public List<KeyUserAccessLog> Logs { get; set; }

        public void Initialize(string message, List<KeyUserAccessLog> logs)
        {
            Message = message;
            Logs = logs;
        }
    }
}
