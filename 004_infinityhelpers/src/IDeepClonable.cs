/*
 * Contract for types that can return a deep copy of themselves as an object.
 */
namespace infinity.helpers
{
	public interface IDeepClonable
	{
		object DeepClone();
	}
}
