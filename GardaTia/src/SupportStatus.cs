/*
 * Three-state support answer: unsupported (0), supported (1) or maybe supported (2).
 */
namespace GardaTia
{
    public enum SupportStatus
    {
        UNSUPPORTED = 0,
        SUPPORTED = 1,
        MAYBE_SUPPORTED = 2
    }
}
