/*
 * Gathers stateless static helpers, mostly extension methods, over strings, sequences, enums used
 * as bit flags, number parsing, byte and bit handling, reflection attributes, events and
 * dictionaries. The class holds no static state; the only state touched is what the caller passes
 * in, and some members change it in place: the ref flag methods assign back to the caller's
 * variable, and the queue, dictionary, list, set and StringBuilder helpers mutate their argument.
 * Many helpers build on one another: IsEmpty and IsNotEmpty guard the OrNULL, Or and JoinOrDefault
 * lookups, GetName and GetNameAndAttr feed the enum description lookups, Counted feeds
 * SplitKeepingDelimiters, Batch feeds GetBytesFromHexString and byteAt feeds MakeMultibyteWord.
 * Enum flag arithmetic unboxes values to int, so those members expect enums whose underlying type
 * is int.
 */
using System; using static System.Environment;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Threading.Tasks;
using System.Text;
using System.Text.RegularExpressions;
using System.ComponentModel;
using System.Reflection;
using static System.Reflection.BindingFlags;
using System.Collections.Generic;
using System.Numerics;
using System.IO;
using System.Globalization;
using static System.Globalization.CultureInfo;
using System.Security.Cryptography;

using Microsoft.Runtime.CompilerServices;

namespace infinity.helpers
{
	public static class Extensions
	{
		/// <summary>
		/// Folds first and the rest into one sequence, so at least one value is always present;
		/// comparison uses the default comparer, so T must be comparable.
		/// </summary>
		public static T Min<T>(T first, params T[] other) => new T[]{first}.Concat(other).Min();
		public static T Max<T>(T first, params T[] other) => new T[]{first}.Concat(other).Max();
		

		//General Language extensions


			public static IEnumerable<T> Except<T>(this IEnumerable<T> self, T excludedvalue) => self.Where(item=>!item.Equals(excludedvalue));
			/// <summary>
			/// For a value type, turns the one excluded value into null and passes every other
			/// value through, e.g. 0.Except(0) is null and 5.Except(0) is 5.
			/// </summary>
			public static T? Except<T>(this T self, T excludedvalue) where T : struct
				=> self.Equals(excludedvalue)? (T?)null : self;

		//Extensions to common .NET Framework and BCL types
			public static bool ContainsIgnoreCase(this string self, string word) => CurrentCulture.CompareInfo.IndexOf(self, word, CompareOptions.IgnoreCase) >= 0;
			
			/// <summary>
			/// Prefixes indent spaces, built by joining that many single-space strings; zero or a
			/// negative indent returns the text unchanged, e.g. "ab".IndentSpaces(2) gives "  ab".
			/// </summary>
			public static string IndentSpaces(this string self, int indent)
			{
				var s = new StringBuilder();
				if (indent>0) s.Append(
					Enumerable.Range(1, indent).Select(n=>" ").Join("")
				);
				s.Append(self);
				return s.ToString();
			}

			/// <summary>
			/// Writes the separator before every item and then cuts the first one off, so [1,2,3]
			/// with "," becomes ",1,2,3" and then "1,2,3"; an empty sequence gives "" and a single
			/// item gets no separator. Items go through StringBuilder.Append(object), so each
			/// becomes text by its ToString.
			/// </summary>
			public static string Join<T>(this IEnumerable<T> self, string separator="")
			{
				var b = new System.Text.StringBuilder();

				foreach (var item in self)
				{
					b.Append(separator); //def=""
					b.Append(item);
				}

				// Length>0 covers the empty sequence, where there is no leading separator to
				// remove.
				if (b.Length>0 && separator.Length>0)
					b.Remove(0, separator.Length);

				return b.ToString();
			}

			/// <summary>
			/// Splits on the whole separator string and keeps empty entries, so "a  b" with the
			/// default space gives "a", "", "b".
			/// </summary>
			public static string[] Split(this string self, string separator=" ")
				=> self.Split(new[]{separator}, StringSplitOptions.None);
		
			/// <summary>
			/// Returns null when self equals any of others (Contains, thus Equals), otherwise self.
			/// </summary>
			public static T Unless<T>(this T self, params T[] others) where T : class => others.Contains(self)? null : self;

			/// <summary>
			/// With no values, Enumerable.Min throws InvalidOperationException for value types and
			/// returns null for reference types; the form taking a separate first value avoids the
			/// empty case.
			/// </summary>
			public static T Min<T>(params T[] values) => values.Min();
			public static T Max<T>(params T[] values) => values.Max();
			/// <summary>
			/// Stops at the first item equal to operand under ordinal case-insensitive comparison,
			/// whereas ContainsIgnoreCase is a substring search under the current culture.
			/// </summary>
			public static bool ContainsCaseInsensitive(this IEnumerable<string> self, string operand)
			{
				foreach(var item in self)
					if (item.Equals(operand, StringComparison.OrdinalIgnoreCase))
						return true;
				
				return false;
			}

		//Enum extensions



		public static string GetDescription(this System.Reflection.Assembly self)
		{
			// Reads only the first AssemblyDescriptionAttribute; an assembly without one gives
			// null.
			var attr = self.GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
			if (attr.Length == 0) return null;
			return ((AssemblyDescriptionAttribute)attr[0]).Description;
		}


		/// <summary>
		/// Falls back to the type's simple name when no DescriptionAttribute is found.
		/// </summary>
		public static string GetDescription(this Type self) => self.GetAttr<DescriptionAttribute>()?.Description ?? self.Name;

		/// <summary>
		/// Enum values go to GetEnumDescription so the attribute is read from the member's field;
		/// any other object is looked up on its runtime type's attributes, then its type name, and
		/// a null object gives null.
		/// </summary>
		public static string GetDescription(this object obj)
			=> obj is Enum E ? E.GetEnumDescription() : obj?.GetAttr<DescriptionAttribute>()?.Description ?? obj?.GetType().Name;

		/// <summary>
		/// Reads the ShortDescAttribute on the member's field and falls back to the matched member
		/// name, or null if the value matches no name.
		/// </summary>
		public static string GetShortDesc<T>(this T self) where T : Enum
			=> self.GetNameAndAttr<ShortDescAttribute>().Item2?.desc ?? self.GetName();
			
			public static string GetShortDesc(this Type self) => self.GetAttr<ShortDescAttribute>()?.desc ?? self.Name;

		/// <summary> Enum extension method, gets name of first enum, which has either same name or same val,
		/// if none found -> falls back to null </summary>
		public static string GetName<T>(this T self) where T : Enum
		{
			// The runtime type is taken first; typeof(T) is used only when self is null.
			Type enumtype = self?.GetType()?? typeof(T);
			// A single defined member prints as its name, while a combined flags value prints as
			// "A, B" and an undefined one as a number; neither matches a name, so the result is
			// null, e.g. (Color)99 gives null.
			string selfname = self.ToString();

			//Assuming strings are not allowed as type enum for Enum<..>
			return enumtype.GetEnumNames().Where(f=>f.Equals(selfname, StringComparison.CurrentCultureIgnoreCase)).FirstOrDefault();
		}

			/// <summary>
			/// Returns the member name and the first TAttr on its field that passes selector (any
			/// one when selector is null); when the name isn't found or no attribute passes, both
			/// parts are null, even if the name exists.
			/// </summary>
			public static (string, TAttr) GetNameAndAttr<TAttr>(this Enum self, Func<TAttr,bool> selector=null) where TAttr : Attribute
			{
				Type enumtype = self?.GetType();
				string name = self.GetName();
				if (name==null) return(null, null); //null is never a valid name

				// Attributes are read from the enum field rather than the enum type, so only those
				// placed on this member count.
				foreach (object attrCandidate in enumtype.GetField(name).GetCustomAttributes(typeof(TAttr), false))
					if (selector == null || selector((TAttr)attrCandidate))
						return (name, (TAttr)attrCandidate);

				return (null,null);
			}

			/// <summary>
			/// Without a DescriptionAttribute the matched name is returned instead, and null for
			/// values that match no name.
			/// </summary>
			public static string GetEnumDescription<T>(this T self) where T : Enum
				=> self.GetNameAndAttr<DescriptionAttribute>().Item2?.Description ?? self.GetName();

		/// <summary>example "this is test".TakeRight(4).ShouldBe("test") </summary>
		public static string TakeRight(this string self, int width)
			=> self.Length<=width? self : self.Substring(self.Length - width);
		/// <summary>
		/// Drops the last width characters, e.g. "this is test".DropRight(5) gives "this is".
		/// </summary>
		public static string DropRight(this string self, int width)
			=> self.Length<=width? self : self.Substring(0, self.Length - width);
		/// <summary>
		/// Counts the sequence and then takes all but the last width items; a sequence that is not
		/// a collection is enumerated more than once.
		/// </summary>
		public static IEnumerable<byte> DropRight(this IEnumerable<byte> self, int width)
			=> self.Count()<=width? self : self.Take(self.Count() - width); //inefficient, mainly because of the way Take is

		/// <summary>example Enumerable.Range(1, 10).TakeLast(5).ShouldHaveSameElementsAs(new [] {6,7,8,9,10});</summary>
		public static IEnumerable<T> TakeLast<T>(this IEnumerable<T> self, int count)
			=> self.Skip(self.Count() - count);

		
		/// <summary>
		/// Finds the field through Enum.GetName, which gives null for combined or undefined values,
		/// so callers need a single defined member; otherwise GetField receives null and throws.
		/// </summary>
		public static TAttr GetAttr<TAttr>(this Enum obj) where TAttr : Attribute
			=> obj.GetType().GetField(Enum.GetName(obj.GetType(), obj)).GetCustomAttributes(true).OfType<TAttr>().FirstOrDefault();

		public static TAttr GetAttr<TAttr>(this Assembly obj) where TAttr : Attribute
			=> obj.GetCustomAttributes(true).OfType<TAttr>().FirstOrDefault();

		/// <summary>
		/// Returns the first attribute of type TAttr or null, including inherited ones.
		/// </summary>
		public static TAttr GetAttr<TAttr>(this MemberInfo mi) where TAttr : Attribute
			=> mi.GetCustomAttributes(true).OfType<TAttr>().FirstOrDefault();

		/// <summary>
		/// For a general object the attribute comes from its runtime type through GetAttrs; a null
		/// object gives null.
		/// </summary>
		public static TAttr GetAttr<TAttr>(this object obj) where TAttr : Attribute
			=> obj?.GetAttrs<TAttr>().FirstOrDefault();

		/// <summary>
		/// A null object counts as lacking the attribute, since the lifted comparison null != null
		/// is false.
		/// </summary>
		public static bool HasAttr<TAttr>(this object obj) where TAttr : Attribute
			=> obj?.GetAttr<TAttr>() != null;
		
		public static bool HasAttr<TAttr>(this MemberInfo mi) where TAttr : Attribute
			=> mi.GetAttr<TAttr>() != null;

		/// <summary>loads all attributes of the type of a given object</summary>
		public static IEnumerable<TAttr> GetAttrs<TAttr>(this object obj) where TAttr : Attribute
			=> obj?.GetType().GetCustomAttributes(true).OfType<TAttr>();
		
		/// <summary>loads all attributes with descriptions for a given type</summary>
		public static IEnumerable<TAttr> GetAttrs<TAttr>(this Type t) where TAttr : Attribute
			=> t.GetCustomAttributes(true).OfType<TAttr>();

		/// <summary>
		/// Keeps the text before the first '\0'; a string starting with '\0' gives an empty string,
		/// and one without any gives the whole string.
		/// </summary>
		public static string TruncateAfterNull(this string self)
			=> self.Split('\0').FirstOrDefault();
		

		
		//Misc

		/// <summary>provides equivalence for Java-call- <code>char.ToLower</code>,
		/// which simply wraps around Builtin char.ToLower and is kept for porting nostalgia</summary>
		public static char ToLower(this char self) => char.ToLower(self);


			/// <summary>
			/// Uses TryParse with the current culture and default integer style; null or unparsable
			/// text gives null, and for ToUInt32 so does a negative number.
			/// </summary>
			public static int? ToInt32(this string value)
				=> int.TryParse(value, out int x)? x : (int?)null;
			public static uint? ToUInt32(this string value)
				=> uint.TryParse(value, out uint x)? x : (uint?)null;

			/// <summary>
			/// A "0x" prefix in either case switches to hexadecimal for the rest, e.g. "0x1F" gives
			/// 31 and "0xFFFFFFFF" gives -1 because hex parsing fills all 32 bits; any exception,
			/// including from null or an empty hex part, yields null.
			/// </summary>
			public static int? TryParseInt(this string self)
			{
				try
				{
					return
						   self.StartsWith("0x", StringComparison.CurrentCultureIgnoreCase)
						?   int.Parse(self.Substring(2), System.Globalization.NumberStyles.HexNumber)
						:   int.Parse(self);
				}
				catch{ return null; }
			}
			/// <summary>
			/// Same scheme for ushort, except that a bare "0x" is read as 0; values past 65535 such
			/// as "0x10000" overflow and give null.
			/// </summary>
			public static ushort? TryParseUShort(this string self)
			{
				try
				{
					return
						   self.StartsWith("0x", StringComparison.CurrentCultureIgnoreCase)
						?   self.Length>2? ushort.Parse(self.Substring(2), System.Globalization.NumberStyles.HexNumber) : (ushort)0
						:   ushort.Parse(self);
				}
				catch{ return null; }
			}
			

			/// <summary>
			/// Parses hex digits, with or without "0x", into a BigInteger and returns its
			/// little-endian two's-complement bytes, e.g. "0x1234" gives {0x34, 0x12}, or {0x34,
			/// 0x12, 0x00, 0x00} with mincount 4. A first hex digit of 8 to F marks the number as
			/// negative, so "80" gives {0x80} while "080" gives {0x80, 0x00}.
			/// </summary>
			public static byte[] TryParseBytes(this string self, int? mincount=null)
			{
				try
				{
					var result =
						   self.StartsWith("0x", StringComparison.CurrentCultureIgnoreCase)
						?   BigInteger.Parse(self.Substring(2), System.Globalization.NumberStyles.HexNumber).ToByteArray()
						:   BigInteger.Parse(self, System.Globalization.NumberStyles.HexNumber).ToByteArray();
					
					// Zero bytes are added after the last, most significant, element until the
					// array has at least c bytes; longer results are left as they are.
					if(mincount is int c && result.Length < c) Array.Resize(ref result, c);
					
					return result;
				}
				catch{ return null; }
			}


			/// <summary>
			/// Parses with en-GB formatting and only AllowDecimalPoint, so "1.5" gives 1.5, while a
			/// sign, thousands separator, exponent or surrounding whitespace gives null, e.g.
			/// "-1.5" and "1,000".
			/// </summary>
			public static float? ToFloat(this string value)
			{
				var c = CreateSpecificCulture("en-GB");
				return float.TryParse(value,
						System.Globalization.NumberStyles.AllowDecimalPoint,
						provider: c,
						out float x
					)? x : (float?)null;
			}
			/// <summary>
			/// Same rules as ToFloat, for decimal.
			/// </summary>
			public static decimal? ToDecimal(this string value)
			{
				var c = CreateSpecificCulture("en-GB");
				return decimal.TryParse(value,
						System.Globalization.NumberStyles.AllowDecimalPoint,
						provider: c,
						out decimal x
					)? x : (decimal?)null;
			}
			
		//flags

			public static bool HasAllFlags<T>(this T self, params T[] flags) where T : Enum
				=> flags.All(f=>self.HasFlag(f));
			
			/// <summary>
			/// An empty flag list gives false here but true for HasAllFlags; a zero flag always
			/// counts as set, since Enum.HasFlag with 0 is true.
			/// </summary>
			public static bool HasAnyFlags<T>(this T self, params T[] flags) where T : Enum
				=> flags.Any(f=>self.HasFlag(f));

			/// <summary>
			/// Delegates to the instance Enum.HasFlag.
			/// </summary>
			public static bool HasFlag<T>(this T self, T flag) where T : Enum
				=> self.HasFlag((Enum)flag);

			public static bool LacksFlag<T>(this T self, T flag) where T : Enum
				=> !self.HasFlag(flag);
			
			/// <summary>
			/// True only when none of the given flags is set; an empty list gives true.
			/// </summary>
			public static bool LacksAnyFlags<T>(this T self, params T[] flags) where T : Enum
				=> ! self.HasAnyFlags(flags);
			

			/// <summary>
			/// Clears the given bits by unboxing both values to int, e.g. 0b0111 except 0b0010
			/// gives 0b0101; null flags leave the value as is. RemoveFlags, AddFlags, HaveFlagIf
			/// and WithFlagIf compute from this and an int OR, and the ref forms also store the
			/// result in the caller's variable.
			/// </summary>
			public static T ExceptFlags<T>(this T self, T? flags) where T : struct, Enum
				=> flags is T p ? (T)(object)((int)(object)self & ~(int)(object)p) : self;

			/// <summary>
			/// ORs the values whose condition is true, e.g. ((true, A), (false, B), (true, C))
			/// gives A|C; when no condition holds, JoinOrDefault returns default(T), the zero
			/// value.
			/// </summary>
			public static T ConditionalFlags<T>(params (bool, T)[] clauses) where T : Enum
				=> clauses
						.Where(c=>c.Item1)
						.Select(c=>c.Item2)
						.JoinOrDefault();

			//should return value for convenience, but name should have not
			public static T RemoveFlags<T>(ref this T self, T flags) where T : struct, Enum
				=> self = self.ExceptFlags(new T?(flags));

			//should return value for convenience, but name should have not
			public static T AddFlags<T>(ref this T self, T flags) where T : struct, Enum
				=> self = (T)(object)((int)(object)self | (int)(object)flags);
			
			//should return value for convenience, but name should have not
			//switch (condition) -> either add or remove
			public static T HaveFlagIf<T>(ref this T self, T flags, bool condition) where T : struct, Enum
				=> self = condition ?
					   (T)(object)((int)(object)self | (int)(object)flags)
					:  self.ExceptFlags(flags);

			//switch (condition) -> either add or remove - return new
			public static T WithFlagIf<T>(this T self, T flags, bool condition) where T : struct, Enum
				=> condition ?
					   (T)(object)((int)(object)self | (int)(object)flags)
					:  self.ExceptFlags(flags);



			#region extensions for nullable enums (HasFlag() and ExceptFlags(). ALl re-using the pretty-much-unsafe methods on type-T non-nulllable enums
				/// <summary>
				/// A null value has no flags, so this is false even for an empty flag list.
				/// </summary>
				public static bool HasAllFlags<T>(this T? self, params T[] flags) where T : struct, Enum
					=> self is T p && flags.All(f=>p.HasFlag(f));
				
				public static bool HasAnyFlags<T>(this T? self, params T[] flags) where T : struct, Enum
					=> self is T p && flags.Any(f=>p.HasFlag(f));

				/// <summary>
				/// A null value has no flag set.
				/// </summary>
				public static bool HasFlag<T>(this T? self, T? flag) where T : struct, Enum
					=> self is T p ? p.HasFlag(flag) : false;

				/// <summary>
				/// A null value lacks every flag.
				/// </summary>
				public static bool LacksFlag<T>(this T? self, T? flag) where T : struct, Enum
					=> self is T p ? ! p.HasFlag(flag) : true;
				

				/// <summary>
				/// A null value stays null. In the ref forms below, RemoveFlags and AddFlags leave
				/// the variable untouched when flags is null, AddFlags sets a null variable to
				/// flags, and HaveFlagIf with a true condition also sets a null variable to flags.
				/// </summary>
				public static T? ExceptFlags<T>(this T? self, T? flags) where T : struct, Enum
					=> self is T p ? (T?)p.ExceptFlags(flags) : null;

				//should return value for convenience, but name should have not
				public static T? RemoveFlags<T>(ref this T? self, T? flags) where T : struct, Enum
					=> self = flags is T     f
						?     self is T p ? (T?)p.ExceptFlags(f) : null
						:     self; // y? - because this is a void if flags are undefined..


				//should return value for convenience, but name should have not
				public static T? AddFlags<T>(ref this T? self, T? flags) where T : struct, Enum
					=> self = flags is T     f
						?     self is T p ? (T?)(T)(object)((int)(object)p | (int)(object)f) : f
						:     self; // y? - because this is a void if flags are undefined..
				
				//should return value for convenience, but name should have not
				//switch (condition) -> either add or remove
				public static T? HaveFlagIf<T>(ref this T? self, T? flags, bool condition) where T : struct, Enum
					=> self =
						condition && self is T     p ? (T?)(T)(object)((int)(object)p | (int)(object)flags)
						:condition && self == null    ?       flags
						: self.ExceptFlags(flags);
			#endregion extensions for nullable enums







		/// <summary> welp, since the flags are their own enum set we can just call the .Equals method instead of ==</summary>
		public static bool EqualsAny<T>(this T self, params T[] values) => values.Any(f=>self.Equals(f));
		/// <summary>
		/// Compares with self.Equals, so the type's own Equals decides; an empty values list gives
		/// false.
		/// </summary>
		public static bool EqualsAny<T>(this T self, IEnumerable<T> values) => values.Any(f=>self.Equals(f));

		/// <summary>extension method for any enum class - to walk the flags</summary>
		public static TEnum[] GetFlags<TEnum>(this TEnum self) where TEnum : System.Enum
			=> Enum.GetValues(typeof(TEnum))
				.OfType<TEnum>()
				.Where(value=>self.HasFlag(value))
				.ToArray();

		/// <summary>
		/// Lists every defined value that self has set, in Enum.GetValues order, minus those in
		/// values. A zero-valued member and combined members appear too, e.g. for None=0, A=1, B=2,
		/// AB=3 and value A|B, GetFlags gives None, A, B, AB and GetFlagsExcept(None) gives A, B,
		/// AB.
		/// </summary>
		public static TEnum[] GetFlagsExcept<TEnum>(this TEnum self, params TEnum[] values) where TEnum : System.Enum
			=> Enum.GetValues(typeof(TEnum))
				.OfType<TEnum>()
				.Where(value=>self.HasFlag(value) && ! values.Contains(value))
				.ToArray();

		/// <summary>
		/// Compares the int values, so two differently named members with the same number are
		/// equal.
		/// </summary>
		public static bool EnumEquals<TEnum>(this TEnum self, TEnum other) where TEnum : System.Enum
			=> (int)(object)self == (int)(object)other;


		//linq


			
			public static TEnum Join<TEnum>(this IEnumerable<TEnum> self) where TEnum : System.Enum
				=> (TEnum)(object)(
					self.Select(v=>(int)(object)v)
					.Aggregate((a,b)=>a|b)
				);

			/// <summary>
			/// IsEmpty looks only at the first element, so the guard avoids Aggregate's
			/// InvalidOperationException on an empty sequence, which Join above does not; the
			/// sequence is then enumerated again for the OR.
			/// </summary>
			public static TEnum JoinOrDefault<TEnum>(this IEnumerable<TEnum> self, TEnum defaultvalue=default(TEnum)) where TEnum : Enum
				=> self.IsEmpty()? defaultvalue : (TEnum)(object)(
					self.Select(v=>(int)(object)v)
					.Aggregate((a,b)=>a|b)
				);

			public static IEnumerable<T> HavingValues<T>(this IEnumerable<T?> self) where T : struct
				=> self.Where(v=>v.HasValue).Select(v=>v.Value);
			
			/// <summary>
			/// True when every given value is present; an empty values list gives true.
			/// </summary>
			public static bool ContainsAll<T>(this IEnumerable<T> self, params T[] values)
				=> values.All(v=>self.Contains(v));
			
			/// <summary>
			/// True when self holds nothing outside values; an empty self gives true and repeats
			/// are allowed.
			/// </summary>
			public static bool ContainsOnly<T>(this IEnumerable<T> self, params T[] values)
				=> self.All(v=>values.Contains(v));

			
			/// <summary>
			/// True when any of content occurs in self under comparisonType; no content gives
			/// false.
			/// </summary>
			public static bool ContainsAny(this string self, StringComparison comparisonType, params string[] content)
				=> content.Any(c=>self.IndexOf(c, comparisonType)>=0);

			/// <summary>Verifies whether a IEnumerable has any elements, returns true if argument IENumerable is null</summary>
			public static bool IsEmpty<T>(this IEnumerable<T> self) => (self?.Take(1).Select(_=>true).Count() ?? 0)==0;
			/// <summary>Verifies whether a string is "empty", returns true if argument IENumerable is null</summary>
			public static bool IsEmpty(this string self) => self==null || self.Length==0;
			
			/// <summary>Verifies whether a IEnumerable has at least one elements, returns false if argument IENumerable is null</summary>
			public static bool IsNotEmpty<T>(this IEnumerable<T> self)
				=> self?.Take(1).Select(_=>true).Count() > 0;
			/// <summary>Verifies whether a string is "not empty", returns false if argument string is null</summary>
			public static bool IsNotEmpty(this string self) => self?.Length>0;
			
			/// <summary>Verifies whether a IEnumerable has at least one elements, returns false if argument IENumerable is null</summary>
			public static bool IsNotEmpty<T>(this HashSet<T> self)
				=> self?.Take(1).Select(_=>true).Count() > 0;

			
			public static bool IsAny<T>(this T self, params T[] values)
				=> values.Any(v=>self.Equals(v));

			public static T[] ToSingleton<T>(this T self) => new[]{self};

			/// <summary>
			/// Lazy: item comes first, then source is walked only as the caller enumerates.
			/// </summary>
			public static IEnumerable<T> Prepend<T>(this IEnumerable<T> source, T item)
			{
				yield return item;
				foreach (var element in source)
					yield return element;
			}

			/// <summary>
			/// A null self or other is treated as empty.
			/// </summary>
			public static IEnumerable<T> FollowedBy<T>(this IEnumerable<T> self, IEnumerable<T> other)
			{
				if (self != null)
					foreach (var item in self)
						yield return item;
				if (other != null)
					foreach (var item in other)
						yield return item;
			}

			public static IEnumerable<T> FollowedBy<T>(this IEnumerable<T> self, params T[] other)
			{
				if (self != null)
					foreach (var item in self)
						yield return item;
				if (other != null)
					foreach (var item in other)
						yield return item;
			}

			/// <summary>endlessly repeats the enumerable</summary>
			public static IEnumerable<TResult> Cyclical<TResult>(this IEnumerable<TResult> self)
			{
				// Restarts self each time it ends, so the caller must stop enumerating; an empty
				// self keeps this loop running without ever yielding.
				while (true)
					foreach (var item in self)
						yield return item;
			}

			/// <summary>filters by a predicate that also receives the running index</summary>
			public static IEnumerable<T> Select<T>(this IEnumerable<T> self, Func<T,int,bool> predicate)
			{
				// The index counts every item, kept or not, so (x, i) => i % 2 == 0 over a, b, c,
				// d yields a and c.
				int index = 0;
				foreach (var item in self)
					if (predicate(item, index++))
						yield return item;
			}

			/// <summary>
			/// Pairs each item with a running number from startfrom, e.g. with 1 the second item
			/// gets 2.
			/// </summary>
			public static IEnumerable<(T, int)> Indexed<T>(this IEnumerable<T> self, int startfrom = 0)
			{
				foreach (var item in self)
					yield return (item, startfrom++);
			}


			/// <summary>
			/// Gives the zero-based position of the first item equal to value, or null when absent,
			/// e.g. 7 in [5, 7, 7] gives 1.
			/// </summary>
			public static int? IndexOf<T>(this IEnumerable<T> self, T value) where T : IEquatable<T> =>
				self.Indexed()
					.Where(item=> item.Item1.Equals(value))
					.Select(item=> item.Item2)
					.FirstOrNULL();
			

			public static bool AllElementsEqualTo<T>(this IEnumerable<T> self, IEnumerable<T> other)
			{
				// Sequences of different length differ; equal lengths are then compared pairwise
				// with Equals, in order.
				if (self?.Count() != other?.Count()) return false;
				return self.Zip(other).All(a=>a.Item1.Equals(a.Item2));
			}

			/// <summary>
			/// Adds when conditional is true and removes when false; either is a no-op if the set
			/// already agrees.
			/// </summary>
			public static void HaveIf<T>(this HashSet<T> self, T value, bool conditional)
			{
				if(conditional) self.Add(value);
				else self.Remove(value);
			}
			
			
			/// <summary>
			/// Pairs items as tuples, used by AllElementsEqualTo and Match through Item1 and Item2;
			/// extra items of the longer sequence are dropped.
			/// </summary>
			public static IEnumerable<(T1,T2)> Zip<T1,T2>(this IEnumerable<T1> self, IEnumerable<T2> other) => self.Zip(other, (a,b)=>(a,b) );



			
			//queues

				public static Queue<T> ToQueue<T>(this IEnumerable<T> self) => new Queue<T>(self);

				/// <summary>Dequeues item or returns default(T) if queue is empty</summary>
				public static T TryDequeue<T>(this Queue<T> self)
					=> self.Count()==0? default(T) : self.Dequeue();

				/// <summary>
				/// Yields and dequeues items while the front item fails predicate, stopping at the
				/// first that passes, which stays queued. Nothing is dequeued until the result is
				/// enumerated, and stopping early leaves the rest in place.
				/// </summary>
				public static IEnumerable<T> DequeueWhile<T>(this Queue<T> values, Predicate<T> predicate)
				{
					while (values.Count > 0 && !predicate(values.Peek()))
						yield return values.Dequeue();
				}
			




			//queue/2

				public static T? FirstOrNULL<T>(this IEnumerable<T> values) where T : struct
					=> values.IsNotEmpty()? values.First() : (T?)null;

				/// <summary>
				/// The filter runs twice, once to test for a match and once to take it.
				/// </summary>
				public static T? FirstOrNULL<T>(this IEnumerable<T> values, Func<T,bool> predicate) where T : struct
					=> values.Where(predicate).IsNotEmpty()? values.Where(predicate).First() : (T?)null;

				public static T FirstOr<T>(this IEnumerable<T> values, T defaultvalue)
					=> values.IsNotEmpty()? values.First() : defaultvalue;


				
				/// <summary>
				/// Empty gives null; more than one element makes Single throw
				/// InvalidOperationException.
				/// </summary>
				public static T? SingleOrNULL<T>(this IEnumerable<T> values) where T : struct
					=> values.IsNotEmpty()? values.Single() : (T?)null;

				public static T? SingleOrNULL<T>(this IEnumerable<T> values, Func<T,bool> predicate) where T : struct
					=> values.Where(predicate).IsNotEmpty()? values.Where(predicate).Single() : (T?)null;

				/// <summary>
				/// Empty gives defaultvalue; more than one element throws as with Single.
				/// </summary>
				public static T SingleOr<T>(this IEnumerable<T> values, T defaultvalue)
					=> values.IsNotEmpty()? values.Single() : defaultvalue;

				/// <summary>
				/// Skips all but the last count items; a count above the length skips a negative
				/// number and returns everything.
				/// </summary>
				public static IEnumerable<T> Last<T>(this IEnumerable<T> values, int count)
					=> values.Skip(values.Count()-count);


			public static IEnumerable<T> OrEmpty<T>(this IEnumerable<T> self) => self ?? Enumerable.Empty<T>();
			public static T[] OrEmptyArray<T>(this T[] self) => self ?? new T[0];
			

			//options

				public static IEnumerable<Option<T>> AsOptionals<T>(this IEnumerable<T> self) => self.Select(v=>new Option<T>(v));

				
				/// <summary>
				/// Wrapping each item in an Option makes SingleOrDefault return
				/// default(Option&lt;TItem&gt;) for an empty sequence; more than one item throws
				/// InvalidOperationException.
				/// </summary>
				public static Option<TItem> SingleOrNone<TItem>(this IEnumerable<TItem> @this)
					=> ( from i in @this select new Option<TItem>(i) ).SingleOrDefault();

				public static Option<TResult> SingleOrNone<TItem, TResult>(this IEnumerable<TItem> @this, Func<TItem,TResult> predicate)
				{
					var item = @this.SingleOrNone();
					// The single value is mapped with predicate and turned into Option<TResult> by
					// an explicit cast; an empty source gives the default Option.
					return item.HasValue ? (Option<TResult>) predicate(item.Value) : default(Option<TResult>);
				}


				/// <summary>
				/// Same wrapping as SingleOrNone but takes the first item, so extra items are fine.
				/// </summary>
				public static Option<TItem> FirstOrNone<TItem>(this IEnumerable<TItem> @this)
					=> ( from i in @this select new Option<TItem>(i) ).FirstOrDefault();
				
				public static Option<TResult> FirstOrNone<TItem, TResult>(this IEnumerable<TItem> @this, Func<TItem,TResult> predicate)
				{
					var item = @this.FirstOrNone();
					// The Option is tested directly as a condition through its own boolean
					// conversion, where SingleOrNone checks HasValue.
					return item ? (Option<TResult>) predicate(item.Value) : default(Option<TResult>);
				}


				public static IEnumerable<T> NotNull<T>(this IEnumerable<T> self) where T : class => self.Where(v=>v!=null);

				/// <summary>skips nulls and empty strings</summary>
				public static IEnumerable<T> Compact<T>(this IEnumerable<T> self) where T : class
				{
					foreach (var item in self)
					{
						if (item == null) continue;
						// Only strings are checked for emptiness; other items are kept whenever
						// non-null.
						if (item is string s && s.IsEmpty()) continue;
						yield return item;
					}
				}
				
				/// <summary>
				/// Any is checked first because Min and Max throw on an empty sequence; the
				/// sequence is enumerated twice.
				/// </summary>
				public static int MinOr(this IEnumerable<int> self, int defaultValue)
					=> self.Any()? self.Min() : defaultValue;
				public static int MaxOr(this IEnumerable<int> self, int defaultValue)
					=> self.Any()? self.Max() : defaultValue;

				public static int MinOr<T>(this IEnumerable<T> self, Func<T,int> predicate, int defaultValue)
					=> self.Any()? self.Min(predicate) : defaultValue;

				public static int MaxOr<T>(this IEnumerable<T> self, Func<T,int> predicate, int defaultValue)
					=> self.Any()? self.Max(predicate) : defaultValue;

				/// <summary>
				/// Sum of an empty sequence would already be 0, so the guard matters only when
				/// defaultValue is not 0.
				/// </summary>
				public static int SumOr<T>(this IEnumerable<T> self, Func<T,int> predicate, int defaultValue)
					=> self.Any()? self.Sum(predicate) : defaultValue;






			/// <summary>
			/// Holds an item with its zero-based position and the length of the whole sequence, so
			/// a loop can spot the last item without counting again.
			/// </summary>
			public struct CountedItem<T>
			{
				public readonly T value;
				readonly int index;
				public readonly int totalcount; //doing custom stuff like calling Count() on the enumerable enumerates it, which might not be desired
				
				public CountedItem(T value, int index, int totalcount)
				{
					this.value = value;
					this.index = index;
					this.totalcount = totalcount;
				}
				/// <summary>
				/// With totalcount 3, the item at index 2 is last.
				/// </summary>
				public bool isLast() => index == totalcount-1;
				/// <summary>
				/// Shifts the stored zero-based index, e.g. Index(1) gives one-based numbers.
				/// </summary>
				public int Index(int from = 0) => index + from;
			}

			/// <summary>
			/// Enumerates self once to count it, then numbers items lazily as the result is walked.
			/// Calls with no argument bind here rather than to the tuple overload, since C# prefers
			/// the candidate needing no default argument.
			/// </summary>
			public static IEnumerable<CountedItem<T>> Counted<T>(this IEnumerable<T> self)
			{
				int totalcount = self.Count();
				int index=0;

				// index is captured by the lambda and advanced per item as the result is
				// enumerated.
				return self.Select(v=>new CountedItem<T>(v, index++, totalcount));
			}

			public static IEnumerable<(T, int, int)> Counted<T>(this IEnumerable<T> self, int startfrom = 0)
			{
				int totalcount = self.Count();
				foreach (var item in self)
					yield return (item, startfrom++, totalcount);
			}

			/// <summary>
			/// Re-appends delimiter to every piece but the last, e.g. "a,b,c" with "," gives "a,",
			/// "b,", "c"; concatenating the pieces restores the string.
			/// </summary>
			public static IEnumerable<string> SplitKeepingDelimiters(this string self, string delimiter)
				=> self.Split(delimiter).Counted().Select(s=>s.isLast()? s.value : s.value + delimiter); //inefficient as hell



			//nullables

			public static IEnumerable<T?> SkipNULLs<T>(this IEnumerable<T?> values) where T : struct
				=> values.SkipWhile(a=>a==null);
				
				
			//Utils
			/// <summary>Enumerables have Any(), but not None()...</summary>
			public static bool None<T>(this IEnumerable<T> self, Func<T,bool> selector)
				=> ! self.Any(selector);

		//streams

			public static byte[] GetBytes(this TextReader textreader)
				=> textreader.ReadToEnd().SelectMany(c=>BitConverter.GetBytes(c), (c,b)=>b).ToArray();

			/// <summary>
			/// Drops spaces, pairs the remaining hex digits and parses each pair, e.g. "0A FF"
			/// gives {0x0A, 0xFF}; an odd trailing digit forms a byte alone, so "ABC" gives {0xAB,
			/// 0x0C}.
			/// </summary>
			public static byte[] GetBytesFromHexString(string hex)
				=> hex.Where(v=> ! v.Equals(' '))
						.Batch(2)
						.Select(chunk=>byte.Parse(chunk.ToArray().Join(""), NumberStyles.HexNumber))
						.ToArray();

			/// <summary>
			/// Cuts the sequence into lists of batchSize items with a shorter final list for any
			/// remainder, e.g. 5 items in batches of 2 give 2, 2, 1.
			/// </summary>
			public static IEnumerable<IEnumerable<T>> Batch<T>(this IEnumerable<T> collection, int batchSize)
			{
				var batch = new List<T>(batchSize);
				foreach (var item in collection)
				{
					batch.Add(item);
					if (batch.Count == batchSize)
					{
						yield return batch;
						// A fresh list after each yield keeps batches already handed out from
						// changing.
						batch = new List<T>(batchSize);
					}
				}

				if (batch.Count > 0)
					yield return batch;
			}

			//although I feel it makes more sense to make ^this^ a member of the Format enum-type (like .text .bin)
			//then maybe create some eexternal Enum extensions to read the specific format-bytes..
			public static byte[] ReadAllBytesFromFile(string filename, EFormat fmt)
			{
				// raw returns the file bytes as stored; hex splits the text on whitespace and
				// parses each token as a hexadecimal byte.
				switch (fmt)
				{
				case EFormat.raw:
					return File.ReadAllBytes(filename);
				case EFormat.hex:
					return File.ReadAllText(filename).Split()
							.Select(chunk=>byte.Parse(chunk, NumberStyles.HexNumber))
							.ToArray();
				// Any other format value ends in CaseElseException.
				default:
					throw new CaseElseException();
				}
			}

		
		
		//Misc/general ext methods
			public static IEnumerable<T> PadLeft<T>(this IEnumerable<T> self, T padding, int length)
			{
				// When already long enough, the original sequence comes back, not a copy;
				// otherwise padding fills the front, e.g. [1, 2] padded with 0 to length 4 gives
				// [0, 0, 1, 2].
				if (self.Count() >= length) return self;

				var padded = Enumerable.Range(0, length - self.Count())
						.Select(_=>padding)
						.ToList();
				padded.AddRange(self);
				return padded;
			}

			public static string Dedent(this string s)
			{
				// Strips all leading whitespace from each line, not just indentation shared by all
				// lines, e.g. "  a" and "    b" become "a" and "b"; a whitespace-only line becomes
				// empty.
				var r = new Regex(@"^\s+(.*)$", RegexOptions.Multiline);
				Match m;
				// m is shared with the local function and holds the last match; a line without
				// leading whitespace fails the match and is returned as is.
				string UnIndent(string line) => (m=r.Match(line)).Success ? m.Groups[1].Value : line;

				return s.Split(NewLine).Select(UnIndent).Join(NewLine);
			}

			public static string StripNULLs(this string s) => s.Split(new []{'\0'}, 2, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();


			/// <summary>
			/// Adds modulo 256 at every step, so the running value stays below 256, e.g. 200 and
			/// 100 give 44.
			/// </summary>
			internal static byte CalcCrapChecksum(IEnumerable<byte> bytes) => (byte)bytes.Aggregate(0, (a,b)=>(a+b) % 256);

			public static bool VerifyCrapChecksum(IEnumerable<byte> bytes, byte checksum)
				=> CalcCrapChecksum(bytes) == checksum;
		
		//Encryption/decryption

			public static byte[] Base64Decode(this string base64EncodedData)
			{
				// Only malformed text gives null; a null string raises ArgumentNullException,
				// which is not caught here.
				try{
					return Convert.FromBase64String(base64EncodedData);
				}
				catch (FormatException){
					return null;
				}
			}

			public static byte[] CalcMD5(this byte[] self)
			{
				using (var hashspewer = MD5.Create())
				{
					// The whole array is hashed as one final block, after which Hash holds the
					// 16-byte digest.
					hashspewer.TransformFinalBlock(self, 0, self.Length);
					return hashspewer.Hash;
				}
			}
		
		
		//streaming


			public static Stream ToStream(this byte[] value) => new MemoryStream(value);


		//FAQ
			public static string ToFullString(this Version v)
				=> $"{v.Major}.{v.Minor:00}.{v.Build}.{v.Revision}";
			public static string ToShortString(this Version v)
				=> $"{v.Major}.{v.Minor:00}";
			
			/// <summary>
			/// Integer division truncates, so the product equals self only for exact multiples,
			/// e.g. 7 with divisor 2 gives 6 and thus false; a zero divisor throws
			/// DivideByZeroException.
			/// </summary>
			public static bool DivisibleBy(this int self, int divisor) => self/divisor*divisor == self;
			public static bool DivisibleBy(this ushort self, int divisor) => self/divisor*divisor == self;


		/// <summary>
		/// EWordSize values reach the Enum overload of GetAttr, which reads the member's field; the
		/// cast to string relies on a conversion defined by the attribute type.
		/// </summary>
		public static string Singular(this EWordSize self) => (string)self.GetAttr<SingularAttribute>();
		public static string Plural(this EWordSize self) => (string)self.GetAttr<PluralAttribute>();

		
		//event raising methods drawing the lines in done in here

		public static void Raise(this EventHandler self)
		{
			// Only raise the event if there are subscribers
			if (self != null)
				self.Raise(null);
		}
		
		/// <summary>
		/// Passes null as sender; a null handler is skipped.
		/// </summary>
		public static void Raise<T>(this EventHandler<T> self, T args) where T : EventArgs
		{
			// Only raise the event if there are subscribers
			if (self != null)
				self.Raise(null, args);
		}
		
		/// <summary>
		/// Invokes every subscriber with EventArgs.Empty.
		/// </summary>
		public static void Raise(this EventHandler self, object sender)
		{
			if (self != null)
				self.Invoke(sender, EventArgs.Empty);
		}
		public static void Raise<T>(this EventHandler<T> self, object sender, T args) where T : EventArgs
		{
			if (self != null)
				self.Invoke(sender, args);
		}
		public static void Raise(this PropertyChangedEventHandler self, object sender, PropertyChangedEventArgs args)
		{
			if (self != null)
				self.Invoke(sender, args);
		}
		/// <summary>
		/// Wraps the payload in EventArgs&lt;T&gt; and raises with a null sender.
		/// </summary>
		public static void Raise<T>(this EventHandler<EventArgs<T>> self, T args)
		{
			// Only raise the event if there are subscribers
			if (self != null)
				self.Raise(null, new EventArgs<T>(args));
		}
		public static void Raise<T>(this EventHandler<EventArgs<T>> self, object sender, T args)
		{
			if (self != null)
				self.Invoke(sender, new EventArgs<T>(args));
		}



		/// <summary>
		/// The async overloads funnel into the one taking sender and args, which holds the only
		/// null check.
		/// </summary>
		public static async Task Raise(this Func<object, EventArgs, Task> self, object sender)
		{ await self.Raise(sender, EventArgs.Empty); }
		
		public static async Task Raise<T>(this Func<object, EventArgs, Task> self, T args)
		where T : EventArgs
		{ await self.Raise(null, args); }

		public static async Task Raise(this Func<object, EventArgs, Task> self)
		{
			await self.Raise(null, EventArgs.Empty);
		}

		/// <summary>
		/// Each subscriber in the invocation list is called on its own and all returned tasks are
		/// awaited together through TaskEx.WhenAll; invoking the multicast delegate directly would
		/// return only the last subscriber's task.
		/// </summary>
		public static async Task Raise<T>(this Func<object, T, Task> self, object sender, T args)
		where T : EventArgs
		{
			if (self!=null)
				await TaskEx.WhenAll(
					self.GetInvocationList().Select((d,n)=>((Func<object,T,Task>)d)(sender, args))
				);
		}
		
		/// <summary>Unless the type (T) provides some performance perks over creating a new object instance, the same objects heap space
		/// is almost as good -okay, I might be exaggerating here </summary>
		public static List<T> Clone <T>(this IEnumerable<T> self) where T : struct => new List<T>(self);


		// Exceptions...
			public static string MessageOrName(this Exception self)
				=> self.Message.IsNotEmpty()? self.Message : self.GetType().FullName;


		// IDictionaries and generics in general...

			public static TValue GetOrCreate<TKey, TValue>(this IDictionary<TKey, TValue> self, TKey key) where TValue : new()
			{
				// The new value is stored before being returned, so later lookups see the same
				// instance. A call with only a key binds here over the overload below where both
				// apply, as C# prefers the candidate needing no default argument.
				if (!self.TryGetValue(key, out TValue value))
					self[key] = value = new TValue();

				return value;
			}

			public static TValue GetOrCreate<TKey, TValue>(this IDictionary<TKey, TValue> self, TKey key, TValue newvalue=default(TValue))
			{
				// Stores newvalue, or default(TValue) when omitted, only if the key is absent; an
				// existing entry is returned and newvalue ignored.
				if (!self.TryGetValue(key, out TValue value))
					self[key] = value = newvalue;

				return value;
			}

			public static T FirstOrAdd<T>(this IList<T> self) where T : new()
			{
				// Returns the first element, or appends a new instance and returns that, so the
				// list is never empty afterwards.
				if (self.IsNotEmpty()) return self.First();
				var ret = new T();
				self.Add(ret);
				return ret;
			}

			public static T FirstOrAdd<T>(this IList<T> self, T defaultValue)
			{
				if (self.IsNotEmpty()) return self.First();
				self.Add(defaultValue);
				return defaultValue;
			}
		
			public static char? At(this string self, int index)
			{
				// Negative indexes count from the end, e.g. "abc".At(-1) is 'c'; anything still
				// outside the string, such as -4 or 3, gives null.
				if(index < 0) index += self.Length;
				return index < 0 || index >= self.Length ? null : (char?)self[index];
			}
			public static char? At(this StringBuilder self, int index)
			{
				if(index < 0) index += self.Length;
				return index < 0 || index >= self.Length ? null : (char?)self[index];
			}

			/// <summary>
			/// Removes and returns the text up to and including the first Environment.NewLine, e.g.
			/// "a"+NewLine+"b" returns "a"+NewLine and leaves "b"; without a complete line it
			/// returns null and leaves the builder unchanged.
			/// </summary>
			public static string YoinkFirstCompleteLine(this StringBuilder self)
			{
				var myself = self.ToString();

				var loc = myself.IndexOf(NewLine);
				if (loc < 0) return null;

				// The builder is refilled from the saved text, keeping only what followed the
				// line.
				self.Clear();
				self.Append(myself.Substring(loc + NewLine.Length));

				return myself.Substring(0, loc + NewLine.Length);
			}
		// Integer Extensions

		public static int Limit(this int value, int lowlimit, int highlimit)
			=> value < lowlimit? lowlimit : value > highlimit? highlimit : value;

		//bit hazzle - prolly useful only for 3dm tho...
		
		public static uint Reverse16Bits(this uint v)
		{
			// Swaps bytes, then nibbles, bit pairs and single bits within the low 16 bits, e.g.
			// 0x0001 becomes 0x8000; the masks drop everything above bit 15.
			v = ( (v & 0xFF00) >> 8  ) | ( (v & 0xFF) << 8  );
		    v = ( (v & 0xF0F0) >> 4  ) | ( (v & 0xF0F) << 4  );
		    v = ( (v & 0xCCCC) >> 2  ) | ( (v & 0x3333) << 2  );
		    v = ( (v & 0xAAAA) >> 1  ) | ( (v & 0x5555) << 1  );

			return v;
		}
		public static ushort Reverse16Bits(this ushort v)
		{
			v = (ushort)(((v & 0xFF00u) >> 8 ) | ((v & 0x00FFu) << 8 ));
		    v = (ushort)(((v & 0xF0F0u) >> 4 ) | ((v & 0x0F0Fu) << 4 ));
		    v = (ushort)(((v & 0xCCCCu) >> 2 ) | ((v & 0x3333u) << 2 ));
		    v = (ushort)(((v & 0xAAAAu) >> 1 ) | ((v & 0x5555u) << 1 ));

		    return v;
		}
		/// <summary>
		/// Three swap steps reverse all eight bits, e.g. 0x01 gives 0x80 and 0xF0 gives 0x0F.
		/// </summary>
		public static byte Reverse8Bits(this byte v)
		{
			v = (byte)(((v & 0xF0 ) >> 4) | ((v & 0x0F) << 4 ));
		    v = (byte)(((v & 0xCC ) >> 2) | ((v & 0x33) << 2 ));
		    v = (byte)(((v & 0xAA ) >> 1) | ((v & 0x55) << 1 ));
		        
		    return v;

		}
		/// <summary>
		/// Builds the result bit by bit: bit i comes from bit numberOfBits-1-i of self, so 0b001
		/// over 3 bits gives 0b100; bits at or above numberOfBits are ignored.
		/// </summary>
		public static uint ReverseBits(this uint self, byte numberOfBits)
			=> Enumerable.Range(0, numberOfBits).Aggregate(0u, (acc, bit)=> acc|(self >> numberOfBits-1-bit & 1u) << bit);


		/// <summary>
		/// 0x1234 becomes 0x3412.
		/// </summary>
		public static ushort SwapByteOrder(this ushort self) => (ushort)( ((self&0xff)<<8) | (self>>8) );

		
		/// <summary>
		/// Index 0 is the least significant byte, e.g. 0x12345678 with index 1 gives 0x56; valid
		/// indexes are 0 to 3.
		/// </summary>
		public static byte byteAt(this uint value, int byteIndex) => (byte)(value >> 8*byteIndex);

	
		public enum EByteOrder {LSBFirst, MSBFirst}

		/// <summary>
		/// Reads numberOfBytes bytes from startPosition into one value; LSBFirst puts the first
		/// byte lowest and MSBFirst highest, so {0x12, 0x34} gives 0x3412 and 0x1234 respectively.
		/// More than four bytes cannot fit in a uint.
		/// </summary>
		public static uint GetMultibyteWord(this byte[] self, int startPosition, EByteOrder byteOrder, byte numberOfBytes)
		{
			uint ret = 0;

			// The shift starts at 0 and rises by 8 for LSBFirst, or starts at 8*(numberOfBytes-1)
			// and falls by 8 for MSBFirst.
			int idx_min = byteOrder==EByteOrder.LSBFirst? 0                 : 8*numberOfBytes-8;
			int idx_inc = byteOrder==EByteOrder.LSBFirst? 8                 : -8;

			for(int i=0; i<numberOfBytes; i++)
			{
				ret += (uint)self[startPosition+i] << idx_min;
				idx_min += idx_inc;
			}

			return ret;
		}

		/// <summary>
		/// Inverse of GetMultibyteWord: MSBFirst emits the highest requested byte first, so 0x1234
		/// over 2 bytes gives {0x12, 0x34}, and LSBFirst gives {0x34, 0x12}.
		/// </summary>
		public static byte[] MakeMultibyteWord(this uint self, EByteOrder byteOrder, byte numberOfBytes)
		   => Enumerable.Range(0, numberOfBytes)
				.Select(n=>self.byteAt(byteOrder==EByteOrder.MSBFirst? numberOfBytes-n-1 : n))
				.ToArray();


		//fails to use dictionarys on collection literals tho
		public static void Deconstruct<TKey,TValue>(this KeyValuePair<TKey,TValue> self, out TKey key, out TValue value)
		{ key = self.Key; value = self.Value; }
		/// <summary>
		/// Copies the pairs into a new Dictionary; a repeated key makes ToDictionary throw
		/// ArgumentException.
		/// </summary>
		public static Dictionary<TKey,TValue> ToDictionary<TKey, TValue>(this IEnumerable<KeyValuePair<TKey,TValue>> @this)
			=> @this.ToDictionary(p=>p.Key, p=>p.Value);
		
		/// <summary>
		/// Each item becomes a key/value tuple, turned into a KeyValuePair by
		/// Helpers.MakeKeyValuePair and collected by the ToDictionary above, so duplicate keys
		/// throw there.
		/// </summary>
		public static Dictionary<TKey, TValue> SelectToDictionary<T,TKey,TValue>(this IEnumerable<T> self, Func<T,(TKey,TValue)> selector)
			=> self.Select(item=>{ var (a,b) = selector(item); return Helpers.MakeKeyValuePair(a,b); }).ToDictionary(); 


		// Float extensions
		public static bool IsWholeNumber(this float self) => (int)self - self == 0;

		

		/// <summary>dodges numerous HashCode issues by comparing type-by-type</summary>
		public static bool Match(this MethodInfo self, Type[] paramTypes, Type returnType)
		{
			// Return type, parameter count and every parameter type must be identical Type
			// objects; assignability and variance are not considered.
			if(self.ReturnType != returnType) return false;
			if(self.GetParameters().Length != paramTypes.Length) return false;

			// if any of the parameter types does not match, return false
			// - it could have been Enumerable.Range(0.., but in case of refactoring..
			if ( self.GetParameters().Zip(paramTypes).Any(pair=>pair.Item1.ParameterType!=pair.Item2) ) return false;

			return true;
		}

		
		/// <summary>
		/// Both null and "" come back as null.
		/// </summary>
		public static string NullIfEmpty(this string self) => self.IsNotEmpty()? self : null;

		/// <summary>
		/// Keeps the first two bytes BitConverter gives for each value and reverses them; on a
		/// little-endian machine these are the low 16 bits high byte first, e.g. 0x00001234 gives
		/// {0x12, 0x34}, and the upper 16 bits are dropped.
		/// </summary>
		public static IEnumerable<byte> AsBytes(this IEnumerable<uint> self)
			=> self.SelectMany(v=>BitConverter.GetBytes(v).Take(2).Reverse(), (v,b)=>b); //l0l

	}
}
