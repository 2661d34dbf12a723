namespace GardaTia {
    /// <summary>
    /// EMV Common Structure Here
    /// </summary>
    public class EMV_Callback {
        /// <summary>
        /// Zero means wait indefinitely.
        /// </summary>
        public int msr_swipeTimeout;                         // Inclusive time for MSR to respond, 0 if indefinite.
        public int msr_displayMessage;                       // Display Message Option.
        public EMV_PIN_MODE pin_pinMode;                     // PIN mode; used to determine type of PIN requested and whether to return PIN.
        /// <summary>
        /// Zero disables the timeout.
        /// </summary>
        public int pin_entryStartTimeout;                    // Time before resumed entry of PIN; 0 for no timeout, otherwise the data is the
                                                             // number of ms between prompt for and BEGIN using TC_clearDisplay.
        public int pin_entryInterval;                        // The maximum time in ms between successive key presses; 0 indicates no timeout.
        public byte[] pin_KSN;                               // KSN from Device for sending PIN via SendEMVPin().
        public byte[] pin_truncatedPAN;                      // Truncated PAN to be used with subsequent SendEMVPin() function call as IV.
        public EMV_CALLBACK_TYPE callbackType;				 // Callback type.
        public EMV_LCD_DISPLAY_MODE lcd_displayMode;         // Selection Mode.
        public int lcd_entryTimeout;                         // Inclusive time for prompted selection, 0 if indefinite.
        public int lcd_entryTimeoutMinor;                    // Inclusive interval for unprompted selection, 0 if indefinite.
        public byte[] language;                              // Language provided by ISO 639-1.
        /// <summary>
        /// Length is a multiple of 16, one fixed-width entry per selectable message.
        /// </summary>
        public byte[] lcd_messages;                          // Multiple of 16 = Name of Display Message available to select one of this
                                                             // Reason: Lookup for the pre-determined static list of messages
        public ushort lcd_backlightTimeout;                  // Backlight Timeout
        /// <summary>
        /// Masks the entry echo with asterisks.
        /// </summary>
        public bool maskEntry;                               // Display asterisks at magnetic card slot
    }
}
