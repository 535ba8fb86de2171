using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using infinity.helpers;

namespace SergeUtils
{
	/// <summary>
	/// A ComboBox that completes typed text from its items: every item whose text contains what
	/// was typed is offered in a list under the box, those starting with it first. Up and Down
	/// move through the list, Enter or Tab takes the highlighted item, Escape closes the list.
	/// </summary>
	public class EasyCompletionComboBox : ComboBox
	{
		private readonly ListBox suggestionList;
		private List<object> matches = new List<object>();
		private int matchIndex = -1;
		private string typedText = "";

		public EasyCompletionComboBox()
		{
			suggestionList = new ListBox
			{
				Visible = false,
				TabStop = false,
				IntegralHeight = true,
				DrawMode = DrawMode.OwnerDrawFixed,
			};
			suggestionList.DrawItem += SuggestionList_DrawItem;
			suggestionList.MouseClick += (s, e) =>
			{
				if (suggestionList.IndexFromPoint(e.Location) is int i && i >= 0)
				{
					matchIndex = i;
					AcceptMatch();
					Focus();
				}
			};
		}

		/// <summary>
		/// Draws the typed part of each suggestion in bold.
		/// </summary>
		[DefaultValue(true)]
		public bool ShowBoldMatches { get; set; } = true;

		/// <summary>
		/// The items that complete the text typed last, best first.
		/// </summary>
		[Browsable(false)]
		public IReadOnlyList<object> Matches => matches;

		/// <summary>
		/// The match that Enter or Tab would take, or null.
		/// </summary>
		[Browsable(false)]
		public object HighlightedMatch => matchIndex >= 0 && matchIndex < matches.Count ? matches[matchIndex] : null;

		protected override void OnTextUpdate(EventArgs e)
		{
			base.OnTextUpdate(e);
			UpdateMatches(Text);
		}

		private void UpdateMatches(string text)
		{
			typedText = text ?? "";
			matches = typedText.Length == 0
				? new List<object>()
				: Items.Cast<object>()
					.Select(item => (item, text: GetItemText(item)))
					.Where(m => m.text.IndexOf(typedText, StringComparison.OrdinalIgnoreCase) >= 0)
					.OrderBy(m => m.text.StartsWith(typedText, StringComparison.OrdinalIgnoreCase) ? 0 : 1)
					.Select(m => m.item)
					.ToList();
			matchIndex = matches.Count > 0 ? 0 : -1;
			ShowMatches();
		}

		private void ShowMatches()
		{
			var form = FindForm();
			if (matches.Count == 0 || form == null || !Focused && !ContainsFocus)
			{
				HideMatches();
				return;
			}

			suggestionList.BeginUpdate();
			suggestionList.Items.Clear();
			suggestionList.Items.AddRange(matches.Select(GetItemText).ToArray());
			suggestionList.SelectedIndex = matchIndex;
			suggestionList.EndUpdate();

			if (suggestionList.Parent != form)
				form.Controls.Add(suggestionList);

			suggestionList.Font = Font;
			suggestionList.ItemHeight = Font.Height + 2;
			suggestionList.Width = Math.Max(Width, DropDownWidth);
			suggestionList.Height = suggestionList.ItemHeight * Math.Min(matches.Count, MaxDropDownItems) + 4;
			suggestionList.Location = form.PointToClient(Parent.PointToScreen(new Point(Left, Bottom)));
			suggestionList.Visible = true;
			suggestionList.BringToFront();
		}

		private void HideMatches()
		{
			suggestionList.Visible = false;
		}

		private void AcceptMatch()
		{
			var item = HighlightedMatch;
			HideMatches();
			matches = new List<object>();
			matchIndex = -1;

			if (item == null)
				return;

			SelectedItem = item;
			Text = GetItemText(item);
			SelectionStart = Text.Length;
			SelectionLength = 0;
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			if (matches.Count > 0)
			{
				switch (e.KeyCode)
				{
					case Keys.Down:
						matchIndex = Math.Min(matchIndex + 1, matches.Count - 1);
						ShowMatches();
						e.Handled = e.SuppressKeyPress = true;
						break;

					case Keys.Up:
						matchIndex = Math.Max(matchIndex - 1, 0);
						ShowMatches();
						e.Handled = e.SuppressKeyPress = true;
						break;

					case Keys.Enter:
					case Keys.Tab:
						AcceptMatch();
						e.Handled = e.SuppressKeyPress = true;
						break;

					case Keys.Escape:
						matches = new List<object>();
						matchIndex = -1;
						HideMatches();
						e.Handled = e.SuppressKeyPress = true;
						break;
				}
			}

			base.OnKeyDown(e);
		}

		protected override bool IsInputKey(Keys keyData) => (keyData == Keys.Tab && matches.Count > 0) || base.IsInputKey(keyData);

		protected override void OnSelectedIndexChanged(EventArgs e)
		{
			base.OnSelectedIndexChanged(e);
			// A selection sets the text; Windows then raises TextChanged, Mono's ComboBox does not.
			if (Meta.Platform != Meta.EPlatform.Windows)
				OnTextChanged(EventArgs.Empty);
		}

		protected override void OnDropDown(EventArgs e)
		{
			HideMatches();
			base.OnDropDown(e);
		}

		protected override void OnLostFocus(EventArgs e)
		{
			if (!suggestionList.Focused)
				HideMatches();
			base.OnLostFocus(e);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				suggestionList.Parent?.Controls.Remove(suggestionList);
				suggestionList.Dispose();
			}
			base.Dispose(disposing);
		}

		private void SuggestionList_DrawItem(object sender, DrawItemEventArgs e)
		{
			e.DrawBackground();
			if (e.Index < 0)
				return;

			var text = (string)suggestionList.Items[e.Index];
			var colour = (e.State & DrawItemState.Selected) != 0 ? SystemColors.HighlightText : ForeColor;
			const TextFormatFlags flags = TextFormatFlags.NoPadding | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter;
			int at = text.IndexOf(typedText, StringComparison.OrdinalIgnoreCase);

			if (!ShowBoldMatches || at < 0 || typedText.Length == 0)
			{
				TextRenderer.DrawText(e.Graphics, text, e.Font, e.Bounds, colour, flags);
				return;
			}

			using (var bold = new Font(e.Font, FontStyle.Bold))
			{
				var r = e.Bounds;
				foreach (var (part, font) in new[] { (text.Substring(0, at), e.Font), (text.Substring(at, typedText.Length), bold), (text.Substring(at + typedText.Length), e.Font) })
				{
					if (part.Length == 0)
						continue;

					TextRenderer.DrawText(e.Graphics, part, font, r, colour, flags);
					int w = TextRenderer.MeasureText(e.Graphics, part, font, r.Size, flags).Width;
					r = new Rectangle(r.X + w, r.Y, Math.Max(0, r.Width - w), r.Height);
				}
			}
		}
	}
}
