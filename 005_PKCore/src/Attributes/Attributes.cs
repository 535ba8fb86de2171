/*
 * Two marker attributes: IDAttribute carries one integer id, and InternalAttribute carries no
 * data.
 */
using System;

namespace PKCore.Attributes
{
    public class IDAttribute : Attribute
	{
        public readonly int id;

        public IDAttribute(int id)
        {
            this.id = id;
        }
    }

    public class InternalAttribute : Attribute
	{
        public InternalAttribute() {}
    }
}
