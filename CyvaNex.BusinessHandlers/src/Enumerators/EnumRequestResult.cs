namespace CyvaNex.BusinessHandlers.Enumerators
{
    /// <summary>
    /// Request邮局返回结果
    /// </summary>
    public enum EnumRequestResult
    {
        /// <summary>
        /// Request Success
        /// </summary>
        RequestSuccess = 1,

        /// <summary>
        /// Empty Phone Number
        /// </summary>
        EmptyPhoneNumber = 94,

        /// <summary>
        /// Empty PinCode
        /// </summary>
        EmptyPinCode = 95,

        /// <summary>
        /// Empty codeType
        /// </summary>
        EmptyCodeType = 96,

        /// <summary>
        /// WrongPhoneNumber
        /// </summary>
        WrongPhoneNumber = 97,

        /// <summary>
        /// Wrong codeType
        /// </summary>
        WrongCodeType = 98,

        /// <summary>
        /// Wrong request format
        /// </summary>
        WrongRequestFormat = 99,

        /// <summary>
        /// Incorrect Pin
        /// </summary>
        IncorrectPin = 100,

        /// <summary>
        /// Wrong IMEI
        /// </summary>
        IncorrectIMEI = 101,

        /// <summary>
        /// Pending To Delete key
        /// </summary>
        PendingToDeleteKey = 102,

        /// <summary>
        /// key被加入黑名单
        /// </summary>
        BlacklistedKey = 103,

        /// <summary>
        /// Deleted key
        /// </summary>
        DeletedKey = 104,

        /// <summary>
        /// key没有被初始化
        /// </summary>
        IntializeFailedKey = 105,

        /// <summary>
        /// Server busy
        /// </summary>
        ServerBusy = 106,

        /// <summary>
        /// key没有被分配给某个组织
        /// </summary>
        IncorrectLocation = 107,

        /// <summary>
        /// 设备序列号不正确
        /// </summary>
        IncorrectKeySerialNumber = 108,

        /// <summary>
        /// NO AssociatedKeyUser
        /// </summary>
        NoAssociatedKeyUser = 109,

        /// <summary>
        /// Incorrect KeyType
        /// </summary>
        IncorrectKeyType = 110,

        /// <summary>
        /// KeyUser没有激活
        /// </summary>
        NotActivedKeyUser = 111,

        /// <summary>
        /// 无相应CGSPlys的锁
        /// </summary>
        NoAssociatedCGSPlusLock = 112,

        /// <summary>
        /// Invalid Request
        /// </summary>
        InvalidRequest = 113,

        /// <summary>
        /// 114 is unused. Many codes below are written in hex but continue the decimal sequence,
        /// for example 0x75 is 117.
        /// </summary>
        SiteIsOutofRange = 115,

        /// <summary>
        /// 当key的SiteName与PolicySite不一样时
        /// </summary>
        SiteNotExist = 116,

        /// <summary>
        /// 当key的DateRangeType与PolicyDate不一样时
        /// </summary>
        DateIsOutofRange = 0x75,

        /// <summary>
        /// 当key打开某个锁的lock与请求的asset-close请求不一样时
        /// </summary>
        InvalidCloseRequest = 0x76,

        /// <summary>
        /// 0x001,当key在请求在Site内open/close资产时,key必须要有对应的site权限才行
        /// 0x002,当keyUser的状态使Pending时
        /// 0x003,当keyUser的状态使Deactive时
        /// 0x004,当key的方向不是所请求的asset-point的外部/内部方向时
        /// 0x005,当key不具有access-site权限时,而且无权打开该site
        /// </summary>
        NoAccessRightToRequest = 0x77,

        /// <summary>
        /// 提示错误：不能再次请求close已经在open中的asset
        /// </summary>
        CannotRequestCloseAgain = 0x78,

        /// <summary>
        /// 提示错误：用户先前open/close打开过assetlock,如有权限可下载日志,如果没有权限则不能下载，这边直接提示Access not upload
        /// </summary>
        AccessLogNotUpload = 0x79,

        /// <summary>
        /// 提示错误：在一般情况下,用户open一月台，再open另一个asset,但是他并没有close先前的月台,这样就会提示“No LOCK AssetLock not Close 你没有关闭当前区域的LOCK
        /// </summary>
        AssetLockNotClosed = 0x7A,

        /// <summary>
        /// 提示错误：不能再次请求close已经在close中的asset
        /// </summary>
        CannotRequestCloseAssetAgain = 0x7B,

        /// <summary>
        /// 提示错误：不能请求close一个不在open状态的asset
        /// </summary>
        AssetLockNotOpened = 0x7C,

        /// <summary>
        /// 提示错误：请求close资产时,在Site里面并未找到设置了该Lock的Asset
        /// </summary>
        NotFindAssetLockInSite = 0x7D,

        /// <summary>
        /// 提示错误：不能再次请求open已经在open中的asset
        /// </summary>
        CannotRequestOpenAgain = 0x7E,

        /// <summary>
        /// 提示错误：如果资产类型设置了前门open提示,key需要先请求判断离开当前区域
        /// </summary>
        OpenFrontGateNotice = 0x7F,

        /// <summary>
        /// 提示错误：提示资产已经被删除
        /// </summary>
        AssetLockIsDeleted = 128,

        /// <summary>
        /// 提示错误：提示site已经被open
        /// </summary>
        SiteIsOpen = 129,

        /// <summary>
        /// 提示错误：提示site已经被close
        /// </summary>
        SiteIsClose = 130,

        /// <summary>
        /// 提示错误：举例:Guard1请求外来人员;Guard1请求移动设备;Guard1请求安全卡时,并且还没有进行过下传操作
        /// 再用数据范围：gurad1请求外来人员在计划的里面，gurad1请求移动设备在计划外面
        /// </summary>
        GuardCannotRequestForWorkflowB = 131,

        /// <summary>
        /// Codes from 132 to 138 deal with tickets, asset types and blocked keys.
        /// </summary>
        CannotFindMatchedTicket = 132,

        CannotFindAssetTypeInSpecificSite = 133,
        /// <summary>
        /// WrongTicketNumber
        /// </summary>
        WrongTicketNumber = 134,

        /// <summary>
        /// 手机号码为空
        /// </summary>
        InvalidMobileNumber = 135,

        CannotFindAssetTypesInSpecificTicket = 136,
        /// <summary>
        /// TicketPolicyNotMatched
        /// </summary>
        TicketPolicyNotMatched = 137,

        /// <summary>
        /// Blocked Key
        /// </summary>
        KeyBlocked = 138,
        /// <summary>
        /// 194 sits out of sequence, after the certificate codes at 190 to 192. 139 and 140 are
        /// unused.
        /// </summary>
        DriverNotEnabled = 194,
        /// <summary>
        /// These follow KeyBlocked (138) at 141 to 143.
        /// </summary>
        InvalidWPtOpenAgain = 141,
        InvalidOpenAssetpoint = 142,
        InvalidOpenAssetAgain = 143,


        /// <summary>
        /// 证书无效
        /// </summary>
        InvalidCertificate = 190,
        /// <summary>
        /// Together with InvalidCertificate, these form the certificate and licensing range, 190 to
        /// 192.
        /// </summary>
        CertificateIsExpired = 191,
        UserCountIsOutOfMaxAllowed = 192,

        /// <summary>
        /// site没有open, checkin操作失败
        /// </summary>
        SiteIsNotOpenTOCheckIn = 0x1F5,

        /// <summary>
        /// CheckIn成功
        /// </summary>
        SuccessfullyCheckedIn = 0x1F6,

        /// <summary>
        /// 最後一個進入CMS 區域的用戶 不能CheckOut
        /// </summary>
        LastUserCannotCheckOut = 0x1FF,

        /// <summary>
        /// CheckOut Successful 成功
        /// </summary>
        CheckOutSuccessful = 0x201,

        /// <summary>
        /// 申請過OpenYkey,必須CloseY
        /// </summary>
        UserRequestOpenCanRequestClose = 0x200,

        /// <summary>
        /// 進入CMS 區域 並且已經OpenY
        /// </summary>
        CheckInByOpenedUser = 0x1F7,

        /// <summary>
        /// 進入CMS 區域 但是沒有OpenY, 系統自動關閉
        /// </summary>
        CheckInUserAutoClose = 0x1F8,

        /// <summary>
        /// Codes 150 and 151 are placed after the check-in codes but are numbered lower than them.
        /// </summary>
        NoKeyIssuedForUser = 150,
        KeyIsExpired = 151,

        //----------------------Site_Access Policy---------------------

        Nositeaccessrequest = 176,
        /// <summary>
        /// The site access policy codes run from 176 to 181.
        /// </summary>
        Siterequestsubmittedbutnotapproved = 177,
        Siterequestrejected = 178,
        Accesstimenearingendtimeofsiteaccess = 179,
        Accesstimepassendtimeofsiteaccess = 180,
        Sitedoesnothaveelockbutvalidsiteacces = 181,
    }
}
