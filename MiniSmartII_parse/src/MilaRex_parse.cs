/*
 * Turns frames received from card readers into ZALNORIATransactionData and reports them through
 * ZALNORIA_Device.sendCallback. processReceivedData is the entry point: it drops notifications and
 * a few fixed frames, then chooses a decoding path. The choice depends on the protocol type, the
 * sender and the static flags emvEvent, cardSwiped and pinpadEvent on ZALNORIA_Device, which it
 * also sets and clears. Each private parser reads one card-data layout into the same object at a
 * running offset; when bytes run out it stops quietly and keeps what it has already filled.
 * checkTTK rebuilds an EMV event's tag set in a fixed order with fixed defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Reflection;

namespace MiniSmartII_parse
{
    internal class MilaRex_parse
    {
        /// <summary>
        /// Returns the assembly's simple name and file version in the same "name, Version x" plus
        /// CRLF form as the other DLL_Version methods.
        /// </summary>
        public static string DLL_Version()
        {
            TypeInfo typeInfo = typeof(MilaRex_parse).GetTypeInfo();
            Assembly assembly = typeInfo.Assembly;
            string assemblyName = assembly.FullName.Split(',')[0];
            AssemblyFileVersionAttribute fileVersion = assembly.GetCustomAttribute<AssemblyFileVersionAttribute>();
            string version = fileVersion.Version;

            return string.Format("{0}, Version {1}\r\n", assemblyName, version);
        }
        /// <summary>
        /// True when data holds length bytes starting at offset. Comparing offset with Length -
        /// length avoids the int overflow that offset + length could hit. With 10 bytes, offset 7
        /// and length 3 pass but length 4 fails, and a zero length at offset 10 passes. Null data,
        /// or a negative offset or length, always fails.
        /// </summary>
        private static bool hasBytes(byte[] data, int offset, int length)
        {
            return data != null && offset >= 0 && length >= 0 && offset <= data.Length - length;
        }
        /// <summary>
        /// Reads the encrypted MSR block. Byte 0 is the card type, byte 1 bit 0x40 flags an
        /// extended field, bytes 2 to 4 hold the three track lengths, and bytes 5 and 6 are flag
        /// bytes. From byte 7 the sections follow in this order: optional extended field, clear
        /// tracks, encrypted tracks, session ID, track hashes, reader serial number and KSN. Each
        /// section is present only when its flag is set. Parsing stops at the first section that
        /// does not fit and keeps the earlier fields.
        /// </summary>
        private static void parserEnhancedEncryptionMSRFormat(GardaTia.ZALNORIATransactionData cData, byte[] resData)
        {
            // Hash size defaults to 20 bytes and becomes 32 only through the extended field below;
            // the same size applies to all three track hashes.
            int hashLength = 20;
            // A buffer shorter than the 7-byte fixed header leaves cData untouched.
            if (!hasBytes(resData, 0, 7))
            {
                return;
            }
            switch (resData[0])
            {
                case (byte)0x80: cData.msr_cardType = GardaTia.CAPTURE_ENCODE_TYPE.CAPTURE_ENCODE_TYPE_ISOABA; break;
                case (byte)0x81: cData.msr_cardType = GardaTia.CAPTURE_ENCODE_TYPE.CAPTURE_ENCODE_TYPE_AAMVA; break;
                default: cData.msr_cardType = GardaTia.CAPTURE_ENCODE_TYPE.CAPTURE_ENCODE_TYPE_UNKNOWN; break;
            }
            // Encrypted tracks are padded to the cipher block: 8 bytes by default, 16 when bit
            // 0x10 of byte 5 selects AES.
            int blockSize = 8;
            cData.msr_captureEncryptType = GardaTia.CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_TYPE_TDES;
            if ((resData[5] & 0x10) == 0x10)
            {
                cData.msr_captureEncryptType = GardaTia.CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_TYPE_AES;
                blockSize = 16;
            }
            // Byte 5 bits 0 to 2 say which clear tracks follow and bit 0x80 flags a reader serial
            // number; byte 1 bit 0x40 flags an extended field.
            bool extendedField = ((resData[1] & 0x40) == 0x40);
            bool serial = ((resData[5] & 0x80) == 0x80);
            bool track1 = ((resData[5] & 0x01) == 0x01);
            bool track2 = ((resData[5] & 0x02) == 0x02);
            bool track3 = ((resData[5] & 0x04) == 0x04);
            // Bit 0x20 of byte 5 marks an ICC as present. The UNKNOWN check after it only fills in
            // NOT_PRESENT, so a value set on cData before this call is kept.
            if ((resData[5] & 0x20) == 0x20)
            {
                cData.iccPresent = (int)GardaTia.CARD_PRESENSE_Types.CARD_ICC_PRESENT;
            }

            if (cData.iccPresent == (int)GardaTia.CARD_PRESENSE_Types.CARD_PRESENT_UNKNOWN)
            {
                cData.iccPresent = (int)GardaTia.CARD_PRESENSE_Types.CARD_ICC_NOT_PRESENT;
            }
            cData.msr_keyVariantType = GardaTia.KEY_VARIANT_TYPE.KEY_VARIANT_TYPE_DATA;

            // The same bit 0x20 also switches the key variant from DATA to PIN.
            if ((resData[5] & 0x20) == 0x20)
            {
                cData.msr_keyVariantType = GardaTia.KEY_VARIANT_TYPE.KEY_VARIANT_TYPE_PIN;
            }

            // Byte 6 flags: bits 0 to 2 encrypted tracks, bits 3 to 5 track hashes, 0x40 session
            // ID, 0x80 KSN.
            bool KSN = ((resData[6] & 0x80) == 0x80);
            bool SessionID = ((resData[6] & 0x40) == 0x40);
            bool t1_hash = ((resData[6] & 0x08) == 0x08);
            bool t2_hash = ((resData[6] & 0x10) == 0x10);
            bool t3_hash = ((resData[6] & 0x20) == 0x20);
            bool t1_en = ((resData[6] & 0x01) == 0x01);
            bool t2_en = ((resData[6] & 0x02) == 0x02);
            bool t3_en = ((resData[6] & 0x04) == 0x04);

            // Track lengths are stored before any track is read, so they stay set even when a
            // later section is cut short.
            cData.msr_track1Length = resData[2];
            cData.msr_track2Length = resData[3];
            cData.msr_track3Length = resData[4];
            int offset = 7;
            //Extended Fields
            if (extendedField)
            {
                // Byte 7 is the extended field length. Below 32 the field is copied and skipped: a
                // length of 3 copies bytes 8 to 10 and moves offset from 7 to 11. A first field
                // byte of 0x01 then switches hashes to 32 bytes. At 32 or more nothing is copied
                // and offset stays at 7, but hashes still become 32 bytes.
                if (!hasBytes(resData, 7, 1))
                {
                    return;
                }
                int extLen = resData[7];
                if (resData[7] < 32)
                {
                    if (!hasBytes(resData, 8, extLen))
                    {
                        return;
                    }
                    // msr_extendedField gets its own array, so it does not share storage with
                    // resData.
                    cData.msr_extendedField = new byte[extLen];
                    Array.Copy(resData, 8, cData.msr_extendedField, 0, extLen);

                    offset += (1 + extLen);
                    if (extLen > 0 && cData.msr_extendedField[0] == (byte)0x01)
                    {
                        hashLength = 32;
                    }
                }
                else
                {
                    hashLength = 32;
                }
            }
            // Encrypted lengths stay 0 for tracks without an encryption flag, which later skips
            // their sections. Below, a clear track is read only when its length is nonzero and its
            // presence bit is set, and offset moves past it so the next section starts right
            // after.
            int t1_enc_len = 0;
            int t2_enc_len = 0;
            int t3_enc_len = 0;
            //Tracks
            if (cData.msr_track1Length > 0 && track1)
            {
                if (!hasBytes(resData, offset, cData.msr_track1Length))
                {
                    return;
                }
                cData.msr_track1 = GardaTia.Common.byteToString(resData, offset, cData.msr_track1Length);
                offset += cData.msr_track1Length;
            }

            // The encrypted length is the track length rounded up to the block size, and it is
            // computed even when the clear track was not present. Length 37 with 8-byte blocks
            // gives pad 3 and 40, and with 16-byte blocks pad 11 and 48. Length 40 with 8-byte
            // blocks gives pad 8, reset to 0, and stays 40.
            if (cData.msr_track1Length > 0 && t1_en)
            {
                int t1_pad = blockSize - cData.msr_track1Length % blockSize;
                if (t1_pad == blockSize)
                {
                    t1_pad = 0;
                }
                t1_enc_len = cData.msr_track1Length + t1_pad;
            }
            if (cData.msr_track2Length > 0 && track2)
            {
                if (!hasBytes(resData, offset, cData.msr_track2Length))
                {
                    return;
                }
                cData.msr_track2 = GardaTia.Common.byteToString(resData, offset, cData.msr_track2Length);
                offset += cData.msr_track2Length;
            }
            if (cData.msr_track2Length > 0 && t2_en)
            {
                int t2_pad = blockSize - cData.msr_track2Length % blockSize;
                if (t2_pad == blockSize)
                {
                    t2_pad = 0;
                }
                t2_enc_len = cData.msr_track2Length + t2_pad;
            }
            if (cData.msr_track3Length > 0 && track3)
            {
                if (!hasBytes(resData, offset, cData.msr_track3Length))
                {
                    return;
                }
                cData.msr_track3 = GardaTia.Common.byteToString(resData, offset, cData.msr_track3Length);
                offset += cData.msr_track3Length;
            }
            if (cData.msr_track3Length > 0 && t3_en)
            {
                int t3_pad = blockSize - cData.msr_track3Length % blockSize;
                if (t3_pad == blockSize)
                {
                    t3_pad = 0;
                }
                t3_enc_len = cData.msr_track3Length + t3_pad;
            }

            // Stops once offset reaches the end; the same check repeats between later sections, so
            // trailing optional fields may simply be absent. Encrypted tracks come next, in order
            // 1, 2, 3, each using the padded length computed above.
            if (offset >= resData.Length)
            {
                return;
            }

            //Encrypted Tracks
            if (t1_en && t1_enc_len > 0)
            {
                if (!hasBytes(resData, offset, t1_enc_len))
                {
                    return;
                }
                cData.msr_encTrack1 = new byte[t1_enc_len];
                Array.Copy(resData, offset, cData.msr_encTrack1, 0, t1_enc_len);
                offset += t1_enc_len;
            }
            if (offset >= resData.Length)
            {
                return;
            }
            if (t2_en && t2_enc_len > 0)
            {
                if (!hasBytes(resData, offset, t2_enc_len))
                {
                    return;
                }
                cData.msr_encTrack2 = new byte[t2_enc_len];
                Array.Copy(resData, offset, cData.msr_encTrack2, 0, t2_enc_len);
                offset += t2_enc_len;
            }
            if (offset >= resData.Length)
            {
                return;
            }
            if (t3_en && t3_enc_len > 0)
            {
                if (!hasBytes(resData, offset, t3_enc_len))
                {
                    return;
                }
                cData.msr_encTrack3 = new byte[t3_enc_len];
                Array.Copy(resData, offset, cData.msr_encTrack3, 0, t3_enc_len);
                offset += t3_enc_len;
            }

            //Session ID
            if (SessionID)
            {
                // The session ID, when flagged, is 8 bytes and sits between the encrypted tracks
                // and the hashes.
                if (!hasBytes(resData, offset, 8))
                {
                    return;
                }
                cData.msr_sessionID = new byte[8];
                Array.Copy(resData, offset, cData.msr_sessionID, 0, 8);
                offset += 8;
            }
            if (offset >= resData.Length)
            {
                return;
            }

            //SHA-1 Hash
            if (t1_hash && cData.msr_track1Length > 0)
            {
                // Each flagged hash is hashLength bytes and is read only for a track whose length
                // is nonzero, so a hash flag on an empty track takes no bytes.
                if (!hasBytes(resData, offset, hashLength))
                {
                    return;
                }
                cData.msr_hashTrack1 = new byte[hashLength];
                Array.Copy(resData, offset, cData.msr_hashTrack1, 0, hashLength);
                offset += hashLength;
            }
            if (offset >= resData.Length)
            {
                return;
            }
            if (t2_hash && cData.msr_track2Length > 0)
            {
                if (!hasBytes(resData, offset, hashLength))
                {
                    return;
                }
                cData.msr_hashTrack2 = new byte[hashLength];
                Array.Copy(resData, offset, cData.msr_hashTrack2, 0, hashLength);
                offset += hashLength;
            }
            if (offset >= resData.Length)
            {
                return;
            }
            if (t3_hash && cData.msr_track3Length > 0)
            {
                if (!hasBytes(resData, offset, hashLength))
                {
                    return;
                }
                cData.msr_hashTrack3 = new byte[hashLength];
                Array.Copy(resData, offset, cData.msr_hashTrack3, 0, hashLength);
                offset += hashLength;
            }
            if (offset >= resData.Length)
            {
                return;
            }
            //Reader Serial Number
            if (serial)
            {
                // The reader serial number is 10 bytes, decoded as UTF-8 text into device_RSN.
                if (!hasBytes(resData, offset, 10))
                {
                    return;
                }
                byte[] device_RSN = new byte[10];
                Array.Copy(resData, offset, device_RSN, 0, 10);
                cData.device_RSN = Encoding.UTF8.GetString(device_RSN);
                offset += 10;
            }
            if (offset >= resData.Length)
            {
                return;
            }
            //KSN
            if (KSN)
            {
                // The KSN is the last section: 10 bytes kept as they are.
                if (!hasBytes(resData, offset, 10))
                {
                    return;
                }
                cData.msr_KSN = new byte[10];
                Array.Copy(resData, offset, cData.msr_KSN, 0, 10);
                offset += 10;
            }
        } //parserEnhancedEncryptionMSRFormat()
        /// <summary>
        /// Reads the plaintext MSR block: a 9-byte header, then each nonzero track in order, each
        /// optionally followed by one 0x0D byte that is skipped. The encryption type is set to NONE
        /// before the length check, so even a buffer that is too short is marked plaintext.
        /// </summary>
        private static void parserPlaintextNGAMSRFormat(GardaTia.ZALNORIATransactionData cData, byte[] resData)
        {
            cData.msr_captureEncryptType = GardaTia.CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_TYPE_NONE;
            if (!hasBytes(resData, 0, 9))
            {
                return;
            }
            // Only header bytes 3 to 5 are used; bytes 0 to 2 and 6 to 8 are not read here.
            cData.msr_track1Length = resData[3];
            cData.msr_track2Length = resData[4];
            cData.msr_track3Length = resData[5];

            int offset = 9;
            if (cData.msr_track1Length > 0)
            {
                if (!hasBytes(resData, offset, cData.msr_track1Length))
                {
                    return;
                }
                cData.msr_track1 = GardaTia.Common.byteToString(resData, offset, cData.msr_track1Length);
                offset += cData.msr_track1Length;
                // Only a single 0x0D directly after the track is skipped. With a 20-byte track 1
                // at offset 9, offset becomes 29, or 30 if byte 29 is 0x0D.
                if (offset < resData.Length && resData[offset] == 0x0d)
                {
                    offset++;
                }
            }
            if (cData.msr_track2Length > 0)
            {
                if (!hasBytes(resData, offset, cData.msr_track2Length))
                {
                    return;
                }
                cData.msr_track2 = GardaTia.Common.byteToString(resData, offset, cData.msr_track2Length);
                // Track 2 is split at '=', and the fifth character after the first '=' is the
                // digit tested below. "=25122010" gives '2', which marks an ICC as present. A part
                // shorter than five characters leaves iccPresent unchanged.
                string[] splitted = cData.msr_track2.Split('=');
                if (splitted != null && splitted.Length > 1)
                {
                    string expiryAndServiceCode = splitted[1];
                    if (expiryAndServiceCode.Length >= 5)
                    {
                        char serviceCodeDigit = expiryAndServiceCode[4];
                        if (serviceCodeDigit == '2' || serviceCodeDigit == '6')
                        {
                            cData.iccPresent = (int)GardaTia.CARD_PRESENSE_Types.CARD_ICC_PRESENT;
                        }

                        // UNKNOWN becomes NOT_PRESENT only here, inside the length check, so
                        // iccPresent can remain UNKNOWN when track 2 has no '=' or too few
                        // characters.
                        if (cData.iccPresent == (int)GardaTia.CARD_PRESENSE_Types.CARD_PRESENT_UNKNOWN)
                        {
                            cData.iccPresent = (int)GardaTia.CARD_PRESENSE_Types.CARD_ICC_NOT_PRESENT;
                        }
                    }
                }

                offset += cData.msr_track2Length;
                if (offset < resData.Length && resData[offset] == 0x0d)
                {
                    offset++;
                }
            }
            if (cData.msr_track3Length > 0)
            {
                if (!hasBytes(resData, offset, cData.msr_track3Length))
                {
                    return;
                }
                cData.msr_track3 = GardaTia.Common.byteToString(resData, offset, cData.msr_track3Length);
                offset += cData.msr_track3Length;
                if (offset < resData.Length && resData[offset] == 0x0d)
                {
                    offset++;
                }
            }
            // Only a buffer whose tracks were all read reaches this line; any early return leaves
            // Event as it was.
            cData.Event = GardaTia.EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_CARD_DATA;
        }
        /// <summary>
        /// Reads the encrypted MSR layout with an 11-byte header: byte 0 bit 0x02 AES (else TDES),
        /// byte 5 encode status, bytes 6 to 8 track lengths, bytes 9 and 10 two flag bytes. The
        /// first flag byte selects the clear tracks (bits 0 to 2) and ICC presence (0x20). The
        /// second selects encrypted tracks (bits 0 to 2), 20-byte hashes (0x08, 0x10, 0x20), an
        /// 8-byte session ID (0x40) and a KSN (0x80).
        /// </summary>
        private static void parserUniPayEncryptionMSRFormat(GardaTia.ZALNORIATransactionData cData, byte[] resData)
        {
            cData.msr_rawData = resData;
            // The whole frame is kept as msr_rawData before this check, so a buffer shorter than
            // the 11-byte header is left with only that field set.
            if (!hasBytes(resData, 0, 11))
            {
                return;
            }
            // Both tests look at the same bit, so exactly one encryption type is set.
            if ((resData[0] & 0x02) == 0x02)
            {
                cData.msr_captureEncryptType = GardaTia.CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_TYPE_AES;
            }
            if ((resData[0] & 0x02) == 0)
            {
                cData.msr_captureEncryptType = GardaTia.CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_TYPE_TDES;
            }
            cData.msr_captureEncodeStatus = resData[5];
            int t1len = resData[6];
            int t2len = resData[7];
            int t3len = resData[8];
            // The flag bytes are held as char only so their bits can be tested; they are never
            // used as text.
            char tflag1 = (char)resData[9];
            char tflag2 = (char)resData[10];
            int blockSize = 8;
            if (cData.msr_captureEncryptType == GardaTia.CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_TYPE_AES)
            {
                blockSize = 16;
            }
            // Bit 0x20 of the first flag byte marks an ICC. As in the other parsers, UNKNOWN turns
            // into NOT_PRESENT only after that test.
            if ((tflag1 & 0x20) == 0x20)
            {
                cData.iccPresent = (int)GardaTia.CARD_PRESENSE_Types.CARD_ICC_PRESENT;
            }

            if (cData.iccPresent == (int)GardaTia.CARD_PRESENSE_Types.CARD_PRESENT_UNKNOWN)
            {
                cData.iccPresent = (int)GardaTia.CARD_PRESENSE_Types.CARD_ICC_NOT_PRESENT;
            }
            // Sections follow the header in fixed order: clear tracks 1 to 3, encrypted tracks 1
            // to 3, session ID, hashes 1 to 3, serial number, KSN.
            int offset = 11;
            if ((tflag1 & 0x01) == 0x01)
            {
                if (!hasBytes(resData, offset, t1len))
                {
                    return;
                }
                // Bytes are widened one by one to char, so each byte becomes the character with
                // the same code rather than going through an Encoding. Track lengths are stored
                // only when the track is read, unlike in the enhanced parser.
                char[] t1char = new char[t1len];
                for (int i = 0; i < t1char.Length; i++)
                {
                    t1char[i] = (char)resData[offset + i];
                }
                offset += t1len;
                cData.msr_track1 = string.Concat(t1char);
                cData.msr_track1Length = t1len;
            }
            if ((tflag1 & 0x02) == 0x02)
            {
                if (!hasBytes(resData, offset, t2len))
                {
                    return;
                }
                char[] t2char = new char[t2len];
                for (int i = 0; i < t2char.Length; i++)
                {
                    t2char[i] = (char)resData[offset + i];
                }
                offset += t2len;
                cData.msr_track2 = string.Concat(t2char);
                cData.msr_track2Length = t2len;
            }
            if ((tflag1 & 0x04) == 0x04)
            {
                if (!hasBytes(resData, offset, t3len))
                {
                    return;
                }
                char[] t3char = new char[t3len];
                for (int i = 0; i < t3char.Length; i++)
                {
                    t3char[i] = (char)resData[offset + i];
                }
                offset += t3len;
                cData.msr_track3 = string.Concat(t3char);
                cData.msr_track3Length = t3len;
            }
            // The encrypted length rounds the clear length up to the block size: 37 gives 40 under
            // TDES and 48 under AES, while a length that is already a multiple, such as 32, stays
            // 32.
            if ((tflag2 & 0x01) == 0x01)
            {
                int t1enclen = blockSize - t1len % blockSize;
                if (t1enclen == blockSize)
                {
                    t1enclen = 0;
                }
                t1enclen = t1enclen + t1len;
                if (!hasBytes(resData, offset, t1enclen))
                {
                    return;
                }
                byte[] t1sdata = new byte[t1enclen];
                for (int i = 0; i < t1sdata.Length; i++)
                {
                    t1sdata[i] = resData[offset + i];
                }
                offset += t1enclen;
                cData.msr_encTrack1 = t1sdata;
            }

            if ((tflag2 & 0x02) == 0x02)
            {
                int t2enclen = blockSize - t2len % blockSize;
                if (t2enclen == blockSize)
                {
                    t2enclen = 0;
                }
                t2enclen = t2enclen + t2len;
                if (!hasBytes(resData, offset, t2enclen))
                {
                    return;
                }
                byte[] t2sdata = new byte[t2enclen];
                for (int i = 0; i < t2sdata.Length; i++)
                {
                    t2sdata[i] = resData[offset + i];
                }
                offset += t2enclen;
                cData.msr_encTrack2 = t2sdata;
            }
            if ((tflag2 & 0x04) == 0x04)
            {
                int t3enclen = blockSize - t3len % blockSize;
                if (t3enclen == blockSize)
                {
                    t3enclen = 0;
                }
                t3enclen = t3enclen + t3len;
                if (!hasBytes(resData, offset, t3enclen))
                {
                    return;
                }
                byte[] t3sdata = new byte[t3enclen];
                for (int i = 0; i < t3sdata.Length; i++)
                {
                    t3sdata[i] = resData[offset + i];
                }
                offset += t3enclen;
                cData.msr_encTrack3 = t3sdata;
            }
            if ((tflag2 & 0x40) == 0x40)
            {
                if (!hasBytes(resData, offset, 8))
                {
                    return;
                }
                byte[] sessionID = new byte[8];
                for (int i = 0; i < sessionID.Length; i++)
                {
                    sessionID[i] = resData[offset + i];
                }
                offset += 8;
                cData.msr_sessionID = sessionID;
            }
            // Hashes in this layout are always 20 bytes, since there is no extended field to widen
            // them.
            if ((tflag2 & 0x08) == 0x08)
            {
                if (!hasBytes(resData, offset, 20))
                {
                    return;
                }
                byte[] t1HashData = new byte[20];
                for (int i = 0; i < t1HashData.Length; i++)
                {
                    t1HashData[i] = resData[offset + i];
                }
                offset += t1HashData.Length;
                cData.msr_hashTrack1 = t1HashData;
            }
            if ((tflag2 & 0x10) == 0x10)
            {
                if (!hasBytes(resData, offset, 20))
                {
                    return;
                }
                byte[] t2HashData = new byte[20];
                for (int i = 0; i < t2HashData.Length; i++)
                {
                    t2HashData[i] = resData[offset + i];
                }
                offset += t2HashData.Length;
                cData.msr_hashTrack2 = t2HashData;
            }
            if ((tflag2 & 0x20) == 0x20)
            {
                if (!hasBytes(resData, offset, 20))
                {
                    return;
                }
                byte[] t3HashData = new byte[20];
                for (int i = 0; i < t3HashData.Length; i++)
                {
                    t3HashData[i] = resData[offset + i];
                }
                offset += t3HashData.Length;
                cData.msr_hashTrack3 = t3HashData;
            }
            // The reader serial number has no flag: it is taken whenever more than 10 bytes
            // remain. The KSN then needs its flag and again more than 10 remaining bytes. With 21
            // bytes left you get a serial number and a KSN; with 20 left, only the serial number.
            if (resData.Length - offset > 10)
            {
                char[] RSN = new char[10];
                for (int i = 0; i < RSN.Length; i++)
                {
                    RSN[i] = (char)resData[offset + i];
                }
                offset += 10;
                cData.device_RSN = string.Concat(RSN);
            }
            if ((tflag2 & 0x80) == 0x80 && (resData.Length - offset) > 10)
            {
                byte[] ksndata = new byte[10];
                for (int i = 0; i < ksndata.Length; i++)
                {
                    ksndata[i] = resData[offset + i];
                }
                offset += ksndata.Length;
                cData.msr_KSN = ksndata;
            }
        }
        /// <summary>
        /// Reads the plaintext layout: byte 0 is a flag byte and the rest is track text, one char
        /// per byte. Callers must pass a non-empty buffer; processReceivedData returns on empty
        /// frames before reaching here.
        /// </summary>
        private static void parserUniPayPlaintextMSRFormat(GardaTia.ZALNORIATransactionData cData, byte[] resData)
        {
            char[] ascTrackData = new char[resData.Length - 1];
            for (int i = 0; i < ascTrackData.Length; i++)
            {
                ascTrackData[i] = (char)resData[i + 1];
            }
            // Bit 1 of byte 0 picks the encrypt type value: 0x00 gives 1 and 0x02 gives 2, cast
            // straight to CAPTURE_ENCRYPT_TYPE.
            cData.msr_captureEncryptType = (GardaTia.CAPTURE_ENCRYPT_TYPE)(((resData[0] & 0x02) >> 1) + 1);
            // Tracks are split only when the text starts with '%'; otherwise the object keeps only
            // the encrypt type.
            if (resData.Length > 1 && resData[1] == (byte)0x25)
            {
                // Each '?' ends a track and is put back on its piece; pieces of one character or
                // less are dropped. "%A1?;23=45?" splits into "%A1", ";23=45" and "", giving track
                // 1 "%A1?", track 2 ";23=45?" and no track 3. A track 3 that itself starts with
                // '%' switches the card type to AAMVA.
                string[] tracks = new string(ascTrackData).Split('?');
                cData.msr_cardType = GardaTia.CAPTURE_ENCODE_TYPE.CAPTURE_ENCODE_TYPE_ISOABA;
                if (tracks.Count() > 0)
                {
                    string track1 = tracks[0];
                    if (track1.Length > 1)
                    {
                        cData.msr_track1 = string.Concat(track1, "?");
                        cData.msr_track1Length = cData.msr_track1.Length;
                    }
                }
                if (tracks.Count() > 1)
                {
                    string track2 = tracks[1];
                    if (track2.Length > 1)
                    {
                        cData.msr_track2 = string.Concat(track2, "?");
                        cData.msr_track2Length = cData.msr_track2.Length;
                    }
                }
                if (tracks.Count() > 2)
                {
                    string track3 = tracks[2];
                    if (track3.Length > 1)
                    {
                        cData.msr_track3 = string.Concat(track3, "?");
                        cData.msr_track3Length = cData.msr_track3.Length;
                        if (cData.msr_track3.StartsWith("%"))
                        {
                            cData.msr_cardType = GardaTia.CAPTURE_ENCODE_TYPE.CAPTURE_ENCODE_TYPE_AAMVA;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Asks Common.checkNotification whether the frame is a notification and returns its
        /// answer, so the caller drops every frame it processed. Only card seated, card not seated
        /// and swipe notifications reset the SDK status and raise a Notification callback carrying
        /// the type. Any other recognised type is consumed without a callback.
        /// </summary>
        private static bool processNotification(byte[] frame)
        {
            GardaTia.EVENT_NOTIFICATION_Types notificationType = GardaTia.EVENT_NOTIFICATION_Types.EVENT_NOTIFICATION_UNKNOWN;
            bool processed = GardaTia.Common.checkNotification(frame, ref notificationType);

            if (processed)
            {
                GardaTia.RETURN_CODE rt = GardaTia.RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                GardaTia.ZALNORIATransactionData eventData = new GardaTia.ZALNORIATransactionData();
                eventData.Notification = notificationType;
                switch (notificationType)
                {
                    case GardaTia.EVENT_NOTIFICATION_Types.EVENT_NOTIFICATION_UNKNOWN:
                        break;
                    case GardaTia.EVENT_NOTIFICATION_Types.EVENT_NOTIFICATION_ICC_Card_Not_Seated:
                    case GardaTia.EVENT_NOTIFICATION_Types.EVENT_NOTIFICATION_ICC_Card_Seated:
                    case GardaTia.EVENT_NOTIFICATION_Types.EVENT_NOTIFICATION_MSR_Swipe_Card:
                        GardaTia.ZALNORIA_Device.resetSDKStatus();
                        GardaTia.ZALNORIA_Device.sendCallback(GardaTia.DeviceState.Notification, null, eventData, null, rt);
                        break;
                    default:
                        break;
                }

            }

            return processed;
        }
        /// <summary>
        /// Runs on the thread-pool task that processReceivedData starts for auto-authentication. It
        /// resets the SDK status first, then asks the shared controller to authenticate with a null
        /// argument.
        /// </summary>
        private static void threadAuthenticate()
        {
            GardaTia.ZALNORIA_Device.resetSDKStatus();
            GardaTia.ZALNORIA_Device.sharedController.emv_authenticateTransaction(null);
        }
        /// <summary>
        /// Entry point for every received frame. Checks run in a fixed order and most of them
        /// return: signature-capture starts and IDG EMV callbacks, notifications, fixed ignorable
        /// frames, the UNIPAY2 protocol, PIN pad results, AUGUSTA 0x11/0x07 frames and cancels.
        /// After those come the EMV branch while emvEvent is set, or the swipe branch while
        /// cardSwiped is set. Frames that reach the end get a final tag pass and one
        /// TransactionData callback, after which cardSwiped and emvEvent are both cleared.
        /// </summary>
        public static void processReceivedData(GardaTia.ZALNORIA_DEVICE_Types sender, byte[] resData)
        {
            bool emvPINEvent = false;
            if (resData.Length == 99 && resData[0] == 0xCC && resData[62] == 0xCC)
            {
                return;//ignore SigCap start notifications
            }
            if (GardaTia.ZALNORIA_Device._protocolType == GardaTia.DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG)
            {
                // Under the IDG protocol, a frame longer than 12 bytes with 0x61 at byte 10 goes
                // to parserEMVCallback on the comm object for the current device and connection
                // type. Nothing below runs for it, not even the notification check.
                if (resData.Length > 12 && resData[10] == 0x61)
                {
                    GardaTia.Profile.getComm(GardaTia.ZALNORIA_Device._deviceType, GardaTia.ZALNORIA_Device._connectionType).parserEMVCallback(resData);
                    return;
                }
            }
            // rt is the code the final TransactionData callback reports. Of the paths that reach
            // that callback, only the contactless result path with 0x02 at byte 10 changes it.
            GardaTia.RETURN_CODE rt = GardaTia.RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            // One cData is filled by whichever path runs and is sent once; parsers called one
            // after another add to it rather than replace it.
            GardaTia.ZALNORIATransactionData cData = new GardaTia.ZALNORIATransactionData();
            // Notifications are handled and reported inside processNotification; returning here
            // keeps them out of the transaction paths.
            if (processNotification(resData))
            {
                return;
            }
            // card_removal is set when an IDG frame leaves the EMV state or the sender is
            // MINISMARTII. Later it switches the reported event from CARD_DATA to EMV_DATA.
            bool card_removal = false;
            if (resData == null)
            {
                return;
            }
            if (resData.Length == 0)
            {
                return;
            }
            // One fixed 7-byte frame, compared as upper-case hex, is dropped without any callback.
            if (resData.Length == 7 && GardaTia.Common.getHexStringFromBytes(resData).ToUpper().Equals("02010006060603"))
            {
                return;
            }
            if (GardaTia.ZALNORIA_Device._protocolType == GardaTia.DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_UNIPAY2) 
            { 
                if (resData != null)
                {
                    // A single 0x18 byte clears cardSwiped and emvEvent and resets the SDK status
                    // without a callback.
                    if (resData.Length == 1 && resData[0] == (byte)0x18)
                    {
                        GardaTia.ZALNORIA_Device.cardSwiped = false;
                        GardaTia.ZALNORIA_Device.emvEvent = false;
                        GardaTia.ZALNORIA_Device.resetSDKStatus();
                        return;
                    }
                    else if (resData.Length > 0x03 && resData[0] == (byte)0x06 && resData[1] == (byte)0x02) 
                    { 
                        // Frames of the form 06 02 hi lo carry a payload whose length is bytes 2
                        // and 3 big-endian, copied raw from byte 4. 06 02 00 03 needs at least 9
                        // bytes and copies bytes 4 to 6. A frame not longer than len + 5 falls
                        // through to the general paths below.
                        int len = resData[2] * 256 + resData[3];
                        if (resData.Length > (len + 5)) 
                        {
                            cData.Event = GardaTia.EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_CARD_DATA;
                            // msr_rawData receives only the payload, without the 06 02 header or
                            // anything after the payload.
                            cData.msr_rawData = new byte[len];
                            Array.Copy(resData, 4, cData.msr_rawData, 0, len);
                            GardaTia.ZALNORIA_Device.resetSDKStatus();
                            // The callback goes out before cardSwiped and emvEvent are cleared,
                            // with a status reset on each side of it.
                            GardaTia.ZALNORIA_Device.sendCallback(GardaTia.DeviceState.TransactionData, null, cData, null, rt);
                            GardaTia.ZALNORIA_Device.cardSwiped = false;
                            GardaTia.ZALNORIA_Device.emvEvent = false;
                            GardaTia.ZALNORIA_Device.resetSDKStatus();
                            return;
                        }
                    }
                }
            }
            // Under IDG, a frame that arrives while emvEvent is set and whose byte 10 is neither
            // 0x60 nor 0x61 switches the state from EMV to swipe. It is then decoded by the
            // cardSwiped branch further down.
            if (GardaTia.ZALNORIA_Device.emvEvent)
            {
                if (GardaTia.ZALNORIA_Device._protocolType == GardaTia.DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG)
                {
                    if (resData.Length > 10)
                    {
                        if (resData[10] != (byte)0x60 && resData[10] != (byte)0x61)
                        {
                            GardaTia.ZALNORIA_Device.emvEvent = false;
                            GardaTia.ZALNORIA_Device.cardSwiped = true;
                            card_removal = true;
                        }
                    }
                }
            }
            // A MINISMARTII frame always sets emvEvent and clears cardSwiped, overriding the step
            // above. Within this call it therefore reaches the emvEvent branch below, unless an
            // earlier check returns first.
            if (sender == GardaTia.ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_MINISMARTII)
            {
                GardaTia.ZALNORIA_Device.emvEvent = true;
                GardaTia.ZALNORIA_Device.cardSwiped = false;
                card_removal = true;

            }
            // While pinpadEvent is set, the frame is matched by sender and exact length. A frame
            // matching none of these shapes continues to the card paths below with pinpadEvent
            // still set.
            if (GardaTia.ZALNORIA_Device.pinpadEvent)
            {
                // UNIPAYIII 35-byte PIN result: the KSN is bytes 12 to 21 and the PIN block bytes
                // 24 to 31, both reported as hex strings.
                if (sender == GardaTia.ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_UNIPAYIII && resData.Length == 35)
                {
                    cData.Event = GardaTia.EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_PIN_DATA;
                    byte[] PinBlock = new byte[8];
                    Array.Copy(resData, 24, PinBlock, 0, 8);
                    cData.pin_pinblock = GardaTia.Common.getHexStringFromBytes(PinBlock);

                    byte[] ksn = new byte[10];
                    Array.Copy(resData, 12, ksn, 0, 10);
                    cData.pin_KSN = GardaTia.Common.getHexStringFromBytes(ksn);
                    GardaTia.ZALNORIA_Device.sendCallback(GardaTia.DeviceState.TransactionData, null, cData, null, rt);
                    GardaTia.ZALNORIA_Device.pinpadEvent = false;
                    GardaTia.ZALNORIA_Device.resetSDKStatus();
                    return;
                }
                else if (sender == GardaTia.ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_UNIPAYIII && resData.Length == 12)
                {
                    cData.Event = GardaTia.EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_PIN_DATA;
                    // UNIPAYIII 12-byte frames carry no PIN data; bytes 4 and 5 choose which state
                    // callback is sent, and both cases clear pinpadEvent and reset the status.
                    if (resData[4] == (byte)0x67 && resData[5] == (byte)0x46)
                    {
                        //Non-PIN Entry 
                        GardaTia.ZALNORIA_Device.sendCallback(GardaTia.DeviceState.SwipeTimeout, null, cData, null, rt);
                    }
                    else
                    {
                        //Bypassed 
                        GardaTia.ZALNORIA_Device.sendCallback(GardaTia.DeviceState.ToSwipe, null, cData, null, rt);
                    }
                    GardaTia.ZALNORIA_Device.pinpadEvent = false;
                    GardaTia.ZALNORIA_Device.resetSDKStatus();
                    return;
                }
                // One fixed frame, compared as hex, is ignored while waiting for PIN data.
                if (GardaTia.Common.getHexStringFromBytes(resData).Equals("0204000657465047f303"))
                {
                    return;
                }
                // Returns only when the frame neither starts with 0x02 nor ends with 0x03; either
                // byte alone is enough to go on to the length checks.
                if (resData[0] != (byte)2 && resData[resData.Length - 1] != (byte)3)
                {
                    return;
                }
                // 43-byte frame: the KSN is bytes 4 to 23 and the PIN block bytes 24 to 39, both
                // taken as text rather than converted to hex. These three length cases clear
                // pinpadEvent but, unlike the UNIPAYIII cases, do not reset the SDK status.
                if (resData.Length == 43)
                {
                    cData.Event = GardaTia.EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_PIN_DATA;
                    cData.pin_KSN = GardaTia.Common.byteToString(resData, 4, 20);
                    cData.pin_pinblock = GardaTia.Common.byteToString(resData, 24, 16);
                    GardaTia.ZALNORIA_Device.sendCallback(GardaTia.DeviceState.TransactionData, null, cData, null, rt);
                    GardaTia.ZALNORIA_Device.pinpadEvent = false;
                    return;
                }
                else if (resData.Length == 24)
                {
                    cData.Event = GardaTia.EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_PIN_DATA;
                    string hexstring = GardaTia.Common.getHexStringFromBytes(resData);
                    // The key entry is cut from the hex string of the whole frame. It starts at
                    // character 10, i.e. byte 5, and byte 4 counts hex characters, not bytes: byte
                    // 4 = 4 takes the hex of bytes 5 and 6.
                    cData.pin_KeyEntry = hexstring.Substring(10, resData[4]);
                    GardaTia.ZALNORIA_Device.sendCallback(GardaTia.DeviceState.TransactionData, null, cData, null, rt);
                    GardaTia.ZALNORIA_Device.pinpadEvent = false;
                    return;
                }
                else if (resData.Length == 9 || resData.Length == 8)
                {
                    cData.Event = GardaTia.EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_PIN_DATA;
                    // The key entry text starts at byte 4 and is Length - 7 characters long: 2 for
                    // a 9-byte frame, 1 for an 8-byte frame.
                    cData.pin_KeyEntry = GardaTia.Common.byteToString(resData, 4, resData.Length - 7);
                    GardaTia.ZALNORIA_Device.sendCallback(GardaTia.DeviceState.TransactionData, null, cData, null, rt);
                    GardaTia.ZALNORIA_Device.pinpadEvent = false;
                    return;
                }
            }
            // For UNIPAYIII, a frame longer than 10 bytes with bit 0x80 in byte 0 marks a swipe;
            // that same bit selects the enhanced MSR parser elsewhere in this method.
            if ((sender == GardaTia.ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_UNIPAYIII) && (resData.Length > 10)
                && (resData[0] & 0x80) == 0x80)
            {
                GardaTia.ZALNORIA_Device.cardSwiped = true;
            }

            // AUGUSTA frames with byte 4 = 0x00 and byte 5 = 0x11 or 0x07 are handled entirely
            // here. The ICC LED is set to mode 0 when _ledStatus is above 0, card_removal takes
            // the old emvEvent, and the state flips from EMV to swipe. Both outcomes are reported
            // as EMV data declined offline, with a reversal only for 0x11. Both also fetch extra
            // tags for a fixed tag list through emv_retrieveTransactionResult.
            if ((sender == GardaTia.ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA) && (resData.Length > 10)
                && (resData[4] == (byte)0x00))
            {
                if (resData[5] == (byte)0x11 || resData[5] == (byte)0x07)
                {
                    GardaTia.ZALNORIA_Device.resetSDKStatus();

                    {
                        if (GardaTia.ZALNORIA_Device._ledStatus > 0)
                        {
                            GardaTia.ZALNORIA_Device.bypassCheck = true;
                            // bypassCheck is raised before every device_controlLED_ICC call in
                            // this method, and _ledStatus is then set to the mode just sent.
                            GardaTia.ZALNORIA_Device.sharedController.device_controlLED_ICC(0, 0);
                            GardaTia.ZALNORIA_Device._ledStatus = 0;
                        }
                    }


                    card_removal = GardaTia.ZALNORIA_Device.emvEvent;
                    GardaTia.ZALNORIA_Device.emvEvent = false;
                    GardaTia.ZALNORIA_Device.cardSwiped = true;
                    if (resData[5] == (byte)0x11 || resData[5] == (byte)0x07)
                    {
                        // When byte 6 is not 0x06 the frame holds tags. Bytes 6 to Length - 4
                        // (Length - 9 bytes) come first, followed by the fetched tags when any are
                        // returned. A 20-byte frame contributes 11 bytes, indices 6 to 16.
                        if (resData[6] != 0x06)
                        {
                            cData.emv_resultCode = GardaTia.EMV_RESULT_CODE.EMV_RESULT_CODE_DECLINED_OFFLINE;
                            if (resData[5] == (byte)0x11)
                            {
                                cData.emv_hasReversal = true;
                            }
                            cData.Event = GardaTia.EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_EMV_DATA;
                            GardaTia.ZALNORIATransactionData resultData = null;
                            GardaTia.ZALNORIA_Device.sharedController.emv_retrieveTransactionResult(GardaTia.Common.getByteArray("9F399F029F039F359F1E9A9C9F339F15"), ref resultData);
                            if (resultData != null && resultData.emv_unencryptedTags != null)
                            {
                                cData.emv_unencryptedTags = new byte[resData.Length - 9 + resultData.emv_unencryptedTags.Length];
                                Array.Copy(resData, 6, cData.emv_unencryptedTags, 0, resData.Length - 9);
                                Array.Copy(resultData.emv_unencryptedTags, 0, cData.emv_unencryptedTags, resData.Length - 9, resultData.emv_unencryptedTags.Length);
                            }
                            else
                            {
                                cData.emv_unencryptedTags = new byte[resData.Length - 9];
                                Array.Copy(resData, 6, cData.emv_unencryptedTags, 0, cData.emv_unencryptedTags.Length);
                            }
                            GardaTia.ZALNORIA_Device.resetSDKStatus();
                            GardaTia.ZALNORIA_Device.sendCallback(GardaTia.DeviceState.TransactionData, null, cData, null, GardaTia.RETURN_CODE.RETURN_CODE_DO_SUCCESS);
                            return;
                        }
                    }
                    // Otherwise the swipe block is bytes 7 to Length - 4 (Length - 10 bytes) and
                    // replaces resData. Bit 0x80 of its first byte chooses the enhanced parser
                    // over the plaintext one. The fetched tags, when present, become the whole
                    // unencrypted tag set.
                    byte swipeStatus = resData[5];
                    byte[] cSwiped = new byte[resData.Length - 10];
                    Array.Copy(resData, 7, cSwiped, 0, cSwiped.Length);
                    resData = cSwiped;
                    if ((resData[0] & 0x80) == 0x80)
                    {
                        parserEnhancedEncryptionMSRFormat(cData, resData);
                    }
                    else
                    {
                        parserPlaintextNGAMSRFormat(cData, resData);
                    }
                    cData.emv_resultCode = GardaTia.EMV_RESULT_CODE.EMV_RESULT_CODE_DECLINED_OFFLINE;
                    if (swipeStatus == (byte)0x11)
                    {
                        cData.emv_hasReversal = true;
                    }
                    cData.Event = GardaTia.EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_EMV_DATA;
                    GardaTia.ZALNORIA_Device.resetSDKStatus();
                    GardaTia.ZALNORIATransactionData swipeResultData = null;
                    GardaTia.ZALNORIA_Device.sharedController.emv_retrieveTransactionResult(GardaTia.Common.getByteArray("9F399F029F039F359F1E9A9C9F339F15"), ref swipeResultData);
                    if (swipeResultData != null && swipeResultData.emv_unencryptedTags != null)
                    {
                        cData.emv_unencryptedTags = new byte[swipeResultData.emv_unencryptedTags.Length];
                        Array.Copy(swipeResultData.emv_unencryptedTags, cData.emv_unencryptedTags, cData.emv_unencryptedTags.Length);
                    }
                    GardaTia.ZALNORIA_Device.resetSDKStatus();
                    GardaTia.ZALNORIA_Device.sendCallback(GardaTia.DeviceState.TransactionData, null, cData, null, GardaTia.RETURN_CODE.RETURN_CODE_DO_SUCCESS);
                    return;
                }
            }
            // For these senders, a frame longer than 10 bytes starting 01 00 or 03 00 also marks a
            // swipe; the contactless decoding under the cardSwiped branch looks for the same
            // shape.
            if ((sender == GardaTia.ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_MINISMARTII)
            || (sender == GardaTia.ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_P3)
            || (sender == GardaTia.ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_UPT)
            || (sender == GardaTia.ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA_MSR_AUDIO))
            {
                if (resData.Length > 10)
                {
                    if (resData[0] == (byte)0x01 || resData[0] == (byte)0x03)
                    {
                        if (resData[1] == (byte)0x00)
                        {
                            GardaTia.ZALNORIA_Device.cardSwiped = true;
                        }
                    }
                }
            }

            // Cancel frames are a single 0x15, or a 9-byte frame with 0x15 at byte 3 and 0x03 at
            // byte 5. The AUGUSTA block does not return, so the cardSwiped and emvEvent checks
            // after it still run and can send a further TransactionCancelled. When neither flag is
            // set, the frame falls through to the paths below.
            if ((resData.Length == 1 && resData[0] == 0x15) ||
                (resData.Length == 9 && resData[3] == 0x15 && resData[5] == (byte)0x03))
            {
                //cancel
                if (GardaTia.ZALNORIA_Device._deviceType == GardaTia.ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA)
                {
                    // The AUGUSTA step acts only when _ledStatus is above 0; otherwise only the
                    // flag checks below apply.
                    if (GardaTia.ZALNORIA_Device._ledStatus > 0)
                    {
                        GardaTia.ZALNORIA_Device.resetSDKStatus();
                        GardaTia.ZALNORIA_Device.bypassCheck = true;
                        GardaTia.ZALNORIA_Device.sharedController.device_controlLED_ICC(2, 500);
                        GardaTia.ZALNORIA_Device._ledStatus = 2;
                        // The LED is set to mode 2 with 500 first. device_listenForCardRemoval
                        // then runs on a thread-pool task, so this method goes on to the callback
                        // without waiting for it.
                        Task.Factory.StartNew(() => { GardaTia.ZALNORIA_Device.sharedController.device_listenForCardRemoval(); }, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default);
                        GardaTia.ZALNORIA_Device.sendCallback(GardaTia.DeviceState.TransactionCancelled, null, null, null, GardaTia.RETURN_CODE.RETURN_CODE_DO_SUCCESS);
                        GardaTia.ZALNORIA_Device.sharedController.emv_cancelTransaction();
                    }
                }

                // For a swipe the cancel callback goes out before msr_cancelMSRSwipe; for EMV it
                // goes out before emv_cancelTransaction.
                if (GardaTia.ZALNORIA_Device.cardSwiped)
                {
                    GardaTia.ZALNORIA_Device.resetSDKStatus();
                    GardaTia.ZALNORIA_Device.sendCallback(GardaTia.DeviceState.TransactionCancelled, null, null, null, GardaTia.RETURN_CODE.RETURN_CODE_DO_SUCCESS);
                    GardaTia.ZALNORIA_Device.sharedController.msr_cancelMSRSwipe();

                    return;
                }
                if (GardaTia.ZALNORIA_Device.emvEvent)
                {
                    GardaTia.ZALNORIA_Device.resetSDKStatus();
                    GardaTia.ZALNORIA_Device.sendCallback(GardaTia.DeviceState.TransactionCancelled, null, null, null, GardaTia.RETURN_CODE.RETURN_CODE_DO_SUCCESS);
                    GardaTia.ZALNORIA_Device.sharedController.emv_cancelTransaction();

                    return;
                }
            }
            // A single 0x83 byte during a swipe cancels it. Here msr_cancelMSRSwipe runs before
            // the TransactionCancelled callback, the reverse of the cancel path above.
            if ((resData.Length == 1 && resData[0] == (byte)0x83) && GardaTia.ZALNORIA_Device.cardSwiped)
            {
                GardaTia.ZALNORIA_Device.resetSDKStatus();
                if (GardaTia.ZALNORIA_Device._deviceType == GardaTia.ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA)
                {
                    if (GardaTia.ZALNORIA_Device._ledStatus > 0)
                    {
                        GardaTia.ZALNORIA_Device.bypassCheck = true;
                        GardaTia.ZALNORIA_Device.sharedController.device_controlLED_ICC(2, 500);
                        GardaTia.ZALNORIA_Device._ledStatus = 2;
                        // Same LED mode 2 and card-removal listener sequence as in the cancel path
                        // above.
                        Task.Factory.StartNew(() => { GardaTia.ZALNORIA_Device.sharedController.device_listenForCardRemoval(); }, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default);
                    }
                }
                GardaTia.ZALNORIA_Device.sharedController.msr_cancelMSRSwipe();
                GardaTia.ZALNORIA_Device.sendCallback(GardaTia.DeviceState.TransactionCancelled, null, null, null, GardaTia.RETURN_CODE.RETURN_CODE_DO_SUCCESS);
                return;
            }
            if (GardaTia.ZALNORIA_Device.emvEvent) //encrypted MSR + EMV
            {
                // AUGUSTA_SP frames that arrive while emvEvent is set are contactless results.
                // Byte 1 is the application, and the TLV data length is bytes 2 and 3
                // little-endian minus 3, copied from byte 4. Bytes 2 and 3 = 20 00 give 29 bytes,
                // indices 4 to 32.
                if (sender == GardaTia.ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA_SP)
                {
                    cData.isCTLS = (int)GardaTia.CTLS_TYPE.CTLS_TYPE_CTLS;
                    cData.ctlsApplication = (GardaTia.CTLS_APPLICATION)resData[1];
                    byte[] emv_data = new byte[resData[2] + (resData[3] * 256) - 3];
                    for (int i = 0; i < emv_data.Length; i++)
                    {
                        emv_data[i] = resData[4 + i];
                    }
                    // The same bytes are parsed twice: processTLVUnencrypted gives the lookup
                    // dictionary used below, and processTLVStream fills cData through its ref
                    // parameter.
                    Dictionary<string, string> dicTmp = GardaTia.Common.processTLVUnencrypted(emv_data);
                    GardaTia.Common.processTLVStream(emv_data, ref cData);
                    string tagString = "";

                    // Tags 1F11 and 1F12 hold track 1 and track 2 as hex; they are turned back
                    // into bytes and decoded as UTF-8. The fifth character after '=' in track 2
                    // sets ICC presence, as in the plaintext parser.
                    if (dicTmp.TryGetValue("1F11", out tagString))
                    {
                        byte[] eData = GardaTia.Common.getByteArray(tagString);
                        cData.msr_track1 = Encoding.UTF8.GetString(eData);
                        cData.msr_track1Length = cData.msr_track1.Length;
                    }

                    if (dicTmp.TryGetValue("1F12", out tagString))
                    {
                        byte[] eData = GardaTia.Common.getByteArray(tagString);
                        cData.msr_track2 = Encoding.UTF8.GetString(eData);
                        cData.msr_track2Length = cData.msr_track2.Length;

                        string[] splitted = cData.msr_track2.Split('=');
                        if (splitted.Length > 1)
                        {
                            char serviceCodeDigit = splitted[1][4];
                            if (serviceCodeDigit == '2' || serviceCodeDigit == '6')
                            {
                                cData.iccPresent = (int)GardaTia.CARD_PRESENSE_Types.CARD_ICC_PRESENT;
                            }

                            if (cData.iccPresent == (int)GardaTia.CARD_PRESENSE_Types.CARD_PRESENT_UNKNOWN)
                            {
                                cData.iccPresent = (int)GardaTia.CARD_PRESENSE_Types.CARD_ICC_NOT_PRESENT;
                            }
                        }
                    }
                    GardaTia.ZALNORIA_Device.emvEvent = false;
                    cData.Event = GardaTia.EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_EMV_DATA;
                    byte[] respSrp = null;
                    // The result code comes from a follow-up "7E26" data command. For a 2-byte
                    // reply, byte 1 is remapped 0x81 to 0x03, 0x82 to 0x00 and 0x84 to 0x04; other
                    // values pass through, and byte 1 is cast to EMV_RESULT_CODE. rt takes the
                    // command's status, but the callback below always reports success.
                    rt = GardaTia.ZALNORIA_Device.sharedController.device_sendDataCommand("7E26", true, ref respSrp);
                    if (rt == GardaTia.RETURN_CODE.RETURN_CODE_DO_SUCCESS && respSrp != null)
                    {
                        if (respSrp.Length == 2)
                        {
                            if (respSrp[1] == (byte)0x81)
                            {
                                respSrp[1] = (byte)0x03;
                            }

                            if (respSrp[1] == (byte)0x82)
                            {
                                respSrp[1] = (byte)0x00;
                            }
                            if (respSrp[1] == (byte)0x84)
                            {
                                respSrp[1] = (byte)0x04;
                            }
                        }

                        cData.emv_resultCode = (GardaTia.EMV_RESULT_CODE)respSrp[1];
                    }
                    GardaTia.ZALNORIA_Device.resetSDKStatus();
                    GardaTia.ZALNORIA_Device.sendCallback(GardaTia.DeviceState.TransactionData, null, cData, null, GardaTia.RETURN_CODE.RETURN_CODE_DO_SUCCESS);
                    return;
                }
                else if (!GardaTia.ZALNORIA_Device.IsEligible(resData) && GardaTia.ZALNORIA_Device._protocolType != GardaTia.DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG)
                {
                    // Outside IDG, a frame that IsEligible rejects ends the EMV wait with
                    // TransactionFailed and RETURN_CODE_ERR_CMD_RESPONSE.
                    GardaTia.ZALNORIA_Device.sendCallback(GardaTia.DeviceState.TransactionFailed, null, null, null, GardaTia.RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE);
                    GardaTia.ZALNORIA_Device.emvEvent = false;
                    GardaTia.ZALNORIA_Device.resetSDKStatus();
                    return;
                }
                // Handles EMV result frames from these three senders. Any other sender reaching
                // this branch falls out of it to the common tail at the end of the method.
                if (sender == GardaTia.ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_UNIPAYIII || sender == GardaTia.ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_MINISMARTII || sender == GardaTia.ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA)
                {
                    if (resData.Length > 5)
                    {
                        // rt is bytes 4 and 5 big-endian, so 12 34 gives 0x1234. A 0x15 at byte 3
                        // turns the frame into TransactionFailed with that code.
                        rt = (GardaTia.RETURN_CODE)(resData[4] * 256 + resData[5]);
                    }
                    if (resData[3] == 0x15)
                    {
                        GardaTia.ZALNORIA_Device.sendCallback(GardaTia.DeviceState.TransactionFailed, null, null, null, rt);
                        GardaTia.ZALNORIA_Device.emvEvent = false;
                        GardaTia.ZALNORIA_Device.resetSDKStatus();
                        // emv_cancelTransaction is called only after the failure callback and the
                        // flag and status reset.
                        GardaTia.ZALNORIA_Device.sharedController.emv_cancelTransaction();
                        return;
                    }
                    int offset = 0;
                    // IDG frames carry 8 more header bytes, so the status byte read at 6 + offset
                    // is byte 14 instead of byte 6.
                    if (GardaTia.ZALNORIA_Device._protocolType == GardaTia.DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG)
                    {
                        offset = 8;
                    }
                    // In the status byte, bit 0 clear means an ICC is present, and bits 1 and 2
                    // both clear mean TDES; otherwise the mode stays AES.
                    if ((resData[6 + offset] & 0x01) == 0x00)
                    {
                        cData.iccPresent = (int)GardaTia.CARD_PRESENSE_Types.CARD_ICC_PRESENT;
                    }

                    if (cData.iccPresent == (int)GardaTia.CARD_PRESENSE_Types.CARD_PRESENT_UNKNOWN)
                    {
                        cData.iccPresent = (int)GardaTia.CARD_PRESENSE_Types.CARD_ICC_NOT_PRESENT;
                    }
                    cData.emv_encryptionMode = GardaTia.EMV_ENCRYPTION_MODE.EMV_ENCRYPTION_MODE_AES;
                    if ((resData[6 + offset] & 0x06) == 0x00)
                    {
                        cData.emv_encryptionMode = GardaTia.EMV_ENCRYPTION_MODE.EMV_ENCRYPTION_MODE_TDES;
                    }
                    GardaTia.ZALNORIA_Device.emvEvent = false;

                    // Where the tag block sits: normally from byte 7 for Length - 10 bytes, so 50
                    // bytes give 40 tag bytes. Under IDG the length is bytes 12 and 13 big-endian
                    // minus 1, starting at byte 15. For UNIPAYIII, offset 5 puts the start at byte
                    // 12, and the length is bytes 10 and 11 little-endian. A MAC follows when the
                    // total in bytes 8 and 9 little-endian exceeds that length by exactly 32, such
                    // as 132 against 100.
                    int tagsLength = resData.Length - 10;
                    if (GardaTia.ZALNORIA_Device._protocolType == GardaTia.DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG)
                    {
                        tagsLength = resData[12] * 256 + resData[13] - 1;
                        if (tagsLength < 0)
                        {
                            // A negative IDG length, which happens only when bytes 12 and 13 are
                            // both zero, stops with a status reset and no callback.
                            GardaTia.ZALNORIA_Device.resetSDKStatus();
                            return;
                        }
                    }
                    bool hasMAC = false;
                    if (sender == GardaTia.ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_UNIPAYIII)
                    {
                        offset = 5;
                        tagsLength = resData[11] * 256 + resData[10];
                        hasMAC = (resData[9] * 256 + resData[8] - tagsLength) == 32;
                    }
                    // A block above 2000 bytes, or one that does not fit in the frame, ends
                    // processing with only a status reset and no callback.
                    if (tagsLength > 2000 || !hasBytes(resData, 7 + offset, tagsLength))
                    {
                        GardaTia.ZALNORIA_Device.resetSDKStatus();
                        return;
                    }
                    byte[] tags = new byte[tagsLength];
                    Array.Copy(resData, 7 + offset, tags, 0, tags.Length);
                    // After the tags and two more bytes comes a 16-byte MAC; 20 bytes past the
                    // tags comes a 10-byte MAC KSN. The 28-byte check from the MAC start covers
                    // both.
                    if (hasMAC && hasBytes(resData, 7 + offset + tagsLength + 2, 28))
                    {
                        cData.mac = new byte[16];
                        Array.Copy(resData, 7 + offset + tags.Length + 2, cData.mac, 0, 16);

                        cData.macKSN = new byte[10];
                        Array.Copy(resData, 7 + offset + tags.Length + 20, cData.macKSN, 0, 10);
                    }

                    // The tag block is copied into the shared ZALNORIA_Device._tagQueue before it
                    // is parsed into cData, so that field holds the tags of the last EMV result
                    // frame.
                    GardaTia.ZALNORIA_Device._tagQueue = new byte[tags.Length];
                    Array.Copy(tags, GardaTia.ZALNORIA_Device._tagQueue, tags.Length);
                    GardaTia.Common.processTLVStream(GardaTia.ZALNORIA_Device._tagQueue, ref cData);
                    // DECLINED is the starting value; DFEE25 or the fallback below can replace it.
                    GardaTia.EMV_RESULT_CODE resultCode = GardaTia.EMV_RESULT_CODE.EMV_RESULT_CODE_DECLINED;

                    bool foundTLV = false;
                    // DFEE25, when exactly 4 hex digits, splits into flags and result: bit 0x0200
                    // is a reversal, bit 0x0100 an advise, and the rest, masked with 0xFCFF, is
                    // the result code. "0203" gives a reversal, no advise and result 0x0003.
                    // Finding it skips the fallback below.
                    if (cData.emv_unencryptedTags != null && cData.emv_unencryptedTags.Length > 4)
                    {
                        Dictionary<string, string> pTLV = GardaTia.Common.processTLVUnencrypted(cData.emv_unencryptedTags);
                        if (pTLV != null)
                        {
                            string eTags = "";
                            // TryGetValue sets eTags to null when the tag is absent, and the null
                            // check below relies on that.
                            pTLV.TryGetValue("DFEE25", out eTags);
                            if (eTags != null && eTags.Length == 4)
                            {
                                int res = int.Parse(eTags, System.Globalization.NumberStyles.HexNumber);
                                cData.emv_hasReversal = (res & 0x0200) == 0x0200;
                                cData.emv_hasAdvise = (res & 0x0100) == 0x0100;
                                resultCode = (GardaTia.EMV_RESULT_CODE)(res & 0xFCFF);
                                foundTLV = true;
                            }

                            string msrTags = "";
                            pTLV.TryGetValue("DFEE23", out msrTags);
                            // DFEE23 holds an MSR block in hex. Its first 3 and last 3 bytes are
                            // dropped and the middle goes to the enhanced parser; a 40-byte value
                            // leaves bytes 3 to 36.
                            if (msrTags != null && msrTags.Length > 6)
                            {
                                byte[] mData = GardaTia.Common.getByteArray(msrTags);
                                byte[] tData = new byte[mData.Length - 6];
                                Array.Copy(mData, 3, tData, 0, tData.Length);
                                parserEnhancedEncryptionMSRFormat(cData, tData);
                            }

                            string ctlsTag = "";
                            pTLV.TryGetValue("DFEE26", out ctlsTag);
                            // First byte of DFEE26: bit 0 means contactless, otherwise contact if
                            // isCTLS is still NONE. Bit 1 chooses value 2 over 1 for both
                            // encryption fields, and bit 7 clear forces capture encryption to
                            // NONE. 0x83 gives contactless with value 2, while 0x02 gives contact,
                            // EMV mode 2 and no capture encryption.
                            if (ctlsTag != null && ctlsTag.Length > 0)
                            {
                                byte mData = GardaTia.Common.getByteArray(ctlsTag)[0];
                                if ((mData & 0x01) == 1)
                                {
                                    cData.isCTLS = (int)GardaTia.CTLS_TYPE.CTLS_TYPE_CTLS;
                                }
                                if (cData.isCTLS == (int)GardaTia.CTLS_TYPE.CTLS_TYPE_NONE)
                                {
                                    cData.isCTLS = (int)GardaTia.CTLS_TYPE.CTLS_TYPE_CONTACT;
                                }

                                cData.msr_captureEncryptType = (GardaTia.CAPTURE_ENCRYPT_TYPE)((mData >> 1 & 1) + 1);
                                cData.emv_encryptionMode = (GardaTia.EMV_ENCRYPTION_MODE)((mData >> 1 & 1) + 1);
                                if ((mData & 0x80) == 0)
                                {
                                    cData.msr_captureEncryptType = GardaTia.CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_TYPE_NONE;
                                }
                            }
                        }
                    }

                    // Without DFEE25 the result falls back to bytes 4 and 5 big-endian outside
                    // IDG; under IDG it is DECLINED.
                    if (!foundTLV)
                    {
                        if (GardaTia.ZALNORIA_Device._protocolType != GardaTia.DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG)
                        {
                            resultCode = (GardaTia.EMV_RESULT_CODE)(resData[4] * 256 + resData[5]);
                        }
                        else
                        {
                            if ((resData[14] & 0x01) == 0x01 || (resData[14] & 0x08) == 0x08)
                            {
                                resultCode = GardaTia.EMV_RESULT_CODE.EMV_RESULT_CODE_DECLINED;
                            }
                        }
                    }
                    cData.emv_resultCode = resultCode;

                    GardaTia.ZALNORIA_Device.emvEvent = false;
                    cData.Event = GardaTia.EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_EMV_DATA;
                    // There are three outcomes. Declined offline is reported at once. An
                    // authenticate result with _autoAuthenticate set starts threadAuthenticate on
                    // the thread pool and returns with no callback; that task does the status
                    // reset. Anything else sets the AUGUSTA LED to mode 2 and listens for card
                    // removal, unless the result is go-online or authenticate. It then reports
                    // unless _bypassCompletion is set, and _bypassCompletion is cleared either
                    // way, so it suppresses one report only.
                    if (resultCode == GardaTia.EMV_RESULT_CODE.EMV_RESULT_CODE_DECLINED_OFFLINE)
                    {
                        GardaTia.ZALNORIA_Device.sendCallback(GardaTia.DeviceState.TransactionData, null, cData, null, GardaTia.RETURN_CODE.RETURN_CODE_DO_SUCCESS);
                        GardaTia.ZALNORIA_Device.resetSDKStatus();
                        return;
                    }
                    else if (resultCode == GardaTia.EMV_RESULT_CODE.EMV_RESULT_CODE_AUTHENTICATE_TRANSACTION && GardaTia.ZALNORIA_Device._autoAuthenticate == true)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            threadAuthenticate();
                        }, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default);
                        return;
                    }
                    else
                    {
                        {
                            if (GardaTia.ZALNORIA_Device._deviceType == GardaTia.ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA)
                            {
                                if (GardaTia.ZALNORIA_Device._ledStatus > 0)
                                {
                                    if (resultCode != GardaTia.EMV_RESULT_CODE.EMV_RESULT_CODE_GO_ONLINE && resultCode != GardaTia.EMV_RESULT_CODE.EMV_RESULT_CODE_AUTHENTICATE_TRANSACTION)
                                    {
                                        GardaTia.ZALNORIA_Device.bypassCheck = true;
                                        GardaTia.ZALNORIA_Device.sharedController.device_controlLED_ICC(2, 500);
                                        GardaTia.ZALNORIA_Device._ledStatus = 2;
                                        Task.Factory.StartNew(() => { GardaTia.ZALNORIA_Device.sharedController.device_listenForCardRemoval(); }, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default);
                                    }
                                }
                            }
                        }
                        if (GardaTia.ZALNORIA_Device._bypassCompletion == false)
                        {
                            GardaTia.ZALNORIA_Device.sendCallback(GardaTia.DeviceState.TransactionData, null, cData, null, GardaTia.RETURN_CODE.RETURN_CODE_DO_SUCCESS);
                        }
                        GardaTia.ZALNORIA_Device._bypassCompletion = false;
                        GardaTia.ZALNORIA_Device.resetSDKStatus();
                        return;
                    }
                }
            }
            else if (GardaTia.ZALNORIA_Device.cardSwiped)
            {
                // UNIPAYIII swipes go straight to the enhanced parser with the whole frame, and
                // the raw frame is kept.
                if (sender == GardaTia.ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_UNIPAYIII)
                {
                    cData.msr_rawData = resData;
                    cData.Event = GardaTia.EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_CARD_DATA;
                    parserEnhancedEncryptionMSRFormat(cData, resData);
                }
                else if (sender == GardaTia.ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA || sender == GardaTia.ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA_MSR)
                {
                    cData.msr_rawData = resData;
                    cData.Event = GardaTia.EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_CARD_DATA;
                    // When card_removal was set earlier in this call, the swipe is reported as
                    // EMV_DATA.
                    if (card_removal)
                    {
                        cData.Event = GardaTia.EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_EMV_DATA;
                    }
                    // The status is reset and the AUGUSTA LED set to mode 0 before the frame is
                    // examined, so even the error replies below leave the LED in that mode.
                    GardaTia.ZALNORIA_Device.resetSDKStatus();
                    if (GardaTia.ZALNORIA_Device._deviceType == GardaTia.ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA)
                    {
                        if (GardaTia.ZALNORIA_Device._ledStatus > 0)
                        {
                            GardaTia.ZALNORIA_Device.bypassCheck = true;
                            GardaTia.ZALNORIA_Device.sharedController.device_controlLED_ICC(0, 0);
                            GardaTia.ZALNORIA_Device._ledStatus = 0;
                        }
                    }
                    // Error replies are recognised by length: 9 bytes with 0x15 at byte 3 and the
                    // code in bytes 4 and 5; 3 bytes as 15 hi lo; or 10 bytes with 0x15 at byte 4
                    // and the code in bytes 5 and 6. The 10-byte case leaves cardSwiped set and
                    // sends no data object.
                    if (resData.Length == 9) //error
                    {
                        if ((byte)0x15 == resData[3])
                        {
                            GardaTia.ZALNORIA_Device.cardSwiped = false;
                            GardaTia.ZALNORIA_Device.sendCallback(GardaTia.DeviceState.TransactionFailed, null, cData, null, (GardaTia.RETURN_CODE)(resData[4] * 256 + resData[5]));
                            GardaTia.ZALNORIA_Device.resetSDKStatus();
                            return;
                        }
                    }
                    else if (resData.Length == 3)
                    {
                        if ((byte)0x15 == resData[0])
                        {
                            GardaTia.ZALNORIA_Device.cardSwiped = false;
                            GardaTia.ZALNORIA_Device.sendCallback(GardaTia.DeviceState.TransactionFailed, null, cData, null, (GardaTia.RETURN_CODE)(resData[1] * 256 + resData[2]));
                            GardaTia.ZALNORIA_Device.resetSDKStatus();
                            return;
                        }
                    }
                    else if (resData.Length == 10)
                    {
                        if ((byte)0x15 == resData[4])
                        {
                            GardaTia.ZALNORIA_Device.sendCallback(GardaTia.DeviceState.TransactionFailed, null, null, null, (GardaTia.RETURN_CODE)(resData[5] * 256 + resData[6]));
                            GardaTia.ZALNORIA_Device.resetSDKStatus();
                            return;
                        }
                    }
                    else if (sender == GardaTia.ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA)
                    {
                        if (!emvPINEvent) //no EMV
                        {
                            // Without EMV, a frame longer than 10 bytes whose byte 3 is not 0x06
                            // holds the encrypted block at bytes 3 to Length - 4 (Length - 6
                            // bytes). Otherwise byte 3 is an ACK. Raw data is then bytes 13 to
                            // Length - 4 and the swipe block bytes 4 to Length - 4, with bit 0x80
                            // of its first byte choosing the parser.
                            if (resData.Length > 10 && resData[3] != 0x06)
                            {
                                //Data
                                byte[] cSwiped = new byte[resData.Length - 6];
                                Array.Copy(resData, 3, cSwiped, 0, cSwiped.Length);
                                parserEnhancedEncryptionMSRFormat(cData, cSwiped);
                            }
                            else
                            {
                                cData.msr_rawData = new byte[resData.Length - 16];
                                Array.Copy(resData, 13, cData.msr_rawData, 0, cData.msr_rawData.Length);

                                byte[] cSwiped = new byte[resData.Length - 7];
                                Array.Copy(resData, 4, cSwiped, 0, cSwiped.Length);
                                if ((cSwiped[0] & 0x80) == 0x80)
                                {
                                    parserEnhancedEncryptionMSRFormat(cData, cSwiped);
                                }
                                else
                                {
                                    parserPlaintextNGAMSRFormat(cData, cSwiped);
                                }
                            }
                        }
                        else //EMV + MSR
                        {
                            // With EMV, the whole frame goes to the enhanced parser when MSR
                            // encryption is enabled and a data key exists. Otherwise raw data runs
                            // from byte 9 to the end, and bit 0x80 of byte 0 chooses the parser.
                            if (resData.Length > 10 && true == GardaTia.ZALNORIA_Device.isMSREncryptionEnabled && true == GardaTia.ZALNORIA_Device.isCheckDataKeyExist)
                            {
                                parserEnhancedEncryptionMSRFormat(cData, resData); //encryption parser
                            }
                            else
                            {
                                cData.msr_rawData = new byte[resData.Length - 9];
                                Array.Copy(resData, 9, cData.msr_rawData, 0, cData.msr_rawData.Length);

                                if ((resData[0] & 0x80) == 0x80)
                                {
                                    parserEnhancedEncryptionMSRFormat(cData, resData);
                                }
                                else
                                {
                                    parserPlaintextNGAMSRFormat(cData, resData);
                                }
                            }
                        }
                    }
                    else
                    {
                        // A frame ending in 0x0D with a nonzero first byte is plain track text
                        // without a flag byte. A 0x00 is put in front so it takes the plaintext
                        // path: 25 ... 0D becomes 00 25 ... 0D.
                        if (resData[resData.Length - 1] == 0xD && resData[0] != 0)
                        {
                            byte[] cSwiped = (byte[])resData.Clone();
                            resData = new byte[cSwiped.Length + 1];
                            Buffer.BlockCopy(cSwiped, 0, resData, 1, cSwiped.Length);
                            resData[0] = 0;
                        }
                        if (resData[0] == 0x00)
                        {
                            parserUniPayPlaintextMSRFormat(cData, resData);
                        }
                        else if ((resData[0] & 0x04) == 0x04)
                        {
                            // Bit 0x04 marks the encrypted layout. When IsEligible rejects the
                            // bytes after the flag byte, the frame is reported only as an MSR
                            // notification event. A first byte matching neither form leaves cData
                            // holding just the raw frame.
                            byte[] notifyChk = new byte[resData.Length - 1];
                            for (int i = 0; i < notifyChk.Length; i++)
                            {
                                notifyChk[i] = resData[i + 1];
                            }
                            if (!GardaTia.ZALNORIA_Device.IsEligible(notifyChk))
                            {
                                cData.Event = GardaTia.EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_MSR_NOTIFICATION;
                            }
                            else
                            {
                                parserUniPayEncryptionMSRFormat(cData, resData);
                            }
                        }
                    }
                }
                //support CTLS-HCE cards
                if ((sender == GardaTia.ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_MINISMARTII)
                || (sender == GardaTia.ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_P3)
                || (sender == GardaTia.ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_UPT)
                || (sender == GardaTia.ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA_MSR_AUDIO))
                {
                    // Contactless decoding for frames longer than 10 bytes that start 01 00 or 03
                    // 00. The TLV shape needs 01 00 with FF EE 12 at bytes 4 to 6, and the text
                    // shape needs 01 00 with byte 3 above 0x1F. Everything else takes the
                    // length-prefixed record shape. Byte 2 is the contactless application in all
                    // three.
                    if (resData.Length > 10)
                    {
                        if (resData[0] == (byte)0x01 || resData[0] == (byte)0x03)
                        {
                            if (resData[1] == (byte)0x00)
                            {
                                // TLV shape: byte 3 bit 0 means contactless and bit 1 AES. The
                                // stream runs from byte 4 and leaves out the last two bytes of the
                                // frame.
                                if (resData[0] == (byte)0x01 && resData[1] == (byte)0x00 && resData[4] == (byte)0xff && resData[5] == (byte)0xEE && resData[6] == (byte)0x12)
                                {//CTLS
                                    cData.ctlsApplication = (GardaTia.CTLS_APPLICATION)resData[2];
                                    if ((resData[3] & (byte)0x01) == (byte)0x01)
                                    {
                                        cData.isCTLS = (int)GardaTia.CTLS_TYPE.CTLS_TYPE_CTLS;
                                    }
                                    // As in the other shapes, contact is filled in only while
                                    // isCTLS is still NONE.
                                    if (cData.isCTLS == (int)GardaTia.CTLS_TYPE.CTLS_TYPE_NONE)
                                    {
                                        cData.isCTLS = (int)GardaTia.CTLS_TYPE.CTLS_TYPE_CONTACT;
                                    }
                                    cData.emv_encryptionMode = GardaTia.EMV_ENCRYPTION_MODE.EMV_ENCRYPTION_MODE_TDES;
                                    if ((resData[3] & (byte)0x02) == (byte)0x02)
                                    {
                                        cData.emv_encryptionMode = GardaTia.EMV_ENCRYPTION_MODE.EMV_ENCRYPTION_MODE_AES;
                                    }
                                    GardaTia.Common.processTLVStream(GardaTia.Common.subBytes(resData, 4, resData.Length - 6), ref cData);
                                    cData.Event = GardaTia.EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_CARD_DATA;
                                }
                                else if (resData[0] == (byte)0x01 && resData[1] == (byte)0x00 && resData[3] > (byte)0x1F)
                                {//NGA CTLS
                                    cData.ctlsApplication = (GardaTia.CTLS_APPLICATION)resData[2];
                                    // In the text and record shapes, any application other than
                                    // NONE counts as contactless.
                                    if (cData.ctlsApplication != GardaTia.CTLS_APPLICATION.CTLS_APPLICATION_NONE)
                                    {
                                        cData.isCTLS = (int)GardaTia.CTLS_TYPE.CTLS_TYPE_CTLS;
                                    }
                                    if (cData.isCTLS == (int)GardaTia.CTLS_TYPE.CTLS_TYPE_NONE)
                                    {
                                        cData.isCTLS = (int)GardaTia.CTLS_TYPE.CTLS_TYPE_CONTACT;
                                    }
                                    // Text shape: the frame from byte 3, minus its last two bytes,
                                    // is read as text and split at ';'. The first piece is track
                                    // 1, and the second, with ';' put back, is track 2.
                                    // "%A1?;23=4512201?" gives track 1 "%A1?" and track 2
                                    // ";23=4512201?". Its fifth character after '=' is '2', so an
                                    // ICC counts as present.
                                    string[] tData = GardaTia.Common.byteToString(resData, 3, resData.Length - 5).Split(';');

                                    if (tData.Count() > 0)
                                    {
                                        cData.msr_track1 = tData[0];
                                        cData.msr_track1Length = cData.msr_track1.Length;
                                    }
                                    if (tData.Count() > 1)
                                    {
                                        cData.msr_track2 = string.Concat(";", tData[1]);
                                        cData.msr_track2Length = cData.msr_track2.Length;

                                        if (cData.msr_track2Length > 0)
                                        {
                                            string[] splitted = cData.msr_track2.Split('=');
                                            if (splitted.Length > 1)
                                            {
                                                char serviceCodeDigit = splitted[1][4];
                                                if (serviceCodeDigit == '2' || serviceCodeDigit == '6')
                                                {
                                                    cData.iccPresent = (int)GardaTia.CARD_PRESENSE_Types.CARD_ICC_PRESENT;
                                                }

                                                if (cData.iccPresent == (int)GardaTia.CARD_PRESENSE_Types.CARD_PRESENT_UNKNOWN)
                                                {
                                                    cData.iccPresent = (int)GardaTia.CARD_PRESENSE_Types.CARD_ICC_NOT_PRESENT;
                                                }
                                            }
                                        }
                                    }
                                    // The whole frame, header included, is kept as raw data for
                                    // the text shape.
                                    cData.msr_rawData = new byte[resData.Length];
                                    Array.Copy(resData, cData.msr_rawData, resData.Length);
                                    cData.Event = GardaTia.EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_CARD_DATA;
                                }
                                else
                                {
                                    cData.ctlsApplication = (GardaTia.CTLS_APPLICATION)resData[2];
                                    if (cData.ctlsApplication != GardaTia.CTLS_APPLICATION.CTLS_APPLICATION_NONE)
                                    {
                                        cData.isCTLS = (int)GardaTia.CTLS_TYPE.CTLS_TYPE_CTLS;
                                    }
                                    if (cData.isCTLS == (int)GardaTia.CTLS_TYPE.CTLS_TYPE_NONE)
                                    {
                                        cData.isCTLS = (int)GardaTia.CTLS_TYPE.CTLS_TYPE_CONTACT;
                                    }

                                    // Record shape: bytes 3 and 4 big-endian give the body length,
                                    // and the body starts at byte 5, so it ends before byte dLen +
                                    // 5. It holds the track 1 length and text, the track 2 length
                                    // and text, an optional marked record, then TLVs. dLen 0x0040
                                    // covers bytes 5 to 68. On P3 the result is always marked
                                    // contactless.
                                    int dLen = resData[3] * 256 + resData[4];
                                    int offset = 5;
                                    if (GardaTia.ZALNORIA_Device._deviceType == GardaTia.ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_P3)
                                    {
                                        cData.isCTLS = (int)GardaTia.CTLS_TYPE.CTLS_TYPE_CTLS;
                                    }

                                    // Raw data is the dLen-byte body starting at byte 5.
                                    cData.msr_rawData = GardaTia.Common.subBytes(resData, offset, dLen);

                                    if (dLen > 0 && hasBytes(resData, offset, dLen))
                                    {
                                        // offset++ reads each length byte and moves past it in one
                                        // step. Track data is read only when the length is nonzero
                                        // and fits, but the length is stored either way.
                                        int t1len = resData[offset++];
                                        cData.msr_track1Length = t1len;
                                        if (t1len > 0 && hasBytes(resData, offset, t1len))
                                        {
                                            cData.msr_track1 = GardaTia.Common.byteToString(resData, offset, t1len);
                                            offset += t1len;
                                        }
                                        // Each later part is read only while offset is still
                                        // inside the body, so a body holding just track 1 stops
                                        // there.
                                        if (offset < (dLen + 5))
                                        {
                                            int t2len = resData[offset++];
                                            cData.msr_track2Length = t2len;
                                            if (t2len > 0 && hasBytes(resData, offset, t2len))
                                            {
                                                cData.msr_track2 = GardaTia.Common.byteToString(resData, offset, t2len);
                                                string[] splitted = cData.msr_track2.Split('=');
                                                if (splitted.Length > 1)
                                                {
                                                    char serviceCodeDigit = splitted[1][4];
                                                    if (serviceCodeDigit == '2' || serviceCodeDigit == '6')
                                                    {
                                                        cData.iccPresent = (int)GardaTia.CARD_PRESENSE_Types.CARD_ICC_PRESENT;
                                                    }

                                                    if (cData.iccPresent == (int)GardaTia.CARD_PRESENSE_Types.CARD_PRESENT_UNKNOWN)
                                                    {
                                                        cData.iccPresent = (int)GardaTia.CARD_PRESENSE_Types.CARD_ICC_NOT_PRESENT;
                                                    }
                                                }
                                                offset += t2len;
                                            }
                                        }
                                        if (offset < (dLen + 5))
                                        {
                                            // After the tracks, a 0x01 marker introduces a record.
                                            // Its length byte may be 0x81 followed by one length
                                            // byte, or 0x82 followed by two big-endian ones, so 82
                                            // 01 10 gives 272. Any other marker byte is simply
                                            // skipped.
                                            int marker = resData[offset++];//skip tags
                                            if (marker == 0x01 && hasBytes(resData, offset, 2))
                                            {
                                                //long jump; 01 F MM LL ... LL
                                                offset++;
                                                int tlen = resData[offset++];
                                                if (tlen == 0x81 && hasBytes(resData, offset, 1))
                                                {
                                                    tlen = resData[offset++];
                                                }

                                                if (tlen == 0x82 && hasBytes(resData, offset, 2))
                                                {
                                                    byte lengthHi = resData[offset++];
                                                    byte lengthLo = resData[offset++];
                                                    tlen = lengthHi * 256 + lengthLo;
                                                }

                                                if (hasBytes(resData, offset, tlen))
                                                {
                                                    // Only the "unencrypted" part of the parsed record
                                                    // is encoded into emv_clearingRecord; offset moves
                                                    // past the stated length even when the record did
                                                    // not fit.
                                                    Dictionary<string, Dictionary<string, string>> dTLV = GardaTia.Common.processTLV(GardaTia.Common.subBytes(resData, offset, tlen));
                                                    Dictionary<string, string> d1TLV = new Dictionary<string, string>();
                                                    dTLV.TryGetValue("unencrypted", out d1TLV);

                                                    cData.emv_clearingRecord = GardaTia.Common.encodeTags(d1TLV);
                                                }
                                                offset += tlen;
                                            }
                                        }

                                        if (offset < (dLen + 5))
                                        {
                                            // The remaining bytes, minus the last two of the
                                            // frame, are parsed as a TLV stream. If the
                                            // unencrypted tags then hold FFEE01 with an inner DF30
                                            // other than "00", the result is set to contact,
                                            // overriding the contactless mark set earlier.
                                            GardaTia.Common.processTLVStream(GardaTia.Common.subBytes(resData, offset, resData.Length - 2 - offset), ref cData);
                                            Dictionary<string, string> pTLV = null;
                                            if (cData != null && cData.emv_unencryptedTags != null)
                                            {
                                                pTLV = GardaTia.Common.processTLVUnencrypted(cData.emv_unencryptedTags);
                                            }
                                            if (pTLV != null)
                                            {
                                                string ctlsTag = "";
                                                pTLV.TryGetValue("FFEE01", out ctlsTag);
                                                if (ctlsTag != null)
                                                {
                                                    // FFEE01 holds nested tags as hex, so its value is
                                                    // turned back into bytes and parsed again to find
                                                    // DF30.
                                                    Dictionary<string, string> rTLV = GardaTia.Common.processTLVUnencrypted(GardaTia.Common.getByteArray(ctlsTag));
                                                    if (rTLV != null)
                                                    {
                                                        rTLV.TryGetValue("DF30", out ctlsTag);
                                                        if (ctlsTag != null && !ctlsTag.Equals("00"))
                                                        {
                                                            cData.isCTLS = (int)GardaTia.CTLS_TYPE.CTLS_TYPE_CONTACT;
                                                        }
                                                    }
                                                }
                                            }

                                            cData.Event = GardaTia.EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_CARD_DATA;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                if ((sender == GardaTia.ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_MINISMARTII)
                || (sender == GardaTia.ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_P3)
                || (sender == GardaTia.ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_UPT)
                || (sender == GardaTia.ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_AUGUSTA_MSR_AUDIO))
                {
                    if (resData.Length > 10)
                    {
                        // Frames with a fixed 4-byte header and 0x02 at byte 10 are contactless
                        // results. Byte 11 is the response code: rt becomes 0x0C00 plus that code,
                        // or success for 0, so 0x23 gives 0x0C23 and a DECLINED result.
                        if (resData[0] == 0x56 && resData[1] == 0x69 && resData[2] == 0x56 && resData[3] == 0x4F && resData[10] == (byte)0x02)
                        {//CTLS cards
                            byte respCode = resData[11];
                            rt = (GardaTia.RETURN_CODE)((0x0C << 8) + respCode);
                            if (respCode == (byte)0x00)
                            {
                                rt = GardaTia.RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                            }

                            // Response codes map to results: 0x00 approved offline, 0x30 go
                            // online, 0x23 and 0x57 declined, 0x0A declined offline, and 0x01
                            // timeout for UPT only. Other codes leave emv_resultCode as it was.
                            if (sender == GardaTia.ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_UPT && respCode == (byte)0x01)//timeout
                            {
                                cData.emv_resultCode = GardaTia.EMV_RESULT_CODE.EMV_RESULT_CODE_TIMEOUT;
                            }

                            if (respCode == (byte)0x00)
                            {
                                cData.emv_resultCode = GardaTia.EMV_RESULT_CODE.EMV_RESULT_CODE_APPROVED_OFFLINE;
                            }
                            if (respCode == (byte)0x30)
                            {
                                cData.emv_resultCode = GardaTia.EMV_RESULT_CODE.EMV_RESULT_CODE_GO_ONLINE;
                            }
                            if (respCode == (byte)0x23 || respCode == (byte)0x57)
                            {
                                cData.emv_resultCode = GardaTia.EMV_RESULT_CODE.EMV_RESULT_CODE_DECLINED;
                            }
                            if (respCode == (byte)0x0A)
                            {
                                cData.emv_resultCode = GardaTia.EMV_RESULT_CODE.EMV_RESULT_CODE_DECLINED_OFFLINE;
                            }

                            // Bytes 12 and 13 big-endian give the body length, and the body starts
                            // at byte 14. Raw data is the frame minus its 14-byte header and its
                            // last two bytes.
                            int dLen = resData[12] * 256 + resData[13];
                            int offset = 14;

                            cData.Event = GardaTia.EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_CARD_DATA;
                            // card_removal again turns the reported event into EMV_DATA.
                            if (card_removal)
                            {
                                cData.Event = GardaTia.EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_EMV_DATA;
                            }

                            //support CTLS-HCE cards for P3
                            if (GardaTia.ZALNORIA_Device._deviceType == GardaTia.ZALNORIA_DEVICE_Types.ZALNORIA_DEVICE_P3)
                            {
                                // On P3 every result in this path starts out marked contactless;
                                // only the DF30 check in the track path below can switch it to
                                // contact.
                                cData.isCTLS = (int)GardaTia.CTLS_TYPE.CTLS_TYPE_CTLS;
                            }
                            cData.msr_rawData = GardaTia.Common.subBytes(resData, 14, resData.Length - 16);
                            // Tags or tracks are decoded only for codes 00, 23, 57 and 0A with a
                            // body that fits; anything else takes the termination path below.
                            if (dLen > 0 && hasBytes(resData, offset, dLen) && (respCode == (byte)0x00 || respCode == (byte)0x23 || respCode == (byte)0x57 || respCode == (byte)0x0A))
                            {//EMV-TLVs
                                // Here byte 14 is a flag byte (bit 0 contactless, bit 1 AES), and
                                // the tag stream starts at byte 15 with FF EE 12, FF EE 1F or DF
                                // EE.
                                if (hasBytes(resData, 15, 3) && (resData[15] == (byte)0xff && resData[16] == (byte)0xEE && (resData[17] == (byte)0x12 || resData[17] == (byte)0x1F) || (resData[15] == (byte)0xdf && resData[16] == (byte)0xEE)))
                                {//CTLS cards
                                    if ((resData[14] & (byte)0x01) == (byte)0x01)
                                    {
                                        cData.isCTLS = (int)GardaTia.CTLS_TYPE.CTLS_TYPE_CTLS;
                                    }
                                    if (cData.isCTLS == (int)GardaTia.CTLS_TYPE.CTLS_TYPE_NONE)
                                    {
                                        cData.isCTLS = (int)GardaTia.CTLS_TYPE.CTLS_TYPE_CONTACT;
                                    }

                                    cData.emv_encryptionMode = GardaTia.EMV_ENCRYPTION_MODE.EMV_ENCRYPTION_MODE_TDES;
                                    if ((resData[14] & (byte)0x02) == (byte)0x02)
                                    {
                                        cData.emv_encryptionMode = GardaTia.EMV_ENCRYPTION_MODE.EMV_ENCRYPTION_MODE_AES;
                                    }
                                    int tagOffset = 15;
                                    int consumed = 0;
                                    Dictionary<string, string> tag = null;
                                    int tagKind = 0;
                                    byte[] tagBytes = null;
                                    // Walks tags from byte 15 while the offset is below Length -
                                    // 3. A 0x01 byte starts a clearing record, which getNextTag
                                    // parses from that byte itself; a 0x00 byte is skipped. Every
                                    // other tag is sorted by the kind getNextTag returns: 0
                                    // unencrypted, 1 encrypted, 2 masked. Each is appended to its
                                    // array, and consumed advances the offset.
                                    while (tagOffset < resData.Length - 3)
                                    {
                                        if (resData[tagOffset] == 1)
                                        {
                                            tagKind = GardaTia.Common.getNextTag(resData, tagOffset, ref tag, ref consumed);
                                            cData.emv_clearingRecord = GardaTia.Common.encodeTags(tag);
                                            tagOffset += consumed;
                                            continue;
                                        }
                                        else if (resData[tagOffset] == 0)
                                        {
                                            //long jump
                                            tagOffset++; //skip 0x00
                                        }
                                        tagKind = GardaTia.Common.getNextTag(resData, tagOffset, ref tag, ref consumed);
                                        tagBytes = GardaTia.Common.encodeTags(tag);
                                        tagOffset += consumed;
                                        switch (tagKind)
                                        {
                                            case 0:
                                                cData.emv_unencryptedTags = GardaTia.Common.combineByteArrays(cData.emv_unencryptedTags, tagBytes);
                                                break;
                                            case 1:
                                                cData.emv_encryptedTags = GardaTia.Common.combineByteArrays(cData.emv_encryptedTags, tagBytes);
                                                break;
                                            case 2:
                                                cData.emv_maskedTags = GardaTia.Common.combineByteArrays(cData.emv_maskedTags, tagBytes);
                                                break;
                                        }
                                    }
                                }
                                else
                                {
                                    // Otherwise the body uses the record shape from the 01 00
                                    // path, starting at byte 14 and ending before byte dLen + 14,
                                    // with the application taken from byte 10.
                                    cData.ctlsApplication = (GardaTia.CTLS_APPLICATION)resData[10];
                                    int t1len = resData[offset++];
                                    cData.msr_track1Length = t1len;
                                    if (t1len > 0 && hasBytes(resData, offset, t1len))
                                    {
                                        cData.msr_track1 = GardaTia.Common.byteToString(resData, offset, t1len);
                                        offset += t1len;
                                    }
                                    if (offset < (dLen + 14))
                                    {
                                        int t2len = resData[offset++];
                                        cData.msr_track2Length = t2len;
                                        if (t2len > 0 && hasBytes(resData, offset, t2len))
                                        {
                                            cData.msr_track2 = GardaTia.Common.byteToString(resData, offset, t2len);
                                            string[] splitted = cData.msr_track2.Split('=');
                                            if (splitted.Length > 1)
                                            {
                                                char serviceCodeDigit = splitted[1][4];
                                                if (serviceCodeDigit == '2' || serviceCodeDigit == '6')
                                                {
                                                    cData.iccPresent = (int)GardaTia.CARD_PRESENSE_Types.CARD_ICC_PRESENT;
                                                }

                                                if (cData.iccPresent == (int)GardaTia.CARD_PRESENSE_Types.CARD_PRESENT_UNKNOWN)
                                                {
                                                    cData.iccPresent = (int)GardaTia.CARD_PRESENSE_Types.CARD_ICC_NOT_PRESENT;
                                                }
                                            }
                                            offset += t2len;
                                        }
                                    }

                                    if (offset < (dLen + 14))
                                    {
                                        int marker = resData[offset++];
                                        if (marker == 0x01 && hasBytes(resData, offset, 2))
                                        {
                                            //long jump; 01 F MM LL ... LL
                                            offset++;
                                            int tlen = resData[offset++];
                                            if (tlen == 0x81 && hasBytes(resData, offset, 1))
                                            {
                                                tlen = resData[offset++];
                                            }
                                            if (tlen == 0x82 && hasBytes(resData, offset, 2))
                                            {
                                                byte lengthHi = resData[offset++];
                                                byte lengthLo = resData[offset++];
                                                tlen = lengthHi * 256 + lengthLo;
                                            }
                                            if (hasBytes(resData, offset, tlen))
                                            {
                                                Dictionary<string, Dictionary<string, string>> dTLV = GardaTia.Common.processTLV(GardaTia.Common.subBytes(resData, offset, tlen));
                                                Dictionary<string, string> d1TLV = new Dictionary<string, string>();
                                                dTLV.TryGetValue("unencrypted", out d1TLV);

                                                cData.emv_clearingRecord = GardaTia.Common.encodeTags(d1TLV);
                                            }
                                            offset += tlen;
                                        }
                                    }

                                    if (offset < (dLen + 14))
                                    {
                                        GardaTia.Common.processTLVStream(GardaTia.Common.subBytes(resData, offset, resData.Length - 2 - offset), ref cData); //remove 0x03 and 0xLRC
                                        Dictionary<string, string> pTLV = null;
                                        if (cData != null && cData.emv_unencryptedTags != null)
                                        {
                                            pTLV = GardaTia.Common.processTLVUnencrypted(cData.emv_unencryptedTags);
                                        }
                                        if (pTLV != null)
                                        {
                                            string ctlsTag = "";
                                            pTLV.TryGetValue("FFEE01", out ctlsTag);
                                            if (ctlsTag != null)
                                            {
                                                Dictionary<string, string> rTLV = GardaTia.Common.processTLVUnencrypted(GardaTia.Common.getByteArray(ctlsTag));
                                                if (rTLV != null)
                                                {
                                                    rTLV.TryGetValue("DF30", out ctlsTag);
                                                    if (ctlsTag != null && !ctlsTag.Equals("00"))
                                                    {
                                                        cData.isCTLS = (int)GardaTia.CTLS_TYPE.CTLS_TYPE_CONTACT;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {//NGA temination

                                // Termination path: the code is read again, and rt becomes 0x0D00
                                // plus it, or success for 0. A body longer than 3 bytes starts
                                // with the error code, SW1, SW2 and RF state. Beyond 4 bytes the
                                // rest is a TLV stream: dLen 10 gives 6 TLV bytes from byte 18.
                                respCode = resData[11];
                                dLen = resData[12] * 256 + resData[13];
                                offset = 14;
                                rt = (GardaTia.RETURN_CODE)((0x0D << 8) + respCode);
                                if (respCode == (byte)0x00)
                                {
                                    rt = GardaTia.RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                                }

                                if (dLen > 3 && hasBytes(resData, 14, dLen))
                                {
                                    cData.msr_errorCode = resData[offset++];
                                    cData.SW1 = resData[offset++];
                                    cData.SW2 = resData[offset++];
                                    cData.emv_rfStateCode = resData[offset++];
                                }
                                if (dLen > 4 && hasBytes(resData, 14, dLen))
                                {
                                    GardaTia.Common.processTLVStream(GardaTia.Common.subBytes(resData, offset, dLen - 4), ref cData);
                                    Dictionary<string, string> pTLV = null;
                                    if (cData != null && cData.emv_unencryptedTags != null)
                                    {
                                        pTLV = GardaTia.Common.processTLVUnencrypted(cData.emv_unencryptedTags);
                                    }

                                    if (pTLV != null)
                                    {
                                        string ctlsTag = "";
                                        pTLV.TryGetValue("FFEE01", out ctlsTag);
                                        if (ctlsTag != null)
                                        {
                                            Dictionary<string, string> rTLV = GardaTia.Common.processTLVUnencrypted(GardaTia.Common.getByteArray(ctlsTag));
                                            if (rTLV != null)
                                            {
                                                rTLV.TryGetValue("DF30", out ctlsTag);
                                                if (ctlsTag != null && !ctlsTag.Equals("00"))
                                                {
                                                    cData.isCTLS = (int)GardaTia.CTLS_TYPE.CTLS_TYPE_CONTACT;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Common tail for every frame not returned earlier, parsed or not. DFEE23 and DFEE26
            // in the unencrypted tags are applied again as in the EMV branch, so the contactless
            // and swipe paths get them too. Then one TransactionData callback is sent with rt.
            GardaTia.ZALNORIA_Device.resetSDKStatus();
            if (cData != null && cData.emv_unencryptedTags != null && cData.emv_unencryptedTags.Length != 0)
            {
                Dictionary<string, string> pTLV = GardaTia.Common.processTLVUnencrypted(cData.emv_unencryptedTags);
                if (pTLV != null)
                {
                    string msrTags = "";
                    pTLV.TryGetValue("DFEE23", out msrTags);
                    // DFEE23 is parsed again here, so fields an earlier parser set on cData are
                    // overwritten wherever this block provides them.
                    if (msrTags != null && msrTags.Length > 6)
                    {
                        byte[] mData = GardaTia.Common.getByteArray(msrTags);
                        byte[] tData = new byte[mData.Length - 6];
                        Array.Copy(mData, 3, tData, 0, tData.Length);
                        parserEnhancedEncryptionMSRFormat(cData, tData);
                    }

                    string ctlsTag = "";
                    pTLV.TryGetValue("DFEE26", out ctlsTag);
                    if (ctlsTag != null && ctlsTag.Length > 0)
                    {
                        // Same DFEE26 decoding as in the EMV branch. A first byte of 0x01 marks
                        // contactless with value 1 for both encryption fields and, since bit 7 is
                        // clear, capture encryption NONE.
                        byte mData = GardaTia.Common.getByteArray(ctlsTag)[0];
                        if ((mData & 0x01) == 1)
                        {
                            cData.isCTLS = (int)GardaTia.CTLS_TYPE.CTLS_TYPE_CTLS;
                        }
                        if (cData.isCTLS == (int)GardaTia.CTLS_TYPE.CTLS_TYPE_NONE)
                        {
                            cData.isCTLS = (int)GardaTia.CTLS_TYPE.CTLS_TYPE_CONTACT;
                        }

                        cData.msr_captureEncryptType = (GardaTia.CAPTURE_ENCRYPT_TYPE)((mData >> 1 & 1) + 1);
                        cData.emv_encryptionMode = (GardaTia.EMV_ENCRYPTION_MODE)((mData >> 1 & 1) + 1);
                        if ((mData & 0x80) == 0)
                        {
                            cData.msr_captureEncryptType = GardaTia.CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_TYPE_NONE;
                        }
                    }
                }
            }
            GardaTia.ZALNORIA_Device.sendCallback(GardaTia.DeviceState.TransactionData, null, cData, null, rt);
            // Clearing both flags after the callback ends the swipe or EMV wait, whatever the
            // frame contained.
            GardaTia.ZALNORIA_Device.cardSwiped = false;
            GardaTia.ZALNORIA_Device.emvEvent = false;
        }
        /// <summary>
        /// For EMV_DATA events, replaces the tags with a rebuilt set; other events, including
        /// CARD_DATA, and null data are left alone. Tags are added in a fixed sequence and handed
        /// to encodeTagsNoSort. Tag 57 comes from the encrypted tags and the rest from the
        /// unencrypted ones, with an empty value when a tag is absent. 9F1A, 9F53, DF4D, 9F15 and
        /// 5F2A get fixed values.
        /// </summary>
        private static void checkTTK(ref GardaTia.ZALNORIATransactionData cData)
        {
            if (cData == null)
            {
                return;
            }
            if (cData.Event == GardaTia.EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_CARD_DATA)
            {
                return;
            }
            else if (cData.Event == GardaTia.EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_EMV_DATA)
            {
                bool isChipCard = false;
                // umTLV and emTLV hold the parsed unencrypted and encrypted tags, and nTLV the new
                // set. The first two start empty, so a missing source yields empty values rather
                // than an error.
                Dictionary<string, string> umTLV = new Dictionary<string, string>();
                Dictionary<string, string> emTLV = new Dictionary<string, string>();
                Dictionary<string, string> nTLV = new Dictionary<string, string>();

                if (cData.emv_unencryptedTags != null)
                {
                    umTLV = GardaTia.Common.processTLVUnencrypted(cData.emv_unencryptedTags);
                }
                if (cData.emv_encryptedTags != null)
                {
                    emTLV = GardaTia.Common.processTLVUnencrypted(cData.emv_encryptedTags);
                }
                string temp = "";
                // Tag 57 is the only value taken from the encrypted tags.
                if (emTLV.TryGetValue("57", out temp))
                {
                    nTLV.Add("57", temp);
                }
                else
                {
                    nTLV.Add("57", "");
                }
                if (umTLV.TryGetValue("DF4A", out temp))
                {
                    nTLV.Add("DF4A", temp);
                }
                else
                {
                    nTLV.Add("DF4A", "");
                }
                if (umTLV.TryGetValue("DF4C", out temp))
                {
                    // A DF4C value containing "cccc" is rewritten character by character: each 'c'
                    // becomes "2a" and every other character gets a '3' in front, so "12cccc"
                    // becomes "31322a2a2a2a".
                    if (temp.Contains("cccc"))
                    {
                        StringBuilder asciiHex = new StringBuilder();
                        char[] valueChars = temp.ToCharArray();
                        foreach (var p in valueChars)
                        {
                            if (p == 'c')
                            {
                                asciiHex.Append("2a");
                            }
                            else
                            {
                                asciiHex.Append("3");
                                asciiHex.Append(p);
                            }
                        }
                        nTLV.Add("DF4C", asciiHex.ToString());
                    }
                    else
                    {
                        nTLV.Add("DF4C", temp);
                    }
                }
                else
                {
                    nTLV.Add("DF4C", "");
                }
                if (umTLV.TryGetValue("84", out temp))
                {
                    nTLV.Add("84", temp);
                }
                else
                {
                    nTLV.Add("84", "");
                }
                // A 9F39 starting with '0' is replaced by one fixed value, and any other by a
                // second value that also marks a chip card. When 9F39 is absent it is added only
                // for a declined-offline result.
                if (umTLV.TryGetValue("9F39", out temp))
                {
                    if (temp.StartsWith("0"))
                    {
                        nTLV.Add("9F39", "0510");
                    }
                    else
                    {
                        nTLV.Add("9F39", "9010");
                        isChipCard = true;
                    }
                }
                else if (cData.emv_resultCode == GardaTia.EMV_RESULT_CODE.EMV_RESULT_CODE_DECLINED_OFFLINE)
                {
                    nTLV.Add("9F39", "9010");
                }
                if (umTLV.TryGetValue("5F34", out temp))
                {
                    nTLV.Add("5F34", temp);
                }
                else
                {
                    nTLV.Add("5F34", "");
                }
                if (umTLV.TryGetValue("9F27", out temp))
                {
                    nTLV.Add("9F27", temp);
                }
                else
                {
                    nTLV.Add("9F27", "");
                }
                if (umTLV.TryGetValue("9F02", out temp))
                {
                    nTLV.Add("9F02", temp);
                }
                else
                {
                    nTLV.Add("9F02", "");
                }
                if (umTLV.TryGetValue("9F03", out temp))
                {
                    nTLV.Add("9F03", temp);
                }
                else
                {
                    nTLV.Add("9F03", "");
                }
                if (umTLV.TryGetValue("9F34", out temp))
                {
                    nTLV.Add("9F34", temp);
                }
                else
                {
                    nTLV.Add("9F34", "");
                }
                if (umTLV.TryGetValue("9F35", out temp))
                {
                    nTLV.Add("9F35", temp);
                }
                else
                {
                    nTLV.Add("9F35", "");
                }
                if (umTLV.TryGetValue("9F1E", out temp))
                {
                    nTLV.Add("9F1E", temp);
                }
                else
                {
                    nTLV.Add("9F1E", "");
                }
                // Each fixed value is added at its place in the sequence rather than copied from
                // the card data.
                nTLV.Add("9F1A", "0410");
                nTLV.Add("9F53", "52");
                if (umTLV.TryGetValue("9F09", out temp))
                {
                    nTLV.Add("9F09", temp);
                }
                else
                {
                    nTLV.Add("9F09", "");
                }
                if (umTLV.TryGetValue("9F41", out temp))
                {
                    nTLV.Add("9F41", temp);
                }
                else
                {
                    nTLV.Add("9F41", "");
                }
                nTLV.Add("DF4D", "0500005000");
                if (umTLV.TryGetValue("9F26", out temp))
                {
                    nTLV.Add("9F26", temp);
                }
                else
                {
                    nTLV.Add("9F26", "");
                }
                if (umTLV.TryGetValue("9F10", out temp))
                {
                    nTLV.Add("9F10", temp);
                }
                else
                {
                    nTLV.Add("9F10", "");
                }
                if (umTLV.TryGetValue("82", out temp))
                {
                    nTLV.Add("82", temp);
                }
                else
                {
                    nTLV.Add("82", "");
                }
                if (umTLV.TryGetValue("9F36", out temp))
                {
                    nTLV.Add("9F36", temp);
                }
                else
                {
                    nTLV.Add("9F36", "");
                }
                if (umTLV.TryGetValue("9F37", out temp))
                {
                    nTLV.Add("9F37", temp);
                }
                else
                {
                    nTLV.Add("9F37", "");
                }
                if (umTLV.TryGetValue("95", out temp))
                {
                    nTLV.Add("95", temp);
                }
                else
                {
                    nTLV.Add("95", "");
                }
                if (umTLV.TryGetValue("9A", out temp))
                {
                    nTLV.Add("9A", temp);
                }
                else
                {
                    nTLV.Add("9A", "");
                }
                if (umTLV.TryGetValue("9C", out temp))
                {
                    nTLV.Add("9C", temp);
                }
                else
                {
                    nTLV.Add("9C", "");
                }
                if (umTLV.TryGetValue("9F33", out temp))
                {
                    nTLV.Add("9F33", temp);
                }
                else
                {
                    nTLV.Add("9F33", "");
                }
                nTLV.Add("9F15", "0000");
                if (umTLV.TryGetValue("DF21", out temp))
                {
                    nTLV.Add("DF21", temp);
                }
                else
                {
                    nTLV.Add("DF21", "");
                }
                // DF4F is copied when present; otherwise it is "03" for a declined-offline result
                // and "00" for anything else.
                if (umTLV.TryGetValue("DF4F", out temp))
                {
                    nTLV.Add("DF4F", temp);
                }
                else if (cData.emv_resultCode == GardaTia.EMV_RESULT_CODE.EMV_RESULT_CODE_DECLINED_OFFLINE)
                {
                    nTLV.Add("DF4F", "03");
                }
                else
                {
                    nTLV.Add("DF4F", "00");
                }
                if (umTLV.TryGetValue("9F07", out temp))
                {
                    nTLV.Add("9F07", temp);
                }
                else
                {
                    nTLV.Add("9F07", "");
                }
                if (umTLV.TryGetValue("5F25", out temp))
                {
                    nTLV.Add("5F25", temp);
                }
                else
                {
                    nTLV.Add("5F25", "");
                }
                if (umTLV.TryGetValue("5F24", out temp))
                {
                    nTLV.Add("5F24", temp);
                }
                else
                {
                    nTLV.Add("5F24", "");
                }
                nTLV.Add("5F2A", "0410");
                // DF4B is included, empty if absent, only for a chip card, a declined-offline
                // result or a reversal.
                if (isChipCard || cData.emv_resultCode == GardaTia.EMV_RESULT_CODE.EMV_RESULT_CODE_DECLINED_OFFLINE || cData.emv_hasReversal)
                {
                    if (umTLV.TryGetValue("DF4B", out temp))
                    {
                        nTLV.Add("DF4B", temp);
                    }
                    else
                    {
                        nTLV.Add("DF4B", "");
                    }
                }

                // The encrypted tags are dropped, and the unencrypted field now holds only the
                // rebuilt set.
                cData.emv_encryptedTags = null;
                cData.emv_unencryptedTags = GardaTia.Common.encodeTagsNoSort(nTLV);
            }
        }
    }
}
