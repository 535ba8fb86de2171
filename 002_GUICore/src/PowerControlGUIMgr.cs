namespace GUICore
{
	/// <summary>
	/// Holds off the form's power controls while set, e.g. while the parts list is refreshed.
	/// </summary>
	public class PowerControlGUIMgr
	{
		public bool Suspend { get; set; }
	}
}
