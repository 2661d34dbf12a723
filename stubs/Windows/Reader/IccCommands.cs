// Plain stand-in for the MiniSmart II card reader, for running the SDK without hardware: the icc and config commands
// (ICC power, reader status, APDU exchange with the card of the settings, reading characteristics, DUKPT key format and
// type, KSN, model, serial number).
using System;
using System.Linq;
using System.Text;

namespace StandIn
{
    public static partial class MiniSmartIIReader
    {
        /// <summary>
        /// Answers the icc and config commands from the settings, read on each call, and from state
        /// kept for the run: the power flag, set by PowerOn only with a card seated and cleared by
        /// PowerOff or by ReaderStatus once the card is gone, gates ExchangeApdu; reading
        /// characteristics, key format and key type set by the host replace the settings' values
        /// from then on.
        /// </summary>
        internal const ushort IccCardNotFound = 0xBBE3, IccNotPoweredUp = 0x9072;
        private static bool iccPowered;
        private static string iccReading;
        private static byte? iccKeyFormat, iccKeyType;

        private static bool IccSeated { get { return Setting("card.seated").Equals("yes", StringComparison.OrdinalIgnoreCase); } }

        private static byte[] IccHex(string hex)
        {
            return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(2 * i, 2), 16)).ToArray();
        }

        /// <summary>A setting holding a one-byte hex value, 0 when absent.</summary>
        private static byte IccByteSetting(string key)
        {
            byte[] value = IccHex(Setting(key));
            return value.Length > 0 ? value[0] : (byte)0;
        }

        [Command("724601")]
        private static byte[] PowerOn(byte[] command)
        {
            if (!IccSeated) return Nak(IccCardNotFound);
            iccPowered = true;
            return Ack(IccHex(Setting("card.atr")));
        }

        [Command("724602")]
        private static byte[] PowerOff(byte[] command)
        {
            iccPowered = false;
            return Ack();
        }

        /// <summary>72 46 03 | command APDU; the reply is the card's answer from setting card.apdu.HEX, else 6A82.</summary>
        [Command("724603")]
        private static byte[] ExchangeApdu(byte[] command)
        {
            if (!iccPowered || !IccSeated) return Nak(IccNotPoweredUp);
            string answer = Setting("card.apdu." + BitConverter.ToString(command, 3).Replace("-", ""));
            return Ack(IccHex(answer.Length > 0 ? answer : "6A82"));
        }

        /// <summary>Bit 0: powered, bit 1: card seated.</summary>
        [Command("725202")]
        private static byte[] ReaderStatus(byte[] command)
        {
            bool seated = IccSeated;
            iccPowered &= seated;
            return Ack((byte)((iccPowered ? 1 : 0) | (seated ? 2 : 0)));
        }

        [Command("725203")]
        private static byte[] GetReadingCharacteristics(byte[] command)
        {
            return Ack(Encoding.ASCII.GetBytes(iccReading ?? Setting("reading")));
        }

        [Command("725303")]
        private static byte[] SetReadingCharacteristics(byte[] command)
        {
            if (command.Length < 4) return Nak(WrongParameter);
            iccReading = Encoding.ASCII.GetString(command, 3, command.Length - 3);
            return Ack();
        }

        [Command("725204")]
        private static byte[] GetKeyFormat(byte[] command) { return Ack(iccKeyFormat ?? IccByteSetting("key.format")); }

        [Command("725304")]
        private static byte[] SetKeyFormat(byte[] command)
        {
            if (command.Length != 4) return Nak(WrongParameter);
            iccKeyFormat = command[3];
            return Ack();
        }

        [Command("725205")]
        private static byte[] GetKeyType(byte[] command) { return Ack(iccKeyType ?? IccByteSetting("key.type")); }

        [Command("725305")]
        private static byte[] SetKeyType(byte[] command)
        {
            if (command.Length != 4) return Nak(WrongParameter);
            iccKeyType = command[3];
            return Ack();
        }

        [Command("725206")]
        private static byte[] ApduKsn(byte[] command) { return Ack(IccHex(Setting("ksn"))); }

        [Command("785201")]
        private static byte[] ModelNumber(byte[] command) { return Ack(Encoding.ASCII.GetBytes(Setting("model"))); }

        [Command("785202")]
        private static byte[] SerialNumber(byte[] command) { return Ack(Encoding.ASCII.GetBytes(Setting("serial"))); }
    }
}
