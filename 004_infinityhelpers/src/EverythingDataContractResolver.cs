using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml;

namespace infinity.helpers
{
	public class EverythingDataContractResolver : DataContractResolver
	{
		private Dictionary<(string typeName, string typeNamespace), Type> cachedTypes = new Dictionary<(string typeName, string typeNamespace), Type>();
		private readonly HashSet<Type> allowed = new HashSet<Type>();

		/// <summary>
		/// Reading resolves only the given types and the generic definitions and arguments they are
		/// made of, so a file cannot name any other type to be created. Writing takes every type.
		/// </summary>
		public EverythingDataContractResolver(params Type[] types)
		{
			foreach (Type type in types) Allow(type);
		}

		void Allow(Type type)
		{
			if (allowed.Add(type) && type.IsGenericType)
			{
				allowed.Add(type.GetGenericTypeDefinition());
				foreach (Type argument in type.GetGenericArguments()) Allow(argument);
			}
		}

		/// <summary>
		/// Resolved types are cached per name and namespace; failed lookups are not cached and are
		/// searched again on the next call. A type that was not allowed resolves to null.
		/// </summary>
		public override Type ResolveName(string typeName, string typeNamespace, Type declaredType, DataContractResolver knownTypeResolver)
		{
			var key = (typeName, typeNamespace);
			if (cachedTypes.TryGetValue(key, out Type result))
				return result;

			int n = -1;
			// Generic names look like Dictionary`2[[System.String, mscorlib],[System.Int32, mscorlib]]:
			// the part before [[ resolves to the generic definition, and each argument is the text
			// of its own [...] up to its first comma outside nested brackets, System.String.
			if (typeName.IndexOf("`") >= 0)
				n = typeName.IndexOf("[[");

			if (n >= 0)
			{
				Type genericType = this.ResolveName(typeName.Substring(0, n), typeNamespace, declaredType, knownTypeResolver);
				var arguments = new List<Type>();
				for (int i = n + 1, depth = 0, start = 0, end = 0; i < typeName.Length - 1; i++)
				{
					if (typeName[i] == '[' && depth++ == 0) { start = i + 1; end = -1; }
					else if (typeName[i] == ',' && depth == 1 && end < 0) end = i;
					else if (typeName[i] == ']' && --depth == 0)
					{
						// A null namespace makes the argument match on full name alone.
						Type type = this.ResolveName(typeName.Substring(start, (end < 0 ? i : end) - start), null, null, null);
						if (type == null)
							return null;
						arguments.Add(type);
					}
				}
				result = genericType?.MakeGenericType(arguments.ToArray());
			}
			else
			{
				// Assemblies whose types fail to load are skipped; more than one match throws from
				// SingleOrDefault.
				result = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException) { return Enumerable.Empty<Type>(); } }).NotNull().SingleOrDefault(t => (typeNamespace == null || t.Namespace == typeNamespace) && t.FullName == typeName);
			}

			if (!allowed.Contains(result))
				return null;

			cachedTypes[key] = result;
			return result;
		}

		public override bool TryResolveType(Type type, Type declaredType, DataContractResolver knownTypeResolver, out XmlDictionaryString typeName, out XmlDictionaryString typeNamespace)
		{
			// Writes the full name, which ResolveName matches against FullName when reading back;
			// every type is accepted.
			typeName = new XmlDictionaryString(XmlDictionary.Empty, type.FullName, 0);
			typeNamespace = new XmlDictionaryString(XmlDictionary.Empty, type.Namespace, 0);
			return true;
		}
	}
}
