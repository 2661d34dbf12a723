/*
 * Keeps a static registry of card-reader connections, one MilaRexComm per device type and
 * interface, plus the per-type tables the rest of the program reads to talk to those readers.
 * discoverDevice walks a fixed list of USB readers through initializeDeviceUSB. That method probes
 * by vendor and product ID, stores each match, makes the first match the active type on
 * ZALNORIA_Device and sends a connected callback. checkForDisconnect probes every registered USB
 * reader again, drops those no longer found, sends disconnected callbacks and moves the active
 * type to another registered reader or to NONE. The flags _indiscoverDevice and
 * _inCheckForDisconnect keep these two scans apart, and pauseListen and resumeListen do nothing
 * while either is set, so background listening is paused before a scan and resumed after it. The
 * other methods are lookups keyed on a given type or on the active type: serial settings, USB IDs,
 * usage values, display labels, a firmware check and library-name prefixes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.Devices.Enumeration;
using Windows.Devices.SerialCommunication;

namespace GardaTia {
    /// <summary>
    /// Every member is static, so all callers in the process share one registry and one pair of
    /// scan flags; nothing here is per instance.
    /// </summary>
    public class Profile {
        /// <summary>
        /// True only while discoverDevice runs its probes. deviceIsInitialized and initializeDevice
        /// wait once when it is set, checkForDisconnect waits for it to clear, and pauseListen and
        /// resumeListen return at once while it is set. It is public, so code elsewhere can read or
        /// write it too.
        /// </summary>
        public static bool _indiscoverDevice = false;
        /// <summary>
        /// True only while checkForDisconnect runs. discoverDevice busy-waits on it, and it blocks
        /// pauseListen and resumeListen in the same way as _indiscoverDevice.
        /// </summary>
        private static bool _inCheckForDisconnect = false;

        /// <summary>
        /// All known readers, keyed by the enum name of the device type followed by the enum name
        /// of the interface. For example, UNIPAY on USB gives "ZALNORIA_DEVICE_UNIPAY" +
        /// "DEVICE_INTERFACE_USB". A key holds only one entry, so SRED and alternate variants of
        /// the same model share a single slot.
        /// </summary>
        private static Dictionary<String, MilaRexComm> _connectionDict = null;
        /// <summary>
        /// Creates the dictionary lazily on the first read. The getter assigns through the property
        /// setter, so assigning null later only empties the registry: the next read builds a new
        /// empty dictionary rather than failing.
        /// </summary>
        protected static Dictionary<String, MilaRexComm> connectionDict {
            get {
                if (_connectionDict == null) {
                    connectionDict = new Dictionary<String, MilaRexComm>();
                }
                return _connectionDict;
            }
            set {
                _connectionDict = value;
            }
        }
        /// <summary>
        /// Builds the same concatenated key the registry uses and returns null when nothing is
        /// stored under it, because TryGetValue sets its out argument to null on a miss. For
        /// example, (UNIPAY, USB) looks up "ZALNORIA_DEVICE_UNIPAYDEVICE_INTERFACE_USB".
        /// </summary>
        public static MilaRexComm getComm(ZALNORIA_DEVICE_Types type, DEVICE_INTERFACE_Types connection) {
            MilaRexComm comm = null;
            String entry = type.ToString() + connection.ToString();
            connectionDict.TryGetValue(entry, out comm);
            return comm;
        }

        /// <summary>
        /// Reports whether a reader is registered for the pair and whose own interface matches the
        /// one asked for. Because the key is built from the requested interface, passing UNKNOWN
        /// finds only an entry stored under the UNKNOWN name; there the second test accepts it
        /// whatever interface the stored reader reports.
        /// </summary>
        public static Boolean deviceIsInitialized(ZALNORIA_DEVICE_Types type, DEVICE_INTERFACE_Types connection) {
            // A single pause while a scan is running, not a wait until it ends, so either flag may
            // still be set when the lookup that follows runs.
            if (_inCheckForDisconnect || _indiscoverDevice) {
                Common.pause(20);
            }
            MilaRexComm comm = getComm(type, connection);
            if (comm != null) {
                if ((comm.getDeviceConnection() == connection) || (connection == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_UNKNOWN)) {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Registers a reader without probing hardware, setting the active type or sending any
        /// callback. Returns true only when a new entry was added; an existing entry is left
        /// untouched and the call returns false.
        /// </summary>
        public static Boolean initializeDevice(ZALNORIA_DEVICE_Types type, DEVICE_INTERFACE_Types connection, DEVICE_PROTOCOL_Types protocol) {
            if (_inCheckForDisconnect || _indiscoverDevice) {
                Common.pause(20);
            }
            MilaRexComm comm = null;
            connectionDict.TryGetValue(type.ToString() + connection.ToString(), out comm);
            // Only an empty slot is filled. Since the same key was just checked, the Add below
            // cannot meet a duplicate key unless another thread inserts in between.
            if (comm == null) {
                comm = new MilaRexComm(type, connection, protocol);
                connectionDict.Add(type.ToString() + connection.ToString(), comm);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Probes for a USB reader and registers it under the key type name + interface name.
        /// Returns true if the key already exists, without probing again. It also returns true on a
        /// new match. It returns false only when the probe fails, and in that case nothing is
        /// stored; the probe opened nothing, and the USB connection in use stays open.
        /// </summary>
        public static Boolean initializeDeviceUSB(ZALNORIA_DEVICE_Types type, DEVICE_INTERFACE_Types connection, DEVICE_PROTOCOL_Types protocol, Boolean isSRED, Boolean isAlternate) {
            // The slot is checked first. An existing entry short-circuits to the final return
            // true, even if it was registered with different SRED or alternate flags.
            MilaRexComm comm = null;
            connectionDict.TryGetValue(type.ToString() + connection.ToString(), out comm);
            if (comm == null) {
                comm = new MilaRexComm(type, connection, protocol);
                // The IDs come from the type and the two flags. For example, UNIPAY with
                // isAlternate true gives PID 0x3610, and VID 0x0ACD from the default branch of
                // getVID.
                if (comm.usb_LookForDevice(getVID(type, protocol, isSRED, isAlternate), getPID(type, protocol, isSRED, isAlternate))) {
                    connectionDict.Add(type.ToString() + connection.ToString(), comm);
                    // Only the first reader found while nothing is active becomes the active type;
                    // later matches are stored and announced but do not replace it.
                    if (ZALNORIA_Device.getDeviceType() == ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_NONE) {
                        ZALNORIA_Device.setDeviceType(type, connection, protocol);
                    }
                    // The connected callback fires for every new match, active or not, and before
                    // the connection is closed or started below.
                    ZALNORIA_Device.sendCallbackConnected(type);
                    // Readers that do not listen in the background are closed straight after
                    // registration; only VENDIII and MiniSmart II get deviceConnected and so stay
                    // in use.
                    if (!listenOnBackground(type)) {
                        comm.Close();
                    } else {
                        comm.deviceConnected();
                    }
                    // The flags are stored on the connection so that checkForDisconnect can
                    // rebuild the same VID and PID when it probes this reader again.
                    comm.isSRED = isSRED;
                    comm.isAlternate = isAlternate;
                    return true;
                } else {
                    comm = null;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Closes and unregisters a reader, then always sets the active type to NONE with UNKNOWN
        /// interface and protocol, even when the reader closed was not the active one. Returns
        /// false, changing nothing, when no reader is registered under the pair or its interface
        /// does not match the request.
        /// </summary>
        public static Boolean closeDevice(ZALNORIA_DEVICE_Types type, DEVICE_INTERFACE_Types connection) {
            MilaRexComm comm = null;
            connectionDict.TryGetValue(type.ToString() + connection.ToString(), out comm);
            if (comm != null) {
                if ((comm.getDeviceConnection() == connection) || (connection == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_UNKNOWN)) {
                    comm.Close();
                    connectionDict.Remove(type.ToString() + connection.ToString());
                    ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_NONE, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_UNKNOWN, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_UNKNOWN);
                    comm = null;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Baud rate used when opening a reader over serial. Types without a case fall to the
        /// default: UNIPAY, for example, gets 115200, the same as Spectrum Pro, while L100 and
        /// MiniSmart II get 38400.
        /// </summary>
        public static Int32 serialBaudRate(ZALNORIA_DEVICE_Types type) {
            switch (type) {
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_SPECTRUM_PRO: return 115200;
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_VENDIII: return 9600;
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_VENDI: return 9600;
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_L100: return 38400;
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_KIOSKIII: return 19200;
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_MINISMARTII: return 38400;

                default: return 115200;
            }
        }
        /// <summary>
        /// Data bits per serial frame. Every case, the default included, returns 8, so the type
        /// never changes the result.
        /// </summary>
        public static Int32 serialBits(ZALNORIA_DEVICE_Types type) {
            switch (type) {
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_SPECTRUM_PRO: return 8;
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_VENDIII: return 8;
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_VENDI: return 8;
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_L100: return 8;
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_KIOSKIII: return 8;
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_MINISMARTII: return 8;

                default: return 8;
            }
        }
        /// <summary>
        /// Serial parity setting. Every case, the default included, returns SerialParity.None.
        /// </summary>
        public static SerialParity serialParity(ZALNORIA_DEVICE_Types type) {
            switch (type) {
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_SPECTRUM_PRO: return SerialParity.None;
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_VENDIII: return SerialParity.None;
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_VENDI: return SerialParity.None;
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_L100: return SerialParity.None;
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_KIOSKIII: return SerialParity.None;
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_MINISMARTII: return SerialParity.None;

                default: return SerialParity.None;
            }
        }
        /// <summary>
        /// Serial stop-bit count. Every case, the default included, returns SerialStopBitCount.One.
        /// </summary>
        public static SerialStopBitCount serialStopBits(ZALNORIA_DEVICE_Types type) {
            switch (type) {
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_SPECTRUM_PRO: return SerialStopBitCount.One;
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_VENDIII: return SerialStopBitCount.One;
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_VENDI: return SerialStopBitCount.One;
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_L100: return SerialStopBitCount.One;
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_KIOSKIII: return SerialStopBitCount.One;
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_MINISMARTII: return SerialStopBitCount.One;

                default: return SerialStopBitCount.One;
            }
        }

        /// <summary>
        /// Scans the registry for a serial reader on the given COM number. A port counts as in use
        /// only when getCOM both returns that number and sets the ref flag to true; a serial reader
        /// on the port whose flag stays false does not make this return true.
        /// </summary>
        public static Boolean serialPortInUse(Int32 com) {
            Boolean isSred = false;
            // The loop returns on the first hit, so the order of entries does not change the
            // answer, only how early it is found.
            foreach (var x in connectionDict) {
                if (x.Value != null) {
                    if (x.Value.getDeviceConnection() == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL) {
                        if (x.Value.getCOM(ref isSred) == com) {
                            if (isSred) {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Builds a display label for the reader registered under the given pair. A missing entry
        /// gives "Device No Connected". For most types the text in parentheses comes from the
        /// stored reader's own interface or protocol rather than from the connection argument.
        /// Types with no case here, AUGUSTA_KB among them, give an empty string.
        /// </summary>
        public static String ZALNORIA_DEVICE_String(ZALNORIA_DEVICE_Types type, DEVICE_INTERFACE_Types connection) {
            MilaRexComm comm = getComm(type, connection);
            if (comm == null)
                return "Device No Connected";

            switch (type) {
                // Reached only if a reader was registered under the NONE type with this interface,
                // since the null check above returns first otherwise.
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_NONE: return "No Device";
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_BTPAY: {
                    // Any interface other than Bluetooth is shown as USB, so a reader on some
                    // third interface would still be labelled USB.
                    if (comm.getDeviceConnection() == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_BT)
                        return "BTPay 200 (Bluetooth)";
                    else
                        return "BTPay 200 (USB)";
                }
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_BTMAG: return "BTMag (Bluetooth)";
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_UNIPAY: {
                    // Only the audio-jack interface gets the Audio label; every other interface
                    // falls to USB.
                    if (comm.getDeviceConnection() == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_AUDIO_JACK)
                        return "UniPay (Audio)";
                    else
                        return "UniPay (USB)";
                }
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_UNIPAYIII: {
                    if (comm.getDeviceConnection() == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_AUDIO_JACK)
                        return "UniPayIII (Audio)";
                    else
                        return "UniPay III (USB)";
                }
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_UNIPAYI_V: {
                    if (comm.getDeviceConnection() == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_AUDIO_JACK)
                        return "UniPay 1.5 (Audio)";
                    else
                        return "UniPay 1.5 (USB)";
                }
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_UNIMAG: return "UniMag (Audio)";
                // Serial gives COM and anything else gives USB; the same two-way choice is used
                // for MiniSmart II, Vendi, L100 and VENDIII below.
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_SPECTRUM_PRO: {
                    if (comm.getDeviceConnection() == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL)
                        return "Spectrum Pro (COM)";
                    else
                        return "Spectrum Pro (USB)";
                }
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_MINISMARTII: {
                    if (comm.getDeviceConnection() == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL)
                        return "MiniSmart II (COM)";
                    else
                        return "MiniSmart II (USB)";
                }
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA: {
                    // Augusta is labelled by protocol and SRED flag rather than by interface: the
                    // KB protocol gives "USB KB", any other protocol gives "USB HID". An entry
                    // made by initializeDeviceUSB with SRED true and NGA, for example, reads
                    // "Augusta SRED (USB HID)".
                    if (comm.getDeviceProtocol() == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_KB) {
                        if(comm.isSRED)
                            return "Augusta SRED (USB KB)"; 
                        else
                            return "Augusta (USB KB)";
                    } else {
                        if(comm.isSRED)
                            return "Augusta SRED (USB HID)"; 
                        else
                            return "Augusta (USB HID)";
                    }
                }
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_KIOSKIII: {
                    // Kiosk III combines both choices: interface picks COM or USB, and the stored
                    // SRED flag adds SRED, giving four possible labels.
                    if (comm.getDeviceConnection() == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL) {
                        if (comm.isSRED)
                            return "Kiosk III SRED (COM)";
                        else
                            return "Kiosk III (COM)";
                    } else {
                        if (comm.isSRED)
                            return "Kiosk III SRED (USB)";
                        else
                            return "Kiosk III (USB)";
                    }
                }
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_CM100: return "CM100 (USB)";
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_VENDI: {
                    if (comm.getDeviceConnection() == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL)
                        return "VENDI (COM)";
                    else
                        return "VENDI (USB)";
                }
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_L100: {
                    if (comm.getDeviceConnection() == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL)
                        return "L100 (COM)";
                    else
                        return "L100 (USB)";
                }
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_VENDIII: {
                    if (comm.getDeviceConnection() == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL)
                        return "VENDIII (COM)";
                    else
                        return "VENDIII (USB)";
                }
                default: return "";
            }
        }

        /// <summary>
        /// Closes and unregisters the reader under a prebuilt key, and does nothing for an unknown
        /// key. It sends no callback and leaves the active type alone; checkForDisconnect does both
        /// after calling it.
        /// </summary>
        static private void removeDevice(String entry) {
            MilaRexComm comm = null;
            connectionDict.TryGetValue(entry, out comm);
            if (comm != null) {
                comm.Close();
                connectionDict.Remove(entry);
                comm = null;
            }
        }

        /// <summary>
        /// Probes a fixed list of USB readers and registers every match. It returns at once if a
        /// discovery is already running and busy-waits until any disconnect check ends, so the two
        /// scans never run together.
        /// </summary>
        public static void discoverDevice() {
            if (_indiscoverDevice) return;
            while (_inCheckForDisconnect) {
                Common.pause(20);
            }
            // pauseListen returns early while _indiscoverDevice is set, so it must run before the
            // flag is raised; otherwise background listeners would keep running during the probes.
            pauseListen();
            _indiscoverDevice = true;
            // The order of these calls matters. Variants that share a key, such as the plain and
            // alternate UNIPAY, compete for one slot: the first variant found is kept, and later
            // calls for that key return at once without probing. The first reader found overall
            // also becomes the active type.
            initializeDeviceUSB(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_UNIPAY, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA, false, false);
            initializeDeviceUSB(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_UNIPAY, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA, false, true);
            initializeDeviceUSB(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_MINISMARTII, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA, false, false);
            // For MiniSmart II, getVID and getPID do not read isSred, so this entry and the plain
            // one above produce the same VID and PID.
            initializeDeviceUSB(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_MINISMARTII, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA, true, false);
            initializeDeviceUSB(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_MINISMARTII, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA, false, true);
            initializeDeviceUSB(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_UNIPAYIII, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG, false, false);
            initializeDeviceUSB(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_UNIPAYI_V, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG, false, false);

            initializeDeviceUSB(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_SPECTRUM_PRO, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA, false, false);

            // AUGUSTA and AUGUSTA_KB are separate types and so separate keys, so one of each can
            // be registered at once. The third call passes both flags; getPID then returns 0x3830
            // for AUGUSTA because the alternate test wins, and 0x3910 for AUGUSTA_KB because that
            // case ignores isAlternate.
            initializeDeviceUSB(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA, false, false);
            initializeDeviceUSB(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA, true, false);
            initializeDeviceUSB(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA, true, true);
            initializeDeviceUSB(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA_KB, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_KB, false, false);
            initializeDeviceUSB(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA_KB, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_KB, true, false);
            initializeDeviceUSB(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA_KB, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_KB, true, true);

            // For Kiosk III, the SRED flag alone changes the PID, from 0x3710 to 0x2830; both
            // variants share one key.
            initializeDeviceUSB(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_KIOSKIII, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG, false, false);
            initializeDeviceUSB(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_KIOSKIII, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG, true, false);

            initializeDeviceUSB(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_CM100, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA, false, false);

            initializeDeviceUSB(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_VENDI, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG, false, false);

            // L100's alternate variant is probed with PID 0x850 instead of 0x1050, under the same
            // key as the plain one.
            initializeDeviceUSB(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_L100, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA, false, false);
            initializeDeviceUSB(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_L100, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA, false, true);

            initializeDeviceUSB(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_VENDIII, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG, false, false);


            // The flag is cleared before resumeListen because resumeListen returns early while it
            // is set; in the reverse order, listeners paused above would stay paused.
            _indiscoverDevice = false;
            resumeListen();
        }
        /// <summary>
        /// Returns the first entry in the dictionary's enumeration, or null when it is empty.
        /// Dictionary does not define that order, so the reader picked as the next active one is
        /// not tied to discovery order.
        /// </summary>
        static private MilaRexComm nextDevice() {
            if (connectionDict.Count > 0) return connectionDict.ElementAt(0).Value;
            return null;
        }

        /// <summary>
        /// Probes each registered USB reader again and removes those no longer found. It returns at
        /// once if a check is already running and waits while discovery runs. Every exit, early or
        /// normal, clears the flag and calls resumeListen, so listeners paused here are not left
        /// paused.
        /// </summary>
        public static void checkForDisconnect() {
            if (_inCheckForDisconnect) return;
            while (_indiscoverDevice) {
                Common.pause(20);
            }
            // As in discoverDevice, listeners are paused before the flag is raised, because
            // pauseListen does nothing once the flag is set.
            pauseListen();

            _inCheckForDisconnect = true;
            MilaRexComm comm = null;
            // The active type and interface are captured once. After that they change only when
            // the active reader itself is dropped, so later blocks compare against this snapshot
            // rather than re-reading ZALNORIA_Device.
            var curType = ZALNORIA_Device.getDeviceType();
            var curConn = ZALNORIA_Device.getConnectionType();
            
            // Each block probes one registered type with the IDs it was registered with. On
            // failure it removes the entry, sends the disconnected callback, then sets the active
            // type again. If the dropped reader was the active one and no reader is left, it
            // resets to NONE and leaves the method.
            comm = getComm(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_UNIPAY, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB);
            if (comm != null) {
                // The stored isSRED and isAlternate flags are passed through, so an alternate
                // UNIPAY is probed with PID 0x3610 rather than 0x3110.
                if (!comm.usb_LookForDevice(getVID(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_UNIPAY, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA, comm.isSRED, comm.isAlternate), getPID(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_UNIPAY, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA, comm.isSRED, comm.isAlternate))) {
                    removeDevice(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_UNIPAY.ToString() + DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB.ToString());
                    ZALNORIA_Device.sendCallbackDisconnected(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_UNIPAY);
                    if (curType == ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_UNIPAY) {
                        // The dropped entry was removed just above, so nextDevice sees only the
                        // readers still registered.
                        if (nextDevice() == null) {
                            ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_NONE, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_UNKNOWN, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_UNKNOWN);
                            _inCheckForDisconnect = false;
                            resumeListen();
                            comm = null;
                            return;
                        } else {
                            // The replacement becomes the snapshot used by every later block, so a
                            // later removal of this type is compared against the new active
                            // reader.
                            curType = nextDevice().getDeviceType();
                            curConn = nextDevice().getDeviceConnection();
                        }
                    }
                    // curType is NONE only when nothing was active when the snapshot was taken;
                    // then the active type is written as NONE once more.
                    if (curType != ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_NONE) {
                        // The active reader's type, interface and protocol are set again even when
                        // the dropped reader was another one. For example, with Kiosk III active
                        // and UNIPAY unplugged, UNIPAY is removed and then setDeviceType is called
                        // again with Kiosk III's own values. The lookup uses curType and curConn
                        // as the key, so the active type must be registered under that pair.
                        ZALNORIA_Device.setDeviceType(curType, getComm(curType, curConn).getDeviceConnection(), getComm(curType, curConn).getDeviceProtocol());
                    } else {
                        ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_NONE, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_UNKNOWN, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_UNKNOWN);
                    }
                }
            }

            comm = getComm(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_UNIPAYIII, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB);
            if (comm != null) {
                // UNIPAYIII is probed with both flags fixed to false instead of the stored ones;
                // discoverDevice registers it only with both false, so the IDs come out the same.
                if (!comm.usb_LookForDevice(getVID(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_UNIPAYIII, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG, false, false), getPID(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_UNIPAYIII, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG, false, false))) {
                    removeDevice(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_UNIPAYIII.ToString() + DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB.ToString());
                    ZALNORIA_Device.sendCallbackDisconnected(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_UNIPAYIII);
                    if (curType == ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_UNIPAYIII) {
                        if (nextDevice() == null) {
                            ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_NONE, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_UNKNOWN, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_UNKNOWN);
                            _inCheckForDisconnect = false;
                            resumeListen();
                            comm = null;
                            return;
                        } else {
                            curType = nextDevice().getDeviceType();
                            curConn = nextDevice().getDeviceConnection();
                        }
                    }
                    if (curType != ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_NONE) {
                        ZALNORIA_Device.setDeviceType(curType, getComm(curType, curConn).getDeviceConnection(), getComm(curType, curConn).getDeviceProtocol());
                    } else {
                        ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_NONE, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_UNKNOWN, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_UNKNOWN);
                    }
                }
            }

            comm = getComm(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_UNIPAYI_V, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB);
            if (comm != null) {
                // Same fixed-flag probe as UNIPAYIII, giving PID 0x3130 for this type.
                if (!comm.usb_LookForDevice(getVID(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_UNIPAYI_V, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG, false, false), getPID(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_UNIPAYI_V, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG, false, false))) {
                    removeDevice(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_UNIPAYI_V.ToString() + DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB.ToString());
                    ZALNORIA_Device.sendCallbackDisconnected(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_UNIPAYI_V);
                    if (curType == ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_UNIPAYI_V) {
                        if (nextDevice() == null) {
                            ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_NONE, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_UNKNOWN, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_UNKNOWN);
                            _inCheckForDisconnect = false;
                            resumeListen();
                            comm = null;
                            return;
                        } else {
                            curType = nextDevice().getDeviceType();
                            curConn = nextDevice().getDeviceConnection();
                        }
                    }
                    if (curType != ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_NONE) {
                        ZALNORIA_Device.setDeviceType(curType, getComm(curType, curConn).getDeviceConnection(), getComm(curType, curConn).getDeviceProtocol());
                    } else {
                        ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_NONE, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_UNKNOWN, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_UNKNOWN);
                    }
                }
            }
            
            comm = getComm(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_SPECTRUM_PRO, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB);
            if (comm != null) {
                // Spectrum Pro also uses fixed false flags, giving PID 0x4010 and the default VID.
                if (!comm.usb_LookForDevice(getVID(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_SPECTRUM_PRO, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA, false, false), getPID(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_SPECTRUM_PRO, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA, false, false))) {
                    removeDevice(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_SPECTRUM_PRO.ToString() + DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB.ToString());
                    ZALNORIA_Device.sendCallbackDisconnected(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_SPECTRUM_PRO);
                    if (curType == ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_SPECTRUM_PRO) {
                        if (nextDevice() == null) {
                            ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_NONE, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_UNKNOWN, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_UNKNOWN);
                            _inCheckForDisconnect = false;
                            resumeListen();
                            comm = null;
                            return;
                        } else {
                            curType = nextDevice().getDeviceType();
                            curConn = nextDevice().getDeviceConnection();
                        }
                    }
                    if (curType != ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_NONE) {
                        ZALNORIA_Device.setDeviceType(curType, getComm(curType, curConn).getDeviceConnection(), getComm(curType, curConn).getDeviceProtocol());
                    } else {
                        ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_NONE, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_UNKNOWN, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_UNKNOWN);
                    }
                }
            }

            comm = getComm(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_MINISMARTII, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB);
            if (comm != null) {
                // With the stored alternate flag MiniSmart II is probed under VID 0x04da and PID
                // 0xCE0C, both different from the plain reader's 0x0ACD and 0x3410.
                if (!comm.usb_LookForDevice(getVID(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_MINISMARTII, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA, comm.isSRED, comm.isAlternate), getPID(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_MINISMARTII, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA, comm.isSRED, comm.isAlternate))) {
                    removeDevice(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_MINISMARTII.ToString() + DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB.ToString());
                    ZALNORIA_Device.sendCallbackDisconnected(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_MINISMARTII);
                    if (curType == ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_MINISMARTII) {
                        if (nextDevice() == null) {
                            ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_NONE, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_UNKNOWN, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_UNKNOWN);
                            _inCheckForDisconnect = false;
                            resumeListen();
                            comm = null;
                            return;
                        } else {
                            curType = nextDevice().getDeviceType();
                            curConn = nextDevice().getDeviceConnection();
                        }
                    }
                    if (curType != ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_NONE) {
                        ZALNORIA_Device.setDeviceType(curType, getComm(curType, curConn).getDeviceConnection(), getComm(curType, curConn).getDeviceProtocol());
                    } else {
                        ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_NONE, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_UNKNOWN, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_UNKNOWN);
                    }
                }
            }

            comm = getComm(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB);
            if (comm != null) {
                // The stored flags pick among three PIDs: SRED without alternate gives 0x3920,
                // alternate gives 0x3830 whatever SRED holds, and neither gives 0x3820.
                if (!comm.usb_LookForDevice(getVID(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA, comm.isSRED, comm.isAlternate), getPID(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA, comm.isSRED, comm.isAlternate))) {
                    removeDevice(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA.ToString() + DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB.ToString());
                    ZALNORIA_Device.sendCallbackDisconnected(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA);
                    if (curType == ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA) {
                        if (nextDevice() == null) {
                            ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_NONE, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_UNKNOWN, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_UNKNOWN);
                            _inCheckForDisconnect = false;
                            resumeListen();
                            comm = null;
                            return;
                        } else {
                            curType = nextDevice().getDeviceType();
                            curConn = nextDevice().getDeviceConnection();
                        }
                    }
                    if (curType != ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_NONE) {
                        ZALNORIA_Device.setDeviceType(curType, getComm(curType, curConn).getDeviceConnection(), getComm(curType, curConn).getDeviceProtocol());
                    } else {
                        ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_NONE, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_UNKNOWN, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_UNKNOWN);
                    }
                }
            }
            comm = getComm(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB);
            if (comm != null) {
                if (!comm.usb_LookForDevice(getVID(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA, comm.isSRED, comm.isAlternate), getPID(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA, comm.isSRED, comm.isAlternate))) {
                    removeDevice(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA.ToString() + DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB.ToString());
                    ZALNORIA_Device.sendCallbackDisconnected(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA);
                    if (curType == ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA) {
                        if (nextDevice() == null) {
                            ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_NONE, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_UNKNOWN, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_UNKNOWN);
                            _inCheckForDisconnect = false;
                            resumeListen();
                            comm = null;
                            return;
                        } else {
                            curType = nextDevice().getDeviceType();
                            curConn = nextDevice().getDeviceConnection();
                        }
                    }
                    if (curType != ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_NONE) {
                        ZALNORIA_Device.setDeviceType(curType, getComm(curType, curConn).getDeviceConnection(), getComm(curType, curConn).getDeviceProtocol());
                    } else {
                        ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_NONE, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_UNKNOWN, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_UNKNOWN);
                    }
                }
            }
            comm = getComm(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA_KB, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB);
            if (comm != null) {
                // The KB protocol is passed, but getPID and getVID do not read the protocol; only
                // the SRED flag changes the PID here, from 0x3810 to 0x3910.
                if (!comm.usb_LookForDevice(getVID(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA_KB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_KB, comm.isSRED, comm.isAlternate), getPID(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA_KB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_KB, comm.isSRED, comm.isAlternate))) {
                    removeDevice(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA_KB.ToString() + DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB.ToString());
                    ZALNORIA_Device.sendCallbackDisconnected(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA_KB);
                    if (curType == ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA_KB) {
                        if (nextDevice() == null) {
                            ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_NONE, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_UNKNOWN, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_UNKNOWN);
                            _inCheckForDisconnect = false;
                            resumeListen();
                            comm = null;
                            return;
                        } else {
                            curType = nextDevice().getDeviceType();
                            curConn = nextDevice().getDeviceConnection();
                        }
                    }
                    if (curType != ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_NONE) {
                        ZALNORIA_Device.setDeviceType(curType, getComm(curType, curConn).getDeviceConnection(), getComm(curType, curConn).getDeviceProtocol());
                    } else {
                        ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_NONE, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_UNKNOWN, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_UNKNOWN);
                    }
                }
            }
            comm = getComm(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA_KB, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB);
            if (comm != null) {
                if (!comm.usb_LookForDevice(getVID(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA_KB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_KB, comm.isSRED, comm.isAlternate), getPID(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA_KB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_KB, comm.isSRED, comm.isAlternate))) {
                    removeDevice(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA_KB.ToString() + DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB.ToString());
                    ZALNORIA_Device.sendCallbackDisconnected(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA_KB);
                    if (curType == ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA_KB) {
                        if (nextDevice() == null) {
                            ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_NONE, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_UNKNOWN, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_UNKNOWN);
                            _inCheckForDisconnect = false;
                            resumeListen();
                            comm = null;
                            return;
                        } else {
                            curType = nextDevice().getDeviceType();
                            curConn = nextDevice().getDeviceConnection();
                        }
                    }
                    if (curType != ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_NONE) {
                        ZALNORIA_Device.setDeviceType(curType, getComm(curType, curConn).getDeviceConnection(), getComm(curType, curConn).getDeviceProtocol());
                    } else {
                        ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_NONE, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_UNKNOWN, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_UNKNOWN);
                    }
                }
            }
            comm = getComm(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_KIOSKIII, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB);
            if (comm != null) {
                // Kiosk III passes its stored flags; only isSred affects the PID for this type.
                if (!comm.usb_LookForDevice(getVID(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_KIOSKIII, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG, comm.isSRED, comm.isAlternate), getPID(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_KIOSKIII, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG, comm.isSRED, comm.isAlternate))) {
                    removeDevice(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_KIOSKIII.ToString() + DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB.ToString());
                    ZALNORIA_Device.sendCallbackDisconnected(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_KIOSKIII);
                    if (curType == ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_KIOSKIII) {
                        if (nextDevice() == null) {
                            ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_NONE, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_UNKNOWN, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_UNKNOWN);
                            _inCheckForDisconnect = false;
                            resumeListen();
                            comm = null;
                            return;
                        } else {
                            curType = nextDevice().getDeviceType();
                            curConn = nextDevice().getDeviceConnection();
                        }
                    }
                    if (curType != ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_NONE) {
                        ZALNORIA_Device.setDeviceType(curType, getComm(curType, curConn).getDeviceConnection(), getComm(curType, curConn).getDeviceProtocol());
                    } else {
                        ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_NONE, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_UNKNOWN, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_UNKNOWN);
                    }
                }
            }
            comm = getComm(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_KIOSKIII, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB);
            if (comm != null) {
                if (!comm.usb_LookForDevice(getVID(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_KIOSKIII, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG, comm.isSRED, comm.isAlternate), getPID(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_KIOSKIII, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG, comm.isSRED, comm.isAlternate))) {
                    removeDevice(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_KIOSKIII.ToString() + DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB.ToString());
                    ZALNORIA_Device.sendCallbackDisconnected(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_KIOSKIII);
                    if (curType == ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_KIOSKIII) {
                        if (nextDevice() == null) {
                            ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_NONE, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_UNKNOWN, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_UNKNOWN);
                            _inCheckForDisconnect = false;
                            resumeListen();
                            comm = null;
                            return;
                        } else {
                            curType = nextDevice().getDeviceType();
                            curConn = nextDevice().getDeviceConnection();
                        }
                    }
                    if (curType != ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_NONE) {
                        ZALNORIA_Device.setDeviceType(curType, getComm(curType, curConn).getDeviceConnection(), getComm(curType, curConn).getDeviceProtocol());
                    } else {
                        ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_NONE, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_UNKNOWN, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_UNKNOWN);
                    }
                }
            }
            comm = getComm(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_CM100, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB);
            if (comm != null) {
                // CM100 has a single ID pair, so fixed false flags are enough: PID 0x1550 with the
                // default VID.
                if (!comm.usb_LookForDevice(getVID(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_CM100, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA, false, false), getPID(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_CM100, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA, false, false))) {
                    removeDevice(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_CM100.ToString() + DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB.ToString());
                    ZALNORIA_Device.sendCallbackDisconnected(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_CM100);
                    if (curType == ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_CM100) {
                        if (nextDevice() == null) {
                            ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_NONE, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_UNKNOWN, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_UNKNOWN);
                            _inCheckForDisconnect = false;
                            resumeListen();
                            comm = null;
                            return;
                        } else {
                            curType = nextDevice().getDeviceType();
                            curConn = nextDevice().getDeviceConnection();
                        }
                    }
                    if (curType != ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_NONE) {
                        ZALNORIA_Device.setDeviceType(curType, getComm(curType, curConn).getDeviceConnection(), getComm(curType, curConn).getDeviceProtocol());
                    } else {
                        ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_NONE, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_UNKNOWN, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_UNKNOWN);
                    }
                }
            }
            comm = getComm(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_VENDI, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB);
            if (comm != null) {
                // Vendi is probed with PID 0x3510 and the default VID.
                if (!comm.usb_LookForDevice(getVID(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_VENDI, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG, false, false), getPID(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_VENDI, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG, false, false))) {
                    removeDevice(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_VENDI.ToString() + DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB.ToString());
                    ZALNORIA_Device.sendCallbackDisconnected(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_VENDI);
                    if (curType == ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_VENDI) {
                        if (nextDevice() == null) {
                            ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_NONE, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_UNKNOWN, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_UNKNOWN);
                            _inCheckForDisconnect = false;
                            resumeListen();
                            comm = null;
                            return;
                        } else {
                            curType = nextDevice().getDeviceType();
                            curConn = nextDevice().getDeviceConnection();
                        }
                    }
                    if (curType != ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_NONE) {
                        ZALNORIA_Device.setDeviceType(curType, getComm(curType, curConn).getDeviceConnection(), getComm(curType, curConn).getDeviceProtocol());
                    } else {
                        ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_NONE, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_UNKNOWN, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_UNKNOWN);
                    }
                }
            }
            comm = getComm(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_L100, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB);
            if (comm != null) {
                // L100 passes its stored flags so an alternate reader is probed again under 0x850.
                if (!comm.usb_LookForDevice(getVID(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_L100, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA, comm.isSRED, comm.isAlternate), getPID(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_L100, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA, comm.isSRED, comm.isAlternate))) {
                    removeDevice(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_L100.ToString() + DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB.ToString());
                    ZALNORIA_Device.sendCallbackDisconnected(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_L100);
                    if (curType == ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_L100) {
                        if (nextDevice() == null) {
                            ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_NONE, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_UNKNOWN, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_UNKNOWN);
                            _inCheckForDisconnect = false;
                            resumeListen();
                            comm = null;
                            return;
                        } else {
                            curType = nextDevice().getDeviceType();
                            curConn = nextDevice().getDeviceConnection();
                        }
                    }
                    if (curType != ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_NONE) {
                        ZALNORIA_Device.setDeviceType(curType, getComm(curType, curConn).getDeviceConnection(), getComm(curType, curConn).getDeviceProtocol());
                    } else {
                        ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_NONE, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_UNKNOWN, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_UNKNOWN);
                    }
                }
            }
            comm = getComm(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_VENDIII, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB);
            if (comm != null) {
                // VENDIII is the only type besides an alternate MiniSmart II with its own VID,
                // 0x1d5f, paired with PID 0x1004.
                if (!comm.usb_LookForDevice(getVID(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_VENDIII, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG, false, false), getPID(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_VENDIII, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG, false, false))) {
                    removeDevice(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_VENDIII.ToString() + DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB.ToString());
                    ZALNORIA_Device.sendCallbackDisconnected(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_VENDIII);
                    if (curType == ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_VENDIII) {
                        if (nextDevice() == null) {
                            ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_NONE, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_UNKNOWN, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_UNKNOWN);
                            _inCheckForDisconnect = false;
                            resumeListen();
                            comm = null;
                            return;
                        } else {
                            curType = nextDevice().getDeviceType();
                            curConn = nextDevice().getDeviceConnection();
                        }
                    }
                    if (curType != ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_NONE) {
                        ZALNORIA_Device.setDeviceType(curType, getComm(curType, curConn).getDeviceConnection(), getComm(curType, curConn).getDeviceProtocol());
                    } else {
                        ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_NONE, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_UNKNOWN, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_UNKNOWN);
                    }
                }
            }
            // Normal end of the check. As in discoverDevice, the flag is cleared before
            // resumeListen, since resumeListen does nothing while it is set.
            _inCheckForDisconnect = false;
            resumeListen();
            comm = null;

        }

        /// <summary>
        /// Picks the USB product ID from the type and, for some types, the two flags. The protocol
        /// argument is never read. Types without a case fall to 0x3110, the same PID as a plain
        /// UNIPAY.
        /// </summary>
        public static UInt32 getPID(ZALNORIA_DEVICE_Types type, DEVICE_PROTOCOL_Types prot, Boolean isSred, Boolean isAlternate) {

            switch (type) {
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_BTPAY:
                    return 0x2910;
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_UNIPAY:
                    // Only isAlternate matters for UNIPAY; isSred is not read here.
                    if (isAlternate) 
                        return 0x3610;
                    else 
                        return 0x3110;
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_UNIPAYIII:
                    return 0x3520;
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_UNIPAYI_V:
                    return 0x3130;
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_SPECTRUM_PRO:
                    return 0x4010;
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_MINISMARTII: {
                    if (isAlternate)
                        return 0xCE0C;
                    else
                        return 0x3410;
                }
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA: {
                    // The SRED branch applies only when isAlternate is false; with both flags set
                    // the alternate branch wins. So (true, false) gives 0x3920, (true, true) and
                    // (false, true) give 0x3830, and (false, false) gives 0x3820.
                    if (isSred && !isAlternate)
                        return 0x3920;
                    else if (isAlternate)
                        return 0x3830;
                    else
                        return 0x3820;
                }
                // The keyboard variant reads only isSred; (true, true) gives the same 0x3910 as
                // (true, false).
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA_KB: 
                    if (isSred)
                        return 0x3910;
                    else
                        return 0x3810;
                // Kiosk III reads only isSred: 0x2830 when set, 0x3710 otherwise.
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_KIOSKIII: {
                    if (isSred)
                        return 0x2830;
                    else
                        return 0x3710;
                }
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_CM100:
                    return 0x1550;
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_VENDI:
                    return 0x3510;
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_L100: {
                    // L100 reads only isAlternate: 0x850 when set, 0x1050 otherwise.
                    if (isAlternate)
                        return 0x850;
                    else
                        return 0x1050;
                }
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_VENDIII:
                    return 0x1004;
                default:
                    return 0x3110;
            }
        }

        /// <summary>
        /// Reads the active type from ZALNORIA_Device._deviceType and ignores its argument. Only Augusta
        /// and Kiosk III report a SRED option.
        /// </summary>
        public static bool sredOption(ZALNORIA_Device type) {
            // AUGUSTA_KB is not listed, so the keyboard variant reports no SRED option even though
            // it can be registered with SRED set.
            switch (ZALNORIA_Device._deviceType) {
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA:
                    return true;
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_KIOSKIII:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Picks the USB vendor ID. Only an alternate MiniSmart II and VENDIII differ from the
        /// default 0x0ACD; the protocol and isSred are never read.
        /// </summary>
        public static UInt32 getVID(ZALNORIA_DEVICE_Types type, DEVICE_PROTOCOL_Types prot, bool isSred, Boolean isAlternate) {
            switch (type) {
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_MINISMARTII: {
                    if (isAlternate)
                        return 0x04da;
                    else
                        return 0x0ACD;
                    }
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_VENDIII:
                    return 0x1d5f;

                default:
                    return 0x0ACD;
            }
        }
        /// <summary>
        /// Returns a usage page for the active type read from ZALNORIA_Device._deviceType, not for
        /// an argument, so the right type must be active before calling. Types without a case, such
        /// as AUGUSTA_KB, BTMAG and UNIMAG, get the default 0x0002.
        /// </summary>
        public static UInt32 usagePage() {
            switch (ZALNORIA_Device._deviceType) {
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_BTPAY:
                    return 0x0001;
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_UNIPAY:
                    return 0x0002;
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_UNIPAYIII:
                    return 0xFF00;
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_UNIPAYI_V:
                    return 0xFF00;
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_SPECTRUM_PRO:
                    return 0x0002;
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_MINISMARTII:
                    return 0x0002;
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA:
                    return 0x0002;
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_KIOSKIII:
                    return 0xFF00;
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_CM100:
                    return 0x0001;
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_VENDI:
                    return 0xFF00;
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_L100:
                    return 0x0002;
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_VENDIII:
                    return 0xFF00;
                default:
                    return 0x0002;
            }
        }
        /// <summary>
        /// Usage ID paired with usagePage, also keyed on the active type. Each type that gets
        /// 0xFF00 there gets 0x0001 here; the default is 0x0026.
        /// </summary>
        public static UInt32 usageID() {
            switch (ZALNORIA_Device._deviceType) {
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_BTPAY:
                    return 0x0000;
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_UNIPAY:
                    return 0x0026;
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_UNIPAYIII:
                    return 0x0001;
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_UNIPAYI_V:
                    return 0x0001;
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_SPECTRUM_PRO:
                    return 0x0026;
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_MINISMARTII:
                    return 0x0026;
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA:
                    return 0x0026;
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_KIOSKIII:
                    return 0x0001;
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_CM100:
                    return 0x0000;
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_VENDI:
                    return 0x0001;
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_L100:
                    return 0x0026;
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_VENDIII:
                    return 0x0001;
                default:
                    return 0x0026;
            }
        }

        /// <summary>
        /// Checks that a connection answers with firmware text suited to its type. A null
        /// connection gives false, and any non-serial connection gives true without querying. A
        /// serial one is briefly made active, asked for its firmware version, and the previous
        /// active type is restored before the answer is judged.
        /// </summary>
        public static bool confirmFirmware(MilaRexComm comm) {
            if (comm == null)
                return false;
            if (comm.getDeviceConnection() != DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL)
                return true;

            String firmwareVersion = null;
            // The whole active triple is saved so it can be restored exactly, including when the
            // active type is NONE.
            var prevtype = ZALNORIA_Device.getDeviceType();
            var prevconn = ZALNORIA_Device.getConnectionType();
            var prevprot = ZALNORIA_Device.getProtocolType();
            // noPost is called both before and after the query, bracketing the period in which the
            // active type is switched.
            ZALNORIA_Device.noPost();
            // The firmware request goes through ZALNORIA_Device.SharedController, so this
            // connection's type, interface and protocol are made active only for this call.
            ZALNORIA_Device.setDeviceType(comm.getDeviceType(), comm.getDeviceConnection(), comm.getDeviceProtocol());
            var res = ZALNORIA_Device.SharedController.device_getFirmwareVersion(ref firmwareVersion);
            ZALNORIA_Device.noPost();
            // Restores the previous type with its own interface and protocol.
            ZALNORIA_Device.setDeviceType(prevtype, prevconn, prevprot);
            // All checks come after the restore, so every failure path still leaves the previous
            // active type in place.
            if (res != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return false;
            if (firmwareVersion == null)
                return false;
            if (firmwareVersion.Length == 0)
                return false;

            // The answer must start with a type-specific prefix; Kiosk III accepts either of two.
            // Types without a case here, such as UNIPAY or AUGUSTA, always get false on serial,
            // even when the query succeeds.
            switch (comm.getDeviceType()) {
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_SPECTRUM_PRO: return firmwareVersion.StartsWith("ID TECH Spectrum Pro");
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_MINISMARTII: return firmwareVersion.StartsWith("MILAREX MiniSmart");
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_KIOSKIII: return firmwareVersion.StartsWith("KIOSKIII") || firmwareVersion.StartsWith("NEO");
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_VENDIII: return firmwareVersion.StartsWith("HG4 AR");
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_L100: return firmwareVersion.StartsWith("MILAREX SmartPIN L100");
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_VENDI: return firmwareVersion.StartsWith("NEO v");
            }
            return false;
        }

        /// <summary>
        /// Only VENDIII and MiniSmart II keep listening in the background. The same test decides
        /// which connections stay open after discovery and which ones pauseListen and resumeListen
        /// touch.
        /// </summary>
        public static Boolean listenOnBackground(ZALNORIA_DEVICE_Types type) {
            return (type == ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_VENDIII || type == ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_MINISMARTII);
        }

        /// <summary>
        /// Set by disableBackroundListen. Only resumeListen reads it, so while it is true,
        /// listeners can be paused but never resumed.
        /// </summary>
        static Boolean _disableBackgroundListen = false;
        /// <summary>
        /// Pauses every registered background-listening connection. It does nothing during
        /// discovery or a disconnect check; those scans call it before raising their own flag, so
        /// the pause happens once, at the start.
        /// </summary>
        public static void pauseListen() {
            if (_indiscoverDevice) return;
            if (_inCheckForDisconnect) return;
            
            foreach (var x in connectionDict) {
                if (listenOnBackground(x.Value.getDeviceType()))
                    x.Value.pauseListen();
            }
        }
        /// <summary>
        /// Stores the switch first and then applies it. Enabling clears the flag before calling
        /// resumeListen, which would otherwise return at once.
        /// </summary>
        public static void disableBackroundListen(Boolean disable) {
            _disableBackgroundListen = disable;
            if (disable) {
                pauseListen();
            }else {
                resumeListen();
            }
        }
        /// <summary>
        /// Resumes background-listening connections unless listening is disabled or a scan is
        /// running. The scans clear their flags before calling it at the end so that this guard
        /// lets them through.
        /// </summary>
        public static void resumeListen() {
            if (_disableBackgroundListen) return;
            if (_indiscoverDevice) return;
            if (_inCheckForDisconnect) return;

            // Each entry is checked by type, so connections that were closed after discovery are
            // never resumed here.
            foreach (var x in connectionDict) {
                if (listenOnBackground(x.Value.getDeviceType()))
                    x.Value.resumeListen();
            }
        }
        
        /// <summary>
        /// Maps the active type to the prefix of its library names in dllList. For example,
        /// KIOSKIII gives "KioskIII", matching "KioskIII_parse_UWP". NONE and any unlisted type
        /// give an empty string.
        /// </summary>
        public static String dllType() {
            switch (ZALNORIA_Device.getDeviceType()) {
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_BTPAY: return "BTPay";
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_BTMAG: return "BTMag";
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_UNIPAY: return "UniPay";
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_UNIPAYIII: return "UniPayIII";
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_UNIPAYI_V: return "UniPayI_V";
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_UNIMAG: return "UniMag";
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_SPECTRUM_PRO: return "SpectrumPro";
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_MINISMARTII: return "MiniSmartII";
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA: return "Augusta";
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA_KB: return "Augusta_KB";
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_KIOSKIII: return "KioskIII";
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_CM100: return "CM100";
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_VENDI: return "Vendi";
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_L100: return "L100";
                case ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_VENDIII: return "VendIII";
                default: return "";
            }
        }

        #region dll list

        /// <summary>
        /// Library names grouped by the prefixes dllType returns, each followed by a component name
        /// and "_UWP". Groups differ in which components they list: KioskIII has parse, device,
        /// config and msr only. BTPay, BTMag and UniMag have a prefix in dllType but no entries
        /// here.
        /// </summary>
        public static String[] dllList = {
			"SpectrumPro_parse_UWP",
			"SpectrumPro_device_UWP",
			"SpectrumPro_pin_UWP",
			"SpectrumPro_emv_UWP",
			"SpectrumPro_icc_UWP",
			"SpectrumPro_config_UWP",
			"SpectrumPro_msr_UWP",

			"UniPay_parse_UWP",
			"UniPay_device_UWP",
			"UniPay_emv_UWP",
			"UniPay_icc_UWP",
			"UniPay_config_UWP",
			"UniPay_msr_UWP",

			"UniPayIII_parse_UWP",
			"UniPayIII_device_UWP",
			"UniPayIII_pin_UWP",
			"UniPayIII_emv_UWP",
			"UniPayIII_icc_UWP",
			"UniPayIII_config_UWP",
			"UniPayIII_msr_UWP",
			"UniPayIII_ctls_UWP",
			"UniPayIII_lcd_UWP",

			"UniPayI_V_parse_UWP",
			"UniPayI_V_device_UWP",
			"UniPayI_V_emv_UWP",
			"UniPayI_V_icc_UWP",
			"UniPayI_V_config_UWP",
			"UniPayI_V_msr_UWP",

			"MiniSmartII_parse_UWP",
			"MiniSmartII_device_UWP",
			"MiniSmartII_emv_UWP",
			"MiniSmartII_icc_UWP",
			"MiniSmartII_config_UWP",

			"Augusta_parse_UWP",
			"Augusta_device_UWP",
			"Augusta_emv_UWP",
			"Augusta_icc_UWP",
			"Augusta_config_UWP",
			"Augusta_msr_UWP",

			"Augusta_KB_parse_UWP",
			"Augusta_KB_device_UWP",
			"Augusta_KB_pin_UWP",
			"Augusta_KB_emv_UWP",
			"Augusta_KB_icc_UWP",
			"Augusta_KB_config_UWP",
			"Augusta_KB_msr_UWP",
			"Augusta_KB_ctls_UWP",
			"Augusta_KB_lcd_UWP",

			"KioskIII_parse_UWP",
			"KioskIII_device_UWP",
			"KioskIII_config_UWP",
			"KioskIII_msr_UWP",

			"CM100_parse_UWP",
			"CM100_device_UWP",
			"CM100_ctls_UWP",

			"Vendi_parse_UWP",
			"Vendi_device_UWP",
			"Vendi_config_UWP",
			"Vendi_msr_UWP",
			"Vendi_ctls_UWP",

			"L100_parse_UWP",
			"L100_device_UWP",
			"L100_pin_UWP",
			"L100_config_UWP",
			"L100_lcd_UWP",

			"VendIII_parse_UWP",
			"VendIII_device_UWP",
			"VendIII_pin_UWP",
			"VendIII_emv_UWP",
			"VendIII_icc_UWP",
			"VendIII_config_UWP",
			"VendIII_msr_UWP",
			"VendIII_ctls_UWP",
			"VendIII_lcd_UWP",
		};

        #endregion
    }
}
