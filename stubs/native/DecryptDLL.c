/* Plain stand-in for the native DecryptDLL.dll (DecryptDLL: 002 ZALNORIATransactionData.cs, GetCheckValue_Sha2: 003 MilaRex_device.cs).
   No cryptography: always reports failure (status 1) and leaves every buffer untouched. */
unsigned char DecryptDLL(int m_Type, const char *m_BaseKey, const unsigned char *m_KSN, int m_UnEncryptLen,
                         unsigned char *m_EncryptData, unsigned char *Init_Vector)
{
    return 1;
}

unsigned char GetCheckValue_Sha2(unsigned char *checkValueData, const char *m_sInitalMacKey, const char *m_sKSNData,
                                 const unsigned char *m_sInputData)
{
    return 1;
}
