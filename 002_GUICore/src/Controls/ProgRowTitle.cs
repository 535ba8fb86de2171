/*
 * Draws a row title: the text centred between small clickable items stacked at the top (close
 * button, lock icon) and at the bottom (checkbox, config and log buttons). Items are kept in a
 * dictionary keyed by PRTKey. Each item raises Changed when its state changes, and that recomputes
 * the minimum size and repaints. Mouse events on the control are passed to the visible items,
 * which track hover and press; buttons raise Clicked on release, and the control re-raises these
 * as its own events. OnPaint places every item, measures the title and refreshes minSize, which
 * GetPreferredSize returns for AutoSize layout.
 */
namespace GUICore.Controls {
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Drawing;
	using System.Linq;
	using System.Threading.Tasks;
	using System.Windows.Forms;
	using infinity.helpers;
	using Properties;
	using Button = System.Windows.Forms.Button;
	
	public class ProgRowTitle : Control, IRowTitle {
		public enum PRTKey {
			Close,
			Lock,
			Checkbox,
			Config,
			Log,
		}
		
		/// <summary>
		/// Keyed by PRTKey; AddItem replaces any item already stored under the same key.
		/// </summary>
		private readonly Dictionary<PRTKey, TitleItem> items = new Dictionary<PRTKey, TitleItem>();
		private Padding titlePadding;
		private Size minSize;
        private Size buttonSize = new Size(20,20);
        private readonly ColourFader colourFader;
        private bool locked;
        private bool canBeClosed = true;
        /// <summary>
        /// Measured title text inflated by titlePadding; it is only set in OnPaint, so it stays
        /// zero until the first paint.
        /// </summary>
        private Size titleSize;
        private IContainer components;
		public ProgRowTitle()
		{
			SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
			InitializeComponent();

            colourFader = new ColourFader(this);

            SizeChanged += (s, e) => {
							 CalcMinSize();
						 };

			// This handler runs only when OnMouseMove calls the base method, that is when no item
			// is hovered. While a button is held, only that button sees the move, so it can notice
			// the pointer leaving it.
			MouseMove += (s, e) => {
							 if (PressedButton != null)
								 PressedButton.OnMouseMove(e.Location);
							 else
								 foreach (var v in items.Values.Where(v => v.Visible))
									 v.OnMouseMove(e.Location);
						 };

			// Close and Lock keep the default Top alignment and every Index stays zero, so the
			// OrderBy in OnPaint does not reorder them.
			AddItem(PRTKey.Close, new ButtonItem(Resources.delete2));
			AddItem(PRTKey.Lock, new IconItem(Resources.padlock) { Visible = false });
			AddItem(PRTKey.Checkbox, new CheckboxItem { alignment = Alignment.Bottom, Checked = true });
			AddItem(PRTKey.Config, new ButtonItem(Resources.configure) { alignment = Alignment.Bottom });
			AddItem(PRTKey.Log, new ButtonItem(Resources.log) { alignment = Alignment.Bottom });

			MouseLeave += (s, e) => {
							  foreach (var i in items.Values.Where(i => i.Visible))
								  i.OnMouseLeave();
						  };

			// Clearing Pressed on each visible item is what lets a ButtonItem still under the
			// pointer raise Clicked.
			MouseUp += (s, e) => {
						  foreach (var i in items.Values.Where(i => i.Visible))
							  i.OnMouseUp(e.Location);
					  };
			((ButtonItem)items[PRTKey.Close]).Clicked += (s, e) => CloseClicked.Raise(this);
			((ButtonItem)items[PRTKey.Config]).Clicked += (s, e) => ConfigClicked.Raise(this);
			((ButtonItem)items[PRTKey.Log]).Clicked += (s, e) => LogButtonClicked.Raise(this);
			((CheckboxItem)items[PRTKey.Checkbox]).CheckedChanged += (s, e) => CheckedChanged.Raise(this);
			// Raised by the checkbox and by the Checked setter; an unchecked row turns light grey.
			CheckedChanged += (s, e) => { BackColor = ApparentBackColour; };
			AutoSize = true;
			// The item Size assignments in AddItem have already produced a minSize, so this grows
			// the control to at least that.
			SetSize();
			CalcMinSize();
		}

		/// <summary>
		/// Changed is subscribed before Size and Padding are set, so those assignments already
		/// recompute minSize.
		/// </summary>
		void AddItem(PRTKey key, TitleItem item) {
			item.Changed += (s, e) => {
								CalcMinSize();
								Invalidate();
							};
			item.Size = ButtonSize;
			item.Padding = new Padding(2);
			items[key] = item;
			Invalidate();
		}

		/// <summary>
		/// Only grows: each dimension is the larger of minSize and the current size.
		/// </summary>
		void SetSize() {
			Size = new Size(Math.Max(minSize.Width, Width), Math.Max(minSize.Height, Height));
		}

		/// <summary>
		/// The width covers the title and the widest item, visible or not. The height sums only the
		/// visible items, then adds the title and titlePadding before Inflate applies Padding.
		/// Example: Close, Checkbox, Config and Log visible at 20×20 give 80 plus the title height.
		/// </summary>
		void CalcMinSize() {
			if (items.IsNotEmpty())
				minSize = new Size(Math.Max(titleSize.Width, items.Values.MaxOr(b => b.Size.Width, Size.Width)), items.Values.Where(v => v.Visible).SumOr(b => b.Size.Height, 0) + titleSize.Height + titlePadding.Vertical).Inflate(Padding);
			else
				minSize = default(Size);
		}

		/// <summary>
		/// The fader receives the current Checked state along with the colour.
		/// </summary>
		public Task SetColour(Color colour) { return colourFader.SetControlColour(colour, Checked); }
		
        /// <summary>
        /// Close is hidden while locked or when closing is not allowed; the padlock shows exactly
        /// when locked.
        /// </summary>
        void EnableControls() {
			this[PRTKey.Close].Visible = CanBeClosed && !Locked;
			this[PRTKey.Lock].Visible = Locked;
		}

		/// <summary>
		/// Top items fill downward from the top edge and bottom items fill upward from the bottom
		/// edge. Example: with DisplayRectangle from Y=2 to Y=100, Close lands at 2, and Log, the
		/// last bottom item drawn, lands at 80 if it is 20 high.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			e.Graphics.Clear(BackColor);
			int tpY = DisplayRectangle.Top;
			int bpY = DisplayRectangle.Bottom;
			foreach (var i in items.Values.Where(v => v.Visible).OrderBy(i => i.Index)) {
				i.location.X = DisplayRectangle.Left;
				switch (i.alignment) {
					case Alignment.Top:
						i.location.Y = tpY;
						tpY += i.Size.Height;
						break;
					case Alignment.Bottom:
						bpY -= i.Size.Height;
						i.location.Y = bpY;
						break;
				}
				i.Paint(e.Graphics);
			}
            titleSize = TextRenderer.MeasureText(e.Graphics,Text, Font, new Size(Int32.MaxValue, Int32.MaxValue), TextFormatFlags.HorizontalCenter | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter | TextFormatFlags.PreserveGraphicsClipping | TextFormatFlags.NoPadding).Inflate(titlePadding);
			// The title fills the gap between the lowest top item and the highest bottom item,
			// falling back to the display edges when a side has no items.
			int maxT = items.Values.Where(v => v.Visible && v.alignment == Alignment.Top).MaxOr(v => v.Bounds.Bottom, DisplayRectangle.Top);
			int minB = items.Values.Where(v => v.Visible && v.alignment == Alignment.Bottom).MinOr(v => v.Bounds.Top, DisplayRectangle.Bottom);
			var titleBounds = new Rectangle(DisplayRectangle.Left, maxT, DisplayRectangle.Width, minB - maxT);
			TextRenderer.DrawText(e.Graphics, Text, Font, titleBounds, ForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter | TextFormatFlags.PreserveGraphicsClipping | TextFormatFlags.NoPadding);
			// Run after measuring, so the new titleSize reaches minSize; this does not resize the
			// control.
			CalcMinSize();
		}

		/// <summary>
		/// MouseMove listeners are notified only when the pointer is over no item.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e) {
			foreach (var i in items.Values.Where(i => i.Visible))
				i.OnMouseMove(e.Location);
			if (items.Values.None(i => i.hovered))
				base.OnMouseMove(e);
		}

		/// <summary>
		/// Every visible item sees the press, and Pressed ends up true only for the item under the
		/// point. The control's own MouseDown fires only when no item is hovered.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e) {
			foreach (var i in items.Values.Where(i => i.Visible))
				i.OnMouseDown(e.Location);
			if (items.Values.None(i => i.hovered))
				base.OnMouseDown(e);
		}

		public override Size GetPreferredSize(Size proposedSize) { return minSize; }

		public TitleItem this[PRTKey key] => items[key];

		public Padding TitlePadding {
			get => titlePadding;
			set {
				titlePadding = value;
				SetSize();
				Invalidate();
			}
		}

		/// <summary>
		/// CalcMinSize adds back the same Padding that is removed here.
		/// </summary>
		public override Rectangle DisplayRectangle => base.DisplayRectangle.Deflate(Padding);

        /// <summary>
        /// SingleOrDefault expects at most one pressed button.
        /// </summary>
        TitleItem PressedButton => items.Values.SingleOrDefault(b => b is ButtonItem {Pressed: true});
		
		[DefaultValue(true)]
		public bool Checked {
			// Setting Checked goes through the checkbox item, which raises CheckedChanged and
			// recolours the control.
			get => ((CheckboxItem)items[PRTKey.Checkbox]).Checked;
			set => ((CheckboxItem)items[PRTKey.Checkbox]).Checked = value;
		}

		public Size MinSize => minSize;

		public Control RowControl => (Control)this.ParentOfType<IRowControl>();


		/// <summary>
		/// An unset Colour falls back to SystemColors.Control.
		/// </summary>
		public Color ApparentBackColour => Checked ? Colour ?? SystemColors.Control : Color.LightGray;

		[DefaultValue(true)]
		public bool ShowConfigButton {
			get => items[PRTKey.Config].Visible;
			set => items[PRTKey.Config].Visible = value;
		}
        public Color? Colour {
			get => colourFader.BoundControlColour;
			set => colourFader.BoundControlColour = value;
		}
        public Size ButtonSize {
            get => buttonSize;
            set {
                buttonSize = value;
                // Every item is resized, not only the buttons, and each resize raises Changed.
                foreach (var b in items.Values)
                    b.Size = value;
                Invalidate();
            }
        }
        [DefaultValue(false)]
        public bool Locked {
            get => locked;
            set {
                locked = value;
                EnableControls();
                Invalidate();
            }
        }

        [DefaultValue(true)]
        public bool CanBeClosed {
            get => canBeClosed;
            set {
                canBeClosed = value;
                EnableControls();
                Invalidate();
            }
        }
        public event EventHandler CloseClicked;
		public event EventHandler ConfigClicked;
		public event EventHandler CheckedChanged;
        public event EventHandler LogButtonClicked;

        protected override void Dispose(bool disposing) {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        void InitializeComponent() {
            components = new Container();
        }

        event EventHandler IRowTitle.SizeChanged {
            add => SizeChanged += value;
            remove => SizeChanged -= value;
        }

        int IRowTitle.Width {
            get => Width;
            set => Width = value;
        }

        #region Nested Types

        public enum Alignment {
			Top,
			Bottom,
		}

		/// <summary>
		/// Every property setter raises Changed so the owner recomputes its size and repaints; the
		/// location and alignment fields do not raise it.
		/// </summary>
		public abstract class TitleItem {
			internal Alignment alignment;
			bool visible = true;
			Padding padding;
			internal Point location = new Point();
			internal bool hovered;
			internal bool pressed;
			internal bool released;
			internal bool toggled;
			private Size size = new Size(10,10);
			internal abstract void Paint(Graphics g);
		    int index;

			protected void RaiseChanged() { Changed.Raise(this); }

			/// <summary>
			/// When hovered, a pressed item gets dark inner lines on its top and left edges, and an
			/// unpressed one gets an ivory fill. Both get a black outline.
			/// </summary>
			protected void DrawButtonState(Graphics g) {
				if (hovered) {
					if (pressed) {
						using (var pen = new Pen(Color.FromArgb(120, Color.Black))) {
							g.DrawLine(pen, Bounds.X + 1, Bounds.Y + 1, Bounds.Right - 1, Bounds.Y + 1);
							g.DrawLine(pen, Bounds.X + 1, Bounds.Y + 2, Bounds.X + 1, Bounds.Bottom - 1);
						}
					}
					else
						g.FillRectangle(Brushes.Ivory, Bounds.Truncate(1));

					g.DrawRectangle(Pens.Black, Bounds.Truncate(1));
				}
			}
			internal event EventHandler Changed;

			/// <summary>
			/// With no location, or one outside Bounds, Hovered becomes false.
			/// </summary>
			internal virtual void OnMouseMove(Point? location = null) { Hovered = location.HasValue && Bounds.Contains(location.Value); }
			internal virtual void OnMouseDown(Point pt) { Pressed = Bounds.Contains(pt); }
			internal virtual void OnMouseUp(Point pt) { Pressed = false; }
			internal void OnMouseLeave() { Pressed = Hovered = false; }

			public bool Hovered {
				get => hovered;
                private set {
					hovered = value;
					RaiseChanged();
				}
			}

			public virtual bool Pressed {
				get => pressed;
                protected set {
					pressed = value;
					RaiseChanged();
				}
			}

			internal Size Size {
				get => size;
                set {
					size = value;
					RaiseChanged();
				}
			}

			internal Rectangle Bounds => new Rectangle(location, Size);

            public int Index {
                get => index;
                set {
                    index = value;
                    RaiseChanged();
                }
            }

            public bool Visible {
				get => visible;
                set {
					visible = value;
					// The fields are cleared directly, so hiding an item raises only the single
					// Changed below.
					if (!visible)
						pressed = hovered = false;
					RaiseChanged();
				}
			}

			internal Padding Padding {
				get => padding;
                set {
					padding = value;
					RaiseChanged();
				}
			}

        }
        public class IconItem : TitleItem {
            protected readonly Image image;
            internal IconItem(Image image) { this.image = image; }

            internal override void Paint(Graphics g) { g.DrawImageCentred(image, Bounds.Centre()); }
        }

		public class ButtonItem : IconItem {
			internal event EventHandler Clicked;
            internal ButtonItem(Image image) : base(image) { }

			internal override void Paint(Graphics g) {
				DrawButtonState(g);
				// While pressed, the icon shifts one pixel right and down.
				g.DrawImageCentred(image, Bounds.Centre().Adjust(pressed ? 1 : 0, pressed ? 1 : 0));
			}

			public override bool Pressed {
				get => base.Pressed;
				protected set {
					// A click is raised when Pressed is cleared while the pointer is still over
					// the button it was pressed on, that is, on release.
					if (!value && pressed && hovered)
						Clicked.Raise(this);
					base.Pressed = value;
				}
			}

        }

        public class CheckboxItem : TitleItem {
			bool @checked;
			internal event EventHandler CheckedChanged;

			/// <summary>
			/// The checkbox toggles on press inside its bounds, not on release.
			/// </summary>
			internal override void OnMouseDown(Point pt) {
				base.OnMouseDown(pt);
				if (Bounds.Contains(pt))
					Checked = !Checked;
			}

			public bool Checked {
				get => @checked;
                // CheckedChanged is raised on every assignment, even when the value is the same.
                internal set {
					@checked = value;
					CheckedChanged.Raise(this);
					RaiseChanged();
				}
			}

			internal override void Paint(Graphics g) {
				DrawButtonState(g);
				g.DrawImageCentred(@checked ? Resources.retro_checked : Resources.retro_unchecked, Bounds.Deflate(Padding).Centre());
			}

		}

		/// <summary>
		/// Adds nothing beyond ButtonItem.
		/// </summary>
		public class PopupMenuButtonBehaviour : ButtonItem {
			internal PopupMenuButtonBehaviour(Image image) : base(image) { }
		}

        #endregion
    }
}
