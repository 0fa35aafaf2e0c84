/*
 * Hosts one shared WCF service instance that passes key, transkey and lock requests to another
 * party and blocks until that party signals it is done. Each request method stores its input in a
 * shared field (exposed as Key, NewTransKey or NewLocks) and records the Operation. It then waits
 * on a ManualResetEvent. The completing side reads those properties, sets OperationResult or
 * CreateUserKeyResult, and sets the matching event exposed by an EventProcess property. The result
 * must be written before the event is set, because each request method reads it as soon as its
 * wait ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Net.NetworkInformation;

using Dormenia.Communication;
using Dormenia.Common;
using Dormenia.Common.Entities;
using Dormenia.Common.Enums;
using usbGenericHidCommunications;

namespace MineRia
{
    [ServiceContract(CallbackContract = typeof(IOperationCallback))]
    public interface IMineRia
    {
        [OperationContract]
        bool QueryStatus();

        [OperationContract]
        KeyInformation QueryKeyInfo();

        [OperationContract]
        KeyInformation QueryKeyInfoForNewLocks();

        [OperationContract]
        EnumCreateUserKeyResult CreateUserKey(UserKey userKey);

        [OperationContract]
        bool UpdateUserKey(UserKey userKey);

        [OperationContract]
        bool CreateTranskey(TransKey transKey);

        [OperationContract(IsOneWay = true)]
        void CreateLocksStep1(List<Lock> newLocks);
    }

    /// <summary>
    /// A single instance means all callers share these fields. Under Reentrant concurrency, calls
    /// run one at a time except during outgoing calls. So a request blocked in WaitOne keeps other
    /// calls on this contract queued.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, UseSynchronizationContext = false, ConcurrencyMode = ConcurrencyMode.Reentrant)]
    public class MineRia : IMineRia, IOperationCallback
    {
        public enum OperationType
        {
            None = 0,
            CreateNewKey = 1,
            UpdateKey = 2,
            DeleteKey = 3,
            CreateTransKey = 4,
            CreateLock = 5
        }

        /// <summary>
        /// Each event starts unsignaled and is set from outside when the matching request
        /// completes. The request methods Reset it before waiting so an old signal does not end the
        /// wait.
        /// </summary>
        ManualResetEvent eventProcessCreateUserKey;
        ManualResetEvent eventProcessCreateTransKey;
        ManualResetEvent eventProcessCreateLocksStep1;
        ManualResetEvent eventProcessUpdateUserKey;

        private EnumCreateUserKeyResult createUserKeyResult;
        KeyInformation keyInfo;
        bool operationResult = false;
        UserKey key = null;
        TransKey transKey = null;
        List<Lock> locks = null;
        /// <summary>
        /// Cleared by CreateLocksStep1 after each lock run; otherwise it is only reached through
        /// CreatedLocks.
        /// </summary>
        List<byte[]> createdLocks = new List<byte[]>();
        /// <summary>
        /// Starts true and is changed only through IsReady. While it is false, the create and
        /// update requests return failure at once without waiting.
        /// </summary>
        bool isReady = true;
        IOperationCallback operationCallBack = null;

        /// <summary>
        /// Read by the completing side through Operation. CreateTranskey leaves it unchanged.
        /// </summary>
        OperationType operation = OperationType.None;

        public EnumCreateUserKeyResult CreateUserKeyResult
        {
            get { return createUserKeyResult; }
            set { createUserKeyResult = value; }
        }

        public KeyInformation KeyInfo
        {
            get { return keyInfo; }
            set { keyInfo = value; }
        }

        public List<byte[]> CreatedLocks
        {
            get { return createdLocks; }
            set { createdLocks = value; }
        }

        public IOperationCallback OperationCallBack
        {
            get { return operationCallBack; }
        }

        public OperationType Operation
        {
            get { return operation; }
        }

        public bool IsReady
        {
            set { isReady = value; }
        }

        public ManualResetEvent EventProcessCreateUserkey
        {
            get { return eventProcessCreateUserKey; }
        }

        public ManualResetEvent EventProcessUpdateUserkey
        {
            get { return eventProcessUpdateUserKey; }
        }

        public ManualResetEvent EventProcessCreateTransKey
        {
            get { return eventProcessCreateTransKey; }
        }

        public ManualResetEvent EventProcessCreateLocksStep1
        {
            get { return eventProcessCreateLocksStep1; }
        }

        public bool OperationResult
        {
            set { operationResult = value; }
        }

        public UserKey Key
        {
            get { return key; }
        }

        public TransKey NewTransKey
        {
            get { return transKey; }
        }

        public List<Lock> NewLocks
        {
            get { return locks; }
        }

        public MineRia()
        {
            eventProcessCreateUserKey = new ManualResetEvent(false);
            eventProcessUpdateUserKey = new ManualResetEvent(false);
            eventProcessCreateTransKey = new ManualResetEvent(false);
            eventProcessCreateLocksStep1 = new ManualResetEvent(false);
            keyInfo = new KeyInformation();

            keyInfo.CleanKeySysName();
        }

        ~MineRia()
        {
        }

        public bool QueryStatus()
        {
            return isReady;
        }

        public KeyInformation QueryKeyInfo()
        {
            return keyInfo;
        }

        public KeyInformation QueryKeyInfoForNewLocks()
        {
            // Reading key info here also marks a lock creation as pending, ahead of
            // CreateLocksStep1.
            operation = OperationType.CreateLock;

            return keyInfo;
        }

        public EnumCreateUserKeyResult CreateUserKey(UserKey uKey)
        {
            eventProcessCreateUserKey.Reset();
            key = uKey;
            operation = OperationType.CreateNewKey;

            // Preset to Failed, so a wait that times out with no reported result returns Failed.
            createUserKeyResult = EnumCreateUserKeyResult.Failed;

            if (isReady == false)
            {
                key = null;
                return createUserKeyResult;
            }

            // The wait grows by one second per access right, so 5 rights give 65000 ms. WaitOne
            // returns after the timeout even if the event was never set, and its return value is
            // not checked.
            if (uKey.AccessRightList != null)
                eventProcessCreateUserKey.WaitOne(60000 + uKey.AccessRightList.Count * 1000);
            else
                eventProcessCreateUserKey.WaitOne(60000);

            // Nulling key after the wait means Key no longer exposes this request.
            key = null;

            return createUserKeyResult;
        }

        public bool CreateTranskey(TransKey tKey)
        {
            eventProcessCreateTransKey.Reset();
            transKey = tKey;
            // Preset to false, so a timeout with no reported result returns false.
            operationResult = false;

            if (isReady == false)
            {
                transKey = null;
                return operationResult;
            }

            eventProcessCreateTransKey.WaitOne(60000);
            transKey = null;
            return operationResult;
        }

        /// <summary>
        /// CreateLocksStep1 for server to serve on different creating lock operations
        /// 
        /// </summary>
        public void CreateLocksStep1(List<Lock> newLocks)
        {
            // Stored so the channel stays reachable through OperationCallBack after this call.
            operationCallBack = OperationContext.Current.GetCallbackChannel<IOperationCallback>();

            // The client always receives ReadyForInitialization first, even when ServerIsNotReady
            // follows.
            operationCallBack.OnCallbackReturn(new CreateLocksResult(null, EnumCreateLockStatus.ReadyForInitialization));
            operationResult = false;

            if (isReady == false)
            {
                operationCallBack.OnCallbackReturn(new CreateLocksResult(null, EnumCreateLockStatus.ServerIsNotReady));
                return;
            }

            eventProcessCreateLocksStep1.Reset();

            locks = newLocks;

            // There is no timeout, so this call stays blocked until the event is set. The
            // operation is one-way, so the client is not held, and progress reaches it only
            // through the callback.
            eventProcessCreateLocksStep1.WaitOne();
            eventProcessCreateLocksStep1.Reset();

            // After the run, the created locks and the pending operation are cleared. locks stays
            // visible through NewLocks only if operationResult was set to true.
            createdLocks.Clear();
            operation = OperationType.None;

            if (operationResult == false)
                locks = null;
        }

        /// <summary>
        /// UpdateUserKey for server to serve on different update key operations
        /// 
        /// </summary>
        public bool UpdateUserKey(UserKey userKey)
        {
            eventProcessUpdateUserKey.Reset();
            key = userKey;
            operation = OperationType.UpdateKey;

            operationResult = false;

            if (isReady == false)
            {
                key = null;
                return operationResult;
            }

            // A null list counts as zero rights, so the wait is never shorter than 60000 ms.
            int num = userKey.AccessRightList == null ? 0 : userKey.AccessRightList.Count;

            eventProcessUpdateUserKey.WaitOne(60000 + num * 1000);
            key = null;

            return operationResult;
        }

        /// <summary>
        /// Empty: the class implements the callback contract but does nothing with results sent to
        /// it.
        /// </summary>
        public void OnCallbackReturn(CreateLocksResult createLocksResult)
        {
        }
    }
}
