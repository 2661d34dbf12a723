using GardaTia;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace MiniSmartII_emv
{
    partial class MilaRex_emv
    {
        public static string DLL_Version()
        {
            Assembly asm = typeof(MilaRex_emv).GetTypeInfo().Assembly;
            string assemblyName = asm.FullName.Split(',')[0];
            string version = asm.GetCustomAttribute<AssemblyFileVersionAttribute>().Version;

            return (assemblyName + ", Version " + version + "\r\n");
        }

        /// <summary>
        /// Sends an NGA command; on ACK (06 + payload) gives the payload, on NAK (15 hi lo) the code (hi<<8)+lo.
        /// EMV configuration commands: 65 53 xx set, 65 52 xx read, 65 44 xx remove; xx: 01 terminal data, 02 AID
        /// (AID length + AID [+ TLV]), 03 CAPK (RID + index [+ key]), 04 CRL entries (RID 5, index 1, serial 3);
        /// 12 / 13 / 14 all AIDs / CAPKs / CRL entries; 21 kernel version, 22 kernel check value, 23 configuration check value.
        /// </summary>
        private static RETURN_CODE send(string cmd, ref byte[] payload, int timeout = 2000)
        {
            byte[] response = new byte[1];
            RETURN_CODE retCode = MilaRexComm.sendCommand(Common.getByteArray(cmd), ref response, true, timeout);
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retCode;
            }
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

        private static RETURN_CODE send(string cmd)
        {
            byte[] data = null;
            return send(cmd, ref data);
        }

        private static RETURN_CODE readText(string cmd, ref string text)
        {
            byte[] data = null;
            RETURN_CODE retCode = send(cmd, ref data);
            if (retCode == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                text = Encoding.ASCII.GetString(data);
            }
            return retCode;
        }

        /// <summary>
        /// AID length (1 byte) + AID, as hex.
        /// </summary>
        private static string aidHex(byte[] AID)
        {
            return ((byte)(AID == null ? 0 : AID.Length)).ToString("X2") + Common.getHexStringFromBytes(AID);
        }

        public static RETURN_CODE emv_setTerminalData(byte[] tlv)
        {
            return send("655301" + Common.getHexStringFromBytes(tlv));
        }

        public static RETURN_CODE emv_retrieveTerminalData(ref byte[] tlv)
        {
            return send("655201", ref tlv);
        }

        public static RETURN_CODE emv_removeTerminalData()
        {
            return send("654401");
        }

        public static RETURN_CODE emv_setApplicationData(byte[] name, byte[] tlv)
        {
            return send("655302" + aidHex(name) + Common.getHexStringFromBytes(tlv));
        }

        public static RETURN_CODE emv_retrieveApplicationData(byte[] AID, ref byte[] tlv)
        {
            return send("655202" + aidHex(AID), ref tlv);
        }

        public static RETURN_CODE emv_removeApplicationData(byte[] AID)
        {
            return send("654402" + aidHex(AID));
        }

        public static RETURN_CODE emv_removeAllApplicationData()
        {
            return send("654412");
        }

        /// <summary>
        /// The reply lists AID length + AID for each AID held.
        /// </summary>
        public static RETURN_CODE emv_retrieveAIDList(ref byte[][] response)
        {
            byte[] data = null;
            RETURN_CODE retCode = send("655212", ref data);
            if (retCode == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                List<byte[]> aids = new List<byte[]>();
                for (int i = 0; i < data.Length && i + 1 + data[i] <= data.Length; i += 1 + data[i])
                {
                    aids.Add(Common.subBytes(data, i + 1, data[i]));
                }
                response = aids.ToArray();
            }
            return retCode;
        }

        /// <summary>
        /// This function sets a CA public key.
        /// </summary>
        /// <param name="key">RID 5, index 1, hash algorithm 1, RSA algorithm 1, SHA-1 20, exponent 4 (big-endian),
        /// modulus length 2 (little-endian), modulus.</param>
        public static RETURN_CODE emv_setCAPK(byte[] key)
        {
            byte[] data = null;
            return send("655303" + Common.getHexStringFromBytes(key), ref data, 3000);
        }

        /// <summary>
        /// This function retrieves a CA public key.
        /// </summary>
        /// <param name="capk">RID 5 + index 1.</param>
        /// <param name="key">[Out] The whole key in emv_setCAPK's layout.</param>
        public static RETURN_CODE emv_retrieveCAPK(byte[] capk, ref byte[] key)
        {
            return send("655203" + Common.getHexStringFromBytes(capk), ref key);
        }

        /// <summary>
        /// This function retrieves the list of CA public keys.
        /// </summary>
        /// <param name="keys">[Out] RID 5 + index 1 for each key held, empty when none.</param>
        public static RETURN_CODE emv_retrieveCAPKList(ref byte[] keys)
        {
            return send("655213", ref keys);
        }

        public static RETURN_CODE emv_removeCAPK(byte[] capk)
        {
            return send("654403" + Common.getHexStringFromBytes(capk));
        }

        public static RETURN_CODE emv_removeAllCAPK()
        {
            return send("654413");
        }

        /// <summary>
        /// This function sets certificate revocation list entries.
        /// </summary>
        /// <param name="list">Entries of RID 5, CA key index 1, certificate serial number 3.</param>
        public static RETURN_CODE emv_setCRL(byte[] list)
        {
            return send("655304" + Common.getHexStringFromBytes(list));
        }

        public static RETURN_CODE emv_retrieveCRLList(ref byte[] list)
        {
            return send("655214", ref list);
        }

        public static RETURN_CODE emv_removeCRL(byte[] crlList)
        {
            return send("654404" + Common.getHexStringFromBytes(crlList));
        }

        public static RETURN_CODE emv_removeAllCRL()
        {
            return send("654414");
        }

        public static RETURN_CODE emv_getEMVKernelVersion(ref string response)
        {
            return readText("655221", ref response);
        }

        public static RETURN_CODE emv_getEMVKernelCheckValue(ref string response)
        {
            return readText("655222", ref response);
        }

        public static RETURN_CODE emv_getEMVConfigurationCheckValue(ref string response)
        {
            return readText("655223", ref response);
        }
    }
}
