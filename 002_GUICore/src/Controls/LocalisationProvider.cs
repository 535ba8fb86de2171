/*
 * Designer extender that gives each Control or ToolStripItem a LocalisationID and rewrites its
 * Text whenever the app's locale loads. The first time an ID is applied, its current text is
 * recorded in a static table shared by all providers. An empty locale restores those recorded
 * texts; otherwise the locale's string for the ID replaces the text when one exists.
 * LocaleChanging and LocaleChanged bracket each pass, and AttachLayout uses them to suspend and
 * resume a parent's layout.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using infinity.helpers;
using static infinity.helpers.Extensions;

namespace GUICore.Controls
{
	[ProvideProperty("LocalisationID", typeof(Component))]
	public class LocalisationProvider : Component, IExtenderProvider
	{
		#region Record
		/// <summary>
		/// Keyed by ID only, so components sharing an ID also share the text recorded from
		/// whichever one was seen first.
		/// </summary>
		private static readonly Dictionary<uint, string> originalValues = new Dictionary<uint, string>();
		#endregion

		public event EventHandler LocaleChanging;
		public event EventHandler LocaleChanged;

		private class Properties
		{
			public uint LocalisationID;
		}

		private readonly Dictionary<Component, Properties> properties = new Dictionary<Component, Properties>();

		public LocalisationProvider() {
			EventHandler<LocaleLoadedEventArgs> onLocaleLoaded = (s_, e_) => ApplyLocale(GUIApp.Locale);
			GUIApp.Locale.LocaleLoaded += onLocaleLoaded;
			// The locale is static: a disposed provider stops translating its components.
			Disposed += (s_, e_) => GUIApp.Locale.LocaleLoaded -= onLocaleLoaded;
		}
		public LocalisationProvider(IContainer container) : this() => container.Add(this);

		public bool CanExtend(object extendee) => extendee is Control || extendee is ToolStripItem;

		/// <summary>
		/// Reading an ID registers the component with ID 0, which ApplyLocale skips.
		/// </summary>
		[DefaultValue(0u)]
		public uint GetLocalisationID(Component c) => EnsurePropertiesExists(c).LocalisationID;
		public void SetLocalisationID(Component c, uint value) => EnsurePropertiesExists(c).LocalisationID = value;

		private Properties EnsurePropertiesExists(Component key) {
			if (!properties.TryGetValue(key, out Properties p)) {
				p = new Properties();
				this.properties[key] = p;
			}
			return p;
		}

		public void AttachLayout(Control parent) {
			LocaleChanging += (s, e) => parent.SuspendLayout();
			LocaleChanged += (s, e) => parent.ResumeLayout(performLayout: true);
		}
		public void ApplyLocale(Locale locale) {
			LocaleChanging.Raise(this);
			foreach (var pair in properties)
				if (pair.Value.LocalisationID != 0) {
					// The text is captured before its first overwrite, so an empty locale can
					// later put it back.
					if (!originalValues.ContainsKey(pair.Value.LocalisationID))
						originalValues[pair.Value.LocalisationID] = GetText(pair.Key);
					if (locale.IsEmpty)
						SetText(pair.Key, originalValues[pair.Value.LocalisationID]);
					else if (locale.GetString(pair.Value.LocalisationID) is var s && s != null)
						SetText(pair.Key, s);
				}
			LocaleChanged.Raise(this);
		}
		private void SetText(Component cmp, string s) {
			switch (cmp) {
				case Control c:
					c.Text = s;
					break;
				case ToolStripItem si:
					si.Text = s;
					break;
				default:
					throw new CaseElseException("Don't know how to apply a locale to a " + cmp.GetType().FullName);
			}
		}
		private string GetText(Component cmp) {
			switch (cmp) {
				case Control c: return c.Text;
				case ToolStripItem si: return si.Text;
				default: throw new CaseElseException("Don't know how to apply a locale to a " + cmp.GetType().FullName);
			}
		}
		
		/// <summary>
		/// Only IDs met by some ApplyLocale call appear here.
		/// </summary>
		public static IEnumerable<(uint LocalisationID, string Value)> OriginalValues => originalValues.Select(record => (record.Key, record.Value));
	}
}
