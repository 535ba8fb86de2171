/*
 * Outcomes of looking for a part, with NotLooked for when no search has happened yet.
 */
namespace infinity.helpers
{
	public enum PartFoundStatus
	{
		NotLooked,
		Found,
		NotFound,
		WrongPart,
		UnknownPart,
		Shrug,
	}
}
