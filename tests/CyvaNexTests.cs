using System;
using System.Collections.Generic;
using System.Linq;
using CyvaNex.BusinessHandlers.Entities;
using CyvaNex.BusinessHandlers.Enumerators;
using CyvaNex.BusinessHandlers.Managers;
using Xunit;

namespace BackEnd.Tests
{
    public class CyvaNexTests
    {
        static readonly byte[] SysName = { 0x11, 0x22, 0x33, 0x44 };
        static readonly byte[] SysCode = { 0x55, 0x66, 0x77, 0x88, 0x99, 0xAA };

        [Fact]
        public void CodeEngineGivesTheSameKeypadCodeForTheSameWindowOnly()
        {
            var slot = new DateTime(2024, 3, 7, 10, 37, 0);
            string code = CgsCodeMgr.GetReales2CgsCode(slot, SysName, SysCode, EnumCodeType._8H, 6);

            Assert.Equal(code, CgsCodeMgr.GetReales2CgsCode(slot, SysName, SysCode, EnumCodeType._8H, 6));
            Assert.Matches("^[1-6]{6}$", code);
            Assert.Matches("^[1-6]{4}$", CgsCodeMgr.GetReales1CgsCode(slot, SysCode, EnumCodeType._5M));
            Assert.NotEqual(code, CgsCodeMgr.GetReales2CgsCode(slot.AddMinutes(5), SysName, SysCode, EnumCodeType._8H, 6));
            Assert.NotEqual(code, CgsCodeMgr.GetReales2CgsCode(slot, SysName, SysCode, EnumCodeType._10H, 6));
        }

        [Fact]
        public void CodeEngineSignsAMissingSystemCodeWithMinus10086()
        {
            Assert.Equal("-10086", CgsCodeMgr.GetReales2CgsCode(DateTime.Now, SysName, null, EnumCodeType._10M, 4));
        }

        [Fact]
        public void PlusCodesHoldUntilTheEndOfTheirWindow()
        {
            var locks = new List<LockIdentity>
            {
                new LockIdentity { LockId = 1, AssetTypeName = "Front Gate", SystemName = SysName, SystemCode = SysCode },
                new LockIdentity { LockId = 2, AssetTypeName = "Cabinet", SystemName = SysCode, SystemCode = SysName },
            };
            CGSCodeInfo info = CgsCodeMgr.GetReales3CgsCodeAndLeftTimeForApp(7, "S1", "O", locks, "English", EnumCodeType._10M);

            Assert.Equal(2, info.CodeCollection.Count);
            Assert.All(info.CodeCollection, pair => Assert.Matches("^[1-6]{10}$", pair.CGSCode));
            Assert.Equal(info.CodeCollection[0].CGSCode, info.CGSCode);
            // A 10-minute code belongs to a 5-minute window and is shown valid to its end.
            DateTime start = DateTime.Parse(info.StartTime), end = DateTime.Parse(info.EndTime);
            Assert.Equal(0, end.Minute % 5);
            Assert.Equal(0, end.Second);
            Assert.InRange(end - start, TimeSpan.FromSeconds(1), TimeSpan.FromMinutes(5));
            Assert.InRange(TimeSpan.Parse(info.RemainingTime), end - start - TimeSpan.FromSeconds(1), end - start);
            Assert.Contains("'" + info.CGSCode.Insert(5, " ") + "'(Front Gate)", info.Description);
        }
    }
}
