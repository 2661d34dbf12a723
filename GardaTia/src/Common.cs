using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace GardaTia
{
    /// <summary>
    /// Helpers shared by the SDK and the reader modules: hex text, NGA and ITP frames, LRC and CRC,
    /// checks of received frames, and BER-TLV parsing into tag (upper-case hex) -> value (hex).
    /// </summary>
    public static class Common
    {
        public static Mutex mutex = new Mutex();
        public static bool mutexEnabled = false;

        public static void pause(int milliseconds)
        {
            Thread.Sleep(milliseconds);
        }

        public static long getTimeLastMillSeconds(DateTime begin, DateTime end)
        {
            return (long)(end - begin).TotalMilliseconds;
        }

        public static byte[] getByteArray(string hex)
        {
            hex = new string(hex.Where(c => !char.IsWhiteSpace(c)).ToArray());
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }
            return bytes;
        }

        /// <summary>
        /// Lower-case hex text without separators; "" for null.
        /// </summary>
        public static string getHexStringFromBytes(byte[] data)
        {
            if (data == null)
                return "";
            StringBuilder sb = new StringBuilder(data.Length * 2);
            foreach (byte b in data)
                sb.Append(b.ToString("x2"));
            return sb.ToString();
        }

        public static string byteToString(byte[] data, int offset, int length)
        {
            return Encoding.ASCII.GetString(data, offset, length);
        }

        public static byte[] subBytes(byte[] data, int offset, int length)
        {
            byte[] result = new byte[length];
            Array.Copy(data, offset, result, 0, length);
            return result;
        }

        public static byte[] combineByteArrays(byte[] first, byte[] second)
        {
            if (first == null)
                first = new byte[0];
            if (second == null)
                second = new byte[0];
            byte[] result = new byte[first.Length + second.Length];
            Array.Copy(first, result, first.Length);
            Array.Copy(second, 0, result, first.Length, second.Length);
            return result;
        }

        /// <summary>
        /// XOR of the first length bytes.
        /// </summary>
        public static byte CalculateLRC(byte[] data, int length)
        {
            byte lrc = 0;
            for (int i = 0; i < length; i++)
                lrc ^= data[i];
            return lrc;
        }

        private static byte CalculateSum(byte[] data, int offset, int length)
        {
            int sum = 0;
            for (int i = offset; i < offset + length; i++)
                sum += data[i];
            return (byte)sum;
        }

        /// <summary>
        /// CRC-16/CCITT (polynomial 0x1021, initial 0xFFFF) of the first length bytes; IDG frames end
        /// with its high byte then its low byte.
        /// </summary>
        public static int CalculateCRC(byte[] data, int length)
        {
            int crc = 0xFFFF;
            for (int i = 0; i < length; i++)
            {
                crc ^= data[i] << 8;
                for (int bit = 0; bit < 8; bit++)
                    crc = ((crc & 0x8000) != 0) ? ((crc << 1) ^ 0x1021) & 0xFFFF : (crc << 1) & 0xFFFF;
            }
            return crc;
        }

        /// <summary>
        /// NGA frame: 02 | length low | length high | data | LRC = XOR(data) | SUM = sum(data) mod 256 | 03.
        /// </summary>
        public static byte[] makeCommand(byte[] data)
        {
            byte[] frame = new byte[data.Length + 6];
            frame[0] = 0x02;
            frame[1] = (byte)(data.Length & 0xFF);
            frame[2] = (byte)(data.Length >> 8);
            Array.Copy(data, 0, frame, 3, data.Length);
            frame[data.Length + 3] = CalculateLRC(data, data.Length);
            frame[data.Length + 4] = CalculateSum(data, 0, data.Length);
            frame[data.Length + 5] = 0x03;
            return frame;
        }

        /// <summary>
        /// ITP frame: 02 | data | 03 | LRC = XOR(data).
        /// </summary>
        public static byte[] makeCommandITP(byte[] data)
        {
            byte[] frame = new byte[data.Length + 3];
            frame[0] = 0x02;
            Array.Copy(data, 0, frame, 1, data.Length);
            frame[data.Length + 1] = 0x03;
            frame[data.Length + 2] = CalculateLRC(data, data.Length);
            return frame;
        }

        /// <summary>
        /// Walks the NGA frames in the first length bytes: 1 when they are all complete and valid,
        /// 0 when the last one still lacks bytes, -1 when the data is no NGA frame. frames counts the
        /// complete ones.
        /// </summary>
        public static int CheckNGAResponse(byte[] data, int length, ref int frames)
        {
            frames = 0;
            int index = 0;
            while (index < length)
            {
                if (data[index] != 0x02)
                    return -1;
                if (index + 3 > length)
                    return 0;
                int dataLength = data[index + 1] + data[index + 2] * 256;
                if (index + dataLength + 6 > length)
                    return 0;
                if (data[index + dataLength + 5] != 0x03
                    || data[index + dataLength + 3] != CalculateLRC(subBytes(data, index + 3, dataLength), dataLength)
                    || data[index + dataLength + 4] != CalculateSum(data, index + 3, dataLength))
                    return -1;
                frames++;
                index += dataLength + 6;
            }
            return frames > 0 ? 1 : 0;
        }

        /// <summary>
        /// True when the first length bytes are whole, valid NGA frames.
        /// </summary>
        public static bool CheckPackage(byte[] data, int length, ref int frames)
        {
            return CheckNGAResponse(data, length, ref frames) == 1;
        }

        /// <summary>
        /// True for an EMV callback frame: data "Ir" at [3..4], or 0x25/0x27 at [3] with 0xB0 at [5].
        /// </summary>
        public static bool CheckIsEMVCallback(byte[] data, int length)
        {
            if (data == null || length < 6)
                return false;
            return (data[3] == 'I' && data[4] == 'r') || ((data[3] == 0x25 || data[3] == 0x27) && data[5] == 0xB0);
        }

        /// <summary>
        /// A notification is the NGA frame whose data is "NT" and the notification type byte.
        /// </summary>
        public static bool checkNotification(byte[] data, ref EVENT_NOTIFICATION_Types notification)
        {
            int frames = 0;
            if (data == null || data.Length != 9 || !CheckPackage(data, data.Length, ref frames) || data[3] != 'N' || data[4] != 'T')
                return false;
            notification = (EVENT_NOTIFICATION_Types)data[5];
            return true;
        }

        /// <summary>
        /// IDG status byte to RETURN_CODE: 0 is success, any other status is the 0xC00 code whose low
        /// byte it is.
        /// </summary>
        public static RETURN_CODE getIDGError(byte command, byte status)
        {
            if (status == 0)
                return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            return (RETURN_CODE)(0x0C00 + status);
        }

        /// <summary>
        /// Reads one BER-TLV at offset into tag (a new dictionary of that one tag), sets consumed to
        /// its length in bytes, and returns its kind: 0 unencrypted, 1 encrypted, 2 masked. The NGA
        /// stream carries plain TLVs only, so every tag read here is unencrypted.
        /// </summary>
        public static int getNextTag(byte[] data, int offset, ref Dictionary<string, string> tag, ref int consumed)
        {
            int index = offset;
            int tagStart = index;
            if ((data[index++] & 0x1F) == 0x1F)
            {
                while ((data[index++] & 0x80) == 0x80) { }
            }
            string name = getHexStringFromBytes(subBytes(data, tagStart, index - tagStart)).ToUpper();
            int length = data[index++];
            if (length > 0x80)
            {
                int count = length & 0x7F;
                length = 0;
                for (int i = 0; i < count; i++)
                    length = length * 256 + data[index++];
            }
            if (index + length > data.Length)
                throw new ArgumentException("TLV value runs past the data");
            tag = new Dictionary<string, string>();
            tag[name] = getHexStringFromBytes(subBytes(data, index, length)).ToUpper();
            consumed = index + length - offset;
            return 0;
        }

        /// <summary>
        /// The tags of a TLV stream by kind: "unencrypted", "encrypted", "masked". Parsing stops at
        /// the first malformed tag.
        /// </summary>
        public static Dictionary<string, Dictionary<string, string>> processTLV(byte[] tlv)
        {
            Dictionary<string, Dictionary<string, string>> result = new Dictionary<string, Dictionary<string, string>>
            {
                { "unencrypted", new Dictionary<string, string>() },
                { "encrypted", new Dictionary<string, string>() },
                { "masked", new Dictionary<string, string>() }
            };
            string[] kinds = { "unencrypted", "encrypted", "masked" };
            int offset = 0;
            while (tlv != null && offset < tlv.Length)
            {
                Dictionary<string, string> tag = null;
                int consumed = 0;
                int kind;
                try
                {
                    kind = getNextTag(tlv, offset, ref tag, ref consumed);
                }
                catch (Exception)
                {
                    break;
                }
                foreach (KeyValuePair<string, string> entry in tag)
                    result[kinds[kind]][entry.Key] = entry.Value;
                offset += consumed;
            }
            return result;
        }

        public static Dictionary<string, string> processTLVUnencrypted(byte[] tlv)
        {
            return processTLV(tlv)["unencrypted"];
        }

        /// <summary>
        /// Adds the tags of a TLV stream to the transaction data's unencrypted, encrypted and masked tags.
        /// </summary>
        public static void processTLVStream(byte[] tlv, ref ZALNORIATransactionData cData)
        {
            if (cData == null)
                cData = new ZALNORIATransactionData();
            Dictionary<string, Dictionary<string, string>> tags = processTLV(tlv);
            if (tags["unencrypted"].Count > 0)
                cData.emv_unencryptedTags = combineByteArrays(cData.emv_unencryptedTags, encodeTagsNoSort(tags["unencrypted"]));
            if (tags["encrypted"].Count > 0)
                cData.emv_encryptedTags = combineByteArrays(cData.emv_encryptedTags, encodeTagsNoSort(tags["encrypted"]));
            if (tags["masked"].Count > 0)
                cData.emv_maskedTags = combineByteArrays(cData.emv_maskedTags, encodeTagsNoSort(tags["masked"]));
        }

        /// <summary>
        /// BER-TLV encoding of tag -> hex value, in tag order.
        /// </summary>
        public static byte[] encodeTags(Dictionary<string, string> tags)
        {
            if (tags == null)
                return null;
            return encodeTagsNoSort(tags.OrderBy(t => t.Key, StringComparer.Ordinal).ToDictionary(t => t.Key, t => t.Value));
        }

        /// <summary>
        /// BER-TLV encoding of tag -> hex value, in the dictionary's order.
        /// </summary>
        public static byte[] encodeTagsNoSort(Dictionary<string, string> tags)
        {
            if (tags == null)
                return null;
            List<byte> result = new List<byte>();
            foreach (KeyValuePair<string, string> entry in tags)
            {
                byte[] value = getByteArray(entry.Value ?? "");
                result.AddRange(getByteArray(entry.Key));
                if (value.Length > 0xFF)
                    result.AddRange(new byte[] { 0x82, (byte)(value.Length >> 8), (byte)value.Length });
                else if (value.Length > 0x7F)
                    result.AddRange(new byte[] { 0x81, (byte)value.Length });
                else
                    result.Add((byte)value.Length);
                result.AddRange(value);
            }
            return result.ToArray();
        }
    }
}
