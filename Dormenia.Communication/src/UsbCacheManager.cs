/*
 * Collects USB download packages for three data kinds until a dump is complete, then hands back
 * the joined bytes. Each kind keeps parts keyed 1, 2, 3…, and each part maps package numbers to
 * bytes. A caller opens a part with AddCache, feeds packages into the newest part with
 * AddCurrentPackage, asks IsFullCache for the merged bytes and resets with ClearCurrentCache. All
 * state is static, so every caller in the process shares the same three collections.
 */
#define DEBUG
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Dormenia.Common;

namespace Dormenia.Communication
{
    //this class is to return all data back to user level when complete the download, purpose is to cache the received source
    //before combination. and add new os later
    public static class UsbCacheManager
    {
        public enum EnumCacheType
        {
            UserKeyLogCache = 0x00,
            LockLogCache = 0x01,
            EventCache = 0x02
        }

        /// <summary>
        /// Packages numbered below these limits are kept whole, and one at or above its limit is
        /// truncated as the last package. A complete cache holds one more package than its limit:
        /// 161, 180 and 251.
        /// </summary>
        private static int totalUserKeyLogCount = 160;// maximum 1000 log
        private static int totalLockLogCount = 179;// maximum 1000 log
        private static int totalTKEventCount = 250; //the total count is till now 251

        /// <summary>
        /// The outer key is the part number from AddCache and the inner key the package number.
        /// SortedList keeps both ascending, which IsFullCache relies on to join packages in
        /// sequence.
        /// </summary>
        static SortedList<int, SortedList<int, byte[]>> userKeyLogCacheCollection = new SortedList<int, SortedList<int, byte[]>>();
        static SortedList<int, SortedList<int, byte[]>> lockLogCacheCollection = new SortedList<int, SortedList<int, byte[]>>();
        static SortedList<int, SortedList<int, byte[]>> tkEventCacheCollection = new SortedList<int, SortedList<int, byte[]>>();

        /// <summary>
        /// Opens a new empty part that becomes current, because the Current properties return the
        /// highest key. Keys are Count + 1, so numbering restarts at 1 after ClearCurrentCache. The
        /// returned list is the object stored in the collection, so adding to it fills the cache
        /// directly.
        /// </summary>
        public static SortedList<int, byte[]> AddCache(EnumCacheType cacheType)
        {
            SortedList<int, byte[]> rtn = new SortedList<int, byte[]>();
            int current = 0;
            switch (cacheType)
            {
                case EnumCacheType.UserKeyLogCache:
                    current = userKeyLogCacheCollection.Count + 1;
                    userKeyLogCacheCollection.Add(current, rtn);                 
                    break;
                case EnumCacheType.LockLogCache:
                    current = lockLogCacheCollection.Count + 1;
                    lockLogCacheCollection.Add(current, rtn);
                    break;
                case EnumCacheType.EventCache:
                    current = tkEventCacheCollection.Count + 1;
                    tkEventCacheCollection.Add(current, rtn);
                    break;
            }

        return rtn;
        }

        /// <summary>
        /// Stores a package in the newest part of the chosen kind; with no part open, the package
        /// is dropped without error. SortedList.Add throws if that package number is already in the
        /// part.
        /// </summary>
        public static void AddCurrentPackage(EnumCacheType cacheType, int packNo, byte[] content)
        {
            if (cacheType == EnumCacheType.UserKeyLogCache)
            {
                if (CurrentUserKeyLogCache != null)
                {
                    // Example: packNo 159 is stored whole, while packNo 160 keeps only its first
                    // 48 bytes; content shorter than 48 bytes makes Array.Copy throw.
                    if (packNo < totalUserKeyLogCount)
                        CurrentUserKeyLogCache.Add(packNo, content);
                    else//temporaly treat the last package like this
                    {
                        byte[] lastPartContent = new byte[48];
                        Array.Copy(content, 0, lastPartContent, 0, 48);
                        CurrentUserKeyLogCache.Add(packNo, lastPartContent);
                    }
                }
            }
            else if (cacheType == EnumCacheType.LockLogCache)
            {
                if (CurrentLockLogCache != null)
                {
                    if (packNo < totalLockLogCount)
                        CurrentLockLogCache.Add(packNo, content);
                    else//temporaly treat the last package like this
                    {
                        // From packNo 179 on, only the first 8 bytes are kept.
                        byte[] lastPartContent = new byte[8];
                        Array.Copy(content, 0, lastPartContent, 0, 8);
                        CurrentLockLogCache.Add(packNo, lastPartContent);
                    }
                }
            }
            else if (cacheType == EnumCacheType.EventCache)
            {
                if (CurrentEventCache != null)
                {
                    if (packNo < totalTKEventCount)
                        CurrentEventCache.Add(packNo, content);
                    else//temporaly treat the last package like this
                    {
                        // From packNo 250 on, only the first 16 bytes are kept.
                        byte[] lastPartContent = new byte[16];
                        Array.Copy(content, 0, lastPartContent, 0, 16);
                        CurrentEventCache.Add(packNo, lastPartContent);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the part with the highest key, from the latest AddCache call. It is null before
        /// any part exists and after a clear.
        /// </summary>
        public static SortedList<int, byte[]> CurrentUserKeyLogCache
        {
            get
            {
                SortedList<int, byte[]> current = null;

                if (userKeyLogCacheCollection.Count > 0)
                    current = userKeyLogCacheCollection.Last().Value;

                return current;
            }
        }

        public static SortedList<int, byte[]> CurrentLockLogCache
        {
            get
            {
                SortedList<int, byte[]> current = null;

                if (lockLogCacheCollection.Count > 0)
                    current = lockLogCacheCollection.Last().Value;

                return current;
            }
        }

        public static SortedList<int, byte[]> CurrentEventCache
        {
            get
            {
                SortedList<int, byte[]> current = null;

                if (tkEventCacheCollection.Count > 0)
                    current = tkEventCacheCollection.Last().Value;

                return current;
            }
        }

        /// <summary>
        /// Merges all parts and, only when the distinct package count equals the expected total,
        /// concatenates them in package number order. It checks the count, not the numbers
        /// themselves. When the result is false, bytes is left unchanged; with no parts at all the
        /// method returns false.
        /// </summary>
        public static bool IsFullCache(EnumCacheType cacheType, ref byte[] bytes)
        {
            bool rtn = false;

            SortedList<int, byte[]> tempCache = CombineCache(cacheType);        

            if (tempCache == null)
                return rtn;

            // Each count is one above totalUserKeyLogCount, totalLockLogCount or
            // totalTKEventCount, which includes the truncated last package.
            if ((cacheType == EnumCacheType.UserKeyLogCache && tempCache.Count == 161) ||
                (cacheType == EnumCacheType.LockLogCache && tempCache.Count == 180) ||
                (cacheType == EnumCacheType.EventCache && tempCache.Count == 251))
            {
                rtn = true;
            }

            if (rtn)
            {
                byte[] rtnBytes = new byte[0];
                foreach (KeyValuePair<int, byte[]> pair in tempCache)
                {
                    rtnBytes = rtnBytes.Concat(pair.Value).ToArray();
                }

                bytes = rtnBytes;
            }
                
            return rtn;
        }

        /// <summary>
        /// Joins every part of a kind into one list keyed by package number. Parts are walked in
        /// ascending order and the first copy of a package number wins, so a repeat in a later part
        /// does not replace it. Returns null when no part exists, but an empty list when the parts
        /// hold no packages.
        /// </summary>
        public static SortedList<int, byte[]> CombineCache(EnumCacheType cacheType)
        {
            SortedList<int, byte[]> combineCache = null;
            switch (cacheType)
            {
                case EnumCacheType.UserKeyLogCache:
                    if (userKeyLogCacheCollection.Count > 0)
                    {
                        combineCache = new SortedList<int, byte[]>();
                        foreach (KeyValuePair<int, SortedList<int, byte[]>> part in userKeyLogCacheCollection)
                        {
                            foreach (KeyValuePair<int, byte[]> cache in part.Value)
                            {
                                // Skipping a key that is already present avoids the exception
                                // SortedList.Add throws on a duplicate.
                                if (! combineCache.Keys.Contains(cache.Key))
                                {
                                    combineCache.Add(cache.Key, cache.Value);
                                }
                            }
                        }
                    }
                    break;
                case EnumCacheType.LockLogCache:
                    if (lockLogCacheCollection.Count > 0)
                    {
                        combineCache = new SortedList<int, byte[]>();
                        foreach (KeyValuePair<int, SortedList<int, byte[]>> part in lockLogCacheCollection)
                        {
                            foreach (KeyValuePair<int, byte[]> cache in part.Value)
                            {
                                if (!combineCache.Keys.Contains(cache.Key))
                                {
                                    combineCache.Add(cache.Key, cache.Value);
                                }
                            }
                        }
                    }
                    break;
                case EnumCacheType.EventCache:
                    if (tkEventCacheCollection.Count > 0)
                    {
                        combineCache = new SortedList<int, byte[]>();
                        foreach (KeyValuePair<int, SortedList<int, byte[]>> part in tkEventCacheCollection)
                        {
                            foreach (KeyValuePair<int, byte[]> cache in part.Value)
                            {
                                if (!combineCache.Keys.Contains(cache.Key))
                                {
                                    combineCache.Add(cache.Key, cache.Value);
                                }
                            }
                        }
                    }
                    break;
            }

            return combineCache;
        }

        /// <summary>
        /// Removes every part of the kind, not only the newest, so the Current properties return
        /// null and the next AddCache starts again at part 1.
        /// </summary>
        public static void ClearCurrentCache(EnumCacheType cacheType)
        {
            if (cacheType == EnumCacheType.UserKeyLogCache)
            {
                userKeyLogCacheCollection.Clear();
            }
            else if (cacheType == EnumCacheType.LockLogCache)
            {
                lockLogCacheCollection.Clear();
            }
            else if (cacheType == EnumCacheType.EventCache)
            {
                tkEventCacheCollection.Clear();
            }
        }

        /// <summary>
        /// Logs the newest part of a kind, one entry per package as the key, a colon and
        /// ProtocolHelper.ToHexString of the bytes, each followed by an empty line. A part must be
        /// open, because a null Current property makes the foreach throw NullReferenceException.
        /// </summary>
        public static void OutputCurrentCache(EnumCacheType cacheType)
        {
            StringBuilder content = new StringBuilder();            

            if (cacheType == EnumCacheType.UserKeyLogCache)
            {
                foreach (KeyValuePair<int, byte[]> part in CurrentUserKeyLogCache)
                {
                    KeyValuePair<int, byte[]> cache = part;
                    content.AppendLine(cache.Key + ":" + ProtocolHelper.ToHexString(cache.Value));
                    content.AppendLine(System.Environment.NewLine);
                }
            }
            else if (cacheType == EnumCacheType.LockLogCache)
            {
                foreach (KeyValuePair<int, byte[]> part in CurrentLockLogCache)
                {
                    KeyValuePair<int, byte[]> cache = part;
                    content.AppendLine(cache.Key + ":" + ProtocolHelper.ToHexString(cache.Value));
                    content.AppendLine(System.Environment.NewLine);
                }
            }
            else if (cacheType == EnumCacheType.EventCache)
            {
                foreach (KeyValuePair<int, byte[]> part in CurrentEventCache)
                {
                    KeyValuePair<int, byte[]> cache = part;
                    content.AppendLine(cache.Key + ":" + ProtocolHelper.ToHexString(cache.Value));
                    content.AppendLine(System.Environment.NewLine);
                }
            }

            Logger.WriteCommand(content.ToString());
        }   
    }
}
