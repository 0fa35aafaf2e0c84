using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Dormenia.Common;
using Dormenia.Common.Enums;
using Dormenia.Communication.Protocol;

namespace Dormenia.Communication
{
    /// <summary>
    /// Builds the frame of a command from its parameters. The encoder's own commands carry their data
    /// in clear inside the frame; a key command's first step carries the key's command code, and its
    /// later steps the data for the key, encrypted with R_XOR_K.
    /// </summary>
    public class CommandsFactory
    {
        public static byte[] GetCommand(EnumCommandsType cmdType, Dictionary<string, object> parameters)
        {
            byte cmd = (byte)cmdType;
            byte[] rXorK = new CommandParameterManager().R_XOR_K;
            byte[] pwdKey = parameters.ContainsKey("PwdKey") ? (byte[])parameters["PwdKey"] : null;
            switch (cmdType)
            {
                case EnumCommandsType.HandShakeWithEncoder1:
                    HandShakeWithEncoderStructure1 handShake1 = default(HandShakeWithEncoderStructure1);
                    handShake1.Initialize(cmd, (int)parameters["RandomNumber"]);
                    return StructArrayConvert.StructToBytes(handShake1);
                case EnumCommandsType.HandShakeWithEncoder2:
                    return Frame(cmd, parameters.ContainsKey("ProgId") ? (byte[])parameters["ProgId"] : new byte[0], null);
                case EnumCommandsType.HandShakeWithEncoder3:
                    HandShakeWithEncoderStructure3 handShake3 = default(HandShakeWithEncoderStructure3);
                    handShake3.Initialize(cmd, (byte[])parameters["NewAESKey"]);
                    return StructArrayConvert.StructToBytes(handShake3);
                case EnumCommandsType.HandShakeWithEncoder5:
                    return Frame(cmd, (byte[])parameters["SessionKey"], null);
                case EnumCommandsType.HandShakeWithEncoder6:
                    return Frame(cmd, new byte[0], null);
                case EnumCommandsType.SetEncoderLedStatus:
                    return Frame(cmd, new byte[] { (byte)parameters["isLedON"] }, null);

                // first steps: the key's command code
                case EnumCommandsType.HandShakeWithKey1: return KeyCommand(cmd, 0x48, rXorK);
                case EnumCommandsType.SetTemporaryAccessRight1: return KeyCommand(cmd, 0x41, rXorK);
                case EnumCommandsType.SetPermanentAccessRight1: return KeyCommand(cmd, 0x50, rXorK);
                case EnumCommandsType.SetWeeklyAccessRight1: return KeyCommand(cmd, 0x57, rXorK);
                case EnumCommandsType.DeleteAccessRight1: return KeyCommand(cmd, 0x44, rXorK);
                case EnumCommandsType.InitializeUserKey1: return KeyCommand(cmd, 0x49, rXorK);
                case EnumCommandsType.EraseUserKey: return KeyCommand(cmd, 0x45, rXorK);
                case EnumCommandsType.SetTimeToUserKey1: return KeyCommand(cmd, 0x54, rXorK);
                case EnumCommandsType.GetUserKeyBatteryStatus1: return KeyCommand(cmd, 0x42, rXorK);
                case EnumCommandsType.GetUserKeyVersion1: return KeyCommand(cmd, 0x56, rXorK);
                case EnumCommandsType.SetUserKeyDaylight1: return KeyCommand(cmd, 0x53, rXorK);
                case EnumCommandsType.InitializeTransferKey1: return TransferKeyCommand(cmd, "PI", rXorK);
                case EnumCommandsType.EraseTransferKey: return TransferKeyCommand(cmd, "PE", rXorK);
                case EnumCommandsType.GetTransferKeyVersion1: return TransferKeyCommand(cmd, "PR", rXorK);
                case EnumCommandsType.SetTimeToTransferKey1: return TransferKeyCommand(cmd, "PT", rXorK);
                case EnumCommandsType.GetTransferKeyBatteryStatus1: return TransferKeyCommand(cmd, "PB", rXorK);
                case EnumCommandsType.GetTransferKeyStatus1: return TransferKeyCommand(cmd, "PS", rXorK);
                case EnumCommandsType.WriteBlankLocksToTransferKey1: return TransferKeyCommand(cmd, "PW", rXorK);
                case EnumCommandsType.WriteBlackListToTransferKey1: return TransferKeyCommand(cmd, "PK", rXorK);
                case EnumCommandsType.DeleteLock1: return TransferKeyCommand(cmd, "PD", rXorK);

                // confirms
                case EnumCommandsType.HandShakeWithKey3:
                case EnumCommandsType.GetUserKeyBatteryStatus2:
                case EnumCommandsType.GetUserKeyVersion2:
                case EnumCommandsType.GetTransferKeyVersion2:
                case EnumCommandsType.GetTransferKeyBatteryStatus2:
                case EnumCommandsType.GetTransferKeyStatus2:
                case EnumCommandsType.GetUserKeyLogs2:
                case EnumCommandsType.GetLockLogs2:
                case EnumCommandsType.GetLockEvents2:
                    return Frame(cmd, (byte[])parameters["Confirm"], rXorK);

                // data for the key
                case EnumCommandsType.SetTemporaryAccessRight2:
                    return LongFrame(cmd, StructArrayConvert.StructToBytes(parameters["temporaryAR"]), pwdKey);
                case EnumCommandsType.SetPermanentAccessRight2:
                    return LongFrame(cmd, StructArrayConvert.StructToBytes(parameters["permanentAR"]), pwdKey);
                case EnumCommandsType.SetWeeklyAccessRight2:
                case EnumCommandsType.SetWeeklyAccessRight3:
                    // the 112 encrypted bytes go in two frames of 56
                    byte[] weekly = ((WeeklyAccessRightContentStructure)parameters["WeeklyAccessRight"]).GetEncryptedAccessRightBytes(pwdKey);
                    return LongFrame(cmd, weekly.Skip(cmdType == EnumCommandsType.SetWeeklyAccessRight2 ? 0 : 56).Take(56).ToArray(), null);
                case EnumCommandsType.DeleteAccessRight2:
                    return Frame(cmd, (byte[])parameters["Lock_LockGroup_ID"], pwdKey);
                case EnumCommandsType.InitializeUserKey2:
                    KeyStructure key = (KeyStructure)parameters["KeyInfo"];
                    return LongFrame(cmd, Combine(Fixed(key.KeySysName, 5), Fixed(key.KeyPassword, 16), Fixed(parameters["SysPassword"], 16)), pwdKey);
                case EnumCommandsType.SetTimeToUserKey2:
                case EnumCommandsType.SetTimeToTransferKey2:
                    return Frame(cmd, (byte[])parameters["DateTimeW"], pwdKey);
                case EnumCommandsType.SetUserKeyDaylight2:
                    return LongFrame(cmd, Combine((byte[])parameters["DSTT"], new byte[] { (byte)parameters["DST_ID"] }), pwdKey);
                case EnumCommandsType.InitializeTransferKey2:
                    return LongFrame(cmd, Combine(Fixed(parameters["SysName"], 5), Fixed(parameters["SysCode"], 16), Fixed(parameters["SysPassword"], 16),
                        new byte[] { (byte)parameters["Role"] }), pwdKey);
                case EnumCommandsType.WriteBlankLocksToTransferKey2:
                    return LongFrame(cmd, Combine(Fixed(parameters["LockSysName"], 3), Fixed(parameters["LockSysCode"], 16),
                        Fixed(parameters["LockGroupSysName"], 3), Fixed(parameters["LockGroupSysCode"], 16)), pwdKey);
                case EnumCommandsType.DeleteLock2:
                    return LongFrame(cmd, Combine(Fixed(parameters["LockSysName"], 3), Fixed(parameters["LockSysCode"], 16)), pwdKey);
                default:
                    throw new Exception(string.Format("Command:{0} has no frame.", cmdType.ToString()));
            }
        }

        private static byte[] Frame(byte cmd, byte[] content, byte[] key)
        {
            CommonCommand32BytesStructure frame = default(CommonCommand32BytesStructure);
            frame.Initialize(cmd, content, key != null, key);
            return StructArrayConvert.StructToBytes(frame);
        }

        private static byte[] LongFrame(byte cmd, byte[] data, byte[] key)
        {
            CommonCommand64BytesStructure frame = default(CommonCommand64BytesStructure);
            frame.Initialize(0, cmd, data, key != null, key);
            return StructArrayConvert.StructToBytes(frame);
        }

        private static byte[] KeyCommand(byte cmd, byte code, byte[] key)
        {
            ContentStructure content = default(ContentStructure);
            content.Initialize(code);
            return Frame(cmd, StructArrayConvert.StructToBytes(content), key);
        }

        private static byte[] TransferKeyCommand(byte cmd, string code, byte[] key)
        {
            TransferContentStructure content = default(TransferContentStructure);
            content.Initialize(Encoding.ASCII.GetBytes(code));
            return Frame(cmd, StructArrayConvert.StructToBytes(content), key);
        }

        private static byte[] Fixed(object bytes, int length)
        {
            return ProtocolHelper.PadZeroRight((byte[])bytes, length);
        }

        private static byte[] Combine(params byte[][] parts)
        {
            return parts.SelectMany(p => p).ToArray();
        }
    }
}
