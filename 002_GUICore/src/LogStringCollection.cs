/*
 * Keeps a bounded list of log lines. Append splits incoming text at newlines, merges pieces that
 * begin with a newline into the last stored line, adds the rest, then drops the oldest lines
 * beyond MaxLines. Listeners get ContentTrimmed with the number dropped, then ContentAppended with
 * the raw appended text.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using infinity.helpers;

namespace GUICore
{
	using static Extensions;

	public class LogStringCollection : ILogStringCollection
	{
		public event EventHandler<ContentAppendedEventArgs> ContentAppended;
		public event EventHandler<ContentTrimmedEventArgs> ContentTrimmed;

		public void Append(string content)
		{
			// Empty pieces are dropped, and ToArray fixes the sequence so the loop below can take
			// First and Skip on it repeatedly.
			IEnumerable<string> lines = content.SplitKeepingDelimiters(Environment.NewLine).Where(l => l.Length > 0).ToArray();
			while (innerList.IsNotEmpty() && lines.IsNotEmpty() && lines.First().StartsWith(Environment.NewLine))
			{
				innerList[innerList.Count - 1] += lines.First();
				lines = lines.Skip(1);
			}
			innerList.AddRange(lines);
			TrimIfNecessary();
			ContentAppended.Raise(this, new ContentAppendedEventArgs(content));
		}

		private void TrimIfNecessary()
		{
			// Only the newest lines are kept: with MaxLines 100 and 103 stored, the first 3 are
			// skipped and 3 is reported.
			if( innerList.Count > maxLines )
			{
				var linesTrimmed = innerList.Count - maxLines;
				innerList = innerList.Skip(linesTrimmed).ToList();
				ContentTrimmed.Raise(this, new ContentTrimmedEventArgs(linesTrimmed));
			}
		}

		public int MaxLines
		{
			get => maxLines;
			set
			{
				maxLines = value;
				// Lowering the limit trims at once and raises ContentTrimmed.
				TrimIfNecessary();
			}
		}

		public IEnumerable<string> Content => innerList;

		#region Private members

		private List<string> innerList = new List<string>();
		private int maxLines = 100;

		#endregion
		#region Declarations

		public enum EContentChange
		{
			Appended,
			Trimmed
		}

		public class ContentAppendedEventArgs : EventArgs
		{
			public readonly string appended;

			public ContentAppendedEventArgs(string appended) => this.appended = appended;
		}

		public class ContentTrimmedEventArgs : EventArgs
		{
			public readonly int lineCount;

			public ContentTrimmedEventArgs(int lineCount) => this.lineCount = lineCount;
		}

		#endregion
	}
}
