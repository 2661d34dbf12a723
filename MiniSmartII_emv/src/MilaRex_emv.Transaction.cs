using GardaTia;
using System;
using System.Collections.Generic;

namespace MiniSmartII_emv
{
    partial class MilaRex_emv
    {
        private static DateTime listenEnd = DateTime.MinValue;

        /// <summary>
        /// Sends a transaction command that the reader ACKs and then follows with callback ("Ir") and result frames:
        /// MilaRexComm.listenOnThread starts after the ACK, for the start's timeout, and hands those frames to
        /// parserEMVCallback and the parse module. EMV transaction commands: 65 46 xx; xx: 01 start, 02 cancel,
        /// 03 authenticate, 04 complete, 05 / 06 / 07 LCD / PIN / MSR callback response; 65 52 31 transaction result.
        /// </summary>
        private static RETURN_CODE sendAndListen(string cmd)
        {
            // The serial listener hands a frame on before it looks whether more is awaited: it must end first.
            MilaRexComm comm = Profile.getComm(ZALNORIA_Device._deviceType, ZALNORIA_Device._connectionType);
            for (int i = 0; comm != null && comm.isListeningForEMV() && i < 20; i++)
            {
                Common.pause(50);
            }
            MilaRexComm.waitForAdditionalData();
            MilaRexComm.setListenTimeout(ZALNORIA_Device._timeout * 1000);
            listenEnd = DateTime.Now.AddSeconds(ZALNORIA_Device._timeout);
            RETURN_CODE retCode = send(cmd);
            if (retCode == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                ZALNORIA_Device.emvEvent = true;
            }
            else
            {
                MilaRexComm.cancelWaitForAdditionalData();
            }
            return retCode;
        }

        /// <summary>
        /// While the listener runs, the command goes in through insertCommand and the listener sends it; it does so
        /// only once a callback counts as answered (emvCallbackCommitted), and only before its timeout: later (the cancel
        /// that DeviceTimeout sends, on the listener's thread when callbacks are not posted) the command is sent as usual
        /// and its ACK starts no listener. The serial listener never sends inserted commands: there the command is refused.
        /// </summary>
        private static RETURN_CODE sendDuringTransaction(string cmd, ref byte[] payload)
        {
            MilaRexComm comm = Profile.getComm(ZALNORIA_Device._deviceType, ZALNORIA_Device._connectionType);
            if (comm == null || !comm.isListeningForEMV() || DateTime.Now >= listenEnd)
            {
                MilaRexComm.cancelWaitForAdditionalData();
                return send(cmd, ref payload);
            }
            if (ZALNORIA_Device._connectionType == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL)
            {
                return RETURN_CODE.RETURN_CODE_SDK_BUSY_EMV;
            }
            byte[] response = new byte[1];
            MilaRexComm.emvCallbackCommitted();
            RETURN_CODE retCode = comm.insertCommand(Common.getByteArray(cmd), ref response, true);
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retCode;
            }
            if (response.Length < 1 || response[0] != 0x06)
            {
                if (response.Length == 3 && response[0] == 0x15)
                {
                    return (RETURN_CODE)((response[1] << 8) + response[2]);
                }
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }
            payload = Common.subBytes(response, 1, response.Length - 1);
            return retCode;
        }

        /// <summary>
        /// Amount in minor units (amount * 10^exponent) as 6 bytes BCD, as tags 9F02 / 9F03 hold it.
        /// </summary>
        private static string amountBCD(double amount, int exponent)
        {
            return ((long)Math.Round(amount * Math.Pow(10, exponent))).ToString("D12");
        }

        /// <summary>
        /// 65 46 01 | timeout in seconds (2, BE) | force online (1) | 9F02 amount | 9F03 other amount | 9C type | tags.
        /// Callbacks and results then come through the callback set with setCallback.
        /// </summary>
        public static RETURN_CODE emv_startTransaction(double amount, double amtOther, int exponent, int type, int timeout, byte[] tags, bool forceOnline)
        {
            ZALNORIA_Device._forceOnline = forceOnline;
            ZALNORIA_Device._timeout = timeout;
            ZALNORIA_Device._tagQueue = null;
            string tlv = "9F0206" + amountBCD(amount, exponent) + "9F0306" + amountBCD(amtOther, exponent) + "9C01" + ((byte)type).ToString("X2");
            return sendAndListen("654601" + ((ushort)timeout).ToString("X4") + (forceOnline ? "01" : "00") + tlv + Common.getHexStringFromBytes(tags));
        }

        /// <summary>
        /// During a transaction the reader ACKs and then sends the cancel frame (06 00 12 ..), which ends the listener
        /// with TransactionCancelled; when the command fails, the listener is stopped (refused on the serial link: the
        /// transaction goes on).
        /// </summary>
        public static RETURN_CODE emv_cancelTransaction()
        {
            byte[] data = null;
            RETURN_CODE retCode = sendDuringTransaction("654602", ref data);
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS && retCode != RETURN_CODE.RETURN_CODE_SDK_BUSY_EMV)
            {
                MilaRexComm.transactionCancel();
            }
            return retCode;
        }

        /// <summary>
        /// 65 46 03 | TLVs to update; answers the result AUTHENTICATE_TRANSACTION.
        /// </summary>
        public static RETURN_CODE emv_authenticateTransaction(byte[] updatedTLV)
        {
            return sendAndListen("654603" + Common.getHexStringFromBytes(updatedTLV));
        }

        /// <summary>
        /// 65 46 04 | communication error (1) | 8A authCode | 91 iad | scripts | TLVs; answers the result GO_ONLINE.
        /// </summary>
        public static RETURN_CODE emv_completeTransaction(bool commError, byte[] authCode, byte[] iad, byte[] tlvScripts, byte[] tlv)
        {
            Dictionary<string, string> host = new Dictionary<string, string>();
            if (authCode != null)
            {
                host["8A"] = Common.getHexStringFromBytes(authCode);
            }
            if (iad != null)
            {
                host["91"] = Common.getHexStringFromBytes(iad);
            }
            return sendAndListen("654604" + (commError ? "01" : "00") + Common.getHexStringFromBytes(Common.encodeTagsNoSort(host))
                + Common.getHexStringFromBytes(tlvScripts) + Common.getHexStringFromBytes(tlv));
        }

        /// <summary>
        /// 65 46 05 | display mode (1) | selection (1).
        /// </summary>
        public static RETURN_CODE emv_callbackResponseLCD(EMV_LCD_DISPLAY_MODE type, byte selection)
        {
            byte[] data = null;
            return sendDuringTransaction("654605" + ((byte)type).ToString("X2") + selection.ToString("X2"), ref data);
        }

        /// <summary>
        /// 65 46 06 | PIN mode (1) | KSN length (1) | KSN | PIN length (1) | PIN.
        /// </summary>
        public static RETURN_CODE emv_callbackResponsePIN(EMV_PIN_MODE type, byte[] KSN, byte[] PIN)
        {
            byte[] data = null;
            return sendDuringTransaction("654606" + ((byte)type).ToString("X2") + ((byte)(KSN == null ? 0 : KSN.Length)).ToString("X2") + Common.getHexStringFromBytes(KSN)
                + ((byte)(PIN == null ? 0 : PIN.Length)).ToString("X2") + Common.getHexStringFromBytes(PIN), ref data);
        }

        /// <summary>
        /// 65 46 07 | MSR data.
        /// </summary>
        public static RETURN_CODE emv_callbackResponseMSR(byte[] MSR)
        {
            byte[] data = null;
            return sendDuringTransaction("654607" + Common.getHexStringFromBytes(MSR), ref data);
        }

        /// <summary>
        /// 65 52 31 | tags wanted (none: all).
        /// </summary>
        /// <param name="tlv">[Out] The last transaction's TLVs of those tags.</param>
        public static RETURN_CODE emv_retrieveTransactionResult(byte[] tags, ref ZALNORIATransactionData tlv)
        {
            byte[] data = null;
            RETURN_CODE retCode = sendDuringTransaction("655231" + Common.getHexStringFromBytes(tags), ref data);
            if (retCode == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                tlv = new ZALNORIATransactionData();
                Common.processTLVStream(data, ref tlv);
            }
            return retCode;
        }
    }
}
