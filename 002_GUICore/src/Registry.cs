/*
 * Reads and writes typed values under one subkey of a registry root, storing them as strings or
 * multi-strings through a per-type table of converters. GetValue and SetValue pass strings
 * straight through and send every other type to that table, which covers Point, Rectangle and the
 * two MRU list types; a type not in the table ends in an exception. Each call opens and disposes
 * its own subkey handle, so an instance keeps no key open between calls.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using infinity.helpers;
using Microsoft.Win32;

namespace GUICore
{
	public class Registry
	{
		private readonly RegistryKey key;
		private readonly string path;
		private struct SerialiserPair
		{
			public Func<object?, object?> serialise;
			public Func<object?, object?> deserialise;
			public RegistryValueKind kind;

			public SerialiserPair(RegistryValueKind kind, Func<object?, object?> serialise, Func<object?, object?> deserialise)
			{
				this.kind = kind;
				this.serialise = serialise;
				this.deserialise = deserialise;
			}
		}

		/// <summary>
		/// Points and rectangles are stored as comma-separated integers, e.g. Point(10,20) becomes
		/// "10,20"; on reading, a part that is not a number becomes 0.
		/// </summary>
		private static readonly Dictionary<Type, SerialiserPair> Serialisers =
			new Dictionary<Type, SerialiserPair>()
			{
				{
					typeof(Point),
					new SerialiserPair(
						RegistryValueKind.String,
						pt => $"{((Point)pt!).X},{((Point)pt!).Y}",
						s =>
						{
							var parsed = s!.ToString()!.Split(',').Select(v => int.TryParse(v.Trim(' '), out int x) ? x : 0).ToArray();
							return new Point(parsed[0], parsed[1]);
						}
					)
				},
				{
					typeof(Rectangle),
					new SerialiserPair(
						RegistryValueKind.String,
						pt => $"{((Rectangle)pt!).X},{((Rectangle)pt!).Y},{((Rectangle)pt!).Width},{((Rectangle)pt!).Height}",
						s =>
						{
							var parsed = s!.ToString()!.Split(',').Select(v => int.TryParse(v.Trim(' '), out int x) ? x : 0).ToArray();
							return new Rectangle(parsed[0], parsed[1], parsed[2], parsed[3]);
						}
					)
				},
				{
					typeof(MRUMenuItemList),
					new SerialiserPair(
						RegistryValueKind.MultiString,
						mru =>
						{
							var list = (MRUMenuItemList)mru!;
							// The multi-string starts with the maximum length and then lists the
							// items, e.g. {"5","a.txt","b.txt"}; reading dequeues the 5 and passes
							// the rest as initial values.
							return new[] { list.MaxLength.ToString() }.Concat(list).ToArray();
						},
						szz =>
						{
							var parts = ((string[])szz!).ToQueue();
							return new MRUMenuItemList(int.Parse(parts.Dequeue()), parts);
						}
					)
				},
				{
					typeof(ChipMRU),
					new SerialiserPair(
						RegistryValueKind.MultiString,
						mru =>
						{
							var list = (ChipMRU)mru!;
							return new[] {
								list.MaxLength.ToString()
							}.Concat(list).ToArray();
						},
						szz =>
						{
							var parts = ((string[])szz!).ToQueue();
							// Uses the constructor that takes initial values, which does not read
							// the registry itself, so deserialising does not trigger another load.
							return new ChipMRU(
								int.Parse(parts.Dequeue())
									, parts
							);
						}
					)
				}
			};
		public Registry(RegistryKey key, string path)
		{
			this.key = key;
			this.path = path;
		}
		public T GetValue<T>(string name)
		{
			// Opened without write access; a missing subkey gives null, and the value then reads
			// as default.
			using (var regKey = key.OpenSubKey(path))
			{
				// A stored string is returned as is, while a missing or non-string value falls
				// through to the table, which has no entry for string.
				if (typeof(T) == typeof(string))
					if (regKey?.GetValue(name) is string strvalue)
						return (T)(object)strvalue;

				// Point? and similar types use the converter of their underlying type; a missing
				// value returns null for them and Point.Empty for a plain Point.
				var underlying = Nullable.GetUnderlyingType(typeof(T));
				var type = underlying ?? typeof(T);
				if (Serialisers.TryGetValue(type, out var sSerialiser))
				{
					return regKey?.GetValue(name) is object val
						? (T)sSerialiser.deserialise(val)!
						: default!;
				}
				else
				{
					throw new ExitException(
						EExitCode.SystemError,
						"No serialiser for type " + typeof(T).FullName
					);
				}
			}
		}
		public void SetValue<T>(string name, T value)
		{
			// Creates the subkey if needed and opens it for writing.
			using (var regKey = key.CreateSubKey(path))
			{
				if (value is string s)
					regKey.SetValue(name, s);
				else
				{
					// Looked up by the declared T without removing a Nullable wrapper, so T must
					// itself be a key of the table.
					var serialiser = Serialisers[typeof(T)];
					regKey.SetValue(name, serialiser.serialise(value)!, serialiser.kind);
				}
			}
		}
	}
}
