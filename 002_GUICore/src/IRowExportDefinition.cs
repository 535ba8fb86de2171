namespace GUICore
{
	/// <summary>
	/// What a row saves to and loads from a project file (DataContract XML).
	/// </summary>
	public interface IRowExportDefinition
	{
	}
}
