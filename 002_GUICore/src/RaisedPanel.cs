/*
 * A panel that paints only a raised 3D border around its client area; the container constructor
 * adds it to that container first.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace GUICore
{
	public partial class RaisedPanel : Panel
	{
		public RaisedPanel() => InitializeComponent();

		public RaisedPanel(IContainer container)
		{
			container.Add(this);
			InitializeComponent();
		}

		protected override void OnPaint(PaintEventArgs e) => ControlPaint.DrawBorder3D(e.Graphics, ClientRectangle, Border3DStyle.Raised);
	}
}
