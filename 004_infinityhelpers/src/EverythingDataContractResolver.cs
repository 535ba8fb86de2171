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

		/// <summary>
		/// Resolved types are cached per name and namespace; failed lookups are not cached and are
		/// searched again on the next call.
		/// </summary>
		public override Type ResolveName(string typeName, string typeNamespace, Type declaredType, DataContractResolver knownTypeResolver)
		{
			var key = (typeName, typeNamespace);
			if (cachedTypes.TryGetValue(key, out Type result))
				return result;

			int n = -1;
			// Generic names look like List`1[[System.Int32, mscorlib]]: the part before [[
			// resolves to the generic definition, and the argument is the text between [[ and ]]
			// up to its first comma, System.Int32.
			if (typeName.IndexOf("`") >= 0)
				n = typeName.IndexOf("[[");

			if (n >= 0)
			{
				Type genericType = this.ResolveName(typeName.Substring(0, n), typeNamespace, declaredType, knownTypeResolver);
				typeName = typeName.Substring(n + 2, typeName.Length - n - 4);
				typeName = typeName.Substring(0, typeName.IndexOf(","));
				// A null namespace makes the argument match on full name alone.
				Type type = this.ResolveName(typeName, null, null, null);
				if (type == null)
					return null;
				result = genericType.MakeGenericType(type);
			}
			else
			{
				// Assemblies whose types fail to load are skipped; more than one match throws from
				// SingleOrDefault.
				result = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException) { return Enumerable.Empty<Type>(); } }).NotNull().SingleOrDefault(t => (typeNamespace == null || t.Namespace == typeNamespace) && t.FullName == typeName);
			}

			if (result != null)
			{
				cachedTypes[key] = result;
			}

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
