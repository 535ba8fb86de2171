/*
 * Choices for what stays on at exit; each option other than Nothing carries a CmdLineChar letter.
 */
namespace infinity.helpers
{
	public enum EOnExit
	{
		Nothing,
		[Helpers.CmdLineChar('V')] Vdd_On,
		[Helpers.CmdLineChar('M')] MCLR_On,
	}
}
