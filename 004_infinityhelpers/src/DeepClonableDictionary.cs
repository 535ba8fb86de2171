using System;
using System.Collections.Generic;

namespace infinity.helpers
{
    // A deepcloning dictionary sounds impossible - and yet in the specific case of a useful DataStore base class it is achievable.
    public class DeepClonableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IDeepClonable
        where TKey : new()
        where TValue : new()
    {
        public DeepClonableDictionary()
            : base()
        {
            // Checked at construction, so an unclonable reference key type fails here and not on
            // the first DeepClone.
            if(!typeof(TKey).IsValueType) if(!typeof(IDeepClonable).IsAssignableFrom(typeof(TKey))) throw new InvalidCastException(string.Format("{0} is not IDeepClonable", typeof(TKey)));
        }

        object IDeepClonable.DeepClone()
        {
            DeepClonableDictionary<TKey, TValue> dupe = new DeepClonableDictionary<TKey, TValue>();
            foreach(KeyValuePair<TKey,TValue> kvp in this)
            {
                // Keys and values go through Clone<T> member copying. A value stored as object is
                // only deep-copied if it is IDeepClonable or has [Clone] members.
                dupe[CloneAttribute.Clone(kvp.Key)] = CloneAttribute.Clone(kvp.Value);
            }
            return dupe;
        }
    }
}
