/*
 * Declares an empty class with no fields, members or behaviour.
 */
namespace GUICore.Controls
{
	public class ToolstripStatusLabel
	{
	}
}
