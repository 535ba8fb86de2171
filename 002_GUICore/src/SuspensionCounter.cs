/*
 * Counts nested layout and update suspensions per control, so the real suspend and resume happen
 * only at the outermost pair of calls. Counts live in a static dictionary shared by every
 * instance. Increment returns true on the first suspension of a kind, and Decrement returns true
 * when that count returns to zero.
 */
using System.Collections.Generic;
using System.Windows.Forms;

using infinity.helpers;

namespace GUICore
{
	using static Extensions;

	internal class SuspensionCounter
	{
		public enum ESuspensionType { Layout, Update };

		public bool IsZeroOrMissing(Control c, ESuspensionType suspensionType) => !dict.ContainsKey(c) || !dict[c].ContainsKey(suspensionType) || dict[c][suspensionType] == 0;


		// Returns true if we should call the pause routine (because we weren't paused before)
		internal bool Increment(Control c, ESuspensionType suspensionType)
		{
			if( !dict.ContainsKey(c) )
				dict[c] = new Dictionary<ESuspensionType, int>();
			if( !dict[c].ContainsKey(suspensionType) )
			{
				dict[c][suspensionType] = 1;
				return true;
			}
			++dict[c][suspensionType];
			return false;
		}

		// Returns true if we should call the resume routine (because our last suspension was removed)
		internal bool Decrement(Control c, ESuspensionType suspensionType)
		{
			if( dict.ContainsKey(c) && dict[c].ContainsKey(suspensionType) )
			{
				--dict[c][suspensionType];
				if( dict[c][suspensionType] == 0 )
				{
					// The control's whole entry is removed once both kinds are zero or absent, so
					// a later Increment starts again at 1 and returns true.
					if( IsZeroOrMissing(c, ESuspensionType.Layout) && IsZeroOrMissing(c, ESuspensionType.Update) )
						dict.Remove(c);
					else
						dict[c].Remove(suspensionType);
					return true;
				}
				return false;
			}
			// A Decrement with no matching Increment ends here.
			throw new SanityException("SuspensionCounter corruption {Control = " + c.ToString() + "}");
		}

		#region Private members

		private static Dictionary<Control, Dictionary<ESuspensionType, int>> dict = new Dictionary<Control, Dictionary<ESuspensionType, int>>();

		#endregion
	}
}
