namespace GardaTia
{
    /// <summary>
    /// Whether a chip card is in the reader, kept in ZALNORIATransactionData.iccPresent, and zero
    /// means not known.
    /// </summary>
    public enum CARD_PRESENSE_Types
    {
        CARD_PRESENT_UNKNOWN = 0,
        CARD_ICC_PRESENT = 1,
        CARD_ICC_NOT_PRESENT = 2
    }
}
