/*
 * Attribute holding a short description string in its readonly field desc.
 */
using System;

namespace infinity.helpers
{
    public class ShortDescAttribute : Attribute
    {
        public readonly string desc;
        public ShortDescAttribute(string desc)
        {
            this.desc = desc;
        }
    }
}
