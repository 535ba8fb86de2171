/*
 * Provides a form base that keeps a most-recently-used project list and watches the shared tool
 * cache for duplicate serials. The argument-taking constructor parses command-line options at once
 * and runs OnLoad on the form's Load event under a wait cursor. OnLoad restores the list from the
 * registry key "ProjectMRU" and saves it on closing. It re-checks duplicates on each "Scanned"
 * event of ToolCache, awaits ApplySettingsAsync, refreshes controls and then starts a scan.
 */
using System;
using System.Linq;
using System.Windows.Forms;

using infinity.helpers;
using infinity.helpers.Logging;

using Microsoft.Runtime.CompilerServices;

using Threads = System.Threading.Tasks;

using PK = PKCore.PK;
using ToolCache = PKCore.ToolCache;

namespace GUICore {
	public class GangedGUIFormBase<TSettings> : GUIFormBase<TSettings> where TSettings : class,new() {

		protected static readonly int MAX_MRU_COUNT = 5;

		protected readonly MRUMenuItemList mruList = new MRUMenuItemList(MAX_MRU_COUNT);


		protected readonly System.Windows.Forms.ToolStripLabel licenseLabel = new ToolStripLabel { Alignment = ToolStripItemAlignment.Right };


		protected event EventHandler DuplicateSerialsFound;
		private bool haveDuplicateSerials__;
		protected bool HaveDuplicateSerials {
			get { return haveDuplicateSerials__; }
			// Setting the flag, even to its current value, refreshes controls through
			// EnableControls.
			set { haveDuplicateSerials__ = value; EnableControls(); }
		}


		/// <summary>
		/// This constructor neither parses options nor hooks Load, so OnLoad does not run for forms
		/// built with it.
		/// </summary>
		public GangedGUIFormBase() : base() {}

		public GangedGUIFormBase(string licensee_name, string[] args, Logger log)
			: base(licensee_name, log)
		{
			// The cursor returns to default when OnLoad hands control back, which for an async
			// method is at its first await that does not finish at once, not when loading ends.
			Load += (s, e) => {
				Cursor = Cursors.WaitCursor;
				OnLoad();
				Cursor = Cursors.Default;
			};

			var parser = CreateParser();
			parser.ParseCommandLine(args);
		}

		//==============================
		// command-line opts
		//==============================

		static PKCommand.CmdLineParser CreateParser() {
			var parser = new PKCommand.CmdLineParser();
			// The --unblock option sets a process-wide static flag on ToolPickerButton.
			parser.AddOption("UNBLOCK", null, "--unblock", "Unblock blocked tools", () => ToolPickerButton.AllowBlockedToolsGlobally = true);

			return parser;
		}


		protected void InitMRUMenu(
			ToolStripMenuItem parentItem,
			ToolStripMenuItem placeholderItem,
			ToolStripSeparator followingSeparator
		) {
			// Each call adds another pair of handlers, after which every Changed event of the list
			// rebuilds the MRU menu items around the given placeholder and separator.
			mruList.Changed += (s, e) => {
				mruList.UpdateMRUMenuItems(parentItem, placeholderItem, followingSeparator);
			};
			mruList.MenuItemClicked += (s, e) => LoadProject(e.item);
		}

		protected virtual void LoadProject(string item) { }


		private void ValidateScannedPKs() {
			// Groups cached tools by UniqueID; IDs A, B, A give a group A of two, so the flag
			// becomes true.
			HaveDuplicateSerials = (
				from d in ToolCache.Tools
				group d by d.UniqueID into g
				where g.Count() > 1
				select g.First().UniqueID
			).Any();

			if (HaveDuplicateSerials) {
				DuplicateSerialsFound.Raise();
				EnableControls();
			}
		}





		protected virtual async Threads.Task ApplySettingsAsync() {
			await Threads.TaskEx.Delay(0);
		}

		protected virtual void EnableControls() {}






		protected override string ShowLoadOrSaveProjectDialog(DialogPurpose purpose, string extension, string defaultFile = null, string initialPath = null) {
			// The caller's default file is offered; without one, the most recent project.
			var initialFile = defaultFile ?? mruList.FirstOrDefault();
			// Fall back to that file's folder only when the caller gives no folder.
			if (initialPath.IsEmpty() && initialFile.IsNotEmpty())
				initialPath = System.IO.Path.GetDirectoryName(initialFile);

			var path = base.ShowLoadOrSaveProjectDialog(purpose, extension, initialFile, initialPath);
			if (path != null) {
				mruList.Append(path);
				return path;
			}
			return null;
		}


		protected virtual async void OnLoad() {
			mruList.TryLoadFromRegistry(registry, "ProjectMRU");
			FormClosing += (s, e) => registry.SetValue("ProjectMRU", mruList);

			Helpers.BlindObservableFromEvent(typeof(ToolCache), "Scanned")
				.ObserveOnCurrent()
				.Subscribe(ValidateScannedPKs);
			ValidateScannedPKs();

			await ApplySettingsAsync();

			EnableControls();
			ToolCache.Scan();
		}



	}
}
