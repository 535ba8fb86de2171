/*
 * Derives a change's KeyImpacts: with no keys listed, every impact value; otherwise the attributes
 * of the changed keys, skipping keys without one, merged by Join.
 */
using System.Linq;


using infinity.helpers;

namespace GUICore
{
	using static Extensions;

	public static class WatchConfigExtensions
	{
		public static WatchConfig.KeyImpacts Impacts( this DataStoreBase<WatchConfig.Key>.ChangedEventArgs e) =>
			(e.keys.Length == 0 ? infinity.helpers.Helpers.EnumerateEnum<WatchConfig.KeyImpacts>()
				: e.keys.Select(key => key.GetAttr<WatchConfig.KeyImpactAttribute>()?.impacts).HavingValues()).Join();
	}
}
