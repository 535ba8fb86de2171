/*
 * Deep-copies objects by reflection, copying only the fields and properties that carry this
 * attribute. Clone<T> starts in Members mode: it builds a new instance through the parameterless
 * constructor, then walks every class of the hierarchy and clones each marked member's value
 * recursively, using the mode named on that member's attribute. Strings and value types are
 * returned as they are, and IDeepClonable objects clone themselves. Default mode handles only
 * List<> of value-type elements, copied into a new list; any other case throws CaseElseException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace infinity.helpers
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class CloneAttribute : Attribute
    {
        /// <summary>
        /// Default copies a value-type list as a whole; Members rebuilds an object from its own
        /// marked members.
        /// </summary>
        public enum ECloneHow
        {
            Default,
            Members,
        }

        /// <summary>
        /// Read by Clone when it reaches the marked member, so each member picks how its own value
        /// is copied.
        /// </summary>
        readonly ECloneHow how;

        public CloneAttribute(ECloneHow how = ECloneHow.Default)
        {
            this.how = how;
        }

        /// <summary>
        /// The top object is always cloned member-wise; its unmarked members keep whatever the
        /// parameterless constructor gave them.
        /// </summary>
        public static T Clone<T>(T obj)
            where T : new()
        {
            return (T)Clone(obj, ECloneHow.Members);
        }

        private static object Clone(object value, ECloneHow how)
        {
            if(value == null) return null;
            if(value is string) return value; // a strange case where otherwise we would use ECloneHow.Members, but reflection can't set the character array of a System.String.

            Type type = value.GetType();
            // A boxed struct is copied again when SetValue stores it, so returning it is enough;
            // its members are not walked.
            if(type.IsValueType) return value;

            IDeepClonable deepclonable = value as IDeepClonable;
            if(deepclonable != null) return deepclonable.DeepClone();

            if(how == ECloneHow.Members)
            {
                // Needs a public parameterless constructor on the runtime type, which may be a
                // subclass of the declared member type.
                object newvalue = type.GetConstructor(Type.EmptyTypes).Invoke(new object[0]);
                // Each class of the hierarchy in turn, since reflection on the derived type leaves out
                // the private members of its base classes.
                for(Type t = type; t != null; t = t.BaseType)
                {
                    foreach(FieldInfo field in t.GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                    {
                        CloneAttribute attr = field.GetAttr<CloneAttribute>();
                        // Recurses with the member's own mode, not the parent's, so nested objects
                        // need their own markings.
                        if(attr != null) field.SetValue(newvalue, Clone(field.GetValue(value), attr.how));
                    }
                    foreach(PropertyInfo prop in t.GetProperties(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                    {
                        CloneAttribute attr = prop.GetAttr<CloneAttribute>();
                        if(attr != null) prop.SetValue(newvalue, Clone(prop.GetValue(value, null), attr.how), null);
                    }
                }
                return newvalue;
            }
            else
            {
                Type concreteT;
                if(type.IsOfGenericType(typeof(List<>), out concreteT))
                {
                    switch(how)
                    {
                    case ECloneHow.Default:
                        // A list of reference elements would share those elements with the source,
                        // so it is refused here.
                        if(!concreteT.GetGenericArguments().First().IsValueType) throw new CaseElseException(); // use ECloneHow.Members instead
                        object newvalue = concreteT.GetConstructor(Type.EmptyTypes).Invoke(null);
                        // AddRange copies the elements, e.g. List<int> {1, 2} gives a new,
                        // separate list {1, 2}.
                        concreteT.GetMethod("AddRange").Invoke(newvalue, new object[] { value });
                        return newvalue;
                    default: throw new CaseElseException(string.Format("Unknown Clone method: {0}", how));
                    }
                }
                else
                {
                    throw new CaseElseException("Don't know how to Clone a " + type.FullName);
                }
            }
        }
    }
}
