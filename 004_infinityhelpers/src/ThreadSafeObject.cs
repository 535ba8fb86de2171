/*
 * Wraps one value so that each read and write of it happens under a private lock.
 */
namespace infinity.helpers
{
	public class ThreadSafeObject<T>
	{
		private T value;
		private readonly object lockObject = new object();
		public T Value
		{
			// Only single gets and sets are locked; a read followed by a write is two separate
			// steps.
			get { lock (lockObject) { return value; } }
			set { lock (lockObject) { this.value = value; } }
		}

		public ThreadSafeObject(T initialValue)
		{
			Value = initialValue;
		}
	}
}
