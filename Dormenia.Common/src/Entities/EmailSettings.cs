namespace Dormenia.Common.Entities
{
    /// <summary>
    /// Mail server and SMS gateway settings for the notification mails.
    /// </summary>
    public class EmailSettings
    {
        string serverName;
        int serverPort;
        string serverAccount;
        string serverPassword;
        bool isEnableSsl;
        string from;
        string content;
        bool isEnableEmailServer;
        bool isEnableSMSGateway;
        string smsGatewayIP;
        string smsGatewayMobileNumber;
        string notificationTime;
        int resendNoticeTime;
        string triggerTime;

        public string ServerName
        {
            get { return serverName; }
            set { serverName = value; }
        }
        public int ServerPort
        {
            get { return serverPort; }
            set { serverPort = value; }
        }
        public string ServerAccount
        {
            get { return serverAccount; }
            set { serverAccount = value; }
        }
        public string ServerPassword
        {
            get { return serverPassword; }
            set { serverPassword = value; }
        }
        public bool IsEnableSsl
        {
            get { return isEnableSsl; }
            set { isEnableSsl = value; }
        }
        public string From
        {
            get { return from; }
            set { from = value; }
        }
        public string Content
        {
            get { return content; }
            set { content = value; }
        }
        public bool IsEnableEmailServer
        {
            get { return isEnableEmailServer; }
            set { isEnableEmailServer = value; }
        }
        public bool IsEnableSMSGateway
        {
            get { return isEnableSMSGateway; }
            set { isEnableSMSGateway = value; }
        }
        public string SmsGatewayIP
        {
            get { return smsGatewayIP; }
            set { smsGatewayIP = value; }
        }
        public string SmsGatewayMobileNumber
        {
            get { return smsGatewayMobileNumber; }
            set { smsGatewayMobileNumber = value; }
        }
        public string NotificationTime
        {
            get { return notificationTime; }
            set { notificationTime = value; }
        }
        public int ResendNoticeTime
        {
            get { return resendNoticeTime; }
            set { resendNoticeTime = value; }
        }
        public string TriggerTime
        {
            get { return triggerTime; }
            set { triggerTime = value; }
        }
    }
}
