using System.Runtime.Serialization;

namespace Dormenia.Common.Enums
{
    /// <summary>
    /// Values are fixed explicitly, so they can be stored without depending on declaration order.
    /// </summary>
    public enum EnumAccountType
    {
        SuperAdmin=1,
        Admin=2,
        Operator=3,
        Advanced=4
        
    }

    /// <summary>
    /// Stored in one byte; the gaps between 5, 10 and 20 separate the kinds of device.
    /// </summary>
    public enum EnumDeviceType : byte
    {
        UsbProgrammer = 1,
        IPProgrammer = 2,
        _3GProgrammer = 3,
        GPRSProgrammer = 4,
        MoPro=5,
        UserKey=10,
        TransferKey=11,
        APP = 20

    }

    /// <summary>
    /// Online is 0, so a default byte reads as Online.
    /// </summary>
    public enum EnumDeviceStatus : byte
    {
        Online,
        Offline
    }

    /// <summary>
    /// The ACSYSEVENT_* members name the kinds of lock event a transfer key brings back; they are
    /// stored by name.
    /// </summary>
    public enum EnumEventType : byte
    {
        Init=1,
        Delete,
        BlackList,
        LogList,
        ACSYSEVENT_INSERT,
        ACSYSEVENT_KEYSTATUS,
        ACSYSEVENT_WITHDRAW,
        ACSYSEVENT_FAILED
    }

    public enum EnumKeyBatteryStatus : byte
    {
        BAT_LOW,
        BAT_FULL
    }

    /// <summary>
    /// The byte values from 0x00 to 0x07 are the result codes defined for this protocol and must
    /// not be renumbered.
    /// </summary>
    public enum EnumKeyAccessRight : byte
    {
        AccessGranted = 0x00,
        AccessDenyWithoutRight = 0x01,
        AccessDenyWrongTime = 0x02,
        AccessDenyWrongSystem = 0x03,
        AccessDenyKeyNotInitialized = 0x04,
        AccessDenyBlacklisted = 0x05,
        InvalidData = 0x06,
        KeyIsPullOut = 0x07
    }
    public enum EnumEncoderLedStatus : byte
    {
        ON = 0x01,
        Busy = 0x02,
        UsbEnum = 0x03,
        TryAgain = 0x04,
        Ready = 0x05
    }

    /// <summary>
    /// Stored as a byte; most of these steps use odd values that rise by two, so the even
    /// neighbours are left free.
    /// </summary>
    public enum EnumCommandsType : byte
    {
        HandShakeWithEncoder1 = 0x01,
        HandShakeWithEncoder2 = 0x03,
        HandShakeWithEncoder3 = 0x05,
        HandShakeWithEncoder4 = 0x07,
        HandShakeWithEncoder5 = 0x09,
        HandShakeWithEncoder6 = 0x0B,
        /// <summary>
        /// Replies to codes up to and including this one are not checked (ProtocolHelper); the
        /// encoder handshake answers in forms of its own. A key handshake's reply is checked, so
        /// an encoder with no key in it answers with a code that fails the check.
        /// </summary>
        EnumCommands_Protocole_Ping = 0x0D,
        HandShakeWithKey1 = 0x11,
        HandShakeWithKey2 = 0x13,
        HandShakeWithKey3 = 0x15,
        /// <summary>
        /// The LED command answers 16 bytes starting "ACK", like the lock management commands
        /// GetSerialNumber to GetTime, whose codes enclose it.
        /// </summary>
        EnumCommands_Management_GetSerialNumber = 0x21,
        SetEncoderLedStatus = 0x24,
        EnumCommands_Management_GetTime = 0x27,
        SetTemporaryAccessRight1 = 0x31,
        SetTemporaryAccessRight2 = 0x33,
        SetPermanentAccessRight1 = 0x35,
        SetPermanentAccessRight2 = 0x37,
        SetWeeklyAccessRight1 = 0x39,
        SetWeeklyAccessRight2 = 0x3B,
        SetWeeklyAccessRight3 = 0x3D,
        DeleteAccessRight1 = 0x40,
        DeleteAccessRight2 = 0x42,
        InitializeUserKey1 = 0x44,
        InitializeUserKey2 = 0x46,
        EraseUserKey = 0x48,
        SetTimeToUserKey1 = 0x4A,
        SetTimeToUserKey2 = 0x4C,
        GetUserKeyLogs1 = 0x51,
        GetUserKeyLogs2 = 0x53,
        GetUserKeyBatteryStatus1 = 0x55,
        GetUserKeyBatteryStatus2 = 0x57,
        GetUserKeyVersion1 = 0x59,
        GetUserKeyVersion2 = 0x5B,
        SetUserKeyDaylight1 = 0x5D,
        SetUserKeyDaylight2 = 0x5F,
        InitializeTransferKey1 = 0x71,
        InitializeTransferKey2 = 0x73,
        GetTransferKeyVersion1 = 0x75,
        GetTransferKeyVersion2 = 0x77,
        SetTimeToTransferKey1 = 0x79,
        SetTimeToTransferKey2 = 0x7B,
        GetTransferKeyBatteryStatus1 = 0x7D,
        GetTransferKeyBatteryStatus2 = 0x7F,
        WriteBlankLocksToTransferKey1 = 0x81,
        WriteBlankLocksToTransferKey2 = 0x83,
        WriteBlackListToTransferKey1 = 0x85,
        WriteBlackListToTransferKey2 = 0x87,
        DeleteLock1 = 0x89,
        DeleteLock2 = 0x8B,
        GetLockLogs1 = 0x8D,
        GetLockLogs2 = 0x8F,
        GetTransferKeyStatus1 = 0x91,
        GetTransferKeyStatus2 = 0x93,
        GetLockEvents1 = 0x95,
        GetLockEvents2 = 0x97,
        EraseTransferKey = 0x99,
        /// <summary>
        /// Lock management commands. GetSerialNumber to GetTime (above) answer 16 bytes starting
        /// "ACK" or "NAC"; GetInfo, SetInfo, SetTime, ClearBlacklist, UploadBlacklist and the Key/UserKey
        /// commands answer 32 bytes starting "ACK" or "NAC"; from GetLogCount on, a 32-byte answer
        /// echoes the sent content (checked when PwdKey is given) unless it is a list download.
        /// </summary>
        EnumCommands_Lock_GetBatteryVol = 0xA1,
        EnumCommands_Management_GetInfo = 0xA7,
        EnumCommands_Management_SetInfo = 0xA9,
        EnumCommands_Management_SetTime = 0xAB,
        EnumCommands_Management_ClearBlacklist = 0xAD,
        EnumCommands_Management_UploadBlacklist = 0xAF,
        EnumCommands_Key_ClrKey = 0xB1,
        EnumCommands_Key_ResumeKeyDatabase = 0xB3,
        EnumCommands_UserKey_ClrNFCData = 0xB5,
        EnumCommands_Management_GetLogCount = 0xB7,
        EnumCommands_Management_GetFpList = 0xB9,
        EnumCommands_Management_GetRFIDList = 0xBB,
        EnumCommands_Management_GetUIDList = 0xBD,
        EnumCommands_Management_DownloadBlacklist = 0xBF,
        EnumCommands_Management_DownloadLicenseInfo = 0xC1
    }

    /// <summary>
    /// Starts at 0x01, so 0 is not a valid slot type.
    /// </summary>
    [DataContract]
    public enum EnumDailySlotType
    {
        [EnumMember]Everyday=0x01,
        [EnumMember]Weekdays=0x02,
        [EnumMember]Weekends=0x03,
        [EnumMember]Monday=0x04,
        [EnumMember]Tuesday=0x05,
        [EnumMember]Wednesday=0x06,
        [EnumMember]Thursday=0x07,
        [EnumMember]Friday=0x08,
        [EnumMember]Saturday=0x09,
        [EnumMember]Sunday=0x0A
    }

    public enum EnumCommandsStatus
    {
        Start = 0x00,
        End = 0x01,
        Error = 0x02
    }

    [DataContract]
    public enum EnumCreateUserKeyResult
    {
        [EnumMember]Succeed,
        [EnumMember]Failed,
        [EnumMember]AccessRightsFailed
    }

    public enum EnumEncoderStatus
    {
        Idle=0,
        Busy=1,
        Error=2,
        Retry=3,
        /// <summary>
        /// A key that was already handled is still in the encoder.
        /// </summary>
        usbKeyIn=4
    }

    public enum EnumEncoderType
    {
        UsbEncoder = 0,
        MiniUsbEncoder = 1,
        IpEncoder = 2,
        GprsEncoder = 3
    }

    public enum EnumAccessRightType
    {
        /// <summary>
        /// -1 marks no access right type and stays apart from the real types 1 and 2.
        /// </summary>
        None=-1,
        KeyAccessRight=1,
        AccessRightProfile=2
    }

    /// <summary>
    /// Numbering starts at 1; the later members take 2 to 8 in the order they are declared.
    /// </summary>
    [DataContract]
    public enum EnumCreateLockStatus
    {
        [EnumMember]
        ReadyForInitialization = 1,
        [EnumMember]
        ServerIsNotReady,
        [EnumMember]
        CommandsTransferedToTkey,
        [EnumMember]
        TKeyPullOut,
        [EnumMember]
        TKeyInserted,
        [EnumMember]
        TranskeyEventUploaded,
        [EnumMember]
        InitializeSuccessfully,
        [EnumMember]
        InitializeFailed
    }

    public enum EnumEncoderConnectStatus
    {
        Connected = 0,
        NotConnected = 1
    }
    
    public enum EnumBuildMode
    {
        Debug,
        Release
    }

    public enum EnumDormeniaPlatform
    {
        Calnobex50=0,
        Calnobex51,
        DormeniaTelecom
    }
}
