using System.Drawing;
using System.Drawing.Drawing2D;

namespace RalmeMex
{
	/// <summary>The parts of the window that ColorSet paints.</summary>
	public enum ColorTarget
	{
		Menubar,
		Title
	}

	/// <summary>The console's colours: the gradients of the menu bar and of the panel titles, and the panels' border.</summary>
	public class ColorSet
	{
		public static ColorSet Current = new ColorSet();

		public Color Border = Color.FromArgb(170, 180, 195);
		public Color MenubarTop = Color.FromArgb(250, 251, 253);
		public Color MenubarBottom = Color.FromArgb(222, 228, 238);
		public Color TitleTop = Color.FromArgb(244, 246, 250);
		public Color TitleBottom = Color.FromArgb(214, 221, 232);

		/// <summary>Fills the rectangle with the target's gradient, top to bottom.</summary>
		public void Paint(Graphics g, Rectangle rect, ColorTarget target)
		{
			if (rect.Width <= 0 || rect.Height <= 0)
				return;
			Color top = target == ColorTarget.Menubar ? MenubarTop : TitleTop;
			Color bottom = target == ColorTarget.Menubar ? MenubarBottom : TitleBottom;
			using (LinearGradientBrush brush = new LinearGradientBrush(rect, top, bottom, LinearGradientMode.Vertical))
				g.FillRectangle(brush, rect);
		}

		/// <summary>Draws the border inside the rectangle, width pixels wide.</summary>
		public void PaintBorder(Graphics g, Rectangle rect, int width)
		{
			using (Pen pen = new Pen(Border, width))
			{
				pen.Alignment = PenAlignment.Inset;
				g.DrawRectangle(pen, rect.X, rect.Y, rect.Width - 1, rect.Height - 1);
			}
		}
	}
}
