/* Plain stand-in for the native MilaRexCommDll.dll (Spectrum_commandMAC, MacCommand: 002 ZALNORIA_Device.cs).
   No cryptography: always reports failure, producing no output (length 0). */
unsigned int Spectrum_commandMAC(const unsigned char *cmd, int cmdLen, unsigned char *rsp, int *rspLen, const char *BDK,
                                 const unsigned char *nonce, const unsigned char *KSN, const unsigned char *UID)
{
    *rspLen = 0;
    return 1;
}

unsigned int MacCommand(unsigned char *commandWithMAC, int MacLegth_1, const char *m_sInitalMacKey,
                        const char *m_sKSNData, const char *m_sInputCommandBody)
{
    return 0;
}
