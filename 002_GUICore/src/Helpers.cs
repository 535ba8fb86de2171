/*
 * Static helpers for the GUI. Project files are written as data contract XML with object
 * references preserved. Loads never throw to the caller: failures are logged, shown in a message
 * box and returned as null. PICkit power and status calls each open a short-lived PK connection by
 * serial and always disconnect it. Event sources become Rx observables whose subscriptions can be
 * tied to a control's lifetime, alongside small path, sound, dialog, layout and clamping
 * utilities.
 */
using System;
using System.Media;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
using infinity.helpers;
using PKCore;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Linq;
using infinity.helpers.Logging;
using System.Reactive;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace GUICore
{
    public class Helpers
    {
        /// <summary>
        /// Reads XmlSerializer-format XML, not the data contract form ExportProject writes; its
        /// exceptions propagate, so passing it to ImportProject turns them into null.
        /// </summary>
        public static T BasicDeserialiser<T>(Stream stream)
            {
            XmlSerializer xs = new XmlSerializer(typeof(T));
            return (T)xs.Deserialize(stream);
            }

        /// <summary>
        /// Besides T and the types its members declare, only the given types are read from the stream.
        /// </summary>
        public static T DataContractDeserialiser<T>(Stream stream, params Type[] types)
            {
            // The arguments are no known types, a graph limit of int.MaxValue, extension data
            // kept, object references preserved, no surrogate, and the resolver. Preserving
            // references matches ExportProject, so shared and cyclic references written with ids
            // are rebuilt.
            DataContractSerializer dcs = new DataContractSerializer(typeof(T), null, int.MaxValue, false, true, null, new EverythingDataContractResolver(types));
            return (T)dcs.ReadObject(stream);
            }

        /// <summary>
        /// The caller owns the stream and it is left open; any deserialiser exception is logged and
        /// reported over owner, and the result is null, so callers only need a null check.
        /// </summary>
        public static TProject ImportProject<TProject>(Control owner, FileStream stream, Func<Stream, TProject> deserialiser) where TProject : class
            {
            try
                {
                return deserialiser(stream);
                }
            catch (Exception exc)
                {
                GUIApp.Logger.ErrorLn("Failed to load project");
                GUIApp.Logger.Exception(exc);
                MessageBox.Show(owner, "Project file is corrupted or unreadable", Meta.AppTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
                }
            }

        public static TProject ImportProject<TProject>(Control owner, string filename, Func<Stream, TProject> deserialiser) where TProject : class
            {
            if (!File.Exists(filename))
                {
                MessageBox.Show(owner, "File does not exist", Meta.AppTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
                }

            // Deserialiser errors already come back as null from the stream overload, so this
            // catch covers opening the file itself, such as a file removed after the existence
            // check or denied access.
            try
                {
                using (FileStream fileStream = File.OpenRead(filename))
                    {
                    return ImportProject(owner, fileStream, deserialiser);
                    }
                }
            catch (Exception exc)
                {
                GUIApp.Logger.ErrorLn("Failed to load project file \"" + filename + "\"");
                GUIApp.Logger.Exception(exc);
                MessageBox.Show(owner, "Project file is corrupted or unreadable", Meta.AppTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
                }
            }

        /// <summary>
        /// Uses the same serializer settings as DataContractDeserialiser, but the resolver gets no
        /// extra types; exceptions are not caught, unlike the import path.
        /// </summary>
        public static void ExportProject<TProject>(Stream stream, TProject project)
            {
            DataContractSerializer dcs = new DataContractSerializer(typeof(TProject), null, int.MaxValue, false, true, null, new EverythingDataContractResolver());
            dcs.WriteObject(stream, project);
            }

        public static void ExportProject<TProject>(string filename, TProject project)
            {
            using (FileStream fileStream = File.Create(filename))
                {
                ExportProject(fileStream, project);
                fileStream.Close();
                }
            }

        /// <summary>
        /// Returns whether power is on and the corrected VDD. If power is off, it allows power,
        /// applies the optional override and part, and switches power on. If power is already on,
        /// only voltages are re-read, so override and part are ignored.
        /// </summary>
        public static (bool, decimal) SetToolPowerOn(PKTool tool, Logger log, DevFile.DevicePartParams? part, decimal? overrideVoltage)
            {
            PK pk = new PK(log);
            pk.OpenTool(tool.descriptor(PK.EToolDescriptorType.BySerial));

            try
                {
                if (!pk.IsProvidingPower)
                    {
                    pk.config.allowpower = true;
                    pk.config.vddoverride = overrideVoltage;
                    if (part is { } p)
                        pk.CurrentPart = p;
                    pk.PowerIfShould(true);

                    return (pk.IsProvidingPower, pk.CorrectVddVoltage);
                    }
                else
                    {
                    pk.ReadPICkitVoltages();
                    return (true, pk.CorrectVddVoltage);
                    }
                }
            finally
                {
                pk.DisconnectTool();
                }
            }

        /// <summary>
        /// Returns false when the tool was not powering the target; otherwise it cuts power and
        /// returns whether the tool still reports providing power.
        /// </summary>
        public static bool SetToolPowerOff(PKTool tool, Logger log)
            {
            PK pk = new PK(log);
            pk.OpenTool(tool.descriptor(PK.EToolDescriptorType.BySerial));

            try
                {
                if (!pk.IsProvidingPower) return false;
                pk.CutPower();
                return pk.IsProvidingPower;
                }
            finally
                {
                pk.DisconnectTool();
                }
            }

        /// <summary>
        /// Null means an invalid tool, a failed open, or firmware not ready; otherwise the first
        /// item is always true. Once the tool is open, the firmware status is written back to
        /// tool.status, even when null is returned.
        /// </summary>
        public static (bool detectedDevice, bool isProvidingPower, decimal vdd)? CheckToolStatusAndPower(PKTool tool, Logger log)
            {
            if (!tool.IsValid)
                return null;

            PK pk = new PK(log);
            if (pk.OpenTool(tool).IsNull()) return null;

            try
                {
                tool.status = pk.CheckFirmware();

                if (tool.status == PK.PICkitStatus.notFound || tool.status != PK.PICkitStatus.ready)
                    return null;

                pk.ReadPICkitVoltages();
                return (true, pk.IsProvidingPower, pk.LastDetectedVDD);
                }
            finally
                {
                pk.DisconnectTool();
                }
            }

        public static void PlaySound(string filename)
            {
            // Every call reuses the one static player, replacing its location; Play loads the file
            // and plays it on another thread without waiting.
            wavPlayer.SoundLocation = filename;
            wavPlayer.Play();
            }

        /// <summary>
        /// A null path, or one Path.GetDirectoryName rejects, gives null; "C:\a\b.hex" gives
        /// "C:\a", and a root such as "C:\" gives null.
        /// </summary>
        public static string TryGetDirectoryName(string path)
            {
            if (path == null)
                return null;

            try
                {
                return Path.GetDirectoryName(path);
                }
            catch (Exception)
                {
                return null;
                }
            }

        /// <summary>
        /// Same null handling; "C:\a\b.hex" gives "b.hex", and a path ending in a separator gives
        /// an empty string.
        /// </summary>
        public static string TryGetFileName(string path)
            {
            if (path == null)
                return null;

            try
                {
                return Path.GetFileName(path);
                }
            catch (Exception)
                {
                return null;
                }
            }

        /// <summary>
        /// Emits Unit for each raising of the named static event, dropping sender and arguments;
        /// the handler is attached only while subscribed.
        /// </summary>
        public static IObservable<Unit> BlindObservableFromEvent(Type t, string eventName)
            {
            return Observable.FromEventPattern(t, eventName).Select(o => Unit.Default);
            }

        public static IObservable<Unit> BlindObservableFromEvent<T>(T t, string eventName)
            {
            return Observable.FromEventPattern(t, eventName).Select(o => Unit.Default);
            }

        /// <summary>
        /// The returned subscription must be disposed to detach from the event; until then the
        /// source holds the handler.
        /// </summary>
        public static IDisposable ObserveEventPatternOnCurrent<TEventArgs>(object eventSource, string eventName, Action<object, TEventArgs> handler) where TEventArgs : EventArgs
            {
            return Observable.FromEventPattern<TEventArgs>(eventSource, eventName).ObserveOnCurrent().Subscribe((o) => handler(o.Sender, o.EventArgs));
            }

        public static IDisposable ObserveEventPatternOnCurrent<TEventArgs>(object eventSource, string eventName, Action<TEventArgs> handler) where TEventArgs : EventArgs
            {
            return Observable.FromEventPattern<TEventArgs>(eventSource, eventName).ObserveOnCurrent().Subscribe((o) => handler(o.EventArgs));
            }

        public static IDisposable ObserveEventPatternOnCurrent(object eventSource, string eventName, Action handler)
            {
            return Observable.FromEventPattern(eventSource, eventName).ObserveOnCurrent().Subscribe((o) => handler());
            }

        /// <summary>
        /// Disposing lifetimeControl also disposes the subscription, so the source stops holding
        /// the handler once the control is gone.
        /// </summary>
        public static IDisposable ObserveEventPatternOnCurrent<TEventArgs>(object eventSource, string eventName,
            Control lifetimeControl, Action<object, TEventArgs> handler) where TEventArgs : EventArgs
            {
            IDisposable disposable = Observable.FromEventPattern<TEventArgs>(eventSource, eventName)
                .ObserveOnCurrent()
                .Subscribe((o) => handler(o.Sender, o.EventArgs));
            lifetimeControl.Disposed += (s, e) => disposable.Dispose();
            return disposable;
            }

        /// <summary>
        /// For a static event on the given type, the lifetime hook is the only thing that detaches
        /// the handler if the caller drops the result.
        /// </summary>
        public static IDisposable ObserveEventPatternOnCurrent<TEventArgs>(Type eventSource, string eventName,
            Control lifetimeControl, Action<TEventArgs> handler) where TEventArgs : EventArgs
            {
            IDisposable disposable = Observable.FromEventPattern<TEventArgs>(eventSource, eventName)
                .ObserveOnCurrent()
                .Subscribe((o) => handler(o.EventArgs));
            lifetimeControl.Disposed += (s, e) => disposable.Dispose();
            return disposable;
            }

        public static IDisposable ObserveEventPatternOnCurrent<TEventArgs>(object eventSource, string eventName, Control lifetimeControl, Action<TEventArgs> handler) where TEventArgs : EventArgs
            {
            IDisposable disposable = Observable.FromEventPattern<TEventArgs>(eventSource, eventName)
                .ObserveOnCurrent()
                .Subscribe((o) => handler(o.EventArgs));
            lifetimeControl.Disposed += (s, e) => disposable.Dispose();
            return disposable;
            }

        /// <summary>
        /// Opens at the textbox's current path, modal to its top-level form; the text changes only
        /// on OK, so cancelling keeps the old path.
        /// </summary>
        public static void BrowseForHexFile(TextBox textbox)
            {
            using (OpenFileDialog dialog = new OpenFileDialog
                {
                FileName    = textbox.Text,
                CheckFileExists = true,
                Filter      = "Hex files (*.hex)|*.hex|All files (*.*)|*.*",
                FilterIndex = 0,
                Title       = "Select a hexfile"
            })
                {
                if (dialog.ShowDialog(textbox.TopLevelControl) == DialogResult.OK)
                    textbox.Text = dialog.FileName;
                }
        }

        /// <summary>
        /// Places content of exactly contentSize without shrinking it, so oversized content extends
        /// past bounds. With bounds (10, 20, 100, 50), Right is 110 and Bottom 70; for 30×10
        /// content, TopRight gives (80, 20, 30, 10) and BottomLeft gives (10, 60, 30, 10).
        /// </summary>
        public static Rectangle DetermineContentLocation(Rectangle bounds, Size contentSize, ContentAlignment alignment)
            {
            switch (alignment)
                {
                case ContentAlignment.TopLeft:
                    return new Rectangle(bounds.X, bounds.Y, contentSize.Width, contentSize.Height);
                case ContentAlignment.TopCenter:
                    return new Rectangle(bounds.Centre().X - contentSize.Width / 2, bounds.Y,
                        contentSize.Width, contentSize.Height);
                case ContentAlignment.TopRight:
                    return new Rectangle(bounds.Right - contentSize.Width, bounds.Y,
                        contentSize.Width, contentSize.Height);
                case ContentAlignment.MiddleLeft:
                    return new Rectangle(bounds.X, bounds.Centre().Y - contentSize.Height / 2,
                        contentSize.Width, contentSize.Height);
                case ContentAlignment.MiddleCenter:
                    return bounds.Centre().toRect(contentSize);
                case ContentAlignment.MiddleRight:
                    return new Rectangle(bounds.Right - contentSize.Width,
                        bounds.Centre().Y - contentSize.Height / 2, contentSize.Width, contentSize.Height);
                case ContentAlignment.BottomLeft:
                    return new Rectangle(bounds.X, bounds.Bottom - contentSize.Height,
                        contentSize.Width, contentSize.Height);
                case ContentAlignment.BottomCenter:
                    return new Rectangle(bounds.Centre().X - contentSize.Width / 2, bounds.Bottom - contentSize.Height,
                        contentSize.Width, contentSize.Height);
                case ContentAlignment.BottomRight:
                    return new Rectangle(bounds.Right - contentSize.Width, bounds.Bottom - contentSize.Height,
                        contentSize.Width, contentSize.Height);
                default:
                    throw new CaseElseException();
                }
            }

        /// <summary>
        /// Min is checked first, so if min exceeds max a value below min returns min; with range 0
        /// to 10, 15 gives 10, -3 gives 0, 7 gives 7.
        /// </summary>
        public static T Constrain<T>(T self, T min, T max) where T : IComparable<T>
            {
            return (self.CompareTo(min) < 0) ? min : (self.CompareTo(max) > 0) ? max : self;
            }

        private static readonly SoundPlayer wavPlayer = new SoundPlayer();
    }
}
