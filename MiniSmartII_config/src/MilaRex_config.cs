/*
 * Reads the reader's model number and serial number as ASCII text, and reports the assembly's name
 * and file version. Both getters pass a fixed hex command to readText. readText sends it through
 * MilaRexComm.sendCommand with a timeout of 1500 and maps the reply to a RETURN_CODE. The text is
 * written only on success.
 */
using GardaTia;
using System;
using System.Reflection;
using System.Text;

namespace MiniSmartII_config
{
    class MilaRex_config
    {
        /// <summary>
        /// Builds "name, Version x" plus CRLF, where name is the part of the assembly's full name
        /// before the first comma; the assembly must carry an AssemblyFileVersionAttribute.
        /// </summary>
        public static string DLL_Version()
        {
            Assembly asm = typeof(MilaRex_config).GetTypeInfo().Assembly;
            string assemblyName = asm.FullName.Split(',')[0];
            string version = asm.GetCustomAttribute<AssemblyFileVersionAttribute>().Version;

            return (assemblyName + ", Version " + version + "\r\n");
        }

        /// <summary>
        /// Sends an NGA read (78 52 01 model, 78 52 02 serial number) and gives the ASCII text after the ACK (06); a NAK
        /// (15 hi lo) gives the code (hi<<8)+lo. MilaRexComm._lastResponse keeps the raw reply (device_startRKI uses it).
        /// </summary>
        private static RETURN_CODE readText(string cmd, ref string text)
        {
            byte[] response = new byte[1];
            RETURN_CODE retCode = MilaRexComm.sendCommand(Common.getByteArray(cmd), ref response, true, 1500);
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retCode;
            }
            // An ACK with no text after it counts as a malformed reply, so a successful call
            // always yields at least one character.
            if (response.Length < 2 || response[0] != 0x06)
            {
                if ((response.Length == 3 || response.Length == 6) && response[0] == 0x15)
                {
                    return (RETURN_CODE)((response[1] << 8) + response[2]);
                }
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }
            text = Encoding.ASCII.GetString(response, 1, response.Length - 1);
            return retCode;
        }

        public static RETURN_CODE config_getModelNumber(ref string mNumber)
        {
            return readText("785201", ref mNumber);
        }

        public static RETURN_CODE config_getSerialNumber(ref string sNumber)
        {
            return readText("785202", ref sNumber);
        }
    }
}
