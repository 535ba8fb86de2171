/*
 * Value wrapper that records whether a value was set, separately from the value itself. It
 * converts implicitly to bool, so an expression such as if (opt) tests HasValue. Equality and
 * hashing ignore the stored value when no value is present.
 */
using System.Collections.Generic;

namespace infinity.helpers
{
	public struct Option<T>
	{
		private T value;
		public T Value
		{
			get => value;
			// Assigning through Value always marks a value as present, even when a null is
			// assigned; default(Option<T>) has none.
			set { this.value = value; hasValue = true; }
		}
		private bool hasValue;
		public bool HasValue => hasValue;

		public Option(T value)
		{
			// Only reference types treat null as absent: new Option<int?>(null) still has HasValue
			// set, because Nullable is not a class.
			hasValue = typeof(T).IsClass? value != null: true;
			this.value = value;
		}

		public static implicit operator bool(Option<T> o) => o.HasValue;
		public static explicit operator Option<T>(T value) => new Option<T>(value);

		public static bool operator ==(Option<T> left, Option<T> right) => EqualityComparer<Option<T>>.Default.Equals(left, right);
		public static bool operator !=(Option<T> left, Option<T> right) => !(left == right);

		public override bool Equals(object obj)
		{
			// Two options without a value are equal whatever their stored fields hold.
			if (obj is Option<T> other && other.hasValue == hasValue && (!hasValue || object.Equals(other.value, value)))
				return true;
			return base.Equals(obj);
		}

		public override int GetHashCode()
		{
			var hashCode = 1753382938;
			hashCode = hashCode * -1521134295 + hasValue.GetHashCode();
			if (hasValue) hashCode = hashCode * -1521134295 + EqualityComparer<T>.Default.GetHashCode(value);
			return hashCode;
		}
	}
}
