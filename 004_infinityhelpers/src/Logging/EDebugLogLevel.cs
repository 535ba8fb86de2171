/*
 * Debug log channels, each with the short names it can be selected by and its log file; both USB
 * directions share usb.log.
 */
namespace infinity.helpers.Logging
{
	public enum EDebugLogLevel
	{
		[ShortName("USB", "USB:ALL", "USB:IN"), Filename("usb.log")] USB_IN,
		[ShortName("USB", "USB:ALL", "USB:OUT"), Filename("usb.log")] USB_OUT,
		[ShortName("PK2FLASH:WR"), Filename("pk2-flash.log")] PK2FlashBootloader_Write,
		[ShortName("PK2FLASH:RD"), Filename("pk2-flash.log")] PK2FlashBootloader_Read,
	}
}
