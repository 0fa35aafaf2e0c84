using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Dormenia.Common;
using Dormenia.Common.Entities;
using Dormenia.Common.Enums;
using Dormenia.Communication.Protocol;

namespace Dormenia.Communication
{
    /// <summary>
    /// EncoderManager as the encoder's workflow calls it: with the protocol's structures, which it
    /// turns into the key types, rows and XML texts EncoderManager takes (the logs and events through
    /// LogEventUtil). What takes the same arguments is EncoderManager's own method.
    /// </summary>
    public class CommandDBEnginee : EncoderManager
    {
        /// <summary>
        /// The system password of the logged-in client.
        /// </summary>
        public byte[] GetSystemPasswordNew()
        {
            return GetSystemPasswordNew(Login.ClientId);
        }

        /// <summary>
        /// Looks the key up by the type and id it gave in the key handshake.
        /// </summary>
        public KeyInformation GetKeyDetailInfo(HandShakeWithKeyContentStructure1 keyContent)
        {
            return GetKeyDetailInfo(((EnumKeyType)keyContent.KeyType).ToString(), keyContent.KeyID);
        }

        public new List<AccessRight> GetKeyUpdatedAccessRights(byte[] keySysName)
        {
            return base.GetKeyUpdatedAccessRights(keySysName).Values.ToList();
        }

        public new List<AccessRight> GetKeyRenewAccessRights(byte[] keySysName)
        {
            return base.GetKeyRenewAccessRights(keySysName).Values.ToList();
        }

        public List<LockStructure> GetPendingDeleteLocks()
        {
            List<LockStructure> locks = new List<LockStructure>();
            foreach (Dormenia.Common.Entities.Lock pendingLock in GetPendingDeleteLocks(0))
            {
                LockStructure lockStructure = new LockStructure();
                lockStructure.Initialize(pendingLock.SystemName, pendingLock.SystemCode, pendingLock.LockGroupSystemName, pendingLock.LockGroupSystemCode);
                locks.Add(lockStructure);
            }
            return locks;
        }

        /// <summary>
        /// One structure per lock, with up to 100 of its blacklisted keys.
        /// </summary>
        public new List<BlackListStructure> GetBlackListLocks()
        {
            List<BlackListStructure> blackLists = new List<BlackListStructure>();
            foreach (BlackLock blackLock in base.GetBlackListLocks().Values)
            {
                BlackListStructure blackList = new BlackListStructure();
                blackList.Initialize(blackLock.LockSysName,
                    blackLock.KeySysNameList.Take(100).SelectMany(k => ProtocolHelper.PadZeroRight(k, 5)).ToArray());
                blackLists.Add(blackList);
            }
            return blackLists;
        }

        /// <summary>
        /// The key names go to the database as their hex texts, separated by commas.
        /// </summary>
        public void UpdateBlackListAfterSendToTransKey(byte[] keySysNameList, byte[] lockSysName, int stationID, int programmerID, byte[] transKeySysName)
        {
            List<string> keySysNames = new List<string>();
            for (int i = 0; i + 5 <= keySysNameList.Length; i += 5)
            {
                byte[] keySysName = keySysNameList.Skip(i).Take(5).ToArray();
                if (keySysName.Any(b => b != 0x00))
                    keySysNames.Add(StringUtil.byteArrayToHexString(keySysName));
            }
            UpdateBlackListAfterSendToTransKey(string.Join(",", keySysNames), lockSysName, stationID, programmerID, transKeySysName);
        }

        public void UpdateKeyBatteryStatusAndVersion(EnumKeyType keyType, byte[] keySysName, EnumKeyBatteryStatus batteryStatus, KeyVersionStructure keyVersion)
        {
            UpdateKeyBatteryStatusAndVersion(keyType.ToString(), keySysName, (byte)batteryStatus,
                Encoding.ASCII.GetString(keyVersion.Version).TrimEnd('\0'));
        }

        public bool IsPendingDeleteKey(EnumKeyType keyType, byte[] keySysName)
        {
            return IsPendingDeleteKey(keyType.ToString(), keySysName);
        }

        public void UpdateKeyLastSeen(EnumKeyType keyType, byte[] keySysName)
        {
            UpdateKeyLastSeen(keyType.ToString(), keySysName);
        }

        public void UpdateKeyStatusAfterDelete(EnumKeyType keyType, byte[] keySysName, int stationID, int programmerID)
        {
            UpdateKeyStatusAfterDelete(keyType.ToString(), keySysName, stationID, programmerID);
        }

        public void UpdateTransferKeyEvents(byte[] keySysName, int stationId, int programmerId, List<LockEventStructure> events)
        {
            UpdateEvents(keySysName, stationId, programmerId, LogEventUtil.ConvertTransferKeyEvents(LogEventUtil.GetValidTransferKeyEvents(events)));
        }

        public void UpdateTransferKeyLogs(byte[] keySysName, Dictionary<byte[], List<LockLogStructure>> lockLogs)
        {
            UpdateTransferKeyLogs(keySysName, 1, 1, LogEventUtil.ConvertLockLogsToXml(LogEventUtil.GetValidLockLogs(lockLogs)));
        }

        public void UpdateUserKeyAccessLogs(byte[] keySysName, int stationId, int programmerId, List<UserKeyLogStructure> logs)
        {
            UpdateUserKeyAccessLogs(keySysName, stationId, (long)programmerId, LogEventUtil.ConvertUserKeyLogsToXml(LogEventUtil.GetValidUserKeyLogs(logs)));
        }

        public void UpdateUserKeyAfterInitSent(byte[] keySysName)
        {
            UpdateUserKeyAfterInitSent(keySysName, 1, 1);
        }

        public void UpdateTransferKeyAfterInitSent(byte[] keySysName)
        {
            UpdateTransferKeyAfterInitSent(keySysName, 1, 1);
        }

        public void UpdateUserKeyAfterAccessRightSent(int accessRightId)
        {
            UpdateUserKeyAfterAccessRightSent(accessRightId, 1, 1);
        }

        public void UpdateUKeyAfterDeletedAR(int accessRightId)
        {
            UpdateUKeyAfterDeletedAR(accessRightId, 1, 1);
        }
    }
}
