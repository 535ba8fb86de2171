/*
 * Shows a borderless, topmost notification window with the app title above a message, anchored to
 * the bottom-right of its screen's working area. Show fades it in, or pulses it if it is already
 * visible, and then starts a one-second timer. Dismiss fades it out and closes it, either when
 * that timer reaches TimeoutSeconds or when the window is clicked. OnPaint draws the content and
 * also enlarges the form to fit the text, which in turn repositions it.
 */
using System;
using System.Windows.Forms;
using System.Linq;
using System.Threading.Tasks;
using System.Drawing;

using infinity;
using static infinity.helpers.Extensions;
using static GUICore.Extensions;
using infinity.helpers;

namespace GUICore
{
	public class ToastPopup : Form
	{
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Each tick counts one second towards TimeoutSeconds. With the default of 5, Dismiss runs
		/// on the fifth tick.
		/// </summary>
		private readonly Timer dismissTimer = new Timer() { Interval = 1000 };

		public ushort TimeoutSeconds { get; set; } = 5;
		public bool AutoDismiss { get; set; } = true;

		public ToastPopup()
		{
			// The title font is cloned before InitializeComponent replaces Font, so the title
			// keeps the earlier default font.
			titleFont = (Font)Font.Clone();

			InitializeComponent();

			Opacity = 0;
			Location = Screen.PrimaryScreen.Bounds.Centre().toRect(Size).Location;

			SetStyle(ControlStyles.ResizeRedraw, true);
			TextChanged += (s, e) => Invalidate();

			dismissTimer.Tick += async (s, e) =>
			{
				// While AutoDismiss is off, the count stays at zero, so turning it back on
				// restarts the full timeout.
				if (!AutoDismiss)
					timeoutTicks = 0;
				else
				if (++timeoutTicks >= TimeoutSeconds) await Dismiss();
			};
		}

		public async Task Show()
		{
			// The timer is stopped during the fade so it cannot dismiss the window halfway through
			// the animation.
			dismissTimer.Stop();

			if (!Available)
			{
				Opacity = 0;
				Available = true;
				PositionToast();
				base.Show();
				while (Opacity < 1)
				{
					PositionToast();
					await TaskEx.Delay(10);
					Opacity += 0.1;
				}
			} else
			{
				// When the window is already visible, it dips to 0.5 opacity and back up, which
				// draws attention without hiding it.
				while (Opacity > 0.5)
				{
					PositionToast();
					await TaskEx.Delay(10);
					Opacity -= 0.1;
				}
				while (Opacity < 1)
				{
					PositionToast();
					await TaskEx.Delay(10);
					Opacity += 0.1;
				}
			}

			dismissTimer.Start();
		}

		private void PositionToast()
		{
			// The vertical offset scales with Opacity, so at 0.5 the window sits 5 pixels up and
			// at 1 it sits 10 pixels up, making it rise as it fades in.
			Location = Screen.FromHandle(Handle).WorkingArea
				.Corner(ERectangleCorner.BottomRight)
				.toRect(Size, ERectangleCorner.BottomRight)
				.WithOffset(-10, (int)(-10 * Opacity))
				.Location;
		}

		public async Task Dismiss()
		{
			dismissTimer.Stop();
			// This is cleared before the fade-out, so a Show call during the fade takes the
			// fade-in path.
			Available = false;
			while (Opacity > 0) { await TaskEx.Delay(10); Opacity -= 0.1; }
			Close();
		}

		public bool Available { get; private set; }

		private Size PaintString(Graphics g, string s, Rectangle bounds, Font font, TextFormatFlags tff)
		{
			var measure = TextRenderer.MeasureText(g, s, font, bounds.Size, tff);

			TextRenderer.DrawText(g, s, font, bounds,
			ForeColor, tff);

			return measure;
		}
		private const int BORDER_WIDTH = 4;
		private const int WS_EX_TOOLWINDOW = 0x00000080;

		protected override CreateParams CreateParams
		{
			get
			{
				CreateParams cp = base.CreateParams;
				// The tool-window extended style keeps the window out of the taskbar and the
				// Alt+Tab list.
				cp.ExStyle |= WS_EX_TOOLWINDOW;
				return cp;
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			e.Graphics.Clear(Color.LightSkyBlue);
			ControlPaint.DrawBorder3D(e.Graphics, ClientRectangle, Border3DStyle.Raised);

			var drawRectangle = ClientRectangle.Deflate(BORDER_WIDTH);

			Size valueSize;
			Size titleSize = PaintString(e.Graphics, Meta.AppTitle, drawRectangle.WithOffset(0, 1), titleFont,
				TextFormatFlags.SingleLine);
			drawRectangle = drawRectangle.Deflate(0, titleSize.Height + 4, 0, 0);
			ControlPaint.DrawBorder3D(e.Graphics, drawRectangle, Border3DStyle.Sunken);

			drawRectangle = drawRectangle.Deflate(2);
			using (var backBrush = new SolidBrush(BackColor)) e.Graphics.FillRectangle(backBrush, drawRectangle.Truncate(1));

			valueSize = PaintString(e.Graphics, Text, drawRectangle.WithOffset(0, -1), Font,
				TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);

			// Dynamic sizing
			var requiredSize = new Size(
				new[]
				{
					titleSize.Inflate(Padding).Width + 8,
					valueSize.Inflate(Padding).Width + 8,
					Width,
				}.Max(),
				new[]
				{
					titleSize.Height + valueSize.Height + Padding.Vertical + 16,
					Height,
				}.Max()
			);

			// Because of the Max calls, the form only grows and never shrinks. The resize fires
			// SizeChanged and, through ResizeRedraw, repaints.
			if (Size != requiredSize)
				Size = requiredSize;
		}

		private async void ToastPopup_MouseDown(object sender, MouseEventArgs e)
		{
			await Dismiss();
		}

		private void ToastPopup_SizeChanged(object sender, EventArgs e)
		{
			PositionToast();
		}

		private ushort timeoutTicks = 0;

		private Font titleFont;
		public Font TitleFont
		{
			get => titleFont;
			set { titleFont = value; Invalidate(); }
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// ToastPopup
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(11F, 24F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(186, 93);
			this.ControlBox = false;
			this.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Margin = new System.Windows.Forms.Padding(6);
			this.Name = "ToastPopup";
			this.Padding = new System.Windows.Forms.Padding(9);
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "ToastPopup";
			this.TopMost = true;
			this.SizeChanged += new System.EventHandler(this.ToastPopup_SizeChanged);
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ToastPopup_MouseDown);
			this.ResumeLayout(false);
		}
	}
}
