namespace Dormenia.Common
{
    /// <summary>
    /// 参数名称
    /// </summary>
    public class ParameterNames
    {
        #region 密钥用户管理

        /// <summary>
        /// 增加/修改密钥用户需要的枚举数据
        /// </summary>
        public const string UserKeysAddRequirements = "UserKeysAddRequirements";
        /// <summary>
        /// 增加密钥用户信息
        /// </summary>
        public const string NewUserKeyInfo = "NewUserKeyInfo";
        /// <summary>
        /// 增加待生效密钥用户信息
        /// </summary>
        public const string Wait2ActivedUserKeyInfo = "Wait2ActivedUserKeyInfo";

        /// <summary>
        /// 增加Save_SaveState_Key运行状态信息
        /// </summary>
        public const string Save_SaveState_Info = "SaveSaveStateInfo";

        /// <summary>
        /// 修改密钥用户信息
        /// </summary>
        public const string EditUserKeyInfo = "EditUserKeyInfo";
        /// <summary>
        /// 删除密钥用户信息
        /// </summary>
        public const string DeleteUserKeyInfo = "DeleteUserKeyInfo";

        #endregion

        #region 组织机构、部门管理
        /// <summary>
        /// 增加部门信息
        /// </summary>
        public const string NewDepartInfo = "NewDepartInfo";
        /// <summary>
        /// 修改部门信息
        /// </summary>
        public const string EditDepartInfo = "EditDepartInfo";
        /// <summary>
        /// 删除部门信息
        /// </summary>
        public const string DeleteDepartInfo = "DeleteDepartInfo";


        /// <summary>
        /// 增加组织机构信息
        /// </summary>
        public const string NewOrgInfo = "NewOrgInfo";
        /// <summary>
        /// 编辑组织机构信息
        /// </summary>
        public const string EditOrgInfo = "EditOrgInfo";
        /// <summary>
        /// 删除组织机构信息
        /// </summary>
        public const string DeleteOrgInfo = "DeleteOrgInfo";
        #endregion

        #region 密钥中心组管理

        /// <summary>
        /// 密钥用户组管理
        /// </summary>
        public const string ManageKeyGroups = "ManageKeyGroups";
        /// <summary>
        /// 增加/修改密钥用户组需要的枚举数据
        /// </summary>
        public const string KeygroupsAddRequirements = "KeygroupsAddRequirements";
        /// <summary>
        /// 已选密钥用户组
        /// </summary>
        public const string SelectedKeyGroup = "SelectedKeyGroup";
        /// <summary>
        /// 增加密钥组信息
        /// </summary>
        public const string NewKeyGroupInfo = "NewKeyGroupInfo";
        /// <summary>
        /// 修改密钥组信息
        /// </summary>
        public const string EditKeyGroupInfo = "EditKeyGroupInfo";
        /// <summary>
        /// 删除密钥组信息
        /// </summary>
        public const string DeleteKeyGroupInfo = "DeleteKeyGroupInfo";
        /// <summary>
        /// 密钥组管理所选定操作
        /// </summary>
        public const string SelectedOperation = "SelectedOperation";

        #endregion

        #region 密钥用户管理
        /// <summary>
        /// 增加/修改用户需要的枚举数据
        /// </summary>
        public const string UsersAddRequirements = "UsersAddRequirements";
        /// <summary>
        /// 增加用户信息
        /// </summary>
        public const string NewKeyUserInfo = "NewKeyUserInfo";
        /// <summary>
        /// 修改用户信息
        /// </summary>
        public const string EditKeyUserInfo = "EditKeyUserInfo";
        /// <summary>
        /// 删除用户信息
        /// </summary>
        public const string DeleteKeyUserInfo = "DeleteKeyUserInfo";
        #endregion

        #region 锁用户组管理

        /// <summary>
        /// 增加/修改锁用户组所需要的枚举数据
        /// </summary>
        public const string LockgroupsAddRequirements = "LockgroupsAddRequirements";
        /// <summary>
        /// 增加锁用户组信息
        /// </summary>
        public const string NewLockGroupInfo = "NewLockGroupInfo";
        /// <summary>
        /// 编辑锁用户组信息
        /// </summary>
        public const string EditLockGroupInfo = "EditLockGroupInfo";
        /// <summary>
        /// 增加/修改锁需要的枚举数据
        /// </summary>
        public const string LocksAddRequirements = "LocksAddRequirements";
        /// <summary>
        /// 删除锁用户组信息
        /// </summary>
        public const string DeleteLockGroupInfo = "DeleteLockGroupInfo";
        #endregion

        #region 转移密钥管理

        /// <summary>
        /// 增加/修改转移密钥管理需要的枚举数据
        /// </summary>
        public const string TransferKeysAddRequirements = "TransferKeysAddRequirements";
        /// <summary>
        /// 新增转移密钥操作信息
        /// </summary>
        public const string NewTransferKeyInfo = "NewTransferKeyInfo";
        /// <summary>
        /// 修改转移密钥操作信息
        /// </summary>
        public const string EditTransferKeyInfo = "EditTransferKeyInfo";
        /// <summary>
        /// 删除转移密钥操作信息
        /// </summary>
        public const string DeleteTransferKeyInfo = "DeleteTransferKeyInfo";

        #endregion

        #region 权限分配

        /// <summary>
        /// 新增权限分配
        /// </summary>
        public const string NewAccessRightProfile = "NewAccessRightProfile";
        /// <summary>
        /// 修改权限分配
        /// </summary>
        public const string EditAccessRightProfile = "EditAccessRightProfile";
        /// <summary>
        /// 删除权限分配
        /// </summary>
        public const string DeleteAccessRightProfile = "DeleteAccessRightProfile";
        #endregion

        #region 锁管理

        /// <summary>
        /// 修改锁信息
        /// </summary>
        public const string EditLockInfo = "EditLockInfo";
        /// <summary>
        /// 新增锁信息
        /// </summary>
        public const string NewLockInfo = "NewLockInfo";
        /// <summary>
        /// 删除锁信息
        /// </summary>
        public const string DeleteLockInfo = "DeleteLockInfo";

        /// <summary>
        /// 锁管理
        /// </summary>
        public const string ManageLocks = "ManageLocks";
        /// <summary>
        /// 锁的所属锁用户组ID
        /// </summary>
        public const string SelectedLockGroup = "SelectedLockGroup";

        #endregion

        #region Operator管理

        /// <summary>
        /// 增加/修改Operator需要的枚举数据
        /// </summary>
        public const string ProgrammersAddRequirements = "ProgrammersAddRequirements";
        /// <summary>
        /// 增加Operator信息
        /// </summary>
        public const string NewProgrammerInfo = "NewProgrammerInfo";
        /// <summary>
        /// 修改Operator信息
        /// </summary>
        public const string EditProgrammerInfo = "EditProgrammerInfo";
        /// <summary>
        /// 删除Operator信息
        /// </summary>
        public const string DeleteProgrammerInfo = "DeleteProgrammerInfo";

        #endregion

        #region 账户管理

        /// <summary>
        /// 增加/修改账户需要的枚举数据
        /// </summary>
        public const string AccountsAddRequirements = "AccountsAddRequirements";
        /// <summary>
        /// 增加账户信息
        /// </summary>
        public const string NewAccountInfo = "NewAccountInfo";
        /// <summary>
        /// 修改账户信息
        /// </summary>
        public const string EditAccountInfo = "EditAccountInfo";
        /// <summary>
        /// 删除账户信息
        /// </summary>
        public const string DeleteAccountInfo = "DeleteAccountInfo";

        #endregion


        #region Station管理

        /// <summary>
        /// 增加Station信息
        /// </summary>
        public const string NewStationInfo = "NewStationInfo";
        /// <summary>
        /// 修改Station信息
        /// </summary>
        public const string EditStationInfo = "EditStationInfo";
        /// <summary>
        /// 删除Station信息
        /// </summary>
        public const string DeleteStationInfo = "DeleteStationInfo";

        #endregion


        #region 报表管理

        /// <summary>
        /// 报表管理
        /// </summary>
        public const string ReportsManagement = "ReportsManagement";

        /// <summary>
        /// 选中的锁组ID
        /// </summary>
        public const string ReportLockGroupID = "ReportLockGroupID";

        /// <summary>
        /// 选中的锁组Name
        /// </summary>
        public const string ReportLockGroupName = "ReportLockGroupName";
        /// <summary>
        /// 选中的开锁人
        /// </summary>
        public const string ReportLockAccountName = "ReportLockAccountName";

        /// <summary>
        /// 所选择部门ID
        /// </summary>
        public const string ReportDepartmentId = "departmentId";
        /// <summary>
        /// 所选择部门名字
        /// </summary>
        public const string ReportDepartmentName = "departmentName";
        /// <summary>
        /// 所选择部门1名字
        /// </summary>
        public const string ReportDepartmentName1 = "departmentName1";
        /// <summary>
        /// 所选择部门2名字
        /// </summary>
        public const string ReportDepartmentName2 = "departmentName2";

        /// <summary>
        /// 所选择部门ID
        /// </summary>
        public const string deptid = "deptid";
        /// <summary>
        /// 所选择部门名字
        /// </summary>
        public const string deptname = "deptname";

        /// <summary>
        /// 开始发卡时间
        /// </summary>
        public const string bcdate = "bcdate";

        /// <summary>
        /// 结束发卡时间
        /// </summary>
        public const string ecdate = "ecdate";

        /// <summary>
        /// 语言类型
        /// </summary>
        public const string LanguageType = "LanguageType";

        /// <summary>
        /// 语言
        /// </summary>
        public const string Language = "Language";

        /// <summary>
        /// 当前选择系统语言
        /// </summary>
        public const string CurrentUILanguage = "CurrentUILanguage";

        /// <summary>
        /// 查询开始时间
        /// </summary>
        public const string ReportStartTime = "ReportStartTime";
        /// <summary>
        /// 查询结束时间
        /// </summary>
        public const string ReportEndTime = "ReportEndTime";
        /// <summary>
        /// 查询时区
        /// </summary>
        public const string ReportTimezone = "ReportTimezone";
        /// <summary>
        /// 查询次数
        /// </summary>
        public const string ReportAccessTimes = "ReportAccessTimes";
        /// <summary>
        /// 查询用户姓名
        /// </summary>
        public const string ReportKeyUserName = "KeyUserName";

        #region 为1754报表小修做的调整
        /// <summary>
        /// 查询站点名称
        /// </summary>
        public const string ReportSite = "ReportSite";
        /// <summary>
        /// 查询供应商名称
        /// </summary>
        public const string ReportVendor = "ReportVendor";

        #endregion

        #endregion

        #region 资产类型管理

        /// <summary>
        /// 新增资产类型信息
        /// </summary>
        public const string NewAssetTypeInfo = "NewAssetTypeInfo";
        /// <summary>
        /// 编辑资产类型信息
        /// </summary>
        public const string EditAssetTypeInfo = "EditAssetTypeInfo";
        /// <summary>
        /// 删除资产类型信息
        /// </summary>
        public const string DeleteAssetTypeInfo = "DeleteAssetTypeInfo";

        #endregion


        #region 站点管理

        /// <summary>
        /// 新增站点信息
        /// </summary>
        public const string NewSiteInfo = "NewSiteInfo";
        /// <summary>
        /// 编辑站点信息
        /// </summary>
        public const string EditSiteInfo = "EditSiteInfo";
        /// <summary>
        /// 删除站点信息
        /// </summary>
        public const string DeleteSiteInfo = "DeleteSiteInfo";
        #endregion


        #region 邮件管理中的邮箱组管理

        /// <summary>
        /// 增加/修改邮件接受组需要的枚举数据
        /// </summary>
        public const string EmailGroupAddRequirements = "EmailGroupAddRequirements";
        /// <summary>
        /// 增加邮件接收组信息
        /// </summary>
        public const string NewEmailGroupInfo = "NewEmailGroupInfo";
        /// <summary>
        /// 修改邮件接收组信息
        /// </summary>
        public const string EditEmailGroupInfo = "EditedEmailGroupInfo";
        /// <summary>
        /// 删除邮件接受组信息
        /// </summary>
        public const string DeleteEmailGroupInfo = "DeletedEmailGroupsInfo";
        #endregion

        #region 邮件管理中的用户管理
        /// <summary>
        /// 增加/修改邮件接收用户需要的枚举数据
        /// </summary>
        public const string EmailUserAddRequirements = "EmailUserAddRequirements";
        /// <summary>
        /// 增加邮件接收用户信息
        /// </summary>
        public const string NewEmailUserInfo = "NewEmailUserInfo";
        /// <summary>
        /// 修改邮件接收用户信息
        /// </summary>
        public const string EditEmailUserInfo = "EditedEmailUserInfo";
        /// <summary>
        /// 删除邮件接收用户信息
        /// </summary>
        public const string DeleteEmailUserInfo = "DeletedEmailUsersInfo";
        #endregion

        #region 系统设置
        /// <summary>
        /// 系统设置
        /// </summary>
        public const string EditSettingsInfo = "EditSettingsInfo";

        /// <summary>
        /// These three values equal their names. Several keys above do not, for example
        /// EditEmailGroupInfo holds "EditedEmailGroupInfo" and ReportDepartmentId holds
        /// "departmentId", so callers should use the constant rather than type the string again.
        /// </summary>
        public const string UserSearchMode = "UserSearchMode";
        public const string SiteSearchMode = "SiteSearchMode";
        public const string VendorSearchMode = "VendorSearchMode";
        #endregion

        #region 角色管理
        /// <summary>
        /// 角色管理
        /// </summary>
        public const string NewRoleInfo = "NewRoleInfo";
        /// <summary>
        /// const string values are compiled into every calling assembly. Changing one of these
        /// values only takes effect in callers after they are rebuilt.
        /// </summary>
        public const string EditRoleInfo = "EditRoleInfo";
        public const string DeleteRoleInfo = "DeleteRoleInfo";
        #endregion


    }
}
