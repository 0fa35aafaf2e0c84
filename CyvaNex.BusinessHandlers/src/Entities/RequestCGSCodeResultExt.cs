using CyvaNex.BusinessHandlers.Enumerators;

namespace CyvaNex.BusinessHandlers.Entities
{
    /// <summary>
    /// The answer to a code request made with a key serial number.
    /// </summary>
    public class RequestCGSCodeResultExt
    {
        public EnumRequestResult RequestResult { get; set; }
        public string CGSCode { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string RemainingTime { get; set; }
        public string Description { get; set; }
    }
}
