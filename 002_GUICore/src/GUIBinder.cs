/*
 * Keeps WinForms control properties and the members of a backing object in step, using reflection
 * to find the control property and the backing property or field by name. Each Binding holds a
 * pull action, which copies the backing value into the control, and a push action, which copies
 * the control value into the store. For pushable bindings it also hooks the control's named change
 * event, so user edits push at once. GUIBinder owns a list of bindings, runs Pull or Push over all
 * of them, and forwards each binding's own Pulled and Pushed events with that binding's details.
 * GUIBinder<TBackingStore> adds per-control overloads with fixed event and property names, and
 * WatchConfigBinder also re-pulls after the store reports changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reflection;
using System.Windows.Forms;
using infinity.helpers;

namespace GUICore
{
	public abstract class GUIBinder
	{
		/// <summary>
		/// Flags, so a binding can be pull-only (as for Label), push-only, or both, which is the
		/// default in the typed overloads.
		/// </summary>
		[Flags]
		public enum EAccessibility
		{
			Pushable = 0x01,
			Pullable = 0x02,
		};

		/// <summary>
		/// Holds every binding added through AddBinding; Pull, Push, WithBindingDisabled and Clear
		/// all walk this list in insertion order.
		/// </summary>
		private readonly List<Binding> bindings = new List<Binding>();

		/// <summary>
		/// One control property tied to one backing value; only the Create methods set its private
		/// actions and event info.
		/// </summary>
		internal class Binding : IDisposable
		{
			public EAccessibility accessibility { get; private set; }

			private Action pullFunction;
			private Action pushFunction;
			/// <summary>
			/// Unhooks the push event handler; it is set only for pushable bindings, so Dispose
			/// does nothing for pull-only ones.
			/// </summary>
			private Action disposer;

			internal string controlPropertyName;
			internal string backingPropertyName;
			private System.Reflection.EventInfo eventInfo;

			public event EventHandler Pulled;
			public event EventHandler Pushed;

			/// <summary>
			/// When false, Pull and Push return without touching the control or store and without
			/// raising events.
			/// </summary>
			public bool enabled = true;
			/// <summary>
			/// The bound object, typed object because for tool-strip buttons it is the
			/// ToolStripItem rather than a Control.
			/// </summary>
			public object control { get; private set; }

			/// <summary>
			/// Default conversion: null gives default(TResult), an assignable value is cast
			/// directly, and anything else goes through Convert.ChangeType. For example, a boxed
			/// int 5 read for a decimal control is not assignable to decimal, so ChangeType turns
			/// it into 5m; going back, 2.5m to int rounds to even and gives 2.
			/// </summary>
			public static TResult Cast<TResult>(object value)
			{
				if (value == null) return default(TResult);

				Type type = value.GetType();
				if (typeof(TResult).IsAssignableFrom(type)) return (TResult)value;

				return (TResult)Convert.ChangeType(value, typeof(TResult));
			}

			/// <summary>
			/// Shorthand for a binding whose control is also its own invoker.
			/// </summary>
			public static Binding Create<TBackingValue, TControlValue>(
				Control control, string eventName, string controlPropName,
				Func<object> backingStoreGetter, string backingPropertyName,
				EAccessibility accessibility,
				Func<TBackingValue, TControlValue> pullConverter = null,
				Func<TControlValue, TBackingValue> pushConverter = null)
			{
				return Create<TBackingValue, TControlValue>(control, control, eventName, controlPropName, backingStoreGetter, backingPropertyName, accessibility, pullConverter, pushConverter);
			}

			public static Binding Create<TBackingValue, TControlValue>(
				Control invoker, object control, string eventName, string controlPropName,
				Func<object> backingStoreGetter, string backingPropertyName,
				EAccessibility accessibility,
				Func<TBackingValue, TControlValue> pullConverter = null,
				Func<TControlValue, TBackingValue> pushConverter = null)
			{
				// Member metadata comes from the runtime type of the store present now, while
				// every later read and write calls backingStoreGetter again, so the current store
				// is used each time.
				var backingPropInfo = backingStoreGetter().GetType().GetProperty(backingPropertyName);
				// A property of that name takes precedence; the field is used only when
				// GetProperty finds nothing.
				var backingFieldInfo = backingStoreGetter().GetType().GetField(backingPropertyName);

				// Without explicit converters, both directions fall back to Cast.
				if (pullConverter == null) pullConverter = v => Cast<TControlValue>(v);
				if (pushConverter == null) pushConverter = v => Cast<TBackingValue>(v);

				if (backingPropInfo == null && backingFieldInfo == null)
					throw new Exception("Could not find field or property [" + typeof(TBackingValue).FullName + " " + backingStoreGetter().GetType().FullName + "::" + backingPropertyName + "]");

				// The getter reads the member, casts it to TBackingValue and converts it for the
				// control; the setter converts back and writes. A property without a public setter
				// is rejected only when a push actually happens, so pull-only bindings to
				// read-only properties work.
				return Create<TControlValue>(invoker, control, eventName, controlPropName, () => pullConverter((TBackingValue)(backingPropInfo != null ? backingPropInfo.GetValue(backingStoreGetter(), null) : backingFieldInfo.GetValue(backingStoreGetter()))),
					(TControlValue value) =>
					{
						if (backingPropInfo != null)
						{
							if (backingPropInfo.GetSetMethod() == null)
								throw new InvalidOperationException("No accessible property setter for " + backingStoreGetter().GetType().FullName + "::" + backingPropertyName);
							backingPropInfo.SetValue(backingStoreGetter(), pushConverter(value), null);
						}
						else backingFieldInfo.SetValue(backingStoreGetter(), pushConverter(value));
					},
					accessibility, backingPropertyName);
			}


			public static Binding Create<TControlValue>(
				Control control, string eventName, string controlPropName,
				Func<TControlValue> backingPropertyGetter,
				Action<TControlValue> backingPropertySetter,
				EAccessibility accessibility, string backingPropertyName = null)
			{
				return Create<TControlValue>(control, control, eventName, controlPropName, backingPropertyGetter, backingPropertySetter, accessibility, backingPropertyName);
			}

			/// <summary>
			/// Core factory: invoker is the Control used for Invoke and for the disposed and handle
			/// checks, while control is the object whose property is read and written; the two
			/// differ for tool-strip buttons.
			/// </summary>
			public static Binding Create<TControlValue>(
				Control invoker, object control, string eventName, string controlPropName,
				Func<TControlValue> backingPropertyGetter,
				Action<TControlValue> backingPropertySetter,
				EAccessibility accessibility, string backingPropertyName = null)
			{
				// Only a property is searched here, not a field, despite the wording of the error.
				var controlPropInfo = control.GetType().GetProperty(controlPropName);

				if (controlPropInfo == null)
					throw new Exception("Could not find field or property [" + typeof(TControlValue).FullName + " " + control.GetType().FullName + "::" + controlPropName + "]");

				// Reads go through the invoker's Invoke helper; a null property value, such as no
				// selected item, becomes default(TControlValue).
				Func<TControlValue> getControlValue = () => invoker.Invoke<TControlValue>(() => { var v = controlPropInfo.GetValue(control, null); if (v != null) return (TControlValue)v; return default(TControlValue); });

				// A null setter, as in the Label overloads, makes the push action do nothing,
				// though Push still raises its event.
				var backingPropertySetterHandler = new Action(() => { if (backingPropertySetter != null) backingPropertySetter(getControlValue()); });

				var bnd = new Binding() {
					accessibility = accessibility,
					pushFunction = backingPropertySetterHandler,
					control = control,
					backingPropertyName = backingPropertyName,
					controlPropertyName = controlPropName,
					eventInfo = accessibility.HasFlag(EAccessibility.Pushable) ? control.GetType().GetEvent(eventName) : null,
				};

				// The event is looked up only when pushable, which lets pull-only bindings pass a
				// null event name; a pushable binding needs eventName to name a public event of
				// type EventHandler on the control's type.
				if (accessibility.HasFlag(EAccessibility.Pushable))
				{
					// Each firing of the control's event pushes with raiseEvent true, so the
					// owning GUIBinder's Pushed event fires with this binding's details.
					var handler = new EventHandler((s, e) => bnd.Push(true));
					bnd.eventInfo.GetAddMethod().Invoke(control, new object[] { handler });

					// The same handler instance is kept so that the remove call detaches exactly
					// what was attached.
					bnd.disposer = () => bnd.eventInfo.GetRemoveMethod().Invoke(control, new object[] { handler });
				}

				if (accessibility.HasFlag(EAccessibility.Pullable))
				{
					// Writing the control property can raise the control's change event, which for
					// a pushable binding pushes the same value straight back into the store.
					bnd.pullFunction = () =>
					{
						// Before the invoker has a window handle, or after it is disposed, a pull
						// silently leaves the control unchanged until a later Pull.
						if (!invoker.IsDisposed && invoker.IsHandleCreated)
							invoker.Invoke(() => controlPropInfo.SetValue(control, backingPropertyGetter(), null));
					};
				}

				return bnd;
			}


			public void Dispose()
			{
				disposer?.Invoke();
			}

			/// <summary>
			/// Public so a single binding can be refreshed; GUIBinder.Pull calls it with raiseEvent
			/// false and then raises one aggregate event instead.
			/// </summary>
			public void Pull(bool raiseEvent = true)
			{
				if (!enabled) return;

				pullFunction?.Invoke();
				if (raiseEvent) Pulled.Raise(this);
			}

			internal void Push(bool raiseEvent = true)
			{
				if (!enabled) return;

				pushFunction?.Invoke();
				if (raiseEvent) Pushed.Raise(this);
			}


			public override string ToString()
			{
				// The name comes from a Control or a ToolStripItem; any other bound object prints
				// as "<???>".
				var ctrl = (control as Control)?.Name ?? (control as ToolStripItem)?.Name ?? "<???>";
				var e = eventInfo == null ? "" : "on " + ctrl + "." + eventInfo.Name;

				return ctrl + "." + controlPropertyName + "  ->  [backingStore]." + (backingPropertyName ?? "<???>") + " " + e;
			}
		}



		public event EventHandler<PulledOrPushedEventArgs> Pulled;
		public event EventHandler<PulledOrPushedEventArgs> Pushed;

		public static GUIBinder<TBackingStore> Create<TBackingStore>(TBackingStore backingStore) => new GUIBinder<TBackingStore>(backingStore);
		/// <summary>
		/// Chosen instead of the generic factory when the argument's static type is WatchConfig,
		/// giving a binder that re-pulls on store changes.
		/// </summary>
		public static WatchConfigBinder Create(WatchConfig backingStore) => new WatchConfigBinder(backingStore);


		/// <summary>
		/// Disables every binding whose bound object is this exact reference while callback runs,
		/// so the callback's changes to that control neither push nor pull; for tool-strip buttons,
		/// pass the button itself. Afterwards those bindings are enabled whatever their earlier
		/// state was.
		/// </summary>
		public void WithBindingDisabled(Control control, Action callback)
		{
			foreach (var b in bindings.Where(b => b.control == control)) b.enabled = false;

			callback();

			foreach (var b in bindings.Where(b => b.control == control)) b.enabled = true;
		}

		/// <summary>
		/// Sets the UI objects to their current backing store values.
		/// </summary>
		public void Pull()
		{
			foreach (var b in bindings) b.Pull(raiseEvent: false);
			// Raised once with empty args whose fields are all null, unlike the per-binding events
			// fired by a control's own change event.
			Pulled.Raise(this, new PulledOrPushedEventArgs());
		}
		/// <summary>
		/// Sets the backing store items to their respective controls' current values.
		/// </summary>
		public void Push()
		{
			foreach (var b in bindings) b.Push(raiseEvent: false);
			Pushed.Raise(this, new PulledOrPushedEventArgs());
		}

		/// <summary>
		/// Duplicates are not checked: adding the same binding twice pulls and pushes it twice and
		/// forwards its events twice.
		/// </summary>
		internal void AddBinding(Binding b)
		{
			bindings.Add(b);
			b.Pulled += (s, e) => Pulled.Raise(this, new PulledOrPushedEventArgs((Binding)s));
			b.Pushed += (s, e) => Pushed.Raise(this, new PulledOrPushedEventArgs((Binding)s));
		}

		/// <summary>
		/// Disposing detaches each pushable binding's handler from its control before the list is
		/// emptied, so those controls stop pushing into the store.
		/// </summary>
		public void Clear()
		{
			foreach (var b in bindings) b.Dispose();
			bindings.Clear();
		}

		public class PulledOrPushedEventArgs : EventArgs
		{
			public readonly object control;
			public readonly string controlPropertyName;
			public readonly string backingPropertyName;

			/// <summary>
			/// Used for bulk Pull and Push, leaving control and both names null.
			/// </summary>
			internal PulledOrPushedEventArgs() {; }
			internal PulledOrPushedEventArgs(Binding b)
			{
				control = b.control;
				controlPropertyName = b.controlPropertyName;
				backingPropertyName = b.backingPropertyName;
			}
		}

		/// <summary>
		/// Its property names match the DisplayMember and ValueMember strings set in
		/// AddEnumBinding. Being a struct, a failed lookup yields a default item whose value is
		/// default(TEnum) and whose description is null.
		/// </summary>
		protected struct ComboboxEnumItem<TEnum> where TEnum : Enum
		{
			public TEnum value { get; set; }
			public string description { get; set; }
		}
	}



	public class GUIBinder<TBackingStore>
		: GUIBinder
	{
		/// <summary>
		/// Read on each pull and push by the name-based bindings through their () =&gt;
		/// BackingStore getter.
		/// </summary>
		public TBackingStore BackingStore { get; private set; }

		internal GUIBinder(TBackingStore backingstore)
			: base()
		{
			BackingStore = backingstore;
		}


		public void AddBinding(CheckBox control, string backingPropertyName, EAccessibility accessibility = EAccessibility.Pushable | EAccessibility.Pullable)
		{
			AddBinding(Binding.Create<bool, bool>(control, "CheckedChanged", "Checked", () => BackingStore, backingPropertyName, accessibility));
		}

		public void AddBinding(CheckBox control, Func<bool> backingPropertyGetter, Action<bool> backingPropertySetter, EAccessibility accessibility = EAccessibility.Pushable | EAccessibility.Pullable)
		{
			AddBinding(Binding.Create(control, "CheckedChanged", "Checked", backingPropertyGetter, backingPropertySetter, accessibility));
		}

		public void AddBinding(RadioButton control, string backingPropertyName, EAccessibility accessibility = EAccessibility.Pushable | EAccessibility.Pullable)
		{
			AddBinding(Binding.Create<bool, bool>(control, "CheckedChanged", "Checked", () => BackingStore, backingPropertyName, accessibility));
		}

		public void AddBinding(RadioButton control, Func<bool> backingPropertyGetter, Action<bool> backingPropertySetter, EAccessibility accessibility = EAccessibility.Pushable | EAccessibility.Pullable)
		{
			AddBinding(Binding.Create(control, "CheckedChanged", "Checked", backingPropertyGetter, backingPropertySetter, accessibility));
        }

        public void AddBinding(GUICore.Controls.CheckedToolStripButton button, string backingPropertyName, EAccessibility accessibility = EAccessibility.Pushable | EAccessibility.Pullable)
		{
			// A ToolStripItem is not a Control, so the strip hosting the button at bind time
			// serves as invoker, and the button must already be on a strip.
			AddBinding(Binding.Create<bool, bool>(button.GetCurrentParent(), button, "CheckedChanged", "Checked", () => BackingStore, backingPropertyName, accessibility));
		}

		public void AddBinding(GUICore.Controls.CheckedToolStripButton button, Func<bool> backingPropertyGetter, Action<bool> backingPropertySetter, EAccessibility accessibility = EAccessibility.Pushable | EAccessibility.Pullable)
		{
            AddBinding(Binding.Create(button.GetCurrentParent(), button, "CheckedChanged", "Checked", backingPropertyGetter, backingPropertySetter, accessibility));
		}

		public void AddBinding(TextBox control, string backingPropertyName, EAccessibility accessibility = EAccessibility.Pushable | EAccessibility.Pullable)
		{
			AddBinding(Binding.Create<string, string>(control, "TextChanged", "Text", () => BackingStore, backingPropertyName, accessibility));
		}

		public void AddBinding(TextBox control, Func<string> backingPropertyGetter, Action<string> backingPropertySetter, EAccessibility accessibility = EAccessibility.Pushable | EAccessibility.Pullable)
		{
			AddBinding(Binding.Create(control, "TextChanged", "Text", backingPropertyGetter, backingPropertySetter, accessibility));
		}

        public void AddBinding(GUICore.Controls.FilenameTextboxBase control, string backingPropertyName, EAccessibility accessibility = EAccessibility.Pushable | EAccessibility.Pullable)
        {
            AddBinding(Binding.Create<string, string>(control, "TextChanged", "Text", () => BackingStore, backingPropertyName, accessibility));
		}

		//  One-way only affair for now
		public void AddBinding(Label control, string backingPropertyName)
		{
			// With no event name and pull-only access, the label only ever receives backing
			// values.
			AddBinding(Binding.Create<string, string>(control, null, "Text", () => BackingStore, backingPropertyName, EAccessibility.Pullable));
		}
		public void AddBinding(Label control, Func<string> backingPropertyGetter)
		{
			AddBinding(Binding.Create<string>(control, null, "Text", backingPropertyGetter, null, EAccessibility.Pullable));
		}

		public void AddBinding<TBackingValue, TControlValue>(Control control, string eventName, string propertyName, string backingPropertyName, EAccessibility accessibility = EAccessibility.Pushable | EAccessibility.Pullable)
		{
			AddBinding(Binding.Create<TBackingValue, TControlValue>(control, eventName, propertyName, () => BackingStore, backingPropertyName, accessibility));
		}

		public void AddBinding<TControlValue>(Control control, string eventName, string propertyName, Func<TControlValue> backingPropertyGetter, Action<TControlValue> backingPropertySetter, EAccessibility accessibility = EAccessibility.Pushable | EAccessibility.Pullable)
		{
			AddBinding(Binding.Create(control, eventName, propertyName, backingPropertyGetter, backingPropertySetter, accessibility));
		}

		//  We need to clamp the numeric values so we dont throw.

		public void AddBinding<TBackingValue>(NumericUpDown control, string backingPropertyName, EAccessibility accessibility = EAccessibility.Pushable | EAccessibility.Pullable)
		{
			// No clamping here: backing values reach the control through Cast to decimal, and
			// pushes convert the decimal back, so 2.5m pushed to an int member becomes 2.
			AddBinding(Binding.Create<TBackingValue, decimal>(control, "ValueChanged", "Value", () => BackingStore, backingPropertyName, accessibility));
		}

		public void AddBinding(NumericUpDown control, string backingPropertyName, EAccessibility accessibility = EAccessibility.Pushable | EAccessibility.Pullable)
		{
			// The pull converter clamps: with Minimum 0 and Maximum 100, a backing 150 becomes
			// Min(150,100)=100 and then Max(100,0)=100, and -5 becomes 0. Pushes still use Cast.
			AddBinding(Binding.Create<decimal, decimal>(control, "ValueChanged", "Value", () => BackingStore, backingPropertyName, accessibility, value => Math.Max(Math.Min(value, control.Maximum), control.Minimum)));
		}

		public void AddBinding(NumericUpDown control, Func<decimal> backingPropertyGetter, Action<decimal> backingPropertySetter, EAccessibility accessibility = EAccessibility.Pushable | EAccessibility.Pullable)
		{
			AddBinding(Binding.Create(control, "ValueChanged", "Value", backingPropertyGetter, backingPropertySetter, accessibility));
		}


		public void AddBinding<TBackingValue, TControlValue>(ComboBox control, string backingPropertyName, EAccessibility accessibility = EAccessibility.Pushable | EAccessibility.Pullable)
		{
			AddBinding(Binding.Create<TBackingValue, TControlValue>(control, "SelectedValueChanged", "SelectedValue", () => BackingStore, backingPropertyName, accessibility));
		}

		public void AddBinding<TControlValue>(ComboBox control, Func<TControlValue> backingPropertyGetter, Action<TControlValue> backingPropertySetter, EAccessibility accessibility = EAccessibility.Pushable | EAccessibility.Pullable)
		{
			AddBinding(Binding.Create(control, "SelectedValueChanged", "SelectedValue", backingPropertyGetter, backingPropertySetter, accessibility));
		}

		public void AddBinding(CheckedImageButton control, string backingPropertyName, EAccessibility accessibility = EAccessibility.Pushable | EAccessibility.Pullable)
		{
			AddBinding(Binding.Create<bool, bool>(control, "CheckedChanged", "Checked", () => BackingStore, backingPropertyName, accessibility));
		}

		public void AddBinding(CheckedImageButton control, Func<bool> backingPropertyGetter, Action<bool> backingPropertySetter, EAccessibility accessibility = EAccessibility.Pushable | EAccessibility.Pullable)
		{
			AddBinding(Binding.Create(control, "CheckedChanged", "Checked", backingPropertyGetter, backingPropertySetter, accessibility));
		}


		/// <summary>
		/// Replaces the combo's items with one ComboboxEnumItem per enum value, labelled by its
		/// description, then binds SelectedItem on SelectedIndexChanged. Pulling finds the item
		/// whose value equals the backing enum, or a default item when none matches. Pushing takes
		/// the selected item's value; with nothing selected, the default item yields
		/// default(TEnum).
		/// </summary>
		public void AddEnumBinding<TEnum>(ComboBox control, string backingPropertyName, EAccessibility accessibility = EAccessibility.Pushable | EAccessibility.Pullable) where TEnum : Enum
		{
			control.Items.Clear();
			control.DisplayMember = "description";
			control.ValueMember = "value";

			var items = infinity.helpers.Helpers.EnumerateEnum<TEnum>()
				.Select(v => new ComboboxEnumItem<TEnum> { value = v, description = v.GetDescription() })
				.ToArray();
			control.Items.AddRange(items.OfType<object>().ToArray());

			AddBinding(Binding.Create<TEnum, ComboboxEnumItem<TEnum>>(control, "SelectedIndexChanged", "SelectedItem", () => BackingStore, backingPropertyName, accessibility,
				v => items.Where(item => item.value.EnumEquals(v)).FirstOrDefault(),
				i => i.value
			));
		}

		/// <summary>
		/// Only swaps the store that the name-based bindings read and write; nothing is pulled, so
		/// call Pull to show the new values. Bindings made with an explicit getter and setter keep
		/// whatever they captured.
		/// </summary>
		public void RebindTo(TBackingStore backingStore)
		{
			BackingStore = backingStore;
		}
	}




	public class WatchConfigBinder
		: GUIBinder<WatchConfig>
	{
		internal WatchConfigBinder(WatchConfig backingstore)
			: base(backingstore)
		{
			// Changed events from the store given here re-pull every binding, throttled so that a
			// burst of changes yields one Pull after 100 ms with no new change. The subscription
			// stays on this store even after RebindTo.
			Observable.FromEventPattern<DataStoreBase<WatchConfig.Key>.ChangedEventArgs>(backingstore, "Changed").Throttle(TimeSpan.FromMilliseconds(100)).ObserveOnCurrent().Subscribe(e2 =>
				{
					Pull();
				});
		}

		public void AddOpMemBinding(CheckBox checkbox, WatchConfig config, PKCore.PK.EOpMemTypes memtype)
		{
			// Uses the config argument rather than BackingStore, so RebindTo does not affect it.
			// The checkbox shows whether the memtype flag is set, and toggling it calls
			// SetOpMemTypeSelection.
			AddBinding(checkbox, () => config.opMemTypes.HasFlag(memtype), value => config.SetOpMemTypeSelection(memtype, value));
		}
	}
}
