namespace GardaTia
{
    /// <summary>
    /// Control mode for the ICC LED, as device_controlLED_ICC takes it.
    /// </summary>
    public enum LED_CONTROL
    {
        LED_BLINKING = 3
    }
}
