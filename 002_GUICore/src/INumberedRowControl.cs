/*
 * Row control that can be given its display number, which is write-only here.
 */
namespace GUICore{
	public interface INumberedRowControl{
		int Number { set; }
	}
}
