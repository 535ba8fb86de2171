using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace Tests
{
    /// <summary>
    /// Posts to the test's thread, run when the test pumps. Mono's WindowsFormsSynchronizationContext
    /// sends every Post to the first thread that used WinForms, which xunit may not run a test on.
    /// </summary>
    class PumpedContext : SynchronizationContext
    {
        readonly ConcurrentQueue<(SendOrPostCallback, object)> posted = new();
        public override void Post(SendOrPostCallback d, object state) => posted.Enqueue((d, state));
        public void Run()
        {
            while (posted.TryDequeue(out var work))
                work.Item1(work.Item2);
        }
    }

    /// <summary>What the GUI tests share: pumping messages and posts, contexts, private members.</summary>
    static class Ui
    {
        /// <summary>Pumps messages, and the posts of a current PumpedContext, until the condition holds or the time runs out.</summary>
        public static bool Pump(Func<bool> until, int ms = 5000)
        {
            var sw = Stopwatch.StartNew();
            while (!until() && sw.ElapsedMilliseconds < ms)
            {
                Application.DoEvents();
                (SynchronizationContext.Current as PumpedContext)?.Run();
                Thread.Sleep(10);
            }
            return until();
        }

        /// <summary>
        /// Runs code with the context made by <paramref name="context"/> (a PumpedContext by default);
        /// WinForms installs its own on new controls only while AutoInstall is on.
        /// </summary>
        public static void With(Action action, Func<SynchronizationContext> context = null)
        {
            var old = SynchronizationContext.Current;
            WindowsFormsSynchronizationContext.AutoInstall = false;
            SynchronizationContext.SetSynchronizationContext(context?.Invoke() ?? new PumpedContext());
            try { action(); }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(old);
                WindowsFormsSynchronizationContext.AutoInstall = true;
            }
        }

        public const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

        public static T Field<T>(object o, string name) => (T)o.GetType().GetField(name, Private).GetValue(o);

        /// <summary>How many handlers an event holds: a static one, or <paramref name="instance"/>'s.</summary>
        public static int Handlers(Type type, string name, object instance = null) =>
            ((Delegate)type.GetField(name, BindingFlags.Static | Private).GetValue(instance))?.GetInvocationList().Length ?? 0;

        public static object Call(object target, string method, params object[] args) =>
            target.GetType().GetMethod(method, Private | BindingFlags.Public, null, args.Select(a => a.GetType()).ToArray(), null).Invoke(target, args);
    }
}
