/*
 * Carries one value of type T with an event; Value is set only by the constructor.
 */
using System;

namespace infinity.helpers
{
    public class EventArgs<T> : EventArgs
    {
        public T Value { get; private set; }
        public EventArgs(T value)
        {
            Value = value;
        }
    }
}
