/*
 * Lists the process exit codes: Success is 0, and each failure carries a Description text for
 * display. The values run one after another from 0x00 to 0x15. Logger.Exception prints the numeric
 * value in its "Error N:" line, so renumbering a member changes what users and calling scripts
 * see.
 */
using System.ComponentModel;

namespace infinity.helpers
{
	public enum EExitCode
	{
		Success = 0x00,
		[Description("Incorrect Argument")] ArgumentError = 0x01,
		[Description("Power Problem")] PowerError = 0x02,
		[Description("Part Not Found")] PartNotFound = 0x03,
		[Description("Tool Not Found")] ToolNotFound = 0x04,
		[Description("Firmware Problem")] FirmwareError = 0x05,
		[Description("Communication Problem")] CommunicationError = 0x06,
		[Description("File Not Found")] FileNotFoundError = 0x07,
		[Description("This Feature is Broken")] BrokenFeature = 0x08,
		[Description("This Feature is Not Implemented")] NotImplemented = 0x09,
		[Description("Not Valid")] NotValid = 0x0A,
		[Description("Verification Failed")] VerificationFailed = 0x0B,
		[Description("System Error")] SystemError = 0x0C,
		[Description("Bad Hex File")] BadHexFile = 0x0D,
		[Description("This Operation is Not Supported")] NotSupported = 0x0E,
		[Description("This product is unlicensed")] UnlicensedProduct = 0x0F,
		[Description("Blank Check Failed")] BlankCheckFailed = 0x10,
		/// <summary>
		/// InternalError is the one code for which Logger.Exception also writes the stack trace to
		/// File-level outputs.
		/// </summary>
		[Description("An internal error has occurred")] InternalError = 0x11,
		[Description("Requested operation is not possible")] NotPossible = 0x12,
		[Description("Product license could not be validated")] InvalidLicense = 0x13,
		[Description("A fatal error has occurred")] FatalError = 0x14,
		[Description("The exit file cannot be written")] ExitfileCannotBeWritten = 0x15,
	}
}
