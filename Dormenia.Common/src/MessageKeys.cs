namespace Dormenia.Common
{
    /// <summary>
    /// Holds the numeric and text ids used to look up message and label text. Numeric ids go
    /// through Messages.GetMessageByKey(int), which turns them into their decimal string, so 3002
    /// is looked up as "3002". Several different names share one value on purpose, so they resolve
    /// to the same text. Changing a value changes which resource entry every caller shows.
    /// </summary>
    public class MessageKeys
    {
        /// <summary>
        /// The id is resolved as the string "101". Keep it unique among the numeric ids so this
        /// message does not pick up another entry's text.
        /// </summary>
        public const int Current_Session_Been_Killoff=101;   /// 当前登录会话已被删除
        /// <summary>
        /// Resolved as "102" in the language resource dictionary.
        /// </summary>
        public const int User_Already_Login_Error_Index = 102;/// 用户已经登录
        /// <summary>
        /// Resolved as "103". It has no doc comment; the text comes only from the resource entry
        /// with this id.
        /// </summary>
        public const int Invalid_Station = 103;
        #region Main  FunctionPanel Message
        /// <summary>
       /// CPU,HardDisk fail
       /// </summary>
        public const int CheckCPUHardDisk_Fail = 999;

        /// <summary>
        /// User login Exception
        /// </summary>
        public const int Login_Fail = 1000;

        /// <summary>
        /// Get key group Exception
        /// </summary>
        public const int Get_KeyGroup_Fail = 1001;

        /// <summary>
        /// Create key Exception
        /// </summary>
        public const int Create_Key_Fail = 1002;

        /// <summary>
        /// Delete key Exception
        /// </summary>
        public const int Delete_Key_Fail = 1003;

        /// <summary>
        /// Uer logout Exception
        /// </summary>
        public const int Logout_Fail = 1004;

        /// <summary>
        /// Modify key Exception
        /// </summary>
        public const int Modify_Key_Fail = 1005;

        /// <summary>
        /// Get user key Exception
        /// </summary>
        public const int Get_UserKey_Fail = 1006;

        /// <summary>
        /// Get free key holder Exception
        /// </summary>
        public const int Get_Free_KeyHolder_Fail = 1007;

        /// <summary>
        /// Get department Exception
        /// </summary>
        public const int Get_Department_Fail = 1008;

        /// <summary>
        /// Create department Exception
        /// </summary>
        public const int Create_Depart_Fail = 1009;

        /// <summary>
        /// Modify department Exception
        /// </summary>
        public const int Modify_Depart_Fail = 1010;

        /// <summary>
        /// Create key holder Exception
        /// </summary>
        public const int Create_Holder_Fail = 1011;

        /// <summary>
        /// Get department detail Exception
        /// </summary>
        public const int Get_Department_Detail_Fail = 1012;

        /// <summary>
        /// Create key group Exception
        /// </summary>
        public const int Create_KeyGroup_Fail = 1013;

        /// <summary>
        /// Modify key group Exception
        /// </summary>
        public const int Modify_KeyGroup_Fail = 1014;

        /// <summary>
        /// Delete key group Exception
        /// </summary>
        public const int Delete_KeyGroup_Fail = 1015;

        /// <summary>
        /// Delete department Exception
        /// </summary>
        public const int Delete_Department_Fail = 1016;

        /// <summary>
        /// Get lock group Exception
        /// </summary>
        public const int Get_LockGroup_Fail = 1017;

        /// <summary>
        /// Create lock group Exception
        /// </summary>
        public const int Create_LockGroup_Fail = 1018;

        /// <summary>
        /// Modify lock group Exception
        /// </summary>
        public const int Modify_LockGroup_Fail = 1019;

        /// <summary>
        /// Delete lock group Exception
        /// </summary>
        public const int Delete_LockGroup_Fail = 1020;

        /// <summary>
        /// Get department by id Exception
        /// </summary>
        public const int Get_DepartmentsByID_Fail = 1021;
        #endregion

        #region Main FunctionPanel Set Access Right Message Settings
        ///<summary>
        /// Get Timezone Exception
        /// </summary>
        public const int Get_Timezone_Fail = 1022;

        /// <summary>
        /// Get key group by department Exception
        /// </summary>
        public const int Get_KeyGroup_In_Department_Fail = 1023;

        /// <summary>
        /// Get lock group by department Exception
        /// </summary>
        public const int Get_LockGroup_In_Department_Fail = 1024;

        /// <summary>
        /// Get key by key group Exception
        /// </summary>
        public const int Get_Keys_In_KeyGroup_Fail = 1025;

        /// <summary>
        /// Get lock by lock group Exception
        /// </summary>
        public const int Get_Locks_In_LockGroup_Fail = 1026;

        /// <summary>
        /// Create access right profile Exception
        /// </summary>
        public const int Create_AccessRightsProfile_Fail = 1027;

        /// <summary>
        /// Modify access right profile Exception
        /// </summary>
        public const int Modify_AccessRightsProfile_Fail = 1028;

        /// <summary>
        /// Delete access right profile Exception
        /// </summary>
        public const int Delete_AccessRightsProfile_Fail = 1029;
        #endregion

        #region Main FunctionPanel OrgMng
        /// <summary>
        /// Create Transfer Key Exception
        /// </summary>
        public const int Create_TransferKey_Fail = 1030;
        /// <summary>
        /// Get Trans Key  Exception
        /// </summary>
        public const int Get_TransKey_Fail = 1031;
        /// <summary>
        /// Modify Trans Key Exception
        /// </summary>
        public const int Modify_TransKey_Fail = 1032;
        /// <summary>
        /// Create  Lock Exception
        /// </summary>
        public const int Create_Lock_Fail = 1033;
        /// <summary>
        /// Modify  Lock Exception
        /// </summary>
        public const int Modify_Lock_Fail = 1034;
        /// <summary>
        /// Delete  Lock Exception
        /// </summary>
        public const int Delete_Lock_Fail = 1035;
        /// <summary>
        /// Delete Trans Key Exception
        /// </summary>
        public const int Delete_TransKey_Fail = 1036;
        /// <summary>
        ///"Duplicate Trans Key Name "
        /// </summary>
        public const int Duplicate_TransKey_Name = 1037;
        /// <summary>
        ///"You can create 1 to 10 Transfer Keys at one time"
        /// </summary>
        public const int Create_TransKey_Count = 1038;

        /// <summary>
        ///"No New Transfer Key Creation Yet"
        /// </summary>
        public const int No_TransKey_Create = 1039;

        /// <summary>
        ///Yon must select 1 Transfer Key to delete
        /// </summary>
        public const int Select_One_TransKey_Delete = 1040;

        /// <summary>
        ///"You must select 1 Transfer Key"
        /// </summary>
        public const int Select_One_TransKey = 1041;
        #endregion

        /// <summary>
        ///"Programmer number must more than zero"
        /// </summary>
        public const int TransKeyNumber_Must_MoreThan_Zero = 1042;
        /// <summary>
        /// You have modified some data!Do you want to save before you cancel?
        /// </summary>
        public const int Cancel_Modified_Data = 1043;
        /// <summary>
        /// Get Locks Fail
        /// </summary>
        public const int Get_Locks_Fail = 1044;
        /// <summary>
        /// Login Message
        /// </summary>
        public const int Invalid_UserName_Or_Password = 1045;
        /// <summary>
        /// Try Get Stations Fail
        /// </summary>
        public const int Get_Stations_Fail = 1046;
        /// <summary>
        /// Try Get Programmer Fail
        /// </summary>
        public const int Get_Programmer_Fail = 1047;
        /// <summary>
        /// Try Create Programmer Fail
        /// </summary>
        public const int Create_Programmer_Fail = 1048;

        /// <summary>
        /// Try Create AccessRights Fail
        /// </summary>
        public const int Create_AccessRights_Fail = 1049;

        /// <summary>
        /// Try Modify AccessRights Fail
        /// </summary>
        public const int Modify_AccessRight_Fail = 1050;

        /// <summary>
        /// Try Delete AccessRight Fail
        /// </summary>
        public const int Delete_AccessRight_Fail = 1051;

        /// <summary>
        /// Try Modify Programmer Fail
        /// </summary>
        public const int Modify_Programmer_Fail = 1052;

        /// <summary>
        /// Try Delete Programmer Fail
        /// </summary>
        public const int Delete_Programmer_Fail = 1053;

        /// <summary>
        /// Try Modify keyUser  Fail
        /// </summary>
        public const int Modify_KeyUser_Fail = 1054;

        /// <summary>
        /// Try Delete keyUser  Fail
        /// </summary>
        public const int Delete_KeyUser_Fail = 1055;

        /// <summary>
        /// Get keyUser  Fail
        /// </summary>
        public const int Get_KeyUser_Fail = 1056;

        /// <summary>
        /// Initialize Key  Fail
        /// </summary>
        public const int Initialize_UserKey_Fail = 1057;

        /// <summary>
        /// Initialize TransferKey  Fail
        /// </summary>
        public const int Initialize_TransferKey_Fail = 1058;

        /// <summary>
        /// Get UserKey Pending Delete Fail
        /// </summary>
        public const int Get_PendingDelete_Key_Fail = 1059;

        /// <summary>
        /// Get Transfer Pending Delete Fail
        /// </summary>
        public const int Get_PendingDelete_TransKey_Fail = 1060;

        /// <summary>
        /// Get Lock Pending Delete Fail
        /// </summary>
        public const int Get_PendingDelete_Lock_Fail = 1061;
        /// <summary>
        /// Get AccountType Fail
        /// </summary>
        public const int Get_AccountType_Fail = 1062;
        /// <summary>
        /// Get Account Fail
        /// </summary>
        public const int Get_Account_Fail = 1063;

        /// <summary>
        /// Create Account Fail
        /// </summary>
        public const int Create_Account_Fail = 1064;

        /// <summary>
        /// Modify Account Fail
        /// </summary>
        public const int Modify_Account_Fail = 1065;

        /// <summary>
        /// Delete Account Fail
        /// </summary>
        public const int Delete_Account_Fail = 1066;

        /// <summary>
        /// Upate Password Fail
        /// </summary>
        public const int Upate_Password_Fail = 1000227;

        /// <summary>
        /// Check Password Fail
        /// </summary>
        public const int Check_Password_Fail = 1000228;

        /// <summary>
        /// Get Account Status Fail
        /// </summary>
        public const int Get_Account_Status_Fail = 1000229;
        /// <summary>
        /// Create Station Fail
        /// </summary>
        public const int Create_Station_Fail = 1067;
        /// <summary>
        /// Create Station Count
        /// </summary>
        public const int Create_Station_Count = 1068;
        /// <summary>
        /// Duplicate Station Name
        /// </summary>
        public const int Duplicate_Station_Name = 1069;
        /// <summary>
        /// No Station Create, Must Create
        /// </summary>
        public const int No_Station_Create = 1070;
        /// <summary>
        /// Duplicate Station IP
        /// </summary>
        public const int Duplicate_Station_IP = 1071;
        /// <summary>
        /// Duplicate Station MAC
        /// </summary>
        public const int Duplicate_Station_Mac = 1072;
        /// <summary>
        /// Duplicate Station CPUID
        /// </summary>
        public const int Duplicate_Station_CPUID = 1000230;
        /// <summary>
        /// Duplicate Station HDDID
        /// </summary>
        public const int Duplicate_Station_HDDID = 1000231;

        /// <summary>
        /// Select One Station
        /// </summary>
        public const int Select_One_Station = 1073;

        /// <summary>
        /// Modify Station Fail
        /// </summary>
        public const int Modify_Station_Fail = 1074;

        /// <summary>
        /// Delete Station Fail
        /// </summary>
        public const int Delete_Station_Fail = 1075;

        /// <summary>
        /// Select One Station Delete
        /// </summary>
        public const int Select_One_Station_Delete = 1076;

        /// <summary>
        /// Get AccessRight Fail
        /// </summary>
        public const int Get_AccessRight_Fail = 1077;

        /// <summary>
        /// Get AccessRightProfile Fail
        /// </summary>
        public const int Get_AccessRightProfile_Fail = 1078;
        /// <summary>
        /// Get System Password Fail
        /// </summary>
        public const int Get_SystemPassword_Fail = 1079;
        /// <summary>
        /// Update User Key Access Logs Fail
        /// </summary>
        public const int Update_UserKeyAccessLogs_Fail = 1080;
        /// <summary>
        /// Get Key Needed System Password
        /// </summary>
        public const int Get_KeySystemPassword_Fail = 1081;
        /// <summary>
        /// Update Transfer Key User
        /// </summary>
        public const int Update_TransferKeyEvents_Fail = 1082;
        /// <summary>
        /// Update Transfer Key Logs
        /// </summary>
        public const int Update_TransferKeyLogs_Fail = 1083;
        /// <summary>
        /// Update Key Battery And Version
        /// </summary>
        public const int Update_KeyBatteryAndVersion_Fail = 1084;
        /// <summary>
        /// Get Pending Delete Key
        /// </summary>
        public const int Get_PendingDeleteKey_Fail = 1085;
        /// <summary>
        /// Get BlackList Locks
        /// </summary>
        public const int Get_BlackListLocks_Fail = 1086;
        /// <summary>
        /// Get Black List Keys
        /// </summary>
        public const int Get_BlackListLockKeys_Fail = 1087;
        /// <summary>
        /// Update Renew Access Right
        /// </summary>
        public const int Update_RenewAccessRight_Fail = 1088;
        /// <summary>
        /// Get List Of Users
        /// </summary>
        public const int Get_ListOfUsers_Fail = 1089;
        /// <summary>
        /// Get List Of Locks
        /// </summary>
        public const int Get_ListOfLocks_Fail = 1090;
        /// <summary>
        /// Get List Of Deleted User Keys
        /// </summary>
        public const int Get_ListOfDeletedUserKeys_Fail  = 1091;
        /// <summary>
        /// Get List Of Deleted Locks
        /// </summary>
        public const int Get_ListOfDeletedLocks_Fail  = 1092;
        /// <summary>
        /// Get List Of Access Logs Of Locks
        /// </summary>
        public const int Get_ListOfAccessLogsOfLocks_Fail=1093;
        /// <summary>
        /// Get List Of Programmers
        /// </summary>
        public const int Get_ListOfProgrammers_Fail=1094;
        /// <summary>
        /// Get List Of Access Logs Of UserKeys
        /// </summary>
        public const int Get_ListOfAccessLogsOfUserKeys_Fail = 1095;
        /// <summary>
        /// Get Transfer Key Operations
        /// </summary>
        public const int Get_TransferKeyOperations_Fail = 1096;
        /// <summary>
        /// Get Account Operations
        /// </summary>
        public const int Get_AccountOperations_Fail = 1097;
        /// <summary>
        /// Get UTC DateTime
        /// </summary>
        public const int Get_UTCDateTime_Fail = 1098;
        /// <summary>
        /// Get Access Right Of User Key Report
        /// </summary>
        public const int Get_AccessRightsOfUserKeyReport_Fail = 1099;

        ///<summary>
        /// Connect DataBase Fail
        /// </summary>
        public const int Connect_Db_Fail = 1100;

        /// <summary>
        /// Update System Settings Fail
        /// </summary>
        public const int Update_Settings_Fail = 1101;

        /// <summary>
        /// Get System Settings Fail
        /// </summary>
        public const int Get_Settings_Fail = 1102;

        /// <summary>
        /// Update Email Settings Fail
        /// </summary>
        public const int Update_Email_Settings_Fail = 1201;

        /// <summary>
        /// Get Email Settings Fail
        /// </summary>
        public const int Get_Email_Settings_Fail = 1202;
        /// <summary>
        /// Get EmailGroupID By Group name Fail
        /// </summary>
        public const int Get_Group_User_Fail = 1203;

        /// <summary>
        /// Email Group User Number Must Be Greater Then Zero
        /// </summary>
        public const int Entity_Count_Must_MoreThan_Zero = 1204;

        ///<summary>
        /// If Switch To EmailGroup Find Duplicate Name
        /// </summary>
        public const int Duplicate_Email_Group_Name = 1205;
        /// <summary>
        /// Get Email Groups
        /// </summary>
        public const int Get_Email_Group_Fail = 1206;

        /// <summary>
        /// Create Email Group Fail
        /// </summary>
        public const int Create_EmailGroup_Fail = 1207;

        ///<summary>
        /// Update EmailGroup
        /// </summary>
        public const int Update_Email_Group_Fail = 1208;

        /// <summary>
        /// Unselect EmailGroup
        /// </summary>
        public const int Selected_Emailgroup_Empty = 1209;

        /// <summary>
        ///Select One EmailGroup Delete
        /// </summary>
        public const int Select_One_EmailGroup_Delete = 1210;

        ///<summary>
        /// Delete EmailGroup
        /// </summary>
        public const int Delete_Email_Group_Fail = 1211;
        /// <summary>
        ///Select One EmailGroup Edit
        /// </summary>
        public const int Select_One_EmailGroup_Edit = 1212;

        /// <summary>
        /// Get Email Users
        /// </summary>
        public const int Get_Email_User_Fail = 1213;

        /// <summary>
        /// If Switch To EmailUser Find Duplicate Name
        /// </summary>
        public const int Duplicate_Email_User_Name = 1214;

        /// <summary>
        /// If Switch To EmailUser Find Duplicate Name And Address
        /// </summary>
        public const int Duplicate_EmailUser_EmailAddress_Name = 1215;

        /// <summary>
        /// Create Email User Fail
        /// </summary>
        public const int Create_EmailUser_Fail = 1216;

        /// <summary>
        /// Select One EmailUser Edit
        /// </summary>
        public const int Select_One_EmailUser_Edit = 1217;

        /// <summary>
        /// Delete Email User Fail
        /// </summary>
        public const int Delete_Email_User_Fail = 1218;

        /// <summary>
        /// Update Email User Fail
        /// </summary>
        public const int Update_Email_User_Fail = 1219;

        /// <summary>
        /// Select One EmailUser Delete
        /// </summary>
        public const int Select_One_EmailUser_Delete = 1220;

        #region Report
        /// <summary>
        /// Get Low Battery Key 
        /// </summary>
        public const int Get_Low_Battery_Key_Fail = 1221;

        /// <summary>
        /// Get Expired User Key 
        /// </summary>
        public const int Get_Expired_User_Key_Fail = 1222;
        /// <summary>
        /// Get Unused User Key 
        /// </summary>
        public const int Get_Unused_User_Key_Fail = 1223;

        /// <summary>
        /// Get Unauthorized Log 
        /// </summary>
        public const int Get_Unauthorized_Log_Fail = 1224;
        /// <summary>
        /// Get Unlocked PadLock 
        /// </summary>
        public const int Get_Unlocked_PadLock_Fail = 1225;
        #endregion

        /// <summary>
        /// Insert KeyUser_AccessRight Fail
        /// </summary>
        public const int Insert_KeyUser_AccessRight_Fail = 1226;

        /// <summary>
        /// Update KeyUser_AccessRight Fail
        /// </summary>
        public const int Update_KeyUser_AccessRight_Fail = 1227;
        /// <summary>
        /// Get KeyUser_AccessRight Fail
        /// </summary>
        public const int Get_KeyUser_AccessRight_Fail = 1228;

        /// <summary>
        /// Get SMS Gateway Info Fail
        /// </summary>
        public const int Get_SMS_Gateway_Info_Fail = 1229;
        /// <summary>
        ///Blacklist Key By SMS Gateway
        /// </summary>
        public const int Blacklist_Key_By_SMSGateway_Fail = 1230;
        /// <summary>
        /// Update Device Status Fail
        /// </summary>
        public const int Update_Device_Status_Fail = 1231;
        /// <summary>
        /// Update Programmer Version Fail
        /// </summary>
        public const int Update_Programmer_Version_Fail = 12310;

        /// <summary>
        /// The Department and station available, can not modify the use of
        /// </summary>
        public const int AvaibleDepartments = 2001;
        /// <summary>
        /// Sits next to AvaibleDepartments (2001). The two ids are looked up independently.
        /// </summary>
        public const int AvaibleStations = 2002;
        #region Main FunctionPanel ButtonPanel Message
        /// <summary>
        /// The 3000 range holds button and dialog captions, not error text. The Chinese notes
        /// beside these entries give the caption each one should show.
        /// </summary>
        public const int Login = 3000; /// 登录
        /// <summary>
        /// Resolved as "3001".
        /// </summary>
        public const int Logout = 3001; /// 注销
        /// <summary>
        /// Resolved as "3002".
        /// </summary>
        public const int Save = 3002; /// 保存
        /// <summary>
        /// Resolved as "3003".
        /// </summary>
        public const int Edit=3003;    /// 编辑
        /// <summary>
        /// Resolved as "3004". It has no inline note; the caption comes from the resource entry
        /// alone.
        /// </summary>
        public const int Delete = 3004;
        /// <summary>
        /// Resolved as "3005".
        /// </summary>
        public const int Exit=3005;    /// 退出
        #endregion
        /// <summary>
        /// A string id, not a number. It is passed to the string overloads as is, so the resource
        /// entry must be keyed by the literal "Yes". Renaming the literal breaks the lookup unless
        /// every language dictionary is renamed with it.
        /// </summary>
        public const string Yes="Yes";   /// "是"
        /// <summary>
        /// Like Yes, the literal "No" is itself the resource key.
        /// </summary>
        public const string No = "No";	/// "否"
        /// <summary>
        /// Numeric again. It is resolved as "3008" through the int overloads.
        /// </summary>
        public const int Cancel=3008;    /// 取消
        /// <summary>
        /// Resolved as "3009". It is typically used as a dialog caption.
        /// </summary>
        public const int Warning=3009;
        /// <summary>
        /// Resolved as "3010".
        /// </summary>
        public const int Information=3010;
        /// <summary>
        /// A string key. The resource entry must be named exactly "CreatedSuccessfully", matching
        /// case.
        /// </summary>
        public const string CreatedSuccessfully = "CreatedSuccessfully";  //创建成功
        /// <summary>
        /// A numeric key, unlike the string key CreatedSuccessfully just above. Success messages
        /// therefore use both lookup styles.
        /// </summary>
        public const int SaveSuccessfully = 3011;/// Save Successfully
        /// <summary>
        /// 删除用户钥匙成功
        /// </summary>
        public const int Delete_UserKey_Successfully = 3012;
        /// <summary>
        /// 确认退出吗？
        /// </summary>
        public const int Confirm_Logout = 3013; 
        /// <summary>
        /// Resolved as "3014". It has no comment; the text lives only in the resource entry.
        /// </summary>
        public const int Request = 3014;
        /// <summary>
        /// 确定要删除这个钥匙持有者
        /// </summary>
        public const int Confirm_Delete_UserKey = 3015;
        /// <summary>
        /// 允许输入框不为空
        /// </summary>
        public const int Field_Not_Allowed_Is_Empty=3016;
        /// <summary>
        /// 输入框包含不合法的字符或字符串
        /// </summary>
        public const int Field_Contains_Invalid_String_Or_Char=3017;
        /// <summary>
        /// The string key "Next" is looked up directly, while Back just below is numeric (3019). A
        /// caller must use the overload that matches each type.
        /// </summary>
        public const string Next = "Next";//"下一步";
        /// <summary>
        /// Numeric key resolved as "3019".
        /// </summary>
        public const int Back = 3019;//"返回";
        /// <summary>
        /// Resolved as "3020".
        /// </summary>
        public const int Invalid_Data_Type = 3020;
        /// <summary>
        /// The literal "Progress_Message" is the resource key. Its text is whatever the language
        /// dictionary holds for that name.
        /// </summary>
        public const string Progress_Message = "Progress_Message";
        /// <summary>
        /// 确定要删除这个部门吗
        /// </summary>
        public const int Confirm_Delete_Department = 3022;
        /// <summary>
        /// 删除部门成功
        /// </summary>
        public const int Delete_Department_Successfully = 3023;
        /// <summary>
        /// 确认退出吗?
        /// </summary>
        public const int Confirm_Cancel = 3024;
        /// <summary>
        /// From here to GotoNPageToolTip the entries are string keys. Each literal must match a
        /// dictionary entry name exactly, including case. For example, GotoPreviousPage looks up
        /// "Gotopreviouspage", not the member name.
        /// </summary>
        public const string Start = "Start";//"开始"
        /// <summary>
        /// The key is the literal "Finish".
        /// </summary>
        public const string Finish = "Finish";// finish
        /// <summary>
        /// The key is the literal "Print".
        /// </summary>
        public const string Print = "Print";//"打印";
        /// <summary>
        /// The key is the literal "Export". The note beside it shows the caption text, not the key.
        /// </summary>
        public const string Export = "Export";//"Export to Excel";
        /// <summary>
        /// The key keeps only the first letter capitalised ("Gotopreviouspage"), so the resource
        /// entry must use that spelling.
        /// </summary>
        public const string GotoPreviousPage = "Gotopreviouspage";
        /// <summary>
        /// The resource key is "Gotonextpage", with the same lower-case form.
        /// </summary>
        public const string GotoNextPage = "Gotonextpage";
        /// <summary>
        /// The resource key is "Searchtexttooltip".
        /// </summary>
        public const string SearchTextToolTip = "Searchtexttooltip";
        /// <summary>
        /// The resource key is "Gotonpagetooltip".
        /// </summary>
        public const string GotoNPageToolTip = "Gotonpagetooltip";

        /// <summary>
        /// 锁组数量不能为0
        /// </summary>
        public const int LockGroup_Amounts_Not_Allowed_Equal_Zero= 3027;
        /// <summary>
        /// 锁的数量不能大于指定的数量
        /// </summary>
        public const int LockGroup_Amounts_Not_Allowed_Greater_GivenNumber= 3028;
        /// <summary>
        /// 锁组的名字已经有重复列
        /// </summary>
        public const int LockGroup_Name_Is_Same_With_Exist = 3029;
        /// <summary>
        /// 保存其中一个锁组失败
        /// </summary>
        public const int Fail_To_Save_One_Of_LockGroups = 3030;
        /// <summary>
        /// 数据异常检查
        /// </summary>
        public const int Error_Index = 999;
        /// <summary>
        /// 确定要删除这把锁
        /// </summary>
        public const int Confirm_Delete_Lock= 3031;
        /// <summary>
        /// 删除锁成功
        /// </summary>
        public const int Delete_Lock_Successfully=3032;
        /// <summary>
        /// 确定要删除这个锁组
        /// </summary>
        public const int Confirm_Delete_LockGroup= 3033;
        /// <summary>
        /// 锁组名字已经存在数据中
        /// </summary>
        public const int LockGroup_Name_Is_Same_With_DB = 3034;
        /// <summary>
        /// 发生未知异常
        /// </summary>
        public const int Exception = 3035;

        /// <summary>
        /// 锁组中有锁属于现存锁组,不能删除
        /// </summary>
        public const int LockGroup_Has_ExistLock = 3036;
        /// <summary>
        /// 锁名字已经有重复列
        /// </summary>
        public const int Lock_Name_Is_Name_With_Exist = 3037;

        /// <summary>
        /// 钥匙组中有钥匙属于现存钥匙组,不能删除
        /// </summary>
        public const int KeyGroup_Has_ExistKey = 3038;
        /// <summary>
        /// 需要一个要编辑的发行人物体
        /// </summary>
        public const int Need_Select_Object_To_Edit = 3039;
        /// <summary>
        /// Resolved as "3040". It is typically used as a dialog caption, beside Warning and
        /// Information.
        /// </summary>
        public const int Question=3040;

        /// <summary>
        /// 删除锁,需要选择中一个锁
        /// </summary>
        public const int Need_Select_Lock_To_Delete = 3041;

        /// <summary>
        /// 需要选择一个部门来删除
        /// </summary>
        public const int Need_Select_Department_To_Delete = 3042;

        /// <summary>
        /// 需要选择一个部门来修改
        /// </summary>
        public const int Need_Select_Department_To_Edit = 3043;

        /// <summary>
        /// 有下级组件或者有访问权限组件物理部门,不能删除
        /// </summary>
        public const int Delete_Department_Not_Allowed = 3044;

        /// <summary>
        /// 需要选择一个钥匙组允许编辑
        /// </summary>
        public const int Need_Select_KeyGroup_To_Edit = 3045;
        /// <summary>
        /// 需要选择一个钥匙组允许删除
        /// </summary>
        public const int Need_Select_KeyGroup_To_Delete = 3046;

        /// <summary>
        /// 需要选择一个可用的部门
        /// </summary>
        public const int Need_Select_An_Availabe_Depart=3047;

        /// <summary>
        /// 锁组的数量必须大于0
        /// </summary>
        public const int LockGroup_Amount_More_Than_Zero=3048;

        /// <summary>
        /// 确定要删除这个转换钥匙
        /// </summary>
        public const int Confirm_Delete_TransKey = 3049;

        /// <summary>
        /// 选择可用的锁组
        /// </summary>
        public const int Select_Available_LockGroup =3050;

        /// <summary>
        /// 至少添加一个锁锁定详见
        /// </summary>
        public const int Add_A_Lock_Info_At_Least = 3051;

        /// <summary>
        /// 确定要退出系统吗
        /// </summary>
        public const int Confirm_Exit = 3052;

        /// <summary>
        /// 编程终端数量必须大于0
        /// </summary>
        public const int ProgrammerNumber_Must_MoreThan_Zero = 3053;

        /// <summary>
        /// 删除转换钥匙成功
        /// </summary>
        public const int Delete_TransKey_Successfully = 3054;
        /// <summary>
        /// 禁止创建编程器数量大于
        /// </summary>
        public const int Disallow_Create_Programmer_Count = 3055;

        /// <summary>
        /// 重复的编程器名字
        /// </summary>
        public const int Duplicate_Programmer_Name = 3056;
        /// <summary>
        /// 创建编程器之前
        /// </summary>
        public const int No_Programmer_Create = 3057;
        /// <summary>
        /// 删除编程器,需要选择中一个编程器
        /// </summary>
        public const int Select_One_Programmer_Delete = 3058;
        /// <summary>
        /// 确定要删除这编程器
        /// </summary>
        public const int Confirm_Delete_Programmer = 3059;
        /// <summary>
        /// 删除编程器成功
        /// </summary>
        public const int Delete_Programmer_Successfully = 3060;
        /// <summary>
        /// 直接用户需要选择编辑
        /// </summary>
        public const int Select_One_KeyUser_Edit = 3061;
        /// <summary>
        /// 删除用户,需要选择中一个用户
        /// </summary>
        public const int Select_One_KeyUser_Delete = 3062;
        /// <summary>
        /// 确定要删除这个用户
        /// </summary>
        public const int Confirm_Delete_KeyUser = 3063;
        /// <summary>
        /// 删除用户成功
        /// </summary>
        public const int Delete_KeyUser_Successfully = 3064;
        /// <summary>
        /// 重复的钥匙序列号
        /// </summary>
        public const int Duplicate_Key_SerialNumber = 3065;

        /// <summary>
        /// 用户钥匙数量必须大于0
        /// </summary>
        public const int UserKeyNumber_Must_MoreThan_Zero = 3066;
        /// <summary>
        /// 禁止创建用户钥匙计数
        /// </summary>
        public const int Disallow_Create_UserKey_Count = 3067;
        /// <summary>
        /// 创建用户钥匙之前
        /// </summary>
        public const int No_UserKey_Create = 3068;
        /// <summary>
        /// 所有的钥匙已经启动
        /// </summary>
        public const int All_Key_Initialized = 3069;
        /// <summary>
        /// 初始化钥匙
        /// </summary>
        public const int Initializing_Key = 3070;
        /// <summary>
        /// 特定的钥匙已经启动
        /// </summary>
        public const int Specific_Key_Initialized = 3071;
        /// <summary>
        /// 一些钥匙没有初始化
        /// </summary>
        public const int Some_Key_Not_Initialized = 3072;
        /// <summary>
        /// 形象文件过大
        /// </summary>
        public const int Image_File_Too_Large = 3073;
        /// <summary>
        /// 编辑用户钥匙,需要选择中一个用户钥匙
        /// </summary>
        public const int Select_One_UserKey_Edit = 3074;

        /// <summary>
        /// 删除用户钥匙,需要选择中一个用户钥匙
        /// </summary>
        public const int Select_One_UserKey_Delete = 3075;

        /// <summary>
        /// 账户数量必须大于零
        /// </summary>
        public const int AccountNumber_Must_MoreThan_Zero = 3076;
        /// <summary>
        /// 禁止创建账户数量大于上限
        /// </summary>
        public const int Disallow_Create_Account_Count = 3077;
        /// <summary>
        /// 确定要删除这个账户
        /// </summary>
        public const int Confirm_Delete_Account = 3078;
        /// <summary>
        /// 创建账户之前
        /// </summary>
        public const int No_Account_Create = 3079;
        /// <summary>
        /// 不匹配的输入密码与确认密码
        /// </summary>
        public const int Not_Match_Password = 3080;
        /// <summary>
        /// 重复的账户登录名
        /// </summary>
        public const int Duplicate_Account_User_Name = 3081;
        /// <summary>
        /// 重复的账户名字
        /// </summary>
        public const int Duplicate_Account_First_Last_Name = 3082;
        /// <summary>
        /// 编辑账户,需要选择中一个账户
        /// </summary>
        public const int Select_One_Account_Edit = 3083;
        /// <summary>
        /// 删除账户,需要选择中一个账户
        /// </summary>
        public const int Select_One_Account_Delete = 3084;
        /// <summary>
        /// 删除账户成功
        /// </summary>
        public const int Delete_Account_Successfully = 3085;
        /// <summary>
        /// 重复的钥匙持有者姓和名字
        /// </summary>
        public const int Duplicate_User_First_Last_Name = 3086;
        /// <summary>
        /// 请选择至少一个锁或锁组
        /// </summary>
        public const int Please_Select_Lock_Or_LockGroup = 3087;
        /// <summary>
        /// 请选择站点
        /// </summary>
        public const int Please_Select_Site = 1000226;
        /// <summary>
        /// 输入号码不对
        /// </summary>
        public const int InputNumber_Is_Incorrect = 3088;
        /// <summary>
        /// 确定要删除这个访问权限配置
        /// </summary>
        public const int Confirm_Delete_AccessRight = 3089;
        /// <summary>
        /// 请选择配置文件
        /// </summary>
        public const int Please_Select_One_AccessRight = 3090;
        /// <summary>
        /// 暂停
        /// </summary>
        public const int Pause = 3091;
        /// <summary>
        /// 状态
        /// </summary>
        public const int Status = 3092;
        /// <summary>
        /// 再创建访问权限
        /// </summary>
        public const int Create_Another_AccessRight = 3093;
        /// <summary>
        /// 访问权限包含锁或锁组
        /// </summary>
        public const int AccessRight_Contain_Lock_Or_LockGroup = 3094;
        /// <summary>
        /// 不正确的时间跨度
        /// </summary>
        public const int Incorrect_DailyTimeSlot = 3095;
        /// <summary>
        /// 访问权限数量必须超过零
        /// </summary>
        public const int AccessRight_Number_Must_MoreThan_Zero = 3096;
        /// <summary>
        /// 重复的访问权限的名字
        /// </summary>
        public const int Duplicate_AccessRightProfile_Name = 3097;
        /// <summary>
        /// 创建访问权限之前
        /// </summary>
        public const int No_AccessRight_Created = 3098;
        /// <summary>
        /// 编辑访问权限配置文件，需要选择
        /// </summary>
        public const int Select_One_AccessRightProfile_Edit = 3099;
        /// <summary>
        /// 编辑编程器，需要选择中一个编程器
        /// </summary>
        public const int Select_One_Programmer_Edit = 3100;
        /// <summary>
        /// 访问权限删除配置文件，需要选择
        /// </summary>
        public const int Select_One_AccessRightProfile_Delete = 3101;
        /// <summary>
        /// 是否确定删除这个访问权限配置文件
        /// </summary>
        public const int Confirm_Delete_AccessRightProfile = 3102;
        /// <summary>
        /// 删除访问权限配置文件成功
        /// </summary>
        public const int Delete_AccessRightProfile_Successfully = 3103;
        /// <summary>
        /// 选择访问权限配置文件
        /// </summary>
        public const int Select_One_AccessRightProfile = 3104;
        /// <summary>
        /// 掌握权限选择确认
        /// </summary>
        public const int Reset_Key_AccessRightProfile = 3105;
        /// <summary>
        /// 是否确定删除这个站
        /// </summary>
        public const int Confirm_Delete_Station = 3106;
        /// <summary>
        /// 删除站
        /// </summary>
        public const int Delete_Station_Successfully = 3107;
        /// <summary>
        /// 锁组删除
        /// </summary>
        public const int Select_One_LockGroup_Delete = 3108;
        /// <summary>
        /// 锁组是空的
        /// </summary>
        public const int Selected_Lockgroup_Empty = 3109;
        /// <summary>
        /// 锁组编辑 
        /// </summary>
        public const int Select_One_LockGroup_Edit = 3110;
        /// <summary>
        /// 锁删除 
        /// </summary>
        public const int Select_One_Lock_Delete = 3111;
        /// <summary>
        /// 编辑成功
        /// </summary>
        public const int EditSuccessfully = 3112;
        /// <summary>
        /// 删除成功
        /// </summary>
        public const int DeletedSuccessfully = 3113;

        #region Entity  Message
        /// <summary>
        /// Entity Name
        /// </summary>
        public const int Entity_Name = 7000;
        /// <summary>
        /// Entity Description
        /// </summary>
        public const int Entity_Description = 7001;
        /// <summary>
        /// Entity Location
        /// </summary>
        public const int Entity_Location = 7002;
        /// <summary>
        /// Entity First Name
        /// </summary>
        public const int Entity_First_Name = 7003;
        /// <summary>
        /// Entity Last Name
        /// </summary>
        public const int Entity_Last_Name = 7004;
        /// <summary>
        /// Entity Language English
        /// </summary>
        public const int Language_English = 7005;
        /// <summary>
        /// Entity Language Chinese
        /// </summary>
        public const int Language_Chinese = 7006;
        /// <summary>
        /// Station Host Name
        /// </summary>
        public const int Station_Host_Name = 6000;
        /// <summary>
        /// Station Domain Name
        /// </summary>
        public const int Station_Domain_Name = 6001;
        /// <summary>
        /// Station Mac Address
        /// </summary>
        public const int Station_Mac_Address = 6002;
        /// <summary>
        /// Station Ip Address
        /// </summary>
        public const int Station_Ip_Address = 6003;
        /// <summary>
        /// Station Manage Title
        /// </summary>
        public const int Station_Managment_Main_Title = 6004;
        /// <summary>
        /// Station Edit Instructions
        /// </summary>
        public const int Station_Edit_Main_Instructions = 6005;
        #endregion
        #region Report Message
        /// <summary>
        /// 报告异常
        /// </summary>
        public const int Report_Exception = 4000;
        /// <summary>
        /// Report labels use the 4000 range. The id is resolved as "4001".
        /// </summary>
        public const int Report_lbPrintDate = 4001;
        /// <summary>
        /// Resolved as "4002".
        /// </summary>
        public const int Report_lbPrintTime = 4002;
        /// <summary>
        /// Resolved as "4003". Id 4004 is not defined here.
        /// </summary>
        public const int Report_lbCompanyName = 4003;
        /// <summary>
        /// 未找到相应报表
        /// </summary>
        public const int Report_No_Record = 4005;
        /// <summary>
        /// 报告记录编号
        /// </summary>
        public const int Report_RecordNumber = 4006;
        /// <summary>
        /// 报告总记录数
        /// </summary>
        public const int Report_TotalRecordNumber = 4007;
        #region page title
        /// <summary>
        /// 报告标题
        /// </summary>
        public const int Report_Title_UserKeyList = 4008;
        /// <summary>
        /// Report titles run from 4008 to 4016, and 4018 is also a title. Resolved as "4009".
        /// </summary>
        public const int Report_Title_DeletedKeysList = 4009;
        /// <summary>
        /// Resolved as "4010".
        /// </summary>
        public const int Report_Title_UserKeyAccessLogs = 4010;
        /// <summary>
        /// Resolved as "4011".
        /// </summary>
        public const int Report_Title_UserKeyAccessRights = 4011;

        /// <summary>
        /// Resolved as "4012".
        /// </summary>
        public const int Report_Title_LockList = 4012;
        /// <summary>
        /// Resolved as "4013".
        /// </summary>
        public const int Report_Title_DeletedLocks = 4013;
        /// <summary>
        /// Resolved as "4014".
        /// </summary>
        public const int Report_Title_LocksAccessLogs = 4014;
        /// <summary>
        /// Resolved as "4015".
        /// </summary>
        public const int Report_Title_TransferKeyOperations = 4015;
        /// <summary>
        /// Resolved as "4016".
        /// </summary>
        public const int Report_Title_AccountsOperations = 4016;
        /// <summary>
        /// 页数
        /// </summary>
        public const int Report_PageNumber = 4017;
        /// <summary>
        /// A title numbered after Report_PageNumber (4017), resolved as "4018".
        /// </summary>
        public const int Report_Title_UserActions = 4018;
        #endregion
        #region ListOfLocks
        /// <summary>
        /// 部门
        /// </summary>
        public const int Report_ListOfLocks_departmentTitle = 4301;
        /// <summary>
        /// 锁的名字
        /// </summary>
        public const int Report_ListOfLocks_headLockName = 4302;
        /// <summary>
        /// 部门
        /// </summary>
        public const int Report_ListOfLocks_headDepartment = 4303;
        /// <summary>
        /// 锁组
        /// </summary>
        public const int Report_ListOfLocks_headLockGroup = 4304;
        /// <summary>
        /// 位置
        /// </summary>
        public const int Report_ListOfLocks_headLocation = 4305;
        /// <summary>
        /// 描写
        /// </summary>
        public const int Report_ListOfLocks_headDescription = 4306;
        #endregion
        #region ListOfUsers
        /// <summary>
        /// 所有用户键
        /// </summary>
        public const int Report_ListOfUsers_ReportTitle = 4401;
        /// <summary>
        /// 钥匙持有者姓名
        /// </summary>
        public const int Report_ListOfUsers_headName = 4402;
        /// <summary>
        /// 钥匙序列号
        /// </summary>
        public const int Report_ListOfUsers_headSerialNumber = 4403;
        /// <summary>
        /// 分区名称
        /// </summary>
        public const int Report_ListOfUsers_headDepartment = 4404;
        /// <summary>
        /// 钥匙持有者组
        /// </summary>
        public const int Report_ListOfUsers_headGroup = 4405;
        /// <summary>
        /// 描述
        /// </summary>
        public const int Report_ListOfUsers_headDescription = 4406;
        /// <summary>
        /// 电子邮件
        /// </summary>
        public const int Report_ListOfUsers_headEmail = 4407;
        /// <summary>
        /// 电话号码
        /// </summary>
        public const int Report_ListOfUsers_headTelephone = 4408;
        /// <summary>
        /// 报告部门名称
        /// </summary>
        public const int Report_ListOfUsers_departmentNameTitle = 4409;
        #endregion

        #region ListOfDeletedKeys
        /// <summary>
        /// 删除钥匙报告头日期
        /// </summary>
        public const int Report_ListOfDeletedKeys_headDate = 4501;
        /// <summary>
        /// 已删除键表中的序列号列的头
        /// </summary>
        public const int Report_ListOfDeletedKeys_headSerialnumber = 4403;
        /// <summary>
        /// 删除钥匙报告头操作
        /// </summary>
        public const int Report_ListOfDeletedKeys_headAction = 4503;
        /// <summary>
        /// 删除钥匙报告头用户名
        /// </summary>
        public const int Report_ListOfDeletedKeys_headUsername = 4504;
        /// <summary>
        /// 删除钥匙报告头部门
        /// </summary>
        public const int Report_ListOfDeletedKeys_headDepartment = 4505;
        /// <summary>
        /// 删除钥匙报告头钥匙组
        /// </summary>
        public const int Report_ListOfDeletedKeys_headKeygroup = 4506;
        /// <summary>
        /// 删除钥匙报告头描述
        /// </summary>
        public const int Report_ListOfDeletedKeys_headDescription = 4507;
        /// <summary>
        /// 删除钥匙报告部门名称
        /// </summary>
        public const int Report_ListOfDeletedKeys_departmentNameTitle = 4508;
        /// <summary>
        /// 删除钥匙报告账号名称
        /// </summary>
        public const int Report_ListOfDeletedKeys_headAcctName = 4509;
        /// <summary>
        /// 删除钥匙报告删除栏位前缀
        /// </summary>
        public const int Report_ListOfDeletedKeys_headDeleteReason = 4510;
        #endregion
        #region ListOfAccessLogsOfLocks
        /// <summary>
        /// 访问日志锁报告头日期
        /// </summary>
        public const int Report_ListOfAccessLogsOfLocks_headDate = 4601;
        /// <summary>
        /// 访问日志锁报告头结果
        /// </summary>
        public const int Report_ListOfAccessLogsOfLocks_headResult = 4602;
        /// <summary>
        ///访问日志锁报告人名称栏位
        /// </summary>
        public const int Report_ListOfAccessLogsOfLocks_headName = 4603;
        /// <summary>
        /// 访问日志锁报告头锁名称
        /// </summary>
        public const int Report_ListOfAccessLogsOfLocks_headLockName = 4604;
        /// <summary>
        /// 访问日志锁报告头锁组名称
        /// </summary>
        public const int Report_ListOfAccessLogsOfLocks_headLockGroupName = 4605;
        /// <summary>
        /// 访问日志锁报告头部门名称
        /// </summary>
        public const int Report_ListOfAccessLogsOfLocks_headDepartmentName = 4606;
        /// <summary>
        /// 访问日志锁报告部门名称
        /// </summary>
        public const int Report_ListOfAccessLogsOfLocks_departmentNameTitle = 4607;
        #endregion
        #region ListOfAccessLogsOfUserKeys
        /// <summary>
        /// 访问日志用户键报告描述
        /// </summary>
        public const int Report_ListOfAccessLogsOfUserKeys_lbImgARGrantedComment = 4608;
        /// <summary>
        /// 访问日志用户报告无权访问图像的描述
        /// </summary>
        public const int Report_ListOfAccessLogsOfUserKeys_lbImgARDenyNoARComment = 4609;
        /// <summary>
        /// 访问日志用户报告图片拒绝错误的时间描述
        /// </summary>
        public const int Report_ListOfAccessLogsOfUserKeys_lbImgARDenyWrongTime = 4610;
        /// <summary>
        /// 访问日志用户报告拒绝未知密钥说明图片
        /// </summary>
        public const int Report_ListOfAccessLogsOfUserKeys_lbImgARDenyUnknowKeyComment = 4611;
        /// <summary>
        /// 访问日志用户报告拒绝空键说明图片
        /// </summary>
        public const int Report_ListOfAccessLogsOfUserKeys_lbImgARDenyBlankKeyComment = 4612;
        /// <summary>
        /// 访问日志用户报告拒绝黑名单键说明图片
        /// </summary>
        public const int Report_ListOfAccessLogsOfUserKeys_lbImgARDenyBlackListKeyComment = 4613;
        #region lock
        /// <summary>
        /// 访问日志用户报告图片拒绝空白锁的描述
        /// </summary>
        public const int Report_ListOfAccessLogsOfLocks_lbImgARDenyBlankLockComment = 4616;
        /// <summary>
        /// 访问日志用户报告图片移除钥匙的描述
        /// </summary>
        public const int Report_ListOfAccessLogsOfLocks_lbImgARRemovedKeyComment = 4617;
        #endregion

        #endregion
        #region ListOfDeletedLocks
        /// <summary>
        /// 已删除的锁头报告头日期
        /// </summary>
        public const int Report_ListOfDeletedLocks_headDate = 4701;
        /// <summary>
        /// 已删除的锁头报告头锁
        /// </summary>
        public const int Report_ListOfDeletedLocks_headLock = 4702;
        /// <summary>
        /// 已删除的锁头报告头部门
        /// </summary>
        public const int Report_ListOfDeletedLocks_headDepartment = 4703;
        /// <summary>
        /// 已删除的锁头报告头群
        /// </summary>
        public const int Report_ListOfDeletedLocks_headGroup = 4704;
        /// <summary>
        /// 已删除的锁头报告头上锁序列号
        /// </summary>
        public const int Report_ListOfDeletedLocks_headSerialnumber = 4705;
        /// <summary>
        /// 已删除的锁头报告头位置
        /// </summary>
        public const int Report_ListOfDeletedLocks_headLocation = 4706;
        /// <summary>
        /// 已删除的锁头报告头描述
        /// </summary>
        public const int Report_ListOfDeletedLocks_headDescription = 4707;
        /// <summary>
        /// 已删除的锁头报告头的标题
        /// </summary>
        public const int Report_ListOfDeletedLocks_departmentTitle = 4708;
        /// <summary>
        /// 删除钥匙报告头操作
        /// </summary>
        public const int Report_ListOfDeletedLocks_headAction = 4503;
        /// <summary>
        /// 删除钥匙报告头账户名
        /// </summary>
        public const int Report_ListOfDeleteLocks_headAcctName = 4509;
        #endregion
        #region ListOfProgrammers
        /// <summary>
        /// 编程器名称栏位
        /// </summary>
        public const int Report_ListOfProgrammers_headName = 4801;

        /// <summary>
        /// 编程器站栏
        /// </summary>
        public const int Report_ListOfProgrammers_headStation = 4802;
        /// <summary>
        /// 编程器位置栏
        /// </summary>
        public const int Report_ListOfProgrammers_headLocation = 4803;
        /// <summary>
        /// 编程器描述栏位
        /// </summary>
        public const int Report_ListOfProgrammers_headDescription = 4804;
        /// <summary>
        /// 报告部门名称
        /// </summary>
        public const int Report_ListOfProgrammers_departmentNameTitle = 4805;
        #endregion
        #region ListOfAccessLogsOfUserKeys
        /// <summary>
        /// 访问日志钥匙报告头日期
        /// </summary>
        public const int Report_ListOfAccessLogsOfUserKeys_headDate = 4901;
        /// <summary>
        /// 访问日志钥匙报告头结果
        /// </summary>
        public const int Report_ListOfAccessLogsOfUserKeys_headResult = 4902;
        /// <summary>
        /// 访问日志钥匙报告人名称栏位
        /// </summary>
        public const int Report_ListOfAccessLogsOfUserKeys_headName = 4903;
        /// <summary>
        /// 访问日志锁报告头锁名称
        /// </summary>
        public const int Report_ListOfAccessLogsOfUserKeys_headLockName = 4904;
        /// <summary>
        /// 访问日志锁报告头锁组名称
        /// </summary>
        public const int Report_ListOfAccessLogsOfUserKeys_headLockGroupName = 4905;
        /// <summary>
        /// 访问日志锁报告头部门名称
        /// </summary>
        public const int Report_ListOfAccessLogsOfUserKeys_headDepartmentName = 4906;
        /// <summary>
        /// 访问日志锁报告部门名称
        /// </summary>
        public const int Report_ListOfAccessLogsOfUserKeys_departmentNameTitle = 4907;
        #endregion
        #region Transfer Key Operations
        /// <summary>
        /// 转移钥匙操作报告标题
        /// </summary>
        public const int Report_TransferKeyOperations_Title = 4919;
        /// <summary>
        /// 转移钥匙操作报告头动作
        /// </summary>
        public const int Report_TransferKeyOperations_headAction = 4920;
        /// <summary>
        /// 转移钥匙操作报告头状态
        /// </summary>
        public const int Report_TransferKeyOperations_headStatus = 4921;
        /// <summary>
        /// 转移钥匙操作报告动作
        /// </summary>
        public const int Report_TransferKeyOperations_Action = 4922;
        /// <summary>
        /// 转移钥匙操作报告状态
        /// </summary>
        public const int Report_TransferKeyOperations_Status = 4923;
        /// <summary>
        /// 转移钥匙操作报告头日期
        /// </summary>
        public const int Report_TransferKeyOperations_headDate = 4924;
        /// <summary>
        /// 转移钥匙操作报告头转移键
        /// </summary>
        public const int Report_TransferKeyOperations_headTransKey = 4925;
        /// <summary>
        /// 转移钥匙操作报告头部门
        /// </summary>
        public const int Report_TransferKeyOperations_headDepart = 4926;
        /// <summary>
        /// 转移钥匙操作报告头账户
        /// </summary>
        public const int Report_TransferKeyOperations_headAccount = 4927;
        /// <summary>
        /// 转移钥匙操作报告头目标钥匙
        /// </summary>
        public const int Report_TransferKeyOperations_headTargetKey = 4928;
        /// <summary>
        /// 转移钥匙操作报告头目标锁
        /// </summary>
        public const int Report_TransferKeyOperations_headTargetLock = 4929;
        /// <summary>
        /// 转移钥匙操作报告图片创建钥匙动作描述
        /// </summary>
        public const int Report_TransferKeyOperations_imgCreate = 4930;
        /// <summary>
        /// 转移钥匙操作报告图片删除钥匙动作描述
        /// </summary>
        public const int Report_TransferKeyOperations_imgDelete = 4931;
        /// <summary>
        /// 转移钥匙操作报告图片黑名单键动作描述
        /// </summary>
        public const int Report_TransferKeyOperations_imgBlacklist = 4932;
        /// <summary>
        /// 转移钥匙操作报告图像日志键动作描述
        /// </summary>
        public const int Report_TransferKeyOperations_imgLogs = 4933;
        #region Result
        /// <summary>
        /// 转移钥匙操作报告的图像结果改变状态说明
        /// </summary>
        public const int Report_TransferKeyOperations_imgCompleted = 4934;
        /// <summary>
        /// 转移钥匙操作报告图像结果挂起状态描述
        /// </summary>
        public const int Report_TransferKeyOperations_imgPending = 4935;
        /// <summary>
        /// 转移钥匙操作报告图像结果失败的状态描述
        /// </summary>
        public const int Report_TransferKeyOperations_imgFailed = 4936;
        #endregion
        #endregion

        #region Account Operations
        /// <summary>
        /// 帐号操作报告头动作
        /// </summary>
        public const int Report_AccountOperations_headAction = 4920;
        /// <summary>
        /// 帐号操作报告头状态
        /// </summary>
        public const int Report_AccountOperations_headStatus = 4921;
        /// <summary>
        /// 帐户操作报告动作
        /// </summary>
        public const int Report_AccountOperations_Action = 4922;
        /// <summary>
        /// 帐户操作报告状态
        /// </summary>
        public const int Report_AccountOperations_Status = 4923;
        /// <summary>
        /// 帐户操作报告头日期
        /// </summary>
        public const int Report_AccountOperations_headDate = 4924;
        /// <summary>
        /// 帐户操作报告头转移键
        /// </summary>
        public const int Report_AccountOperations_headTransKey = 4925;
        /// <summary>
        /// 帐户操作报告头部门
        /// </summary>
        public const int Report_AccountOperations_headDepart = 4926;
        /// <summary>
        /// 帐户操作报告头账户
        /// </summary>
        public const int Report_AccountOperations_headAccount = 4927;
        /// <summary>
        /// 帐户操作报告头目标钥匙
        /// </summary>
        public const int Report_AccountOperations_headTargetKey = 4928;
        /// <summary>
        /// 帐户操作报告头目标锁
        /// </summary>
        public const int Report_AccountOperations_headTargetLock = 4929;
        /// <summary>
        /// 帐户操作报告图片创建帐户动作描述
        /// </summary>
        public const int Report_AccountOperations_imgCreate = 4930;
        /// <summary>
        /// 帐户操作报告删除账户图片动作描述
        /// </summary>
        public const int Report_AccountOperations_imgDelete = 4931;
        /// <summary>
        /// 帐户操作报告图片黑色名单动作描述
        /// </summary>
        public const int Report_AccountOperations_imgBlacklist = 4932;
        /// <summary>
        /// 更改钥匙持有者报告图片操作
        /// </summary>
        public const int Report_AccountOperations_imgUserKeyUpdate = 4942;
        #region Result
        /// <summary>
        /// 帐户操作报告的图像结果改变状态说明
        /// </summary>
        public const int Report_AccountOperations_imgCompleted = 4934;
        /// <summary>
        /// 帐户操作报告的图像结果挂起状态描述
        /// </summary>
        public const int Report_AccountOperations_imgPending = 4935;
        /// <summary>
        /// 帐户操作报告的图像结果失败的状态描述
        /// </summary>
        public const int Report_AccountOperations_imgFailed = 4936;
        #endregion
        #region Acc Position
        /// <summary>
        /// 帐户操作报告头位置
        /// </summary>
        public const int Report_AccountOperations_imgOperator = 4937;
        /// <summary>
        /// 帐户操作报告管理员图像位置描述
        /// </summary>
        public const int Report_AccountOperations_imgAdmin = 4938;
        /// <summary>
        /// 帐户操作报告超级管理员图像头部位置描述
        /// </summary>
        public const int Report_AccountOperations_imgSuperAdmin = 4939;
        /// <summary>
        /// Position names of accounts: super_admin, admin, and the rest (guest).
        /// </summary>
        public const int super_admin = Report_AccountOperations_imgSuperAdmin;
        public const int admin = Report_AccountOperations_imgAdmin;
        public const int guest = Report_AccountOperations_imgOperator;
        /// <summary>
        ///  帐户操作报告图片头位置
        /// </summary>
        public const int Report_AccountOpertions_imgPosition = 4940;
        /// <summary>
        /// 帐户操作报告头位置
        /// </summary>
        public const int Report_AccountOperations_headPosition = 4940;
        #endregion

        /// <summary>
        /// 帐户操作报告标题
        /// </summary>
        public const int Report_AccountOperations_Title = 4941;
        /// <summary>
        /// 更改帐户上钥匙持有者用户名描述
        /// </summary>
        public const int Report_AccountOperations_ToolTipForU = 4943;
        /// <summary>
        /// 更改帐户的钥匙持有者事务处理描述
        /// </summary>
        public const int Report_AccountOperations_ToolTipForT = 4944;
        #endregion

        #region ListOfUserKeyAccessRights
        /// <summary>
        /// 查看报告整天
        /// </summary>
        public const int Report_UserKeyAccessRights_FullTime = 4950;
        /// <summary>
        /// 查看限时
        /// </summary>
        public const int Report_UserKeyAccessRights_TimeLimited = 4951;
        /// <summary>
        /// 用户权限报表头部
        /// </summary>
        public const int Report_UserKeyAccessRights_headDepart = 4952;
        /// <summary>
        /// 用户权限报表头锁头
        /// </summary>
        public const int Report_UserKeyAccessRights_headLockGroup = 4953;
        /// <summary>
        /// 用户权限报告头锁
        /// </summary>
        public const int Report_UserKeyAccessRights_headLock = 4954;
        /// <summary>
        /// 用户权限报告AC头类型
        /// </summary>
        public const int Report_UserKeyAccessRights_headACType = 4955;
        /// <summary>
        /// 用户权限报表可续订头
        /// </summary>
        public const int Report_UserKeyAccessRights_headRenewable = 4956;
        /// <summary>
        /// 用户权限报告头健全的日期
        /// </summary>
        public const int Report_UserKeyAccessRights_headACDate = 4957;
        /// <summary>
        /// 用户权限报表头每日时间段
        /// </summary>
        public const int Report_UserKeyAccessRights_headDailySlots = 4958;
        /// <summary>
        /// 用户权限报表头规格
        /// </summary>
        public const int Report_UserKeyAccessRights_headSpecifications = 4959;
        /// <summary>
        /// 用户权限报表AC型
        /// </summary>
        public const int Report_UserKeyAccessRights_AccessRightType = 4960;
        /// <summary>
        /// 用户权限报表钥匙组
        /// </summary>
        public const int Report_UserKeyAccessRights_keyGroup = 4961;
        #endregion

        #region ListOfUsers
        /// <summary>
        /// 所有用户键
        /// </summary>
        public const int Report_ListOfUserActions_ReportTitle = 4401;
        /// <summary>
        /// 操作者名称列
        /// </summary>
        public const int Report_ListOfUserActions_headName = 4402;
        /// <summary>
        /// 钥匙序列号
        /// </summary>
        public const int Report_ListOfUserActions_headSerialNumber = 4403;
        /// <summary>
        /// 分区名称
        /// </summary>
        public const int Report_ListOfUserActions_headDepartment = 4404;
        /// <summary>
        /// 钥匙持有者
        /// </summary>
        public const int Report_ListOfUserActions_headGroup = 4405;
        /// <summary>
        /// 描述
        /// </summary>
        public const int Report_ListOfUserActions_headDescription = 4406;
        /// <summary>
        /// 电子邮件
        /// </summary>
        public const int Report_ListOfUserActions_headEmail = 4407;
        /// <summary>
        /// 电话号码
        /// </summary>
        public const int Report_ListOfUserActions_headTelephone = 4408;
        /// <summary>
        /// 报告部门名称
        /// </summary>
        public const int Report_ListOfUserActions_departmentNameTitle = 4409;

        /// <summary>
        /// 操作时间
        /// </summary>
        public const int Report_ListOfUserActions_ActionTime = 4962;
        #endregion
        #endregion

        /// <summary>
        /// 部门的级别应该由9 -98，目前装置级=X，也就是，YX99
        /// 对于工厂一级=工厂的第一循环计数比机省装级，别，类似内环计数一个工厂
        /// 这个工厂是1级，level = 101级，2级，201，以此类推
        /// </summary>
        public const int Department_Incorrect_Level=8000;

        /// <summary>
        /// Get AssetType Fail
        /// </summary>
        public const int Get_AssetType_Fail = 100010;
        /// <summary>
        /// Update AssetType Fail
        /// </summary>
        public const int Update_AssetType_Fail = 100011;

        /// <summary>
        /// AssetType Number Must Be Greater Then Zero
        /// </summary>
        public const int AssetTypeNumber_Must_MoreThan_Zero = 100012;

        /// <summary>
        /// A value in the 100000 range. It has no doc comment; the text comes only from the
        /// resource entry "100020".
        /// </summary>
        public const int LockGroup_SiteId_Is_Same_With_Exist = 100020;

        /// <summary>
        /// 锁的ID已经有重复列
        /// </summary>
        public const int Lock_ID_Is_Same_With_Exist = 100022;

        /// <summary>
        ///获取系统设置失败
        /// </summary>
        public const int Get_SysSettings_Fail = 1000220;

        /// <summary>
        ///获得位置锁失败
        /// </summary>
        public const int Get_Site_Access_Log_Fail=1000221;
        /// <summary>
        ///用户日志锁失败
        /// </summary>
        public const int Get_Detailed_UserAccess_Log_Fail = 1000222;
        /// <summary>
        ///得到供应商失败
        /// </summary>
        public const int Get_Vendor_Fail=1000223;
        /// <summary>
        ///更新系统设置失败
        /// </summary>
        public const int Update_SysSettings_Fail = 1000224;
        /// <summary>
        /// 锁定比失败
        /// </summary>
        public const int Get_Locks_In_Sites_Fail = 1000225;

        /// <summary>
        ///角色得到失败
        /// </summary>
        public const int Get_Role_Fail = 1000020;
        /// <summary>
        ///创建角色失败
        /// </summary>
        public const int Create_Role_Fail = 1000021;
        /// <summary>
        ///更新角色失败
        /// </summary>
        public const int Update_Role_Fail = 1000022;
        /// <summary>
        ///删除角色失败
        /// </summary>
        public const int Delete_Role_Fail = 1000023;
        /// <summary>
        ///检查角色名失败
        /// </summary>
        public const int Check_RoleName_Fail = 1000024;
        /// <summary>
        ///检查角色用完失败
        /// </summary>
        public const int Check_RoleUse_Fail = 1000025;

        /// <summary>
        /// 菜单得到失败
        /// </summary>
        public const int Get_Menu_Fail = 1000026;
        /// <summary>
        ///权限得到失败
        /// </summary>
        public const int Get_Permission_Fail = 1000027;
        /// <summary>
        ///得到用户方向失败
        /// </summary>
        public const int Get_Direction_Fail = 1000028;
        /// <summary>
        /// 检查钥匙持有者电话失败
        /// </summary>
        public const int Check_KeyUserPhone_Fail = 1000029;
        /// <summary>
        ///锁组站点ID包含非法字符
        /// </summary>
        public const int LockGroup_SiteId_InvalidCharacters = 1000232;
        /// <summary>
        ///锁组站点名称不能为空
        /// </summary>
        public const int LockGroup_SiteName_Empty = 1000233;

        /// <summary>
        /// 初始化锁失败
        /// </summary>
        public const int SetLockInitFailed_Fail = 1000233;
    }
}
