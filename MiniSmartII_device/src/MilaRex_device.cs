using GardaTia;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Windows.Security.Cryptography;
using Windows.Security.Cryptography.Core;
using Windows.Storage.Streams;

namespace MiniSmartII_device
{
    class MilaRex_device
    {
        private static string deviceType = "";
        private static byte[] firmwareFile = null;

        /// <summary>
        /// MILAREX implements PCI compliant computation of checkValue in a special encrypted
        /// Dll instead of in managed code -- this is now an unmanaged function that just calls
        /// the external computation and returns its value
        /// </summary>
        [DllImport("DecryptDLL.dll")]
        public static extern byte GetCheckValue_Sha2(byte[] checkValueData,
                                                     string m_sInitalMacKey,
                                                     string m_sKSNData,
                                                     byte[] m_sInputData);

        /// <summary>
        /// Finds a value in a flat JSON string by splitting on double quotes, not by parsing. For
        /// {"Result":"OK"} the pieces are "{", "Result", ":", "OK", "}", so the first piece after
        /// the tag that does not start with ':', ',' or a space is returned, here "OK". Returns
        /// null on a null or empty input or tag, or when the tag is never seen.
        /// </summary>
        private static string getJsonValue(string json, string tag)
        {
            if (json == null || json.Length == 0)
            {
                return (null);
            }
            if (tag == null || tag.Length == 0)
            {
                return (null);
            }

            string[] pieces = json.Split('"');
            Boolean tagSeen = false;

            foreach (string piece in pieces)
            {
                // Once the tag is seen, separator pieces like ":" or ", " are skipped, so the
                // value is the next quoted token even with the colon between them.
                if (tagSeen == true &&
                    !(piece.StartsWith(":")) && !(piece.StartsWith(",")) && !(piece.StartsWith(" ")))
                {
                    return (piece);
                }

                // The tag is matched as a case-insensitive prefix of a quoted piece, so tag
                // "Command" also matches a key such as "Command4"; the first matching key in the
                // text wins.
                if ((tagSeen == false) && (piece.ToUpper().StartsWith(tag.ToUpper())))
                {
                    tagSeen = true;
                }
            }

            return (null);
        }

        /// <summary>
        /// Hashes the UTF-8 bytes of the text with SHA-256 and returns 64 lowercase hex digits.
        /// </summary>
        public static string getHashSha256(string text)
        {
            //convstring to byte
            IBuffer textBuffer = CryptographicBuffer.ConvertStringToBinary(text, encoding: BinaryStringEncoding.Utf8);
            HashAlgorithmProvider sha256 = HashAlgorithmProvider.OpenAlgorithm(HashAlgorithmNames.Sha256);
            IBuffer hashBuffer = sha256.HashData(textBuffer);
            return CryptographicBuffer.EncodeToHexString(hashBuffer);
        }

        public static string DLL_Version()
        {
            Assembly asm = typeof(MilaRex_device).GetTypeInfo().Assembly;
            string assemblyName = asm.FullName.Split(',')[0];
            string version = asm.GetCustomAttribute<AssemblyFileVersionAttribute>().Version;

            return (assemblyName + ", Version " + version + "\r\n");
        }

        /// <summary>
        /// This API retrieves the bootloader version of the device.
        /// </summary>
        /// <param name="version">[Out] current bootloader version.</param>
        /// <returns></returns>
        public static RETURN_CODE device_getBootloaderVersion(ref string version)
        {
            Boolean encrypted = false;
            byte[] cmd = new byte[1];
            byte[] response = new byte[1];

            if (cmd.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            RETURN_CODE retCode = MilaRexComm.sendCommand(cmd, ref response, encrypted, 1500);
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retCode;
            }
            // Waits 2 seconds after the first command before reading the version.
            Common.pause(2000);
            return device_getFirmwareVersion(ref version);
        }

        /// <summary>
        /// This function gets the firmware version of the device.
        /// </summary>
        /// <param name="version">[Out] current firmware version.</param>
        /// <returns></returns>
        public static RETURN_CODE device_getFirmwareVersion(ref string version)
        {
            Boolean encrypted = true;
            byte[] cmd = new byte[1];
            byte[] response = new byte[1];

            cmd = Common.getByteArray("78" + "46" + "01");

            if (cmd.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            RETURN_CODE retCode = MilaRexComm.sendCommand(cmd, ref response, encrypted, 1500);
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retCode;
            }
            if (response[0] != 0x06 || response.Length < 2)
            {
                if ((response.Length == 3 || response.Length == 6) && response[0] == 0x15)
                {
                    // A 0x15 reply of 3 or 6 bytes holds a big-endian error code in bytes 1 and 2;
                    // for 0x15 0x36 0x69 the code is 0x3669.
                    return (RETURN_CODE)((response[1] << 8) + response[2]);
                }
                else if (response.Length == 2 && response[0] == 0x15)
                {
                    // A 2-byte 0x15 reply has only one error byte, which is added to 0xC00, the
                    // device status block of RETURN_CODE.
                    return (RETURN_CODE)(0x0C00 + response[1]);
                }
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }
            // Everything after the leading 0x06 is the version text as ASCII.
            byte[] payload = new byte[response.Length-1];
            for (int i = 0; i < response.Length-1; i++)
            {
                payload[i] = response[i + 1];
            }
            version = Encoding.ASCII.GetString(payload, 0, payload.Length);
  
            return retCode;
        }

        /// <summary>
        /// This function enables or disables the device from passing through the raw data.
        /// </summary>
        /// <param name="enablePassThrough">TRUE, enables pass through;
        /// FALSE, disables pass through. If an ID TECH reader is plugged into an iPhone USB and the sample application is running on the receiving device,
        /// this function can be called for the sample application to receive the raw data.</param>
        /// <returns></returns>
        public static RETURN_CODE device_enablePassThrough(Boolean enablePassThrough)
        {
            byte[] response = new byte[1];
            byte[] cmd = new byte[1];

            if (cmd.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            RETURN_CODE retCode = MilaRexComm.sendCommand(cmd, ref response, true);

            if (response.Length == 1 && response[0] == 0x00)
            {
                return RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;
            }
            else if (response[11] != 0x00)
            {
                return Common.getIDGError(response[9], response[11]);
            }

            return (retCode);
        }

        /// <summary>
        /// This function places a record into a user available memory slot of the device.
        /// </summary>
        /// <param name="index">storage spot or location (1-6).</param>
        /// <param name="enabled">The flag whether the record is enable or disable.  If the record is disable, this API also disables the function of StorePAN.</param> 
        /// <param name="merchantID">Merchant Transaction ID.</param>        
        /// <param name="merchantURL">Merchant webpage URL.</param>
        /// <returns></returns>
        public static RETURN_CODE device_setMerchantRecord(int index, Boolean enabled, String merchantID, String merchantURL)
        {
            byte[] response = new byte[1];
            byte[] cmd = new byte[1];

            // The slot index must be 1 to 6 and the merchant ID must be non-empty.
            if (index < 1 || index > 6)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (merchantID == null || merchantID.Length == 0)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            if (cmd.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            RETURN_CODE retCode = MilaRexComm.sendCommand(cmd, ref response, true);

            if (response.Length == 1 && response[0] == 0x00)
            {
                return RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;
            }
            else if (response[11] != 0x00)
            {
                return Common.getIDGError(response[9], response[11]);
            }
            return retCode;
        }

        /// <summary>
        /// This function retrieves a record from a user available memory slot of the device.
        /// </summary>
        /// <param name="index">storage spot or location (1-6).</param>        
        /// <param name="record">[Out] Byte array of merchant record. Format: 1 byte enabled flag + 1 byte merchant ID length (Length)+ Length byte merchant ID + 1 byte merchant URL length (Length) + Length byte merchant URL.</param>
        /// <returns></returns>
        public static RETURN_CODE device_getMerchantRecord(int index, ref byte[] record)
        {
            byte[] response = new byte[1];
            byte[] cmd = new byte[1];

            if (index < 1 || index > 6)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (cmd.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }

            RETURN_CODE retCode = MilaRexComm.sendCommand(cmd, ref response, true);

            if (response.Length == 1 && response[0] == 0x00)
            {
                return RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;
            }
            else if (response[11] != 0x00)
            {
                return Common.getIDGError(response[9], response[11]);
            }

            // Byte 13 of the reply gives the record length, and the record bytes start at offset
            // 14.
            record = new byte[response[13]];
            Array.Copy(response, 14, record, 0, record.Length);
            return retCode;
        }

        /// <summary>
        /// This function sets the device's burst mode on or off.
        /// </summary>
        /// <param name="mode">0 - device burst mode is set to off. 1 - device burst mode is set to on.</param>
        /// <returns></returns>
        public static RETURN_CODE device_setBurstMode(byte mode)
        {
            byte[] response = new byte[1];
            byte[] cmd = new byte[1];

            if (cmd.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }

            RETURN_CODE retCode = MilaRexComm.sendCommand(cmd, ref response, true);

            if (response.Length == 1 && response[0] == 0x00)
            {
                return RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;
            }
            else if (response[11] != 0x00)
            {
                return Common.getIDGError(response[9], response[11]);
            }

            // The device setting is changed first; only after it succeeds is the burst flag on the
            // current comm object changed to match.
            MilaRexComm comm = Profile.getComm(ZALNORIA_Device.getDeviceType(), ZALNORIA_Device.getConnectionType());
            if (comm != null)
            {
                // When auto polling is on and the burst flag really changes, listening is paused
                // around the change so the listening loop never runs with a half-changed mode.
                if (comm.burstMode == true && comm.autoPoll == true && mode == 0)
                {
                    Profile.pauseListen();
                    comm.burstMode = false;
                    Profile.resumeListen();
                    return retCode;
                }
                else if (comm.burstMode == false && comm.autoPoll == true && mode == 1)
                {
                    Profile.pauseListen();
                    comm.burstMode = true;
                    Profile.resumeListen();
                    return retCode;
                }
                else if (mode == 1)
                {
                    comm.burstMode = true;
                }
                else
                {
                    comm.burstMode = false;
                }
            }

            return retCode;
        }



        /// <summary>
        /// Set device's poll mode.
        /// </summary>
        /// <param name="mode">0 - device poll mode is set to off. 1 - device poll mode is set to on.</param>
        /// <returns></returns>
        public static RETURN_CODE device_setPollMode(byte mode)
        {
            byte[] response = new byte[1];
            byte[] cmd = new byte[1];

            if (cmd.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }

            RETURN_CODE retCode = MilaRexComm.sendCommand(cmd, ref response, true);

            if (response.Length == 1 && response[0] == 0x00)
            {
                return RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;
            }
            else if (response[11] != 0x00)
            {
                return Common.getIDGError(response[9], response[11]);
            }

            MilaRexComm comm = Profile.getComm(ZALNORIA_Device.getDeviceType(), ZALNORIA_Device.getConnectionType());
            if (comm != null)
            {
                // Mode 1 turns autoPoll off and mode 0 turns it on; the value is the reverse of
                // the flag.
                if (comm.burstMode == true && comm.autoPoll == true && mode == 1)
                {
                    // When burst mode is on and autoPoll really changes, listening is paused
                    // around the change so the listening loop sees a complete switch.
                    Profile.pauseListen();
                    comm.autoPoll = false;
                    Profile.resumeListen();
                    return retCode;
                }
                else if (comm.burstMode == true && comm.autoPoll == false && mode == 0)
                {
                    Profile.pauseListen();
                    comm.autoPoll = true;
                    Profile.resumeListen();
                    return retCode;
                }
                else if (mode == 0)
                {
                    comm.autoPoll = true;
                }
                else
                {
                    comm.autoPoll = false;
                }
            }

            return retCode;
        }

        /// <summary>
        /// This function makes the device's beeper sound for a specified amount of time. The time is expressed in tenths of seconds.
        /// </summary>
        /// <param name="time">For example, if you want to make the device's beeper sound for 2 seconds, enter a time of 20.</param>
        /// <returns></returns>
        public static RETURN_CODE device_sendBeep(int time)
        {
            byte[] response = new byte[1];
            byte[] cmd = new byte[1];

            if (cmd.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }

            // The timeout grows with the beep length: time is in tenths of a second, so time * 100
            // is milliseconds, plus a fixed 1000 ms. For time 20 the wait is 3000 ms.
            RETURN_CODE retCode = MilaRexComm.sendCommand(cmd, ref response, true, (time*100+1000));
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retCode;
            }

            if (response[0] != 0x06)
            {
                if ((response.Length == 3 || response.Length == 6) && response[0] == 0x15)    // sometimes device will response like this: 0x15 0x36 0x69
                {
                    return (RETURN_CODE)((response[1] << 8) + response[2]);
                }
                else if (response.Length == 2 && response[0] == 0x15)
                {
                    return (RETURN_CODE)(0x0C00 + response[1]);
                }
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }
            return retCode;
        }  

        /// <summary>
        /// This function retrieves a version string from the device.
        /// </summary>
        public static RETURN_CODE device_getVersion(byte version, ref string response)
        {
            byte[] reply = new byte[1];
            byte[] cmd = new byte[1];

            if (cmd.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }

            RETURN_CODE retCode = MilaRexComm.sendCommand(cmd, ref reply, true);
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retCode;
            }

            if (reply[0] != 0x06 || reply.Length < 2)
            {
                if ((reply.Length == 3 || reply.Length == 6) && reply[0] == 0x15)    // sometimes device will response like this: 0x15 0x36 0x69
                {
                    return (RETURN_CODE)((reply[1] << 8) + reply[2]);
                }
                else if (reply.Length == 2 && reply[0] == 0x15)
                {
                    return (RETURN_CODE)(0x0C00 + reply[1]);
                }
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }
            byte[] payload = new byte[reply.Length - 1];
            for (int i = 0; i < reply.Length - 1; i++)
            {
                payload[i] = reply[i + 1];
            }
            response = Encoding.ASCII.GetString(payload, 0, payload.Length);

            return retCode;
        }

        /// <summary>
        /// This function is only used for Spectrum and Lightspeed devices. This function changes the device MSR master key UID.
        /// </summary>
        /// <param name="UID">Up to 16 chars UID</param>
        /// <param name="keyType">key type to specify which encryption algorithm to use.
        /// DUKPT_KEY_TYPE = 0 ,KEY_TYPE_AES = 1, KEY_TYPE_2TDEA = 2 </param>
        /// <param name="info">[Out] record information for the InjectionStatus in the ConfigurationInfo.</param>
        /// <returns></returns>
        public static RETURN_CODE device_setUID(String UID, int keyType, ref SpectrumInfo info)
        {
            // The UID must be exactly 16 characters and keyType 0 to 2; other values are refused
            // before anything is sent.
            if (UID.Length != 16)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (keyType < 0 || keyType > 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            byte[] response = new byte[1];
            byte[] cmd = new byte[1];

            if (cmd.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            RETURN_CODE retCode = MilaRexComm.sendCommand(cmd, ref response, true);
            return retCode;
        }

        /// <summary>
        /// Runs on a background task started by device_updateFirmware. It reports progress through
        /// sendFirmwareUpdateCallback after each step and clears ZALNORIA_Device.firmwareUpdate on every
        /// exit path, so callers can poll that flag to know the update has ended.
        /// </summary>
        static void updateFirmware()
        {
            // Set before any device traffic so the rest of the app sees the update as running from
            // the first command on.
            ZALNORIA_Device.firmwareUpdate = true;
            byte[] response = new byte[1];
            byte[] cmd = new byte[1];

            // The first 256 bytes of the file are skipped and the rest is sent in 4096-byte
            // chunks. For a file of 256 + 10000 bytes this gives 2 full chunks and a last chunk of
            // 1808 bytes.
            int fullChunkCount = (firmwareFile.Length - 256) / 4096;
            int lastChunkLen = (firmwareFile.Length - 256) % 4096;

            byte[] progress = new byte[2];
            progress[0] = 0;
            // progress[1] holds the total chunk count given to the callback; in the example above
            // 2 full chunks plus the partial one make 3. Only the low byte is kept, so more than
            // 255 chunks wrap.
            progress[1] = (byte)(fullChunkCount & 0x00ff);
            if (lastChunkLen > 0)
            {
                progress[1]++;
            }

            byte[] chunk = new byte[256];

            RETURN_CODE retCode = MilaRexComm.sendCommand(cmd, ref response, true);
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                ZALNORIA_Device.sendFirmwareUpdateCallback(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA, progress, retCode);
                ZALNORIA_Device.firmwareUpdate = false;
                return;
            }
            if (response[0] != 0x06 || response.Length < 2)
            {
                if ((response.Length == 3 || response.Length == 6) && response[0] == 0x15)
                {
                    retCode = (RETURN_CODE)((response[1] << 8) + response[2]);
                }
                else
                {
                    retCode = RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
                }

                ZALNORIA_Device.sendFirmwareUpdateCallback(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA, progress, retCode);
                ZALNORIA_Device.firmwareUpdate = false;
                return;
            }
            ZALNORIA_Device.sendFirmwareUpdateCallback(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA, progress, RETURN_CODE.RETURN_CODE_BLOCK_TRANSFER_SUCCESS);
            // i counts chunks already sent; after the loop it equals fullChunkCount, so the partial
            // chunk below starts at offset 256 + fullChunkCount * 4096.
            int i = 0;
            chunk = new byte[4096];
            while (i < fullChunkCount)
            {
                // Every full chunk is exactly 4096 bytes, taken from offset 256 + i * 4096 before
                // i is moved on.
                Array.Copy(firmwareFile, 256 + i * 4096, chunk, 0, 4096);
                i++;
                // progress[0] holds the 1-based number of the chunk being sent, so a failure
                // callback tells which chunk failed.
                progress[0] = (byte)i;
                // The chunk number goes into the command as two hex digits, so it only fits for
                // numbers up to 255.
                cmd = Common.getByteArray(deviceType + "46" + "8104" + "10" + i.ToString("X2") + "0000" + "10" + Common.getHexStringFromBytes(chunk));
                retCode = MilaRexComm.sendCommand(cmd, ref response, true);
                // A communication error is retried up to three more times, four tries in all. Any
                // other error code ends the update at once.
                if (retCode == RETURN_CODE.RETURN_CODE_ERR_DISCONNECT)
                {
                    retCode = MilaRexComm.sendCommand(cmd, ref response, true);
                }
                if (retCode == RETURN_CODE.RETURN_CODE_ERR_DISCONNECT)
                {
                    retCode = MilaRexComm.sendCommand(cmd, ref response, true);
                }
                if (retCode == RETURN_CODE.RETURN_CODE_ERR_DISCONNECT)
                {
                    retCode = MilaRexComm.sendCommand(cmd, ref response, true);
                }
                if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    ZALNORIA_Device.sendFirmwareUpdateCallback(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA, progress, retCode);
                    ZALNORIA_Device.firmwareUpdate = false;
                    return;
                }
                // A reply is accepted only when it starts with 0x06 and has at least two bytes. A
                // 0x15 reply of 3 or 6 bytes carries its error code in bytes 1 and 2 as a
                // big-endian value.
                if (response[0] != 0x06 || response.Length < 2)
                {
                    if ((response.Length == 3 || response.Length == 6) && response[0] == 0x15)
                    {
                        retCode = (RETURN_CODE)((response[1] << 8) + response[2]);
                    }
                    else
                    {
                        retCode = RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
                    }

                    ZALNORIA_Device.sendFirmwareUpdateCallback(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA, progress, retCode);
                    ZALNORIA_Device.firmwareUpdate = false;
                    return;
                }
                // Sent after each accepted chunk so the callback can show the progress as
                // progress[0] of progress[1].
                ZALNORIA_Device.sendFirmwareUpdateCallback(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA, progress, RETURN_CODE.RETURN_CODE_BLOCK_TRANSFER_SUCCESS);
            }
            if (lastChunkLen > 0)
            {
                // The last chunk is shorter than 4096, so the length fields built into the command
                // for a full chunk have to be rewritten below.
                chunk = new byte[lastChunkLen];
                Array.Copy(firmwareFile, 256 + i * 4096, chunk, 0, lastChunkLen);
                i++;
                progress[0] = (byte)i;
                cmd = Common.getByteArray(deviceType + "46" + "8104" + "10" + i.ToString("X2") + "0000" + "10" + Common.getHexStringFromBytes(chunk));
                // Bytes 3 and 4 take the chunk length plus 4 in little-endian order. For a
                // 1808-byte chunk that is 1812 = 0x0714, stored as 0x14, 0x07.
                cmd[3] = (byte)((lastChunkLen + 4) & 0xff);
                cmd[4] = (byte)((lastChunkLen + 4) >> 8 & 0xff);
                // Bytes 7 and 8 take the chunk length itself, low byte first: 1808 = 0x0710 gives
                // 0x10, 0x07.
                cmd[7] = (byte)(lastChunkLen & 0xff);
                cmd[8] = (byte)(lastChunkLen >> 8 & 0xff);
                retCode = MilaRexComm.sendCommand(cmd, ref response, true);
                if (retCode == RETURN_CODE.RETURN_CODE_ERR_DISCONNECT)
                {
                    retCode = MilaRexComm.sendCommand(cmd, ref response, true);
                }
                if (retCode == RETURN_CODE.RETURN_CODE_ERR_DISCONNECT)
                {
                    retCode = MilaRexComm.sendCommand(cmd, ref response, true);
                }
                if (retCode == RETURN_CODE.RETURN_CODE_ERR_DISCONNECT)
                {
                    retCode = MilaRexComm.sendCommand(cmd, ref response, true);
                }
                if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    ZALNORIA_Device.sendFirmwareUpdateCallback(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA, progress, retCode);
                    ZALNORIA_Device.firmwareUpdate = false;
                    return;
                }
                if (response[0] != 0x06 || response.Length < 2)
                {
                    if ((response.Length == 3 || response.Length == 6) && response[0] == 0x15)
                    {
                        retCode = (RETURN_CODE)((response[1] << 8) + response[2]);
                    }
                    else
                    {
                        retCode = RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
                    }

                    ZALNORIA_Device.sendFirmwareUpdateCallback(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA, progress, retCode);
                    ZALNORIA_Device.firmwareUpdate = false;
                    return;
                }
                ZALNORIA_Device.sendFirmwareUpdateCallback(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA, progress, RETURN_CODE.RETURN_CODE_BLOCK_TRANSFER_SUCCESS);
            }
            // Reported before the final command so the callback knows all chunks are sent and the
            // device is now checking the image.
            ZALNORIA_Device.sendFirmwareUpdateCallback(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA, progress, RETURN_CODE.RETURN_CODE_APPLYING_FIRMWARE_UPDATE);
            cmd = Common.getByteArray(deviceType + "46" + "8200" + "00");
            // This final step is given 10 seconds to answer, longer than the default used for the
            // chunks.
            retCode = MilaRexComm.sendCommand(cmd, ref response, true, 10000);
            // Unlike the chunk steps, a failed send here is not returned early; the reply bytes
            // decide the code, and the final callback is always sent.
            if (response[0] != 0x06 || response.Length < 2)
            {
                if ((response.Length == 3 || response.Length == 6) && response[0] == 0x15)
                {
                    retCode = (RETURN_CODE)((response[1] << 8) + response[2]);
                }
                else
                {
                    retCode = RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
                }
            }
            ZALNORIA_Device.sendFirmwareUpdateCallback(ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA, progress, retCode);
            ZALNORIA_Device.firmwareUpdate = false;
        }

        /// <summary>
        ///  This API loads new firmware onto the device.
        /// </summary>
        /// <param name="firmwareData">Binary firmware file in byte array.</param>
        /// <param name="firmwareName">File Name.</param>
        /// <param name="encryptionType">Type of encryption used on the firmware file. 0="01", 1="02", 2="03". 0-No Encryption, 1-Obfuscate Only, 2-Obfuscate w/MAC Integrity </param>
        /// <param name="keyBlob">Key data for encrypting the firmware file.</param>
        /// <returns></returns>
        public static RETURN_CODE device_updateFirmware(byte[] firmwareData, String firmwareName, int encryptionType, byte[] keyBlob)
        {
            byte[] response = new byte[1];
            byte[] cmd = new byte[1];

            if (cmd.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }

            RETURN_CODE retCode = MilaRexComm.sendCommand(cmd, ref response, true);           
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retCode;
            }
            // The same reply rule as in the upload: 0x06 first with at least two bytes, or a 3 or
            // 6 byte 0x15 reply holding an error code in bytes 1 and 2.
            if (response[0] != 0x06 || response.Length < 2)
            {
                if ((response.Length == 3 || response.Length == 6) && response[0] == 0x15)
                {
                    return (RETURN_CODE)((response[1] << 8) + response[2]);
                }
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }


            // The caller's array is copied so the background upload reads a fixed image even if
            // the caller reuses its buffer. The copy is kept in a static field, so only one upload
            // should run at a time.
            firmwareFile = new byte[firmwareData.Length];
            Array.Copy(firmwareData, firmwareFile, firmwareFile.Length);

            // The upload runs on the default scheduler and this method returns as soon as the
            // device accepts the first command; the result of the upload comes only through the
            // firmware update callback.
            Task.Factory.StartNew(() => updateFirmware(),
                                  CancellationToken.None,
                                  TaskCreationOptions.None,
                                  TaskScheduler.Default);

            return retCode;
        }  


        /// <summary>
        /// This function retrieves the KSN (Key Serial Number) from a SchalowIII or Spectrum Pro device
        /// </summary>
        /// <param name="type">connection type between the device and the application (DUKPT_KEY_TYPE=0; KEY_TYPE_AES=1).</param>  
        /// <param name="KSN">[Out] ksn of the device.</param>
        /// <returns></returns>
        public static RETURN_CODE device_getSpectrumProKSN(int type, ref byte[] KSN)
        {
            byte[] response = new byte[1];
            byte[] cmd = new byte[1];

            if (cmd.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }

            RETURN_CODE retCode = MilaRexComm.sendCommand(cmd, ref response, true);
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retCode;
            }

            if (response[0] != 0x06 || response.Length < 2)
            {
                if ((response.Length == 3 || response.Length == 6) && response[0] == 0x15)
                {
                    return (RETURN_CODE)((response[1] << 8) + response[2]);
                }
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }


            // Byte 4 of the reply gives the KSN length and the KSN bytes start at offset 6. A
            // length of zero leaves KSN as an empty array.
            KSN = new byte[response[4]];
            if (KSN.Length > 0)
            {
                Array.Copy(response, 6, KSN, 0, KSN.Length);

                if (type == 5)
                {
                    // For type 5 the counter is made of the low 5 bits of KSN[7] with KSN[8] and
                    // KSN[9], a 21-bit value. For KSN[7..9] = 0x21, 0x00, 0x05 the counter is
                    // 0x010005.
                    int counter = ((KSN[9] | (KSN[8] << 8)) | ((KSN[7] & 0x1F) << 16));
                    // The top 3 bits of KSN[7] are kept and the low 5 bits are replaced by bits 16
                    // to 20 of the counter; bytes 8 and 9 take the lower 16 bits.
                    KSN[7] = (byte)(0xE0 & KSN[7]);
                    KSN[7] = (byte)(KSN[7] | ((counter >> 16) & 0xFF));
                    KSN[8] = (byte)((counter >> 8) & 0xFF);
                    KSN[9] = (byte)(counter & 0xFF);
                }
            }
            return retCode;
        }  


        /// <summary>
        /// This function retrieves the MAC based KSN (Key Serial Number) for Spectrum family of devices.
        /// </summary>
        /// <param name="type">connection type between the device and the application (DUKPT_KEY_TYPE=0; KEY_TYPE_AES=1).</param>
        /// <param name="slot">Key slot (1~50) in the ICC reader used to store or retrieve key from. This parameter is not required if connection type is DUKPT type.</param>        
        /// <param name="KSN">[Out] ksn of the device.</param>
        /// <returns></returns>
        public static RETURN_CODE device_getMAC_KSN(int type, int slot, ref byte[] KSN)
        {
            bool encrypted = true;
            byte[] response = new byte[1];
            byte[] cmd = new byte[1];

            if (cmd.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }

            RETURN_CODE retCode = MilaRexComm.sendCommand(cmd, ref response, encrypted);
            return retCode;
        }

        public static RETURN_CODE device_getDRS(ref byte[] codeDRS)
        {
            bool encrypted = true;
            byte[] response = new byte[1];
            byte[] cmd = new byte[1];

            if (cmd.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }

            RETURN_CODE retCode = MilaRexComm.sendCommand(cmd, ref response, encrypted);
            return retCode;
        }

        public static RETURN_CODE device_selfCheck()
        {
            byte[] response = new byte[1];
            byte[] cmd = new byte[1];

            if (cmd.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }

            RETURN_CODE retCode = MilaRexComm.sendCommand(cmd, ref response, true);
            return retCode;
        }

        public static RETURN_CODE device_verifyBackdoorKey()
        {
            byte[] response = new byte[1];
            byte[] cmd = new byte[1];

            if (cmd.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }

            RETURN_CODE retCode = MilaRexComm.sendCommand(cmd, ref response, true);
            return retCode;
        }

        public static RETURN_CODE device_getNonce(ref byte[] hostnonce, ref byte[] devicenonce)
        {
            // The host nonce is 16 random bytes from the platform crypto generator and is returned
            // to the caller even when the device call fails afterwards.
            CryptographicBuffer.CopyToByteArray(CryptographicBuffer.GenerateRandom(16), out hostnonce);
            
            byte[] response = new byte[1];
            byte[] cmd = new byte[1];

            if (cmd.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }

            RETURN_CODE retCode = MilaRexComm.sendCommand(cmd, ref response, true);
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retCode;
            }

            if (response[0] != 0x06 || response.Length < 2)
            {
                if ((response.Length == 3 || response.Length == 6) && response[0] == 0x15)
                {
                    return (RETURN_CODE)((response[1] << 8) + response[2]);
                }
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }

            // The device nonce is the 16 bytes at offset 8 of the reply, so the reply must be at
            // least 24 bytes long.
            devicenonce = new byte[16];
            Array.Copy(response, 8, devicenonce, 0, 16);
            return retCode;
        }

        /// <summary>
        /// Sends an empty POST and blocks on the result, so the calling thread waits for the whole
        /// round trip. Any HTTP or network error is raised as an exception to the caller.
        /// </summary>
        static string postURL(string url)
        {
            string baseUrl = Environment.GetEnvironmentVariable("MINISMARTII_RKI_URL");
            if (baseUrl != null) url = new Uri(new Uri(baseUrl), new Uri(url).PathAndQuery).AbsoluteUri;
            using HttpClient http = new HttpClient();
            HttpRequestMessage request = new HttpRequestMessage(new HttpMethod("POST"), url);

            using var response = http.SendAsync(request).Result;
            var body = response.Content.ReadAsStringAsync().Result;
            return (body);
        }

        /// <summary>
        /// Runs remote key injection as a fixed chain: authorize, then step1, step2 and step3 on
        /// the key service. Each service reply gives a command to send to the device, and the
        /// device's raw reply is sent on in the next request. The steps must stay in this order,
        /// since each one needs the reply to the one before.
        /// </summary>
        public static RETURN_CODE device_startRKI()
        {
            string response = null;
            byte[] dataResponse = null;
            RETURN_CODE retCode;

            retCode = ZALNORIA_Device.sharedController.config_getSerialNumber(ref response);
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }

            // The serial number and version are taken from MilaRexComm._lastResponse, the raw bytes
            // of the command just sent, as hex, not from the parsed strings returned by the calls.
            String serial = Common.getHexStringFromBytes(MilaRexComm._lastResponse);
            retCode = ZALNORIA_Device.sharedController.device_getFirmwareVersion(ref response);
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;
            }

            String version = Common.getHexStringFromBytes(MilaRexComm._lastResponse);
            String serviceResponse = postURL("https://rki.idtechproducts.com:8443/RKS_WebService/rest/rki/authorize/" + serial + "/" + version);

            // A reply whose Result starts with FAIL gives its error as a hex string under "Error
            // Code", which becomes the returned code. For "Error Code":"F0" the code is 0xF0.
            if (getJsonValue(serviceResponse, "Result").ToUpper().StartsWith("FAIL"))
            {
                return (RETURN_CODE)Convert.ToInt32(getJsonValue(serviceResponse, "Error Code"), 16);
            }

            // calcLRC false means the service command is sent with encryption off.
            retCode = device_sendDataCommand(getJsonValue(serviceResponse, "Command"), false, ref dataResponse);
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }

            // Read right after the device command, before any other call can overwrite the last
            // response.
            String response2 = Common.getHexStringFromBytes(MilaRexComm._lastResponse);
            
            serviceResponse = postURL("https://rki.idtechproducts.com:8443/RKS_WebService/rest/rki/step1/" + response2);

            if (getJsonValue(serviceResponse, "Result").ToUpper().StartsWith("FAIL"))
            {
                return (RETURN_CODE)Convert.ToInt32(getJsonValue(serviceResponse, "Error Code"), 16);
            }

            retCode = device_sendDataCommand(getJsonValue(serviceResponse, "Command4"), false, ref dataResponse);
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
                     
            String response4 = Common.getHexStringFromBytes(MilaRexComm._lastResponse);
            
            // step2 and step3 take the serial number again along with the device reply from the
            // step before.
            serviceResponse = postURL("https://rki.idtechproducts.com:8443/RKS_WebService/rest/rki/step2/" + serial + "/" + response4);

            if (getJsonValue(serviceResponse, "Result").ToUpper().StartsWith("FAIL"))
            {
                return (RETURN_CODE)Convert.ToInt32(getJsonValue(serviceResponse, "Error Code"), 16);
            }

            retCode = device_sendDataCommand(getJsonValue(serviceResponse, "Command5"), false, ref dataResponse);
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }

            String response5 = Common.getHexStringFromBytes(MilaRexComm._lastResponse);
            
            serviceResponse = postURL("https://rki.idtechproducts.com:8443/RKS_WebService/rest/rki/step3/" + serial + "/" + response5);

            if (getJsonValue(serviceResponse, "Result").ToUpper().StartsWith("FAIL"))
            {
                return (RETURN_CODE)Convert.ToInt32(getJsonValue(serviceResponse, "Error Code"), 16);
            }

            // Success is returned only after all three steps and the authorize request report no
            // failure.
            return (RETURN_CODE.RETURN_CODE_DO_SUCCESS);
        }
        /// <summary>
        /// This function returns the device's current card status. This will include whether or not a card is in the device.
        /// </summary>
        /// <param name="status">[Out] Returns a buffer of bit-flags representing the device's current card reader status.
        /// Bit 0-MSR is active on the device; Bit 1-A card is in the device; Bit 2-ICC card is in the device; 
        /// Bit 3-RF card is in the device; Bit 4-Manual entry is active; Bit 5-USB HID attached; Bit 6-BLE advertising;
        /// Bit 7-BLE connected; Bit 8-VeriShield secure card reader authenticator (VSCRA) is active. </param>
        /// <returns></returns>
        public static RETURN_CODE device_pollCardReader(ref byte[] status)
        {
            byte[] response = new byte[1];
            byte[] cmd = new byte[1];

            if (cmd.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            RETURN_CODE retCode = MilaRexComm.sendCommand(cmd, ref response, true);
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retCode;
            }

            // A card status reply needs at least 7 bytes; the 6 status bytes are taken from offset
            // 6, so shorter replies are treated as an error.
            if (response[0] != 0x06 || response.Length < 7)
            {
                if ((response.Length == 3 || response.Length == 6) && response[0] == 0x15)   // sometimes device will response like this: 0x15 0x36 0x69
                {
                    return (RETURN_CODE)((response[1] << 8) + response[2]);
                }
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }

            status = new byte[6];
            Array.Copy(response, 6, status, 0, 6);
            return retCode;
        }

        public static RETURN_CODE device_getBatteryVoltage(ref string voltage)
        {
            byte[] response = new byte[1];
            byte[] cmd = new byte[1];

            if (cmd.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            RETURN_CODE retCode = MilaRexComm.sendCommand(cmd, ref response, true);
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retCode;
            }


            if (response[0] != 0x06 || response.Length < 2)
            {
                if ((response.Length == 3 || response.Length == 6) && response[0] == 0x15)
                {
                    return (RETURN_CODE)((response[1] << 8) + response[2]);
                }
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }
            byte[]  payload = new byte[response.Length - 1];
            for (int i = 0; i < response.Length-1; i++)
            {
                payload[i] = response[i+1];
            }

            // The voltage is only returned when the reply carries exactly 4 data bytes after the
            // 0x06; any other length gives an empty string and still returns success.
            if (payload.Length == 4)
            {
                voltage = Encoding.UTF8.GetString(payload, 0, payload.Length);
            }
            else
            {
                voltage = "";
            }
            return retCode;
        }

        /// <summary>
        /// This function returns the date and time of the device from its internal clock.
        /// </summary>
        /// <param name="dateTime">[Out] Returns the date in year, month, day, hour, minute, second order.</param>
        /// <returns></returns>
        public static RETURN_CODE device_getDateTime(ref byte[] dateTime)
        {
            byte[] response = new byte[1];
            byte[] cmd = new byte[1];

            if (cmd.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            RETURN_CODE retCode = MilaRexComm.sendCommand(cmd, ref response, true);
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retCode;
            }

            if (response[0] != 0x06)
            {
                if ((response.Length == 3 || response.Length == 6) && response[0] == 0x15)  // sometimes device will response like this: 0x15 0x36 0x69
                {
                    return (RETURN_CODE)((response[1] << 8) + response[2]);
                }
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }


            // The six date and time bytes start at offset 5 of the reply, in year, month, day,
            // hour, minute, second order.
            dateTime = new byte[6];
            Array.Copy(response, 5, dateTime, 0, 6);
            return retCode;
        }

        /// <summary>
        /// This function sets the date and time of the device from its internal clock.
        /// </summary>
        /// <returns></returns>
        public static RETURN_CODE device_setDateTime()
        {
            byte[] response = new byte[1];
            byte[] cmd = new byte[1];

            // The local clock is formatted as yyyyMMddHHmmss and the first two digits are dropped,
            // leaving yyMMddHHmmss. For 2 March 2024 14:05:09 this gives "240302140509", six bytes
            // once read as hex.
            String currentTime = DateTime.Now.ToString("yyyyMMddHHmmss");
            currentTime = currentTime.Substring(2, 12);
            cmd = Common.getByteArray("785301500806" + currentTime + "00");
            if (cmd.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            RETURN_CODE retCode = MilaRexComm.sendCommand(cmd, ref response, true);
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retCode;
            }

            if (response[0] != 0x06)
            {
                if ((response.Length == 3 || response.Length == 6) && response[0] == 0x15)  // sometimes device will response like this: 0x15 0x36 0x69
                {
                    return (RETURN_CODE)((response[1] << 8) + response[2]);
                }
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }
            return retCode;
        }

        /// <summary>
        /// This function listens for the removal of an ICC card. It only applies when the device is passively polling. 
        /// If no ICC card is present, it will return immediately. 
        /// </summary>
        public static void device_listenForCardRemoval()
        {
            // _ledStatus acts as a small state value: 0 means no card wait, 1 means a card is
            // present and the light must start blinking, 2 means blinking is on and removal is
            // being watched.
            byte status = 0;

            //blinking light:
            if (ZALNORIA_Device._ledStatus == 0)
            {
                return;
            }
            // The short pause gives the device time to settle before the light is switched to
            // blinking.
            Common.pause(500);
            if (ZALNORIA_Device._ledStatus == 1)
            {
                ZALNORIA_Device.sharedController.device_controlLED_ICC((int)LED_CONTROL.LED_BLINKING, 500);
                ZALNORIA_Device._ledStatus = 2;
            }

            // Loops until a reader status of 0 ends it by setting _ledStatus back to 0. The beeper
            // sounds on every pass, about every 500 ms plus the beep time, so the user is prompted
            // until the card is taken out.
            while (ZALNORIA_Device._ledStatus == 2)
            {
                ZALNORIA_Device.SharedController.device_controlBeep(1, 4000, 500);

                ZALNORIA_Device.sharedController.icc_getICCReaderStatus(ref status);
                if (status == 0)
                {
                    ZALNORIA_Device.sharedController.device_controlLED_ICC((int)ICCSTATUS.ICC_NOT_PRESENT, 0);
                    ZALNORIA_Device._ledStatus = 0;
                }
                Common.pause(500);
            }
        }

        /// <summary>
        /// This function communicates with the device to determine if the device is responsive.
        /// </summary>
        /// <returns></returns>
        public static RETURN_CODE device_pingDevice()
        {
            byte[] response = new byte[1];
            byte[] cmd = new byte[1];

            if (cmd.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            RETURN_CODE retCode = MilaRexComm.sendCommand(cmd, ref response, true);
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retCode;
            }

            // A status byte of 0x00 or 0x63 at offset 11 counts as a live device; any other value
            // is reported as a command response error.
            if (response[11] == 0x00 || response[11] == 0x63)
            {
                retCode = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }
            else
            {
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }

            return retCode;
        }

        /// <summary>
        /// This function changes the status of the LED on the device.
        /// </summary>
        /// <param name="indexLED">[in] LED Index: 0x01-RED(BLE); 0x02-GREEN(BLE); 0x03-BLUE(Reader).</param>
        /// <param name="control">[in] LED action: 0x01-ON; 0x02-OFF(default).</param>
        /// <param name="intervalOn">[in] LED on when blinking.</param>
        /// <param name="intervalOff">[in] LED off when blinking.</param>
        /// <returns></returns>
        public static RETURN_CODE device_controlLED(byte indexLED, byte control, int intervalOn = 500, int intervalOff = 500)
        {
            byte[] response = new byte[1];
            byte[] cmd = new byte[] { indexLED, control };

            if (cmd.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            RETURN_CODE retCode;
            // While the comm object is listening for an EMV transaction, the command is put into
            // that flow with insertCommand instead of being sent directly, so it does not clash
            // with the running transaction.
            if (Profile.getComm(ZALNORIA_Device._deviceType, ZALNORIA_Device._connectionType).isListeningForEMV())
            {
                retCode = Profile.getComm(ZALNORIA_Device._deviceType, ZALNORIA_Device._connectionType).insertCommand(cmd, ref response, true);
            }
            else
            {
                retCode = MilaRexComm.sendCommand(cmd, ref response, true);
            }
            return retCode;
        }

        /// <summary>
        /// This function makes the device's beeper sound.
        /// </summary>
        /// <returns></returns>
        public static RETURN_CODE device_buzzer()
        {
            byte[] response = new byte[1];
            byte[] cmd = new byte[1];

            if (cmd.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            RETURN_CODE retCode = MilaRexComm.sendCommand(cmd, ref response, true);
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retCode;
            }

            if (response.Length == 1 && response[0] == 0x00)
            {
                return RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;
            }
            else if (response[11] != 0x00)
            {
                return Common.getIDGError(response[9], response[11]);
            }
            return retCode;
        }

        /// <summary>
        /// Control the LEDs and Beepr.
        /// </summary>
        /// <param name="values">
        /// <para>LED or Beeper Mode: Red(BLE), Green(BLE), blue, OnTime (ms): 50-25000, OffTime(50-25000ms).</para>
        /// <para>If indicated (List > 5): Frequency(Hz): 1000-20000, Interval(ms):50-25000.</para>
        ///</param>
        /// <returns></returns>
        public static RETURN_CODE device_controlUserInterface(byte[] values)
        {
            byte[] response = new byte[1];
            byte[] cmd = new byte[1];

            if (cmd.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }

            RETURN_CODE retCode = MilaRexComm.sendCommand(cmd, ref response, true, 2000);
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retCode;
            }
            // Byte 11 of the reply holds the status; any non-zero value is turned into an error
            // code together with byte 9.
            if (response[11] != 0x00)
            {
                return Common.getIDGError(response[9], response[11]);
            }

            return retCode;
        }

        /// <summary>
        /// This function sends a proprietary command to the device.
        /// </summary>
        /// <param name="command">[in] command copy from URA appendix.</param>
        /// <param name="subCommand">[in] sub command copy from URA appendix.</param>
        /// <param name="data">[in] data buffer.</param>
        /// <param name="response">[out] data response from device.</param>
        /// <returns></returns>
        public static RETURN_CODE device_sendVivoCommandP2(byte command, byte subCommand, byte[] data, ref byte[] response)
        {
            byte[] cmd = new byte[1];

            if (cmd.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }

            RETURN_CODE retCode = MilaRexComm.sendCommand(cmd, ref data, true /*encrypted*/);
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retCode;
            }
            if (data.Length == 1 && data[0] == 0x00)
            {
                return RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;
            }
            else if (data[11] != 0x00)
            {
                return Common.getIDGError(data[9], data[11]);
            }

            /* pull out appropriate buffer from data... */
            response = new byte[data.Length - 14];
            Array.Copy(data, 14, response, 0, response.Length);

            return (retCode);
        } 

        public static RETURN_CODE device_controlBeeperEnable(Boolean turnOn)
        {
            byte[] response = new byte[1];
            byte[] cmd = new byte[1];
            
            if (cmd.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            RETURN_CODE retCode = MilaRexComm.sendCommand(cmd, ref response, true);
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retCode;
            }

            if (response[0] != 0x06)
            {
                if ((response.Length == 3 || response.Length == 6) && response[0] == 0x15)    // sometimes device will response like this: 0x15 0x36 0x69
                {
                    return (RETURN_CODE)((response[1] << 8) + response[2]);
                }
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }

            return retCode;
        }

        public static RETURN_CODE device_controlBeep(int index, int frequency, int duration)
        {
            if (frequency < 1000 || frequency > 20000)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            // The duration must be 1 to 65525 and the frequency 1000 to 20000 Hz; values outside
            // are refused before anything is sent.
            if (duration < 1 || duration > 65525)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;            
            }

            byte[] response = new byte[1];
            byte[] cmd = new byte[1];

            if (cmd.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }

            RETURN_CODE retCode;
            // Same rule as for the LEDs: during EMV listening the beep goes through insertCommand
            // on the active comm object.
            if (Profile.getComm(ZALNORIA_Device._deviceType, ZALNORIA_Device._connectionType).isListeningForEMV())
            {
                retCode = Profile.getComm(ZALNORIA_Device._deviceType, ZALNORIA_Device._connectionType).insertCommand(cmd, ref response, true);
            }
            else
            {
                retCode = MilaRexComm.sendCommand(cmd, ref response, true);
            }

            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retCode;
            }
            if (response[0] != 0x06)
            {
                if ((response.Length == 3 || response.Length == 6) && response[0] == 0x15)    // sometimes device will response like this: 0x15 0x36 0x69
                {
                    return (RETURN_CODE)((response[1] << 8) + response[2]);
                }
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }

            return retCode;
        }

        /// <summary>
        /// This function changes the status of the LED on the device.
        /// </summary>
        /// <param name="controlMode">[in] check LED_STATUS definition.
        /// LED_IDLE = 0
        /// LED_WAVE = 1 
        /// LED_STEADY = 2 
        /// LED_BLINKING = 3 </param>
        /// <param name="interval">[in] blinking interval when controlmode is set to blinking led.</param>        
        /// <returns></returns>
        public static RETURN_CODE device_controlLED_ICC(int controlMode, int interval)
        {
            byte[] response = new byte[1];
            byte[] cmd = new byte[1];

            if (cmd.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }

            RETURN_CODE retCode;
            if (Profile.getComm(ZALNORIA_Device._deviceType, ZALNORIA_Device._connectionType).isListeningForEMV())
            {
                retCode = Profile.getComm(ZALNORIA_Device._deviceType, ZALNORIA_Device._connectionType).insertCommand(cmd, ref response, true);
            }
            else
            {
                retCode = MilaRexComm.sendCommand(cmd, ref response, true);
            }

            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retCode;
            }
            if (response[0] != 0x06)
            {
                if ((response.Length == 3 || response.Length == 6) && response[0] == 0x15)    // sometimes device will response like this: 0x15 0x36 0x69
                {
                    return (RETURN_CODE)((response[1] << 8) + response[2]);
                }
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }
            return retCode;
        }

        /// <summary>
        /// This function returns the status of the built in encryption keys.
        /// </summary>
        /// <param name="status"> [Out] Returns the key's status. The SDK will automatically return the status of each key type currently present in the device.
        /// Status_Key_1 - Key encryption key status. 
        /// Status_Key_2 - Key value key status.
        /// Status_Key_3 - Key mac key status.
        /// Status_Key_4 - Key data for Card Data key status.
        /// Status_Key_5 - Key mac for Card Data key status.
        ///Definition:
        ///Value Meaning:  
        /// 0x00 - Indicates that the key is not loaded in the device.
        /// 0x01 - Indicates that the key is already loaded in the device.
        /// 0x02 - Indicates that the key has been corrupted in the device, and the key needs to be reloaded again.
        /// 0xFF - Indicates that the key is not defined in the running firmware
        ///</param>
        /// <returns></returns>
        public static RETURN_CODE device_getKeyStatus(ref byte[] status)
        {
            byte[] response = new byte[1];
            byte[] cmd = new byte[1];

            if (cmd.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }

            RETURN_CODE retCode = MilaRexComm.sendCommand(cmd, ref response, true);
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retCode;
            }

            if (response[0] != 0x06)
            {
                if ((response.Length == 3 || response.Length == 6) && response[0] == 0x15)    // sometimes device will response like this: 0x15 0x36 0x69
                {
                    return (RETURN_CODE)((response[1] << 8) + response[2]);
                }
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }


            status = new byte[6];
            Array.Copy(response, 1, status, 0, 6);

            // Byte 3 of the status tells whether the key used for checking data is loaded (1); the
            // shared flag ZALNORIA_Device.isCheckDataKeyExist is updated from it on every call.
            if (status[3] == 1)
            {
                ZALNORIA_Device.isCheckDataKeyExist = true;
            }
            else
            {
                ZALNORIA_Device.isCheckDataKeyExist = false;
            }

            return retCode;
        }

        public static RETURN_CODE device_getKeyStatus_new(ref byte[] status)
        {
            byte[] response = new byte[1];
            byte[] cmd = new byte[1];

            if (cmd.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }

            RETURN_CODE retCode = MilaRexComm.sendCommand(cmd, ref response, true);
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retCode;
            }

            if (response[0] != 0x06)
            {
                if ((response.Length == 3 || response.Length == 6) && response[0] == 0x15)    // sometimes device will response like this: 0x15 0x36 0x69
                {
                    return (RETURN_CODE)((response[1] << 8) + response[2]);
                }
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }

            status = new byte[response.Length-1];
            Array.Copy(response, 1, status, 0, response.Length - 1);           
            // The key count is a little-endian 16-bit value in the first two status bytes; for
            // 0x03, 0x00 the count is 3.
            short keyCount =  status[1];
            keyCount = (short)(((keyCount << 8) & 0xFF00) | (status[0]));

            for (int i = 0; i < keyCount; i++)
            {
                // Each key entry is 4 bytes from offset 2: a type byte, a little-endian 16-bit
                // index and a status byte. Only type 0x05 with index 0x0010 updates the check-data
                // key flag, and the last such entry wins.
                if (status[2 + i * 4] == 0x05 && ((short)(((status[2 + i * 4 + 2] << 8) & 0xFF00) | (status[2 + i * 4 + 1])) == 0x10))
                {
                    if (status[2 + i * 4 + 3] == 1)
                    {
                        ZALNORIA_Device.isCheckDataKeyExist = true;
                    }
                    else
                    {
                        ZALNORIA_Device.isCheckDataKeyExist = false;
                    }
                }
            }
            return retCode;
        }

        /// <summary>
        /// This function allows the application to remotely put the device into STOP mode. 
        /// </summary>
        /// <returns></returns>
        public static RETURN_CODE device_enterStopMode()
        {
            byte[] response = new byte[1];
            byte[] cmd = new byte[1];

            if (cmd.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            RETURN_CODE retCode = MilaRexComm.sendCommand(cmd, ref response, true);
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retCode;
            }

            if (response[0] != 0x06)
            {
                if ((response.Length == 3 || response.Length == 6) && response[0] == 0x15)    // sometimes device will response like this: 0x15 0x36 0x69
                {
                    return (RETURN_CODE)((response[1] << 8) + response[2]);
                }
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }
            return retCode;
        }

        /// <summary>
        /// This function is only used for Spectrum and Lightspeed  devices. This command sets the device sleep time.
        /// </summary>
        /// <param name="time">Receiver sleep-mode time, unit is second.</param>
        /// <returns></returns>
        public static RETURN_CODE device_setSleepModeTime(int time)
        {
            byte[] response = new byte[1];
            byte[] cmd = new byte[1];

            if (cmd.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            RETURN_CODE retCode = MilaRexComm.sendCommand(cmd, ref response, true);
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retCode;
            }

            if (response[0] != 0x06)
            {
                if ((response.Length == 3 || response.Length == 6) && response[0] == 0x15)    // sometimes device will response like this: 0x15 0x36 0x69
                {
                    return (RETURN_CODE)((response[1] << 8) + response[2]);
                }
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }
            return retCode;
        }

        /// <summary>
        /// This function resets the device.
        /// </summary>
        /// <returns></returns>
        public static RETURN_CODE device_rebootDevice()
        {
            byte[] response = new byte[1];
            byte[] cmd = new byte[1];

            cmd = Common.getByteArray("78" + "4649");
            if (cmd.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            RETURN_CODE retCode = MilaRexComm.sendCommand(cmd, ref response, true);
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retCode;
            }

            if (response[0] != 0x06)
            {
                if ((response.Length == 3 || response.Length == 6) && response[0] == 0x15)      // sometimes device will response like this: 0x15 0x36 0x69
                {
                    return (RETURN_CODE)((response[1] << 8) + response[2]);
                }
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }
            return retCode;
        } 

        /// <summary>
        /// This is a generic function that allows the developer to send a command to the device.
        /// </summary>
        /// <param name="cmd">Input data to device.</param>
        /// <param name="calcLRC">To calculate the LRC or not.</param>
        /// <param name="response">Response from device.</param>
        /// <returns></returns>
        public static RETURN_CODE device_sendDataCommand(string cmd, Boolean calcLRC, ref byte[] response)
        {
            byte[] reply = new byte[1];
            byte[] cmdBytes = new byte[1];
            // In this method calcLRC alone decides whether the command is sent encrypted.
            Boolean encrypted = calcLRC;

            // A null or empty command string is refused before any device traffic.
            if (cmd == null || cmd.Length == 0)
            {
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }
            cmdBytes = Common.getByteArray(cmd);
            if (cmdBytes.Length < 1)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }

            RETURN_CODE retCode = MilaRexComm.sendCommand(cmdBytes, ref reply, encrypted);
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retCode;
            }

            if (reply[0] != 0x06)
            {

                if ((reply.Length == 3 || reply.Length == 6) && reply[0] == 0x15)
                {
                    return (RETURN_CODE)((reply[1] << 8) + reply[2]);
                }
                else if (reply.Length == 2 && reply[0] == 0x15)
                {
                    /* special case -- just an ACK NAK -- potentially gather info... */
                    return (RETURN_CODE)(0x0C00 + reply[1]);
                }
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }

            // The caller gets the full raw reply, including the leading 0x06.
            response = reply;
            return retCode;
        }

        /// <summary>
        /// This is a generic function that allows the developer to send a MAC data command to the device.
        /// </summary>
        /// <param name="taskID"></param>
        /// <param name="functionID"></param>
        /// <param name="data"></param>
        /// <param name="macData"></param>
        /// <param name="response"></param>
        /// <returns></returns>
        public static RETURN_CODE device_sendMacDataCommand(byte taskID, byte[] functionID, byte[] data, Boolean macData, ref byte[] response)
        {
            byte[] reply = new byte[1];
            byte[] cmd1 = new byte[1];
            // The command is built as taskID, 0x46, then the function ID bytes.
            byte[] cmd = new byte[2 + functionID.Length];
            cmd[0] = taskID;
            cmd[1] = 0x46;
            Array.Copy(functionID, 0, cmd, 2, functionID.Length);

            Boolean encrypted = true;

            if (cmd1.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }

            RETURN_CODE retCode = MilaRexComm.sendCommand(cmd1, ref reply, encrypted);
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retCode;
            }

            if (reply[0] != 0x06)
            {

                if ((reply.Length == 3 || reply.Length == 6) && reply[0] == 0x15)
                {
                    return (RETURN_CODE)((reply[1] << 8) + reply[2]);
                }
                else if (reply.Length == 2 && reply[0] == 0x15)
                {
                    /* special case -- just an ACK NAK -- potentially gather info... */
                    return (RETURN_CODE)(0x0C00 + reply[1]);
                }
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }

            response = reply;
            return retCode;
        }
    }
}
