using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Licensing
{
	/// <summary>
	/// Hidden from IntelliSense and, through State, from the designer property grid.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal class StatusPanel : Control
	{
		private PostClient state = new PostClient();

		public StatusPanel()
		{
		}

		[Browsable(false)]
		public PostClient State
		{
			get
			{
				try
				{
					return state;
				}
				catch (Exception ex)
				{
					ErrorReporter.Report(ex, this);
					throw;
				}
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			try
			{
				base.OnPaint(e);
				// Drawn after base.OnPaint so the text appears over the background, inset 4 pixels
				// from the top-left corner.
				e.Graphics.DrawString("System Design Mode", Font, SystemBrushes.WindowText, new PointF(4f, 4f));
			}
			catch (Exception ex)
			{
				ErrorReporter.Report(ex, this, e);
				throw;
			}
		}
	}
}
