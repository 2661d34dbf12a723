namespace GardaTia
{
    /// <summary>
    /// ICC reader status, and zero means no card.
    /// </summary>
    public enum ICCSTATUS
    {
        ICC_NOT_PRESENT = 0
    }
}
