/*
 * Carries the results of one card transaction (swipe tracks, EMV tag blocks, PIN data, MAC values
 * and status bytes) and offers static helpers that decrypt a block through the native DecryptDLL
 * export. Each decryptData overload stores a key string in the static bdk field, picks type 1, or
 * type 2 when isAES is set, and calls decode, which calls DecryptData. The key is passed through
 * that field rather than as an argument, so it has to be set before each decode.
 */
using System;
using System.Runtime.InteropServices;


namespace GardaTia
{
    public class ZALNORIATransactionData
    {
        public EVENT_TRANSACTION_DATA_Types Event;
        public EVENT_NOTIFICATION_Types Notification;

        public byte[] msr_rawData;
        public byte[] msr_encTrack1;
        public byte[] msr_encTrack2;
        public byte[] msr_encTrack3;
        public String msr_track1;
        public String msr_track2;
        public String msr_track3;
        public String device_RSN;
        public byte[] msr_KSN;
        public int msr_track1Length;
        public int msr_track2Length;
        public int msr_track3Length;
        public CAPTURE_ENCODE_TYPE msr_cardType;

        public byte msr_captureEncodeStatus;
        public CAPTURE_ENCRYPT_TYPE msr_captureEncryptType;
        public int msr_errorCode;


        public int emv_rfStateCode;
        public int iccPresent;

        //Advanced Encryption fields
        public byte[] msr_sessionID;
        public byte[] msr_hashTrack1;
        public byte[] msr_hashTrack2;
        public byte[] msr_hashTrack3;
        
        public KEY_VARIANT_TYPE msr_keyVariantType;
        public byte[] msr_extendedField;

        public int isCTLS;
        public CTLS_APPLICATION ctlsApplication;

        public byte[] emv_clearingRecord;
        public byte[] emv_encryptedTags;
        public byte[] emv_unencryptedTags;
        public EMV_RESULT_CODE emv_resultCode;
        public EMV_ENCRYPTION_MODE emv_encryptionMode;
        public byte[] emv_maskedTags;
        public bool emv_hasAdvise;
        public bool emv_hasReversal;

        public string pin_pinblock;
        public string pin_KSN;
        public string pin_KeyEntry;

        public byte SW1;
        public byte SW2;

        public byte[] mac;
        public byte[] macKSN;

        #region Decryption

        /// <summary>
        /// Read by DecryptData at call time, so it holds whatever the latest decryptData call
        /// stored, and every caller shares it.
        /// </summary>
        private static String bdk;


        //C# - UWP Decrypt
        [DllImport("DecryptDLL.dll", EntryPoint = "DecryptDLL")]
        static extern byte DecryptDLL(int m_Type, [MarshalAs(UnmanagedType.LPStr)] String m_BaseKey, byte[] m_KSN, int m_UnEncryptLen, byte[] m_EncryptData,
                        byte[] Init_Vector);

        
        /// <summary>
        /// Copies data into a 2048-byte work buffer, which the native call works on. It returns the
        /// native status byte and, through ref, replaces data with a new array made from the first
        /// encryptedDataLen bytes of the buffer. For example, a 24-byte input with length 24 gives
        /// back a fresh 24-byte array.
        /// </summary>
        static byte DecryptData(int type, byte[] ksn, ref byte[] data, int encryptedDataLen)
        {
            byte ret;
            byte[] buffer = new byte[2048];
            byte[] iv = new byte[8];
            for (int i = 0; i < data.Length; i++)
            {
                buffer[i] = data[i];
            }

            String key = bdk;
            ret = DecryptDLL(type, key, ksn, encryptedDataLen, buffer, iv);
            data = new byte[encryptedDataLen];
            for (int i = 0; i < encryptedDataLen; i++)
            {
                data[i] = buffer[i];
            }

            return ret;
        }

        /// <summary>
        /// Returns null when DecryptDLL reports a failure (a status other than 0).
        /// </summary>
        private static byte[] decode(int type, byte[] ksn, byte[] encodedData, int decodedLength)
        {
            // A nonzero status drops the result. On 0, the ref call has already replaced
            // encodedData with the decrypted bytes.
            if (DecryptData(type, ksn, ref encodedData, decodedLength) != 0)
            {
                return null;
            }
            return encodedData;
        }
        

        public static byte[] decryptData(bool isAES, byte[] ksn, String BDK, byte[] encodedData)
        {
            bdk = BDK;
            int type = 1;

            if (isAES)
            {
                type = 2;
            }

            return decode(type, ksn, encodedData, encodedData.Length);
        }

        /// <summary>
        /// Both components must be non-null and exactly 32 characters, or null is returned. The
        /// first 16 converted bytes of each are XORed byte by byte (0x12 ^ 0x30 = 0x22), and the
        /// combined value, turned back into a string, becomes the key.
        /// </summary>
        public static byte[] decryptData(bool isAES, byte[] ksn, String BDK1, String BDK2, byte[] encodedData)
        {
            if (BDK1 == null || BDK2 == null) return null;
            if (BDK1.Length != 32 || BDK2.Length != 32) return null;

            byte[] bytes1 = Common.getByteArray(BDK1);
            byte[] bytes2 = Common.getByteArray(BDK2);

            byte[] SingleBDK = new byte[16];
            for (int j = 0; j < 16; j++) { SingleBDK[j] = (byte)(bytes1[j] ^ bytes2[j]); }

            bdk = Common.getHexStringFromBytes(SingleBDK);

            int type = 1;

            if (isAES)
            {
                type = 2;
            }

            return decode(type, ksn, encodedData, encodedData.Length);
        }


        #endregion End Decryption
    }
}
