/*
 * Read-only sequence of log lines, with events for appended and trimmed content so viewers can
 * keep in step.
 */
using System.Collections.Generic;
using System;

namespace GUICore{
    public interface ILogStringCollection{
        event EventHandler<LogStringCollection.ContentAppendedEventArgs> ContentAppended;
        event EventHandler<LogStringCollection.ContentTrimmedEventArgs> ContentTrimmed;

        IEnumerable<string> Content { get; }
    }
}
