using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Dormenia.Common.Entities
{
    /// <summary>
    /// A user key: its identity on the key (SystemName, SystemCode), the person it is issued to and its
    /// access rights. AccessRightList starts empty, so rights can be added to a new key at once.
    /// </summary>
    [DataContract]
    public class UserKey
    {
        int id;
        int userKeyID;
        int accountID;
        string sessionID;
        string nameLang1;
        string nameLang2;
        string descLang1;
        string descLang2;
        string locLang1;
        string locLang2;
        string userKeySerialNumber;
        string userKeyType;
        string keyTypeName;
        int userKeyGroupID;
        string keyGroupName;
        string keyGroupNameLang1;
        string keyGroupNameLang2;
        int departmentID;
        string departmentName;
        int oprArea;
        string operationAreaName;
        string vendorName;
        string assetTypeId;
        string firmVersion;
        byte[] systemName;
        byte[] systemCode;
        KeyUser keyUser;
        List<UserKeyToAssetType> userKeyAssetTypes;
        AccessRights accessRightList = new AccessRights();

        [DataMember]
        public int ID
        {
            get { return id; }
            set { id = value; }
        }
        [DataMember]
        public int UserKeyID
        {
            get { return userKeyID; }
            set { userKeyID = value; }
        }
        [DataMember]
        public int AccountID
        {
            get { return accountID; }
            set { accountID = value; }
        }
        [DataMember]
        public string SessionID
        {
            get { return sessionID; }
            set { sessionID = value; }
        }
        [DataMember]
        public string NameLang1
        {
            get { return nameLang1; }
            set { nameLang1 = value; }
        }
        [DataMember]
        public string NameLang2
        {
            get { return nameLang2; }
            set { nameLang2 = value; }
        }
        [DataMember]
        public string DescLang1
        {
            get { return descLang1; }
            set { descLang1 = value; }
        }
        [DataMember]
        public string DescLang2
        {
            get { return descLang2; }
            set { descLang2 = value; }
        }
        [DataMember]
        public string LocLang1
        {
            get { return locLang1; }
            set { locLang1 = value; }
        }
        [DataMember]
        public string LocLang2
        {
            get { return locLang2; }
            set { locLang2 = value; }
        }
        [DataMember]
        public string UserKeySerialNumber
        {
            get { return userKeySerialNumber; }
            set { userKeySerialNumber = value; }
        }
        [DataMember]
        public string UserKeyType
        {
            get { return userKeyType; }
            set { userKeyType = value; }
        }
        [DataMember]
        public string KeyTypeName
        {
            get { return keyTypeName; }
            set { keyTypeName = value; }
        }
        [DataMember]
        public int UserKeyGroupID
        {
            get { return userKeyGroupID; }
            set { userKeyGroupID = value; }
        }
        [DataMember]
        public string KeyGroupName
        {
            get { return keyGroupName; }
            set { keyGroupName = value; }
        }
        [DataMember]
        public string KeyGroupNameLang1
        {
            get { return keyGroupNameLang1; }
            set { keyGroupNameLang1 = value; }
        }
        [DataMember]
        public string KeyGroupNameLang2
        {
            get { return keyGroupNameLang2; }
            set { keyGroupNameLang2 = value; }
        }
        [DataMember]
        public int DepartmentID
        {
            get { return departmentID; }
            set { departmentID = value; }
        }
        [DataMember]
        public string DepartmentName
        {
            get { return departmentName; }
            set { departmentName = value; }
        }
        [DataMember]
        public int OprArea
        {
            get { return oprArea; }
            set { oprArea = value; }
        }
        [DataMember]
        public string OperationAreaName
        {
            get { return operationAreaName; }
            set { operationAreaName = value; }
        }
        [DataMember]
        public string VendorName
        {
            get { return vendorName; }
            set { vendorName = value; }
        }
        [DataMember]
        public string AssetTypeId
        {
            get { return assetTypeId; }
            set { assetTypeId = value; }
        }
        [DataMember]
        public string FirmVersion
        {
            get { return firmVersion; }
            set { firmVersion = value; }
        }
        [DataMember]
        public byte[] SystemName
        {
            get { return systemName; }
            set { systemName = value; }
        }
        [DataMember]
        public byte[] SystemCode
        {
            get { return systemCode; }
            set { systemCode = value; }
        }
        [DataMember]
        public KeyUser KeyUser
        {
            get { return keyUser; }
            set { keyUser = value; }
        }
        [DataMember]
        public List<UserKeyToAssetType> UserKeyAssetTypes
        {
            get { return userKeyAssetTypes; }
            set { userKeyAssetTypes = value; }
        }
        [DataMember]
        public AccessRights AccessRightList
        {
            get { return accessRightList; }
            set { accessRightList = value; }
        }
    }
}
