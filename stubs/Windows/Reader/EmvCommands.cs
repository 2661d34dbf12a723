// Plain stand-in for the MiniSmart II card reader, for running the SDK without hardware: the EMV configuration commands
// (terminal data, application data per AID, CA public keys, revoked certificates, kernel version and check values).
// The configuration is kept in memory for the run; the kernel version and check values come from the settings.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace StandIn
{
    public static partial class MiniSmartIIReader
    {
        internal const ushort NoAid = 0xF200, NoTerminalData = 0xF201, WrongTlvFormat = 0xF202, NoCaKey = 0xF204,
            NoCaKeyIndex = 0xF206, CommandFormatError = 0xF209, NoCrl = 0xF20B, IncorrectHashAlgorithm = 0xF20E;

        /// <summary>The terminal data TLVs as last set; null when none.</summary>
        internal static byte[] TerminalData;

        /// <summary>Each AID's application data TLVs, keyed by the AID in upper-case hex.</summary>
        internal static readonly Dictionary<string, byte[]> Applications = new Dictionary<string, byte[]>();

        /// <summary>CA public keys in the order first set: RID 5, index 1, hash alg 1, RSA alg 1, SHA-1 20, exponent 4,
        /// modulus length 2 (LE), modulus.</summary>
        internal static readonly List<byte[]> CAPKs = new List<byte[]>();

        /// <summary>Revoked certificates, 9 bytes each: RID 5, CA key index 1, serial number 3.</summary>
        internal static readonly List<byte[]> CRLs = new List<byte[]>();

        /// <summary>True when data from index i on is one or more BER-TLVs that end exactly at its end.</summary>
        private static bool WellFormedTlv(byte[] data, int i)
        {
            if (i >= data.Length) return false;
            while (i < data.Length)
            {
                if ((data[i++] & 0x1F) == 0x1F)
                    while (i < data.Length && (data[i++] & 0x80) != 0) { }
                if (i >= data.Length) return false;
                int n = data[i++], k = n > 0x80 ? n & 0x7F : 0;
                if (n == 0x80 || k > 2 || i + k > data.Length) return false;
                if (k > 0) n = 0;
                while (k-- > 0) n = n << 8 | data[i++];
                i += n;
            }
            return i == data.Length;
        }

        /// <summary>The AID of 65 xx 02 | AID length | AID ... in upper-case hex; null when its length is not 5..16 or
        /// whole is set and more follows.</summary>
        private static string ConfigAid(byte[] command, bool whole)
        {
            int n = command.Length > 3 ? command[3] : 0;
            return n < 5 || n > 16 || command.Length < 4 + n || whole && command.Length != 4 + n ? null : BitConverter.ToString(command, 4, n).Replace("-", "");
        }

        /// <summary>Where the key of 65 xx 03 | RID | index sits in CAPKs; -1 when not held, -2 when the command is not 6 bytes long.</summary>
        private static int CapkAt(byte[] command)
        {
            return command.Length != 9 ? -2 : CAPKs.FindIndex(k => k.Take(6).SequenceEqual(command.Skip(3)));
        }

        [Command("655301")]
        private static byte[] SetTerminalData(byte[] command)
        {
            if (!WellFormedTlv(command, 3)) return Nak(WrongTlvFormat);
            TerminalData = command.Skip(3).ToArray();
            return Ack();
        }

        [Command("655201")]
        private static byte[] RetrieveTerminalData(byte[] command)
        {
            return TerminalData == null ? Nak(NoTerminalData) : Ack(TerminalData);
        }

        [Command("654401")]
        private static byte[] RemoveTerminalData(byte[] command)
        {
            if (TerminalData == null) return Nak(NoTerminalData);
            TerminalData = null;
            return Ack();
        }

        /// <summary>65 53 02 | AID length | AID | TLVs.</summary>
        [Command("655302")]
        private static byte[] SetApplicationData(byte[] command)
        {
            string aid = ConfigAid(command, false);
            if (aid == null) return Nak(CommandFormatError);
            if (!WellFormedTlv(command, 4 + command[3])) return Nak(WrongTlvFormat);
            Applications[aid] = command.Skip(4 + command[3]).ToArray();
            return Ack();
        }

        [Command("655202")]
        private static byte[] RetrieveApplicationData(byte[] command)
        {
            string aid = ConfigAid(command, true);
            byte[] tlv;
            return aid == null ? Nak(CommandFormatError) : Applications.TryGetValue(aid, out tlv) ? Ack(tlv) : Nak(NoAid);
        }

        [Command("654402")]
        private static byte[] RemoveApplicationData(byte[] command)
        {
            string aid = ConfigAid(command, true);
            return aid == null ? Nak(CommandFormatError) : Applications.Remove(aid) ? Ack() : Nak(NoAid);
        }

        [Command("654412")]
        private static byte[] RemoveAllApplicationData(byte[] command)
        {
            Applications.Clear();
            return Ack();
        }

        /// <summary>Reply: AID length | AID, for each AID held.</summary>
        [Command("655212")]
        private static byte[] RetrieveAIDList(byte[] command)
        {
            return Ack(Applications.Keys.SelectMany(k => new[] { (byte)(k.Length / 2) }
                .Concat(Enumerable.Range(0, k.Length / 2).Select(i => Convert.ToByte(k.Substring(2 * i, 2), 16)))).ToArray());
        }

        /// <summary>65 53 03 | RID 5 | index 1 | hash alg 1 | RSA alg 1 | SHA-1 20 | exponent 4 | modulus length 2 (LE) | modulus;
        /// a key with the same RID and index is replaced.</summary>
        [Command("655303")]
        private static byte[] SetCAPK(byte[] command)
        {
            if (command.Length < 37 || command.Length != 37 + (command[35] | command[36] << 8)) return Nak(CommandFormatError);
            if (command[9] != 0x01) return Nak(IncorrectHashAlgorithm);
            byte[] key = command.Skip(3).ToArray();
            int at = CAPKs.FindIndex(k => k.Take(6).SequenceEqual(key.Take(6)));
            if (at < 0) CAPKs.Add(key); else CAPKs[at] = key;
            return Ack();
        }

        [Command("655203")]
        private static byte[] RetrieveCAPK(byte[] command)
        {
            int at = CapkAt(command);
            return at == -2 ? Nak(CommandFormatError) : at < 0 ? Nak(CAPKs.Count == 0 ? NoCaKey : NoCaKeyIndex) : Ack(CAPKs[at]);
        }

        [Command("654403")]
        private static byte[] RemoveCAPK(byte[] command)
        {
            int at = CapkAt(command);
            if (at < 0) return Nak(at == -2 ? CommandFormatError : CAPKs.Count == 0 ? NoCaKey : NoCaKeyIndex);
            CAPKs.RemoveAt(at);
            return Ack();
        }

        [Command("654413")]
        private static byte[] RemoveAllCAPK(byte[] command)
        {
            CAPKs.Clear();
            return Ack();
        }

        /// <summary>Reply: RID 5 | index 1, for each key held.</summary>
        [Command("655213")]
        private static byte[] RetrieveCAPKList(byte[] command)
        {
            return Ack(CAPKs.SelectMany(k => k.Take(6)).ToArray());
        }

        /// <summary>The 9-byte CRL entries after 65 xx 04; null when there are none or the length is not a multiple of 9.</summary>
        private static List<byte[]> CrlEntries(byte[] command)
        {
            int n = command.Length - 3;
            return n <= 0 || n % 9 != 0 ? null : Enumerable.Range(0, n / 9).Select(i => command.Skip(3 + 9 * i).Take(9).ToArray()).ToList();
        }

        [Command("655304")]
        private static byte[] SetCRL(byte[] command)
        {
            List<byte[]> entries = CrlEntries(command);
            if (entries == null) return Nak(CommandFormatError);
            CRLs.AddRange(entries.Where(e => !CRLs.Any(c => c.SequenceEqual(e))));
            return Ack();
        }

        /// <summary>Removes the entries given, or none when one of them is not held.</summary>
        [Command("654404")]
        private static byte[] RemoveCRL(byte[] command)
        {
            List<byte[]> entries = CrlEntries(command);
            if (entries == null) return Nak(CommandFormatError);
            if (!entries.All(e => CRLs.Any(c => c.SequenceEqual(e)))) return Nak(NoCrl);
            CRLs.RemoveAll(c => entries.Any(e => e.SequenceEqual(c)));
            return Ack();
        }

        [Command("654414")]
        private static byte[] RemoveAllCRL(byte[] command)
        {
            CRLs.Clear();
            return Ack();
        }

        [Command("655214")]
        private static byte[] RetrieveCRLList(byte[] command)
        {
            return Ack(CRLs.SelectMany(c => c).ToArray());
        }

        [Command("655221")]
        private static byte[] KernelVersion(byte[] command) { return Ack(Encoding.ASCII.GetBytes(Setting("emv.kernel"))); }

        [Command("655222")]
        private static byte[] KernelCheckValue(byte[] command) { return Ack(Encoding.ASCII.GetBytes(Setting("emv.kernelcheck"))); }

        [Command("655223")]
        private static byte[] ConfigurationCheckValue(byte[] command) { return Ack(Encoding.ASCII.GetBytes(Setting("emv.configcheck"))); }
    }
}
