/*
 * Reports facts about the running application and host. Name, title, company, path and GUID come
 * from the entry assembly's metadata, so most of them are null when an attribute or the entry
 * assembly is missing. Platform and IsRunningOnXP read Environment.OSVersion. IsSingleInstanceApp
 * uses the GUID as the name of a system-wide mutex.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;

namespace infinity.helpers
{
	public class Meta
	{
		[Flags]
		public enum EPlatform
		{
			Null = 0x00,
			Windows = 0x01,
			Linux = 0x02,
			MacOS = 0x04,
		}

		public enum EOSRevision
		{
			WindowsXP,
			Windows2003,
			WindowsVista,
			Windows7,
		}


		private static Mutex singleInstanceAppMutex;


		public static string AppName => Assembly.GetEntryAssembly()?.GetName()?.Name;

		public static string AppTitle => Assembly.GetEntryAssembly()?.GetAttr<AssemblyTitleAttribute>()?.Title;

		public static string CompanyName => Assembly.GetEntryAssembly()?.GetAttr<AssemblyCompanyAttribute>()?.Company;


		public static string AppExeFile => Assembly.GetEntryAssembly()?.Location;

		public static string AppExeFilename => Path.GetFileNameWithoutExtension(AppExeFile);

		public static string AppGUID => Assembly.GetEntryAssembly()?.GetAttr<GuidAttribute>()?.Value;


		public static EPlatform Platform
		{
			get
			{
				switch (Environment.OSVersion.Platform)
				{
					// Every Unix-reporting host is treated as Linux.
					case PlatformID.Unix: return EPlatform.Linux;
					case PlatformID.MacOSX: return EPlatform.MacOS;
					default:
						if (Type.GetType("Mono.Runtime") != null) // This _could_ produce a false positive.
							return EPlatform.Null;
						return EPlatform.Windows;
				}
			}
		}

		/// <summary>
		/// XP and Server 2003 report major version 5; later Windows versions report 6 or more.
		/// </summary>
		public static bool IsRunningOnXP => Environment.OSVersion.Version.Major <= 5;


		public static string AppDescription => Assembly.GetEntryAssembly().GetDescription();


		public static bool IsSingleInstanceApp()
		{
			// The result is true only if this call created the named mutex, which an earlier
			// instance would already hold. The static field keeps the owned mutex referenced while
			// the application runs.
			singleInstanceAppMutex = new Mutex(true, AppGUID, out bool result);

			return result;
		}
	}
}
