// Plain stand-in for the MiniSmart II card reader, for running the SDK without hardware: the EMV transaction. It runs one
// transaction on the card of the settings (card.seated, card.data), the EMV configuration held in memory (EmvCommands.cs)
// and the start's amounts; after a command's ACK it sends the callback ("Ir") and result frames of the transaction itself.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace StandIn
{
    public static partial class MiniSmartIIReader
    {
        internal const ushort UnexpectedCommand = 0xF20A;
        private const ushort ResultApproved = 0x0002, ResultDeclined = 0x0003, ResultGoOnline = 0x0004, ResultAuthenticate = 0x0010, ResultCancelled = 0x0012;
        private const int TxnDelayMs = 300;
        private enum TxnStep { None, Card, Menu, Authenticate, Complete }

        private static readonly object txnGate = new object();
        private static readonly Timer txnTimer = new Timer(_ => TxnTick());
        private static readonly Random txnRandom = new Random();
        private static TxnStep txnStep;
        private static Action txnDue;
        private static DateTime txnDeadline;
        private static bool txnForced;
        private static int txnAtc;
        private static List<KeyValuePair<string, byte[]>> txnTags = new List<KeyValuePair<string, byte[]>>(), txnCard;
        private static List<KeyValuePair<string, byte[]>[]> txnApps;

        private static byte[] TxnBytes(string hex)
        {
            return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(2 * i, 2), 16)).ToArray();
        }

        private static string TxnHex(byte[] data) { return BitConverter.ToString(data).Replace("-", ""); }

        private static KeyValuePair<string, byte[]> TxnKV(string tag, byte[] value) { return new KeyValuePair<string, byte[]>(tag, value); }

        /// <summary>The BER-TLVs of data from index i on, in order (upper-case hex tag, value); null when not well formed.</summary>
        private static List<KeyValuePair<string, byte[]>> TxnTlv(byte[] data, int i)
        {
            List<KeyValuePair<string, byte[]>> tlv = new List<KeyValuePair<string, byte[]>>();
            if (data == null || i == data.Length) return tlv;
            if (!WellFormedTlv(data, i)) return null;
            while (i < data.Length)
            {
                int t = i;
                if ((data[i++] & 0x1F) == 0x1F)
                    while ((data[i++] & 0x80) != 0) { }
                string tag = TxnHex(data.Skip(t).Take(i - t).ToArray());
                int n = data[i++], k = n > 0x80 ? n & 0x7F : 0;
                if (k > 0) n = 0;
                while (k-- > 0) n = n << 8 | data[i++];
                tlv.Add(TxnKV(tag, data.Skip(i).Take(n).ToArray()));
                i += n;
            }
            return tlv;
        }

        private static byte[] TxnEncode(IEnumerable<KeyValuePair<string, byte[]>> tlv)
        {
            return tlv.SelectMany(t => TxnBytes(t.Key).Concat(t.Value.Length > 0xFF ? new byte[] { 0x82, (byte)(t.Value.Length >> 8), (byte)t.Value.Length }
                : t.Value.Length > 0x7F ? new byte[] { 0x81, (byte)t.Value.Length } : new byte[] { (byte)t.Value.Length }).Concat(t.Value)).ToArray();
        }

        private static byte[] TxnGet(string tag) { return txnTags.FirstOrDefault(t => t.Key == tag).Value ?? new byte[0]; }

        private static void TxnSet(string tag, byte[] value)
        {
            int at = txnTags.FindIndex(t => t.Key == tag);
            if (at < 0) txnTags.Add(TxnKV(tag, value)); else txnTags[at] = TxnKV(tag, value);
        }

        /// <summary>Runs action after delayMs (under txnGate) unless the transaction ends first.</summary>
        private static void TxnLater(Action action, int delayMs)
        {
            txnDue = action;
            txnTimer.Change(delayMs, Timeout.Infinite);
        }

        private static void TxnTick()
        {
            lock (txnGate)
            {
                Action due = txnDue;
                txnDue = null;
                if (due != null) due();
            }
        }

        /// <summary>The host listens for the transaction's frames: one is due, or the card or the menu answer is awaited.</summary>
        private static bool TxnListened { get { return txnDue != null || (txnStep == TxnStep.Card || txnStep == TxnStep.Menu) && DateTime.UtcNow <= txnDeadline; } }

        /// <summary>Result frame: 06 | result (2, BE) | flags 00 (ICC, no encryption) | DFEE25 result | DFEE26 00 | the TLVs.</summary>
        private static void TxnResult(ushort result)
        {
            byte[] code = { (byte)(result >> 8), (byte)result };
            List<KeyValuePair<string, byte[]>> tlv = new[] { TxnKV("DFEE25", code), TxnKV("DFEE26", new byte[1]) }.Concat(txnTags).ToList();
            // The host keeps listening past a frame whose data length has the low byte 02: 9F21 (6 bytes) stays out then.
            if (((TxnEncode(tlv).Length + 4) & 0xFF) == 2) tlv.RemoveAll(t => t.Key == "9F21");
            Send(new byte[] { 0x06, code[0], code[1], 0x00 }.Concat(TxnEncode(tlv)).ToArray(), 0);
        }

        /// <summary>9F27 and the application cryptogram 9F26: the first 8 bytes of SHA-256 over the transaction's data.</summary>
        private static void TxnCryptogram(byte cid)
        {
            TxnSet("9F27", new[] { cid });
            using (SHA256 sha = SHA256.Create())
                TxnSet("9F26", sha.ComputeHash(new[] { "5A", "9F02", "9F03", "9F1A", "95", "5F2A", "9A", "9C", "9F37", "82", "9F36", "9F27", "8A" }
                    .SelectMany(t => TxnGet(t)).ToArray()).Take(8).ToArray());
        }

        /// <summary>Waits for the card until the start's timeout (silent then); takes the card's applications (each 4F, with
        /// the 50 after it) that a configured AID starts; with several, asks which by the LCD menu callback.</summary>
        private static void TxnCard()
        {
            if (DateTime.UtcNow > txnDeadline)
            {
                txnStep = TxnStep.None;
                return;
            }
            if (!Setting("card.seated").Equals("yes", StringComparison.OrdinalIgnoreCase))
            {
                TxnLater(TxnCard, 200);
                return;
            }
            List<KeyValuePair<string, byte[]>> card = TxnTlv(TxnBytes(Setting("card.data")), 0) ?? new List<KeyValuePair<string, byte[]>>();
            txnApps = new List<KeyValuePair<string, byte[]>[]>();
            for (int i = 0; i < card.Count; i++)
                if (card[i].Key == "4F" && Applications.Keys.Any(a => TxnHex(card[i].Value).StartsWith(a)))
                    txnApps.Add(i + 1 < card.Count && card[i + 1].Key == "50" ? new[] { card[i], card[i + 1] } : new[] { card[i] });
            txnCard = card.Where(t => t.Key != "4F" && t.Key != "50").ToList();
            if (txnApps.Count == 0)
            {
                txnStep = TxnStep.None;
                Send(Nak(NoAid), 0);
            }
            else if (txnApps.Count > 1)
            {
                txnStep = TxnStep.Menu;
                Send(TxnMenu(), 0);
            }
            else
                TxnSelect(txnApps[0]);
        }

        /// <summary>LCD menu callback: "Ir" | 01 LCD | length (2, LE) | 01 menu | fields after a 2-byte LE length: entry
        /// timeout (1), language "en", one 16-byte label per application, backlight timeout (none).</summary>
        private static byte[] TxnMenu()
        {
            byte[] items = txnApps.SelectMany(a => Encoding.ASCII.GetBytes((a.Length > 1 ? Encoding.ASCII.GetString(a[1].Value) : TxnHex(a[0].Value))
                .PadRight(16).Substring(0, 16))).ToArray();
            byte seconds = (byte)Math.Min(255, Math.Max(0, (txnDeadline - DateTime.UtcNow).TotalSeconds));
            byte[] body = new byte[] { 0x01, 0x01, 0x00, seconds, 0x02, 0x00, (byte)'e', (byte)'n', (byte)items.Length, (byte)(items.Length >> 8) }
                .Concat(items).Concat(new byte[2]).ToArray();
            return new byte[] { (byte)'I', (byte)'r', 0x01, (byte)body.Length, (byte)(body.Length >> 8) }.Concat(body).ToArray();
        }

        /// <summary>Reads the chosen application: the card's data, the terminal's (terminal data, then the AID's application
        /// data; no proprietary DF.. tags) and the reader's own; sends the result AUTHENTICATE_TRANSACTION.</summary>
        private static void TxnSelect(KeyValuePair<string, byte[]>[] app)
        {
            string aid = TxnHex(app[0].Value);
            byte[] appData;
            Applications.TryGetValue(Applications.Keys.FirstOrDefault(a => aid.StartsWith(a)) ?? "", out appData);
            foreach (KeyValuePair<string, byte[]> t in app.Concat(new[] { TxnKV("84", app[0].Value) }).Concat(txnCard)
                .Concat(TxnTlv(TerminalData, 0)).Concat(TxnTlv(appData, 0)).Where(t => !t.Key.StartsWith("DF")))
                TxnSet(t.Key, t.Value);
            DateTime now = Now;
            byte[] expiry = TxnGet("5F24"), un = new byte[4];
            txnRandom.NextBytes(un);
            TxnSet("95", new byte[] { 0x80, (byte)(expiry.Length == 3 && string.CompareOrdinal(TxnHex(expiry), now.ToString("yyMMdd")) < 0 ? 0x40 : 0), 0, (byte)(txnForced ? 0x08 : 0), 0 });
            TxnSet("9A", TxnBytes(now.ToString("yyMMdd")));
            TxnSet("9F21", TxnBytes(now.ToString("HHmmss")));
            TxnSet("9F36", new byte[] { (byte)(++txnAtc >> 8), (byte)txnAtc });
            TxnSet("9F37", un);
            TxnSet("9F34", new byte[] { 0x1F, 0x03, 0x02 });
            TxnSet("9B", new byte[] { 0x28, 0x00 });
            txnStep = TxnStep.Authenticate;
            TxnResult(ResultAuthenticate);
        }

        /// <summary>65 46 01 | timeout in seconds (2, BE) | force online (1) | TLVs: 9F02, 9F03, 9C and the host's tags.</summary>
        [Command("654601")]
        private static byte[] StartTransaction(byte[] command)
        {
            List<KeyValuePair<string, byte[]>> tlv = command.Length < 6 ? null : TxnTlv(command, 6);
            if (tlv == null) return Nak(CommandFormatError);
            if (TerminalData == null) return Nak(NoTerminalData);
            lock (txnGate)
            {
                txnTags = tlv;
                txnForced = command[5] != 0;
                txnDeadline = DateTime.UtcNow.AddSeconds(command[3] << 8 | command[4]);
                txnStep = TxnStep.Card;
                TxnLater(TxnCard, TxnDelayMs);
            }
            return Ack();
        }

        /// <summary>Ends the transaction; while the host listens for its frames, the cancel frame 06 00 12 flags (bit 0: no
        /// card read) follows the ACK.</summary>
        [Command("654602")]
        private static byte[] CancelTransaction(byte[] command)
        {
            lock (txnGate)
            {
                if (TxnListened) Send(new byte[] { 0x06, 0x00, (byte)ResultCancelled, (byte)(txnStep == TxnStep.Card ? 0x01 : 0x00) }, TxnDelayMs);
                txnStep = TxnStep.None;
                txnDue = null;
            }
            return Ack();
        }

        /// <summary>65 46 03 | TLVs to update: first GENERATE AC, an ARQC; the result GO_ONLINE follows.</summary>
        [Command("654603")]
        private static byte[] AuthenticateTransaction(byte[] command)
        {
            List<KeyValuePair<string, byte[]>> tlv = TxnTlv(command, 3);
            lock (txnGate)
            {
                if (txnStep != TxnStep.Authenticate) return Nak(UnexpectedCommand);
                if (tlv == null) return Nak(WrongTlvFormat);
                tlv.ForEach(t => TxnSet(t.Key, t.Value));
                TxnCryptogram(0x80);
                txnStep = TxnStep.Complete;
                TxnLater(() => TxnResult(ResultGoOnline), TxnDelayMs);
            }
            return Ack();
        }

        /// <summary>65 46 04 | communication error (1) | the host's TLVs (8A response code, 91, scripts): second GENERATE AC,
        /// a TC when the host answered "00" (8A = 3030), else an AAC; the result APPROVED or DECLINED follows.</summary>
        [Command("654604")]
        private static byte[] CompleteTransaction(byte[] command)
        {
            List<KeyValuePair<string, byte[]>> tlv = command.Length < 4 ? null : TxnTlv(command, 4);
            lock (txnGate)
            {
                if (txnStep != TxnStep.Complete || txnDue != null) return Nak(UnexpectedCommand);
                if (tlv == null) return Nak(WrongTlvFormat);
                tlv.ForEach(t => TxnSet(t.Key, t.Value));
                bool approved = command[3] == 0 && TxnHex(TxnGet("8A")) == "3030";
                TxnSet("9B", new byte[] { (byte)(TxnGet("91").Length > 0 ? 0x38 : 0x28), 0x00 });
                TxnCryptogram((byte)(approved ? 0x40 : 0x00));
                txnStep = TxnStep.None;
                TxnLater(() => TxnResult(approved ? ResultApproved : ResultDeclined), TxnDelayMs);
            }
            return Ack();
        }

        /// <summary>65 46 05 | display mode | selection: the number (from 1) of the menu's application.</summary>
        [Command("654605")]
        private static byte[] CallbackResponseLCD(byte[] command)
        {
            lock (txnGate)
            {
                if (txnStep != TxnStep.Menu || DateTime.UtcNow > txnDeadline) return Nak(UnexpectedCommand);
                if (command.Length != 5 || command[4] < 1 || command[4] > txnApps.Count) return Nak(WrongParameter);
                KeyValuePair<string, byte[]>[] app = txnApps[command[4] - 1];
                TxnLater(() => TxnSelect(app), TxnDelayMs);
            }
            return Ack();
        }

        /// <summary>The reader asks for no PIN and no swipe in a transaction, so no answer to either is expected.</summary>
        [Command("654606")]
        [Command("654607")]
        private static byte[] CallbackResponsePinMsr(byte[] command) { return Nak(UnexpectedCommand); }

        /// <summary>65 52 31 | tags (none: all): the current or last transaction's TLVs of those tags.</summary>
        [Command("655231")]
        private static byte[] RetrieveTransactionResult(byte[] command)
        {
            List<string> tags = new List<string>();
            for (int i = 3, t = 3; i < command.Length; t = i)
            {
                if ((command[i++] & 0x1F) == 0x1F)
                    while (i < command.Length && (command[i++] & 0x80) != 0) { }
                tags.Add(TxnHex(command.Skip(t).Take(i - t).ToArray()));
            }
            lock (txnGate) return Ack(TxnEncode(tags.Count == 0 ? txnTags : tags.SelectMany(t => txnTags.Where(x => x.Key == t)).ToList()));
        }
    }
}
