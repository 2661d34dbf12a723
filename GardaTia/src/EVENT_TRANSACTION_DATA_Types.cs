/*
 * Kinds of transaction data events, covering card, EMV, PIN and keypad data. Zero is unknown, and
 * the values run without gaps from 0 through 8.
 */
namespace GardaTia
{
    public enum EVENT_TRANSACTION_DATA_Types
    {
        EVENT_TRANSACTION_DATA_UNKNOWN = 0,
        EVENT_TRANSACTION_DATA_CARD_DATA = 1,
        EVENT_TRANSACTION_DATA_EMV_DATA = 2,
        EVENT_TRANSACTION_DATA_MSR_CANCEL_KEY = 3,
        EVENT_TRANSACTION_DATA_MSR_BACKSPACE_KEY = 4,
        EVENT_TRANSACTION_DATA_MSR_ENTER_KEY = 5,
        EVENT_TRANSACTION_DATA_MSR_DATA_ERROR = 6,
        EVENT_TRANSACTION_PIN_DATA = 7,
        EVENT_TRANSACTION_DATA_MSR_NOTIFICATION = 8
    }
}
