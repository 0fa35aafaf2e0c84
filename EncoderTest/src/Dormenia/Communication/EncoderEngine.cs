/*
 * Drives a USB key encoder on a background thread: it connects to the encoder, repeatedly
 * handshakes with whatever key is inserted, and runs either a transfer-key or a user-key workflow
 * on it. Each workflow pulls pending work from a remote service (through DBHelper's ITransferkey)
 * and from the local database engine, writes time, access rights, lock lists or blacklists to the
 * key through ACEncoderBridge, reads logs and events back into the database, and posts status
 * strings to the service. Progress for the inserted key is cached in instance fields, so a
 * workflow that reruns on every loop pass skips steps it has already finished; these caches are
 * cleared when the key handshake fails or an exception reaches the loop. A hosted service instance
 * shares readiness, key info and completion events with the engine. Callers build the engine with
 * a USB device, call Start, and then call ResumeEngine so the loop can proceed.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.ServiceModel;
using System.Linq;

using Dormenia.Common;
using Dormenia.Common.Entities;
using Dormenia.Common.Enums;
using Dormenia.DataAccess;
using MineRia;
using Dormenia.Communication.Protocol;
using GarvaRix;

namespace Dormenia.Communication
{
    /// <summary>
    /// Key encoder engine. Core functions to talk with keys
    /// </summary>
    public class EncoderEngine
    {
        /// <summary>
        /// Gate for the worker loop. It is created unsignaled, so Run blocks on it until
        /// ResumeEngine sets it. PauseEngine resets it, and the loop then halts at its next
        /// WaitOne, either before connecting to the encoder or before the next key handshake.
        /// </summary>
        private ManualResetEvent eventDoRun;

        public delegate void MessageEventHandler(object sender, string msg);
        public delegate void StatusEventHandler(object sender, EnumEncoderStatus encoderStatus);
        public delegate void KeyInfoEventHandler(object sender, KeyInformation keyInfo);
        public delegate void CloseStatusWindowHanlder();

        /// <summary>
        /// Event which indicate a message need to be push to UI
        /// </summary>
        public event MessageEventHandler OnProcessMessage;
        /// <summary>
        /// Raised by SetStatus each time the engine stores a new status, including repeated Idle
        /// statuses on every pass with no key.
        /// </summary>
        public event StatusEventHandler statusEvent;
        /// <summary>
        /// Raised after every key handshake with the bridge's current key info, whether or not the
        /// handshake succeeded.
        /// </summary>
        public event KeyInfoEventHandler keyInfoEvent;
        /// <summary>
        /// Raised just before a blank user key or blank transfer key is initialized, and just
        /// before lock records are written to a transfer key.
        /// </summary>
        public event CloseStatusWindowHanlder CloseStatusWindowEvent;


        /// <summary>
        /// Cleared while a blank key is initialized or locks are created, and set when a normal
        /// user-key or transfer-key pass begins. The property's lock makes a value written on the
        /// engine thread visible to readers on other threads.
        /// </summary>
        private bool allowBubbleMsg = false;
        private object lkObj = new object();

        public bool AllowBubbleMsg
        {
            get
            {
                lock (lkObj)
                {
                    return allowBubbleMsg;
                }
            }
            set
            {
                lock (lkObj)
                {
                    allowBubbleMsg = value;
                }
            }
        }

        /// <summary>
        /// Row id from the first row of the transfer-key init query. It is used in the init_start
        /// and init_Completed status posts, including the init_Completed post in the normal
        /// transfer-key flow. That post reuses whatever value the last blank-key pass stored, or 0
        /// if no blank-key pass has run on this instance.
        /// </summary>
        public int transRowId;

        /// <summary>
        /// Retry count passed to each bridge call that writes a temporary, permanent or weekly
        /// access right to a key.
        /// </summary>
        private const int ALLOWRETRY = 2;

        #region Fields
        /// <summary>
        /// Static, so every engine instance and the static userID property share one value. Both
        /// constructors can overwrite it, and the workflows read it for every service query and
        /// status post.
        /// </summary>
        private static int currentUserID;               //Store the login user's ID
        private int loggedUserID;
        #endregion

        #region  private properties
        private TransKeyNew transKeyNew = null;
        /// <summary>
        /// Set only by VerifyLockEvents, when any scanned lock event has status 0.
        /// </summary>
        private bool isTransferkeyPullOut = false;
        private EnumEncoderStatus status = EnumEncoderStatus.Idle;

        /// <summary>
        /// Local database engine used for login status, battery and version, logs, events, access
        /// rights, blacklists and last-seen updates.
        /// </summary>
        private CommandDBEnginee dbEnginee;
        /// <summary>
        /// Bridge that carries every encoder and key command. Its send and receive events feed the
        /// log handlers below, and its CurrentKeyInfo describes the key from the most recent
        /// handshake.
        /// </summary>
        private ACEncoderBridge encoderBridge;
        private Thread encoderEngineThread;
        private usbReferenceDevice usbDevice;

        private ServiceHost mineRia = null;
        /// <summary>
        /// Single instance handed to the ServiceHost, so the engine and the hosted service share
        /// this object. The engine sets IsReady, KeyInfo and OperationResult on it, fills
        /// CreatedLocks, and signals its completion events.
        /// </summary>
        private MineRia.MineRia serviceInstance = null;

        #region tk status parameters
        /// <summary>
        /// Cached results for the transfer-key workflow. Each table is fetched from the service
        /// once and each flag is set once its step succeeds, so later passes with the same key
        /// reuse them instead of repeating the step. Every reset block in Run and in
        /// ExecuteTransferkeyWorkflow clears all of them together.
        /// </summary>
        private DataTable TKInitoutputParas = null;
        private DataTable TKLockInitoutputParas = null;
        private DataTable TKDeleteData = null;
        private DataTable TKPendingDeleteLocks = null;
        private List<BlackListStructure> TKBlackListLocks = null;
        /// <summary>
        /// Set when a blank transfer key is handled, and read in the next non-blank pass as part of
        /// the same-key check.
        /// </summary>
        private bool isTKBlankKey = false;
        private bool isTimeSetToTK = false;
        private bool isTKBatteryUpdatedinDB = false;
        private bool isTKInitStatusUpdated = false;
        private bool isTKUpdateLockInit = false;
        private bool isTKGetLogs = false;
        private bool isTKDeleteUpdated = false;
        /// <summary>
        /// Status read along with the logs. Later passes reuse it once isTKGetLogs is set, because
        /// the logs are not downloaded a second time.
        /// </summary>
        private TransferKeyStatusStructrue currentTranskeyStatus_BK = new TransferKeyStatusStructrue();
        #endregion
        #region uk status parameters
        /// <summary>
        /// Cached results for the user-key workflow. They work the same way as the transfer-key
        /// caches and are cleared by Run's reset blocks and by the user workflow's own catch.
        /// </summary>
        private DataTable UKInitoutputParas = null;
        private DataTable UKDeleteData = null;
        private List<AccessRight> updatedRights = null;
        private bool isUKBatteryStatusUpdated = false;
        private bool isUKInitStartUpdated = false;
        private bool isUKLogUpdated = false;
        private bool isUKDeleteKeyupdated = false;
        private bool isTimeSetToUK = false;
        /// <summary>
        /// Status saved when the user-key logs were downloaded. It is reused when isUKLogUpdated
        /// skips a second download.
        /// </summary>
        private TransferKeyStatusStructrue UKcurrentTranskeyStatus_bk = new TransferKeyStatusStructrue();
        
        #endregion

        #endregion

        #region Public properties

        /// <summary>
        /// Property which indicate the user logged that used to start the encoder engine. Static because it's start from reader windows service
        /// </summary>
        public static int userID
        {
            get
            {
                return currentUserID;
            }
            set
            {
                currentUserID = value;
            }
        }

        /// <summary>
        /// Property which indicate the user logged that used to start the encoder engine. This is used by release tool
        /// </summary>
        public int LoggeduserID
        {
            get
            {
                return loggedUserID;
            }
            set
            {
                loggedUserID = value;
            }
        }
        #endregion

        /// <summary>
        /// Shared counter that numbers outgoing commands in the log. Plus increments the counter
        /// and returns the new value, and Num returns the value without changing it, so the error
        /// and end lines of a command carry the same number as its start line.
        /// </summary>
        public class LineNum
        {
            private static int _num = 0;
            public static int Plus
            {
                get
                {
                    return ++_num;
                }
            }

            public static int Num
            {
                get
                {
                    return _num;
                }
            }
        }

        /// <summary>
        /// Start timestamp, in ticks since year one, for the command now in flight. The send
        /// handler resets it when a command starts, and the receive handler measures the elapsed
        /// time from it.
        /// </summary>
        System.TimeSpan tStart;

        public EncoderEngine(int LoggedInuserId)
        {
            // Only the shared static user ID is set here. This constructor builds no bridge,
            // thread, gate or service host.
            userID = LoggedInuserId;
            
        }

        /// <summary>
        /// Wires the bridge's send and receive events to the log handlers, then creates the worker
        /// thread, the database engine and the run gate, and finally hosts the service. The thread
        /// is only created here; Start launches it.
        /// </summary>
        public EncoderEngine(usbReferenceDevice theUsbDevice)
        {
            this.OnExiting = false;
            this.usbDevice = theUsbDevice;

            encoderBridge = new ACEncoderBridge();
            encoderBridge.ReferenceUsbDevice = usbDevice;
            encoderBridge.OnReceivedFromEncoder += new ACEncoderBridge.ResponseEventHandler(EncoderBridge_OnReceivedFromEncoder);
            encoderBridge.OnSendCommandToEncoder += new ACEncoderBridge.CommandEventHandler(EncoderBridge_OnSendCommandToEncoder);

            // 1 start the engine thread
            encoderEngineThread = new Thread(Run);
            encoderEngineThread.Name = "CommandEngine";
            // As a background thread, it does not keep the process alive when all foreground
            // threads have ended.
            encoderEngineThread.IsBackground = true;

            // 2 initial the database engine and message process engine
            dbEnginee = new CommandDBEnginee();

            // 3 start the engine resume/pause event
            eventDoRun = new ManualResetEvent(false);

            // 4 Start the service after doing all other initializing work, as we need to signal the service to appear the error or success whatever status.
            bool bResult = StartMineRia();
            // A failure to host the service is only reported through WriteLine, and construction
            // still completes. The command timer starts only when hosting succeeds.
            if (!bResult)
            {
                WriteLine("WCF server service failed to start. Please exit the application.");
            }
            else
                tStart = new System.TimeSpan(System.DateTime.Now.Ticks);
        }

        /// <summary>
        /// Start the whole engine thread
        /// </summary>
        public void Start()
        {
            // Thread.Start can succeed only once per thread object, so a second call raises
            // ThreadStateException.
            encoderEngineThread.Start();
        }

        /// <summary>
        /// BitConverter.ToString renders bytes as hyphen-separated hex; for example, bytes 0x0A and
        /// 0xFF become "0A-FF". Unlike WriteLine, the UI copy gets no trailing newline, while the
        /// log copy does.
        /// </summary>
        public void WriteBytes(byte[] msgBytes)
        {
            string strMessage = BitConverter.ToString(msgBytes);

            if (OnProcessMessage != null)
            {
                OnProcessMessage(this, strMessage);
            }
            Logger.WriteCommand(strMessage + Environment.NewLine);
        }

        /// <summary>
        /// Every progress line goes to any OnProcessMessage subscribers, which receive it on the
        /// calling thread (usually the engine thread), and also to the command log, each with a
        /// newline appended.
        /// </summary>
        public void WriteLine(string message)
        {
            

            if (OnProcessMessage != null)
            {
                OnProcessMessage(this, message + Environment.NewLine);
            }
            Logger.WriteCommand(message + Environment.NewLine);
        }

        /// <summary>
        /// Creates the shared service object, hosts it as a singleton ServiceHost and opens it. Any
        /// exception is written as a message, and the method returns false instead of throwing.
        /// </summary>
        private bool StartMineRia()
        {
            bool bResult = true;
            try
            {
                serviceInstance = new MineRia.MineRia();
                mineRia = new ServiceHost(serviceInstance);
                // Open is called unless the host is already in the Opening state; a newly created
                // host is in the Created state, so Open normally runs.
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
        /// Tears down the host and clears the field, so a second call finds null and does nothing.
        /// </summary>
        private void StopMineRia()
        {
            if (mineRia != null)
            {
                mineRia.Abort();
                mineRia.Close();
                mineRia = null;
            }
        }

        #region 
        /// <summary>
        /// The service is marked not ready before the gate closes, so the service reports unready
        /// for the whole time the loop is paused.
        /// </summary>
        public void PauseEngine()
        {
            serviceInstance.IsReady = false;
            eventDoRun.Reset();
        }

        public void ResumeEngine()
        {
            serviceInstance.IsReady = true;
            eventDoRun.Set();
        }
        #endregion

        #region [Encoder engine related]
        /// <summary>
        /// Exit flag polled by Run before and after each wait on the gate. To stop the loop, a
        /// caller sets this flag and opens the gate so the thread can see it.
        /// </summary>
        public bool OnExiting
        {
            get;
            set;
        }

        /// <summary>
        /// Logs each stage of an outgoing command. Start takes a new line number, logs the message
        /// and resets the timer. Error and End reuse the current line number, and End writes a line
        /// only when the command succeeded.
        /// </summary>
        private void EncoderBridge_OnSendCommandToEncoder(object sender, CommandEventArgs e)
        {

            if (e.CommandStatus == EnumCommandsStatus.Start)
            {

                WriteLine((LineNum.Plus) + ":" + string.Format("Start to send command: {0}", e.CommandType.ToString()));
                WriteLine(LineNum.Num + ":Sent: " + e.Message);
                tStart = new System.TimeSpan(System.DateTime.Now.Ticks);
                
                WriteLine("Sent Time:"+DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss.fff tt"));
            }
            else if (e.CommandStatus == EnumCommandsStatus.Error)
            {
                WriteLine(LineNum.Num + ":" + string.Format("Error: {0}", e.Message));
            }
            else if (e.CommandStatus == EnumCommandsStatus.End)
            {
                if (e.IsSuccess)
                {
                    WriteLine(LineNum.Num + ":" + string.Format("Command: {0} sent successfully.", e.CommandType.ToString()));
                }
            }
        }

        /// <summary>
        /// Logs each encoder reply and the seconds elapsed since the last command started. Replies
        /// to SetTemporaryAccessRight1 and to the command types numbered 141 and 149 go only to the
        /// command log, so they never reach the UI subscribers.
        /// </summary>
        private void EncoderBridge_OnReceivedFromEncoder(object sender, ResponseEventArgs e)
        {
           
            if (e.IsSuccess)
            {
                if (e.CommandType == EnumCommandsType.SetTemporaryAccessRight1 || (int)e.CommandType == 141 || (int)e.CommandType == 149)
                {
                    Logger.WriteCommand(e.ReceivedMessage + Environment.NewLine);
                    Logger.WriteCommand("End Time:"+ DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss.fff tt")+ Environment.NewLine);
                    System.TimeSpan _tEnd1 = new System.TimeSpan(System.DateTime.Now.Ticks);
                    Logger.WriteCommand("Execute Time1: " + CalcDurationSeconds(tStart, _tEnd1)+ Environment.NewLine);
                }
                else
                {
                    WriteLine(e.ReceivedMessage);
                    WriteLine("End Time:" + DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss.fff tt"));

                    System.TimeSpan _tEnd1 = new System.TimeSpan(System.DateTime.Now.Ticks);
                    WriteLine("Execute Time2: " + CalcDurationSeconds(tStart, _tEnd1));
                }
                
            }
            else
            {
                WriteLine(e.ReceivedMessage);
                System.TimeSpan _tEnd1 = new System.TimeSpan(System.DateTime.Now.Ticks);
                WriteLine("Execute Time3: " + CalcDurationSeconds(tStart, _tEnd1));
                
            }
                    
        }

        /// <summary>
        /// Only a handshake with the encoder that reports NoEncoder maps to text; every other
        /// command and error pair returns an empty string.
        /// </summary>
        private string GetErrorMessage(EnumCommandsType cmdType, EnumResponseError errorIndex)
        {
            string msg = string.Empty;
            switch (cmdType)
            {
                case EnumCommandsType.HandShakeWithEncoder1:
                    if (errorIndex == EnumResponseError.NoEncoder)
                    {
                        msg = "encoder not found.";
                    }
                    break;
                default:
                    break;
            }
            return msg;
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
        /// KeyLoop is both the pause between key passes in Run and the default wait between
        /// handshake retries.
        /// </summary>
        public class WaitTime
        {
            public const int KeyLoop = 4500;
            public const int KeyLoopNoKey = 3000;
        }

        /// <summary>
        /// Detaches all USB devices, waits one second, searches again for the target device, then
        /// waits 300 ms before the next connect attempt.
        /// </summary>
        private void DeviceDetachAndReattach()
        {
            usbDevice.detachAllUsbDevice();
            Thread.Sleep(1000);
            usbDevice.findTargetDevice();
            Thread.Sleep(300);
        }

        /// <summary>
        /// Set the current status of the encoder
        /// </summary>
        /// <param name="theStatus"></param>
        private void SetStatus(EnumEncoderStatus theStatus)
        {
            // The status is stored before the event is raised, so handlers always see the new
            // value.
            status = theStatus;
            if (statusEvent != null)
            {
                statusEvent(this, status);
            }
        }

        /// <summary>
        /// Outer loop: wait at the gate, connect to the encoder, then enter an inner loop that
        /// handshakes with the key and runs the matching workflow roughly every 4.5 seconds. The
        /// inner loop breaks back to a reconnect when the USB device detaches or when any exception
        /// reaches it.
        /// </summary>
        private void Run()
        {
            int connectFail = 0;
            // Counts consecutive failed or throwing encoder connects. It is cleared after a
            // successful connect and after each detach-and-reattach.
            int deviceDetachedTime = 0;
            while (!OnExiting)
            {
                eventDoRun.WaitOne();

              

                // Checked again after the gate opens, because a shutdown may set OnExiting and
                // open the gate at the same time.
                if (OnExiting)
                    return;
                bool bResult = false;

                //Connect to encoder, After connect to encoder, send out the most recent user ID to encoder
                try
                {
                    bResult = encoderBridge.ConnectToEncoder();
                    if (!bResult)
                    {
                        WriteLine("Error: EncoderEngine:Run(): Failed to handshake with encoder, retry once_not connected");
                        WriteLine("Error: EncoderEngine:Run(): Failed to handshake with encoder, retry once");
                        // With the check at greater than 5, failures 1 through 6 each sleep 100 ms
                        // and increment the counter. On the 7th consecutive failure the counter is
                        // 6, so the device is detached and reattached and the count restarts.
                        if (deviceDetachedTime > 5)
                        {
                            DeviceDetachAndReattach();
                            deviceDetachedTime = 0;
                            continue;
                        }
                        Thread.Sleep(100);
                        deviceDetachedTime++;
                        continue;
                    }
                }
                catch (Exception e)
                {

                    WriteLine("Exception: EncoderEngine:Run(): Failed to handshake with encoder, retry once_exception");
                    WriteLine(e.ToString());
                    // The first exception raises no status change. From the second consecutive
                    // exception on, Error is raised, and the same 7-failure reattach rule as above
                    // applies.
                    if (deviceDetachedTime > 0)
                    {
                        SetStatus(EnumEncoderStatus.Error);
                        
                    }
                    if (deviceDetachedTime > 5)
                    {
                        DeviceDetachAndReattach();
                        deviceDetachedTime = 0;
                        continue;
                    }
                    Thread.Sleep(100);
                    deviceDetachedTime++;
                    continue;
                }


                // Runs once per successful encoder connect, before any key is handled, with the
                // shared static user ID.
                dbEnginee.UpdateLoginStatus(userID, false, false);

                deviceDetachedTime = 0;
                Thread.Sleep(100);
                // Reset on every entry to the inner loop, so a single caught exception is enough
                // to leave the loop and reconnect.
                connectFail = 0;
                while (!OnExiting)
                {
                    try
                    {
                        // The gate is rechecked before every key pass, so a pause takes effect
                        // between workflows without dropping the encoder connection.
                        eventDoRun.WaitOne();

                        bool bResult3 = false;
                        bResult3 = HandShakeWithKey();
                        // A failed handshake means no usable key is present. All user and transfer
                        // caches are cleared, together with the shared Login flags, so the next
                        // key starts its workflow from the beginning.
                        if (!bResult3)
                        {
                            WriteLine("Reset the variable values1");
                            //clean the shared global variables.
                            Login.isLockInit = false; 
                            Login.isLockCommandPick = false; 
                            
                            TKInitoutputParas = null;
                            TKLockInitoutputParas = null;
                            TKDeleteData = null;
                            TKPendingDeleteLocks = null;
                            TKBlackListLocks = null;
                            isTKBlankKey = false;
                            isTimeSetToTK = false;
                            isTKBatteryUpdatedinDB = false;
                            isTKInitStatusUpdated = false;
                            isTKUpdateLockInit = false;
                            isTKGetLogs = false;
                            isTKDeleteUpdated = false;
                            currentTranskeyStatus_BK = new TransferKeyStatusStructrue();

                            UKInitoutputParas = null;
                            UKDeleteData = null;
                            updatedRights = null;
                            isUKBatteryStatusUpdated = false;
                            isUKInitStartUpdated = false;
                            isUKLogUpdated = false;
                            isUKDeleteKeyupdated = false;
                            isTimeSetToUK = false;
                            UKcurrentTranskeyStatus_bk = new TransferKeyStatusStructrue();
                            WriteLine("Failed to handshaking with Key, No key or no valid key inside.");
                            SetStatus(EnumEncoderStatus.Idle);
                            // This path sleeps 3000 ms and continues directly, skipping the
                            // USB-attached check and the 4.5-second pause below.
                            Thread.Sleep(3000);
                            continue;
                        }

                        KeyInformation currentKey = encoderBridge.CurrentKeyInfo;

                        // The handshake has filled CurrentKeyInfo, and its transfer-key flag
                        // selects the workflow. The user workflow handles its own exceptions;
                        // transfer workflow exceptions arrive in the catches below.
                        if (currentKey.IsTransferKey)
                        {
                            ExecuteTransferkeyWorkflow();
                        }
                        else
                        {
                            ExecuteUserkeyWorkflow();
                        }
                    }
                    catch (BusinessException bizex)
                    {
                        // Both catches clear every cached step, clear the key's system name on the
                        // bridge, raise Error, and count the failure. After the USB check and the
                        // usual pause, that count breaks to the outer loop and a fresh encoder
                        // connect.
                        WriteLine("Reset the variable values2");
                        //Reset the shared global variable so we can restart the key operation again and again;
                        TKInitoutputParas = null;
                        TKLockInitoutputParas = null;
                        TKDeleteData = null;
                        TKPendingDeleteLocks = null;
                        TKBlackListLocks = null;
                        isTKBlankKey = false;
                        isTimeSetToTK = false;
                        isTKBatteryUpdatedinDB = false;
                        isTKInitStatusUpdated = false;
                        isTKUpdateLockInit = false;
                        isTKGetLogs = false;
                        isTKDeleteUpdated = false;
                        currentTranskeyStatus_BK = new TransferKeyStatusStructrue();

                        UKInitoutputParas = null;
                        UKDeleteData = null;
                        updatedRights = null;
                        isUKBatteryStatusUpdated = false;
                        isUKInitStartUpdated = false;
                        isUKLogUpdated = false;
                        isUKDeleteKeyupdated = false;
                        isTimeSetToUK = false;
                        UKcurrentTranskeyStatus_bk = new TransferKeyStatusStructrue();

                        WriteLine(bizex.InnerExcept.StackTrace);
                        WriteLine(string.Format("Exception message:{0} \r\n iAMSConnect will stop and handshaking with encoder again.", bizex.ExceptionMessage));
                        encoderBridge.CurrentKeyInfo.CleanKeySysName();
                        SetStatus(EnumEncoderStatus.Error);
                        connectFail++;
                    }
                    catch (Exception ex)
                    {
                        WriteLine("Reset the variable values3");
                        //Reset the shared global variable so we can restart the key operation again and again;
                        TKInitoutputParas = null;
                        TKLockInitoutputParas = null;
                        TKDeleteData = null;
                        TKPendingDeleteLocks = null;
                        TKBlackListLocks = null;
                        isTKBlankKey = false;
                        isTimeSetToTK = false;
                        isTKBatteryUpdatedinDB = false;
                        isTKInitStatusUpdated = false;
                        isTKUpdateLockInit = false;
                        isTKGetLogs = false;
                        isTKDeleteUpdated = false;
                        currentTranskeyStatus_BK = new TransferKeyStatusStructrue();

                        UKInitoutputParas = null;
                        UKDeleteData = null;
                        updatedRights = null;
                        isUKBatteryStatusUpdated = false;
                        isUKInitStartUpdated = false;
                        isUKLogUpdated = false;
                        isUKDeleteKeyupdated = false;
                        isTimeSetToUK = false;
                        UKcurrentTranskeyStatus_bk = new TransferKeyStatusStructrue();

                        WriteLine("Exception: message:" + ex.Message);
                        WriteLine("Exception: stacktrace:" + ex.StackTrace);
                        if (ex.InnerException != null)
                        {
                            WriteLine("InnerException: message:" + ex.InnerException.Message);
                            WriteLine("InnerException: stacktrace:" + ex.InnerException.StackTrace);
                        }
                        encoderBridge.CurrentKeyInfo.CleanKeySysName();
                        SetStatus(EnumEncoderStatus.Error);
                        connectFail++;
                        
                    }
                    // A detached device ends the inner loop after 2 s. The outer loop then
                    // reconnects, and its failure counting can lead to a detach-and-reattach.
                    if (!usbDevice.isDeviceAttached)
                    {
                        WriteLine("Error:USB IO failed. device is NOT connected.");
                        Thread.Sleep(2000);
                        break;
                    }
                    // Pause between key passes. The same inserted key is handled again after it,
                    // and the caches decide which steps are skipped.
                    Thread.Sleep(WaitTime.KeyLoop);
                        
                    if(connectFail>0)
                    {
                        break;
                    }
                }//while
            }
        }

        #endregion

        #region [user key and transfer key work flow]

        /// <summary>
        /// Handles a user key. A blank key is initialized with credentials fetched from the service
        /// once its firmware prefix matches. A non-blank key has its logs downloaded, may be erased
        /// on request, has battery and version stored and its clock set, and receives updated and
        /// renewed access rights. Any exception is caught here, clears only the user caches, and is
        /// logged, so Run does not see it.
        /// </summary>
        private void ExecuteUserkeyWorkflow()
        {
            try
            {
                bool workflowResult = true;
                KeyBatteryStatusStructure keyBattery = new KeyBatteryStatusStructure();
                KeyVersionStructure keyVersion = new KeyVersionStructure();
                StationIPHelper structuureeip = new StationIPHelper();
                string machine_Address = structuureeip.GetMACAddress();

                // A new service proxy is created on each pass.
                ITransferkey wcfService = DBHelper.CreateconnectWCFRequest();

                UserKeyNew key = new UserKeyNew();
                #region ss
                // The init query runs once per inserted key. Later passes reuse the cached table
                // until a reset clears it.
                if (UKInitoutputParas == null)
                {
                    WriteLine("UKInitoutputParas is null.Getting value from DB");
                    UKInitoutputParas = wcfService.GetTransferkeyValues("GETCONNECTUSERKEYVALUES", "Userkey_Init", userID.ToString(), null);
                }
                WriteLine("UKInitoutputParas is not null.Already values are in the List");
                if (UKInitoutputParas != null && UKInitoutputParas.Rows.Count > 0)
                {
                    // Columns are read by position: 0 is the key id, 2 the system name, 3 the
                    // system code, 4 the password, 6 the address, 11 the type id, 12 the key type
                    // and 13 the list of allowed firmware prefixes.
                    key.UserKeyID = Convert.ToInt32(UKInitoutputParas.Rows[0][0].ToString());
                    object systemCode = UKInitoutputParas.Rows[0][3];
                    object systemName = UKInitoutputParas.Rows[0][2];
                    key.SystemCode = (byte[])systemCode;
                    key.SystemName = (byte[])systemName;
                    key.MacAddr = Convert.ToString(UKInitoutputParas.Rows[0][6]);
                    key.SysPwd = Convert.ToString(UKInitoutputParas.Rows[0][4]);
                    key.UserKeyTypeId = Convert.ToInt32(UKInitoutputParas.Rows[0][11]);
                    key.KeyType = Convert.ToString(UKInitoutputParas.Rows[0][12]);
                    key.FirmVer = Convert.ToString(UKInitoutputParas.Rows[0][13]);
                }
                else
                {
                    // With no pending init row, a blank key is left untouched. The pass then only
                    // stores last-seen and returns to Idle.
                    key = null;
                }
                #endregion
                if (encoderBridge.CurrentKeyInfo.IsBlankKey)
                {
                
                    if (key != null)
                    {
                        KeyVersionStructure keyVersions = new KeyVersionStructure();
                        string SaveFirmware = string.Empty;


                        // The version bytes are read as ASCII, and their first two characters must
                        // appear in the pipe-separated FirmVer list; for example, FirmVer "A1|B2"
                        // accepts a version beginning "B2". If the version is shorter than two
                        // characters, Substring throws, and the method's catch handles it.
                        workflowResult = GetKeyVersion(ref keyVersions);
                        SaveFirmware = Encoding.ASCII.GetString(keyVersions.Version);
                        if (key.FirmVer.Split('|').Contains(SaveFirmware.Substring(0, 2)))
                        {

                            AllowBubbleMsg = false;

                            if (CloseStatusWindowEvent != null)
                            {
                                CloseStatusWindowEvent();
                            }

                            encoderBridge.SetEncoderLedStatus(EnumEncoderLedStatus.Busy, true);
                            SetStatus(EnumEncoderStatus.Busy);

                            // The key is initialized before init_start is posted. The post happens
                            // only once per inserted key because of its flag, while init_Completed
                            // is posted on each pass that reaches it.
                            workflowResult = InitializeNewKeyWithAccessRights(key);
                            Logger.Write("Userkey_Init Start");
                            if (!isUKInitStartUpdated)
                            {
                                #region [web service call]
                                wcfService.updateTransferkeyStatus("UPDATEUSERKEYSTATUS", key.UserKeyID, userID.ToString(), "Userkey_Init", "init_start");
                                isUKInitStartUpdated = true;
                                #endregion
                            }
                            Logger.Write("Userkey_Init Done, Battery update to do");
                            // Battery and version are read only after a successful init. The
                            // database is written only once per key because of its flag.
                            if (workflowResult)
                            {
                                workflowResult = GetKeyBatteryStatus(ref keyBattery);
                                Thread.Sleep(50);
                            }

                            if (workflowResult)
                                workflowResult = GetKeyVersion(ref keyVersion);
                            if (workflowResult)
                            {
                                WriteLine("UpdateKeyBatteryStatusAndVersion() entering...");
                                if (!isUKBatteryStatusUpdated)
                                {
                                    dbEnginee.UpdateKeyBatteryStatusAndVersion(encoderBridge.CurrentKeyInfo.KeyType, encoderBridge.CurrentKeyInfo.KeySysName, keyBattery.BatteryStatus, keyVersion);
                                    isUKBatteryStatusUpdated = true;
                                }
                                #region [web service call]
                                wcfService.updateTransferkeyStatus("UPDATEUSERKEYSTATUS", key.UserKeyID, userID.ToString(), "Userkey_Init", "init_Completed");
                                #endregion
                                Logger.Write("Userkey_Init Done, Battery Done");
                            }
                            GetKeyCurrentTime(EnumKeyType.UKEY);

                            encoderBridge.SetEncoderLedStatus(EnumEncoderLedStatus.Busy, false);
                        }
                        else
                        {
                            // A firmware prefix outside the allowed list leaves the key blank, and
                            // the service is told about the wrong key type on every pass.
                            Logger.Write("Mismatch in inserted key type");
                            #region [web service call]
                            wcfService.updateTransferkeyStatus("UPDATEUSERKEYSTATUS", key.UserKeyID, userID.ToString(), "Userkey_Init", "Wrong_Key_Type");
                            #endregion
                        }
                    }
                
                }
                else
                {
                    AllowBubbleMsg = true;
                    // When the bridge reports this key as the last one handled, the pass stops in
                    // Idle without touching the key or the database.
                    if (encoderBridge.isSameLastKey())
                    {
                        WriteLine("Error: Same with the last key. Please unplug the user key from encoder.");
                        SetStatus(EnumEncoderStatus.Idle);
                        return;
                    }

                    encoderBridge.SetEncoderLedStatus(EnumEncoderLedStatus.Busy, true);
                    SetStatus(EnumEncoderStatus.Busy);
                    GetKeyCurrentTime(EnumKeyType.UKEY);

                    TransferKeyStatusStructrue currentTranskeyStatus = new TransferKeyStatusStructrue();
                    if (workflowResult)
                    {
                        workflowResult = GetKeyVersion(ref keyVersion);
                        Thread.Sleep(50);
                    }
                    // Logs are downloaded once per inserted key. On later passes the saved status
                    // is reused and the step counts as successful.
                    if (workflowResult && !isUKLogUpdated)
                    {
                        workflowResult = GetAccessAndEventLogs(ref currentTranskeyStatus);
                        if(workflowResult)
                        {
                            UKcurrentTranskeyStatus_bk = currentTranskeyStatus;
                            isUKLogUpdated = true;
                        }
                    }
                    if (isUKLogUpdated)
                    {
                        currentTranskeyStatus = UKcurrentTranskeyStatus_bk;
                        workflowResult = true;
                    }
                    // After a failed log download nothing more is written to the key. The
                    // exception reaches this method's catch, which clears the user caches, so the
                    // next pass tries the download again.
                    if (workflowResult)
                    {
                        Thread.Sleep(1500);
                    }
                    else
                        throw new Exception("Failed to download user key logs.");
                    if (workflowResult)
                    {
                        // The deletion lookup is keyed by the key's system name and cached per
                        // key. A row means the server has flagged this key for erasure.
                        if (UKDeleteData == null)
                        {
                            UKDeleteData = wcfService.GetTransferkeyValues("GETFLASHUSERKEYDET", "Userkey_Delete", "", encoderBridge.CurrentKeyInfo.KeySysName);

                        }
                        int userkeyDeletingId = 0;
                        bool isUserkeyDeleting = false;
                        if (UKDeleteData != null && UKDeleteData.Rows.Count > 0)
                        {
                            userkeyDeletingId = Convert.ToInt32(UKDeleteData.Rows[0][0].ToString());
                            isUserkeyDeleting = true;
                        }
                        // Erases the key and posts Deleted once. The return comes before the
                        // battery, time and rights steps and before the last-seen update.
                        if (isUserkeyDeleting)
                        {
                            DeleteKey();
                            SetStatus(EnumEncoderStatus.Idle);
                            encoderBridge.SetEncoderLedStatus(EnumEncoderLedStatus.Busy, false);
                            if (!isUKDeleteKeyupdated)
                            {
                                wcfService.updateTransferkeyStatus("FLASHUSERKEY", userkeyDeletingId, "", "Userkey_Delete", "Deleted");
                                isUKDeleteKeyupdated = true;
                            }
                            return;
                        }
                    }
                    if (workflowResult)
                    {
                        workflowResult = GetKeyBatteryStatus(ref keyBattery);
                        Thread.Sleep(50);
                    }
                    if (workflowResult)
                    {
                        // Battery and version are written to the database once per inserted key.
                        // The read from the key still happens on every pass.
                        if (!isUKBatteryStatusUpdated)
                        {
                            dbEnginee.UpdateKeyBatteryStatusAndVersion(encoderBridge.CurrentKeyInfo.KeyType, encoderBridge.CurrentKeyInfo.KeySysName,
                                                        keyBattery.BatteryStatus, keyVersion);
                            isUKBatteryStatusUpdated = true;
                            Thread.Sleep(50);
                        }

                    }
                    // The clock is written once per key. After that, later passes treat this step
                    // as successful without contacting the key.
                    if ( workflowResult && !isTimeSetToUK)
                    {
                        workflowResult = SetTimeToKey();
                        if (workflowResult)
                        {
                            isTimeSetToUK = true;
                        }
                    }
                    if (isTimeSetToUK)
                    {
                        workflowResult = true;
                    }

                    // The timestamp is taken before the rights lookup, so the database time counts
                    // toward the time window checked below.
                    DateTime userkeyArTimeout = DateTime.Now;
                    WriteLine(string.Format("start to get updated access rights of key at time123 : {0}", userkeyArTimeout.ToString("yyyy/MM/dd HH:mm:ss.fff")));
                    if (workflowResult)
                    {
                    
                        // Updated rights are read from the database once per key and cached. A
                        // null or empty result skips the update.
                        if (updatedRights == null)
                        {
                            updatedRights = dbEnginee.GetKeyUpdatedAccessRights(encoderBridge.CurrentKeyInfo.KeySysName);
                        }
                        WriteLine("updatedRights count : " + (updatedRights != null ? updatedRights.Count.ToString() : "null"));

                        WriteLine(string.Format("start to get updated access rights of key at time : {0}", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff")));
                        if (updatedRights != null && updatedRights.Count > 0)
                        {
                            WriteLine("Start to update key access rights.");
                            UserKey updatedKey = new UserKey();
                            updatedKey.SystemName = encoderBridge.CurrentKeyInfo.KeySysName;
                            updatedKey.SystemCode = encoderBridge.CurrentKeyInfo.KeySysCode;
                            updatedKey.AccessRightList.AddRange(updatedRights);
                            #region Process Updated Area(Updated/Renewable), to handle a connect time that is too long
                            // If the lookup took more than 2.3 s, the code sleeps until about 2.47
                            // s have passed and then handshakes again, with up to 4 attempts. For
                            // example, 2.40 s elapsed gives a 70 ms sleep, while 2.60 s gives no
                            // sleep before the handshake.
                            double durTime = Math.Abs(double.Parse(ProtocolHelper.CalcDurationSeconds(userkeyArTimeout, DateTime.Now)));
                            if (durTime > 2.3)                  // Key will go to sleep mode after 2.5 seconds.
                            {
                                if (durTime < 2.47) Thread.Sleep((int)((2.47 - durTime) * 1000));
                                Logger.WriteCommand("Get updated access rights time out, re-handshake with key.");
                                workflowResult = HandShakeWithKey(3);
                            }
                            #endregion
                            if (workflowResult)
                            {
                                workflowResult = UpdateKeyAccessRights(updatedKey, updatedKey.SystemName);
                                userkeyArTimeout = DateTime.Now;
                            }
                        }
                    }

                    if (workflowResult)
                    {
                        // The renewable check is not cached and runs against the database on every
                        // pass that gets this far.
                        bool isPendingRenewableKey = dbEnginee.IsPendingRenewableKey(encoderBridge.CurrentKeyInfo.KeySysName);
                        if (isPendingRenewableKey)
                        {
                            List<AccessRight> renewableRights = dbEnginee.GetKeyRenewAccessRights(encoderBridge.CurrentKeyInfo.KeySysName);
                            WriteLine(string.Format("get renew access rights, right count:{0}", renewableRights.Count));
                            UserKeyStructure renewableUserkey = AccessRightUtil.GenerateKeyRenewAccessRights(encoderBridge.CurrentKeyInfo.KeySysName,
                                encoderBridge.CurrentKeyInfo.KeySysCode, renewableRights);

                            #region Process Updated Area(Updated/Renewable), to handle a connect time that is too long
                            double durTime = Math.Abs(double.Parse(ProtocolHelper.CalcDurationSeconds(userkeyArTimeout, DateTime.Now)));
                            if (durTime > 2.3)                  // Key will go to sleep mode after 2.5 seconds.
                            {
                                if (durTime < 2.47) Thread.Sleep((int)((2.47 - durTime) * 1000));
                                Logger.WriteCommand("Get updated and renew access rights time out, re-handshake with key.");
                                workflowResult = HandShakeWithKey(3);
                            }
                            #endregion
                            if (workflowResult)
                            {
                                workflowResult = RenewAccessRight(renewableUserkey);
                                WriteLine("RenewAccessRight() end...");
                            }
                            if (workflowResult)
                            {
                                // The database is updated only after the key accepts the renewed
                                // rights, because RenewAccessRight writes nothing to the database.
                                dbEnginee.UpdateRenewAccessRights(renewableRights);
                            }
                        }
                    }
                    encoderBridge.SetEncoderLedStatus(EnumEncoderLedStatus.Busy, false);
                    GetKeyCurrentTime(EnumKeyType.UKEY);

                }
           
                // A failed last-seen update is only logged, so the status still returns to Idle.
                try
                {
                    dbEnginee.UpdateKeyLastSeen(encoderBridge.CurrentKeyInfo.KeyType, encoderBridge.CurrentKeyInfo.KeySysName);
                }
                catch (Exception e)
                {
                    Logger.WriteCommand("UpdateKeyLastSeen(). error=" + e.Message);
                }
                SetStatus(EnumEncoderStatus.Idle);
            }
            catch (Exception ex)
            {
                // Only the user caches are cleared here. Because the exception is swallowed, Run
                // counts no failure and does not reconnect.
                WriteLine("Reset the variable values4");
                UKInitoutputParas = null;
                UKDeleteData = null;
                updatedRights = null;
                isUKBatteryStatusUpdated = false;
                isUKInitStartUpdated = false;
                isUKLogUpdated = false;
                isUKDeleteKeyupdated = false;
                isTimeSetToUK = false;
                UKcurrentTranskeyStatus_bk = new TransferKeyStatusStructrue();
                Logger.WriteCommand("ExecuteUserKeyFlow(). error= " + ex.Message);
            }
        }

        /// <summary>
        /// Handles a transfer key. A blank key is initialized with credentials fetched from the
        /// service. A non-blank key either has pending locks written to it (lock-create branch) or
        /// goes through the normal pass: battery, version, logs, deletion check, re-initialization
        /// when it holds data, delete-lock and blacklist uploads. Steps are cached per inserted key
        /// in the TK fields, and most exceptions propagate to Run.
        /// </summary>
        private void ExecuteTransferkeyWorkflow()
        {
            WriteLine(string.Concat("Enter into ExecuteTransferkeyWorkflow at : ", DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss:fff tt")));
            bool workflowResult = true;
            KeyBatteryStatusStructure keyBattery = new KeyBatteryStatusStructure();
            KeyVersionStructure keyVersion = new KeyVersionStructure();
            StationIPHelper structuureeip = new StationIPHelper();
            string machine_Address = structuureeip.GetMACAddress();

            // After this key has been erased and reported, every later pass returns here at once,
            // until a failed handshake clears the flag.
            if (isTKDeleteUpdated)
            {
                encoderBridge.SetEncoderLedStatus(EnumEncoderLedStatus.Busy, false);
                SetStatus(EnumEncoderStatus.Idle);
                return;
            }

            ITransferkey wcfService = DBHelper.CreateconnectWCFRequest();

            #region [key is blank]
            // The blank-key flag is set, so the next non-blank pass applies the extra same-key
            // check.
            if (encoderBridge.CurrentKeyInfo.IsBlankKey)
            {
                isTKBlankKey = true;
                WriteLine(string.Concat("Transfer key : Blank key step start : ", DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss:fff tt")));
                TransKeyNew transferkey = new TransKeyNew();
                try
                {       
                    WriteLine(string.Concat("GETCONNECTTRANSFERKEYVALUES start : ", DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss:fff tt")));
                    // The init query runs once per key. If the query or the column reads throw,
                    // the cached table is cleared and the error is only logged.
                    if (TKInitoutputParas == null)
                    {
                        TKInitoutputParas = wcfService.GetTransferkeyValues("GETCONNECTTRANSFERKEYVALUES", "Transferkey_Init", userID.ToString(), null);
                    }
                    if (TKInitoutputParas != null && TKInitoutputParas.Rows.Count > 0)
                    {
                        // Column 0 is stored both on the engine, for later status posts, and on
                        // the key record. Columns 2, 3, 4 and 6 give the name, code, password and
                        // address.
                        transRowId = Convert.ToInt32(TKInitoutputParas.Rows[0][0].ToString());
                        transferkey.Transkeyrowid = Convert.ToInt32(TKInitoutputParas.Rows[0][0].ToString());
                        object systemCode = TKInitoutputParas.Rows[0][3];
                        object systemName = TKInitoutputParas.Rows[0][2];
                        transferkey.SystemCode = (byte[])systemCode;
                        transferkey.SystemName = (byte[])systemName;
                        transferkey.SystemIp = Convert.ToString(TKInitoutputParas.Rows[0][6]);
                        transferkey.SystemPwd = Convert.ToString(TKInitoutputParas.Rows[0][4]);
                    }
                    else
                    {
                        transferkey = null;
                    }
                    WriteLine(string.Concat("GETCONNECTTRANSFERKEYVALUES end : ", DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss:fff tt")));
                }
                catch (Exception ex)
                {
                    TKInitoutputParas = null;
                    Logger.Write("Execption occurred during Transfer Key initialization"+ex.ToString());
                }
                if (transferkey != null)
                {
                    AllowBubbleMsg = false;

                    if (CloseStatusWindowEvent != null)
                    {
                        CloseStatusWindowEvent();
                    }

                    encoderBridge.SetEncoderLedStatus(EnumEncoderLedStatus.Busy, true);
                    SetStatus(EnumEncoderStatus.Busy);

                    Logger.Write("ExecuteTransferkeyWorkflow() Transferkey Initialization Start");

                    #region [web service call]
                    // init_start is posted on each pass that reaches here, before initialization,
                    // while init_Completed below is posted only once per key because of its flag.
                    wcfService.updateTransferkeyStatus("UPDATETRANSFERKEYSTATUS", transRowId, userID.ToString(), "Transferkey_Init", "init_start");
                    #endregion

                    workflowResult = InitializeNewTransKey(transferkey);
                    WriteLine(string.Concat("InitializeNewTransKey end : ", DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss:fff tt")));
                    Logger.Write("InitializeNewTransKey(): execute succeed");
                    WriteLine("InitializeNewTransKey(): execute succeed.");

                    // Time is written once per key. The battery is read only while the time flag
                    // is set, so if the time write fails the battery read is skipped and a zero
                    // battery status may be stored.
                    if (workflowResult && !isTimeSetToTK)
                    {
                        workflowResult = SetTimeToKey();
                        if (workflowResult)
                        {
                            isTimeSetToTK = true;
                        }
                    }
                    if (isTimeSetToTK)
                    {
                        workflowResult = GetKeyBatteryStatus(ref keyBattery);
                        Thread.Sleep(50);
                    }
                    if (workflowResult)
                        workflowResult = GetKeyVersion(ref keyVersion);

                    // Battery and version are written to the database once per key.
                    if (workflowResult && !isTKBatteryUpdatedinDB)
                    {
                        dbEnginee.UpdateKeyBatteryStatusAndVersion(encoderBridge.CurrentKeyInfo.KeyType, encoderBridge.CurrentKeyInfo.KeySysName,
                                                                        keyBattery.BatteryStatus, keyVersion);
                        isTKBatteryUpdatedinDB = true;
                    }
                    WriteLine("UpdateKeyBatteryStatusAndVersion(): execute succeed.");
                    if (!isTKInitStatusUpdated)
                    {
                        #region [web Service invocation]
                        wcfService.updateTransferkeyStatus("UPDATETRANSFERKEYSTATUS", transRowId, userID.ToString(), "Transferkey_Init", "init_Completed");
                        isTKInitStatusUpdated = true;
                        #endregion
                    }
                    GetKeyCurrentTime(EnumKeyType.PKEY);

                    encoderBridge.SetEncoderLedStatus(EnumEncoderLedStatus.Busy, false);
                }
            }
            #endregion
            #region  [key is not blank]
            else
            {
                WriteLine("TransferKey Flow : isTKBlankKey=" + Convert.ToString(isTKBlankKey) + " isSameLastKey=" + Convert.ToString(encoderBridge.isSameLastKey()));

                // A key that matches the last one handled stops the pass in Idle, whether or not
                // it was blank before.
                if (isTKBlankKey && encoderBridge.isSameLastKey())
                {
                    WriteLine("Error: Same with the last key. Please unplug the transfer key from encoder.");
                    SetStatus(EnumEncoderStatus.Idle);
                    return;
                }
                if (encoderBridge.isSameLastKey())
                {
                    WriteLine("Error: Same with the last key. Please unplug the transfer key from encoder.");
                    SetStatus(EnumEncoderStatus.Idle);
                    return;
                }

                WriteLine("Initialized transfer key step " + DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss:fff tt"));
                LockNew output = new LockNew();
                LockNew outputtemp = new LockNew();
                LockInitPend input = new LockInitPend();
                List<LockNew> locklists = new List<LockNew>();         // temp list for settings

                List<int> lockIdList = new List<int>();                // list for update
                List<LockInitPend> locklistsupdate = new List<LockInitPend>();       // list for update
                List<LockNew> deleteList = new List<LockNew>();         // temp list for deleting

                #region [for sequence lock number scenario]
                // A key that matches the last one has already returned above, so here the
                // lock-init cache is always dropped and refetched, and the key's clock is set
                // without checking the result.
                if (!encoderBridge.isSameLastKey())
                {
                    TKLockInitoutputParas = null;
                    SetTimeToKey();
                }

                if (TKLockInitoutputParas == null)
                {

                    TKLockInitoutputParas = wcfService.GetTransferkeyValues("GETCONNECTLOCKVALUES", "Lock_Init", userID.ToString(), null);
                }

                WriteLine("GETCONNECTLOCKVALUES end : " + DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss:fff tt"));
                // Rows describe locks waiting to be created. Their presence selects the
                // lock-create branch below; no rows selects the normal branch.
                if (TKLockInitoutputParas.Rows.Count > 0)
                {

                    string set = "";
                    // Columns per row: 0 is the lock id, 1 the lock name, 2 the lock code, and 4
                    // and 5 the lock group values. A new LockNew is allocated after each add, so
                    // every list entry is a separate object.
                    for (int i = 0; i < TKLockInitoutputParas.Rows.Count; i++)
                    {
                        output.Lockid = Convert.ToInt32(TKLockInitoutputParas.Rows[i][0].ToString());
                        object systemName = TKLockInitoutputParas.Rows[i][1];
                        object systemCode = TKLockInitoutputParas.Rows[i][2];
                        object lockGroupSyscode = TKLockInitoutputParas.Rows[i][4];
                        object lockGroupsysname = TKLockInitoutputParas.Rows[i][5];
                        output.SystemName = (byte[])systemName;
                        output.SystemCode = (byte[])systemCode;
                        output.LockGroupSystemCode = (byte[])lockGroupsysname;
                        output.LockGroupSystemName = (byte[])lockGroupSyscode;
                        locklists.Add(output);
                        set += Convert.ToString(output.Lockid) + ',';
                        output = new LockNew();
                    }
                    // Lock ids are joined as comma-separated text, for example "17,18,", and the
                    // trailing comma is removed before posting. Both posts happen once per key
                    // because of isTKUpdateLockInit.
                    if (!string.IsNullOrEmpty(set) && !isTKUpdateLockInit)
                    {
                        // The trailing comma is dropped, for example "17,18," gives "17,18".
                        set = set.Substring(0, set.Length - 1);

                        wcfService.updateTransferkeyStatus("UPDATELOCKPROCESSTYPE", userID, set, "Lock_InitPending", "");
                        wcfService.updateTransferkeyStatus("UPDATELOCKSTATUS", userID, set, "Lock_InitPending", "init_start"); 
                        isTKUpdateLockInit = true;
                    }
                    WriteLine("UPDATELOCKPROCESSTYPE end : " + DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss:fff tt"));
                }
                else
                {
                    output = null;
                }
                #endregion

                KeyInformation keyinfo = new KeyInformation();
                keyinfo.Clone(encoderBridge.CurrentKeyInfo);

                // Transfer key verify tstatus API is wrong! The returned parameters and there order are quite hard to figgure out.
                // So this time we don't use this api to verify transfer key.
                TransferKeyStatusStructrue currentTranskeyStatus = new TransferKeyStatusStructrue();

                // output stays non-null only when lock rows were found, so this choice separates
                // lock creation from the normal transfer-key pass.
                if (output != null)
                {
                    AllowBubbleMsg = false;

                    if (CloseStatusWindowEvent != null)
                    {
                        CloseStatusWindowEvent();
                    }

                    int WAITINIT = 2 * 1000;            // make sure the stuff data must been retrived.
                    int initWait = 0;
                    while (initWait < WAITINIT)
                    {
                        if (locklists == null)
                        {
                            Thread.Sleep(100);
                            initWait += 100;
                            continue;
                        }
                        break;
                    }
                    if (initWait > WAITINIT)
                    { // time out,
                        Logger.WriteCommand("Create lock, got new locks information timeout, go to normal workflow.");
                    }
                    else
                    {
                        try
                        {
                            List<LockEventStructure> lockEvents = new List<LockEventStructure>();

                            encoderBridge.SetEncoderLedStatus(EnumEncoderLedStatus.Busy, true);

                            SetStatus(EnumEncoderStatus.Busy);

                            if (output == null) { // can not happen.
                                return;
                            }

                            // Each structure keeps the database lock id, so UploadInitializLocks
                            // can mark each lock initialized by its id.
                            List<LockStructure> ilocks = GenerateLockStructures(locklists);
                            WriteLine("ExecuteTransferkeyWorkflow(): Create_Locks_step1: Start...");
                            workflowResult = false;

                            WriteLine("GETKEYCURRENTTIME--START : " + DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss:fff tt"));
                            GetKeyCurrentTime(EnumKeyType.PKEY);

                            WriteLine("GETKEYCURRENTTIME--END : " + DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss:fff tt"));
                            WriteLine("GETKEYVERSION--START : " + DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss:fff tt"));
                            GetKeyVersion(ref keyVersion);
                            Thread.Sleep(50);
                            WriteLine("GETKEYVERSION--END : " + DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss:fff tt"));

                            currentTranskeyStatus = new TransferKeyStatusStructrue();

                            WriteLine("getAccessandEventlogs : " + DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss:fff tt"));
                            // Logs and events are downloaded once per key. The status read with
                            // them is saved, so later passes can decide about re-initialization
                            // without reading it again.
                            if (!isTKGetLogs)
                            {
                                workflowResult = GetAccessAndEventLogs(ref currentTranskeyStatus);
                                currentTranskeyStatus_BK = currentTranskeyStatus;
                                if (workflowResult)
                                {
                                    isTKGetLogs = true;
                                }
                            }
                            if (isTKGetLogs)
                            {
                                currentTranskeyStatus = currentTranskeyStatus_BK;
                                workflowResult = true;
                            }

                            // A key still holding data is re-initialized with its own system name
                            // and code before the new lock records are written.
                            if (workflowResult && !currentTranskeyStatus.IsTransKeyEmpty())
                            {
                                if (workflowResult)
                                    workflowResult = encoderBridge.InitializeTransferKey(encoderBridge.CurrentKeyInfo.KeySysName, encoderBridge.CurrentKeyInfo.KeySysCode, 0);
                            }
                            // A failure here returns early, skipping the last-seen update and the
                            // Idle status at the end of the method.
                            if (!workflowResult) return;

                            WriteLine("ExecuteTransferkeyWorkflow(): Create_Locks_step1: Uploading InitializLocks ... ilocks.count = " + ilocks.Count);

                            WriteLine("uploadinitializlocks-- START : " + DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss:fff tt"));

                            // The result reflects only the last lock written, as
                            // UploadInitializLocks notes.
                            workflowResult = UploadInitializLocks(ilocks);

                            WriteLine("UPLOADINITIALIZELOCKS-- END : " + DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss:fff tt"));

                            if (workflowResult)
                            {
                                // Transfer key verify tstatus API is wrong! The returned parameters and there order are quite hard to figgure out.
                                // So this time we don't use this api to verify transfer key.
                                if (encoderBridge.GetTransferKeyStatus(ref currentTranskeyStatus))
                                {
                                    WriteLine(string.Format("EncoderEngine::ExecuteTransferkeyWorkflow(): got transKey status: init_locks={0}, del_locks={1},blacklist_locks={2},loglist={3},event_num={4}",
                                        currentTranskeyStatus.InitLocksNumber, currentTranskeyStatus.DelLocksNumber, currentTranskeyStatus.BlackListNumber, currentTranskeyStatus.LogNumber, currentTranskeyStatus.EventNumber));
                                    // A lock count that differs from the number sent is only
                                    // logged. It does not fail the workflow.
                                    if (currentTranskeyStatus.InitLocksNumber != ilocks.Count)
                                        WriteLine("EncoderEngine::ExecuteTransferkeyWorkflow(): Error, currentTranskeyStatus.InitLocksNumber != ilocks.Count ");
                                }
                            }

                            // A failed upload returns with the LED still busy. When the upload
                            // succeeds, the LED is released and the status drops to Idle.
                            if (workflowResult)
                            {
                                encoderBridge.SetEncoderLedStatus(EnumEncoderLedStatus.Busy, false);

                                WriteLine("ExecuteTransferkeyWorkflow(): Create_Locks_step1: calling wcf callback..");
                            }
                            else
                                return;

                            if (workflowResult)
                            {
                                SetStatus(EnumEncoderStatus.Idle);
                                Thread.Sleep(100);
                                Logger.Write("Pull out transfer key");
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure while creating locks clears every transfer cache and is
                            // logged here instead of reaching Run, so the encoder connection stays
                            // open.
                            TKInitoutputParas = null;
                            TKLockInitoutputParas = null;
                            TKDeleteData = null;
                            TKPendingDeleteLocks = null;
                            TKBlackListLocks = null;
                            isTKBlankKey = false;
                            isTimeSetToTK = false;
                            isTKBatteryUpdatedinDB = false;
                            isTKInitStatusUpdated = false;
                            isTKUpdateLockInit = false;
                            isTKGetLogs = false;
                            isTKDeleteUpdated = false;
                            currentTranskeyStatus_BK = new TransferKeyStatusStructrue();
                            WriteLine("outputparas 5");
                            WriteLine("ExecuteTransferKeyWorkFlow(): Create_Locks_step2: Exception caught when creating locks. Exception=" + ex.Message);
                            WriteLine("Exception StackTrace=" + ex.StackTrace);
                        }
                    }
                }
                else
                {
                    // the other normal workflow
                    List<LockEventStructure> lockEvents = new List<LockEventStructure>();
                    // go on the normal workflow
                    AllowBubbleMsg = true;
                    if (encoderBridge.isSameLastKey())
                    {
                        WriteLine("Error: Same with the last key. Please unplug the transfer key from encoder.");
                        SetStatus(EnumEncoderStatus.Idle);
                        return;
                    }
                    // Normal pass: the LED and the status stay Busy until the end of the method,
                    // unless an early return leaves them set.
                    encoderBridge.SetEncoderLedStatus(EnumEncoderLedStatus.Busy, true);
                    SetStatus(EnumEncoderStatus.Busy);

                    WriteLine("GETKEYCURRENTTIME--START : " + DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss:fff tt"));
                    GetKeyCurrentTime(EnumKeyType.PKEY);

                    WriteLine("GETKEYCURRENTTIME--END : " + DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss:fff tt"));
                    WriteLine("GETKEYVERSION--START : " + DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss:fff tt"));
                    workflowResult = GetKeyVersion(ref keyVersion);
                    Thread.Sleep(50);
                    WriteLine("GETKEYVERSION--END : " + DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss:fff tt"));
                    if (workflowResult)
                    {
                        WriteLine("GETKEYBATTERYSTATUS--START : " + DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss:fff tt"));
                        workflowResult = GetKeyBatteryStatus(ref keyBattery);
                        WriteLine("GETKEYBATTERYSTATUS--END : " + DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss:fff tt"));
                    }

                    if (workflowResult)
                    {
                        // Times the database write and the status post, because the key may go to
                        // sleep while they run.
                        DateTime workflowResuultTimeOut = DateTime.Now;
                        if (!isTKBatteryUpdatedinDB)
                        {
                            WriteLine("ExecuteTransferkeyWorkflow(): calling UpdateKeyBatteryStatusAndVersion... ");
                            dbEnginee.UpdateKeyBatteryStatusAndVersion(encoderBridge.CurrentKeyInfo.KeyType, encoderBridge.CurrentKeyInfo.KeySysName,
                                                                keyBattery.BatteryStatus, keyVersion);
                        }
                        // CalcDurationSeconds returns text that is parsed back here. The absolute
                        // value guards against a negative difference.
                        double durTime = Math.Abs(double.Parse(ProtocolHelper.CalcDurationSeconds(workflowResuultTimeOut, DateTime.Now)));
                        WriteLine(string.Format("ExecuteTransferkeyWorkflow(): execute time4:{0}", durTime.ToString()));
                        Logger.Write(string.Concat("ExecuteTransferkeyWorkflow():Initialization completed. Execution time : ", durTime.ToString()));
                        Logger.Write("Transferkey_Init,init_completed");
                        try
                        {
                            #region [web Service invocation]
                            // init_Completed is posted on every normal pass with the last stored
                            // row id. A failure clears all transfer caches but does not stop the
                            // pass.
                            wcfService.updateTransferkeyStatus("UPDATETRANSFERKEYSTATUS", transRowId, userID.ToString(), "Transferkey_Init", "init_Completed");
                            #endregion
                            Logger.Write("afterUpdatingServiceTransferkey_Init,init_completed");
                        }
                        catch (Exception ex)
                        {
                            TKInitoutputParas = null;
                            TKLockInitoutputParas = null;
                            TKDeleteData = null;
                            TKPendingDeleteLocks = null;
                            TKBlackListLocks = null;
                            isTKBlankKey = false;
                            isTimeSetToTK = false;
                            isTKBatteryUpdatedinDB = false;
                            isTKInitStatusUpdated = false;
                            isTKUpdateLockInit = false;
                            isTKGetLogs = false;
                            isTKDeleteUpdated = false;
                            currentTranskeyStatus_BK = new TransferKeyStatusStructrue();
                        }

                        #region Process Updated Area(Updated/Renewable), to handle a connect time that is too long
                        // The same 2.3 s and 2.47 s rule as in the user flow: sleep to about 2.47
                        // s if needed, then handshake again with up to 4 attempts.
                        if (durTime > 2.3)                  // Key will go to sleep mode after 2.5 seconds.
                        {
                            if (durTime < 2.47)
                            {
                                Thread.Sleep((int)((2.47 - durTime) * 1000));
                            }
                            Logger.WriteCommand("Update transfer key version and battery to database is time out, re-handshake with key.");
                            workflowResult = HandShakeWithKey(3);
                        }
                        #endregion
                    }

                    if (encoderBridge.CurrentKeyInfo.IsTransferKey)
                        Thread.Sleep(100);

                    currentTranskeyStatus = new TransferKeyStatusStructrue();

                    // Logs are downloaded once per key. A transfer-key log failure inside
                    // GetAccessAndEventLogs throws and reaches Run.
                    if (!isTKGetLogs)
                    {
                        WriteLine(string.Concat("GetAccessAndEventLogs start : ", DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss:fff tt")));
                        workflowResult = GetAccessAndEventLogs(ref currentTranskeyStatus);
                        currentTranskeyStatus_BK = currentTranskeyStatus;
                        if (workflowResult)
                        {
                            isTKGetLogs = true;
                        }
                        WriteLine(string.Concat("GetAccessAndEventLogs end : ", DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss:fff tt")));

                    }
                    if (isTKGetLogs)
                    {
                        currentTranskeyStatus = currentTranskeyStatus_BK;
                        workflowResult = true;
                    }

                    // The server's deletion list for this key is fetched once and cached. A row
                    // means the key must be erased.
                    if (workflowResult)
                    {
                        WriteLine(string.Concat("GETFLASHTRANSFERKEYDET start : ", DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss:fff tt")));

                        if (TKDeleteData == null)
                        {
                            TKDeleteData = wcfService.GetTransferkeyValues("GETFLASHTRANSFERKEYDET", "Transferkey_Delete", "", encoderBridge.CurrentKeyInfo.KeySysName);
                        }
                        int deleteId=0;
                        bool isDeletedKey = false;

                        if (TKDeleteData != null && TKDeleteData.Rows.Count > 0)
                        {
                            WriteLine(string.Concat("GETFLASHTRANSFERKEYDET has count : ", DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss:fff tt")));
                            deleteId = Convert.ToInt32(TKDeleteData.Rows[0][0].ToString());
                            isDeletedKey = true;
                        }
                        // After erasing, Deleted is posted once. The flag set here makes the check
                        // at the top of the method return on every later pass with this key.
                        if (isDeletedKey)
                        {
                            WriteLine(string.Concat("GETFLASHTRANSFERKEYDET start : ", DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss:fff tt")));
                            
                            DeleteKey();
                            encoderBridge.SetEncoderLedStatus(EnumEncoderLedStatus.Busy, false);
                            if (!isTKDeleteUpdated)
                            {
                                wcfService.updateTransferkeyStatus("FLASHTRANSFERKEY", deleteId, "", "Transferkey_Delete", "Deleted");
                                isTKDeleteUpdated = true;
                            }
                            return;
                        }
                    }

                    // A key that reports itself initialized and not empty is re-initialized before
                    // delete locks and blacklists are written to it.
                    if (workflowResult && currentTranskeyStatus.IsInitialized() && !currentTranskeyStatus.IsTransKeyEmpty())
                    {
                        if (workflowResult)
                            workflowResult = encoderBridge.InitializeTransferKey(encoderBridge.CurrentKeyInfo.KeySysName, encoderBridge.CurrentKeyInfo.KeySysCode, 0);
                    }

                    if (workflowResult)
                    {
                        DateTime workflowResuultTimeOut = DateTime.Now;
                        WriteLine("ExecuteTransferkeyWorkflow(): GetPendingDeleteLocks");
                        List<LockStructure> tmpdeleteLocklist = new List<LockStructure>();
                        // The pending lock deletions for this user are fetched once per key and
                        // cached.
                        if (TKPendingDeleteLocks == null)
                        {
                            TKPendingDeleteLocks = wcfService.GetTransferkeyValues("GETFLASHLOCKDET", "Lock_Delete", userID.ToString(), null);
                        }

                        if (TKPendingDeleteLocks != null && TKPendingDeleteLocks.Rows.Count > 0)
                        {

                            LockStructure lockstructure = new LockStructure();

                            // The same column layout as the lock-init rows, without the lock id. A
                            // fresh structure is allocated after each add.
                            for (int i = 0; i < TKPendingDeleteLocks.Rows.Count; i++)
                            {
                                object systemName = TKPendingDeleteLocks.Rows[i][1];
                                object systemCode = TKPendingDeleteLocks.Rows[i][2];
                                object lockGroupSyscode = TKPendingDeleteLocks.Rows[i][4];
                                object lockGroupsysname = TKPendingDeleteLocks.Rows[i][5];
                                lockstructure.LockSysName = (byte[])systemName;
                                lockstructure.LockSysCode = (byte[])systemCode;
                                lockstructure.LockGroupSysCode = (byte[])lockGroupsysname;
                                lockstructure.LockGroupSysName = (byte[])lockGroupSyscode;
                                tmpdeleteLocklist.Add(lockstructure);
                                lockstructure = new LockStructure();
                            }
                        }

                        WriteLine(string.Format("Pending delete locks count:{0}", tmpdeleteLocklist.Count));
                        WriteLine("ExecuteTransferkeyWorkflow(): GetPendingDeleteLocks = " + tmpdeleteLocklist.Count);

                        // The blacklist is read from the database once per key and cached. The
                        // count logged next requires a non-null list.
                        if (TKBlackListLocks == null)
                        {
                            WriteLine("ExecuteTransferkeyWorkflow(): GetBlackListLocks");
                            TKBlackListLocks = dbEnginee.GetBlackListLocks();
                        }
                        WriteLine("ExecuteTransferkeyWorkflow(): GetBlackListLocks =" + TKBlackListLocks.Count);

                        // The time window is checked only when there are lock deletions to write.
                        // The blacklist upload alone does not trigger a re-handshake.
                        if (tmpdeleteLocklist.Count > 0)
                        {
                            #region Process Updated Area(Updated/Renewable), to handle a connect time that is too long

                            double durTime = Math.Abs(double.Parse(ProtocolHelper.CalcDurationSeconds(workflowResuultTimeOut, DateTime.Now)));
                            if (durTime > 2.3)                  // Key will go to sleep mode after 2.5 seconds.
                            {
                                if (durTime < 2.47)
                                {
                                    Thread.Sleep((int)((2.47 - durTime) * 1000));
                                }
                                Logger.WriteCommand("Get pending delete locks and blacklisted keys time out, re-handshake with key.");
                                workflowResult = HandShakeWithKey(3);
                            }
                            #endregion
                        }

                        if (workflowResult && tmpdeleteLocklist.Count > 0)
                        {
                            // More than 500 pending deletions are not written at all, and the
                            // workflow result is left unchanged.
                            if (tmpdeleteLocklist.Count > 500)
                            {
                                WriteLine("The number of deleted locks exceed to 500, acsysconnect will stop writting deleted lock information to transfer key.");
                            }
                            else
                            {
                                WriteLine(string.Concat("UPLOADDELETElOCKS--START : ", DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss:fff tt")));
                                workflowResult = UploadDeleteLocks(tmpdeleteLocklist);
                                WriteLine(string.Concat("UPLOADDELETELOCKS--END : ", DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss:fff tt")));
                            }
                        }

                        // Blacklists follow the same 500-entry limit. A failed lock deletion
                        // upload skips them, because workflowResult is false.
                        if (workflowResult && TKBlackListLocks.Count > 0)
                        {
                            if (TKBlackListLocks.Count > 500)
                            {
                                WriteLine("The number of blacklist exceed to 500, acsysconnect will stop writting blacklist information to transfer key.");
                            }
                            else
                            {
                                WriteLine(string.Concat("UPLOADBLACKLISTS--START : ", DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss:fff tt")));
                                workflowResult = UploadBlackLists(TKBlackListLocks);
                                WriteLine(string.Concat("UPLOADBLACKLISTS--END : ", DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss:fff tt")));
                            }
                        }

                        // The key status is read again after deletions are written, only to log
                        // the counters.
                        if (workflowResult && tmpdeleteLocklist.Count > 0)
                        {
                            workflowResult = encoderBridge.GetTransferKeyStatus(ref currentTranskeyStatus);
                            if (workflowResult)
                            {
                                WriteLine(string.Format("EncoderEngine::ExecuteTransferkeyWorkflow(): got transKey status: init_locks={0}, del_locks={1},blacklist_locks={2},loglist={3},event_num={4}",
                                            currentTranskeyStatus.InitLocksNumber, currentTranskeyStatus.DelLocksNumber, currentTranskeyStatus.BlackListNumber,
                                            currentTranskeyStatus.LogNumber, currentTranskeyStatus.EventNumber));
                            }
                        }
                    }
                }
            }
            #endregion

            // Runs after both the blank path and the non-blank path that completes without an
            // early return. If it fails, the exception reaches Run's catch, and the LED and status
            // lines below do not run.
            dbEnginee.UpdateKeyLastSeen(encoderBridge.CurrentKeyInfo.KeyType, encoderBridge.CurrentKeyInfo.KeySysName);

            try
            {
                encoderBridge.SetEncoderLedStatus(EnumEncoderLedStatus.Busy, false);
                SetStatus(EnumEncoderStatus.Idle);
            }
            catch
            {
                // If releasing the LED or setting Idle throws, all transfer caches are cleared and
                // the encoder is reconnected before both are tried again.
                TKInitoutputParas = null;
                TKLockInitoutputParas = null;
                TKDeleteData = null;
                TKPendingDeleteLocks = null;
                TKBlackListLocks = null;
                isTKBlankKey = false;
                isTimeSetToTK = false;
                isTKBatteryUpdatedinDB = false;
                isTKInitStatusUpdated = false;
                isTKUpdateLockInit = false;
                isTKGetLogs = false;
                isTKDeleteUpdated = false;
                currentTranskeyStatus_BK = new TransferKeyStatusStructrue();
                WriteLine("outputparas 7");
                if (encoderBridge.ConnectToEncoder())
                {
                    encoderBridge.SetEncoderLedStatus(EnumEncoderLedStatus.Busy, false);
                    SetStatus(EnumEncoderStatus.Idle);
                    
                }
            }
        }

        /// <summary>
        /// Reads the key status for logging only, then tries to read lock events. The do-while with
        /// i++ &lt; retry makes retry + 1 attempts; for example, retry 2 gives 3 attempts. Events
        /// are stored only when a read succeeds.
        /// </summary>
        private bool GetLockEvents(ref List<LockEventStructure> events, int retry = 0)
        {
            bool result = false;

            TransferKeyStatusStructrue currentTranskeyStatus = new TransferKeyStatusStructrue();

            result = encoderBridge.GetTransferKeyStatus(ref currentTranskeyStatus);
            WriteLine(string.Format("EncoderEngine::GetLockEvents(): got transKey status: init_locks={0}, del_locks={1},blacklist_locks={2},loglist={3},event_num={4}",
                currentTranskeyStatus.InitLocksNumber, currentTranskeyStatus.DelLocksNumber, currentTranskeyStatus.BlackListNumber, currentTranskeyStatus.LogNumber, currentTranskeyStatus.EventNumber));

            Thread.Sleep(50);

            int i = 0;
            do
            {
                result = encoderBridge.GetLockEvents(ref events);

                Logger.WriteCommand("EncoderEngine::GetLockEvents(). for GetLockEvents() bResult=" + result);
                Thread.Sleep(50);
                if (result)
                {
                    break;
                }
            }
            while (i++ < retry);

            if(result)
                dbEnginee.UpdateTransferKeyEvents(encoderBridge.CurrentKeyInfo.KeySysName, 0, 0, events);

            Thread.Sleep(50);
           
            return result;
        }

        /// <summary>
        /// Reads logNum lock logs one at a time. Each log is added to the dictionary, stored in the
        /// database and cleared, so the dictionary never holds more than one entry. The first
        /// failed read stops the loop and returns false; zero logs returns true at once.
        /// </summary>
        public bool GetLockLogs(ushort logNum, ref Dictionary<byte[], List<LockLogStructure>> lockLogs)
        {
            if (logNum == 0)
            {
                return true;
            }

            bool result = false;
            int i = 0;
            while (i < logNum)
            {
                Logger.WriteCommand(string.Format("Log# = {0}", (i + 1).ToString()));
                KeyValuePair<byte[], List<LockLogStructure>> lockLog = new KeyValuePair<byte[], List<LockLogStructure>>();
                result = encoderBridge.GetLockLog(ref lockLog);
                if (result)
                {
                    lockLogs.Add(lockLog.Key, lockLog.Value);
                    Logger.WriteCommand("GetTranskeyAccessLogs(). for GetLockLogs, bResult=" + result);


                    if (result) dbEnginee.UpdateTransferKeyLogs(encoderBridge.CurrentKeyInfo.KeySysName, lockLogs);

                    lockLogs.Clear();

                }
                else
                    break;
                i++;

                Thread.Sleep(50);
            }

            return result;
        }

        #endregion

        #region [private functions]

        /// <summary>
        /// The key info is published to the service and to keyInfoEvent after every attempt, so
        /// after a failed handshake subscribers still see the bridge's current info.
        /// </summary>
        private bool HandShakeWithKey()
        {
            bool result = encoderBridge.HandShakeWithKey();
            serviceInstance.KeyInfo = encoderBridge.CurrentKeyInfo;

            if (keyInfoEvent != null)
            {
                keyInfoEvent(this, encoderBridge.CurrentKeyInfo);
            }

            return result;
        }

        /// <summary>
        /// Retries only when the handshake throws. A false result ends the loop at once. With retry
        /// 3 there are at most 4 attempts with a sleepTime pause between them, and the 4th
        /// exception is rethrown.
        /// </summary>
        private bool HandShakeWithKey(int retry, int sleepTime = WaitTime.KeyLoop)
        {
            bool result = true;
            int i = 0;
            do
            {
                try
                {
                    result = HandShakeWithKey();
                    break;
                }
                catch (Exception ex)
                {
                    Logger.Write("Exception: " + ex.Message);
                    Logger.Write("Exception:" + ex.StackTrace);
                    if (i >= retry)
                        throw ex;
                    else
                    {
                        Thread.Sleep(sleepTime);
                    }
                    continue;
                }
            } while (i++ < retry);
            return result;
        }

        /// <summary>
        /// After a failed init the key is erased. The database is told that init was sent only when
        /// it succeeded.
        /// </summary>
        private bool InitializeUserKey(UserKeyNew key)
        {
            KeyStructure keyStrcuture = new KeyStructure(key.SystemName, key.SystemCode);

            bool initKeyResult = encoderBridge.InitializeUserKey(keyStrcuture);
            if (initKeyResult)
                dbEnginee.UpdateUserKeyAfterInitSent(key.SystemName);
            else
            {
                encoderBridge.EraseUserKey();
            }
            return initKeyResult;

        }

        /// <summary>
        /// An empty rights list counts as success without contacting the key. Otherwise the rights
        /// are written with database updates enabled.
        /// </summary>
        private bool SetNewKeyAccessRight(UserKey key)
        {
            bool result = true;

            if (key.AccessRightList.Count > 0)
            {
                UserKeyStructure userkey = AccessRightUtil.GenerateUserKeyStructure(key, true);
                return SetAccessRight(userkey, true);
            }
            else
            {
                WriteLine("No access right need to set.");
                return result;
            }

        }

        /// <summary>
        /// Initializes a blank user key and then sets its clock. The completion event is always
        /// signaled, so anything waiting on it is released whether the steps succeeded, failed or
        /// threw.
        /// </summary>
        private bool InitializeNewKeyWithAccessRights(UserKeyNew key)
        {
            bool result = false;

            try
            {
                result = InitializeUserKey(key);
                WriteLine("InitializeNewKeyWithAccessRights():InitializeUserKey succeed.");
                // The bridge's key info is switched to a user key with the new name and code even
                // if init returned false. The clock write below runs only on success.
                encoderBridge.CurrentKeyInfo.Reset(Convert.ToByte(EnumKeyType.UKEY), key.SystemName, key.SystemCode);
                Thread.Sleep(50);
                if (result)
                {
                    result = SetTimeToKey();
                    Thread.Sleep(50);
                }
            }
            catch (Exception ex)
            {
                WriteLine("InitializeNewKeyWithAccessRights():Exception: message=" + ex.Message);
                WriteLine("InitializeNewKeyWithAccessRights():Exception: Stacktrace=" + ex.StackTrace);
                result = false;
            }
            finally
            {
                
                serviceInstance.EventProcessCreateUserkey.Set();
            }

            return result;
        }

        /// <summary>
        /// Writes the server's UTC time to the key in the byte format of the key's type, then reads
        /// the key clock back. The read-back throws when the two times are more than 120 s apart.
        /// </summary>
        private bool SetTimeToKey()
        {
            bool result = true;

            WriteLine("GetUTCDateInServer begin : " + DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss:fff tt"));
            DateTime dt = dbEnginee.GetUTCDateInServer();
            WriteLine("GetUTCDateInServer end : " + DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss:fff tt"));

            byte[] datetimeData;

            if (encoderBridge.CurrentKeyInfo.IsUserKey)
            {
                datetimeData = ProtocolHelper.GetDateTimeWBytesForUserKey(dt, dt.DayOfWeek);

                Logger.WriteCommand(string.Format("SetTimeToKey()--UserKey: DateTime = {0}, DateTimeW = {1}", dt, ProtocolHelper.ToHexString(datetimeData)));
                result = encoderBridge.SetTimeToUserKey(datetimeData);
                if (result)
                {
                    GetKeyTimeDuration(EnumKeyType.UKEY, dt.ToString("yyyyMMddHHmm"));
                }
           
                
            }
            else
            {
                WriteLine("GetDateTimeWBytes start : " + DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss:fff tt"));
                datetimeData = ProtocolHelper.GetDateTimeWBytes(dt, dt.DayOfWeek);
                Logger.WriteCommand(string.Format("SetTimeToKey()--TransferKey: DateTime = {0}, DateTimeW = {1}", dt, ProtocolHelper.ToHexString(datetimeData)));
                WriteLine("SetTimeToTransferKey start : " + DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss:fff tt"));

                result = encoderBridge.SetTimeToTransferKey(datetimeData);
                WriteLine("SetTimeToTransferKey end : " + DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss:fff tt"));
                if (result)
                {
                    GetKeyTimeDuration(EnumKeyType.PKEY, dt.ToString("yyyyMMddHHmm"));
                }
            }

            return result;
        }

        /// <summary>
        /// Chooses the user-key or transfer-key battery command from the type of the last
        /// handshaken key.
        /// </summary>
        private bool GetKeyBatteryStatus(ref KeyBatteryStatusStructure keyBattery)
        {
            bool bResult = false;
            if (encoderBridge.CurrentKeyInfo.IsUserKey)
            {
                bResult = encoderBridge.GetUserKeyBatteryStatus(ref keyBattery);
            }
            else
            {
                bResult = encoderBridge.GetTransferKeyBatteryStatus(ref keyBattery);
            }
            return bResult;
        }

        /// <summary>
        /// For a user key, downloads the access logs in a single attempt and stores them. For a
        /// transfer key, reads the status counters, downloads the lock logs, then downloads or
        /// clears the events. A transfer-key failure throws instead of returning false, except when
        /// a counter is over its limit or the event-time path returns early.
        /// </summary>
        private  bool GetAccessAndEventLogs(ref TransferKeyStatusStructrue currentTranskeyStatus)
        {
            Logger.Write("Entering GetAccessAndEventLogs()");
            WriteLine("GetAccessAndEventLogs(): entering.....");
            bool result = false;

            // With retry set to 1, each of these while loops makes exactly one attempt.
            int retry = 1;
            if (encoderBridge.CurrentKeyInfo.IsUserKey)
            {
                List<UserKeyLogStructure> logs = new List<UserKeyLogStructure>();
                while (retry > 0)
                {
                    result = encoderBridge.GetUserKeyLogs(ref logs);
                    if (result)
                    {
                        dbEnginee.UpdateUserKeyAccessLogs(encoderBridge.CurrentKeyInfo.KeySysName, 1, 1, logs);
                        break;
                    }
                    WriteLine("Failed to download logs of the current user key, try again");
                    retry--;
                }
            }
            else
            {
                result = encoderBridge.GetTransferKeyStatus(ref currentTranskeyStatus);
                if (result)
                {
                    ushort init_locks = currentTranskeyStatus.InitLocksNumber;
                    ushort del_locks = currentTranskeyStatus.DelLocksNumber;
                    ushort blocks = currentTranskeyStatus.BlackListNumber;
                    ushort log_num = currentTranskeyStatus.LogNumber;
                    ushort event_num = currentTranskeyStatus.EventNumber;

                    // Any counter above its limit (500 for each lock list, 250 for logs) returns
                    // false without reading anything.
                    if (init_locks > 500 || del_locks > 500 || blocks > 500 || log_num > 250)
                    {
                        WriteLine(string.Format("Transfer Key status error: init_locks(<=500)={0}, del_locks(<=500)={1},blacklist_locks(<=500)={2},loglist(<=250)={3},event_num={4}",
                            init_locks, del_locks, blocks, log_num, event_num));
                        return false;
                    }

                    WriteLine(string.Format("GetAccessAndEventLogs(): got transKey status: init_locks={0}, del_locks={1},blacklist_locks={2},loglist={3},event_num={4}",
                        init_locks, del_locks, blocks, log_num, event_num));

                    Thread.Sleep(50);

                    retry = 1;
                    // When the key holds no logs, result keeps the value true from the status
                    // read, so logResult is true.
                    if (log_num > 0)
                    {
                        while (retry > 0)
                        {
                            Dictionary<byte[], List<LockLogStructure>> locklogs = new Dictionary<byte[], List<LockLogStructure>>();
                            result = GetLockLogs(log_num, ref locklogs);
                            Thread.Sleep(200);
                            if (result)
                            {
                                break;
                                
                                
                            }
                            retry--;
                        }
                    }

                    Logger.WriteCommand("GetAccessAndEventLogs(). GetLockLogs step done, bResult=" + result);
                    bool logResult = result;

                    // Events get 2 attempts, with a 50 ms pause after each failed one.
                    retry = 2;
                    if (event_num > 0)
                    {
                        while (retry > 0)
                        {

                            List<LockEventStructure> events = new List<LockEventStructure>();
                            result = encoderBridge.GetLockEvents(ref events);
                            Logger.WriteCommand("GetAccessAndEventLogs(). for GetLockEvents() bResult=" + result);
                            if (result)
                            {

                                DateTime udpateEventTimeout = DateTime.Now;

                                dbEnginee.UpdateTransferKeyEvents(encoderBridge.CurrentKeyInfo.KeySysName, 0, 0, events);
                                Thread.Sleep(50);
                                float durTime = float.Parse(ProtocolHelper.CalcDurationSeconds(udpateEventTimeout, DateTime.Now));
                                // If storing the events took longer than the key's timeout (in
                                // ms), the method sleeps for the key's sleep time, handshakes
                                // again with up to 4 attempts, and returns without throwing.
                                if (durTime * 1000 > encoderBridge.CurrentKeyInfo.Timeout)                  // Key will go to sleep mode after 2.5 seconds.
                                {
                                    Thread.Sleep(encoderBridge.CurrentKeyInfo.SleepTime);
                                    Logger.WriteCommand(string.Format("Update transfer key events time out, sleep {0} second to make sure transfer key is sleep and then re-handshake with key.", encoderBridge.CurrentKeyInfo.SleepTime / 1000D));
                                    result = HandShakeWithKey(3);
                                    return result && logResult;
                                }

                                break;
                            }
                            Thread.Sleep(50);
                            WriteLine("GetAccessAndEventLogs(): get lockevents failed, retrying......");
                            
                            retry--;
                        }
                    }
                    else if (event_num == 0)
                    {
                        // When the key has no events, an empty list is still stored, so the
                        // database records an event read for this key.
                        dbEnginee.UpdateTransferKeyEvents(encoderBridge.CurrentKeyInfo.KeySysName, 0, 0, new List<LockEventStructure>());
                        Thread.Sleep(50);
                    }
                    // A log download failure is rethrown even when the events were read.
                    result = result && logResult;
                    if (!result)
                        throw new Exception("GetAccessAndEventLogs(): get locklogs and lockevents with retry failed......");

                }

            }
            WriteLine("GetAccessAndEventLogs(): leaving....., bResult=" + result.ToString());
            return result;
        }

        /// <summary>
        /// Erases the key and marks it deleted in the database. For a transfer key, an exception
        /// whose message is exactly "Read report to device failed!" also marks it deleted; any
        /// other exception is swallowed, and the key is not marked.
        /// </summary>
        private void DeleteKey()
        {
            bool result = false;
            if (encoderBridge.CurrentKeyInfo.IsUserKey)
            {
                result = encoderBridge.EraseUserKey();
            }
            else
            {
                try{
                result = encoderBridge.EraseTransferKey();
                }catch(Exception ex)
                {
                    if (!result && ex.Message=="Read report to device failed!")
                    {
                        dbEnginee.UpdateKeyStatusAfterDelete(encoderBridge.CurrentKeyInfo.KeyType, encoderBridge.CurrentKeyInfo.KeySysName, 0, 0);
                    }
                }
            }
            if (result)
            {
                dbEnginee.UpdateKeyStatusAfterDelete(encoderBridge.CurrentKeyInfo.KeyType, encoderBridge.CurrentKeyInfo.KeySysName, 0, 0);
            }

            WriteLine("DeleteKey(): leaving.....");
        }

        /// <summary>
        /// Reads the version with the command for the key's type and logs it as ASCII, or as empty
        /// text when no version bytes came back.
        /// </summary>
        private bool GetKeyVersion(ref KeyVersionStructure keyVersion)
        {
            bool result = false;
            if (encoderBridge.CurrentKeyInfo.IsUserKey)
            {
                result = encoderBridge.GetUserKeyVersion(ref keyVersion);
                WriteLine("User key version=" + (keyVersion.Version == null ? "" : Encoding.ASCII.GetString(keyVersion.Version)));
            }
            else
            {
                result = encoderBridge.GetTransferKeyVersion(ref keyVersion);
                WriteLine("Transfer key version=" + (keyVersion.Version == null ? "" : Encoding.ASCII.GetString(keyVersion.Version)));
            }
            return result;
        }

        /// <summary>
        /// Removes the rights marked Deleted or Changed, then writes the rights marked Added or
        /// Changed. A changed right is therefore deleted from the key before being written again.
        /// An empty list returns true, and the first failure skips the write step.
        /// </summary>
        private bool UpdateKeyAccessRights(UserKey key, byte[] keysysname)
        {
            bool result = true;
            try
            {
                if (key.AccessRightList.Count > 0)
                {
                    if (result)
                    {
                        UserKeyStructure userkeyPendingDelete = GetUserKeyPendingDeleteAccessRights(key);
                        if (userkeyPendingDelete.HasAccessRight)
                        {
                            result = DeleteAccessRightForNormalkey(userkeyPendingDelete,true);
                        }
                    }

                    if (result)
                    {
                        UserKeyStructure userkeyPendingSetting = GetUserKeyPendingSetAccessRights(key);
                        if (userkeyPendingSetting.HasAccessRight)
                        {
                            result = SetAccessRightForNormalKey(userkeyPendingSetting, true);
                        }
                    }
                }
                else
                {
                    WriteLine("No access right to update.");
                    return result;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return result;
        }

        /// <summary>
        /// Initializes a transfer key with a zero encoder timeout. On success it records this in
        /// the database, switches the bridge's key info to a transfer key with the new credentials,
        /// and sets OperationResult. The completion event is signaled even when the call fails or
        /// throws.
        /// </summary>
        private bool InitializeNewTransKey(TransKeyNew transkeyNew)
        {
            bool result = false;
            try
            {
                byte encoderTimeout = 0x00;
                WriteLine("InitializeNewTransKey() entering");
                result = encoderBridge.InitializeTransferKey(transkeyNew.SystemName, transkeyNew.SystemCode, encoderTimeout);
                WriteLine("InitializeNewTransKey() entering completed, bresult : "+Convert.ToString(result)+" DateTime : "+DateTime.UtcNow.ToString());
                if (result)
                {
                    dbEnginee.UpdateTransferKeyAfterInitSent(transkeyNew.SystemName);
                    encoderBridge.CurrentKeyInfo.Reset(Convert.ToByte(EnumKeyType.PKEY), transkeyNew.SystemName, transkeyNew.SystemCode);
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
            return result;
        }

        /// <summary>
        /// Every lock is attempted, even after a failure. Each lock that succeeds is marked
        /// initialized by its id, but the returned value reflects only the last lock, and an empty
        /// list returns false.
        /// </summary>
        private bool UploadInitializLocks(List<LockStructure> ilocks)
        {
            bool result = false;

            foreach (LockStructure lock_struc in ilocks)
            {
                result = encoderBridge.WriteBlankLockInfoToTransferKey(lock_struc.LockSysName, lock_struc.LockSysCode, lock_struc.LockGroupSysName, lock_struc.LockGroupSysCode);

                if (result)
                {
                    int LockId = lock_struc.LockId;
                    Logger.Write("updating lockId "+LockId.ToString());
                    dbEnginee.UpdateLockStatusAfterInitilizedById(LockId, 1,1);
                }
            }

             return result;
        }

        /// <summary>
        /// Stops at the first lock the key rejects. The locks written before it keep their database
        /// updates. An empty list returns false.
        /// </summary>
        private bool UploadDeleteLocks(List<LockStructure> dlocks)
        {
            WriteLine("UploadDeleteLocks():entering.....");
            bool result = false;
            foreach (LockStructure lock_struc in dlocks)
            {
                result = encoderBridge.DeleteLock(lock_struc.LockSysName, lock_struc.LockSysCode);

                if (result)
                {
                    dbEnginee.UpdateLockAfterDeleteSendToTransKey(lock_struc.LockSysName, 1, 1);
                }
                else
                    { 
                        break;
                    }
            }
            WriteLine("UploadDeleteLocks():leaving.....");
            return result;
        }

        /// <summary>
        /// Compares the key's lock counters with the expected counts. On any mismatch, and only if
        /// the status read worked, the key is erased and re-initialized with its current name and
        /// code.
        /// </summary>
        private bool VerifyTransKeyStatus(int iniLockCount, int dLockCount, int bLockCount)
        {
            WriteLine("VerifyTransKeyStatus(): entering....");
            bool result = false;

            TransferKeyStatusStructrue currentTranskeyStatus = new TransferKeyStatusStructrue();
            result = encoderBridge.GetTransferKeyStatus(ref currentTranskeyStatus);
            if (!result)
            {
                WriteLine("VerifyTransKeyStatus(): GetTransferKeyStatus failed.");
            }

            if (currentTranskeyStatus.InitLocksNumber != iniLockCount
                || currentTranskeyStatus.DelLocksNumber != dLockCount
                || currentTranskeyStatus.BlackListNumber != bLockCount)
            {
                if (result) result = encoderBridge.EraseTransferKey();
                if (!result) 
                    WriteLine("VerifyTransKeyStatus(): EraseTransferKey failed.");
                if (result) result = encoderBridge.InitializeTransferKey(encoderBridge.CurrentKeyInfo.KeySysName, encoderBridge.CurrentKeyInfo.KeySysCode, 0);
                if (!result) 
                    WriteLine("VerifyTransKeyStatus(): InitializeTransferKey failed.");
            }
            WriteLine("VerifyTransKeyStatus(): leaving.... bResult=" + result);
            return result;
        }

        /// <summary>
        /// Writes each blacklist entry and records it in the database with this key's name. The
        /// loop stops at the first failure, and an empty list returns false.
        /// </summary>
        private bool UploadBlackLists(List<BlackListStructure> blocks)
        {
            WriteLine("UploadBlackLists():entering.....");
            bool result = false;
            foreach (BlackListStructure blk in blocks)
            {
                result = encoderBridge.WriteLockBlackListToTransferKey(blk);
                if (result)
                    dbEnginee.UpdateBlackListAfterSendToTransKey(blk.KeySysNameList, blk.LockSysName, 1, 1,encoderBridge.CurrentKeyInfo.KeySysName);
                else
                {
                    break;
                }
                    
            }
            WriteLine("UploadBlackLists():leaving.....");
            return result;
        }

        /// <summary>
        /// Writes temporary, then permanent, then weekly rights. Each dictionary key is the
        /// database id passed to the update. The first rejected right throws with the lock id in
        /// hex, and when all three groups are empty the result is false.
        /// </summary>
        private bool SetAccessRightForNormalKey(UserKeyStructure ukey, bool doWriteDb)
        {
            bool result = false;

            WriteLine("SetAccessRight():entering....");

            Logger.Write("SetAccessRight method");
            if (ukey.TemporaryRights != null && ukey.TemporaryRights.Count > 0)
            {

                WriteLine("SetAccessRight();ukey.TemporaryRights count = " + ukey.TemporaryRights.Count);
                Dictionary<int, TemporaryAccessRightContentStructure> tmp = ukey.TemporaryRights;
                foreach (KeyValuePair<int, TemporaryAccessRightContentStructure> tmpItem in tmp)
                {
                    WriteLine(string.Format("Start Time: {0}", ProtocolHelper.ToHexString(tmpItem.Value.StartDateTime)));
                    WriteLine(string.Format("End Time:{0}", ProtocolHelper.ToHexString(tmpItem.Value.EndDateTime)));
                    result = encoderBridge.SetTemporaryAccessRight(tmpItem.Value, ALLOWRETRY);

                    if (!result)
                    {
                        throw new Exception(string.Format("fail to set temporary access right to lock [id:{0}]", ProtocolHelper.ToHexString(tmpItem.Value.LK_LKG_ID)));
                    }

                    if (doWriteDb) dbEnginee.UpdateNormalUserKeyAfterAccessRightSent(tmpItem.Key);
                }
                WriteLine("SetAccessRight():temporaryRights....");              
            }

            if (ukey.PermanentRights != null && ukey.PermanentRights.Count > 0)
            {

                WriteLine("SetAccessRight();ukey.PermanentRights count = " + ukey.PermanentRights.Count);
                Dictionary<int, PermanentAccessRightContentStructure> permanentTmp = ukey.PermanentRights;
                foreach (KeyValuePair<int, PermanentAccessRightContentStructure> tmpItem in permanentTmp)
                {
                    result = encoderBridge.SetPermanentAccessRight(tmpItem.Value, ALLOWRETRY);

                    if (!result)
                    {
                        throw new Exception(string.Format("fail to set permanent access right to lock [id:{0}]", ProtocolHelper.ToHexString(tmpItem.Value.LK_LKG_ID)));
                    }

                    if (doWriteDb) dbEnginee.UpdateNormalUserKeyAfterAccessRightSent(tmpItem.Key);
                }
                WriteLine("SetAccessRight():permanentRights....");
            }
            if (ukey.WeeklyRights != null && ukey.WeeklyRights.Count > 0)
            {

                WriteLine("SetAccessRight();ukey.WeeklyRights count = " + ukey.WeeklyRights.Count);
                Dictionary<int, WeeklyAccessRightContentStructure> weeklyTmp = ukey.WeeklyRights;
                foreach (KeyValuePair<int, WeeklyAccessRightContentStructure> tmpItem in weeklyTmp)
                {
                    WriteLine(string.Format("Start Date Time: {0}", ProtocolHelper.ToHexString(tmpItem.Value.StartDateTime)));
                    WriteLine(string.Format("End Date Time:{0}", ProtocolHelper.ToHexString(tmpItem.Value.EndDateTime)));
                    result = encoderBridge.SetWeeklyAccessRight(tmpItem.Value, ALLOWRETRY);

                    if (!result)
                    {
                        throw new Exception(string.Format("fail to set weekly access right to lock [id:{0}]", ProtocolHelper.ToHexString(tmpItem.Value.LK_LKG_SYSNAME)));
                    }

                    if (doWriteDb) dbEnginee.UpdateNormalUserKeyAfterAccessRightSent(tmpItem.Key);
                }
                WriteLine("SetAccessRight():WeeklyRights....");
            }
            return result;
        }

        /// <summary>
        /// Same order and failure rules as SetAccessRightForNormalKey, but uses the database update
        /// for a newly initialized key.
        /// </summary>
        private bool SetAccessRight(UserKeyStructure ukey, bool doWriteDb)
        {
            bool result = false;

            WriteLine("SetAccessRight():entering....");

            Logger.Write("SetAccessRight method");
            if (ukey.TemporaryRights != null && ukey.TemporaryRights.Count > 0)
            {
                
                WriteLine("SetAccessRight();ukey.TemporaryRights count = " + ukey.TemporaryRights.Count);
                Dictionary<int, TemporaryAccessRightContentStructure> tmp = ukey.TemporaryRights;
                foreach (KeyValuePair<int, TemporaryAccessRightContentStructure> tmpItem in tmp)
                {
                    WriteLine(string.Format("Start Time: {0}", ProtocolHelper.ToHexString(tmpItem.Value.StartDateTime)));
                    WriteLine(string.Format("End Time:{0}", ProtocolHelper.ToHexString(tmpItem.Value.EndDateTime)));
                    result = encoderBridge.SetTemporaryAccessRight(tmpItem.Value, ALLOWRETRY);

                    if (!result)
                    {
                        throw new Exception(string.Format("fail to set temporary access right to lock [id:{0}]", ProtocolHelper.ToHexString(tmpItem.Value.LK_LKG_ID)));
                    }

                    if(doWriteDb) dbEnginee.UpdateUserKeyAfterAccessRightSent(tmpItem.Key);
                }
                WriteLine("SetAccessRight():temporaryRights....");   
            }

            if (ukey.PermanentRights != null && ukey.PermanentRights.Count > 0)
            {
                
                WriteLine("SetAccessRight();ukey.PermanentRights count = " + ukey.PermanentRights.Count);
                Dictionary<int, PermanentAccessRightContentStructure> permanentTmp = ukey.PermanentRights;
                foreach (KeyValuePair<int, PermanentAccessRightContentStructure> tmpItem in permanentTmp)
                {
                    result = encoderBridge.SetPermanentAccessRight(tmpItem.Value, ALLOWRETRY);

                    if (!result)
                    {
                        throw new Exception(string.Format("fail to set permanent access right to lock [id:{0}]", ProtocolHelper.ToHexString(tmpItem.Value.LK_LKG_ID)));
                    }

                    if (doWriteDb) dbEnginee.UpdateUserKeyAfterAccessRightSent(tmpItem.Key);
                }
                WriteLine("SetAccessRight():permanentRights....");
            }
            if (ukey.WeeklyRights != null && ukey.WeeklyRights.Count > 0)
            {

                WriteLine("SetAccessRight();ukey.WeeklyRights count = " + ukey.WeeklyRights.Count);
                Dictionary<int, WeeklyAccessRightContentStructure> weeklyTmp = ukey.WeeklyRights;
                // In this method, weekly rights are written to the key only. No database update
                // follows them, unlike the temporary and permanent loops above.
                foreach (KeyValuePair<int, WeeklyAccessRightContentStructure> tmpItem in weeklyTmp)
                {
                    WriteLine(string.Format("Start Date Time: {0}", ProtocolHelper.ToHexString(tmpItem.Value.StartDateTime)));
                    WriteLine(string.Format("End Date Time:{0}", ProtocolHelper.ToHexString(tmpItem.Value.EndDateTime)));
                    result = encoderBridge.SetWeeklyAccessRight(tmpItem.Value, ALLOWRETRY);

                    if (!result)
                    {
                        throw new Exception(string.Format("fail to set weekly access right to lock [id:{0}]", ProtocolHelper.ToHexString(tmpItem.Value.LK_LKG_SYSNAME)));
                    }

                    
                }
                WriteLine("SetAccessRight():WeeklyRights....");
            }
            return result;
        }

       /// <summary>
       /// Deletes each right from the key by its lock id (the system name for weekly rights) and
       /// updates the database per entry. The result starts as true, so an entry with a null id is
       /// skipped but still updated in the database.
       /// </summary>
       private bool DeleteAccessRight(UserKeyStructure ukey, bool doWriteDb)
        {
            bool result = true;

            WriteLine("DeleteAccessRight():entering....");
            if (ukey.TemporaryRights != null && ukey.TemporaryRights.Count > 0)
            {
                WriteLine("DeleteAccessRight();ukey.TemporaryRights count = " + ukey.TemporaryRights.Count);
                Dictionary<int, TemporaryAccessRightContentStructure> tmp = ukey.TemporaryRights;
                foreach (KeyValuePair<int, TemporaryAccessRightContentStructure> tmpItem in tmp)
                {
                    // With a null id, result keeps the value from the previous entry, so the check
                    // below can only throw for a failure carried over from an earlier delete.
                    if (tmpItem.Value.LK_LKG_ID != null)
                    {
                        result = encoderBridge.DeleteAccessRight(tmpItem.Value.LK_LKG_ID);
                    }

                    if (!result)
                    {
                        throw new Exception(string.Format("fail to delete temporary access right to lock [id:{0}]", ProtocolHelper.ToHexString(tmpItem.Value.LK_LKG_ID)));
                    }
                    
                    if(doWriteDb) dbEnginee.UpdateUKeyAfterDeletedAR(tmpItem.Key);
                    
                }
                WriteLine("DeleteAccessRight():temporaryRights....");
            }

            if (ukey.PermanentRights != null && ukey.PermanentRights.Count > 0)
            {
                WriteLine("DeleteAccessRight();ukey.PermanentRights count = " + ukey.PermanentRights.Count);
                Dictionary<int, PermanentAccessRightContentStructure> permanentTmp = ukey.PermanentRights;
                foreach (KeyValuePair<int, PermanentAccessRightContentStructure> tmpItem in permanentTmp)
                {
                    if (tmpItem.Value.LK_LKG_ID != null)
                    {
                        result = encoderBridge.DeleteAccessRight(tmpItem.Value.LK_LKG_ID);
                    }
                    if (!result)
                    {
                        throw new Exception(string.Format("fail to delete permanent access right to lock [id:{0}]", ProtocolHelper.ToHexString(tmpItem.Value.LK_LKG_ID)));
                    }
                    if(doWriteDb) dbEnginee.UpdateUKeyAfterDeletedAR(tmpItem.Key);
                    
                }

                WriteLine("DeleteAccessRight():permanentRights....");
            }
             if (ukey.WeeklyRights != null && ukey.WeeklyRights.Count > 0)
            {
                WriteLine("DeleteAccessRight();ukey.WeeklyRights count = " + ukey.WeeklyRights.Count);
                Dictionary<int, WeeklyAccessRightContentStructure> weeklyTmp = ukey.WeeklyRights;
                foreach (KeyValuePair<int, WeeklyAccessRightContentStructure> tmpItem in weeklyTmp)
                {
                    if (tmpItem.Value.LK_LKG_SYSNAME != null)
                    {
                        result = encoderBridge.DeleteAccessRight(tmpItem.Value.LK_LKG_SYSNAME);
                    }
                    if (!result)
                    {
                        throw new Exception(string.Format("fail to delete weekly access right to lock [id:{0}]", ProtocolHelper.ToHexString(tmpItem.Value.LK_LKG_SYSNAME)));
                    }
                    if(doWriteDb) dbEnginee.UpdateUKeyAfterDeletedAR(tmpItem.Key);
                    

                }
                WriteLine("DeleteAccessRight():WeeklyRights....");
            }

            if (result)
            {
                WriteLine("DeleteAccessRight():succeed.");
            }
            return result;
        }

       /// <summary>
       /// Same deletion rules as DeleteAccessRight, but every entry is recorded with the update
       /// used for rights sent to an existing key.
       /// </summary>
       private bool DeleteAccessRightForNormalkey(UserKeyStructure ukey, bool doWriteDb)
        {
            bool result = true;

            WriteLine("DeleteAccessRight():entering....");
            if (ukey.TemporaryRights != null && ukey.TemporaryRights.Count > 0)
            {
                WriteLine("DeleteAccessRight();ukey.TemporaryRights count = " + ukey.TemporaryRights.Count);
                Dictionary<int, TemporaryAccessRightContentStructure> tmp = ukey.TemporaryRights;
                foreach (KeyValuePair<int, TemporaryAccessRightContentStructure> tmpItem in tmp)
                {
                    if (tmpItem.Value.LK_LKG_ID != null)
                    {
                        result = encoderBridge.DeleteAccessRight(tmpItem.Value.LK_LKG_ID);
                    }

                    if (!result)
                    {
                        throw new Exception(string.Format("fail to delete temporary access right to lock [id:{0}]", ProtocolHelper.ToHexString(tmpItem.Value.LK_LKG_ID)));
                    }
                    
                    if(doWriteDb) dbEnginee.UpdateNormalUserKeyAfterAccessRightSent(tmpItem.Key);
                    
                }
                WriteLine("DeleteAccessRight():temporaryRights....");
            }

            if (ukey.PermanentRights != null && ukey.PermanentRights.Count > 0)
            {
                WriteLine("DeleteAccessRight();ukey.PermanentRights count = " + ukey.PermanentRights.Count);
                Dictionary<int, PermanentAccessRightContentStructure> permanentTmp = ukey.PermanentRights;
                foreach (KeyValuePair<int, PermanentAccessRightContentStructure> tmpItem in permanentTmp)
                {
                    if (tmpItem.Value.LK_LKG_ID != null)
                    {
                        result = encoderBridge.DeleteAccessRight(tmpItem.Value.LK_LKG_ID);
                    }
                    if (!result)
                    {
                        throw new Exception(string.Format("fail to delete permanent access right to lock [id:{0}]", ProtocolHelper.ToHexString(tmpItem.Value.LK_LKG_ID)));
                    }
                    if (doWriteDb) dbEnginee.UpdateNormalUserKeyAfterAccessRightSent(tmpItem.Key);
                    
                }

                WriteLine("DeleteAccessRight():permanentRights....");
            }
            if (ukey.WeeklyRights != null && ukey.WeeklyRights.Count > 0)
            {
                WriteLine("DeleteAccessRight();ukey.WeeklyRights count = " + ukey.WeeklyRights.Count);
                Dictionary<int, WeeklyAccessRightContentStructure> weeklyTmp = ukey.WeeklyRights;
                foreach (KeyValuePair<int, WeeklyAccessRightContentStructure> tmpItem in weeklyTmp)
                {
                    if (tmpItem.Value.LK_LKG_SYSNAME != null)
                    {
                        result = encoderBridge.DeleteAccessRight(tmpItem.Value.LK_LKG_SYSNAME);
                    }
                    if (!result)
                    {
                        throw new Exception(string.Format("fail to delete weekly access right to lock [id:{0}]", ProtocolHelper.ToHexString(tmpItem.Value.LK_LKG_SYSNAME)));
                    }
                    if (doWriteDb) dbEnginee.UpdateNormalUserKeyAfterAccessRightSent(tmpItem.Key);


                }
                WriteLine("DeleteAccessRight():WeeklyRights....");
            }

            if (result)
            {
                WriteLine("DeleteAccessRight():succeed.");
            }
            return result;
        }

       /// <summary>
       /// Renewed rights are written without database updates. The caller stores them with
       /// UpdateRenewAccessRights only after this returns true.
       /// </summary>
       private bool RenewAccessRight(UserKeyStructure ukey)
        {
            bool result = true;
            if (ukey.HasAccessRight)
            {
                result =SetAccessRightForNormalKey(ukey, false);
                return result;
            }
            else
            {
                WriteLine("No access right need to renew.");
                return result;
            }

        }

        /// <summary>
        /// Fills the shared CreatedLocks list with each initialized lock that has a matching event,
        /// compared by system name. Any event with status 0 passed during the scan sets the
        /// pull-out flag. The method returns true only when every lock was matched.
        /// </summary>
        private bool VerifyLockEvents(List<LockStructure> ilocks, List<LockEventStructure> lockEvents)
        {
            WriteLine("VerifyLockEvents(): entering...");
            serviceInstance.CreatedLocks.Clear();

            for (int i = 0; i < ilocks.Count; i++) {
                for (int j = 0; j < lockEvents.Count; j++) {
                    if (ProtocolHelper.IsByteArrayEqual(ilocks[i].LockSysName, lockEvents[j].LockSysName)) {
                        serviceInstance.CreatedLocks.Add(ilocks[i].LockSysName);
                        break;
                    }
                    if(lockEvents[j].Status == 0) isTransferkeyPullOut = true;
                }
            }

            WriteLine("VerifyLockEvents(): leaving... total lock count=" + ilocks.Count + " created locks count=" + serviceInstance.CreatedLocks.Count);
            return serviceInstance.CreatedLocks.Count == ilocks.Count ? true : false;
        }

        /// <summary>
        /// Copies each lock's name, code, group name, group code and database id into a protocol
        /// structure, keeping the input order.
        /// </summary>
        private List<LockStructure> GenerateLockStructures(List<LockNew> list)
        {
            List<LockStructure> ls = new List<LockStructure>();

            foreach (LockNew locknew in list)
            {
                LockStructure newis = new LockStructure();
                newis.InitializeIncludeId(locknew.SystemName, locknew.SystemCode, locknew.LockGroupSystemName, locknew.LockGroupSystemCode,
                                                    locknew.Lockid);
                ls.Add(newis);
            }
            return ls;
        }

        /// <summary>
        /// Selects rights marked Deleted or Changed into a new key with the same name and code, and
        /// builds its structure with the last argument set to false.
        /// </summary>
        private UserKeyStructure GetUserKeyPendingDeleteAccessRights(UserKey key)
        {
            UserKey userKey = new UserKey();
            userKey.SystemName = key.SystemName;
            userKey.SystemCode = key.SystemCode;
            List<AccessRight> ar = new List<AccessRight>();

            foreach (AccessRight right in key.AccessRightList)
            {
                if (right.EntityStatus == EnumEntityStatus.Deleted || right.EntityStatus == EnumEntityStatus.Changed)
                {
                    ar.Add(right);
                }
            }
            
            userKey.AccessRightList.AddRange(ar);

            UserKeyStructure us = AccessRightUtil.GenerateUserKeyStructure(userKey, false);
            return us;
        }

        /// <summary>
        /// Selects rights marked Added or Changed, so a changed right appears in both the delete
        /// set and the set.
        /// </summary>
        private UserKeyStructure GetUserKeyPendingSetAccessRights(UserKey key)
        {
            UserKey userKey = new UserKey();
            userKey.SystemName = key.SystemName;
            userKey.SystemCode = key.SystemCode;
            List<AccessRight> ar = new List<AccessRight>();

            foreach (AccessRight right in key.AccessRightList)
            {
                if (right.EntityStatus == EnumEntityStatus.Added || right.EntityStatus == EnumEntityStatus.Changed)
                {
                    ar.Add(right);
                }
            }

            userKey.AccessRightList.AddRange(ar);

            UserKeyStructure us = AccessRightUtil.GenerateUserKeyStructure(userKey, false);
            return us;
        }

        #region [Time calculator]
        /// <summary>
        /// The absolute difference is turned into seconds from its hours, minutes, seconds and
        /// milliseconds, and formatted as text. For example, 2 s and 350 ms gives (2 * 1000 + 350)
        /// / 1000 = 2.35.
        /// </summary>
        private string CalcDurationSeconds(TimeSpan tStart, TimeSpan tEnd)
        {
            string result = string.Empty;

            int sumSeconds = 0;

            TimeSpan ts = tEnd.Subtract(tStart).Duration();
            int hours1 = ts.Hours;
            int minutes1 = ts.Minutes;
            int seconds1 = ts.Seconds;
            int miliseconds = ts.Milliseconds;
            sumSeconds = hours1 * 3600 + minutes1 * 60 + seconds1;
            if (miliseconds > 0)
            {
                result = (sumSeconds * 1000 + miliseconds) / 1000f + "";
            }
            return result;
        }
        #endregion


        private void GetKeyCurrentTime(EnumKeyType keyType)
        {
        }

        /// <summary>
        /// Reads the key's clock as yyyyMMddHHmm text and compares it with the time that was set.
        /// Both values have minute resolution, so a difference of 0, 60 or 120 s passes and 180 s
        /// throws. If no time text comes back, ParseExact throws a FormatException.
        /// </summary>
        private void GetKeyTimeDuration(EnumKeyType keyType, string setTime)
        {
            string getTime = string.Empty;
            if (keyType == EnumKeyType.UKEY)
            {
                 encoderBridge.GetKeyCurrentTime(keyType, ref getTime);
            }
            else if (keyType == EnumKeyType.PKEY)
            {
                 encoderBridge.GetKeyCurrentTime(keyType, ref getTime);
            }
            Thread.Sleep(50);
            WriteLine(string.Format("Key type: {0}, Set time:{1}, Got time:{2}", keyType.ToString(), setTime, getTime));
            DateTime st = DateTime.ParseExact(setTime, "yyyyMMddHHmm", null);
            DateTime gt = DateTime.ParseExact(getTime, "yyyyMMddHHmm", null);
            string duration = ProtocolHelper.CalcDurationSeconds(st, gt);
            if (Math.Abs(decimal.Parse(duration)) > 120)
            {
                throw new Exception("The duration between setting time and getting time is out of allow range, Maybe the RTC is broken.");
            }
        }
        #endregion

    }
}
