/*
 * Marker attribute for levels that continue an unfinished output line without a break.
 */
using System;

namespace infinity.helpers.Logging
{
	class InlineAttribute : Attribute {}
}
