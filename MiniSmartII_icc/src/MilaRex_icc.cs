/*
 * Drives the contact chip reader through fixed hex commands: power on and off, APDU exchange, and
 * reading or setting reader status, reading characteristics, DUKPT key format and type, and the
 * KSN. Every public call builds a command string and goes through send, which maps an ACK to its
 * payload and a NAK to a numeric RETURN_CODE. readByte narrows the payload to its first byte.
 * Output parameters are written only on success, so callers must check the return code before
 * using them.
 */
using GardaTia;
using System;
using System.Reflection;
using System.Text;

namespace MiniSmartII_icc
{
    class MilaRex_icc
    {
        /// <summary>
        /// Same result shape as the other DLL_Version methods: the assembly's simple name, its file
        /// version and a trailing CRLF.
        /// </summary>
        public static string DLL_Version()
        {
            Assembly asm = typeof(MilaRex_icc).GetTypeInfo().Assembly;
            string assemblyName = asm.FullName.Split(',')[0];
            string version = asm.GetCustomAttribute<AssemblyFileVersionAttribute>().Version;

            return (assemblyName + ", Version " + version + "\r\n");
        }

        /// <summary>
        /// Sends an NGA command; on ACK (06 + payload) gives the payload, on NAK (15 hi lo) the code (hi<<8)+lo.
        /// ICC commands: 72 46 01 power on, 72 46 02 power off, 72 46 03 + APDU exchange;
        /// 72 52 xx reads and 72 53 xx sets: 02 reader status, 03 reading characteristics, 04 key format, 05 key type, 06 KSN.
        /// </summary>
        private static RETURN_CODE send(string cmd, ref byte[] payload, int timeout = 1500)
        {
            byte[] response = new byte[1];
            RETURN_CODE retCode = MilaRexComm.sendCommand(Common.getByteArray(cmd), ref response, true, timeout);
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retCode;
            }
            // Unlike readText in the config class, a lone ACK byte passes this check, so commands
            // that return no data still succeed.
            if (response.Length < 1 || response[0] != 0x06)
            {
                if ((response.Length == 3 || response.Length == 6) && response[0] == 0x15)
                {
                    return (RETURN_CODE)((response[1] << 8) + response[2]);
                }
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }
            payload = Common.subBytes(response, 1, response.Length - 1);
            return retCode;
        }

        /// <summary>
        /// Keeps only the first payload byte. A successful reply with an empty payload becomes
        /// RETURN_CODE_ERR_CMD_RESPONSE, and value is left untouched.
        /// </summary>
        private static RETURN_CODE readByte(string cmd, ref byte value)
        {
            byte[] data = null;
            RETURN_CODE retCode = send(cmd, ref data);
            if (retCode == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                if (data.Length < 1)
                {
                    return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
                }
                value = data[0];
            }
            return retCode;
        }

        public static RETURN_CODE icc_powerOnICC(ref byte[] ATR)
        {
            // Powering on waits up to 3000 instead of the default 1500. The ATR is whatever
            // payload follows the ACK.
            return send("724601", ref ATR, 3000);
        }

        public static RETURN_CODE icc_powerOffICC()
        {
            byte[] data = null;
            return send("724602", ref data);
        }

        /// <summary>
        /// This function gets the ICC reader status.
        /// </summary>
        /// <param name="status">[Out] Bit 0: ICC powered; bit 1: card seated.</param>
        public static RETURN_CODE icc_getICCReaderStatus(ref byte status)
        {
            return readByte("725202", ref status);
        }

        /// <summary>
        /// This function sends a command APDU to the ICC.
        /// </summary>
        /// <param name="c_APDU">The command APDU as hex text.</param>
        /// <param name="reData">[Out] The card's response APDU (data + SW1 SW2).</param>
        public static RETURN_CODE icc_exchangeAPDU(string c_APDU, ref byte[] reData)
        {
            // The APDU must be at least 8 hex characters, i.e. four bytes. It is appended to the
            // command as given, so it has to be hex text already.
            if (c_APDU == null || c_APDU.Length < 8)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            return send("724603" + c_APDU, ref reData, 5000);
        }

        public static RETURN_CODE icc_getAPDU_KSN(ref byte[] ksn)
        {
            return send("725206", ref ksn);
        }

        public static RETURN_CODE icc_getReadingCharacteristics(ref string mode)
        {
            byte[] data = null;
            RETURN_CODE retCode = send("725203", ref data);
            if (retCode == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                mode = Encoding.ASCII.GetString(data);
            }
            return retCode;
        }

        public static RETURN_CODE icc_setReadingCharacteristics(int mode)
        {
            byte[] data = null;
            // The mode is sent as its decimal digits in ASCII, hex-encoded: 3 becomes "33" and 12
            // becomes "3132".
            return send("725303" + Common.getHexStringFromBytes(Encoding.ASCII.GetBytes(mode.ToString())), ref data);
        }

        public static RETURN_CODE icc_getKeyFormatForICCDUKPT(ref byte format)
        {
            return readByte("725204", ref format);
        }

        public static RETURN_CODE icc_setKeyFormatForICCDUKPT(byte encryption)
        {
            byte[] data = null;
            // X2 gives two uppercase hex digits, so 1 is sent as "01" and 255 as "FF".
            return send("725304" + encryption.ToString("X2"), ref data);
        }

        public static RETURN_CODE icc_getKeyTypeForICCDUKPT(ref byte type)
        {
            return readByte("725205", ref type);
        }

        public static RETURN_CODE icc_setKeyTypeForICCDUKPT(byte encryption)
        {
            byte[] data = null;
            return send("725305" + encryption.ToString("X2"), ref data);
        }
    }
}
