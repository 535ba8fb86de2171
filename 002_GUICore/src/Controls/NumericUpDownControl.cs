/*
 * The spin buttons do nothing while ReadOnly, and a Value set through this type is clamped, so 150
 * with Maximum 100 stores 100.
 */
using System.Windows.Forms;

namespace GUICore.Controls
{
	public class NumericUpDownControl : NumericUpDown
	{
		public override void DownButton()
		{
			if (!this.ReadOnly) base.DownButton();
		}

		public override void UpButton()
		{
			if (!this.ReadOnly) base.UpButton();
		}

		private decimal Constrain( decimal value )
		{
			if ( value < this.Minimum ) value = this.Minimum ;
			if ( value > this.Maximum ) value = this.Maximum ;
			return value ;
		}
		
		/// <summary>
		/// This hides the base Value rather than overriding it, so assignments through a
		/// NumericUpDown reference skip the clamp.
		/// </summary>
		new public decimal Value
		{
			get { return( base.Value ) ; }
			set { base.Value = Constrain( value ) ; }
		}		
	}
}
