namespace GardaTia
{
    /// <summary>
    /// NONE is -1, so the first reader has the value zero.
    /// </summary>
    public enum ZALNORIA_DEVICE_Types
    {
        ZALNORIA_DEVICE_NONE = -1,
        ZALNORIA_DEVICE_BTPAY = 0,
        ZALNORIA_DEVICE_BTMAG = 1,
        ZALNORIA_DEVICE_UNIPAY = 2,
        ZALNORIA_DEVICE_UNIPAYIII = 3,
        ZALNORIA_DEVICE_UNIPAYI_V = 4,
        ZALNORIA_DEVICE_UNIMAG = 5,
        ZALNORIA_DEVICE_SPECTRUM_PRO = 6,
        ZALNORIA_DEVICE_MINISMARTII = 7,
        ZALNORIA_DEVICE_AUGUSTA = 8,
        ZALNORIA_DEVICE_AUGUSTA_KB = 9,
        ZALNORIA_DEVICE_KIOSKIII = 10,
        ZALNORIA_DEVICE_CM100 = 11,
        ZALNORIA_DEVICE_VENDI = 12,
        ZALNORIA_DEVICE_L100 = 13,
        ZALNORIA_DEVICE_VENDIII = 14,
        ZALNORIA_DEVICE_P3 = 15,
        ZALNORIA_DEVICE_UPT = 16,
        ZALNORIA_DEVICE_AUGUSTA_SP = 17,
        ZALNORIA_DEVICE_AUGUSTA_MSR = 18,
        ZALNORIA_DEVICE_AUGUSTA_MSR_AUDIO = 19,

        /// <summary>
        /// COUNT must stay last. It equals the number of readers (20) only while values run from 0
        /// without gaps, so any new reader goes above it.
        /// </summary>
        COUNT
    }
}
