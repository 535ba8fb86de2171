/*
 * Loads translated UI strings from locale folders beside the executable, and can export a template
 * for a new locale. FindLocaleFiles scans each subfolder of the locales directory into a static
 * cache of LocaleFile descriptions, read from the folder's .locale file, icon.png, description.txt
 * and culture.txt. That scan must run before Load(string), which matches against the cache, while
 * ChooseAppropriateLocale runs it on demand. Load(LocaleFile) parses the chosen file into an
 * id-to-text dictionary that GetString serves; a locale with no file, or one that fails to load,
 * leaves the instance reporting the built-in English default. ExportTemplate writes the same
 * folder layout that LocaleFile reads back.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Globalization;
using infinity.helpers;
using System.Drawing.Imaging;
using GUICore.Controls;

namespace GUICore
{
	/*
	 * GUICore strings start at 8000.
	 */

	public class LocalisedAttribute : Attribute
	{
		/// <summary>
		/// Key under which the text is stored in a .locale file and looked up by GetString;
		/// ExportTemplate writes entries that share an id as one line.
		/// </summary>
		public readonly uint id;
		/// <summary>
		/// Text written to exported templates; when null, ExportTemplate uses the enum member name
		/// instead.
		/// </summary>
		public readonly string? defaultstring;

		public LocalisedAttribute(uint id, string? defaultstring = null)
		{
			this.id = id;
			this.defaultstring = defaultstring;
		}
	}

	/// <summary>
	/// One instance holds the strings of a single loaded locale, while the list of available
	/// locales and its directory are static and shared by all instances.
	/// </summary>
	public class Locale
	{
		// Strings that are not compatible with the LocalisationProvider.
		public enum AwkwardStrings
		{
			[Localised(8000, "Available version:")]
			AutoUpdateDialog_AvailableVersion,
			[Localised(8001, "Current version:")]
			AutoUpdateDialog_CurrentVersion,
			[Localised(8002, "Update failed!")]
			AutoUpdateDialog_Failure,
			[Localised(8003, "A new device file is available")]
			AutoUpdateDialog_NewDeviceFileAvailable,
			[Localised(8004, "A new device file was installed")]
			AutoUpdateDialog_NewDeviceFileInstalled,
			[Localised(8005, "Previous version:")]
			AutoUpdateDialog_PreviousVersion,
			[Localised(8006, "Update completed!")]
			AutoUpdateDialog_Success,
			[Localised(8007, "&Try Again")]
			AutoUpdateDialog_TryAgain,
			[Localised(8008, "&Update Now")]
			AutoUpdateDialog_UpdateNow,
			[Localised(8009, "Export template...")]
			ExportLocaleTemplate,
			[Localised(8010, "Icon must be specified")]
			IconMustBeSpecified,
			[Localised(8011, "Icon must not be larger than 16x16")]
			IconTooLarge,
		}

		/// <summary>
		/// Describes one locale folder and is built once per folder by FindLocaleFiles;
		/// DefaultLocale has an empty filename, which Load treats as having no file to read, and
		/// the public constructor refuses one.
		/// </summary>
		public class LocaleFile
		{
			public string filename;
			public readonly string? culture;
			public readonly string description;
			public readonly Image icon;
			public static readonly LocaleFile DefaultLocale = new LocaleFile();
			private LocaleFile()
			{
				this.filename = "";
				this.icon = GUICore.Properties.Resources.flag_gb;
				this.culture = "en-GB";
				this.description = "English (United Kingdom)";
			}
			/// <summary>
			/// Takes the path of a .locale file and reads its companion files from the same folder,
			/// giving each missing companion a fallback rather than an error.
			/// </summary>
			public LocaleFile(string localefile)
			{
				this.filename = localefile;
				if (this.filename.IsEmpty())
					throw new ExitException(EExitCode.InternalError, "Attempted to load a locale file without a filename");
				var localedir = System.IO.Path.GetDirectoryName(this.filename)!;
				var thisLocaleName = System.IO.Path.GetFileNameWithoutExtension(this.filename);
				var iconpath = System.IO.Path.Combine(localedir, "icon.png");
				// Read through memory, so the file is not held open and its folder can be replaced.
				var loadedIcon = File.Exists(iconpath) ? Image.FromStream(new MemoryStream(File.ReadAllBytes(iconpath))) : null;
				// A null icon makes both comparisons false, so the only image rejected is one that
				// loaded and is over 16 pixels in either dimension, such as 16x20.
				if (loadedIcon?.Width > 16 || loadedIcon?.Height > 16)
				{
					GUIApp.Logger.FileLn($"Rejecting locale icon \"{iconpath}\" because it is larger than 16x16 pixels");
					loadedIcon = null;
				}
				this.icon = loadedIcon ?? GUICore.Properties.Resources.flag_none;

				var descriptionpath = System.IO.Path.Combine(localedir, "description.txt");
				// An empty description.txt falls back to the .locale file name without extension,
				// the same as a missing one; the text is not trimmed.
				this.description = File.Exists(descriptionpath)
					? (File.ReadAllText(descriptionpath) is string s && s.IsNotEmpty() ? s : thisLocaleName)
					: thisLocaleName;

				var culturepath = System.IO.Path.Combine(localedir, "culture.txt");
				// Read without surrounding white space or line break, and compared whole in
				// ChooseAppropriateLocale.
				this.culture = File.Exists(culturepath) ? File.ReadAllText(culturepath).Trim() : null;
			}
		}

		/// <summary>
		/// Null until FindLocaleFiles first runs, and replaced whole on every rescan.
		/// </summary>
		private static IEnumerable<LocaleFile>? localeFiles;
		/// <summary>
		/// Null means the built-in default is in effect; CurrentLocaleFile maps it to
		/// DefaultLocale.
		/// </summary>
		private LocaleFile? currentLocaleFile;
		public event EventHandler<LoadFailedEventArgs>? LoadFailed;
		public event EventHandler<LocaleLoadedEventArgs>? LocaleLoaded;

		public static event EventHandler? ExportingTemplate;

		/// <summary>
		/// Builds a separate Locale holding that file's strings without touching any other
		/// instance; the result is returned even when Load logged a failure.
		/// </summary>
		public static Locale? FromFile(LocaleFile localeFile)
		{
			if (localeFile == null)
				return null;
			var l = new Locale();
			l.Load(localeFile);
			return l;
		}

		/// <summary>
		/// Returns null when the path matches no discovered locale, while an empty path yields a
		/// Locale on the default.
		/// </summary>
		public static Locale? FromFile(string filename)
		{
			var l = new Locale();
			if (!l.Load(filename))
				return null;
			return l;
		}

		public bool Load(string? filename)
		{
			if (localeFiles == null)
				throw new ExitException(EExitCode.InternalError, "Attempted to load a locale by filename before enumerating locales");
			if (filename.IsNotEmpty())
			{
				// Both sides are made absolute so a relative path and the cached one can compare
				// equal; the comparison is an exact string match.
				filename = Path.GetFullPath(filename);
				var locale = localeFiles
					.Where(lf => Path.GetFullPath(lf.filename) == filename)
					.SingleOrDefault();
				if (locale == null)
					return false;
				else
					this.Load(locale);
			}
			else
				this.Load(LocaleFile.DefaultLocale);
			return true;
		}

		public void Load(LocaleFile localeFile)
		{
			// Compares with the field, not the property, so reloading the current file is skipped,
			// but loading the default always runs again because the field stays null for it.
			if (localeFile == currentLocaleFile)
				return;

			// Old strings and the current file are dropped first, so a missing file leaves the
			// instance empty and reporting the default.
			values.Clear();
			this.CurrentLocaleFile = null;

			if (localeFile.filename.IsNotEmpty())
			{
				if (!File.Exists(localeFile.filename))
				{
					GUIApp.Logger.Error($"Locale file \"{localeFile.filename}\" does not exist");
				}
				else
				{
					try
					{
						string? line;
						using (var reader = new StreamReader(localeFile.filename))
							while ((line = reader.ReadLine()) != null)
							{
								// Everything after the first ';' is a comment and surrounding
								// spaces are dropped, e.g. "0012,Hello,Bonjour ; greeting" becomes
								// "0012,Hello,Bonjour", which has three fields, so id 12 maps to
								// "Bonjour".
								line = line.Split(';').First().Trim(' ');
								if (line.IsEmpty())
									continue;
								var split = line.Split(",");
								// Two fields are id and text, and three are id, source text and
								// translation; text that contains a comma yields more fields, so
								// the line is ignored.
								if (split.Length != 2 && split.Length != 3)
									continue;
								uint lkey;
								if (split[0].IsEmpty() || !uint.TryParse(split[0], out lkey))
									continue;
								// A template line with nothing translated, such as "0012,Hi,", is
								// skipped, so the id stays absent and GetString returns null for
								// it.
								if (split.Last().IsEmpty())
									continue;
								// Add throws on a repeated id, and the catch below then abandons
								// the rest of the file.
								this.values.Add(lkey, split.Last());
							}
						// Reached only when the whole file parsed, so a failed load keeps
						// reporting the default.
						this.CurrentLocaleFile = localeFile;
					}
					catch (Exception ex)
					{
						GUIApp.Logger.Exception(ex);
						LoadFailed.Raise(new LoadFailedEventArgs(ex));
					}
				}
			}

			// Raised on every call that passes the early return and carries the requested file
			// even when it was missing or failed; listeners can compare it with CurrentLocaleFile.
			LocaleLoaded.Raise(new LocaleLoadedEventArgs(localeFile));
		}

		public void LoadAppropriateLocale()
		{
			this.Load(this.ChooseAppropriateLocale());
		}

		public LocaleFile? ChooseAppropriateLocale()
		{
			EnsureLocalesFound();
			// Matched case-insensitively on the full culture name, e.g. CurrentCulture fr-FR
			// matches a culture.txt of "fr-fr" but not "fr"; with no match the default is
			// returned, so the result is never null.
			var currentCultureName = System.Globalization.CultureInfo.CurrentCulture.Name.ToLower();
			return localeFiles!
				.Where(lf => lf.culture?.ToLower() == currentCultureName)
				.FirstOrDefault() ?? LocaleFile.DefaultLocale;
		}

		public static void EnsureLocalesFound()
		{
			if (localeFiles == null)
				Locale.FindLocaleFiles();
		}

		/// <summary>
		/// A subfolder counts as a locale only if it holds a .locale file named after the folder,
		/// e.g. locales\de\de.locale; ToArray builds every LocaleFile now, reading its icon and
		/// text files once.
		/// </summary>
		public static IEnumerable<LocaleFile> FindLocaleFiles()
		{
			if (!Directory.Exists(localedir.Value))
				localeFiles = Enumerable.Empty<LocaleFile>();
			else
				localeFiles = Directory.EnumerateDirectories(localedir.Value)
					.Select(dir =>
					{
						var thisName = Helpers.TryGetFileName(dir);
						var maybeLocale = Path.Combine(dir, thisName + ".locale");
						if (!File.Exists(maybeLocale))
							return null;
						return new LocaleFile(maybeLocale);
					}).OfType<LocaleFile>().ToArray();
			return localeFiles;
		}

		/// <summary>
		/// Returns null for ids the loaded file did not supply, including every id while the
		/// default is in effect.
		/// </summary>
		internal string? GetString(uint localisationID)
		{
			string? value;
			if (!this.values.TryGetValue(localisationID, out value))
				return null;
			return value;
		}

		/// <summary>
		/// Writes shortName\shortName.locale under exportDirectory, listing every localisable id
		/// with its original text, plus optional description, culture and icon files in the layout
		/// LocaleFile reads; a non-default source locale supplies the third field.
		/// </summary>
		public void ExportTemplate(
			IWin32Window owner,
			string exportDirectory,
			LocaleFile? sourceLocaleFile, string shortName, string? displayName, CultureInfo? culture, Image icon)
		{
			ExportingTemplate.Raise(this);
			// The source is loaded into its own Locale so this instance's strings stay as they
			// are; the default has no file and so contributes nothing.
			var sourceLocale = sourceLocaleFile != null && sourceLocaleFile != LocaleFile.DefaultLocale
					 ? Locale.FromFile(sourceLocaleFile)
					 : null;
			try
			{
				var controlEntries = LocalisationProvider.OriginalValues;

				// Scans every non-generic enum type found and takes each member marked Localised
				// as a pair of id and default string, or member name when there is none.
				var enumEntries = infinity.helpers.Helpers.GetAllTypesRecursive<Enum>()
					.Where(t => (t.IsEnum && !t.IsGenericType))
					.SelectMany(ev => ev.GetEnumValues().OfType<Enum>()
					.Select(v => v.GetNameAndAttr<LocalisedAttribute>())
					.Where(v => v.Item2 != null)
					.Select(v => (v.Item2!.id, v.Item2!.defaultstring ?? v.Item1)));

				// The id is padded to four digits, e.g. id 12 with text "Hi" and no source gives
				// "0012,Hi,". An id shared by several texts (AutoWatcher.EStatus.Watching and
				// EProgOpStatus.Monitoring) is written once, as Load refuses a repeated id.
				var allValues = controlEntries.Union(enumEntries).OrderBy(m => m.Item1)
					.GroupBy(m => m.Item1).Select(g => g.First())
					.Select(v => string.Format("{0:0000},{1},{2}", v.Item1, v.Item2, sourceLocale?.GetString(v.Item1)))
					.Join("\n");

				var exportDir = Path.Combine(exportDirectory, shortName);
				if (Directory.Exists(exportDir))
				{
					if (MessageBox.Show(owner,
						$"A locale called {shortName} already exists at this location. Overwrite it?",
						"Export template", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) != DialogResult.Yes)
					{
						// Declining leaves the existing folder untouched and writes nothing.
						return;
					}

					// The poll waits until the old folder is reported gone, so CreateDirectory
					// does not run while it is still being removed.
					Directory.Delete(exportDir, recursive: true);
					do
					{
						System.Threading.Thread.Sleep(500);
					} while (Directory.Exists(exportDir));
				}
				Directory.CreateDirectory(exportDir);

				File.WriteAllText(Path.Combine(exportDir, shortName + ".locale"), allValues);
				if (displayName.IsNotEmpty())
					File.WriteAllText(Path.Combine(exportDir, "description.txt"), displayName);
				if (culture is { })
					File.WriteAllText(Path.Combine(exportDir, "culture.txt"), culture.Name);
				if (icon != null)
					icon.Save(Path.Combine(exportDir, "icon.png"), ImageFormat.Png);

				MessageBox.Show(owner, "Template saved", Meta.AppTitle, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				// Rescans so the new locale appears in the shared list.
				FindLocaleFiles();
			}
			catch (Exception ex)
			{
				GUIApp.Logger.Exception(ex);
				MessageBox.Show($"Failed to create locale template ({ex.MessageOrName()})");
			}
		}

		public LocaleFile CurrentLocaleFile
		{
			get { return this.currentLocaleFile ?? LocaleFile.DefaultLocale; }
			private set { this.currentLocaleFile = value; }
		}

		/// <summary>
		/// True when no locale file is loaded, whether the default was chosen or a load failed.
		/// </summary>
		internal bool IsEmpty => this.CurrentLocaleFile == LocaleFile.DefaultLocale;
		private readonly Dictionary<uint, string> values = new();
		/// <summary>
		/// Resolved once, on first use, to the locales folder relative to the executable.
		/// </summary>
		private static readonly Lazy<string> localedir = new(() => infinity.helpers.Helpers.MakeExeRelativeFilename("locales"));
		public static string LocaleDir => localedir.Value;
	}

	public class LoadFailedEventArgs : EventArgs
	{
		public readonly Exception exception;
		public LoadFailedEventArgs(Exception ex)
		{
			this.exception = ex;
		}
	}

	public class LocaleLoadedEventArgs : EventArgs
	{
		public readonly Locale.LocaleFile localeFile;
		public LocaleLoadedEventArgs(Locale.LocaleFile localeFile)
		{
			this.localeFile = localeFile;
		}
	}
}
