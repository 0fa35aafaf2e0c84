namespace CyvaNex.BusinessHandlers.Entities
{
    /// <summary>
    /// What a push notification carried.
    /// </summary>
    public class PushNotificationModel
    {
        public string pushNotificationMsgCode { get; set; }
    }
}
