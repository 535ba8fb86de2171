/*
 * Adds the running program's assembly version to the inherited helper metadata.
 */
using System;
using infinity.helpers;

namespace PKCommand
{
	public class Meta : infinity.helpers.Meta
	{
		public static Version AppVersion => typeof(Program).Assembly.GetName().Version;
	}
}
