/*
 * Defines a tab-style radio button that rebuilds its hover and pressed background images whenever
 * its handle is created or its size changes. Each image is a dark rounded rectangle with a blue
 * bar along the top edge. The hover version uses the same colors at about half alpha. After a
 * resize, the button replays a mouse-up event with the current mouse state.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Zenvitor.Infrastructure;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.VideoConverter.Controls.WControl;
using Zenvitor.Infrastructure.Utility;


// ReSharper disable once CheckNamespace
namespace Zenvitor.VideoConverter.WControl
{
/// <summary>
/// 单选按钮
/// </summary>
sealed class WImageRadioButtonMvTab : WImageRadioButton
{
	public WImageRadioButtonMvTab()
	{
		{
			// Button appearance draws the radio button as a push-style tab instead of a circle
			// with a label.
			Appearance = Appearance.Button;
			ForeColor = Color.FromArgb(0xCD, 0xCF, 0xD2);
			Dock = DockStyle.Fill;
			AutoSize = true;
			MinimumSize = new Size(0x40, 0);
			TextAlign = ContentAlignment.MiddleCenter;
			Padding = new Padding(0x08, 0, 0x08, 0);
			Font = GlobalFonts.Font14;

			// UI大小改变
			EventHandler sizeChanged = delegate(object sender, EventArgs args)
				{
					// One handler serves both HandleCreated and SizeChanged, so the images always
					// match the current client size and DPI.
					var rb = sender as WImageRadioButton;
					if (rb != null)
					{
						var rec = rb.ClientRectangle;
						// A Bitmap cannot have a zero width or height, so the images are not
						// rebuilt while the control is collapsed.
						if (rec.Width > 0x0 && rec.Height > 0x0)
						{
							float scaleX, scaleY;
							DpiEx.RefreshDpi(rb, out scaleX, out scaleY);

							using (var bitmap = new Bitmap(rec.Width, rec.Height))
							{
								using (var g = Graphics.FromImage(bitmap))
								{
									g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
									g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.Half;
									g.DrawRoundRectangle(new RoundRectangleArgs
										{
											Rectangle = rec,
											ScaleX = scaleX,
											ScaleY = scaleY,
											DrawBackground = true,
											BackgroundBrush = new SolidBrush(Color.FromArgb(0x7F, 0x24, 0x2A, 0x31))
										});
									// The line is 2*scaleY thick and centered at y = scaleY, so it
									// covers the top edge from 0 down to 2*scaleY. At scaleY 1.5,
									// for example, it is a 3 px bar covering rows 0 to 3.
									var h = 2 * scaleY;
									g.DrawLine(new Pen(Color.FromArgb(0x7F, 0x1C, 0xA3, 0xE9), h), new PointF(0, scaleY), new PointF(rec.Width, scaleY));
								}
								// The bitmap is cloned because the using block disposes the
								// original as soon as it ends.
								rb.BackgroundHoverImage = (Image) bitmap.Clone();
							}
							using (var bitmap = new Bitmap(rec.Width, rec.Height))
							{
								using (var g = Graphics.FromImage(bitmap))
								{
									g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
									g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.Half;
									g.DrawRoundRectangle(new RoundRectangleArgs
										{
											Rectangle = rec,
											ScaleX = scaleX,
											ScaleY = scaleY,
											DrawBackground = true,
											BackgroundBrush = new SolidBrush(Color.FromArgb(0x24, 0x2A, 0x31))
										});
									var h = 2 * scaleY;
									g.DrawLine(new Pen(Color.FromArgb(0x1C, 0xA3, 0xE9), h), new PointF(0, scaleY), new PointF(rec.Width, scaleY));
								}
								rb.BackgroundDownImage = (Image) bitmap.Clone();
							}
							rb.Invalidate();
						}
					}
				};
			// HandleCreated builds the first images once the control has a real size and DPI.
			HandleCreated += sizeChanged;
			SizeChanged += delegate(object sender, EventArgs args)
			{
				sizeChanged(sender, args);
				var mousePos = Control.MousePosition;
				// The mouse-up is built from the current buttons, a click count of 1, and
				// Control.MousePosition, which is in screen coordinates.
				OnMouseUp(new MouseEventArgs(Control.MouseButtons, 0x01, mousePos.X, mousePos.Y, 0));
			};
		}
	}
}
}
