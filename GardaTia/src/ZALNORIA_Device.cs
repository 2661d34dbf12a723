/*
 * Fronts card reader devices through one shared instance and many static fields. Most commands
 * hand their own method name and arguments to executeDLL, which refuses while a busy flag is set,
 * loads a module assembly picked from the name's prefix, invokes the same-named static method by
 * reflection and leaves ref results in the argument array. Device events go the other way: each
 * send* method passes data to its _send* partner, posted through the context captured by
 * setCallback when one exists. That partner calls the managed callback, or else, except for
 * firmware events, a native function pointer. processSpectrumGUID must run before
 * Spectrum_CreateMAC, which needs the UID it stores.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace GardaTia
{
    /// <summary>
    /// Only one instance exists: the constructor is private, and SharedController or useSerialPort
    /// create the instance under syncRoot. The instance carries the command wrappers. Connection
    /// state, busy flags and callbacks are static, so every caller in the process shares them.
    /// </summary>
    public sealed class ZALNORIA_Device
    {
        /// <summary>
        /// Stays null until a setCallback overload supplies a context. While it is null, every
        /// send* method and setDeviceType run the callback synchronously on the thread that
        /// reported the event.
        /// </summary>
        static private SynchronizationContext context = null;
        /// <summary>
        /// Every _send* method checks this before myMFCCallback, so once it is set the native
        /// callback receives nothing.
        /// </summary>
        static public CallBack myCallback = null;
        /// <summary>
        /// Built by setCallback from a native function pointer. It receives a Parameters struct
        /// whose data pointer stays pinned only for the duration of the call.
        /// </summary>
        static public MFCCallBack myMFCCallback = null;

        /// <summary>
        /// cardSwiped, firmwareUpdate, pinpadEvent, emvEvent and the private ctlsEvent are the busy
        /// flags that checkSDKStatus reads. Unless a bypass applies, any one of them being set
        /// makes executeDLL refuse commands with the matching BUSY code. resetSDKStatus clears all
        /// five at once.
        /// </summary>
        static public bool cardSwiped = false;
        static public bool firmwareUpdate = false;
        static public bool pinpadEvent = false;
        static public bool emvEvent = false;
        static private bool ctlsEvent = false;

        private bool isTimeOut = false;

        /// <summary>
        /// Stored by the static emv_autoAuthenticate and emv_allowFallback setters, which only
        /// change these fields and send nothing to the device.
        /// </summary>
        static public bool _autoAuthenticate = true;
        static public bool _allowFallback = true;
        static public bool _forceOnline = false;
        static public int _timeout = 30;
        static public byte[] _tagQueue = null;
        static public bool _bypassCompletion = false;
        /// <summary>
        /// Command timeout in milliseconds, public and shared by all instances.
        /// setCmdTimeOutDuration is the checked way to change it and keeps it between 1000 and
        /// 60000.
        /// </summary>
        static public int timeout = 3000;
        /// <summary>
        /// These three describe the active device and change only through setDeviceType.
        /// _deviceType becomes the sender of sendCallback events and selects the command built in
        /// icc_getFunctionStatus. _protocolType alone decides IsNGAFormat.
        /// </summary>
        static public ZALNORIA_DEVICE_Types _deviceType = ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_NONE;
        static public DEVICE_INTERFACE_Types _connectionType = DEVICE_INTERFACE_Types.DEVICE_INTERFACE_UNKNOWN;
        static public DEVICE_PROTOCOL_Types _protocolType = DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_UNKNOWN;

        /// <summary>
        /// When softwareControlMSRLED or softwareControlBeeper is true, executeDLL skips the busy
        /// check for every command, not just LED or beeper ones. softwareControlICCLED plays no
        /// part in that check.
        /// </summary>
        static public bool softwareControlMSRLED = false;
        static public bool softwareControlICCLED = false;
        static public bool softwareControlBeeper = false;

        /// <summary>
        /// Volatile, so the double-checked creation in SharedController and useSerialPort sees a
        /// fully built instance. syncRoot is the lock both paths share.
        /// </summary>
        public static volatile ZALNORIA_Device sharedController;
        private static Object syncRoot = new Object();

        /// <summary>
        /// Null means loadAllDLLs has not run yet. Once set, it keeps the version strings of the
        /// modules that loaded, in Profile.dllList order, and loadAllDLLs never rebuilds it.
        /// </summary>
        private static List<string> _dllVersions = null;
        /// <summary>
        /// Carries the result code from sendFirmwareUpdateCallback to _sendFWCallback, because the
        /// posted state holds only the data bytes.
        /// </summary>
        static RETURN_CODE _cbtransactionResultCode = RETURN_CODE.RETURN_CODE_DO_SUCCESS;

        /// <summary>
        /// Holds the UID bytes cut from a GUID response by processSpectrumGUID. Spectrum_CreateMAC
        /// returns -1 while this is null, unless noMac is set.
        /// </summary>
        static public byte[] _spectrumUID = null;
        /// <summary>
        /// device_getNonce refreshes both nonces at the start of each Spectrum_CreateMAC call. Only
        /// the device nonce is passed on to the native MAC routine.
        /// </summary>
        static byte[] currentHostNonce = null;
        static byte[] currentDeviceNonce = null;

        static private string _l100FirmwareVersion = null;
        static private string _l100AppVersion = null;
        static private string _l100HardwareVersion = null;
        static private byte[] _l100UID = null;

        /// <summary>
        /// -1 until useSerialPort runs. From then on, getSerialPort reports the last port passed to
        /// useSerialPort.
        /// </summary>
        private static int _serialPort = -1;

        /// <summary>
        /// Native MAC builder. It reads cmdLen bytes of cmd, writes the result into rsp and reports
        /// the written length through rspLen. Spectrum_CreateMAC judges the outcome from rspLen,
        /// not from the returned value.
        /// </summary>
        [DllImport("MilaRexCommDll.dll", EntryPoint = "Spectrum_commandMAC")]
        static private extern uint Spectrum_commandMAC(byte[] cmd, Int32 cmdLen, byte[] rsp, ref Int32 rspLen, string BDK, byte[] nonce, byte[] KSN, byte[] UID);

        /// <summary>
        /// Native routine that writes the command with its MAC into the first buffer and returns
        /// its length. The MacCommand wrapper sizes that buffer and treats a result of 0 or less,
        /// after the cast to int, as failure.
        /// </summary>
        [DllImport("MilaRexCommDll.dll", EntryPoint = "MacCommand")]
        static private extern uint MacCommand(byte[] commandWithMAC, bool MacLegth_1, string m_sInitalMacKey, string m_sKSNData, string m_sInputCommandBody);

        /// <summary>
        /// Only the values 1 and 2 are acted on here. iccSeated and _sendCallback both move it from
        /// 2 to 1, and _sendCallback uses 1 to decide when LCD messages reset the communication
        /// wait time.
        /// </summary>
        public static int _ledStatus = 0;

        /// <summary>
        /// One-shot switch for Spectrum_CreateMAC. When set, the next call returns the plain
        /// command without a MAC and clears the switch.
        /// </summary>
        static public bool noMac = false;

        /// <summary>
        /// Lets the next checkSDKStatus call pass regardless of the busy flags, and whichever
        /// command checks first uses it up. iccSeated and _sendCallback set it.
        /// </summary>
        static public bool bypassCheck = false;
        /// <summary>
        /// Set by emv_startTransaction and the three emv_callbackResponse methods right before
        /// their own executeDLL call.
        /// </summary>
        static private bool bypassSDKCheck = false;
        /// <summary>
        /// _sendCallbackDisconnected sets this back to true on its MFC path only.
        /// </summary>
        static public bool needCheckDataKeyExist = true;
        static public bool isCheckDataKeyExist = false;
        static public bool isMSREncryptionEnabled = false;

        /// <summary>
        /// Plain accessor over spectrum_uid with no validation. This text UID is separate from the
        /// _spectrumUID bytes that Spectrum_CreateMAC uses.
        /// </summary>
        static public string Spectrum_UID
        {
            get { return spectrum_uid; }
            set { spectrum_uid = value; }
        }

        /// <summary>
        /// Like Spectrum_UID, a plain accessor over l100_uid with no validation.
        /// </summary>
        static public string L100_UID
        {
            get { return l100_uid; }
            set { l100_uid = value; }
        }

        /// <summary>
        /// Read by retrieveBDK, which supplies the BDK string passed to Spectrum_commandMAC.
        /// MacCommand passes Augusta_BDK instead.
        /// </summary>
        static public string Spectrum_BDK
        {
            get { return spectrum_bdk; }
            set { spectrum_bdk = value; }
        }

        static public string Augusta_BDK
        {
            get { return augusta_bdk; }
            set { augusta_bdk = value; }
        }

        /// <summary>
        /// These are the values the four properties return until a caller assigns new ones.
        /// </summary>
        static private string spectrum_uid = "0001020304050607";
        static private string l100_uid = "0001020304050607";
        static private string spectrum_bdk = "0123456789ABCDEFFEDCBA9876543210";
        static private string augusta_bdk = "0123456789ABCDEFFEDCBA9876543210";

        #region callback helper functions

        /// <summary>
        /// Hold the sender between a send* method and its _send* partner. Sent and received events
        /// use separate fields, so a received event cannot relabel the sender of a pending sent
        /// event.
        /// </summary>
        static ZALNORIA_DEVICE_Types _senderSent = ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_BTPAY;
		static ZALNORIA_DEVICE_Types _senderReceived = ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_BTPAY;
		/// <summary>
		/// Set by noPost and consumed by the next setDeviceType call.
		/// </summary>
		static private bool _noPost = false;

		/// <summary>
		/// Firmware update events reach only myCallback. _sendFWCallback has no native branch, so
		/// an application that registered only a function pointer sees none of them.
		/// </summary>
		public static void sendFirmwareUpdateCallback(ZALNORIA_DEVICE_Types sender, byte[] data, RETURN_CODE returnCode)
		{
			// The sender and result are stored in static fields that the callback reads; a posted
			// callback stores them again when it runs, so it reports its own.
			_senderSent = sender;
			_cbtransactionResultCode = returnCode;
			// Callbacks are posted to the context captured by setCallback. Without a context, they
			// run on the calling thread before this method returns.
			if (context != null)
			{
				// The data array is the Post state, and _sendFWCallback casts it back to byte[]
				// when the context runs it.
				context.Post(s => { _senderSent = sender; _cbtransactionResultCode = returnCode; _sendFWCallback(s); }, data);
			}
			else
			{
				_sendFWCallback(data);
			}
		}

		/// <summary>
		/// sendFirmwareUpdateCallback also calls this directly when no context exists. It reports
		/// whatever _senderSent and _cbtransactionResultCode hold at the moment it runs.
		/// </summary>
		public static void _sendFWCallback(object state)
		{
			if (myCallback != null)
			{
				myCallback(_senderSent, DeviceState.FirmwareUpdate, (byte[])state, null, null, _cbtransactionResultCode);
			}
			return;
		}

        /// <summary>
        /// Reports bytes sent to the device. It follows the sendFirmwareUpdateCallback pattern,
        /// except that the result code is fixed at success.
        /// </summary>
        public static void sendDataSentCallback(ZALNORIA_DEVICE_Types sender, byte[] data)
        {
			_senderSent = sender;
			if (context != null)
            {
                // The lambda writes _senderSent again just before dispatch, because another send
                // between Post and execution may have overwritten the shared field.
                context.Post(s => { _senderSent = sender; _sendDataSentCallback(s); }, data);
            }
            else
            {
                _sendDataSentCallback(data);
            }
        }

        /// <summary>
        /// Passes the raw bytes with state DataSent and a success code. Card and EMV data are null
        /// on both paths here.
        /// </summary>
        public static void _sendDataSentCallback(object state)
        {
            if (myCallback != null)
            {
                myCallback(_senderSent, DeviceState.DataSent, (byte[])state, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS);
            }
            else if (myMFCCallback != null)
            {
				Parameters parameters = new Parameters();
				parameters.sender = (byte)_senderSent;
				parameters.state = (int)DeviceState.DataSent;
                // A default GCHandle is not allocated. When the data was null or empty, the
                // IsAllocated check afterwards skips the Free, and the native side got IntPtr.Zero
                // with size 0.
                GCHandle handle = default(GCHandle);
                if (((byte[])state != null) && (((byte[])state).Length != 0))
                {
                    handle = GCHandle.Alloc((byte[])state, GCHandleType.Pinned);
                    parameters.data = handle.AddrOfPinnedObject();
                    parameters.dataSize = ((byte[])state).Length;
                }
                else
                {
                    parameters.data = IntPtr.Zero;
                    parameters.dataSize = 0;
                }
                parameters.card = IntPtr.Zero;
                parameters.emvCallback = IntPtr.Zero;
                parameters.transactionResultCode = (int)RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                // The call is synchronous, and the pinned handle is freed as soon as it returns.
                // The native callback must copy the bytes it needs rather than keep the pointer.
                myMFCCallback(parameters);
                if (handle.IsAllocated)
                {
                    handle.Free();
                }
            }
            return;
        }

        /// <summary>
        /// Post carries a single object, so the sender is packed as the one byte of a new array.
        /// The receiving method reads it back from index 0, which means sender values must fit in a
        /// byte.
        /// </summary>
        public static void sendCallbackConnected(ZALNORIA_DEVICE_Types sender)
        {
            byte[] data = new byte[1] { (byte)sender };
            if (context != null)
            {
                context.Post(_sendCallbackConnected, data);
            }
            else
            {
                _sendCallbackConnected(data);
            }
        }

        /// <summary>
        /// It may send device commands through executeDLL before notifying the application, running
        /// them on the context thread when posted. A busy flag can make those commands fail, which
        /// leaves burst and poll both off.
        /// </summary>
        public static void _sendCallbackConnected(object state)
        {
            byte[] data = (byte[])state;
            // For devices that listen in the background, burst and poll modes are read back from
            // the device and copied to the comm object before the app is told it is connected.
            if (Profile.listenOnBackground((ZALNORIA_DEVICE_Types)data[0]))
            {
                bool burst = false;
                bool poll = false;
                if ((ZALNORIA_DEVICE_Types)data[0] == ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_MINISMARTII)
                {
                    string characteristics = null;
                    // On the MiniSmart II, a reading characteristic that starts with "2" turns on
                    // both burst and poll.
                    if ((RETURN_CODE.RETURN_CODE_DO_SUCCESS == SharedController.icc_getReadingCharacteristics(ref characteristics)) &&
                        (characteristics != null) && (characteristics.Length > 0))
                    {
                        if (characteristics.StartsWith("2"))
                        {
                            burst = true;
                            poll = true;
                        }
                    }
                }
                else
                {
                    byte[] terminal = null;
                    if ((SharedController.ctls_retrieveTerminalData(ref terminal) == RETURN_CODE.RETURN_CODE_DO_SUCCESS) &&
                    (terminal != null) && (terminal.Length != 0))
                    {
                        // On other devices, both modes are taken from the hex text of the
                        // contactless terminal data. An empty or failed read leaves both modes
                        // off.
                        string terminalHex = Common.getHexStringFromBytes(terminal).ToUpper();
                        if (terminalHex != null)
                        {
                            burst = terminalHex.Contains("FFF70101");
                            poll = terminalHex.Contains("DF891B0100");
                        }
                    }
                }
                // The comm object is looked up from the current device and connection types, not
                // from the sender byte. useSerialPort sets those types before it sends this event.
                MilaRexComm comm = Profile.getComm(getDeviceType(), getConnectionType());
                if (comm != null)
                {
                    // Both fields are assigned even when false, so modes that an earlier
                    // connection left on in this comm object are switched off.
                    comm.burstMode = burst;
                    comm.autoPoll = poll;
                }
                // Listening is paused and resumed so it restarts with burst and poll both active.
                if (burst && poll)
                {
                    Profile.pauseListen();
                    Profile.resumeListen();
                }
            }
            // The managed callback gets the one-byte sender array itself as its data.
            if (myCallback != null)
            {
                myCallback((ZALNORIA_DEVICE_Types)data[0], DeviceState.Connected, (byte[])state, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS);
            }
            else if (myMFCCallback != null)
            {
				Parameters parameters = new Parameters();
				parameters.sender = data[0];
				parameters.state = (int)DeviceState.Connected;
                // The MFC callback receives this fixed 5-byte array instead of the sender byte in
                // state.
                byte[] dummy = new byte[5] { 0, 1, 2, 3, 4};
                GCHandle handle = default(GCHandle);
                if ((dummy != null) && (dummy.Length != 0))
                {
                    handle = GCHandle.Alloc(dummy, GCHandleType.Pinned);
                    parameters.data = handle.AddrOfPinnedObject();
                    parameters.dataSize = dummy.Length;
                }
                else
                {
                    parameters.data = IntPtr.Zero;
                    parameters.dataSize = 0;
                }
                parameters.card = IntPtr.Zero;
                parameters.emvCallback = IntPtr.Zero;
                parameters.transactionResultCode = (int)RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                myMFCCallback(parameters);
                if (handle.IsAllocated)
                {
                    handle.Free();
                }
            }
            return;
        }

        /// <summary>
        /// Packs the sender into a one-byte array exactly as sendCallbackConnected does.
        /// </summary>
        public static void sendCallbackDisconnected(ZALNORIA_DEVICE_Types sender)
        {
            byte[] data = new byte[1] { (byte)sender };
            if (context != null)
            {
                context.Post(_sendCallbackDisconnected, data);
            }
            else
            {
                _sendCallbackDisconnected(data);
            }
        }

        /// <summary>
        /// Unlike the connected path, this one sends no device commands before notifying the
        /// application.
        /// </summary>
        public static void _sendCallbackDisconnected(object state)
        {
			byte[] data = (byte[])state;
			if (myCallback != null)
            {
                myCallback((ZALNORIA_DEVICE_Types)data[0], DeviceState.Disconnected, (byte[])state, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS);
            }
            else if (myMFCCallback != null)
            {
				Parameters parameters = new Parameters();
				parameters.sender = data[0];
				parameters.state = (int)DeviceState.Disconnected;
                GCHandle handle = default(GCHandle);
                if (((byte[])state != null) && (((byte[])state).Length != 0))
                {
                    handle = GCHandle.Alloc((byte[])state, GCHandleType.Pinned);
                    parameters.data = handle.AddrOfPinnedObject();
                    parameters.dataSize = ((byte[])state).Length;
                }
                else
                {
                    parameters.data = IntPtr.Zero;
                    parameters.dataSize = 0;
                }
                parameters.card = IntPtr.Zero;
                parameters.emvCallback = IntPtr.Zero;
                parameters.transactionResultCode = (int)RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                // A disconnect re-arms the data key check. This happens only on the MFC path.
                needCheckDataKeyExist = true;
                if (myMFCCallback != null)
                {
                    myMFCCallback(parameters);
                    if (handle.IsAllocated)
                    {
                        handle.Free();
                    }
                }
            }
            return;
        }

        /// <summary>
        /// Returns true only when the port opens and the device answers with a non-empty firmware
        /// version. After a successful Open it switches the device type, which can post a change
        /// event. On success it also sends a connected event.
        /// </summary>
        public static bool useSerialPort(ZALNORIA_DEVICE_Types type, DEVICE_PROTOCOL_Types prot, int port, int baud, Boolean sred)
        {
            ZALNORIA_DEVICE_Types btType = ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_BTPAY; // Handle Bluetooth COM ports in ZALNORIA_Dev for now
            // If the port is already open, the call succeeds only for the BTPAY type, and the port
            // is not reopened.
            if (Profile.serialPortInUse(port))
            {
                if (btType != type)
                {
                    return false;
                }
                return true;
            }
            // Any earlier serial instance of this type is closed before a fresh one is
            // initialized.
            Profile.closeDevice(type, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL);
            // getComm is called after initializeDevice so that it finds the freshly initialized
            // serial instance for this type.
            Profile.initializeDevice(type, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL, prot);
            MilaRexComm comm = Profile.getComm(type, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL);
            // The SRED flag and COM port are set on the comm object before Open is called, and any
            // baud override is applied the same way.
            comm.isSRED = sred;
            comm.setCOM(port);
            _serialPort = port;
            // A baud of 0 or less keeps the comm object's default rate.
            if (baud > 0)
            {
                comm.baudRate = baud;
            }
            // When Open fails, the method falls through to the close and returns false without
            // changing the device type.
            if (comm.Open())
            {
                // The previous types are saved so that a silent device can be rolled back to them.
                ZALNORIA_DEVICE_Types oldType = getDeviceType();
                DEVICE_INTERFACE_Types oldConn = getConnectionType();
                DEVICE_PROTOCOL_Types oldProt = getProtocolType();
                // The device type is switched before the firmware query because command dispatch
                // uses the current type.
                setDeviceType(type, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL, prot);
                String firmwareVersion = "";
                // The instance is created here if needed, because the firmware query below is an
                // instance method.
                if (sharedController == null)
                {
                    lock (syncRoot)
                    {
                        if (sharedController == null)
                        {
                            sharedController = new ZALNORIA_Device();
                        }
                    }
                }
                // A non-empty firmware version confirms a device is answering. An empty version
                // restores the previous type, and in both failure cases the port is closed.
                sharedController.device_getFirmwareVersion(ref firmwareVersion);
                if (firmwareVersion != null)
                {
                    if (firmwareVersion.Length > 0)
                    {
                        sendCallbackConnected(type);
                        // deviceConnected is called on the comm object only if its serial port
                        // still reports open after the connected event was queued or sent.
                        if (comm.serial_IsOpened())
                        {
							comm.deviceConnected();
						}
                        return true;
                    }
                    else
                    {
                        setDeviceType(oldType, oldConn, oldProt);
                    }
                }
            }
            // Reached whenever the port did not open or no non-empty firmware version came back.
            // The serial instance for this type is closed again.
            Profile.closeDevice(type, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL);
            return false;
        }



        /// <summary>
        /// The baud is 0 here, so the default rate is kept.
        /// </summary>
        public static bool useSerialPort(ZALNORIA_DEVICE_Types type, DEVICE_PROTOCOL_Types prot, int port, Boolean sred)
        {
            return useSerialPort(type, prot, port, 0, sred);
        }

        /// <summary>
        /// Reports bytes received from the device, keeping its sender in _senderReceived rather
        /// than _senderSent.
        /// </summary>
        public static void sendDataReceiveCallback(ZALNORIA_DEVICE_Types sender, byte[] data)
        {
			_senderReceived = sender;
			if (context != null)
            {
                // The lambda re-stores _senderReceived at run time, for the same reason
                // sendDataSentCallback re-stores _senderSent.
                context.Post(s => { _senderReceived = sender; _sendDataReceiveCallback(s); }, data);
            }
            else
            {
                _sendDataReceiveCallback(data);
            }
        }

        /// <summary>
        /// Same delivery as _sendDataSentCallback, but with state DataReceived and _senderReceived
        /// as the sender.
        /// </summary>
        public static void _sendDataReceiveCallback(object state)
        {
			if (myCallback != null)
            {
                myCallback(_senderReceived, DeviceState.DataReceived, (byte[])state, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS);
            }
            else if (myMFCCallback != null)
            {
				Parameters parameters = new Parameters();
				parameters.sender = (byte)_senderReceived;
				parameters.state = (int)DeviceState.DataReceived;
                GCHandle handle = default(GCHandle);
                if (((byte[])state != null) && (((byte[])state).Length != 0))
                {
                    handle = GCHandle.Alloc((byte[])state, GCHandleType.Pinned);
                    parameters.data = handle.AddrOfPinnedObject();
                    parameters.dataSize = ((byte[])state).Length;
                }
                else
                {
                    parameters.data = IntPtr.Zero;
                    parameters.dataSize = 0;
                }
                parameters.card = IntPtr.Zero;
                parameters.emvCallback = IntPtr.Zero;
                parameters.transactionResultCode = (int)RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                myMFCCallback(parameters);
                if (handle.IsAllocated)
                {
                    handle.Free();
                }
            }
            return;
        }

        /// <summary>
        /// Reached only through setDeviceType. The byte at index 0 is the new device type, which
        /// serves as both the sender and the data.
        /// </summary>
        public static void _sendDataDeviceChange(object state)
        {
            byte[] data = (byte[])state;
            if (myCallback != null)
            {
                myCallback((ZALNORIA_DEVICE_Types)data[0], DeviceState.DefaultDeviceTypeChange, (byte[])state, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS);
            }
            else if (myMFCCallback != null)
            {
				Parameters parameters = new Parameters();
				parameters.sender = data[0];
				parameters.state = (int)DeviceState.DefaultDeviceTypeChange;
                GCHandle handle = default(GCHandle);
                if (((byte[])state != null) && (((byte[])state).Length != 0))
                {
                    handle = GCHandle.Alloc((byte[])state, GCHandleType.Pinned);
                    parameters.data = handle.AddrOfPinnedObject();
                    parameters.dataSize = ((byte[])state).Length;
                }
                else
                {
                    parameters.data = IntPtr.Zero;
                    parameters.dataSize = 0;
                }
                parameters.card = IntPtr.Zero;
                parameters.emvCallback = IntPtr.Zero;
                parameters.transactionResultCode = (int)RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                myMFCCallback(parameters);
                if (handle.IsAllocated)
                {
                    handle.Free();
                }
            }
            return;
        }

        /// <summary>
        /// General event path for transaction data, EMV prompts and timeouts. All five arguments
        /// travel together in a CallbackClass, so one Post carries them.
        /// </summary>
        public static void sendCallback(DeviceState state, byte[] data, ZALNORIATransactionData card, EMV_Callback emvCallback, RETURN_CODE transactionResultCode)
        {
            CallbackClass callbackcl = new CallbackClass();
            callbackcl._cbstate = state;
            callbackcl._cbdata = data;
            callbackcl._cbcard = card;
            callbackcl._cbemvCallback = emvCallback;
            callbackcl._cbtransactionResultCode = transactionResultCode;

            if (context != null)
            {
                context.Post(_sendCallback, callbackcl);
            }
            else
            {
                _sendCallback(callbackcl);
            }
        }

        /// <summary>
        /// Does the LED and wait-time bookkeeping, then cancels PIN and EMV work on a device
        /// timeout, and only then hands the event to a callback. The sender is _deviceType as read
        /// when this method runs, not when sendCallback was called.
        /// </summary>
        private static void _sendCallback(object callbackcl)
        {
            CallbackClass cbcl = (CallbackClass)callbackcl;
            // This applies while _ledStatus is 2 and a three-byte LCD message carries 26 at index
            // 1. It lets the next SDK check through and moves _ledStatus to 1, the same transition
            // iccSeated makes.
            if ((_ledStatus == 2) && (cbcl._cbemvCallback != null) && (cbcl._cbemvCallback.lcd_messages != null) &&
                (cbcl._cbemvCallback.lcd_messages.Length == 3) && (cbcl._cbemvCallback.lcd_messages[1] == 26))
			{
                bypassCheck = true;
                _ledStatus = 1;
            }
            if ((_ledStatus == 1) && (cbcl._cbemvCallback != null) && (cbcl._cbemvCallback.lcd_messages != null) &&
                (cbcl._cbemvCallback.lcd_messages.Length == 3))
			{
                // While _ledStatus is 1, LCD messages 19 and 14 restart the communication wait
                // time so the command does not time out.
                if (cbcl._cbemvCallback.lcd_messages[1] == 19)
                {
                    MilaRexComm.resetWaitingTime();
				}
                if (cbcl._cbemvCallback.lcd_messages[1] == 14)
                {
                    MilaRexComm.resetWaitingTime();
				}
            }

			// On a device timeout, the busy flags are cleared first so the cancel commands are not
			// rejected by checkSDKStatus. This requires sharedController to exist.
			if (cbcl._cbstate == DeviceState.DeviceTimeout)
			{
				ZALNORIA_Device.resetSDKStatus();
				// The PIN cancel runs before the EMV cancel, and both return codes are discarded
				// here.
				sharedController.pin_cancelPINEntry();
				sharedController.emv_cancelTransaction();
			}

			if (myCallback != null)
            {
                // The managed callback takes precedence; the MFC function pointer is used only
                // when no managed callback is set.
                myCallback(_deviceType, cbcl._cbstate, cbcl._cbdata, cbcl._cbcard, cbcl._cbemvCallback, cbcl._cbtransactionResultCode);
            }
            else if (myMFCCallback != null)
            {
				Parameters parameters = new Parameters();
				parameters.sender = (byte)_deviceType;
				parameters.state = ((int)cbcl._cbstate);
                GCHandle handle = default(GCHandle);
                if ((cbcl._cbdata != null) && (cbcl._cbdata.Length != 0))
                {
                    // The data is pinned so the native callback receives a stable pointer for
                    // dataSize bytes.
                    handle = GCHandle.Alloc(cbcl._cbdata, GCHandleType.Pinned);
                    parameters.data = handle.AddrOfPinnedObject();
                    parameters.dataSize = cbcl._cbdata.Length;
                }
                else
                {
                    parameters.data = IntPtr.Zero;
                    parameters.dataSize = 0;
                }
                if (cbcl._cbcard != null)
                {
                    // The card and EMV objects are passed as GCHandle pointers, not as marshalled
                    // data.
                    GCHandle gch = GCHandle.Alloc(cbcl._cbcard);
                    parameters.card = GCHandle.ToIntPtr(gch);
                }
                else
                {
                    parameters.card = IntPtr.Zero;
                }
                if (cbcl._cbemvCallback != null)
                {
                    GCHandle gch = GCHandle.Alloc(cbcl._cbemvCallback);
                    parameters.emvCallback = GCHandle.ToIntPtr(gch);
                }
                else
                {
                    parameters.emvCallback = IntPtr.Zero;
                }
                parameters.transactionResultCode = (int)cbcl._cbtransactionResultCode;
                myMFCCallback(parameters);
                if (handle.IsAllocated)
                {
                    handle.Free();
                }
            }
        }

        /// <summary>
        /// This bundles all callback arguments into one object because SynchronizationContext.Post
        /// carries a single state value.
        /// </summary>
        private class CallbackClass
        {
            public DeviceState _cbstate = DeviceState.TransactionData;
            public byte[] _cbdata = null;
            public ZALNORIATransactionData _cbcard = null;
            public EMV_Callback _cbemvCallback = null;
            public RETURN_CODE _cbtransactionResultCode = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }
        #endregion

        /// <summary>
        /// Private, so instances come only from SharedController or useSerialPort.
        /// </summary>
        private ZALNORIA_Device()
        {
        }

        /// <summary>
        /// Double-checked locking: the unlocked null test keeps the common path lock-free, and the
        /// second test inside the lock stops two threads from each creating an instance.
        /// </summary>
        public static ZALNORIA_Device SharedController
        {
            get
            {
                if (sharedController == null)
                {
                    lock (syncRoot)
                    {
                        if (sharedController == null)
                        {
                            sharedController = new ZALNORIA_Device();
                        }
                    }
                }
                return sharedController;
            }
        }
        #region device communication help functions

        /// <summary>
        /// bypassCheck is set before the task starts, so the LED command's busy check passes unless
        /// another command's check uses the flag first. When the card is not seated or _ledStatus
        /// is not 2, nothing changes.
        /// </summary>
        public static void iccSeated(bool seated)
        {
            if (seated && (_ledStatus == 2))
            {
                bypassCheck = true;
                _ledStatus = 1;
                // The ICC LED command runs on a worker task so the caller is not blocked.
                System.Threading.Tasks.Task.Run(() =>
                {
                    return sharedController.device_controlLED_ICC(1, 0);
                });
            }
            return;
        }

        /// <summary>
        /// Writes all three connection fields. The change event compares only the device type, so
        /// switching just the connection or protocol posts nothing.
        /// </summary>
        static public void setDeviceType(ZALNORIA_DEVICE_Types type, DEVICE_INTERFACE_Types conn, DEVICE_PROTOCOL_Types prot)
        {
            // A change event is posted only when the type actually changes and noPost() was not
            // called.
            if ((type != _deviceType) && !_noPost)
            {
                byte[] data = new byte[1] { (byte)type };
                if (context != null)
                {
                    context.Post(_sendDataDeviceChange, data);
                }
                else
                {
                    // Without a context, the change event fires before the new type is stored. A
                    // handler that calls getDeviceType at that point still sees the old type.
                    _sendDataDeviceChange(data);
                }
            }
            _deviceType = type;
            _connectionType = conn;
            // noPost suppresses exactly one change event.
            _noPost = false;
            _protocolType = prot;
        }

        /// <summary>
        /// Affects only the next setDeviceType call, which clears _noPost whether or not the type
        /// changed. It must therefore be called immediately before the call it should silence.
        /// </summary>
        static public void noPost()
        {
            _noPost = true;
        }

        static public ZALNORIA_DEVICE_Types getDeviceType()
        {
            return _deviceType;
        }
        static public int getSerialPort()
        {
            return _serialPort;
        }

        static public DEVICE_INTERFACE_Types getConnectionType()
        {
            return _connectionType;
        }

        static public DEVICE_PROTOCOL_Types getProtocolType()
        {
            return _protocolType;
        }

        static public void setCallback(CallBack my_Callback)
        {
            // The context is captured only on the first registration, from the thread that calls
            // it. Later calls keep the original context.
            if (context == null)
            {
                context = SynchronizationContext.Current;
            }
            // The _send* methods read myCallback when they run, so replacing it also redirects
            // events that were posted but have not yet run.
            myCallback = my_Callback;
        }

        /// <summary>
        /// The supplied context is kept only if none was captured before, as in the managed
        /// overload. The native callback is used only while myCallback stays null.
        /// </summary>
        static public void setCallback(IntPtr my_Callback, SynchronizationContext _context)
        {
            if (context == null)
            {
                context = _context;
            }
            // The raw pointer is wrapped as an MFCCallBack delegate, so it must point to a
            // function with a matching signature.
            myMFCCallback = (MFCCallBack)Marshal.GetDelegateForFunctionPointer(my_Callback, typeof(MFCCallBack));
        }

        /// <summary>
        /// Both methods delegate straight to MilaRexComm, which owns the USB watcher.
        /// </summary>
        static public void startUSBMonitoring()
        {
            MilaRexComm.startWatchingUSB();
        }

        static public void stopUSBMonitoring()
        {
            MilaRexComm.stopWatchingUSB();
        }

        /// <summary>
        /// The name is the text before the first comma of the assembly's full name. For example, a
        /// full name starting "Foo, Version=" gives "Foo". The version comes from
        /// AssemblyFileVersionAttribute, so the assembly must carry that attribute, and the
        /// returned string ends with CRLF.
        /// </summary>
        static public string SDK_Version()
        {
            Assembly asm = typeof(ZALNORIA_Device).GetTypeInfo().Assembly;
            string name = asm.FullName.Split(',')[0];
            string version = asm.GetCustomAttribute<AssemblyFileVersionAttribute>().Version;
            return String.Format("{0}, Version {1}\r\n", name, version);
        }

        /// <summary>
        /// Instance counterpart of getDeviceType; it reads the same static field.
        /// </summary>
        public ZALNORIA_DEVICE_Types currentDevice()
        {
            return _deviceType;
        }

        /// <summary>
        /// Converts a code to text through errorCode. It needs no device and ignores the busy
        /// flags.
        /// </summary>
        public string device_getResponseCodeString(RETURN_CODE eCode)
        {
            return errorCode.getErrorString(eCode);
        }

        /// <summary>
        /// Clears only the five busy flags. bypassCheck, bypassSDKCheck and _ledStatus keep their
        /// values.
        /// </summary>
        static public void resetSDKStatus()
        {
            cardSwiped = false;
            pinpadEvent = false;
            ctlsEvent = false;
            emvEvent = false;
            firmwareUpdate = false;
        }

        /// <summary>
        /// Each entry of Profile.dllList is loaded independently. The outer catch swallows any
        /// failure for one module, whether in loading it, finding its type or calling DLL_Version,
        /// and the loop moves on.
        /// </summary>
        static public void loadAllDLLs()
        {
            // Modules are loaded once, and later calls reuse the cached version list.
            if (_dllVersions != null)
            {
                return;
            }
            _dllVersions = new List<string>();
            foreach (var dllName in Profile.dllList)
            {
                try
                {
                    AssemblyName loadName = new AssemblyName
                    {
                        Name = dllName
                    };
                    Assembly assembly = null;
                    try
                    {
                        assembly = Assembly.Load(loadName);
                    }
                    catch (System.IO.FileNotFoundException)
                    {
                        assembly = null;
                    }
                    catch (System.IO.FileLoadException)
                    {
                        assembly = null;
                    }
                    catch (System.ArgumentNullException)
                    {
                        assembly = null;
                    }
                    catch (System.BadImageFormatException)
                    {
                        assembly = null;
                    }
                    if (assembly != null)
                    {
                        Char[] sep = { '_' };
                        string[] parts = dllName.Split(sep);
                        int partOffset = 0;
                        // The type is named as executeDLL finds it, without "_UWP": the suffix is
                        // the third part of a four-part name, otherwise the second. For example,
                        // "A_B_C_UWP" gives "A_B_C.MilaRex_C", and "A_B_UWP" gives "A_B.MilaRex_B".
                        if (parts.Length == 4)
                        {
                            partOffset = 1;
                        }
                        // Substring drops the last four characters, the "_UWP" suffix, to form the
                        // namespace. The module's static DLL_Version method is then called with no
                        // arguments, and its string is cached.
                        MethodInfo versionMethod = assembly.GetType(dllName.Substring(0, dllName.Length - 4) + ".MilaRex_" + parts[1 + partOffset]).GetMethod("DLL_Version");
                        object[] parameters = new object[] { };
                        string version = (string)versionMethod.Invoke(null, parameters);
                        _dllVersions.Add(version);
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Loads the modules on first use and returns a new array, so callers cannot change the
        /// cached list.
        /// </summary>
        static public string[] getDLLVersions()
        {
            loadAllDLLs();
            return _dllVersions.ToArray();
        }

        //Search all available serial device, return serial port list and identity type
        static public bool detectSerialDevice(int baud, List<ZALNORIA_Device.DEVICE_INFO> arrayDeviceInfo)
        {
            // Results go into the caller's arrayDeviceInfo list, and the bool comes from
            // MilaRexComm unchanged.
            return MilaRexComm.detectSerialDevice(baud, arrayDeviceInfo);
        }

        #endregion

        /// <summary>
        /// Describes one detected serial device by its type, port name and baud rate.
        /// </summary>
        public struct DEVICE_INFO
        {
            public ZALNORIA_DEVICE_Types deviceType;
            public string portName;
            public int baud;
        }

        /// <summary>
        /// The dispatcher behind most wrappers. It checks the busy state, loads assembly
        /// Profile.dllType() + "_" + prefix + "_UWP", finds the module type and invokes the static
        /// method named exactly like the caller. A missing assembly or type gives
        /// RETURN_CODE_MISSING_DLL without any device traffic.
        /// </summary>
        private RETURN_CODE executeDLL(string name, ref Object[] parameters, Type[] parametersType = null)
        {
            // The busy check is skipped while software controls the MSR LED or beeper, or when
            // bypassSDKCheck was set by an EMV callback response. In every other case, a busy flag
            // blocks the command with its BUSY code.
            if (!softwareControlMSRLED && !softwareControlBeeper && !bypassSDKCheck && (checkSDKStatus() != RETURN_CODE.RETURN_CODE_DO_SUCCESS))
            {
                // The second checkSDKStatus call returns the same busy code: the first call could
                // only fail with bypassCheck already clear, and nothing changed the flags in
                // between.
                return checkSDKStatus();
            }
            // bypassSDKCheck covers exactly one command and is cleared before dispatch.
            bypassSDKCheck = false;
			Assembly assembly = null;
			char[] sep = { '_' };
			// The caller's method name picks the module by its prefix. For example,
			// "emv_startTransaction" loads assembly dllType + "_emv_UWP" and type dllType +
			// "_emv.MilaRex_emv". Public wrapper names must therefore match the module method
			// names exactly.
			string[] parts = name.Split(sep);
			AssemblyName loadName = new AssemblyName
			{
				Name = Profile.dllType() + "_" + parts[0] + "_UWP"
			};
			try
			{
				assembly = Assembly.Load(loadName);
			}
			catch (System.IO.FileNotFoundException)
			{
				assembly = null;
			}
			catch (System.IO.FileLoadException)
			{
				assembly = null;
			}
			catch (System.ArgumentNullException)
			{
				assembly = null;
			}
			catch (System.BadImageFormatException)
			{
				assembly = null;
			}
			if (assembly == null)
			{
				return RETURN_CODE.RETURN_CODE_MISSING_DLL;
			}
			Type moduleType = assembly.GetType(Profile.dllType() + "_" + parts[0] + ".MilaRex_" + parts[0]);
            if (moduleType == null)
            {
				return RETURN_CODE.RETURN_CODE_MISSING_DLL;
			}
            RETURN_CODE returnCode = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
			try
			{
                // Invoke writes ref and out results back into the parameters array, and the
                // wrappers read them back from there by index.
                returnCode = (RETURN_CODE)moduleType.GetMethod(name).Invoke(null, parameters);
			}
			catch (System.Reflection.AmbiguousMatchException)
			{
				// Overloaded module methods make the lookup by name ambiguous. The caller then has
				// to supply parametersType, as the msr_getSetting and msr_setSetting overloads do.
				returnCode = (RETURN_CODE)moduleType.GetMethod(name, parametersType).Invoke(null, parameters);
			}
			catch (System.IO.FileNotFoundException)
            {
                // A FileNotFoundException from the lookup or the call becomes RETURN_CODE_FAILED.
                // Any other exception reaches the caller.
                returnCode = RETURN_CODE.RETURN_CODE_FAILED;
            }
            return returnCode;
		}

        /// <summary>
        /// Unlike executeDLL, this does no busy check and silently returns if the module or type
        /// cannot be found.
        /// </summary>
        private void executeDLLNoReturn(string name, ref Object[] parameters)
        {
            Assembly assembly = null;
            char[] sep = { '_' };
            string[] parts = name.Split(sep);
            AssemblyName loadName = new AssemblyName
            {
                Name = Profile.dllType() + "_" + parts[0] + "_UWP"
            };
            try
            {
                assembly = Assembly.Load(loadName);
            }
            catch (System.IO.FileNotFoundException)
            {
                assembly = null;
            }
            catch (System.IO.FileLoadException)
            {
                assembly = null;
            }
            catch (System.ArgumentNullException)
            {
                assembly = null;
            }
            catch (System.BadImageFormatException)
            {
                assembly = null;
            }
            if (assembly == null)
            {
                return;
            }
            // The type name here is the one executeDLL uses.
            Type moduleType = assembly.GetType(Profile.dllType() + "_" + parts[0] + ".MilaRex_" + parts[0]);
            if (moduleType == null)
            {
                return;
            }
            // The invoked method's result is discarded, and exceptions from it reach the caller.
            moduleType.GetMethod(name).Invoke(null, parameters);
        }

        /// <summary>
        /// Spectrum_CreateMAC gets its BDK only through here, as the current Spectrum_BDK value.
        /// </summary>
        private string retrieveBDK()
        {
            return Spectrum_BDK;
        }

        /// <summary>
        /// bypassCheck lets exactly one check pass and is then cleared. Otherwise the first busy
        /// flag found is reported, in the order MSR, PIN pad, contactless, EMV, firmware update.
        /// </summary>
        public RETURN_CODE checkSDKStatus()
        {
            if (bypassCheck)
            {
                bypassCheck = false;
                return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }
            if (cardSwiped)
            {
                return RETURN_CODE.RETURN_CODE_SDK_BUSY_MSR;
            }
            else if (pinpadEvent)
            {
                return RETURN_CODE.RETURN_CODE_SDK_BUSY_PINPAD;
            }
            else if (ctlsEvent)
            {
                return RETURN_CODE.RETURN_CODE_SDK_BUSY_CTLS;
            }
            else if (emvEvent)
            {
                return RETURN_CODE.RETURN_CODE_SDK_BUSY_EMV;
            }
            else if (firmwareUpdate)
            {
                return RETURN_CODE.RETURN_CODE_SDK_BUSY_FIRMWARE_UPDATE;
            }
            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }

        /// <summary>
        /// The compiler fills caller with the calling member's name, so each wrapper passes its own
        /// name to executeDLL. Renaming a wrapper therefore changes which module method is invoked.
        /// </summary>
        static string CallerName([System.Runtime.CompilerServices.CallerMemberName] string caller = "")
        {
            return caller;
        }


        public RETURN_CODE device_updateFirmware(byte[] firmwareData, string firmwareName, int encryptionType, byte[] keyBlob)
        {
            // Values are boxed into the array in the order the module method declares its
            // parameters, because Invoke binds them by position.
            object[] parameters = { firmwareData, firmwareName, encryptionType, keyBlob };
            return executeDLL(CallerName(), ref parameters);
        }

        public RETURN_CODE device_enablePassThrough(bool enablePassThrough)
        {
            object[] parameters = { enablePassThrough };
            return executeDLL(CallerName(), ref parameters);
        }

        public RETURN_CODE device_setBurstMode(byte mode)
        {
            object[] parameters = { mode };
            return executeDLL(CallerName(), ref parameters);
        }

        /// <summary>
        /// The timeout parameter hides the static timeout field, and only the parameter is passed
        /// to the module.
        /// </summary>
        public RETURN_CODE pin_getFunctionKey(int timeout)
        {
            object[] parameters = { timeout };
            return executeDLL(CallerName(), ref parameters);
        }

        public RETURN_CODE device_setPollMode(byte mode)
        {
            object[] parameters = { mode };
            return executeDLL(CallerName(), ref parameters);
        }

        public RETURN_CODE emv_getEMVKernelCheckValue(ref string response)
        {
            // The ref value goes in as the first element. Whatever the module writes back to index
            // 0 is cast to string, so a module that stores a non-string there makes the cast
            // throw.
            object[] parameters = { response };
            var returnCode = executeDLL(CallerName(), ref parameters);
            response = (string)parameters[0];
            return returnCode;
        }
        

        public RETURN_CODE emv_getTerminalID(ref string response)
        {
            object[] parameters = { response };
            var returnCode = executeDLL(CallerName(), ref parameters);
            response = (string)parameters[0];
            return returnCode;
        }

        public RETURN_CODE emv_setTerminalID(string terminalID)
        {
            object[] parameters = { terminalID };
            return executeDLL(CallerName(), ref parameters);
        }


        public RETURN_CODE emv_getEMVConfigurationCheckValue(ref string response)
        {
            object[] parameters = { response };
            var returnCode = executeDLL(CallerName(), ref parameters);
            response = (string)parameters[0];
            return returnCode;
        }

        public RETURN_CODE emv_getEMVKernelVersion(ref string response)
        {
            object[] parameters = { response };
            var returnCode = executeDLL(CallerName(), ref parameters);
            response = (string)parameters[0];
            return returnCode;
        }

        public RETURN_CODE device_setMerchantRecord(int index, bool enabled, String merchantID, String merchantURL)
        {
            object[] parameters = { index, enabled, merchantID, merchantURL };
            return executeDLL(CallerName(), ref parameters);
        }

        public RETURN_CODE device_getMerchantRecord(int index, ref byte[] record)
        {
            // Only element 1 is read back, because record is the only ref parameter; index stays
            // an input.
            object[] parameters = { index, record };
            var returnCode = executeDLL(CallerName(), ref parameters);
            record = (byte[])parameters[1];
            return returnCode;
        }

        public RETURN_CODE device_sendBeep(int time)
        {
            object[] parameters = { time };
            return executeDLL(CallerName(), ref parameters);
        }

        /// <summary>
        /// version is input only, and the text comes back from element 1.
        /// </summary>
        public RETURN_CODE device_getVersion(byte version, ref string response)
        {
            object[] parameters = { version, response };
            var returnCode = executeDLL(CallerName(), ref parameters);
            response = (string)parameters[1];
            return returnCode;
        }

        /// <summary>
        /// UID and keyType are inputs. The updated SpectrumInfo is read back from element 2 after
        /// the call.
        /// </summary>
        public RETURN_CODE device_setUID(string UID, int keyType, ref SpectrumInfo info)
        {
            object[] parameters = { UID, keyType, info };
            var returnCode = executeDLL(CallerName(), ref parameters);
            info = (SpectrumInfo)parameters[2];
            return returnCode;
        }

        /// <summary>
        /// type is input, and the KSN bytes come back from element 1. Spectrum_CreateMAC calls this
        /// with type 5.
        /// </summary>
        public RETURN_CODE device_getSpectrumProKSN(int type, ref byte[] KSN)
        {
            object[] parameters = { type, KSN };
            var returnCode = executeDLL(CallerName(), ref parameters);
            KSN = (byte[])parameters[1];
            return returnCode;
        }

        /// <summary>
        /// Asks for the KSN with type 5 and slot 0 and returns it as hex text, the form MacCommand
        /// passes to the native routine.
        /// </summary>
        private String device_getDeviceMAC_KSN()
        {
            byte[] ksn = null;
            // Failure returns an empty string, which MacCommand treats as no KSN.
            if (device_getMAC_KSN(5, 0, ref ksn) != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return "";
            }
            return Common.getHexStringFromBytes(ksn);
        }

        /// <summary>
        /// Same as device_getDeviceMAC_KSN, but for slot 16.
        /// </summary>
        private String device_getDeviceMTK_KSN()
        {
            byte[] ksn = null;
            if (device_getMAC_KSN(5, 16, ref ksn) != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return "";
            }
            return Common.getHexStringFromBytes(ksn);
        }

        /// <summary>
        /// Private helper behind both KSN getters; the KSN comes back from element 2.
        /// </summary>
        private RETURN_CODE device_getMAC_KSN(int type, int slot, ref byte[] KSN)
        {
            object[] parameters = { type, slot, KSN };
            var returnCode = executeDLL(CallerName(), ref parameters);
            KSN = (byte[])parameters[2];
            return returnCode;
        }

        public RETURN_CODE device_getDRS(ref byte[] codeDRS)
        {
            object[] parameters = { codeDRS };
            var returnCode = executeDLL(CallerName(), ref parameters);
            codeDRS = (byte[])parameters[0];
            return returnCode;
        }

        public RETURN_CODE device_selfCheck()
        {
            object[] parameters = { };
            return executeDLL(CallerName(), ref parameters);
        }

        public RETURN_CODE device_verifyBackdoorKey()
        {
            object[] parameters = { };
            return executeDLL(CallerName(), ref parameters);
        }

        public RETURN_CODE pin_cancelPINEntry()
        {
            // The busy flags are cleared first so the cancel itself passes the SDK check.
            // ctls_cancelTransaction, emv_cancelTransaction and msr_cancelMSRSwipe do the same.
            resetSDKStatus();
            object[] parameters = { };
            return executeDLL(CallerName(), ref parameters);
        }

        /// <summary>
        /// Called by Spectrum_CreateMAC. Both nonces are read back from the array into the caller's
        /// ref variables in the order they were passed.
        /// </summary>
        private RETURN_CODE device_getNonce(ref byte[] hostnonce, ref byte[] devicenonce)
        {
            object[] parameters = { hostnonce, devicenonce };
            var returnCode = executeDLL(CallerName(), ref parameters);
            hostnonce = (byte[])parameters[0];
            devicenonce = (byte[])parameters[1];
            return returnCode;
        }

        /// <summary>
        /// Parses a length-prefixed GUID response. info is always replaced by a new SpectrumInfo,
        /// even when data is too short to hold any field, and data must not be null.
        /// </summary>
        static public void processSpectrumGUID(byte[] data, ref SpectrumInfo info)
        {
            int uidOffset = 0;
            int firmwareOffset = 0;
            int applicationOffset = 0;
            int msrHeadOffset = 0;
            int hardwareOffset = 0;
            int serialOffset = 0;
            int keyTypeOffset = 0;
            info = new SpectrumInfo();
            // Data of 6 bytes or fewer leaves every offset at 0, so no field is copied and
            // _spectrumUID keeps its previous value.
            if (data.Length > 6)
            {
                uidOffset = 6;
                // Each field is a length byte at its offset with the value starting two bytes
                // later, so the next field sits at offset + length + 2. For example, a UID of
                // length 8 at offset 6 puts the firmware field at 16. Fields are chained in this
                // order: UID, firmware, application, hardware, MSR head, serial number, key type.
                if (data.Length > uidOffset + data[uidOffset] + 2)
                {
                    firmwareOffset = uidOffset + data[uidOffset] + 2;
                    // Each test needs the next field's length byte to lie inside data. The first
                    // test that fails leaves that field and every later one at offset 0, and those
                    // fields keep their SpectrumInfo defaults.
                    if (data.Length > firmwareOffset + data[firmwareOffset] + 2)
                    {
                        applicationOffset = firmwareOffset + data[firmwareOffset] + 2;
                        if (data.Length > applicationOffset + data[applicationOffset] + 2)
                        {
                            hardwareOffset = applicationOffset + data[applicationOffset] + 2;
                            if (data.Length > hardwareOffset + data[hardwareOffset] + 2)
                            {
                                msrHeadOffset = hardwareOffset + data[hardwareOffset] + 2;
                                if (data.Length > msrHeadOffset + data[msrHeadOffset] + 2)
                                {
                                    serialOffset = msrHeadOffset + data[msrHeadOffset] + 2;
                                    if (data.Length > serialOffset + data[serialOffset] + 2)
                                    {
                                        keyTypeOffset = serialOffset + data[serialOffset] + 2;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // An offset of 0 means not found. Real offsets start at 6, so 0 cannot mark a valid
            // field.
            if (uidOffset > 0)
            {
                // The UID goes to the static _spectrumUID rather than into info, because
                // Spectrum_CreateMAC reads it from there.
                _spectrumUID = new byte[data[uidOffset]];
                Array.Copy(data, uidOffset + 2, _spectrumUID, 0, _spectrumUID.Length);
            }
            if (firmwareOffset > 0)
            {
                byte[] field = new byte[data[firmwareOffset]];
                Array.Copy(data, firmwareOffset + 2, field, 0, field.Length);
                // Version fields are decoded as ASCII, so bytes above 0x7F become '?'.
                info.firmwareVersion = Encoding.ASCII.GetString(field);
            }
            if (applicationOffset > 0)
            {
                byte[] field = new byte[data[applicationOffset]];
                Array.Copy(data, applicationOffset + 2, field, 0, field.Length);
                info.applicationVersion = Encoding.ASCII.GetString(field);
            }
            if (msrHeadOffset > 0)
            {
                byte[] field = new byte[data[msrHeadOffset]];
                Array.Copy(data, msrHeadOffset + 2, field, 0, field.Length);
                info.msrHead = Encoding.ASCII.GetString(field);
            }
            if (hardwareOffset > 0)
            {
                byte[] field = new byte[data[hardwareOffset]];
                Array.Copy(data, hardwareOffset + 2, field, 0, field.Length);
                // The hardware field is filled after the MSR head here, though it comes first in
                // the data. Fill order does not matter, since every offset was fixed above.
                info.hardwareVersion = Encoding.ASCII.GetString(field);
            }
            if (serialOffset > 0)
            {
                byte[] field = new byte[data[serialOffset]];
                Array.Copy(data, serialOffset + 2, field, 0, field.Length);
                info.serialNumber = Encoding.ASCII.GetString(field);
            }
            if (keyTypeOffset > 0)
            {
                byte[] field = new byte[data[keyTypeOffset]];
                Array.Copy(data, keyTypeOffset + 2, field, 0, field.Length);
                // Only the first byte of the key type field is used.
                info.keyType = field[0];
            }
        }

        public RETURN_CODE device_getBootloaderVersion(ref String response)
        {
            object[] parameters = { response };
            var returnCode = executeDLL(CallerName(), ref parameters);
            response = (string)parameters[0];
            return returnCode;
        }

        /// <summary>
        /// useSerialPort relies on this to decide whether a device is answering on a newly opened
        /// port.
        /// </summary>
        public RETURN_CODE device_getFirmwareVersion(ref String version)
        {
            object[] parameters = { version };
            var returnCode = executeDLL(CallerName(), ref parameters);
            version = (string)parameters[0];
            return returnCode;
        }

        public RETURN_CODE config_getModelNumber(ref String modelNumber)
        {
            object[] parameters = { modelNumber };
            var returnCode = executeDLL(CallerName(), ref parameters);
            modelNumber = (string)parameters[0];
            return returnCode;
        }

        public RETURN_CODE config_getSerialNumber(ref String serialNumber)
        {
            object[] parameters = { serialNumber };
            var returnCode = executeDLL(CallerName(), ref parameters);
            serialNumber = (string)parameters[0];
            return returnCode;
        }

        /// <summary>
        /// The voltage comes back as a string, exactly as the module leaves it in element 0.
        /// </summary>
        public RETURN_CODE device_getBatteryVoltage(ref String voltage)
        {
            object[] parameters = { voltage };
            var returnCode = executeDLL(CallerName(), ref parameters);
            voltage = (string)parameters[0];
            return returnCode;
        }

        public RETURN_CODE icc_powerOnICC(ref byte[] ATR)
        {
            object[] parameters = { ATR };
            var returnCode = executeDLL(CallerName(), ref parameters);
            ATR = (byte[])parameters[0];
            return returnCode;
        }

        public RETURN_CODE device_startRKI()
        {
            object[] parameters = { };
            return executeDLL(CallerName(), ref parameters);
        }

        public RETURN_CODE icc_powerOffICC()
        {
            object[] parameters = { };
            return executeDLL(CallerName(), ref parameters);
        }

        /// <summary>
        /// Both ref arrays come back from elements 0 and 1, in the same order they were passed.
        /// </summary>
        public RETURN_CODE icc_getICCStatus(ref byte[] status, ref byte[] atr)
        {
            object[] parameters = { status, atr };
            var returnCode = executeDLL(CallerName(), ref parameters);
            status = (byte[])parameters[0];
            atr = (byte[])parameters[1];
            return returnCode;
        }

        /// <summary>
        /// The status byte is unboxed from element 0, so the module must leave a byte there or the
        /// cast throws.
        /// </summary>
        public RETURN_CODE icc_getICCReaderStatus(ref byte status)
        {
            object[] parameters = { status };
            var returnCode = executeDLL(CallerName(), ref parameters);
            status = (byte)parameters[0];
            return returnCode;
        }

        /// <summary>
        /// Input-only wrappers like this one read nothing back, so the return code is their only
        /// result.
        /// </summary>
        public RETURN_CODE emv_removeApplicationData(byte[] AID)
        {
            object[] parameters = { AID };
            return executeDLL(CallerName(), ref parameters);
        }

        public RETURN_CODE ctls_removeApplicationData(byte[] AID)
        {
            object[] parameters = { AID };
            return executeDLL(CallerName(), ref parameters);
        }

        public RETURN_CODE emv_removeCAPK(byte[] capk)
        {
            object[] parameters = { capk };
            return executeDLL(CallerName(), ref parameters);
        }

        public RETURN_CODE ctls_removeCAPK(byte[] capk)
        {
            object[] parameters = { capk };
            return executeDLL(CallerName(), ref parameters);
        }

        public RETURN_CODE emv_removeCRL(byte[] crlList)
        {
            object[] parameters = { crlList };
            return executeDLL(CallerName(), ref parameters);
        }

        public RETURN_CODE emv_removeAllCRL()
        {
            object[] parameters = { };
            return executeDLL(CallerName(), ref parameters);
        }


        public RETURN_CODE emv_removeTerminalData()
        {
            object[] parameters = { };
            return executeDLL(CallerName(), ref parameters);
        }

        public RETURN_CODE emv_removeAllCAPK()
        {
            object[] parameters = { };
            return executeDLL(CallerName(), ref parameters);
        }

        public RETURN_CODE ctls_removeAllCAPK()
        {
            object[] parameters = { };
            return executeDLL(CallerName(), ref parameters);
        }

        public RETURN_CODE emv_removeAllApplicationData()
        {
            object[] parameters = { };
            return executeDLL(CallerName(), ref parameters);
        }

        public RETURN_CODE ctls_removeAllApplicationData()
        {
            object[] parameters = { };
            return executeDLL(CallerName(), ref parameters);
        }

        public RETURN_CODE ctls_getAllConfigurationGroups()
        {
            object[] parameters = { };
            return executeDLL(CallerName(), ref parameters);
        }

        /// <summary>
        /// The AID list comes back as a jagged array read from element 0.
        /// </summary>
        public RETURN_CODE ctls_retrieveAIDList(ref byte[][] response)
        {
            object[] parameters = { response };
            var returnCode = executeDLL(CallerName(), ref parameters);
            response = (byte[][])parameters[0];
            return returnCode;
        }

        public RETURN_CODE emv_retrieveAIDList(ref byte[][] response)
        {
            object[] parameters = { response };
            var returnCode = executeDLL(CallerName(), ref parameters);
            response = (byte[][])parameters[0];
            return returnCode;
        }

        /// <summary>
        /// tags is input only. The transaction data object is replaced by what the module leaves in
        /// element 1.
        /// </summary>
        public RETURN_CODE emv_retrieveTransactionResult(byte[] tags, ref ZALNORIATransactionData tlv)
        {
            object[] parameters = { tags, tlv };
            var returnCode = executeDLL(CallerName(), ref parameters);
            tlv = (ZALNORIATransactionData)parameters[1];
            return returnCode;
        }

        public RETURN_CODE emv_setApplicationData(byte[] name, byte[] tlv)
        {
            object[] parameters = { name, tlv };
            return executeDLL(CallerName(), ref parameters);
        }

        public RETURN_CODE ctls_setApplicationData(byte[] name, byte[] tlv)
        {
            object[] parameters = { name, tlv };
            return executeDLL(CallerName(), ref parameters);
        }

        public RETURN_CODE emv_setTerminalData(byte[] tlv)
        {
            object[] parameters = { tlv };
            return executeDLL(CallerName(), ref parameters);
        }

        public RETURN_CODE ctls_setTerminalData(byte[] tlv)
        {
            object[] parameters = { tlv };
            return executeDLL(CallerName(), ref parameters);
        }

        public RETURN_CODE emv_setCAPK(byte[] key)
        {
            object[] parameters = { key };
            return executeDLL(CallerName(), ref parameters);
        }

        public RETURN_CODE ctls_setCAPK(byte[] key)
        {
            object[] parameters = { key };
            return executeDLL(CallerName(), ref parameters);
        }

        public RETURN_CODE emv_setCRL(byte[] list)
        {
            object[] parameters = { list };
            return executeDLL(CallerName(), ref parameters);
        }

        public RETURN_CODE ctls_retrieveApplicationData(byte[] AID, ref byte[] tlv)
        {
            object[] parameters = { AID, tlv };
            var returnCode = executeDLL(CallerName(), ref parameters);
            tlv = (byte[])parameters[1];
            return returnCode;
        }

        public RETURN_CODE emv_retrieveApplicationData(byte[] AID, ref byte[] tlv)
        {
            object[] parameters = { AID, tlv };
            var returnCode = executeDLL(CallerName(), ref parameters);
            tlv = (byte[])parameters[1];
            return returnCode;
        }

        public RETURN_CODE emv_retrieveCAPK(byte[] capk, ref byte[] key)
        {
            object[] parameters = { capk, key };
            var returnCode = executeDLL(CallerName(), ref parameters);
            key = (byte[])parameters[1];
            return returnCode;
        }

        /// <summary>
        /// The int is unboxed from element 0, so the module must store an int there.
        /// </summary>
        public RETURN_CODE emv_getTerminalMajorConfiguration(ref int configuration)
        {
            object[] parameters = { configuration };
            var returnCode = executeDLL(CallerName(), ref parameters);
            configuration = (int)parameters[0];
            return returnCode;
        }

        public RETURN_CODE emv_setTerminalMajorConfiguration(int configuration)
        {
            object[] parameters = { configuration };
            return executeDLL(CallerName(), ref parameters);
        }

        public RETURN_CODE ctls_retrieveCAPK(byte[] capk, ref byte[] key)
        {
            object[] parameters = { capk, key };
            var returnCode = executeDLL(CallerName(), ref parameters);
            key = (byte[])parameters[1];
            return returnCode;
        }

        public RETURN_CODE emv_clearTransactionLog()
        {
            object[] parameters = { };
            return executeDLL(CallerName(), ref parameters);
        }

        /// <summary>
        /// Takes no arguments, so whatever time is set comes from the module, not from the caller.
        /// </summary>
        public RETURN_CODE device_setDateTime()
        {
            object[] parameters = { };
            return executeDLL(CallerName(), ref parameters);
        }

        public RETURN_CODE device_getDateTime(ref byte[] dateTime)
        {
            object[] parameters = { dateTime };
            var returnCode = executeDLL(CallerName(), ref parameters);
            dateTime = (byte[])parameters[0];
            return returnCode;
        }

        public RETURN_CODE ctls_retrieveCAPKList(ref byte[] keys)
        {
            object[] parameters = { keys };
            var returnCode = executeDLL(CallerName(), ref parameters);
            keys = (byte[])parameters[0];
            return returnCode;
        }

        public RETURN_CODE emv_retrieveCAPKList(ref byte[] keys)
        {
            object[] parameters = { keys };
            var returnCode = executeDLL(CallerName(), ref parameters);
            keys = (byte[])parameters[0];
            return returnCode;
        }

        public RETURN_CODE emv_retrieveCRLList(ref byte[] list)
        {
            object[] parameters = { list };
            var returnCode = executeDLL(CallerName(), ref parameters);
            list = (byte[])parameters[0];
            return returnCode;
        }

        public RETURN_CODE ctls_removeConfigurationGroup(int group)
        {
            var parameters = new object[] { group };
            return executeDLL(CallerName(), ref parameters);
        }

        /// <summary>
        /// group is input, and the group's TLV bytes come back from element 1.
        /// </summary>
        public RETURN_CODE ctls_getConfigurationGroup(int group, ref byte[] tlv)
        {
            object[] parameters = { group, tlv };
            var returnCode = executeDLL(CallerName(), ref parameters);
            tlv = (byte[])parameters[1];
            return returnCode;
        }

        public RETURN_CODE emv_retrieveTerminalData(ref byte[] tlv)
        {
            object[] parameters = { tlv };
            var returnCode = executeDLL(CallerName(), ref parameters);
            tlv = (byte[])parameters[0];
            return returnCode;
        }

        /// <summary>
        /// _sendCallbackConnected calls this on connect to decide burst and poll modes.
        /// </summary>
        public RETURN_CODE ctls_retrieveTerminalData(ref byte[] tlv)
        {
            object[] parameters = { tlv };
            var returnCode = executeDLL(CallerName(), ref parameters);
            tlv = (byte[])parameters[0];
            return returnCode;
        }

        public RETURN_CODE ctls_enableL2Application(Boolean enable)
        {
            object[] parameters = { enable };
            return executeDLL(CallerName(), ref parameters);
        }


        /// <summary>
        /// Unlike emv_startTransaction, this relies on the busy check inside executeDLL, where a
        /// pending bypassCheck can be used up.
        /// </summary>
        public RETURN_CODE ctls_startTransaction(double amount, double amtOther, int exponent, int type, int timeout, byte[] tags, bool forceOnline)
        {
            object[] parameters = { amount, amtOther, exponent, type, timeout, tags, forceOnline };
            return executeDLL(CallerName(), ref parameters);
        }

        public RETURN_CODE ctls_cancelTransaction()
        {
            resetSDKStatus();
            object[] parameters = { };
            return executeDLL(CallerName(), ref parameters);
        }

        public RETURN_CODE emv_cancelTransaction()
        {
            resetSDKStatus();
            object[] parameters = { };
            return executeDLL(CallerName(), ref parameters);
        }

        /// <summary>
        /// The six arguments are passed in declared order. Nothing is read back, so the return code
        /// is the only direct result.
        /// </summary>
        public RETURN_CODE pin_getPIN(int mode, int PANSource, string iccPAN, int startTimeout, int entryTimeout, string language)
        {
            object[] parameters = { mode, PANSource, iccPAN, startTimeout, entryTimeout, language };
            return executeDLL(CallerName(), ref parameters);
        }

        public RETURN_CODE pin_getEncryptedPIN(int keyType, string PAN, string message, int timeout)
        {
            object[] parameters = { keyType, PAN, message, timeout };
            return executeDLL(CallerName(), ref parameters);
        }

        public RETURN_CODE device_getKeyStatus(ref byte[] status)
        {
            object[] parameters = { status };
            var returnCode = executeDLL(CallerName(), ref parameters);
            status = (byte[])parameters[0];
            return returnCode;
        }

        public RETURN_CODE device_getKeyStatus_new(ref byte[] status)
        {
            object[] parameters = { status };
            var returnCode = executeDLL(CallerName(), ref parameters);
            status = (byte[])parameters[0];
            return returnCode;
        }

        static public void emv_autoAuthenticate(bool authenticate)
        {
            _autoAuthenticate = authenticate;
        }

        static public void emv_allowFallback(bool allow)
        {
            _allowFallback = allow;
        }

        public RETURN_CODE emv_startTransaction(double amount, double amtOther, int exponent, int type, int timeout, byte[] tags, bool forceOnline)
        {
            // The SDK check is run here; a pending bypassCheck is used up by it, so the check in
            // executeDLL is skipped.
            if (checkSDKStatus() != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return checkSDKStatus();
            }
            bypassSDKCheck = true;
            object[] parameters = { amount, amtOther, exponent, type, timeout, tags, forceOnline };
            return executeDLL(CallerName(), ref parameters);
        }

        /// <summary>
        /// Goes through executeDLLNoReturn, so it runs even while a busy flag is set and reports
        /// nothing if the module is missing.
        /// </summary>
        public void device_listenForCardRemoval()
        {
            object[] parameters = { };
            executeDLLNoReturn(CallerName(), ref parameters);
        }

        public RETURN_CODE emv_callbackResponseLCD(EMV_LCD_DISPLAY_MODE type, byte selection)
        {
            // Callback responses must reach the device while an EMV transaction holds the busy
            // flag, so the next dispatch skips the check.
            bypassSDKCheck = true;
            object[] parameters = { type, selection };
            return executeDLL(CallerName(), ref parameters);
        }

        /// <summary>
        /// Sets the same one-shot bypass as emv_callbackResponseLCD before passing the PIN mode,
        /// KSN and PIN bytes.
        /// </summary>
        public RETURN_CODE emv_callbackResponsePIN(EMV_PIN_MODE type, byte[] KSN, byte[] PIN)
        {
            bypassSDKCheck = true;
            object[] parameters = { type, KSN, PIN };
            return executeDLL(CallerName(), ref parameters);
        }

        public RETURN_CODE emv_callbackResponseMSR(byte[] MSR)
        {
            bypassSDKCheck = true;
            object[] parameters = { MSR };
            return executeDLL(CallerName(), ref parameters);
        }

        /// <summary>
        /// Unlike the emv_callbackResponse methods, this sets no bypass, so it is subject to the
        /// usual busy check.
        /// </summary>
        public RETURN_CODE emv_authenticateTransaction(byte[] updatedTLV)
        {
            object[] parameters = { updatedTLV };
            return executeDLL(CallerName(), ref parameters);
        }

        /// <summary>
        /// All five values, including the commError flag, are passed in declared order, and nothing
        /// is read back.
        /// </summary>
        public RETURN_CODE emv_completeTransaction(bool commError, byte[] authCode, byte[] iad, byte[] tlvScripts, byte[] tlv)
        {
            object[] parameters = { commError, authCode, iad, tlvScripts, tlv };
            return executeDLL(CallerName(), ref parameters);
        }

        public RETURN_CODE device_pingDevice()
        {
            object[] parameters = { };
            return executeDLL(CallerName(), ref parameters);
        }

        public RETURN_CODE device_pollCardReader(ref byte[] status)
        {
            object[] parameters = { status };
            var returnCode = executeDLL(CallerName(), ref parameters);
            status = (byte[])parameters[0];
            return returnCode;
        }

        /// <summary>
        /// intervalOn and intervalOff each default to 500 when omitted, and they are passed to the
        /// module as given.
        /// </summary>
        public RETURN_CODE device_controlLED(byte indexLED, byte control, int intervalOn = 500, int intervalOff = 500)
        {
            object[] parameters = { indexLED, control, intervalOn, intervalOff };
            return executeDLL(CallerName(), ref parameters);
        }

        public RETURN_CODE device_buzzer()
        {
            object[] parameters = { };
            return executeDLL(CallerName(), ref parameters);
        }

        public RETURN_CODE device_controlUserInterface(byte[] values)
        {
            object[] parameters = { values };
            return executeDLL(CallerName(), ref parameters);
        }

        /// <summary>
        /// Only the response at element 3 is read back; command, subCommand and data are inputs.
        /// </summary>
        public RETURN_CODE device_sendVivoCommandP2(byte command, byte subCommand, byte[] data, ref byte[] response)
        {
            object[] parameters = { command, subCommand, data, response };
            var returnCode = executeDLL(CallerName(), ref parameters);
            response = (byte[])parameters[3];
            return returnCode;
        }

        public RETURN_CODE msr_startMSRSwipe(int timeout)
        {
            object[] parameters = { timeout };
            return executeDLL(CallerName(), ref parameters);
        }

        /// <summary>
        /// withNotification defaults to false when omitted.
        /// </summary>
        public RETURN_CODE msr_captureMode(bool isBufferMode, bool withNotification = false)
        {
            object[] parameters = { isBufferMode, withNotification };
            return executeDLL(CallerName(), ref parameters);
        }

        public RETURN_CODE msr_disable()
        {
            object[] parameters = { };
            return executeDLL(CallerName(), ref parameters);
        }

        /// <summary>
        /// Each bool is unboxed from its element after the call, so the module must leave a bool in
        /// all three.
        /// </summary>
        public RETURN_CODE msr_getFunctionStatus(ref bool enable, ref bool isBufferMode, ref bool withNotification)
        {
            object[] parameters = { enable, isBufferMode, withNotification };
            RETURN_CODE returnCode = executeDLL(CallerName(), ref parameters);
            enable = (bool)parameters[0];
            isBufferMode = (bool)parameters[1];
            withNotification = (bool)parameters[2];
            return returnCode;
        }

        public RETURN_CODE msr_switchUSBInterfaceMode(bool bIsUSBKeyboardMode)
        {
            object[] parameters = { bIsUSBKeyboardMode };
            return executeDLL(CallerName(), ref parameters);
        }

        public RETURN_CODE msr_cancelMSRSwipe()
        {
            resetSDKStatus();
            object[] parameters = { };
            return executeDLL(CallerName(), ref parameters);
        }

        public RETURN_CODE icc_exchangeAPDU(String c_APDU, ref byte[] response)
        {
            object[] parameters = { c_APDU, response };
            var returnCode = executeDLL(CallerName(), ref parameters);
            response = (byte[])parameters[1];
            return returnCode;
        }

        public RETURN_CODE icc_exchangeEncryptedAPDU(String c_APDU, ref byte[] response)
        {
            object[] parameters = { c_APDU, response };
            var returnCode = executeDLL(CallerName(), ref parameters);
            response = (byte[])parameters[1];
            return returnCode;
        }

        /// <summary>
        /// The command is passed as a string together with the calcLRC flag, and the reply comes
        /// back from element 2.
        /// </summary>
        public RETURN_CODE device_sendDataCommand(String cmd, bool calcLRC, ref byte[] response)
        {
            object[] parameters = { cmd, calcLRC, response };
            var returnCode = executeDLL(CallerName(), ref parameters);
            response = (byte[])parameters[2];
            return returnCode;
        }

        /// <summary>
        /// macData is passed through to the module, and the reply is read from element 4.
        /// </summary>
        public RETURN_CODE device_sendMacDataCommand(byte taskID, byte[] functionID, byte[] data, bool macData, ref byte[] response)
        {
            object[] parameters = { taskID, functionID, data, macData, response };
            var returnCode = executeDLL(CallerName(), ref parameters);
            response = (byte[])parameters[4];
            return returnCode;
        }

        public RETURN_CODE device_controlBeeperEnable(bool turnOn)
        {
            object[] parameters = { turnOn };
            return executeDLL(CallerName(), ref parameters);
        }

        public RETURN_CODE device_controlBeep(int index, int frequency, int duration)
        {
            object[] parameters = { index, frequency, duration };
            return executeDLL(CallerName(), ref parameters);
        }

        /// <summary>
        /// iccSeated calls this with mode 1 and interval 0 on a worker task.
        /// </summary>
        public RETURN_CODE device_controlLED_ICC(int controlMode, int interval)
        {
            object[] parameters = { controlMode, interval };
            return executeDLL(CallerName(), ref parameters);
        }

        public RETURN_CODE device_rebootDevice()
        {
            object[] parameters = { };
            return executeDLL(CallerName(), ref parameters);

        }

        public RETURN_CODE device_enterStopMode()
        {
            object[] parameters = { };
            return executeDLL(CallerName(), ref parameters);
        }

        /// <summary>
        /// Private, so applications cannot set the serial number through this class.
        /// </summary>
        private RETURN_CODE config_setSerialNumber(string serial)
        {
            object[] parameters = { serial };
            return executeDLL(CallerName(), ref parameters);
        }

        /// <summary>
        /// The baud setting goes to the module only; the comm object's own baudRate is not touched
        /// here.
        /// </summary>
        public RETURN_CODE config_setBaudRate(int baud)
        {
            object[] parameters = { baud };
            return executeDLL(CallerName(), ref parameters);

        }
        public RETURN_CODE config_getBaudRate(ref int baud)
        {
            object[] parameters = { baud };
            var returnCode = executeDLL(CallerName(), ref parameters);
            baud = (int)parameters[0];
            return returnCode;
        }

        public RETURN_CODE device_setSleepModeTime(int time)
        {
            object[] parameters = { time };
            return executeDLL(CallerName(), ref parameters);
        }

        public RETURN_CODE icc_getAPDU_KSN(ref byte[] ksn)
        {
            object[] parameters = { ksn };
            var returnCode = executeDLL(CallerName(), ref parameters);
            ksn = (byte[])parameters[0];
            return returnCode;
        }

        public RETURN_CODE icc_getExpiryDateOption(ref byte[] response)
        {
            object[] parameters = { response };
            var returnCode = executeDLL(CallerName(), ref parameters);
            response = (byte[])parameters[0];
            return returnCode;
        }

        public RETURN_CODE icc_setKeyTypeForICCDUKPT(byte encryption)
        {
            object[] parameters = { encryption };
            return executeDLL(CallerName(), ref parameters);
        }

        /// <summary>
        /// When a MINISMARTII connects, _sendCallbackConnected uses this to read the reading
        /// characteristics string.
        /// </summary>
        public RETURN_CODE icc_getReadingCharacteristics(ref String mode)
        {
            object[] parameters = { mode };
            var returnCode = executeDLL(CallerName(), ref parameters);
            mode = (String)parameters[0];
            return returnCode;
        }

        public RETURN_CODE icc_setReadingCharacteristics(int mode)
        {
            object[] parameters = { mode };
            return executeDLL(CallerName(), ref parameters);
        }

        public RETURN_CODE icc_getKeyTypeForICCDUKPT(ref byte type)
        {
            object[] parameters = { type };
            var returnCode = executeDLL(CallerName(), ref parameters);
            type = (byte)parameters[0];
            return returnCode;
        }

        public RETURN_CODE icc_getKeyFormatForICCDUKPT(ref byte format)
        {
            object[] parameters = { format };
            var returnCode = executeDLL(CallerName(), ref parameters);
            format = (byte)parameters[0];
            return returnCode;
        }

        public RETURN_CODE icc_setKeyFormatForICCDUKPT(byte encryption)
        {
            object[] parameters = { encryption };
            return executeDLL(CallerName(), ref parameters);
        }

        public RETURN_CODE icc_setICCNotification(Boolean turnOn)
        {
            object[] parameters = { turnOn };
            return executeDLL(CallerName(), ref parameters);
        }

        public RETURN_CODE icc_enable(bool withNotification)
        {
            object[] parameters = { withNotification };
            return executeDLL(CallerName(), ref parameters);
        }

        public RETURN_CODE icc_disable()
        {
            object[] parameters = { };
            return executeDLL(CallerName(), ref parameters);
        }

        /// <summary>
        /// Unlike the other wrappers, this runs checkSDKStatus itself and then sends a raw command
        /// through MilaRexComm.sendCommand instead of a module.
        /// </summary>
        public RETURN_CODE icc_getFunctionStatus(ref bool enabled, ref bool withNotification)
        {
            if (checkSDKStatus() != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return checkSDKStatus();
            }

			byte[] response = new byte[1];
            byte[] command = new byte[1];
			// Only Augusta has a command defined. Every other device keeps the 1-byte placeholder
			// and gets COMMAND_UNAVAILABLE.
			if (_deviceType == ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA)
            {
				command = Common.getByteArray("72520111");
			}
			if (command.Length < 2)
            {
                //Return Error - Command Not supprted
                return RETURN_CODE.RETURN_CODE_COMMAND_UNAVAILABLE;
            }
            RETURN_CODE result = MilaRexComm.sendCommand(command, ref response, true);
            // A transport failure is returned as is, and both refs stay unchanged.
            if (result != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return result;
            }

			byte status;
            if (_deviceType == ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA)
            {
                // 0x06 is accepted as success. For a 3- or 6-byte reply starting with 0x15, bytes
                // 1 and 2 form a big-endian return code; for example, 15 00 05 gives 5.
                if (response[0] != 0x06 || response.Length < 2)
                {
                    if ((response.Length == 3) || (response.Length == 6))
                    {
                        if (response[0] == 0x15)
                        {
                            return (RETURN_CODE)((response[1] << 8) + response[2]);
                        }
                    }
                    return RETURN_CODE.RETURN_CODE_FAILED;
                }
                // The status is the ASCII character at index 5: '0' means disabled, '1' enabled
                // without notification, '2' enabled with notification. Any other value leaves both
                // refs unchanged.
                status = response[5];

                if (status == '0')
                {
                    enabled = false;
                }
                if (status == '1')
                {
                    enabled = true;
                    withNotification = false;
                }
                if (status == '2')
                {
                    enabled = true;
                    withNotification = true;
                }
            }

            // On the ZALNORIA_DEVICE_AUGUSTA path this is the success code from sendCommand; every
            // other device type already returned COMMAND_UNAVAILABLE.
            return result;
        }

        public RETURN_CODE pin_sendBeep(int frequency, int duration)
        {
            object[] parameters = { frequency, duration };
            return executeDLL(CallerName(), ref parameters);
        }

        public RETURN_CODE msr_RetrieveWhiteList(ref byte[] value)
        {
            object[] parameters = { value };
            var returnCode = executeDLL(CallerName(), ref parameters);
            value = (byte[])parameters[0];
            return returnCode;
        }

        /// <summary>
        /// The whitelist and its MAC are passed together, and nothing is read back.
        /// </summary>
        public RETURN_CODE msr_setWhiteList(byte[] value, byte[] MAC)
        {
            object[] parameters = { value, MAC };
            return executeDLL(CallerName(), ref parameters);
        }

        public RETURN_CODE msr_getSetting(byte setting, ref byte value)
        {
            object[] parameters = {setting, value};
            // The explicit types pick the byte overload from the byte[] one when the name lookup
            // is ambiguous.
            Type[] parametersType = new Type[parameters.Length];
            parametersType[0] = typeof(System.Byte);
            parametersType[1] = typeof(System.Byte).MakeByRefType();
            RETURN_CODE returnCode = executeDLL(CallerName(), ref parameters, parametersType);
            value = (byte)parameters[1];
            return returnCode;
        }

        /// <summary>
        /// Selects the module overload whose second parameter is a by-ref byte[], the counterpart
        /// of the byte version above.
        /// </summary>
        public RETURN_CODE msr_getSetting(byte setting, ref byte[] value)
        {
            object[] parameters = { setting, value };
            Type[] parametersType = new Type[parameters.Length];
            parametersType[0] = typeof(System.Byte);
            parametersType[1] = typeof(System.Byte[]).MakeByRefType();
            var returnCode = executeDLL(CallerName(), ref parameters, parametersType);
            value = (byte[])parameters[1];
            return returnCode;
        }

        public RETURN_CODE msr_getClearPANID(ref byte value)
        {
            object[] parameters = { value };
            var returnCode = executeDLL(CallerName(), ref parameters);
            value = (byte)parameters[0];
            return returnCode;
        }


        public RETURN_CODE msr_getExpirationMask(ref byte value)
        {
            object[] parameters = { value };
            var returnCode = executeDLL(CallerName(), ref parameters);
            value = (byte)parameters[0];
            return returnCode;
        }


        public RETURN_CODE msr_getSwipeEncryption(ref byte encryption)
        {
            object[] parameters = { encryption };
            var returnCode = executeDLL(CallerName(), ref parameters);
            encryption = (byte)parameters[0];
            return returnCode;
        }

        public RETURN_CODE msr_getSwipeForcedEncryptionOption(ref byte option)
        {
            object[] parameters = { option };
            var returnCode = executeDLL(CallerName(), ref parameters);
            option = (byte)parameters[0];
            return returnCode;
        }

        public RETURN_CODE msr_getSwipeMaskOption(ref byte option)
        {
            object[] parameters = { option };
            var returnCode = executeDLL(CallerName(), ref parameters);
            option = (byte)parameters[0];
            return returnCode;
        }

        /// <summary>
        /// Here the second type is plain Byte, not by-ref, because the setter only passes the value
        /// in.
        /// </summary>
        public RETURN_CODE msr_setSetting(byte setting, byte value)
        {
            object[] parameters = { setting, value };
            Type[] parametersType = new Type[parameters.Length];
            parametersType[0] = typeof(System.Byte);
            parametersType[1] = typeof(System.Byte);
            return executeDLL(CallerName(), ref parameters, parametersType);
        }

        public RETURN_CODE msr_setSetting(byte setting, byte[] value)
        {
            object[] parameters = { setting, value };
            Type[] parametersType = new Type[parameters.Length];
            parametersType[0] = typeof(System.Byte);
            parametersType[1] = typeof(System.Byte[]);
            return executeDLL(CallerName(), ref parameters, parametersType);
        }


        public RETURN_CODE msr_setClearPANID(byte value)
        {
            object[] parameters = { value };
            return executeDLL(CallerName(), ref parameters);
        }


        /// <summary>
        /// Takes a bool, although msr_getExpirationMask returns a byte; each value is passed to its
        /// module unchanged.
        /// </summary>
        public RETURN_CODE msr_setExpirationMask(bool mask)
        {
            object[] parameters = { mask };
            return executeDLL(CallerName(), ref parameters);
        }


        public RETURN_CODE msr_setSwipeEncryption(byte encryption)
        {
            object[] parameters = { encryption };
            return executeDLL(CallerName(), ref parameters);
        }


        /// <summary>
        /// The four track options are passed as separate bools in declared order.
        /// </summary>
        public RETURN_CODE msr_setSwipeForcedEncryptionOption(bool track1, bool track2, bool track3, bool track3card0)
        {
            object[] parameters = { track1, track2, track3, track3card0 };
            return executeDLL(CallerName(), ref parameters);
        }


        public RETURN_CODE msr_setSwipeMaskOption(bool track1, bool track2, bool track3)
        {
            object[] parameters = { track1, track2, track3 };
            return executeDLL(CallerName(), ref parameters);
        }


        /// <summary>
        /// firmwareControlICCLED defaults to false when omitted.
        /// </summary>
        public RETURN_CODE config_setLEDController(bool firmwareControlMSRLED, bool firmwareControlICCLED = false)
        {
            object[] parameters = { firmwareControlMSRLED, firmwareControlICCLED };
            return executeDLL(CallerName(), ref parameters);
        }


        /// <summary>
        /// Both flags are unboxed from elements 0 and 1 after the call.
        /// </summary>
        public RETURN_CODE config_getLEDController(ref bool firmwareControlMSRLED, ref bool firmwareControlICCLED)
        {
            object[] parameters = { firmwareControlMSRLED, firmwareControlICCLED };
            var returnCode = executeDLL(CallerName(), ref parameters);
            firmwareControlMSRLED = (bool)parameters[0];
            firmwareControlICCLED = (bool)parameters[1];
            return returnCode;
        }

        public RETURN_CODE config_setBeeperController(bool firmwareControlBeeper)
        {
            object[] parameters = { firmwareControlBeeper };
            return executeDLL(CallerName(), ref parameters);
        }


        public RETURN_CODE config_getBeeperController(ref bool firmwareControlBeeper)
        {
            object[] parameters = { firmwareControlBeeper };
            var returnCode = executeDLL(CallerName(), ref parameters);
            firmwareControlBeeper = (bool)parameters[0];
            return returnCode;
        }


        public RETURN_CODE config_setEncryptionControl(bool msr, bool icc)
        {
            object[] parameters = { msr, icc };
            return executeDLL(CallerName(), ref parameters);
        }


        public RETURN_CODE config_getEncryptionControl(ref bool msr, ref bool icc)
        {
            object[] parameters = { msr, icc };
            var returnCode = executeDLL(CallerName(), ref parameters);
            msr = (bool)parameters[0];
            icc = (bool)parameters[1];
            return returnCode;
        }


        /// <summary>
        /// All six prompt values go to the module in declared order, and the keyed input itself is
        /// not returned here.
        /// </summary>
        public RETURN_CODE pin_promptForKeyInput(int messageID, int languageID, bool maskInput, int minLen, int maxLen, int timeout)
        {
            object[] parameters = { messageID, languageID, maskInput, minLen, maxLen, timeout };
            return executeDLL(CallerName(), ref parameters);
        }


        public RETURN_CODE pin_passThoughMode(bool enable)
        {
            object[] parameters = { enable };
            return executeDLL(CallerName(), ref parameters);
        }


        public RETURN_CODE pin_promptForAmountInput(int messageID, int languageID, int minLen, int maxLen, int timeout)
        {
            object[] parameters = { messageID, languageID, minLen, maxLen, timeout };
            return executeDLL(CallerName(), ref parameters);
        }


        public RETURN_CODE lcd_clearDisplay(int lineNumber)
        {
            object[] parameters = { lineNumber };
            return executeDLL(CallerName(), ref parameters);
        }


        public RETURN_CODE lcd_clearAllLines()
        {
            object[] parameters = { };
            return executeDLL(CallerName(), ref parameters);
        }


        public RETURN_CODE lcd_savePrompt(int promptNumber, string prompt)
        {
            object[] parameters = { promptNumber, prompt };
            return executeDLL(CallerName(), ref parameters);
        }


        public RETURN_CODE lcd_displayPrompt(int promptNumber, int lineNumber)
        {
            object[] parameters = { promptNumber, lineNumber };
            return executeDLL(CallerName(), ref parameters);
        }


        /// <summary>
        /// lineNumber and message are passed as given, with no range check here.
        /// </summary>
        public RETURN_CODE lcd_displayMessage(int lineNumber, string message)
        {
            object[] parameters = { lineNumber, message };
            return executeDLL(CallerName(), ref parameters);
        }


        public RETURN_CODE lcd_enableBacklight(bool enable)
        {
            object[] parameters = { enable };
            return executeDLL(CallerName(), ref parameters);
        }

        public RETURN_CODE msr_clearMSRData()
        {
            object[] parameters = { };
            return executeDLL(CallerName(), ref parameters);
        }

        /// <summary>
        /// card is replaced by the object the module leaves in element 0.
        /// </summary>
        public RETURN_CODE msr_getMSRData(ref ZALNORIATransactionData card)
        {
            object[] parameters = { card };
            var returnCode = executeDLL(CallerName(), ref parameters);
            card = (ZALNORIATransactionData)parameters[0];
            return returnCode;
        }

        public RETURN_CODE lcd_getBacklightStatus(ref bool enabled)
        {
            object[] parameters = { enabled };
            var returnCode = executeDLL(CallerName(), ref parameters);
            enabled = (bool)parameters[0];
            return returnCode;
        }
        public Boolean setCmdTimeOutDuration(int newTimeOut)
        {
            // Accepts 1 to 60 seconds and stores milliseconds; for example, 5 becomes 5000.
            // Anything else is rejected and leaves timeout unchanged.
            if ((newTimeOut > 0) && (newTimeOut < 61))
            {
                timeout = newTimeOut * 1000;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds the string by repeated concatenation. An empty input returns "", and a null input
        /// throws from ToCharArray.
        /// </summary>
        public string asciiToHex(string strAscii)
        {
            char[] chars = strAscii.ToCharArray();
            string hex = "";
            foreach (char c in chars)
            {
                int value = Convert.ToInt32(c);
                // Each character becomes at least two hex digits; for example, "AB" gives "4142".
                // Characters above 0xFF produce more than two digits.
                hex += String.Format("{0:X2}", value);
            }
            return hex;
        }

        /// <summary>
        /// Static, so it works without the shared instance and skips the busy check. A missing
        /// parse assembly makes it return silently.
        /// </summary>
        public static void processReceivedData(ZALNORIA_DEVICE_Types sender, byte[] resData)
        {
            object[] parameters = { sender, resData };
            Assembly assembly = null;
            // CallerName resolves to "processReceivedData", so the parse module must expose a
            // method of that name.
            string name = CallerName();
            AssemblyName loadName = new AssemblyName
            {
                Name = Profile.dllType() + "_parse_UWP"
            };
            try
            {
                assembly = Assembly.Load(loadName);
            }
            catch (System.IO.FileNotFoundException)
            {
                assembly = null;
            }
            catch (System.IO.FileLoadException)
            {
                assembly = null;
            }
            catch (System.ArgumentNullException)
            {
                assembly = null;
            }
            catch (System.BadImageFormatException)
            {
                assembly = null;
            }
            if (assembly == null)
            {
                return;
            }
            // The parse module type is Profile.dllType() + "_parse.MilaRex_parse", and sender and
            // data are passed in that order.
            MethodInfo method = assembly.GetType(Profile.dllType() + "_parse.MilaRex_parse").GetMethod(name);
            // Only MissingFieldException is caught. Other exceptions from the parse method, which
            // Invoke wraps in TargetInvocationException, reach the caller.
            try
            {
                method.Invoke(null, parameters);
            }
            catch (System.MissingFieldException)
            {
            }
        }

        public static bool IsNGAFormat(byte[] frame)
        {
            // The result depends only on the current protocol type; the buffer is not examined.
            return _protocolType == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA;
        }

        /// <summary>
        /// Accepts a frame only when its length, framing byte, LRC and SUM all agree, and the first
        /// mismatch returns false. A null frame throws.
        /// </summary>
        static public bool IsEligible(byte[] frame)
        {
            if (frame.Length < 3)
            {
                return false;
            }
            // The data length is little-endian: byte 1 is the low byte and byte 2 the high byte. A
            // frame is the 3 header bytes, the data, then LRC, SUM and a trailing byte. For
            // example, 06 04 00 + 4 data bytes + LRC + SUM + 03 makes 10 bytes, which is
            // dataLength + 6.
            int dataLength = frame[2] * 256 + frame[1];

            if (frame.Length != (dataLength + 6))
            {
                return false;
            }

            // This check passes when the first byte is 0x06 or 0x15, or when the last byte is
            // 0x03.
            if ((frame[0] != 0x06) && (frame[0] != 0x15) && (frame[frame.Length - 1] != 0x03))
            {
                return false;
            }

            // The data bytes start at index 3, right after the header.
            byte[] frameData = new byte[dataLength];
            for (int i = 0; i < frameData.Length; i++)
            {
                frameData[i] = frame[i + 3];
            }
            // The LRC and SUM are computed over the data bytes only, not over the header or
            // trailer.
            if (frame[frame.Length - 3] != computeLRC(frameData))
            {
                return false;
            }
            if (frame[frame.Length - 2] != computeSUM(frameData))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// An empty array returns 0, the same value the loop would give.
        /// </summary>
        static public byte computeLRC(byte[] data)
        {
            if (data.Length == 0)
            {
                return 0;
            }
            byte lrc = 0;
            for (int i = 0; i < data.Length; i++)
            {
                // The LRC is the XOR of all bytes. For example, {0x01, 0x02, 0x03} gives 0x00.
                lrc ^= data[i];
            }
            return lrc;
        }

        /// <summary>
        /// An empty array returns 0, matching the loop's starting value.
        /// </summary>
        static public byte computeSUM(byte[] data)
        {
            if (data.Length == 0)
            {
                return 0;
            }
            byte sum = 0;
            for (int i = 0; i < data.Length; i++)
            {
                // The byte addition wraps modulo 256. For example, {0xFF, 0x02} gives 0x01.
                sum += data[i];
            }
            return sum;
        }

        /// <summary>
        /// Returns the length of the message written to response: -1 when no UID is known, or 0
        /// when the nonce or KSN request fails. It makes two device calls, nonce then KSN, each
        /// followed by Common.pause(200).
        /// </summary>
        public Int32 Spectrum_CreateMAC(byte[] command, byte[] data, ref byte[] response)
        {
            // _spectrumUID is set by processSpectrumGUID. Without it, a MAC cannot be built, so
            // this returns -1 unless noMac asks for the plain command.
            if ((_spectrumUID == null) && (!noMac))
            {
                return -1;
            }
            // A null data is treated as empty, so the buffer then holds just the command and the
            // length field.
            if (data == null)
            {
                data = new byte[0];
            }
            // The device nonce fetched here is the one passed to Spectrum_commandMAC below.
            if (RETURN_CODE.RETURN_CODE_DO_SUCCESS != sharedController.device_getNonce(ref currentHostNonce, ref currentDeviceNonce))
            {
                return 0;
            }

            Common.pause(200);
            byte[] ksn = null;
            // A nonce or KSN failure returns 0, which callers can tell apart from the -1 returned
            // for a missing UID.
            if (RETURN_CODE.RETURN_CODE_DO_SUCCESS != device_getSpectrumProKSN(5, ref ksn))
            {
                return 0;
            }
            Common.pause(200);
            // The native call writes into this 4096-byte buffer and reports the used length in
            // outLen. response is left untouched when outLen is 0.
            byte[] outBuffer = new byte[4096];
            int outLen = 0;
            // The buffer holds the command bytes, then a 2-byte length, then the data.
            byte[] commandBuffer = new byte[command.Length + data.Length + 2];
            int length = data.Length;
            if (!noMac)
            {
                // With a MAC, the length field counts 30 extra bytes beyond the data. For example,
                // 10 data bytes give 40, written as 0x28 0x00.
                length = data.Length + 30;
            }
            // For example, a 3-byte command with 10 data bytes gives a 15-byte buffer: the command
            // at 0 to 2, the length at 3 and 4, and the data from 5.
            int offset = 0;
            Array.Copy(command, 0, commandBuffer, 0, command.Length);
            offset += command.Length;
            // The length is written low byte first.
            commandBuffer[offset++] = (byte)(length & 0xff);
            commandBuffer[offset++] = (byte)((length >> 8) & 0xff);
            if (data.Length != 0)
            {
                Array.Copy(data, 0, commandBuffer, offset, data.Length);
            }
            // With noMac the length field holds data.Length. The nonce and KSN were still fetched
            // first, so a device failure returns 0 here too.
            if (noMac)
            {
                // noMac applies to a single call and is cleared here, so the next call builds a
                // MAC again.
                noMac = false;
                outLen = commandBuffer.Length;
                if (outLen > 0)
                {
                    response = new byte[outLen];
                    Array.Copy(commandBuffer, response, outLen);
                }
                return outLen;
            }
            String bdk = retrieveBDK();
            // The device nonce, KSN and stored UID are passed together with the BDK. The native
            // return value is not examined; only the outLen it writes counts.
            Spectrum_commandMAC(commandBuffer, commandBuffer.Length, outBuffer, ref outLen, bdk, currentDeviceNonce, ksn, _spectrumUID);
            if (outLen > 0)
            {
                response = new byte[outLen];
                Array.Copy(outBuffer, response, outLen);
            }
            return outLen;
        }

        /// <summary>
        /// Fetches the MAC KSN for slot 0, then asks the native MacCommand to build the command
        /// with its MAC from Augusta_BDK and the command body, and returns the result as ASCII
        /// text. Any failure yields an empty string.
        /// </summary>
        public String MacCommand(bool MacLegth_1, String commandBody)
        {
            String deviceMacKSN = device_getDeviceMAC_KSN();
			// An empty KSN means device_getMAC_KSN failed, and an empty string is then returned to
			// the caller.
			if (deviceMacKSN.Length < 1)
			{
				return "";
			}
            // The output buffer is sized at the body length plus 200 bytes of room for the MAC'd
            // command.
            int outLength = (commandBody.Length + 200);
            byte[] macBuffer = new byte[outLength];
			int macLength = (int)MacCommand(macBuffer, MacLegth_1, Augusta_BDK, deviceMacKSN, commandBody);
			// A native result of 0 or less is treated as failure and yields an empty string.
			if (macLength <= 0)
			{
				return "";
			}
			byte[] commandWithMAC = new byte[macLength];
			Array.Copy(macBuffer, 0, commandWithMAC, 0, macLength);
			// Encoding.ASCII turns bytes above 0x7F into '?', so only ASCII output comes through
			// intact.
			return System.Text.Encoding.ASCII.GetString(commandWithMAC);
		}
    }
}
