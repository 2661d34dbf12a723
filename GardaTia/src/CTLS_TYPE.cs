namespace GardaTia
{
    /// <summary>
    /// How a card was read, kept in ZALNORIATransactionData.isCTLS, and zero means not known.
    /// </summary>
    public enum CTLS_TYPE
    {
        CTLS_TYPE_NONE = 0,
        CTLS_TYPE_CTLS = 1,
        CTLS_TYPE_CONTACT = 2
    }
}
