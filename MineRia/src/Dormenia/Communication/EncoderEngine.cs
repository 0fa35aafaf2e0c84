/*
 * Drives a USB key encoder from a background thread. It connects to the encoder, handshakes again
 * and again with whatever key is inserted, and runs a user-key or transfer-key workflow that moves
 * logs, clock, access rights and lock data between the key and the database. A hosted MineRia
 * service instance is the state shared between this thread and remote callers: the worker reads
 * its Operation, Key, NewTransKey and NewLocks fields, writes results back into it, and sets its
 * wait handles or invokes its callback so that waiting calls can return. The ACEncoderBridge
 * carries out each device command and raises send and receive events, which this class turns into
 * numbered, timed log lines. The thread blocks on a manual-reset event until ResumeEngine is
 * called, and it stops at its next loop check once OnExiting is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Dormenia.Communication.Protocol;
using Dormenia.Common.Enums;
using Dormenia.Common.Entities;
using Dormenia.Common;
using System.Threading;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using MineRia;

namespace Dormenia.Communication
{
    /// <summary>
    /// One instance owns one encoder bridge, one worker thread and one service host. The
    /// constructor builds all three but starts only the service host; Start and ResumeEngine are
    /// both needed before any key is processed.
    /// </summary>
    public class EncoderEngine
    {
        #region Events
        public delegate void MessageEventHandler(object sender, string msg);
        /// <summary>
        /// Raised by WriteLine and WriteBytes with the same text they send to the Logger. It runs
        /// synchronously on the calling thread, which for the workflows is the worker thread.
        /// </summary>
        public event MessageEventHandler OnProcessMessage;

        public delegate void StatusEventHandler(object sender, EnumEncoderStatus encoderStatus);
        /// <summary>
        /// Raised by SetStatus after the new value is stored. The values this class passes are
        /// Busy, Idle, Error and usbKeyIn.
        /// </summary>
        public event StatusEventHandler statusEvent;

        public delegate void KeyInfoEventHandler(object sender, KeyInformation keyInfo);
        /// <summary>
        /// Raised after each single key handshake that returns, whether it succeeded or not, with
        /// the bridge's current key information; the same object is also stored in the service
        /// instance's KeyInfo.
        /// </summary>
        public event KeyInfoEventHandler keyInfoEvent;

        public delegate void CloseStatusWindowHanlder();
        /// <summary>
        /// Raised with no arguments as a create-user-key, create-transfer-key or create-locks
        /// operation begins, before the encoder LED is set busy.
        /// </summary>
        public event CloseStatusWindowHanlder CloseStatusWindowEvent;
        #endregion

        #region Static Variable
        /// <summary>
        /// Counter used to prefix command log lines. Because it is static and private to this
        /// nested class, it is shared by every EncoderEngine and changed only through Plus.
        /// </summary>
        public class LineNum
        {
            private static int _num = 0;
            /// <summary>
            /// Pre-increments, so the first read returns 1; reading this property is what advances
            /// the counter.
            /// </summary>
            public static int Plus
            {
                get
                {
                    return ++_num;
                }
            }
            /// <summary>
            /// Reads the counter without changing it, so the error and end lines of a command reuse
            /// the number its start line took from Plus.
            /// </summary>
            public static int Num
            {
                get
                {
                    return _num;
                }
            }
        }

        /// <summary>
        /// Pauses in milliseconds used by the key loop in Run.
        /// </summary>
        public class WaitTime
        {
            /// <summary>
            /// Pause after each key cycle that got past the key handshake, before the next
            /// handshake.
            /// </summary>
            public const int KeyLoop = 4500;
            /// <summary>
            /// Pause used instead of KeyLoop when the key handshake fails.
            /// </summary>
            public const int KeyLoopNoKey = 3000;
        }
        #endregion

        #region Member variables
        /// <summary>
        /// Last value passed to SetStatus; only SetStatus writes it.
        /// </summary>
        private EnumEncoderStatus status = EnumEncoderStatus.Idle;
        /// <summary>
        /// Gate for the worker thread: created unsignaled, opened by ResumeEngine and closed by
        /// PauseEngine. Being manual-reset, once it is set it lets every WaitOne in Run pass until
        /// it is reset.
        /// </summary>
        private ManualResetEvent eventDoRun;
        /// <summary>
        /// Carries out every encoder and key command. Its CurrentKeyInfo describes the key from the
        /// latest handshake or Reset, and the workflows branch on it throughout.
        /// </summary>
        ACEncoderBridge encoderBridge;
        /// <summary>
        /// Background thread running Run, so it does not keep the process alive at exit.
        /// </summary>
        Thread encoderEngineThread;
        /// <summary>
        /// Start time of the latest command, or of construction, stored as ticks. The receive
        /// handler subtracts it from the current ticks to log elapsed time.
        /// </summary>
        private System.TimeSpan tStart;
        /// <summary>
        /// Host for serviceInstance; null when it was never created or after StopMineRia.
        /// </summary>
        private ServiceHost mineRia = null;
        /// <summary>
        /// Shared with remote callers: holds pending operations and their inputs, and receives
        /// results, handle signals and callbacks from the workflows.
        /// </summary>
        private MineRia.MineRia serviceInstance = null;
        CommandDBEnginee dbEnginee;
        usbReferenceDevice usbDevice;
        /// <summary>
        /// Exit request, read at the top of both loops in Run.
        /// </summary>
        private bool bExiting;
        /// <summary>
        /// Setting true stops Run at its next loop check. If the thread is blocked on eventDoRun,
        /// it returns only after the event is set.
        /// </summary>
        public bool OnExiting
        {
            get { return bExiting; }
            set { bExiting = value; }
        }
        #endregion
        /// <summary>        
        /// constructor for initializing the member variables of the class.
        /// </summary>
        /// <param name="theUsbDevice">The USB device of the encoder.</param>
        public EncoderEngine(usbReferenceDevice theUsbDevice)
        {
            OnExiting = false;
            this.usbDevice = theUsbDevice;
            encoderBridge = new ACEncoderBridge();
            encoderBridge.ReferenceUsbDevice = this.usbDevice;//give encoder bridge the theUsbDevice
            // Handlers are attached before the thread can start, so the first encoder handshake's
            // send and receive are already logged.
            encoderBridge.OnReceivedFromEncoder += new ACEncoderBridge.ResponseEventHandler(EncoderBridge_OnReceivedFromEncoder);
            encoderBridge.OnSendCommandToEncoder += new ACEncoderBridge.CommandEventHandler(EncoderBridge_OnSendCommandToEncoder);


            // The thread is created but not started here; Start launches it, and it then blocks on
            // eventDoRun until ResumeEngine.
            encoderEngineThread = new Thread(Run);
            encoderEngineThread.Name = "CommandEngine";
            encoderEngineThread.IsBackground = true;

            dbEnginee = new CommandDBEnginee();
            // Unsignaled, so even after Start the worker waits until ResumeEngine is called.
            eventDoRun = new ManualResetEvent(false);

            // A failed host start is only logged and construction still completes. In that case
            // tStart keeps its default value until the first command-start event sets it.
            bool bStartService = StartMineRia();
            if (!bStartService)
            {
                WriteLine("WCF server service failed to start. Please exit the application.");
            }
            else
            {
                // Seeds the timing baseline, so a response that arrives before any command-start
                // event is measured from construction.
                this.tStart = new TimeSpan(DateTime.Now.Ticks);//performance monitor
            }

        }

        #region Public methods
        /// <summary>
        /// Can be called only once; Thread.Start throws ThreadStateException on a second call.
        /// </summary>
        public void Start()
        {
            encoderEngineThread.Start();
        }

        /// <summary>
        /// Marks the service not ready and closes the gate. The worker completes the cycle it is in
        /// and blocks at the next eventDoRun.WaitOne in Run.
        /// </summary>
        public void PauseEngine()
        {
            serviceInstance.IsReady = false;
            eventDoRun.Reset();
        }

        /// <summary>
        /// Marks the service ready, then releases every WaitOne in Run until the next pause.
        /// </summary>
        public void ResumeEngine()
        {
            serviceInstance.IsReady = true;
            eventDoRun.Set();
        }

        /// <summary>
        /// Flag guarded by lkObj, so reads from another thread see the worker's latest write. The
        /// workflows clear it for create-key, create-transfer-key and create-lock operations and
        /// set it for ordinary key processing.
        /// </summary>
        private bool bAllowBubbleMsg = false;
        private object lkObj = new object();
        public bool AllowBubbleMsg
        {
            get
            {
                bool bResult = false;
                lock (lkObj)
                {
                    bResult = this.bAllowBubbleMsg;
                }
                return bResult;
            }
            set
            {
                lock (lkObj)
                {
                    this.bAllowBubbleMsg = value;
                }
            }
        }

        /// <summary>
        /// Logs a byte array as hyphen-separated hex, e.g. {0x01, 0xAB} becomes "01-AB".
        /// Subscribers receive it without a trailing newline; the command log gets one.
        /// </summary>
        public void WriteBytes(byte[] msgBytes)
        {
            string str = BitConverter.ToString(msgBytes);
            if (OnProcessMessage != null)
                OnProcessMessage(this, str);
            Logger.WriteCommand(str + Environment.NewLine);
        }

        /// <summary>
        /// Sends the message with a newline to subscribers and to the command log, in that order.
        /// </summary>
        public void WriteLine(string message)
        {
            if (OnProcessMessage != null)
                OnProcessMessage(this, message + Environment.NewLine);
            Logger.WriteCommand(message + Environment.NewLine);
        }
        #endregion

        #region Open WCF service
        /// <summary>
        /// Open WCF to provide service
        /// </summary>
        private bool StartMineRia()
        {
            bool bResult = true;
            try
            {
                // Hosting an existing instance makes every remote call share this one object,
                // which is how the workflows and the service exchange state.
                serviceInstance = new MineRia.MineRia();
                mineRia = new ServiceHost(serviceInstance);
                // A freshly constructed host is in the Created state, so Open runs. Exceptions
                // from construction or Open are logged and reported as false.
                if (mineRia.State != CommunicationState.Opening)
                {
                    mineRia.Open();
                }
            }
            catch (Exception ex)
            {
                WriteLine(ex.Message);
                bResult = false;
            }
            return bResult;
        }

        /// <summary>
        /// Abort drops the host immediately, and the field is then cleared so that a second call
        /// does nothing.
        /// </summary>
        private void StopMineRia()
        {
            if (null != mineRia)
            {
                mineRia.Abort();
                mineRia.Close();
                mineRia = null;
            }
        }
        #endregion

        #region private methods
        /// <summary>
        /// Turns the bridge's per-command progress into log lines. A Start takes a new number from
        /// LineNum.Plus and restarts the timing baseline; Error and a successful End reuse
        /// LineNum.Num, so all lines of one command share a prefix, e.g. "7:Sent: ..." followed by
        /// "7:Error: ...". A failed End writes nothing here.
        /// </summary>
        private void EncoderBridge_OnSendCommandToEncoder(object sender, CommandEventArgs e)
        {
            if (e.CommandStatus == EnumCommandsStatus.Start)
            {
                WriteLine(EncoderEngine.LineNum.Plus + ":" + string.Format("Start to send command: {0}", e.CommandType.ToString()));
                WriteLine(EncoderEngine.LineNum.Num + ":Sent: " + e.Message);
                //Encoder Back-to-Back performance monitor
                this.tStart = new TimeSpan(DateTime.Now.Ticks);
                WriteLine("Sent Time:" + DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss.fff tt"));
            }
            else if (e.CommandStatus == EnumCommandsStatus.Error)
            {
                WriteLine(EncoderEngine.LineNum.Num + ":" + string.Format("Error: {0}", e.Message));
            }
            else if (e.CommandStatus == EnumCommandsStatus.End)
            {
                if (e.IsSuccess)
                {
                    WriteLine(EncoderEngine.LineNum.Num + ":" + string.Format("Command: {0} sent successfully.", e.CommandType.ToString()));
                }
            }
        }

        /// <summary>
        /// Logs each encoder response and the time since tStart. Successful replies to
        /// GetLockLogs1, SetTemporaryAccessRight1 and GetLockEvents1 go only to the Logger and
        /// never reach OnProcessMessage. Other successful replies and every failed reply go through
        /// WriteLine, which also notifies subscribers.
        /// </summary>
        private void EncoderBridge_OnReceivedFromEncoder(object sender, ResponseEventArgs e)
        {
            if (e.IsSuccess)
            {
                //Encoder Back-to-Back performance monitor
                if (e.CommandType == EnumCommandsType.GetLockLogs1 ||
                    e.CommandType == EnumCommandsType.SetTemporaryAccessRight1 ||
                    e.CommandType == EnumCommandsType.GetLockEvents1)
                {
                    Logger.WriteCommand(e.ReceivedMessage + Environment.NewLine);
                    Logger.WriteCommand("End Time:" + DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss.fff tt") + Environment.NewLine);
                    TimeSpan tEnd = new TimeSpan(DateTime.Now.Ticks);
                    // The elapsed text comes from CalcDurationSeconds below, e.g. "1.25" for a
                    // reply 1 250 ms after the command started.
                    Logger.WriteCommand("Execute Time5: " + CalcDurationSeconds(this.tStart, tEnd) + Environment.NewLine);
                }
                else
                {
                    WriteLine(e.ReceivedMessage);
                    //Encoder Back-to-Back performance monitor
                    WriteLine("End Time:" + DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss.fff tt"));
                    TimeSpan tEnd = new TimeSpan(DateTime.Now.Ticks);
                    WriteLine("Execute Time6: " + CalcDurationSeconds(this.tStart, tEnd));
                }
            }
            else
            {
                WriteLine(e.ReceivedMessage);
                //Encoder Back-to-Back performance monitor
                TimeSpan tEnd = new TimeSpan(DateTime.Now.Ticks);
                WriteLine("Execute Time7: " + CalcDurationSeconds(this.tStart, tEnd));
            }
        }

        /// <summary>
        /// Returns text only for a HandShakeWithEncoder1 command with a NoEncoder error; every
        /// other pairing yields the empty string.
        /// </summary>
        private string GetErrorMessage(EnumCommandsType cmdType, EnumResponseError errorIndex)
        {
            string strMessage = string.Empty;

            switch (cmdType)
            {
                case EnumCommandsType.HandShakeWithEncoder1:
                    {
                        if (errorIndex == EnumResponseError.NoEncoder)
                            strMessage = "encoder not found.";
                    }
                    break;

            }

            return strMessage;

        }

        private void signalAllEvents()
        {
            if (serviceInstance.EventProcessCreateUserkey.WaitOne(0))
                serviceInstance.EventProcessCreateUserkey.Set();
            if (serviceInstance.EventProcessCreateTransKey.WaitOne(0))
                serviceInstance.EventProcessCreateTransKey.Set();
            if (serviceInstance.EventProcessCreateLocksStep1.WaitOne(0))
                serviceInstance.EventProcessCreateLocksStep1.Set();
        }

        /// <summary>
        /// Re-enumerates the USB device after repeated encoder handshake failures, pausing 1000 ms
        /// after the detach and 300 ms after the search before the next handshake attempt.
        /// </summary>
        private void DeviceDetachAndReattach()
        {
            usbDevice.detachAllUsbDevice();
            Thread.Sleep(1000);
            usbDevice.findTargetDevice();
            Thread.Sleep(300);
        }

        /// <summary>
        /// Stores, then broadcasts. There is no change detection, so repeated Idle calls raise the
        /// event each time.
        /// </summary>
        private void SetStatus(EnumEncoderStatus theStatus)
        {
            status = theStatus;
            if (statusEvent != null)
                statusEvent(this, status);
        }
        #endregion

        #region Workflow

        /// <summary>
        /// Worker loop. The outer loop handshakes with the encoder; once that succeeds, the inner
        /// loop handshakes with the inserted key every few seconds and runs the matching workflow.
        /// An exception from a workflow, or a detached USB device, ends the inner loop and sends
        /// the thread back to the encoder handshake. Both loops wait on eventDoRun on each pass, so
        /// PauseEngine holds the thread between cycles.
        /// </summary>
        private void Run()
        {
            // Counts consecutive encoder handshake failures, whether they are returned as false or
            // thrown. Failures 1 to 6 raise it from 0 to 6 with a 100 ms pause each; the 7th sees
            // 6 > 5, triggers a detach and reattach, and the count starts over at 0.
            int retryRetDevice = 0;
            while (!OnExiting)//one loop occurs after encoder connected, won't occur until disconneted
            {
                //Wait until the device is inserted and connnected
                eventDoRun.WaitOne();
                // The gate may have been opened only so that the thread can exit.
                if (OnExiting)
                    return;
                bool bDeviceHandShaked = false;
                try
                {
                    bDeviceHandShaked = encoderBridge.ConnectToEncoder();
                    if (bDeviceHandShaked == false)
                    {
                        WriteLine("Error: EncoderEngine:Run(): Failed to handshake with encoder, retry once");
                        if (retryRetDevice > 5)
                        {
                            //Detach and re-attach encode device
                            DeviceDetachAndReattach();
                            retryRetDevice = 0;
                        }
                        else
                        {
                            Thread.Sleep(100);
                            retryRetDevice = retryRetDevice + 1;
                        }
                        continue;
                    }
                }
                catch
                {
                    WriteLine("Exception: EncoderEngine:Run(): Failed to handshake with encoder, retry once");
                    // Error is reported only when the counter is already above zero, so the first
                    // failure of a run of failures does not change the status.
                    if (retryRetDevice > 0)
                    {
                        SetStatus(EnumEncoderStatus.Error);
                    }
                                  
                    if (retryRetDevice > 5)
                    {
                        //Detach and re-attach encode device
                        DeviceDetachAndReattach();
                        retryRetDevice = 0;
                    }
                    else
                    {
                        Thread.Sleep(100);
                        retryRetDevice = retryRetDevice + 1;
                    }
                    continue;
                }
                // A successful handshake clears the failure count, and the 100 ms pause comes
                // before the first key command.
                retryRetDevice = 0;
                //handshaked with encoder device successfully
                Thread.Sleep(100);

                // Becomes nonzero once a workflow throws. It is checked after the pause at the
                // bottom of the inner loop, where it sends the thread back to the encoder
                // handshake.
                int nRefreshedCnt = 0;//indicates that encoder is refreashed with key at one time
                while (!OnExiting)//one loop occurs after user key connected, until user key disconected
                {
                    try
                    {
                        // Checked again on each key cycle, so a pause takes effect between keys.
                        eventDoRun.WaitOne();
                        bool bReadKey = false;
                        //Verify the inserted key is a valid key 
                        bReadKey = HandShakeWithKey();
                        if (!bReadKey)
                        {

                            WriteLine("Failed to handshaking with Key, No key or no valid key inside.");
                            SetStatus(EnumEncoderStatus.Idle);
                            // No usable key: report Idle and poll again after 3 s. This continue
                            // skips the USB-attached check and the longer KeyLoop pause below.
                            Thread.Sleep(EncoderEngine.WaitTime.KeyLoopNoKey);
                            continue;

                        }
                        // Each workflow checks IsBlankKey itself to choose between initialization
                        // and normal processing.
                        if (encoderBridge.CurrentKeyInfo.IsTransferKey)
                        {
                            ExecuteTransferkeyWorkflow();
                        }
                        else
                        {
                            ExecuteUserkeyWorkflow();
                        }
                    }
                    catch (BusinessException bex)
                    {
                        WriteLine(bex.InnerExcept.StackTrace);
                        WriteLine(string.Format("Exception message:{0} \r\n iAMSConnect will stop and handshaking with encoder again.", bex.ExceptionMessage));
                        // Both catch paths clear the current key's system name, report Error and
                        // increment nRefreshedCnt. That sends the thread back to the encoder
                        // handshake after the KeyLoop pause.
                        encoderBridge.CurrentKeyInfo.CleanKeySysName();
                        SetStatus(EnumEncoderStatus.Error);
                        nRefreshedCnt = nRefreshedCnt + 1;
                    }
                    catch (Exception ex)
                    {
                        WriteLine("Exception: message:" + ex.Message);
                        WriteLine("Exception: stacktrace:" + ex.StackTrace);
                        if (ex.InnerException != null)
                        {
                            WriteLine("InnerException: message:" + ex.InnerException.Message);
                            WriteLine("InnerException: stacktrace:" + ex.InnerException.StackTrace);
                        }
                        encoderBridge.CurrentKeyInfo.CleanKeySysName();
                        SetStatus(EnumEncoderStatus.Error);
                        nRefreshedCnt = nRefreshedCnt + 1;
                    }
                    finally
                    {

                    }

                    // A detached device ends the inner loop after 2 s, without the KeyLoop pause,
                    // so the outer loop starts handshaking with the encoder again.
                    if (!usbDevice.isDeviceAttached)
                    {
                        WriteLine("Error:USB IO failed. device is NOT connected.");
                        Thread.Sleep(2000);
                        break;
                    }

                    // Pause between key cycles. It runs after successful workflows and after
                    // caught exceptions.
                    Thread.Sleep(EncoderEngine.WaitTime.KeyLoop);

                    if (nRefreshedCnt > 0)
                        break;
                }
            }


        }



        #region User Key Actions
        /// <summary>
        /// process user key insertion
        /// </summary>
        private void ExecuteUserkeyWorkflow()
        {
            // bFlag chains the steps: each later device or database step runs only while every
            // earlier one succeeded. Most failures just skip the remaining steps, but a failed log
            // download throws, and Run catches it.
            bool bFlag = true;
            KeyBatteryStatusStructure keyBattery = new KeyBatteryStatusStructure();
            KeyVersionStructure keyVersion = new KeyVersionStructure();
            // Blank user key: acted on only when a remote CreateNewKey request with a Key is
            // pending; otherwise the method only reports Idle.
            if (encoderBridge.CurrentKeyInfo.IsBlankKey)
            {
                //case 7:create new key
                if (serviceInstance.Key != null && serviceInstance.Operation == MineRia.MineRia.OperationType.CreateNewKey)
                {
                    AllowBubbleMsg = false;
                    if (null != CloseStatusWindowEvent)
                        CloseStatusWindowEvent();

                    encoderBridge.SetEncoderLedStatus(EnumEncoderLedStatus.Busy, true);
                    SetStatus(EnumEncoderStatus.Busy);

                    // Writes the key's identity, clock and rights, and always releases the waiting
                    // create call; InitializeNewKeyWithAccessRights sets the result the caller
                    // reads.
                    bFlag = InitializeNewKeyWithAccessRights(serviceInstance.Key);
                    if (bFlag)
                    {
                        bFlag = GetKeyBatteryStatus(ref keyBattery);
                        Thread.Sleep(50);
                    }
                    if (bFlag)
                        bFlag = GetKeyVersion(ref keyVersion);

                    if (bFlag)
                    {
                        WriteLine("UpdateKeyBatteryStatusAndVersion() entering...");
                        // Battery and version are recorded only when initialization and both reads
                        // succeeded.
                        dbEnginee.UpdateKeyBatteryStatusAndVersion(encoderBridge.CurrentKeyInfo.KeyType,
                            encoderBridge.CurrentKeyInfo.KeySysName, keyBattery.BatteryStatus, keyVersion);
                    }
                    GetKeyCurrentTime(EnumKeyType.UKEY);
                    encoderBridge.SetEncoderLedStatus(EnumEncoderLedStatus.Busy, false);
                }
            }
            else
            {
                //case 9:adjust Active sight/AccessRights of userkey
                AllowBubbleMsg = true;
                // When the bridge reports the same key as last time, the workflow stops with Idle
                // and does not process the key again.
                if (encoderBridge.isSameLastKey())
                {
                    WriteLine("Error: Same with the last key. Please unplug the user key from encoder.");
                    SetStatus(EnumEncoderStatus.Idle);
                    return;
                }
                encoderBridge.SetEncoderLedStatus(EnumEncoderLedStatus.Busy, true);
                SetStatus(EnumEncoderStatus.Busy);

                GetKeyCurrentTime(EnumKeyType.UKEY);

                TransferKeyStatusStructrue currentTranskeyStatus =
                    new TransferKeyStatusStructrue();
                if (bFlag)
                {
                    bFlag = GetKeyVersion(ref keyVersion);
                    Thread.Sleep(50);
                }
                if (bFlag)
                {
                    // Reads the user key's access logs and stores them in the database.
                    bFlag = GetAccessAndEventLogs(ref currentTranskeyStatus);//Getlock Access Logs from user key
                }
                if (bFlag)
                {
                    // After a successful download the thread pauses 1.5 s before the next key
                    // command. A failure throws, so Run reports Error and handshakes with the
                    // encoder again.
                    Thread.Sleep(1500);
                }
                else
                {
                    throw new Exception("Failed to download user key logs.");
                }



                if (bFlag)
                {
                    // A key flagged for deletion in the database is erased here and processing
                    // ends; DeleteKey updates the database only when the erase succeeds.
                    bool bPendingDelete = this.dbEnginee.IsPendingDeleteKey(encoderBridge.CurrentKeyInfo.KeyType,
                    encoderBridge.CurrentKeyInfo.KeySysName);
                    if (bPendingDelete)
                    {
                        this.DeleteKey();
                        SetStatus(EnumEncoderStatus.Idle);
                        encoderBridge.SetEncoderLedStatus(EnumEncoderLedStatus.Busy, false);

                        return;
                    }
                }

                if (bFlag)
                {
                    bFlag = GetKeyBatteryStatus(ref keyBattery);
                    Thread.Sleep(50);
                }
                if (bFlag)
                {
                    this.dbEnginee.UpdateKeyBatteryStatusAndVersion(encoderBridge.CurrentKeyInfo.KeyType,
                        encoderBridge.CurrentKeyInfo.KeySysName, keyBattery.BatteryStatus, keyVersion);
                    Thread.Sleep(50);
                }

                if (bFlag)
                {
                    // Sets the clock from the server's UTC time and reads it back; a read-back
                    // outside the allowed range throws.
                    bFlag = SetTimeToKey();
                }

                // Baseline for the time-budget checks below. It is taken before the database
                // query, so the query's duration counts.
                DateTime tGetRenewable = DateTime.Now;
                if (bFlag)
                {
                    //case 10: 
                    WriteLine(string.Format("start to get updated access rights of key at time : {0}",
                        DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff")));
                    // Rights changed in the database for this key. An empty list skips the key
                    // write but still answers a pending UpdateKey request below.
                    List<AccessRight> rightList = dbEnginee.GetKeyUpdatedAccessRights(encoderBridge.CurrentKeyInfo.KeySysName);
                    if (rightList.Count > 0)
                    {
                        WriteLine("Start to update key access rights.");
                        UserKey key = new UserKey();
                        key.SystemName = encoderBridge.CurrentKeyInfo.KeySysName;
                        key.SystemCode = encoderBridge.CurrentKeyInfo.KeySysCode;
                        key.AccessRightList.AddRange(rightList);
                        // Time-budget check: if more than 2.30 has elapsed since the baseline, the
                        // thread waits until about 2.47 and handshakes again with up to 3 retries
                        // before writing. E.g. 2.40 elapsed gives a sleep of (2.47 - 2.40) * 1000
                        // = 70 ms, and 2.60 elapsed gives no sleep. At 2.30 or below the write
                        // follows directly.
                        double dutyTime = Math.Abs(double.Parse(ProtocolHelper.CalcDurationSeconds(tGetRenewable, DateTime.Now)));
                        if (dutyTime > 2.30)
                        {
                            if (dutyTime < 2.47)
                                Thread.Sleep((int)((2.47 - dutyTime) * 1000));
                            Logger.WriteCommand("Get updated access rights time out, re-handshake with key.");
                            // Only a thrown handshake is retried; a false result leaves bFlag
                            // false and the rights are not written.
                            bFlag = this.HandShakeWithKey(3);
                        }

                        if (bFlag)
                        {
                            bFlag = UpdateKeyAccessRights(key);
                            // Resets the baseline, so the renewal check below measures from the
                            // end of this write.
                            tGetRenewable = DateTime.Now;
                        }
                    }
                    // An UpdateUserKey call waiting for this key is answered once the key's updated
                    // rights have been handled.
                    if (serviceInstance.Operation == MineRia.MineRia.OperationType.UpdateKey && serviceInstance.Key != null &&
                        ProtocolHelper.IsByteArrayEqual(serviceInstance.Key.SystemName, encoderBridge.CurrentKeyInfo.KeySysName))
                    {
                        // The result is stored before the handle is set, so the waiting call reads
                        // the final value.
                        serviceInstance.OperationResult = bFlag;
                        serviceInstance.EventProcessUpdateUserkey.Set();
                    }
                }

                if (bFlag)
                {
                    //case 12
                    bool bPendingRenew = this.dbEnginee.IsPendingRenewableKey(encoderBridge.CurrentKeyInfo.KeySysName);
                    if (bPendingRenew)
                    {
                        List<AccessRight> renewList = dbEnginee.GetKeyRenewAccessRights(encoderBridge.CurrentKeyInfo.KeySysName);
                        WriteLine(string.Format("get renew access rights, right count:{0}", renewList.Count));
                        UserKeyStructure ukey = AccessRightUtil.GenerateKeyRenewAccessRights(
                            encoderBridge.CurrentKeyInfo.KeySysName, encoderBridge.CurrentKeyInfo.KeySysCode, renewList);
                        // Same 2.30 / 2.47 budget as above. It is measured from the end of the
                        // update write or, when no update was written, from the baseline taken
                        // before the update query.
                        double dutyTime = Math.Abs(double.Parse(ProtocolHelper.CalcDurationSeconds(tGetRenewable, DateTime.Now)));
                        if (dutyTime > 2.30)
                        {
                            if (dutyTime < 2.47)
                                Thread.Sleep((int)((2.47 - dutyTime) * 1000));
                            Logger.WriteCommand("Get updated and renew access rights time out, re-handshake with key.");
                            bFlag = this.HandShakeWithKey(3);
                        }
                        if (bFlag)
                        {
                            // Renewed rights are written with SetAccessRight without per-right
                            // database marking. The database is marked once, through
                            // UpdateRenewAccessRights, and only after the whole write succeeds.
                            bFlag = RenewAccessRight(ukey);
                            WriteLine("RenewAccessRight() end...");
                        }
                        if (bFlag)
                        {
                            this.dbEnginee.UpdateRenewAccessRights(renewList);
                        }
                    }
                }

                encoderBridge.SetEncoderLedStatus(EnumEncoderLedStatus.Busy, false);
                GetKeyCurrentTime(EnumKeyType.UKEY);
            }
            // Reached by both branches unless an earlier return already set the status; the
            // same-key and pending-delete returns set Idle themselves.
            SetStatus(EnumEncoderStatus.Idle);
        }
        #endregion

        #region Transfer Key Operations
        /// <summary>
        /// Processes an inserted transfer key. A blank key is initialized when a remote
        /// create-transfer-key request is pending. A non-blank key either carries out a two-stage
        /// create-locks operation, with the key pulled out and plugged back in between the stages,
        /// or, in the ordinary case, has its logs and events uploaded and pending lock deletions
        /// and blacklists written to it. The closing block turns the LED off and reports Idle,
        /// except after an early return.
        /// </summary>
        private void ExecuteTransferkeyWorkflow()
        {
            bool bFlag = true;
            KeyBatteryStatusStructure keyBattery = new KeyBatteryStatusStructure();
            KeyVersionStructure keyVersion = new KeyVersionStructure();
            if (encoderBridge.CurrentKeyInfo.IsBlankKey)
            {
                //case 0: init transfer key that just erased, its clock have not been adjusted
                if (serviceInstance.NewTransKey != null)
                {
                    AllowBubbleMsg = false;
                    if (null != CloseStatusWindowEvent)
                        CloseStatusWindowEvent();

                    encoderBridge.SetEncoderLedStatus(EnumEncoderLedStatus.Busy, true);
                    SetStatus(EnumEncoderStatus.Busy);


                    // Initialization always releases the waiting create-transfer-key call. On
                    // success it resets CurrentKeyInfo, so the clock, battery and version calls
                    // that follow address the key as a transfer key with its new identity.
                    bFlag = InitializeNewTransKey(serviceInstance.NewTransKey);

                    WriteLine("InitializeNewTransKey(): execute succeed.");
                    if (bFlag)
                        bFlag = SetTimeToKey();

                    if (bFlag)
                    {
                        bFlag = GetKeyBatteryStatus(ref keyBattery);
                        Thread.Sleep(50);
                    }

                    if (bFlag)
                        bFlag = GetKeyVersion(ref keyVersion);

                    if (bFlag)
                    {
                        this.dbEnginee.UpdateKeyBatteryStatusAndVersion(encoderBridge.CurrentKeyInfo.KeyType,
                            encoderBridge.CurrentKeyInfo.KeySysName, keyBattery.BatteryStatus, keyVersion);
                    }

                    WriteLine("UpdateKeyBatteryStatusAndVersion(): execute succeed.");
                    GetKeyCurrentTime(EnumKeyType.PKEY);

                    encoderBridge.SetEncoderLedStatus(EnumEncoderLedStatus.Busy, false);
                }
            }
            else
            {
                // Create-locks request on a non-blank transfer key. NewLocks is polled for up to 2
                // s in 100 ms steps, i.e. at most 20 checks, before the work starts.
                if (serviceInstance.Operation == MineRia.MineRia.OperationType.CreateLock)
                {
                    AllowBubbleMsg = false;
                    if (null != CloseStatusWindowEvent)
                        CloseStatusWindowEvent();
                    //case 2: create locks
                    const int WAIT_DORMENIA_LOCKINFO = 2 * 1000;
                    const int WAIT_STEP = 100;
                    int totalWait = 0;
                    while (serviceInstance.NewLocks == null && totalWait < WAIT_DORMENIA_LOCKINFO)
                    {
                        Thread.Sleep(WAIT_STEP);
                        totalWait += WAIT_STEP;
                    }
                    if (totalWait <= WAIT_DORMENIA_LOCKINFO)
                    {
                        try
                        {
                            List<LockEventStructure> lockEvents = new List<LockEventStructure>();
                            encoderBridge.SetEncoderLedStatus(EnumEncoderLedStatus.Busy, true);
                            SetStatus(EnumEncoderStatus.Busy);

                            // If the lock list is still null after the wait, this return runs the
                            // finally below, which reports InitializeFailed and releases
                            // EventProcessCreateLocksStep1.
                            if (serviceInstance.NewLocks == null)
                            {
                                return;
                            }

                            // CreatedLocks is cleared so that results from an earlier request are
                            // not reported for this one.
                            List<LockStructure> ilocks = GenerateLockStructures(serviceInstance.NewLocks);
                            serviceInstance.CreatedLocks.Clear();

                            WriteLine("ExecuteTransferkeyWorkflow(): Create_Locks_step1: Start...");
                            //step 1: initialize Locks on transfer key
                            bFlag = false;

                            GetKeyCurrentTime(EnumKeyType.PKEY);

                            KeyVersionStructure transKeyVersion = new KeyVersionStructure();
                            // The version is read before the logs, and its result does not affect
                            // bFlag.
                            GetKeyVersion(ref transKeyVersion);
                            Thread.Sleep(50);

                            TransferKeyStatusStructrue currentTranskeyStatus = new TransferKeyStatusStructrue();
                            // Collects pending logs and events first. Only a key whose status
                            // reports it empty is initialized again with its own name and code.
                            bFlag = GetAccessAndEventLogs(ref currentTranskeyStatus);

                            if (bFlag && currentTranskeyStatus.IsTransKeyEmpty())
                            {
                                if (bFlag)
                                    bFlag = encoderBridge.InitializeTransferKey(
                                    encoderBridge.CurrentKeyInfo.KeySysName, encoderBridge.CurrentKeyInfo.KeySysCode, 0);
                            }
                            // Every return inside this try still runs the finally block, so a
                            // final InitializeSuccessfully or InitializeFailed callback is always
                            // attempted.
                            if (!bFlag)
                                return;

                            WriteLine("ExecuteTransferkeyWorkflow(): Create_Locks_step1: Uploading InitializLocks ... ilocks.count = " + ilocks.Count.ToString());
                            // Each lock is written blank together with its group. The status read
                            // afterwards compares the key's init-lock count with the list size,
                            // but a mismatch is only logged.
                            bFlag = UploadInitializLocks(ilocks);
                            if (bFlag)
                            {
                                if (encoderBridge.GetTransferKeyStatus(ref currentTranskeyStatus))
                                    WriteLine(string.Format("EncoderEngine::ExecuteTransferkeyWorkflow(): got transKey status: init_locks={0}, del_locks={1},blacklist_locks={2},loglist={3},event_num={4}",
                                        currentTranskeyStatus.InitLocksNumber,
                                        currentTranskeyStatus.DelLocksNumber,
                                        currentTranskeyStatus.BlackListNumber,
                                        currentTranskeyStatus.LogNumber,
                                        currentTranskeyStatus.EventNumber));
                                if (currentTranskeyStatus.InitLocksNumber != ilocks.Count)
                                    WriteLine("EncoderEngine::ExecuteTransferkeyWorkflow(): Error, currentTranskeyStatus.InitLocksNumber != ilocks.Count ");
                            }

                            if (bFlag)
                            {
                                // First progress callback, CommandsTransferedToTkey, sent once the
                                // upload succeeds; the LED is then released and the status goes
                                // Idle.
                                this.serviceInstance.OperationCallBack.OnCallbackReturn(
                                    new CreateLocksResult(this.serviceInstance.CreatedLocks, EnumCreateLockStatus.CommandsTransferedToTkey));
                                encoderBridge.SetEncoderLedStatus(EnumEncoderLedStatus.Busy, false);
                            }
                            else
                                return;

                            WriteLine("ExecuteTransferkeyWorkflow(): Create_Locks_step1: calling wcf callback..");

                            if (!bFlag)
                                return;

                            SetStatus(EnumEncoderStatus.Idle);
                            Thread.Sleep(100);

                            //step 2.1: unplug Transfer Key
                            bool bUnplugTranskey = false;
                            // Copy of the key's identity, kept so the key plugged back in can be
                            // matched by system name after later handshakes overwrite
                            // CurrentKeyInfo.
                            KeyInformation ktInfo = new KeyInformation();
                            ktInfo.Clone(encoderBridge.CurrentKeyInfo);
                            // Waits for the key to be pulled out and the same key plugged back in,
                            // checking every 4.5 s. The first NOKEY handshake sends TKeyPullOut
                            // once; after that, a transfer key whose name matches ktInfo sends
                            // TKeyInserted and ends the wait, while a different or blank key is
                            // only logged. Setting NewLocks to null remotely abandons the wait
                            // with InitializeFailed.
                            while (true)
                            {
                                if (serviceInstance.NewLocks == null)
                                {
                                    this.serviceInstance.OperationCallBack.OnCallbackReturn(
                                        new CreateLocksResult(this.serviceInstance.CreatedLocks, EnumCreateLockStatus.InitializeFailed));
                                    return;
                                }

                                Thread.Sleep(4500);
                                WriteLine("Detect if transfer key is already been inserted back.");
                                // Up to 3 attempts, 4.5 s apart after exceptions; a third
                                // consecutive exception reaches the catch below and ends the
                                // operation.
                                bFlag = this.HandShakeWithKey(2);
                                if (encoderBridge.CurrentKeyInfo.KeyType == EnumKeyType.NOKEY && bUnplugTranskey == false)
                                {
                                    this.serviceInstance.OperationCallBack.OnCallbackReturn(
                                                new CreateLocksResult(this.serviceInstance.CreatedLocks, EnumCreateLockStatus.TKeyPullOut));
                                    bUnplugTranskey = true;
                                    SetStatus(EnumEncoderStatus.Idle);
                                }
                                if (bUnplugTranskey && bFlag != false &&
                                    encoderBridge.CurrentKeyInfo.IsTransferKey)
                                {
                                    if (ProtocolHelper.ToHexString(
                                        encoderBridge.CurrentKeyInfo.KeySysName) == ProtocolHelper.ToHexString(ktInfo.KeySysName))
                                    {
                                        this.serviceInstance.OperationCallBack.OnCallbackReturn(
                                            new CreateLocksResult(this.serviceInstance.CreatedLocks, EnumCreateLockStatus.TKeyInserted));
                                        //current transfer key is the one that was unplugged
                                        break;
                                    }
                                    else//put in a wrong transfer key
                                    {
                                        if (encoderBridge.CurrentKeyInfo.IsBlankKey)
                                            WriteLine("ExecuteTransferkeyWorkflow(): Inserted a blank transfer key, please insert the correct transfer key.");
                                        else
                                            WriteLine("ExecuteTransferkeyWorkflow(): Inserted an error transfer key, please insert the correct transfer key.");
                                    }
                                }
                            }

                            // The key that came back is marked busy again for the verification
                            // stage.
                            encoderBridge.SetEncoderLedStatus(EnumEncoderLedStatus.Busy, true);
                            SetStatus(EnumEncoderStatus.Busy);
                            //step 2.2: get all lock[lastname, syscode] 
                            //check if all locks are created successfully,

                            WriteLine("ExecuteTransferkeyWorkflow(): Create_Locks_step2: GetLockEvents..");
                            // Reads the key's lock events with one retry; VerifyLockEvents then
                            // counts each requested lock whose name appears among them.
                            if (bFlag)
                                bFlag = GetLockEvents(ref lockEvents, 1);

                            WriteLine("ExecuteTransferkeyWorkflow(): Create_Locks_step2: lockEvents.count=" + lockEvents.Count.ToString());
                            if (bFlag)
                            {
                                bFlag = VerifyLockEvents(ilocks, lockEvents);
                                // If any requested lock is not found among the events, the key is
                                // initialized again with its own identity, and the final callback
                                // reports InitializeFailed.
                                if (!bFlag)//erase and initialize
                                {
                                    encoderBridge.InitializeTransferKey(
                                        encoderBridge.CurrentKeyInfo.KeySysName, encoderBridge.CurrentKeyInfo.KeySysCode, 0);
                                }
                            }
                            GetKeyCurrentTime(EnumKeyType.PKEY);
                        }
                        catch (Exception ex)
                        {
                            WriteLine("ExecuteTransferKeyWorkFlow(): Create_Locks_step2: Exception caught when creating locks. Exception=" + ex.Message);
                            WriteLine("Exception StackTrace=" + ex.StackTrace);

                        }
                        finally
                        {
                            WriteLine("Start to execute callback for created locks");
                            try
                            {
                                // Success requires that the last step passed and that there is one
                                // created lock per requested lock; otherwise, including after an
                                // exception, InitializeFailed is sent. Exceptions from the
                                // callback itself are swallowed, so the handle below is still set.
                                if (bFlag && serviceInstance.CreatedLocks != null && serviceInstance.NewLocks != null &&
                                    serviceInstance.CreatedLocks.Count == serviceInstance.NewLocks.Count)
                                    this.serviceInstance.OperationCallBack.OnCallbackReturn(
                                        new CreateLocksResult(this.serviceInstance.CreatedLocks, EnumCreateLockStatus.InitializeSuccessfully));
                                else
                                    this.serviceInstance.OperationCallBack.OnCallbackReturn(
                                        new CreateLocksResult(this.serviceInstance.CreatedLocks, EnumCreateLockStatus.InitializeFailed));
                                WriteLine("End to execute callback for created locks");
                            }
                            catch { }
                            finally
                            {
                                // Releases the remote call waiting on step 1, whatever happened
                                // above.
                                serviceInstance.EventProcessCreateLocksStep1.Set();
                                encoderBridge.SetEncoderLedStatus(EnumEncoderLedStatus.Busy, false);
                            }
                        }
                    }
                    else
                    {
                        WriteLine("Create lock, got new locks information timeout, go to normal workflow.");
                    }

                }
                else
                {
                    // Ordinary transfer-key visit: upload logs and events, then write pending lock
                    // deletions and blacklists to the key.
                    AllowBubbleMsg = true;
                    if (encoderBridge.isSameLastKey())
                    {
                        WriteLine("Error: Same with the last key. Please unplug the transfer key from encoder.");
                        // A repeat of the last key stops here with usbKeyIn rather than Idle, and
                        // the LED/Idle block at the end is skipped.
                        SetStatus(EnumEncoderStatus.usbKeyIn);
                        return;
                    }
                    encoderBridge.SetEncoderLedStatus(EnumEncoderLedStatus.Busy, true);
                    SetStatus(EnumEncoderStatus.Busy);
                    GetKeyCurrentTime(EnumKeyType.PKEY);

                    KeyBatteryStatusStructure keyBat = new KeyBatteryStatusStructure();
                    KeyVersionStructure transKeyVersion = new KeyVersionStructure();
                    bFlag = GetKeyVersion(ref transKeyVersion);
                    Thread.Sleep(50);
                    if (bFlag)
                    {
                        bFlag = GetKeyBatteryStatus(ref keyBat);
                    }

                    if (bFlag)
                    {
                        // Baseline taken just before the database write; the 2.30 / 2.47 budget
                        // below uses the same arithmetic as in the user-key workflow.
                        DateTime tGetRenewable = DateTime.Now;
                        WriteLine("ExecuteTransferkeyWorkflow(): calling UpdateKeyBatteryStatusAndVersion... ");
                        this.dbEnginee.UpdateKeyBatteryStatusAndVersion(
                            encoderBridge.CurrentKeyInfo.KeyType,
                            encoderBridge.CurrentKeyInfo.KeySysName,
                            keyBat.BatteryStatus,
                            transKeyVersion);
                        double dutyTime = Math.Abs(double.Parse(ProtocolHelper.CalcDurationSeconds(tGetRenewable, DateTime.Now)));
                        WriteLine(string.Format("ExecuteTransferkeyWorkflow(): execute time8:{0}", dutyTime.ToString()));
                        if (dutyTime > 2.30)
                        {
                            if (dutyTime < 2.47)
                                Thread.Sleep((int)((2.47 - dutyTime) * 1000));
                            Logger.WriteCommand("Update transfer key version and battery to database is time out, re-handshake with key.");
                            bFlag = this.HandShakeWithKey(3);
                        }
                    }

                    if (encoderBridge.CurrentKeyInfo.IsTransferKey)
                        Thread.Sleep(100);

                    TransferKeyStatusStructrue transferKeyStats =
                        new TransferKeyStatusStructrue();

                    // Uploads the key's access logs and lock events. An event read that still
                    // fails after its retry throws, and Run catches it.
                    bFlag = GetAccessAndEventLogs(ref transferKeyStats);//Getlock Access Logs from transfer key
                    if (bFlag)
                    {
                        bool bPendingDelete = this.dbEnginee.IsPendingDeleteKey(encoderBridge.CurrentKeyInfo.KeyType,
                            encoderBridge.CurrentKeyInfo.KeySysName);
                        if (bPendingDelete)
                        {
                            this.DeleteKey();
                            encoderBridge.SetEncoderLedStatus(EnumEncoderLedStatus.Busy, false);
                            return;
                        }
                    }

                    // A key that is initialized yet empty is initialized again with its own
                    // identity before the clock is set.
                    if (bFlag && transferKeyStats.IsInitialized() && transferKeyStats.IsTransKeyEmpty())//has bee initialized
                    {
                        if (bFlag)
                            bFlag = encoderBridge.InitializeTransferKey(
                        encoderBridge.CurrentKeyInfo.KeySysName, encoderBridge.CurrentKeyInfo.KeySysCode, 0);
                    }
                    if (bFlag)
                        bFlag = SetTimeToKey();

                    if (bFlag)
                    {
                        //case 3:sent access rights of updated is database
                        //case 6:send all black list insert during disconnected to transfer key 
                        //case 12: send renewable access rights to transfer key
                        DateTime tTransferStart = DateTime.Now;
                        WriteLine("ExecuteTransferkeyWorkflow(): GetPendingDeleteLocks");
                        // Both lists are read once per visit, and their time-budget check runs
                        // only when at least one of them is non-empty.
                        List<LockStructure> deletedLocks = this.dbEnginee.GetPendingDeleteLocks();
                        WriteLine(string.Format("Pending delete locks count:{0}", deletedLocks.Count));
                        WriteLine("ExecuteTransferkeyWorkflow(): GetPendingDeleteLocks = " + deletedLocks.Count);

                        WriteLine("ExecuteTransferkeyWorkflow(): GetBlackListLocks");
                        List<BlackListStructure> bLocks = this.dbEnginee.GetBlackListLocks();
                        WriteLine("ExecuteTransferkeyWorkflow(): GetBlackListLocks =" + bLocks.Count);

                        //case 1:sent deleted locks to transfer key
                        if (deletedLocks.Count > 0 || bLocks.Count > 0)
                        {
                            // The budget is measured from tTransferStart, taken before both
                            // database reads.
                            double dutyTime = Math.Abs(double.Parse(ProtocolHelper.CalcDurationSeconds(tTransferStart, DateTime.Now)));
                            if (dutyTime > 2.30)
                            {
                                if (dutyTime < 2.47)
                                    Thread.Sleep((int)((2.47 - dutyTime) * 1000));
                                Logger.WriteCommand("Get pending delete locks and blacklisted keys time out, re-handshake with key.");
                                bFlag = this.HandShakeWithKey(3);
                            }
                        }

                        if (bFlag && deletedLocks.Count > 0)
                        {
                            // A list of more than 500 entries is skipped entirely with a log line.
                            // bFlag stays unchanged, so the blacklist upload still runs; e.g. 501
                            // deletions write nothing while 12 blacklist entries are still sent.
                            if (deletedLocks.Count > 500)
                            {
                                WriteLine("The number of deleted locks exceed to 500, iAMSConnect will stop writting deleted lock information to transfer key.");
                            }
                            else
                            {
                                WriteLine("ExecuteTransferkeyWorkflow(); calling UploadDeleteLocks()");
                                bFlag = UploadDeleteLocks(deletedLocks);
                                WriteLine("ExecuteTransferkeyWorkflow(): UpdateKeyBatteryStatusAndVersion() out.");
                            }
                        }
                        //upload blacklist
                        if (bFlag && bLocks.Count > 0)
                        {
                            if (bLocks.Count > 500)
                            {
                                WriteLine("The number of blacklist exceed to 500, iAMSConnect will stop writting blacklist information to transfer key.");
                            }
                            else
                            {
                                bFlag = UploadBlackLists(bLocks);
                            }
                        }
                        // Reads the key's counts again after the uploads and logs them, so the new
                        // entries can be checked against the lists.
                        if (bFlag && (deletedLocks.Count > 0 || bLocks.Count > 0))
                        {
                            //for performance monitor
                            if (encoderBridge.GetTransferKeyStatus(ref transferKeyStats))
                                WriteLine(string.Format("EncoderEngine::ExecuteTransferkeyWorkflow(): got transKey status: init_locks={0}, del_locks={1},blacklist_locks={2},loglist={3},event_num={4}",
                                    transferKeyStats.InitLocksNumber,
                                    transferKeyStats.DelLocksNumber,
                                    transferKeyStats.BlackListNumber,
                                    transferKeyStats.LogNumber,
                                    transferKeyStats.EventNumber));
                        }
                        // end of - for performance monitor
                    }
                }
            }

            try
            {
                // Final LED and Idle update. If it throws, the encoder connection is opened again
                // once and the update repeated; if that connect fails, the LED and status stay as
                // they were.
                encoderBridge.SetEncoderLedStatus(EnumEncoderLedStatus.Busy, false);
                SetStatus(EnumEncoderStatus.Idle);
            }
            catch
            {
                if (encoderBridge.ConnectToEncoder())
                {
                    encoderBridge.SetEncoderLedStatus(EnumEncoderLedStatus.Busy, false);
                    SetStatus(EnumEncoderStatus.Idle);
                }
            }

        }

        /// <summary>
        /// call User Action 3.1
        /// </summary>
        private bool GetLockEvents(ref List<LockEventStructure> events, int retry = 0)
        {
            bool bResult = false;
            int count = 0;

            TransferKeyStatusStructrue transferKeyStats =
                        new TransferKeyStatusStructrue();
            // This status read is only logged; its result is overwritten by the event reads below.
            bResult = encoderBridge.GetTransferKeyStatus(ref transferKeyStats);
            WriteLine(string.Format("EncoderEngine::GetLockEvents(): got transKey status: init_locks={0}, del_locks={1},blacklist_locks={2},loglist={3},event_num={4}",
                transferKeyStats.InitLocksNumber,
                transferKeyStats.DelLocksNumber,
                transferKeyStats.BlackListNumber,
                transferKeyStats.LogNumber,
                transferKeyStats.EventNumber));

            // 50 ms gap between the status command and the first event read, the same spacing used
            // between many key commands here.
            Thread.Sleep(50);
            // do/while with count++ < retry makes retry + 1 attempts: retry 1 means two reads, 50
            // ms apart. Events are saved to the database only after a successful read.
            do
            {
                bResult = encoderBridge.GetLockEvents(ref events);
                Logger.WriteCommand("EncoderEngine::GetLockEvents(). for GetLockEvents() bResult=" + bResult);
                Thread.Sleep(50);
                if (bResult)
                {
                    break;
                }
            }
            while (count++ < retry);
            if (bResult)//at transfer key
                dbEnginee.UpdateTransferKeyEvents(encoderBridge.CurrentKeyInfo.KeySysName, 0, 0, events);
            return bResult;
        }

        /// <summary>
        /// Reads logNum log sets one at a time and saves each to the database as soon as it
        /// arrives. The dictionary is cleared after each save, so every database call sees only the
        /// newest set, and the caller's dictionary comes back empty. The first failed read stops
        /// the loop and returns false; logNum 0 returns true without touching the key.
        /// </summary>
        public bool GetLockLogs(ushort logNum, ref Dictionary<byte[], List<LockLogStructure>> lockLogs)
        {
            if (logNum == 0)
                return true;

            bool bResult = false;
            for (int count = 0; count < logNum; count++)
            {
                Logger.WriteCommand(string.Format("Log# = {0}", (count + 1).ToString()));
                KeyValuePair<byte[], List<LockLogStructure>> data = new KeyValuePair<byte[], List<LockLogStructure>>();
                bResult = encoderBridge.GetLockLog(ref data);
                if (bResult)
                {
                    lockLogs.Add(data.Key, data.Value);
                    Logger.WriteCommand("GetTranskeyAccessLogs(). for GetLockLogs, bResult=" + bResult);

                    if (bResult)
                    {
                        // Sets read before a later failure are therefore already in the database.
                        dbEnginee.UpdateTransferKeyLogs(encoderBridge.CurrentKeyInfo.KeySysName, lockLogs);
                    }
                    lockLogs.Clear();
                }
                else
                {
                    break;
                }
                Thread.Sleep(50);
            }
            return bResult;
        }

        /// <summary>
        /// Single key handshake. The resulting key information, successful or not, is published to
        /// the service instance and to keyInfoEvent before the result is returned.
        /// </summary>
        private bool HandShakeWithKey()
        {
            bool bResult = encoderBridge.HandShakeWithKey();

            this.serviceInstance.KeyInfo = encoderBridge.CurrentKeyInfo;
            if (null != keyInfoEvent)
                keyInfoEvent(this, encoderBridge.CurrentKeyInfo);

            return bResult;
        }
        /// <summary>
        /// Retries only thrown handshakes; a handshake that returns false is not retried. With
        /// retry 3 there are up to four attempts, sleepTime ms apart. Trace: the attempt at
        /// handShakeNum 0 throws, 0 &gt;= 3 is false, the thread sleeps, continue tests 0 &lt; 3
        /// and raises the count to 1, and so on until an exception at handShakeNum 3 is rethrown.
        /// </summary>
        private bool HandShakeWithKey(int retry, int sleepTime = 4500)
        {
            bool bResult = true;
            int handShakeNum = 0;
            do
            {
                try
                {
                    bResult = HandShakeWithKey();
                }
                catch (Exception ex)
                {
                    Logger.Write("Exception: " + ex.Message);
                    Logger.Write("Exception:" + ex.StackTrace);
                    if (handShakeNum >= retry)
                        throw ex;
                    Thread.Sleep(sleepTime);
                    continue;
                }
                break;
            } while (handShakeNum++ < retry);
            return bResult;
        }

        /// <summary>
        /// Writes the key's identity. On success the database records the init as sent; on failure
        /// the key is erased.
        /// </summary>
        private bool InitializeUserKey(UserKey key)
        {
            KeyStructure kStructure = new KeyStructure(key.SystemName, key.SystemCode);
            bool bResult = encoderBridge.InitializeUserKey(kStructure);
            if (bResult)
                dbEnginee.UpdateUserKeyAfterInitSent(key.SystemName);
            else
            {
                encoderBridge.EraseUserKey();
            }
            return bResult;
        }

        /// <summary>
        /// Converts the key's rights into a device structure and writes them with database marking;
        /// a key with no rights counts as success.
        /// </summary>
        private bool SetNewKeyAccessRight(UserKey key)
        {
            bool bResult = true;
            if (key.AccessRightList.Count > 0)
            {
                UserKeyStructure ukey = AccessRightUtil.GenerateUserKeyStructure(key, true);
                //set access rights
                return SetAccessRight(ukey, true);
            }
            else
            {
                WriteLine("No access right need to set.");//just for logref
                return bResult;
            }
        }
        /// <summary>
        /// Result mapping: Failed when initialization fails, AccessRightsFailed when the clock or rights step
        /// fails, Success otherwise. An exception is mapped the same way and returns false. The finally block
        /// always releases EventProcessCreateUserkey so the waiting service call returns.
        /// </summary>
        private bool InitializeNewKeyWithAccessRights(UserKey key)
        {
            bool bResult = false;
            try
            {
                bResult = InitializeUserKey(key);
                if (!bResult)
                {
                    serviceInstance.CreateUserKeyResult = EnumCreateUserKeyResult.Failed;//init failed
                    // This early return still runs the finally, which releases the create call
                    // with Failed.
                    return bResult;
                }

                WriteLine("InitializeNewKeyWithAccessRights():InitializeUserKey succeed.");
                // CurrentKeyInfo still describes the blank key from the handshake. Resetting it to
                // the new user identity makes SetTimeToKey and the later reads take the user-key
                // path.
                encoderBridge.CurrentKeyInfo.Reset((byte)EnumKeyType.UKEY, key.SystemName, key.SystemCode);
                Thread.Sleep(50);

                if (bResult)
                {
                    bResult = SetTimeToKey();
                    Thread.Sleep(50);
                }
                if (bResult)
                    bResult = SetNewKeyAccessRight(key);
                if (bResult)
                    serviceInstance.CreateUserKeyResult = EnumCreateUserKeyResult.Succeed;
                else
                    serviceInstance.CreateUserKeyResult = EnumCreateUserKeyResult.AccessRightsFailed;
            }
            catch (Exception ex)
            {
                WriteLine("InitializeNewKeyWithAccessRights():Exception: message=" + ex.Message);
                WriteLine("InitializeNewKeyWithAccessRights():Exception: Stacktrace=" + ex.StackTrace);
                // The status depends on bResult when the throw happens: an exception from
                // InitializeUserKey leaves it false (Failed), while one from the clock or rights
                // steps finds it true (AccessRightsFailed).
                serviceInstance.CreateUserKeyResult = bResult ? EnumCreateUserKeyResult.AccessRightsFailed : EnumCreateUserKeyResult.Failed;
                bResult = false;
            }
            finally
            {
                serviceInstance.EventProcessCreateUserkey.Set();
            }
            return bResult;
        }

        /// <summary>
        /// Sets the key's clock from the database server's UTC time, using the user-key or
        /// transfer-key byte encoding, then reads it back through GetKeyTimeDuration, which throws
        /// if the two differ too much. The read-back check runs only after a successful write, and
        /// the write result is returned.
        /// </summary>
        private bool SetTimeToKey()
        {
            bool bSet = true;
            DateTime svrTime = dbEnginee.GetUTCDateInServer();
            if (encoderBridge.CurrentKeyInfo.IsUserKey)
            {
                byte[] theDateTime_w_bytes = ProtocolHelper.GetDateTimeWBytesForUserKey(
                    svrTime, svrTime.DayOfWeek);
                Logger.WriteCommand(string.Format("SetTimeToKey(): DateTime = {0}, DateTimeW = {1}",
                        svrTime,
                        ProtocolHelper.ToHexString(theDateTime_w_bytes)));
                bSet = encoderBridge.SetTimeToUserKey(theDateTime_w_bytes);
                if (bSet)
                {
                    // The set time is passed at minute precision, e.g. 14:05:59 becomes 1405 in
                    // the HHmm part.
                    GetKeyTimeDuration(EnumKeyType.UKEY, svrTime.ToString("yyyyMMddHHmm"));
                }
            }
            else
            {
                byte[] theDateTime_w_bytes = ProtocolHelper.GetDateTimeWBytes(
                    svrTime, svrTime.DayOfWeek);
                Logger.WriteCommand(string.Format("SetTimeToKey(): DateTime = {0}, DateTimeW = {1}",
                        svrTime,
                        ProtocolHelper.ToHexString(theDateTime_w_bytes)));
                bSet = encoderBridge.SetTimeToTransferKey(theDateTime_w_bytes);
                if (bSet)
                {
                    GetKeyTimeDuration(EnumKeyType.PKEY, svrTime.ToString("yyyyMMddHHmm"));
                }
            }
            return bSet;
        }

        /// <summary>
        /// Any key that is not a user key is queried as a transfer key.
        /// </summary>
        private bool GetKeyBatteryStatus(ref KeyBatteryStatusStructure keyBattery)
        {
            if (encoderBridge.CurrentKeyInfo.IsUserKey)
            {
                return encoderBridge.GetUserKeyBatteryStatus(ref keyBattery);
            }
            else
            {
                return encoderBridge.GetTransferKeyBatteryStatus(ref keyBattery);
            }
        }

        /// <summary>
        /// User key: one log read, saved on success. Transfer key: the status is read and its
        /// bounds checked, then up to LogNumber log sets and the lock events are fetched. The
        /// result is true only when every step attempted succeeded; a transfer key whose events
        /// still fail after two reads throws instead.
        /// </summary>
        private bool GetAccessAndEventLogs(ref TransferKeyStatusStructrue currentTranskeyStatus)
        {
            WriteLine("GetAccessAndEventLogs(): entering.....");
            bool bResult = false;

            int step = 1;
            bool bLogResult = true;
            if (encoderBridge.CurrentKeyInfo.IsUserKey)
            {
                List<UserKeyLogStructure> ulogs = new List<UserKeyLogStructure>();
                // step starts at 1 and the loop stops after 1, so this loop makes one attempt.
                for (; step <= 1; step++)
                {
                    bResult = encoderBridge.GetUserKeyLogs(ref ulogs);
                    if (bResult)
                    {
                        dbEnginee.UpdateUserKeyAccessLogs(encoderBridge.CurrentKeyInfo.KeySysName, 1, 1, ulogs);
                        break;
                    }
                    else
                        WriteLine("Failed to download logs of the current user key, try again");
                }
            }
            else//transfer key
            {
                bResult = encoderBridge.GetTransferKeyStatus(ref currentTranskeyStatus);
                if (bResult)
                {
                    ushort init_locks = currentTranskeyStatus.InitLocksNumber;
                    ushort del_locks = currentTranskeyStatus.DelLocksNumber;
                    ushort black_locks = currentTranskeyStatus.BlackListNumber;
                    ushort log_set_number = currentTranskeyStatus.LogNumber;
                    ushort event_set_number = currentTranskeyStatus.EventNumber;
                    // Counts above these limits (500 init, delete and blacklist entries, 250 log
                    // sets) end the call with false before anything else is read, e.g. a status
                    // reporting 600 deleted locks.
                    if (init_locks > 500 || del_locks > 500 || black_locks > 500 || log_set_number > 250)
                    {
                        WriteLine(string.Format("Transfer Key status error: init_locks(<=500)={0}, del_locks(<=500)={1},blacklist_locks(<=500)={2},loglist(<=250)={3},event_num={4}",
                                init_locks,
                                del_locks,
                                black_locks,
                                log_set_number,
                                event_set_number));
                        return false;
                    }
                    WriteLine(string.Format("GetAccessAndEventLogs(): got transKey status: init_locks={0}, del_locks={1},blacklist_locks={2},loglist={3},event_num={4}",
                        init_locks,
                        del_locks,
                        black_locks,
                        log_set_number,
                        event_set_number));

                    Thread.Sleep(50);
                    step = 1;
                    // With no log sets, bResult is still the status result, so bLogResult becomes
                    // true.
                    if (log_set_number > 0)
                    {
                        for (; step <= 1; step++)
                        {
                            Dictionary<byte[], List<LockLogStructure>> tlogs = new Dictionary<byte[], List<LockLogStructure>>();
                            bResult = GetLockLogs(log_set_number, ref tlogs);
                            Thread.Sleep(200);
                            if (bResult)
                            {
                                break;
                            }
                        }
                    }
                    bLogResult = bResult;
                    Logger.WriteCommand("GetAccessAndEventLogs(). GetLockLogs step done, bResult=" + bResult);
                    step = 2;
                    // step counts down from 2, giving up to two event reads 50 ms apart.
                    if (event_set_number > 0)
                    {
                        for (; step > 0; step--)
                        {
                            List<LockEventStructure> events = new List<LockEventStructure>();
                            bResult = encoderBridge.GetLockEvents(ref events);
                            Logger.WriteCommand("GetAccessAndEventLogs(). for GetLockEvents() bResult=" + bResult);
                            if (bResult)//at transfer key
                            {
                                // Times only the database save of the events.
                                DateTime t1 = DateTime.Now;
                                dbEnginee.UpdateTransferKeyEvents(encoderBridge.CurrentKeyInfo.KeySysName, 0, 0, events);
                                float dutyTime = float.Parse(ProtocolHelper.CalcDurationSeconds(t1, DateTime.Now));
                                // If saving took longer than the key's Timeout in ms, the thread
                                // sleeps SleepTime ms, handshakes again with up to three retries
                                // and returns at once; e.g. a save of 3.2 s against a Timeout of
                                // 2500 gives 3200 > 2500.
                                if (dutyTime * 1000 > this.encoderBridge.CurrentKeyInfo.Timeout)
                                {
                                    Thread.Sleep(this.encoderBridge.CurrentKeyInfo.SleepTime);
                                    Logger.WriteCommand(string.Format("Update transfer key events time out, sleep {0} second to " +
                                        "make sure transfer key is sleep and then re-handshake with key.",
                                        this.encoderBridge.CurrentKeyInfo.SleepTime / 1000.0));
                                    bResult = this.HandShakeWithKey(3);
                                    return bResult && bLogResult;
                                }
                                break;
                            }
                            else
                            {
                                Thread.Sleep(50);
                                WriteLine("GetAccessAndEventLogs(): get lockevents failed, retrying......");
                            }
                        }

                        // Both event reads failed. The exception reaches Run through the workflow
                        // and ends the key cycle with Error.
                        if (!bResult)
                            throw new Exception("GetAccessAndEventLogs(): get locklogs and lockevents with retry failed......");
                    }
                }
            }

            bResult = bResult && bLogResult;
            WriteLine("GetAccessAndEventLogs(): leaving....., bResult=" + bResult);
            return bResult;
        }

        /// <summary>
        /// Erases the key and marks it deleted in the database. For a transfer key, an exception
        /// whose message is exactly "Read report to device failed!" still marks the database, while
        /// other exceptions are swallowed with no database change; exceptions from the user-key
        /// erase propagate.
        /// </summary>
        private void DeleteKey()
        {
            bool bResult = false;
            if (encoderBridge.CurrentKeyInfo.IsUserKey)
            {
                bResult = encoderBridge.EraseUserKey();
            }
            else
            {
                try
                {
                    bResult = encoderBridge.EraseTransferKey();
                }
                catch (Exception ex)
                {
                    if (!bResult &&
                        ex.Message == "Read report to device failed!")
                    {
                        dbEnginee.UpdateKeyStatusAfterDelete(encoderBridge.CurrentKeyInfo.KeyType,
                            encoderBridge.CurrentKeyInfo.KeySysName, 0, 0);
                    }
                }
            }

            if (bResult)
            {
                dbEnginee.UpdateKeyStatusAfterDelete(encoderBridge.CurrentKeyInfo.KeyType,
                encoderBridge.CurrentKeyInfo.KeySysName, 0, 0);
            }
            WriteLine("DeleteKey(): leaving.....");
        }

        /// <summary>
        /// Logs the version bytes as ASCII text whether or not the read succeeded.
        /// </summary>
        private bool GetKeyVersion(ref KeyVersionStructure keyVersion)
        {
            bool bResult = false;
            if (encoderBridge.CurrentKeyInfo.IsUserKey)
            {
                bResult = encoderBridge.GetUserKeyVersion(ref keyVersion);
                WriteLine("User key version=" + System.Text.Encoding.ASCII.GetString(keyVersion.Version));
            }
            else
            {
                bResult = encoderBridge.GetTransferKeyVersion(ref keyVersion);
                WriteLine("Transfer key version=" + System.Text.Encoding.ASCII.GetString(keyVersion.Version));
            }
            return bResult;
        }

        /// <summary>
        /// Updates a key's rights in two passes: rights flagged Deleted or Changed are removed
        /// first, then Added or Changed ones are written, so a Changed right is removed and written
        /// again. E.g. A Added, B Changed, C Deleted removes B and C, then writes A and B. A pass
        /// runs only when its structure has rights, and a failed device write throws from the
        /// helper.
        /// </summary>
        private bool UpdateKeyAccessRights(UserKey key)
        {
            bool bResult = true;
            try
            {
                if (key.AccessRightList.Count > 0)
                {
                    if (bResult)
                    {
                        UserKeyStructure ukey = GetUserKeyPendingDeleteAccessRights(key);
                        if (ukey.HasAccessRight)
                        {
                            bResult = DeleteAccessRight(ukey, true);
                        }
                    }
                    if (bResult)
                    {
                        UserKeyStructure ukey = GetUserKeyPendingSetAccessRights(key);
                        if (ukey.HasAccessRight)
                        {
                            bResult = SetAccessRight(ukey, true);
                        }
                    }
                }
                else
                {
                    WriteLine("No access right to update.");//just for logref
                    return bResult;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return bResult;
        }

        /// <summary>
        /// EventProcessCreateTransKey is set in the finally, so the create call is released on
        /// success, failure or exception; OperationResult is set to true here only on success.
        /// </summary>
        private bool InitializeNewTransKey(TransKey transKey)
        {
            bool bResult = false;
            try
            {
                byte keyType = 0;//0:new or init,1:dump
                WriteLine("InitializeNewTransKey() entering");
                bResult = encoderBridge.InitializeTransferKey(transKey.SystemName,
                        transKey.SystemCode, keyType);
                if (bResult)
                {
                    encoderBridge.CurrentKeyInfo.Reset((byte)EnumKeyType.PKEY,
                        transKey.SystemName,
                        transKey.SystemCode);
                    serviceInstance.OperationResult = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                serviceInstance.EventProcessCreateTransKey.Set();
            }
            return bResult;
        }

        /// <summary>
        /// process call back from web services: 
        /// (lockName,lockCode) is recognized a unique lock with a unique lockGroup(lockGroupName, lockGroupCode)
        /// </summary>
        private bool UploadInitializLocks(List<LockStructure> ilocks)
        {
            bool bResult = false;
            // Every lock is attempted and each success is marked in the database; the value
            // returned is that of the last write.
            foreach (LockStructure lstr in ilocks)
            {
                bResult = encoderBridge.WriteBlankLockInfoToTransferKey(lstr.LockSysName,
                                                                        lstr.LockSysCode,
                                                                        lstr.LockGroupSysName,
                                                                        lstr.LockGroupSysCode);
                if (bResult)
                {
                    dbEnginee.UpdateLockStatusAfterInitilized(lstr.LockSysName, 1, 1);
                }
            }
            return bResult;
        }

        /// <summary>
        /// Sends deletions in order and stops at the first failure. Each sent lock is marked in the
        /// database immediately, so after a partial run the earlier ones stay recorded.
        /// </summary>
        private bool UploadDeleteLocks(List<LockStructure> dlocks)
        {
            WriteLine("UploadDeleteLocks():entering.....");
            bool bResult = false;
            foreach (LockStructure lock_ele in dlocks)
            {
                bResult = encoderBridge.DeleteLock(lock_ele.LockSysName,
                    lock_ele.LockSysCode);
                if (!bResult)
                    break;
                dbEnginee.UpdateLockAfterDeleteSendToTransKey(lock_ele.LockSysName, 1, 1);
            }
            WriteLine("UploadDeleteLocks():leaving.....");
            return bResult;
        }

        /// <summary>
        /// Compares the key's init, delete and blacklist counts with the expected ones. On any
        /// mismatch the key is erased and initialized again with its current identity, and the
        /// result reflects those steps; matching counts return the status read's result.
        /// </summary>
        private bool VerifyTransKeyStatus(int iniLockCount, int dLockCount, int bLockCount)
        {
            WriteLine("VerifyTransKeyStatus(): entering....");
            bool bResult = false;
            TransferKeyStatusStructrue transKeyStatus = new TransferKeyStatusStructrue();

            bResult = encoderBridge.GetTransferKeyStatus(ref transKeyStatus);
            if (!bResult)
            {
                WriteLine("VerifyTransKeyStatus(): GetTransferKeyStatus failed.");
            }

            if (transKeyStatus.InitLocksNumber != iniLockCount ||
                transKeyStatus.DelLocksNumber != dLockCount ||
                transKeyStatus.BlackListNumber != bLockCount)
            {
                if (bResult)
                    bResult = encoderBridge.EraseTransferKey();
                if (bResult)
                    bResult = encoderBridge.InitializeTransferKey(encoderBridge.CurrentKeyInfo.KeySysName,
                        encoderBridge.CurrentKeyInfo.KeySysCode, 0);

                if (!bResult)
                    WriteLine("VerifyTransKeyStatus(): EraseTransferKey failed.");
                if (!bResult)
                    WriteLine("VerifyTransKeyStatus(): InitializeTransferKey failed.");
            }
            WriteLine("VerifyTransKeyStatus(): leaving.... bResult=" + bResult);
            return bResult;
        }
        /// <summary>
        /// Writes blacklist entries in order and stops at the first failure. Each sent entry is
        /// recorded in the database with its key names, its lock and this transfer key's name.
        /// </summary>
        private bool UploadBlackLists(List<BlackListStructure> blocks)
        {
            WriteLine("UploadBlackLists():entering.....");
            bool bResult = false;
            foreach (BlackListStructure b in blocks)
            {

                bResult = encoderBridge.WriteLockBlackListToTransferKey(b);
                if (bResult)
                {
                    this.dbEnginee.UpdateBlackListAfterSendToTransKey(
                        b.KeySysNameList, b.LockSysName, 1, 1, encoderBridge.CurrentKeyInfo.KeySysName);
                }
                else
                    break;

            }
            WriteLine("UploadBlackLists():leaving.....");
            return bResult;
        }

        /// <summary>
        /// Writes temporary, then permanent, then weekly rights. Any failed write throws and names
        /// the lock. With doWriteDb, each dictionary key is marked sent right after its write, so
        /// rights written before a failure stay recorded. Returns the last write's result, which is
        /// false when all three dictionaries are empty or null.
        /// </summary>
        private bool SetAccessRight(UserKeyStructure ukey, bool doWriteDb)
        {
            bool bResult = false;
            WriteLine("SetAccessRight():entering....");
            if (ukey.TemporaryRights != null && ukey.TemporaryRights.Count > 0)
            {
                WriteLine("SetAccessRight();ukey.TemporaryRights count = " + ukey.TemporaryRights.Count);
                Dictionary<int, TemporaryAccessRightContentStructure>.Enumerator iter =
                    ukey.TemporaryRights.GetEnumerator();
                while (iter.MoveNext())
                {
                    KeyValuePair<int, TemporaryAccessRightContentStructure> entry = iter.Current;
                    WriteLine(string.Format("Start Time: {0}", ProtocolHelper.ToHexString(entry.Value.StartDateTime)));
                    WriteLine(string.Format("End Time:{0}", ProtocolHelper.ToHexString(entry.Value.EndDateTime)));
                    // Each rights type is written with the same second argument, 2.
                    bResult = encoderBridge.SetTemporaryAccessRight(entry.Value, 2);
                    if (!bResult)
                    {
                        throw new Exception(string.Format("fail to set temporary access right to lock [id:{0}]",
                            ProtocolHelper.ToHexString(entry.Value.LK_LKG_ID)));
                    }
                    if (doWriteDb)
                        dbEnginee.UpdateUserKeyAfterAccessRightSent(entry.Key);
                }
                WriteLine("SetAccessRight():temporaryRights....");
            }
            if (ukey.PermanentRights != null && ukey.PermanentRights.Count > 0)
            {
                WriteLine("SetAccessRight();ukey.PermanentRights count = " + ukey.PermanentRights.Count);
                Dictionary<int, PermanentAccessRightContentStructure>.Enumerator iter =
                    ukey.PermanentRights.GetEnumerator();
                while (iter.MoveNext())
                {
                    KeyValuePair<int, PermanentAccessRightContentStructure> entry = iter.Current;
                    bResult = encoderBridge.SetPermanentAccessRight(entry.Value, 2);
                    if (!bResult)
                    {
                        throw new Exception(string.Format("fail to set permanent access right to lock [id:{0}]",
                            ProtocolHelper.ToHexString(entry.Value.LK_LKG_ID)));
                    }
                    if (doWriteDb)
                        dbEnginee.UpdateUserKeyAfterAccessRightSent(entry.Key);
                }
                WriteLine("SetAccessRight():permanentRights....");
            }


            if (ukey.WeeklyRights != null && ukey.WeeklyRights.Count > 0)
            {
                WriteLine("SetAccessRight();ukey.WeeklyRights count = " + ukey.WeeklyRights.Count);
                Dictionary<int, WeeklyAccessRightContentStructure>.Enumerator iter =
                   ukey.WeeklyRights.GetEnumerator();
                while (iter.MoveNext())
                {
                    KeyValuePair<int, WeeklyAccessRightContentStructure> entry = iter.Current;
                    WriteLine(string.Format("Start Date Time: {0}", ProtocolHelper.ToHexString(entry.Value.StartDateTime)));
                    WriteLine(string.Format("End Date Time:{0}", ProtocolHelper.ToHexString(entry.Value.EndDateTime)));
                    bResult = encoderBridge.SetWeeklyAccessRight(entry.Value, 2);
                    if (!bResult)
                    {
                        throw new Exception(string.Format("fail to set weekly access right to lock [id:{0}]",
                            ProtocolHelper.ToHexString(entry.Value.LK_LKG_SYSNAME)));
                    }
                    if (doWriteDb)
                        dbEnginee.UpdateUserKeyAfterAccessRightSent(entry.Key);
                }
                WriteLine("SetAccessRight():WeeklyRights....");
            }
            return bResult;
        }

        /// <summary>
        /// Counterpart of SetAccessRight for removal, with two differences: it starts true, so an
        /// empty structure succeeds, and an entry whose lock id is null skips the device call but
        /// is still marked in the database when doWriteDb is set.
        /// </summary>
        private bool DeleteAccessRight(UserKeyStructure ukey, bool doWriteDb)
        {
            bool bResult = true;
            WriteLine("DeleteAccessRight():entering....");
            if (ukey.TemporaryRights != null && ukey.TemporaryRights.Count > 0)
            {
                WriteLine("DeleteAccessRight();ukey.TemporaryRights count = " + ukey.TemporaryRights.Count);
                Dictionary<int, TemporaryAccessRightContentStructure>.Enumerator iter =
                    ukey.TemporaryRights.GetEnumerator();
                while (iter.MoveNext())
                {
                    KeyValuePair<int, TemporaryAccessRightContentStructure> entry = iter.Current;
                    if (entry.Value.LK_LKG_ID != null)
                    {
                        bResult = encoderBridge.DeleteAccessRight(entry.Value.LK_LKG_ID);
                    }
                    if (!bResult)
                    {
                        throw new Exception(string.Format("fail to delete temporary access right to lock [id:{0}]",
                            ProtocolHelper.ToHexString(entry.Value.LK_LKG_ID)));
                    }
                    if (doWriteDb)
                        dbEnginee.UpdateUKeyAfterDeletedAR(entry.Key);
                }
                WriteLine("DeleteAccessRight():temporaryRights....");
            }
            if (ukey.PermanentRights != null && ukey.PermanentRights.Count > 0)
            {
                WriteLine("DeleteAccessRight();ukey.PermanentRights count = " + ukey.PermanentRights.Count);
                Dictionary<int, PermanentAccessRightContentStructure>.Enumerator iter =
                    ukey.PermanentRights.GetEnumerator();
                while (iter.MoveNext())
                {
                    KeyValuePair<int, PermanentAccessRightContentStructure> entry = iter.Current;
                    if (entry.Value.LK_LKG_ID != null)
                    {
                        bResult = encoderBridge.DeleteAccessRight(entry.Value.LK_LKG_ID);
                    }
                    if (!bResult)
                    {
                        throw new Exception(string.Format("fail to delete permanent access right to lock [id:{0}]",
                            ProtocolHelper.ToHexString(entry.Value.LK_LKG_ID)));
                    }
                    if (doWriteDb)
                        dbEnginee.UpdateUKeyAfterDeletedAR(entry.Key);
                }
                WriteLine("DeleteAccessRight():permanentRights....");
            }


            if (ukey.WeeklyRights != null && ukey.WeeklyRights.Count > 0)
            {
                WriteLine("DeleteAccessRight();ukey.WeeklyRights count = " + ukey.WeeklyRights.Count);
                Dictionary<int, WeeklyAccessRightContentStructure>.Enumerator iter =
                   ukey.WeeklyRights.GetEnumerator();
                while (iter.MoveNext())
                {
                    KeyValuePair<int, WeeklyAccessRightContentStructure> entry = iter.Current;
                    if (entry.Value.LK_LKG_SYSNAME != null)
                    {
                        bResult = encoderBridge.DeleteAccessRight(entry.Value.LK_LKG_SYSNAME);
                    }
                    if (!bResult)
                    {
                        throw new Exception(string.Format("fail to delete weekly access right to lock [id:{0}]",
                            ProtocolHelper.ToHexString(entry.Value.LK_LKG_SYSNAME)));
                    }
                    if (doWriteDb)
                        dbEnginee.UpdateUKeyAfterDeletedAR(entry.Key);
                }
                WriteLine("DeleteAccessRight():WeeklyRights....");
            }
            if (bResult)
            {
                WriteLine("DeleteAccessRight():succeed.");
            }
            return bResult;
        }

        /// <summary>
        /// call [case 9]: renew access rights of userkey
        /// </summary>
        private bool RenewAccessRight(UserKeyStructure ukey)
        {
            // Renewed rights are written without database marking; the caller records them all at
            // once.
            bool bResult = true;
            if (ukey.HasAccessRight)
            {
                bResult = SetAccessRight(ukey, false);
                return bResult;
            }
            else
            {
                    WriteLine("No access right need to renew.");//just for logref
                return bResult;
            }
        }

        /// <summary>
        /// Fills CreatedLocks with each requested lock whose system name appears in at least one
        /// event, and succeeds only if every requested lock was found; e.g. 3 requested locks with
        /// events naming 2 of them gives 2 != 3 and false.
        /// </summary>
        private bool VerifyLockEvents(List<LockStructure> ilocks, List<LockEventStructure> lockEvents)
        {
            WriteLine("VerifyLockEvents(): entering...");
            serviceInstance.CreatedLocks.Clear();
            foreach (LockStructure lock_ele in ilocks)
            {
                for (int index = 0; index < lockEvents.Count; index++)
                {
                    if (ProtocolHelper.IsByteArrayEqual(lock_ele.LockSysName,lockEvents[index].LockSysName))
                    {
                        // Breaking after the first match adds each requested lock at most once,
                        // however many of its events there are.
                        this.serviceInstance.CreatedLocks.Add(lock_ele.LockSysName);
                        break;
                    }
                }
            }
            WriteLine("VerifyLockEvents(): leaving... total lock count=" + ilocks.Count.ToString() +
                " created locks count=" + this.serviceInstance.CreatedLocks.Count.ToString());
            return this.serviceInstance.CreatedLocks.Count == ilocks.Count ? true : false;
        }

        /// <summary>
        /// Builds one LockStructure per Lock, in the same order, from the name and code of the lock
        /// and of its group.
        /// </summary>
        private List<LockStructure> GenerateLockStructures(List<Lock> list)
        {
            List<LockStructure> ilocks = new List<LockStructure>();
            foreach (Lock l in list)
            {
                LockStructure lstr = new LockStructure();
                lstr.Initialize(l.SystemName, l.SystemCode, l.LockGroupSystemName, l.LockGroupSystemCode);
                ilocks.Add(lstr);
            }
            return ilocks;
        }

        /// <summary>
        /// Builds a copy of the key that holds only rights flagged Deleted or Changed, converted
        /// with the second argument false, while new-key setup passes true.
        /// </summary>
        private UserKeyStructure GetUserKeyPendingDeleteAccessRights(UserKey key)
        {
            UserKey ukey = new UserKey();
            ukey.SystemName = key.SystemName;
            ukey.SystemCode = key.SystemCode;
            List<AccessRight> temp = new List<AccessRight>();
            foreach (AccessRight right in key.AccessRightList)
            {
                if (right.EntityStatus == EnumEntityStatus.Deleted
                    || right.EntityStatus == EnumEntityStatus.Changed)
                {
                    temp.Add(right);
                }
            }
            ukey.AccessRightList.AddRange(temp);
            UserKeyStructure uk = AccessRightUtil.GenerateUserKeyStructure(ukey, false);
            return uk;
        }

        /// <summary>
        /// Same as above, for rights flagged Added or Changed.
        /// </summary>
        private UserKeyStructure GetUserKeyPendingSetAccessRights(UserKey key)
        {
            UserKey ukey = new UserKey();
            ukey.SystemName = key.SystemName;
            ukey.SystemCode = key.SystemCode;
            List<AccessRight> temp = new List<AccessRight>();
            foreach (AccessRight right in key.AccessRightList)
            {
                if (right.EntityStatus == EnumEntityStatus.Added
                    || right.EntityStatus == EnumEntityStatus.Changed)
                {
                    temp.Add(right);
                }
            }
            ukey.AccessRightList.AddRange(temp);
            UserKeyStructure uk = AccessRightUtil.GenerateUserKeyStructure(ukey, false);
            return uk;
        }


        /// <summary>
        /// Returns the absolute elapsed time in seconds as text, built from the hours, minutes,
        /// seconds and milliseconds parts; e.g. 1 h 2 min 3 s 450 ms gives 3723 * 1000 + 450 =
        /// 3723450, which divided by 1000 gives "3723.45".
        /// </summary>
        private string CalcDurationSeconds(TimeSpan tStart, TimeSpan tEnd)
        {
            string dDuration = string.Empty;
            int iTimePassed = 0;

            TimeSpan duration = tEnd.Subtract(tStart).Duration();

            int iHours = duration.Hours;
            int iMinutes = duration.Minutes;
            int iSeconds = duration.Seconds;
            int iMiseconds = duration.Milliseconds;

            iTimePassed = 3600 * iHours + iMinutes * 60 + iSeconds;
            if (iMiseconds > 0)
            {
                dDuration = ((iTimePassed * 1000 + iMiseconds) / 1000f).ToString();
            }
            return dDuration;
        }

        private void GetKeyCurrentTime(EnumKeyType keyType)
        {
        }

        /// <summary>
        /// Reads the key's clock back and compares it with the time just written, both at minute
        /// precision. A difference above 120 from ProtocolHelper.CalcDurationSeconds throws, which
        /// ends the calling workflow.
        /// </summary>
        private void GetKeyTimeDuration(EnumKeyType keyType, string setTime)
        {
            string keytime = string.Empty;
            if (keyType == EnumKeyType.UKEY)
            {
                encoderBridge.GetKeyCurrentTime(keyType, ref keytime);
            }
            else if (keyType == EnumKeyType.PKEY)
            {
                encoderBridge.GetKeyCurrentTime(keyType, ref keytime);
            }
            Thread.Sleep(50);

            WriteLine(string.Format("Key type: {0}, Set time:{1}, Got time:{2}", keyType.ToString(), setTime, keytime));
            // The set time was formatted with the same pattern, so both strings parse the same
            // way; an empty or malformed read-back makes ParseExact throw FormatException.
            DateTime tSet = DateTime.ParseExact(setTime, "yyyyMMddHHmm", null);
            DateTime tGet = DateTime.ParseExact(keytime, "yyyyMMddHHmm", null);
            string tDuration = ProtocolHelper.CalcDurationSeconds(tSet, tGet);
            if (Math.Abs(decimal.Parse(tDuration)) > 120)
            {
                throw new Exception("The duration between setting time and getting time is out of allow range, Maybe the RTC is broken.");
            }

        }


        #endregion



        #endregion

    }
}
