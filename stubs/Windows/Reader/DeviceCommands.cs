// Plain stand-in for the MiniSmart II card reader, for running the SDK without hardware: the device commands
// (firmware version, reboot, date/time, firmware blocks). Each [Command("hex prefix")] method gets the whole command
// data and returns the reply data: Ack(payload) or Nak(code). More commands go in further partial files the same way.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace StandIn
{
    public static partial class MiniSmartIIReader
    {
        internal const ushort UnknownCommand = 0x9031, WrongParameter = 0x9032, FirmwareDownloadFailed = 0x9056;
        private static readonly Dictionary<byte, byte[]> firmwareBlocks = new Dictionary<byte, byte[]>();
        private static TimeSpan clockOffset = TimeSpan.Zero;

        /// <summary>The reader's clock, as last set by the host.</summary>
        internal static DateTime Now { get { return DateTime.Now + clockOffset; } }

        [Command("784601")]
        private static byte[] FirmwareVersion(byte[] command)
        {
            return Ack(Encoding.ASCII.GetBytes(Setting("firmware")));
        }

        [Command("784649")]
        private static byte[] Reboot(byte[] command)
        {
            lock (firmwareBlocks) firmwareBlocks.Clear();
            return Ack();
        }

        /// <summary>78 53 01 50 08 06 yyMMddHHmmss (BCD) 00.</summary>
        [Command("785301500806")]
        private static byte[] SetDateTime(byte[] command)
        {
            DateTime time;
            if (command.Length != 13 || !DateTime.TryParseExact(BitConverter.ToString(command, 6, 6).Replace("-", ""), "yyMMddHHmmss",
                CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
                return Nak(WrongParameter);
            clockOffset = time - DateTime.Now;
            return Ack();
        }

        /// <summary>78 46 81 | length-4 (2, LE) | block number | 00 | block length (2, LE) | block.</summary>
        [Command("784681")]
        private static byte[] FirmwareBlock(byte[] command)
        {
            if (command.Length < 9 || (command[3] | command[4] << 8) != command.Length - 5 || (command[7] | command[8] << 8) != command.Length - 9)
                return Nak(WrongParameter);
            lock (firmwareBlocks) firmwareBlocks[command[5]] = command.Skip(9).ToArray();
            return Ack(command[5]);
        }

        /// <summary>Checks that blocks 1..n all came, then forgets them; the reply carries n.</summary>
        [Command("7846820000")]
        private static byte[] FirmwareVerify(byte[] command)
        {
            lock (firmwareBlocks)
            {
                int n = firmwareBlocks.Count;
                bool whole = n > 0 && Enumerable.Range(1, n).All(i => firmwareBlocks.ContainsKey((byte)i));
                firmwareBlocks.Clear();
                return whole ? Ack((byte)n) : Nak(FirmwareDownloadFailed);
            }
        }
    }
}
