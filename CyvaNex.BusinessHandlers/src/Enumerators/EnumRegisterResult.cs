namespace CyvaNex.BusinessHandlers.Enumerators
{
    /// <summary>
    /// RegisterUserMobileAndKey parses procedure codes into this enum by name, and a code that is
    /// not defined here makes the parse throw. Both 1 and Registered (107) count as success.
    /// </summary>
    public enum EnumRegisterResult
    {
        /// <summary>
        /// Register success
        /// </summary>
        RegisterSuccess = 1,

        /// <summary>
        /// Incorrect Pin
        /// </summary>
        IncorrectPin = 100,

        /// <summary>
        /// Wrong IMEI
        /// </summary>
        WrongIMEI = 101,

        /// <summary>
        /// Pending To Delete key
        /// </summary>
        PendingToDeleteKey = 102,

        /// <summary>
        /// Blacklisted key
        /// </summary>
        BlacklistedKey = 103,

        /// <summary>
        /// Deleted key
        /// </summary>
        DeletedKey = 104,

        /// <summary>
        /// Blank key
        /// </summary>
        BlankKey = 105,

        /// <summary>
        /// Server busy
        /// </summary>
        ServerBusy = 106,

        /// <summary>
        /// Registered
        /// </summary>
        Registered = 107,

        /// <summary>
        /// Wrong Key Serial
        /// </summary>
        WrongKeySerial = 108
    }
}
