using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace infinity.helpers
{
    // Have switched to base this class around a non-strongly-typed dictionary as in a significantly-long-running session, the million+ CLRHOST symbols may cause for millions upon millions of different type instantiations being generated
    // Ultimately this fix means we additionally trade off copypasta TKey/Set/[g]et/Import class variants for not strongly-storing our data in a Dictionary<TKey, T>, but rather in a Dictionary<TKey, object>
    public abstract class DataStoreBase<TKey> : IXmlSerializable
        where TKey : new()
    {
        // While it is very true that the very vast majority of consumers of this class will be consumers of Get[T] rather than consumers of Set[T], and that µopt suggests we should not necessarily be constructing delegates which will not be consumed,
        // the latter is becoming increasingly frequently used as I derive a culture of adoption of async/await patterns; and the disk-bound XML write impact may dwarf in comparison to that microscopic perf improvement.
        // Hence to make my life easier I am not lazy initing Changed, prying futher µsecs bon. Save your µopt for the packer functions!
        public event EventHandler<ChangedEventArgs> Changed;
        /// <summary>
        /// An empty keys array means the whole store was replaced, as ReadXml raises it.
        /// </summary>
        public class ChangedEventArgs : EventArgs
        {
            public readonly TKey[] keys;
            public ChangedEventArgs(params TKey[] keys)
            {
                this.keys = keys;
            }
        }

        /// <summary>
        /// Marked so CloneAttribute.Clone copies the store through the dictionary's own DeepClone.
        /// </summary>
        [Clone]
        readonly DeepClonableDictionary<TKey, object> database = new DeepClonableDictionary<TKey, object>();

        public void Clear(TKey key)
        {
            // Changed is raised even when the key was not present.
            database.Remove(key);
            Changed.Raise(this, new ChangedEventArgs(key));
        }

        protected void Set<T>(TKey key, T value)
        {
            object exist;
            // The write and event are skipped only if the stored value is a T that Equals the new
            // one. Setting null always stores and raises.
            if(database.TryGetValue(key, out exist)) if(exist is T) if(((T)exist).Equals(value)) return;
            
            database[key] = value;
            Changed.Raise(this, new ChangedEventArgs(key));
        }

        protected T Get<T>(TKey key)
        {
            try
            {
                object value;
                // A missing key yields default(T). A value stored as another type goes through
                // Cast: a string "3" read as int returns 3.
                return database.TryGetValue(key, out value) ? Cast<T>(value) : default(T);
            }
            catch(InvalidCastException)
            {
                // Only InvalidCastException is wrapped. FormatException, OverflowException or
                // ArgumentException from the conversions pass through unchanged.
                throw new ExitException(EExitCode.InternalError, string.Format("InvalidCastException: Attempted to WatchConfig::Get<{0}>({1})", typeof(T).FullName, key));
            }
        }

        protected void Import(DataStoreBase<TKey> source, TKey key)
        {
            object value;
            // The source's object is stored as is, so reference values end up shared between the
            // two stores.
            if(source.database.TryGetValue(key, out value)) Set(key, value);
            else Clear(key);
        }

        T Cast<T>(object value)
        {
            if(value is T) return (T)value;

            // Generic targets convert to their first type argument, which serves Nullable:
            // Cast<int?>("5") yields 5, and a stored null reads as null.
            if(typeof(T).IsGenericType) return value == null ? default(T) : (T)Convert.ChangeType(value, typeof(T).GetGenericArguments()[0]);

            String svalue = value as String;
            if(svalue != null)
            {
                // Enum names parse ignoring case. Convert.ChangeType cannot produce an enum.
                if(typeof(T).IsEnum) return Helpers.ParseEnum<T>(svalue);
            }

            return (T)Convert.ChangeType(value, typeof(T));
        }

        #region XML read/write
        public void WriteXml(XmlWriter writer)
        {
            foreach(TKey key in database.Keys)
            {
                writer.WriteStartElement("element");
                // Keys are written with ToString and read back through Cast<TKey>, so the key type
                // must round-trip through a string or an enum name.
                writer.WriteAttributeString("name", key.ToString());

                object value;
                database.TryGetValue(key, out value);
                // A null value gets no type attribute. ReadXml skips such elements, so null
                // entries vanish after a reload.
                Type type = value?.GetType();

                if(type != null)
                {
                    XmlSerializer serialiser = new XmlSerializer(type);
                    // The assembly-qualified name lets ReadXml rebuild a serializer for the exact
                    // runtime type.
                    writer.WriteAttributeString("type", type.AssemblyQualifiedName);
                    serialiser.Serialize(writer, value);
                }

                writer.WriteEndElement();
            }
        }
        public void ReadXml(XmlReader reader)
        {
            database.Clear();
            // For an empty wrapper element the store stays cleared and Changed is not raised.
            if(reader.IsEmptyElement) return;

            reader.Read();
            while(reader.NodeType != XmlNodeType.EndElement)
            {
                string name = reader.GetAttribute("name");
                string type = reader.GetAttribute("type");
                // An untyped element has no body, so one Read moves past it.
                if((type == null) || (type == "null")) reader.Read();
                else
                {
                    XmlSerializer serialiser = new XmlSerializer(Type.GetType(type));
                    reader.ReadStartElement();
                    database[Cast<TKey>(name)] = serialiser.Deserialize(reader);
                    reader.ReadEndElement();
                }
            }
            reader.ReadEndElement();

            // A single Changed with no keys reports the whole reload.
            Changed.Raise(this, new ChangedEventArgs());
        }
        XmlSchema IXmlSerializable.GetSchema()
        {
            return null;
        }
        #endregion
    }
}
