using System;
using System.Collections.Generic;
using Dormenia.Common;
using Dormenia.Common.Enums;

namespace Dormenia.Communication.Protocol
{
    /// <summary>
    /// A key's identity as it is written to the key: its system name (5 bytes) and its password, the
    /// system code (16 bytes).
    /// </summary>
    public struct KeyStructure
    {
        public byte[] KeySysName;
        public byte[] KeyPassword;

        public KeyStructure(byte[] keySysName, byte[] keyPassword)
        {
            KeySysName = keySysName;
            KeyPassword = keyPassword;
        }
    }

    /// <summary>
    /// A user key with the access rights to write to it, each kind keyed by the access right's id.
    /// </summary>
    public struct UserKeyStructure
    {
        public KeyStructure Key;
        public Dictionary<int, TemporaryAccessRightContentStructure> TemporaryRights;
        public Dictionary<int, PermanentAccessRightContentStructure> PermanentRights;
        public Dictionary<int, WeeklyAccessRightContentStructure> WeeklyRights;

        public void Init()
        {
            Key = new KeyStructure(new byte[5], new byte[16]);
            TemporaryRights = new Dictionary<int, TemporaryAccessRightContentStructure>();
            PermanentRights = new Dictionary<int, PermanentAccessRightContentStructure>();
            WeeklyRights = new Dictionary<int, WeeklyAccessRightContentStructure>();
        }

        public bool HasAccessRight
        {
            get { return TemporaryRights.Count + PermanentRights.Count + WeeklyRights.Count > 0; }
        }
    }
}
