/*
 * Static helpers used across the program: enum lookup and parsing, including command-line flag
 * letters combined by bitwise OR; a name-keyed guard that skips re-entrant calls; paths built from
 * the executable or user profile; generic-type detection used by cloning; exception unwrapping;
 * command-line splitting; and unmanaged memory freed when a callback ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Diagnostics.Contracts;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.ComponentModel;

namespace infinity.helpers
{
    public static class Helpers
    {
        public static TEnum? EnumValueWhere<TEnum>(Func<TEnum, bool> predicate)
            where TEnum : struct, Enum
        {
            return Enum.GetValues(typeof(TEnum)).OfType<TEnum>().FirstOrNULL(predicate);
        }

        public static TEnum[] GetEnumValues<TEnum>()
            where TEnum : Enum
        {
            return Enum.GetValues(typeof(TEnum)).OfType<TEnum>().ToArray();
        }

        public static T ParseEnum<T>(string name)
        {
            return (T)ParseEnum(name, typeof(T));
        }
        public static object ParseEnum(string name, Type enumType)
        {
            // Case-insensitive; an unknown name throws ArgumentException.
            return Enum.Parse(enumType, name, ignoreCase: true);
        }
        public static T? TryParseEnum<T>(string name)
            where T : struct
        {
            T result;
            // Same case-insensitive match as ParseEnum, but gives null instead of throwing.
            return (Enum.TryParse(name, /*ignoreCase*/ true, out result)) ? result : (T?)null;
        }

        public class CmdLineCharAttribute : Attribute
        {
            public readonly char c;
            public CmdLineCharAttribute(char c)
            {
                this.c = c;
            }
        }
        /// <summary>
        /// Maps each char to the enum member whose CmdLineCharAttribute letter matches
        /// case-insensitively, then ORs the results as int: members A=1 ('a') and B=2 ('b') with
        /// chars 'a','B' give 3. An unknown char calls failurecallback and then throws
        /// ArgumentException; an empty array makes Aggregate throw InvalidOperationException.
        /// </summary>
        public static T ParseCmdLineCharEnum<T>(char[] chars, Action<char> failurecallback = null)
            where T : struct, Enum
        {
            return chars.Select(c =>
            {
                T? value = EnumValueWhere<T>(e => e.GetAttr<CmdLineCharAttribute>()?.c.ToLower() == c.ToLower());
                if(value.HasValue) return value.Value;
                failurecallback?.Invoke(c);
                throw new ArgumentException(c.ToString());
            }).Aggregate((a, b) => (T)(object)((int)(object)a | (int)(object)b));
        }

        // Call it with a ternary
        public static T? ConditionalEnumFlags<T>(params (bool, T)[] statements)
            where T : struct, Enum
        {
            // E.g. (true, A), (false, B), (true, C) gives A|C; when every condition is false the
            // result is null.
            return statements.None(s => s.Item1) ? null : (T?)statements.Where(s => s.Item1).Select(s => s.Item2).Aggregate((a, b) => (T)(object)((int)(object)a | (int)(object)b));
        }

        #region Not-reentrance blockers

        /// <summary>
        /// Names whose callbacks are running now; shared by all threads and locked on itself.
        /// </summary>
        static readonly HashSet<string> notReentrantLocks = new HashSet<string>();

        public static void NotReentrant(string classname, string functionname, Action callback)
        {
            NotReentrant(classname + "::" + functionname, callback);
        }
        /// <summary>
        /// While a name is held, a nested or concurrent call with that name returns at once without
        /// running its callback. The name is released in finally, so an exception from the callback
        /// does not leave it held.
        /// </summary>
        public static void NotReentrant(string name, Action callback)
        {
            lock(notReentrantLocks)
            {
                if(notReentrantLocks.Contains(name)) return;
                notReentrantLocks.Add(name);
            }
            try
            {
                callback();
            }
            finally
            {
                lock(notReentrantLocks) notReentrantLocks.Remove(name);
            }
        }
        #endregion

        public static bool IsDesignTime { get { return LicenseManager.UsageMode == LicenseUsageMode.Designtime; } }

        public static string MakeExeRelativeFilename(this string filename)
        {
            // Resolved against the entry assembly's folder, not the current directory.
            return Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), filename);
        }

        public static string MakeUserProfileRelativeFilename(string filename)
        {
            // Gives LocalApplicationData\CompanyName\AppName\filename, with both middle parts
            // taken from Meta.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Meta.CompanyName, Meta.AppName, filename);
        }

        public static string MakeLogFilePath(string logfilename = null)
        {
            // Defaults to the executable's filename with ".log" added, inside that profile folder.
            return Helpers.MakeUserProfileRelativeFilename(logfilename ?? Meta.AppExeFilename + ".log");
        }

        public static void EnsureDirectoriesExist(string filename)
        {
            // Only the directory part is created, with every missing level; the file itself is not
            // touched. Any failure becomes an ExitException with SystemError.
            string dirname = Path.GetDirectoryName(filename);
            try
            {
                Directory.CreateDirectory(dirname);
            }
            catch(Exception e)
            {
                throw new ExitException(EExitCode.SystemError, string.Format("Unable to create a part of the path \"{0}\" ({1})", dirname, e));
            }
        }

        // I love stackoverflow
        public static bool IsOfGenericType(this Type typeToCheck, Type genericType)
        {
            Type dummy;
            return typeToCheck.IsOfGenericType(genericType, out dummy);
        }
        /// <summary>
        /// Walks up the base classes until null or object, which give false. A match is the
        /// definition itself or a type constructed from it, returned in concreteGenericType; for
        /// interface definitions, each implemented interface is checked as well.
        /// </summary>
        public static bool IsOfGenericType(this Type typeToCheck, Type genericType, out Type concreteGenericType)
        {
            while(true)
            {
                concreteGenericType = null;
                if(genericType == null) throw new ArgumentNullException("genericType");
                if(!genericType.IsGenericTypeDefinition) throw new ArgumentException("The definition needs to be a GenericTypeDefinition", "genericType");

                if((typeToCheck == null) || (typeToCheck == typeof(object))) return false;
                if(typeToCheck == genericType) { concreteGenericType = typeToCheck; return true; }

                // E.g. List<int> against List<> matches here with concrete type List<int>; a class
                // derived from List<int> matches one step later with the same result.
                if((typeToCheck.IsGenericType ? typeToCheck.GetGenericTypeDefinition() : typeToCheck) == genericType) { concreteGenericType = typeToCheck; return true; }

                if(genericType.IsInterface) foreach(Type intfType in typeToCheck.GetInterfaces()) if(intfType.IsOfGenericType(genericType, out concreteGenericType)) return true;

                typeToCheck = typeToCheck.BaseType;
            }
        }

        /// <summary>
        /// Applies a minimum and maximum ceiling a la Math.Max and Math.Min.
        /// </summary>
        public static T Limit<T>(this T self, T min, T max)
            where T : IComparable
        {
            // E.g. 15.Limit(0, 10) gives 10, -3 gives 0 and 7 stays 7.
            return (self.CompareTo(min) < 0) ? min : (self.CompareTo(max) > 0) ? max : self;
        }
        public static string GetStandardInformation(this Exception e)
        {
            // Reports only the innermost exception's message, or its type name, and its stack
            // trace.
            return (e.InnerException != null) ? GetStandardInformation(e.InnerException) : (e.Message ?? e.GetType().FullName) + "\n" + e.StackTrace;
        }

        public static Exception InnermostException(this Exception e)
        {
            return e.InnerException?.InnermostException() ?? e;
        }

        public static IEnumerable<Type> GetAllTypesRecursive<TConstraint>()
        {
            // Covers every loaded assembly and includes TConstraint itself, plus abstract types
            // and interfaces assignable to it.
            return AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes().Where(t => typeof(TConstraint).IsAssignableFrom(t)));
        }
        public static IEnumerable<TEnum> EnumerateEnum<TEnum>()
            where TEnum : Enum
        {
            return Enum.GetValues(typeof(TEnum)).OfType<TEnum>();
        }

        public static Array ToTypedArray(Type type, object[] contents)
        {
            // Filled one element at a time so each value is stored into an array of the requested
            // element type.
            Array array = Array.CreateInstance(type, contents.Count());
            for(int index = 0; index < contents.Count(); ++index) array.SetValue(contents[index], index);
            return array;
        }

        /// <summary>
        /// Splits on whitespace outside quotes; quotes are never kept. E.g. a "b c" d gives a, then
        /// b c (closed by its quote), then d. An empty pair of quotes yields nothing.
        /// </summary>
        public static IEnumerable<string> ParseCommandLine(string commandline)
        {
            if(String.IsNullOrWhiteSpace(commandline)) yield break;
            StringBuilder currentArg = new StringBuilder();
            bool quoted = false;

            for(int charIndex = 0; charIndex < commandline.Length; charIndex += 1)
            {
                char c = commandline[charIndex];
                if((c == '\"') && !quoted)
                {
                    quoted = true;
                }
                else if((c != '\"') && (!Char.IsWhiteSpace(c) || quoted))
                {
                    currentArg.Append(c);
                }
                else
                {
                    if(c == '\"') quoted = false;
                    if(currentArg.Length > 0)
                    {
                        string yieldme = currentArg.ToString();
                        currentArg.Clear();
                        quoted = false;
                        yield return yieldme;
                    }
                }
            }
            if(currentArg.Length > 0) yield return currentArg.ToString();
        }

        /// <summary>
        /// The memory is freed after the callback even when it throws, so the pointer must not be
        /// kept past the callback.
        /// </summary>
        public static void WithAllocHGlobal(int sizebytes, Action<IntPtr> callback)
        {
            var ptr = Marshal.AllocHGlobal(sizebytes);
            try
            {
                callback(ptr);
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
        }

        public static T WithAllocHGlobal<T>(int sizebytes, Func<IntPtr, T> callback)
        {
            var ptr = Marshal.AllocHGlobal(sizebytes);
            try
            {
                return callback(ptr);
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
        }

        /// <summary>
        /// Sized to T's marshalled size; whatever the callback writes there is copied back into a
        /// managed T.
        /// </summary>
        public static T WithAllocHGlobal<T>(Action<IntPtr> callback)
        {
            var ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(T)));
            try
            {
                callback(ptr);
                return (T)Marshal.PtrToStructure(ptr, typeof(T));
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
        }

        public static T WithAllocHGlobal<T>(T initialValue, Action<IntPtr> callback)
        {
            var ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(T)));
            // The initial value is written first so the callback can read and change it in place;
            // nothing needs deleting, because the block is new.
            Marshal.StructureToPtr(initialValue, ptr, false);
            try
            {
                callback(ptr);
                return (T)Marshal.PtrToStructure(ptr, typeof(T));
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
        }

        public static KeyValuePair<TKey, TValue> MakeKeyValuePair<TKey, TValue>(TKey key, TValue value)
        {
            return new KeyValuePair<TKey, TValue>(key, value);
        }
    }
}
