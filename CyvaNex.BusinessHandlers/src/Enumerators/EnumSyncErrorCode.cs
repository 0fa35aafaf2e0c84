namespace CyvaNex.BusinessHandlers.Enumerators
{
    public enum EnumSyncErrorCode
    {
        Succeed = 0x00,//成功,
        DuplicateOrgnizationName = 0x64, //名称：组织名字为空或者重复
        OrganiztionIsNotExistOrDeleted = 0x65, //不存在：指定的系统组织不存在,
        /// <summary>
        /// The members after this one have no explicit value, so they count up from DuplicateSite
        /// (0x67): SiteIsNotExist is 0x68, and so on up to EmployeeHasAssignedKey at 0x6F.
        /// </summary>
        ClusterIsNotExist=0x66,
        /// <summary>
        /// Inserting a member among the implicit ones below shifts every later code.
        /// </summary>
        DuplicateSite = 0x67, //重复：SiteName重复,
        SiteIsNotExist, //不存在：指定的site不存在,
        DuplicateEmployee,//重复：工号,
        EmployeeIsNotExist,//不存在：employee,
        DuplicateKeySerialNumber,//重复：keyserialnumber,
        KeyIsNotExist,//不存在：keyserialnumber默认为空,
        ParentOrgIsNotSyncYet,//父组织没有同步过去
        CurrentOrgHasChild,//Current Org has children Org, can not be deleted,
        EmployeeHasAssignedKey//删除uesr的时候, 要判断该kerserialnumber是否已经分配了key给某个人,
    }
}
