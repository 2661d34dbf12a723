/*
 * Display modes for LCD callbacks; values jump to 8 and 16, so they are not contiguous.
 */
namespace GardaTia
{
	public enum EMV_LCD_DISPLAY_MODE
	{
		EMV_LCD_DISPLAY_MODE_CANCEL = 0,
		EMV_LCD_DISPLAY_MODE_MENU = 1,
		EMV_LCD_DISPLAY_MODE_PROMPT = 2,
		EMV_LCD_DISPLAY_MODE_MESSAGE = 3,
		EMV_LCD_DISPLAY_MODE_LANGUAGE_SELECT = 8,
		EMV_LCD_DISPLAY_MODE_CLEAR_SCREEN = 16
	}
}
