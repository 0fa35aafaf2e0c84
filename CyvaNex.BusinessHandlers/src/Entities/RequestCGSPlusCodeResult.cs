using CyvaNex.BusinessHandlers.Enumerators;

namespace CyvaNex.BusinessHandlers.Entities
{
    /// <summary>
    /// The answer to a CGS+ code request made with a phone number.
    /// </summary>
    public class RequestCGSPlusCodeResult
    {
        public EnumRequestResult Result { get; set; }
        public RequesterInfo Requester { get; set; }
        public CGSCodeInfo CodeInfo { get; set; }
    }
}
