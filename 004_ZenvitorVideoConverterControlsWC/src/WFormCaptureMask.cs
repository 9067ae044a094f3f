/*
 * Shows a darkened mask over a parent control with a clear target rectangle the user can move and
 * resize, and converts that rectangle between window pixels and the source's pixel space.
 * _targetRectangle holds it in client coordinates and displayed orientation; the TargetRectangle
 * getter undoes RotateFlip, scales to SourceOriginalSize and clamps, and the setter clamps, scales
 * and reapplies the orientation. Mouse down picks a hit zone, mouse move turns the drag into a new
 * rectangle sent through the setter, and mouse up ends it. Painting, hit testing and cursor choice
 * all use that window rectangle widened by EdgeThickness.
 */
namespace Zenvitor.VideoConverter.Controls.WControl
{
	using Zenvitor.Infrastructure;
	using Zenvitor.Infrastructure.Extension;
	using Zenvitor.Infrastructure.NativeMethod;
	using System;
	using System.Drawing;
	using System.Linq.Expressions;
	using System.Timers;
	using System.Windows.Forms;
	using Timer = System.Threading.Timer;

	public class WFormCaptureMask : WShadowWindow
	{
		/// <summary>
		/// Client-space mouse position at the left-button press; MouseMove subtracts it from the
		/// current position to get the drag offset.
		/// </summary>
		private Point _ptMouseDown;
		private RotateFlipType _rotateFlip;
		/// <summary>
		/// Set once InitialTargetRectangle is assigned and never cleared here; ResetTargetRectangle
		/// checks it to prefer the initial rectangle.
		/// </summary>
		private bool _isSetInitialTargetRectangle;
		/// <summary>
		/// Copy of _targetRectangle taken at the press; the drag offset is always applied to this
		/// copy, so offsets do not pile up across successive moves.
		/// </summary>
		private RectangleF _ptOriginalBounds;
		/// <summary>
		/// Last value handed to the TargetRectangle setter, before any clamping; Shown and
		/// SizeChanged replay it so the window rectangle is rebuilt for the new client size.
		/// </summary>
		private RectangleF _targetRectangleReal;

		private RectangleF _initialTargetRectangle;
		/// <summary>
		/// Target in window client coordinates and displayed orientation; painting, hit testing and
		/// the mouse handlers read it directly, while the public property converts it. Empty means
		/// nothing has been stored yet.
		/// </summary>
		[CLSCompliant(false)]
		protected RectangleF _targetRectangle;

		/// <summary>
		/// Zone grabbed at the last left-button press; NoWhere means no drag is in progress, so
		/// MouseMove only updates the cursor.
		/// </summary>
		[CLSCompliant(false)]
		protected NativeMethods.HitTests HtMouseDown { get; private set; }

		/// <summary>
		/// 初始目标区域，目标区域重置后显示该区域
		/// </summary>
		public virtual RectangleF InitialTargetRectangle
		{
			get
			{
				return _initialTargetRectangle;
			}

			// Assigning also applies the value at once through TargetRectangle, so it is clamped
			// and scaled and may raise TargetRectangleChanged.
			set
			{
				_initialTargetRectangle = value;
				_isSetInitialTargetRectangle = true;
				TargetRectangle = value;
			}
		}

		/// <summary>
		/// 获取或设置目标区域
		/// </summary>
		public virtual RectangleF TargetRectangle
		{
			// Converts the stored window rectangle into source pixel coordinates. With nothing
			// stored it returns the whole OriginalSize area, or the client area when OriginalSize
			// has a zero side; those early results skip scaling and rounding.
			get
			{
				var wndRectangle = ClientRectangle;
				var targetRectangle = _targetRectangle;

				if(targetRectangle.IsEmpty)
				{
					if(OriginalSize.Width != 0 && OriginalSize.Height != 0)
					{
						return new RectangleF(PointF.Empty, OriginalSize);
					}
					else
						return wndRectangle;
				}

				// Without an OriginalSize the stored rectangle is returned unchanged, still in
				// window coordinates.
				if(OriginalSize.Width == 0 || OriginalSize.Height == 0)
					return targetRectangle;

				// Undoes the orientation so the rectangle lines up with the unrotated source.
				// Example for Rotate90FlipNone in a 540-wide window: stored (100, 50, 200, 80) has
				// Right 300, so it becomes (50, 240, 80, 200), with width and height swapped.
				switch(RotateFlip)
				{
					case RotateFlipType.Rotate90FlipNone:
						targetRectangle = new RectangleF(targetRectangle.Top, wndRectangle.Width - targetRectangle.Right, targetRectangle.Height, targetRectangle.Width);
						break;
					case RotateFlipType.Rotate180FlipNone:
						targetRectangle = new RectangleF(new PointF(wndRectangle.Width - targetRectangle.Right, wndRectangle.Height - targetRectangle.Bottom), targetRectangle.Size);
						break;
					case RotateFlipType.Rotate270FlipNone:
						targetRectangle = new RectangleF(wndRectangle.Height - targetRectangle.Bottom, targetRectangle.Left, targetRectangle.Height, targetRectangle.Width);
						break;
					case RotateFlipType.RotateNoneFlipX:
						targetRectangle = new RectangleF(new PointF(wndRectangle.Width - targetRectangle.Right, targetRectangle.Top), targetRectangle.Size);
						break;//=Rotate180FlipY
					case RotateFlipType.Rotate90FlipX://=Rotate270FlipY
						targetRectangle = new RectangleF(wndRectangle.Height - targetRectangle.Bottom, wndRectangle.Width - targetRectangle.Right, targetRectangle.Height, targetRectangle.Width);
						break;
					case RotateFlipType.Rotate180FlipX://=Rotate0FlipY
						targetRectangle = new RectangleF(new PointF(targetRectangle.Left, wndRectangle.Height - targetRectangle.Bottom), targetRectangle.Size);
						break;
					case RotateFlipType.Rotate270FlipX://=Rotate90FlipY
						targetRectangle = new RectangleF(targetRectangle.Top, targetRectangle.Left, targetRectangle.Height, targetRectangle.Width);
						break;
					default:
						break;
				}

				// Scales window pixels up to source pixels; in the 90 and 270 cases the source
				// width pairs with the window height, since the window shows the source on its
				// side. Example: a 1920x1080 source in a 960x540 unrotated window gives ratios 2
				// and 2, so (100, 50, 200, 80) becomes (200, 100, 400, 160).
				if(SourceOriginalSize.Width != 0 && SourceOriginalSize.Height != 0)
				{
					var ratioX = 1M;
					var ratioY = 1M;

					switch(RotateFlip)
					{
						case RotateFlipType.RotateNoneFlipNone:
						case RotateFlipType.Rotate180FlipNone:
						case RotateFlipType.RotateNoneFlipX:
						case RotateFlipType.Rotate180FlipX:
							ratioX = (decimal)SourceOriginalSize.Width / wndRectangle.Width;
							ratioY = (decimal)SourceOriginalSize.Height / wndRectangle.Height;
							break;
						case RotateFlipType.Rotate90FlipNone:
						case RotateFlipType.Rotate270FlipNone:
						case RotateFlipType.Rotate90FlipX:
						case RotateFlipType.Rotate270FlipX:
							ratioX = (decimal)SourceOriginalSize.Width / wndRectangle.Height;
							ratioY = (decimal)SourceOriginalSize.Height / wndRectangle.Width;
							break;
					}

					targetRectangle = new RectangleF(
					(float)((decimal)targetRectangle.X * ratioX),
					(float)((decimal)targetRectangle.Y * ratioY),
					(float)((decimal)targetRectangle.Width * ratioX),
					(float)((decimal)targetRectangle.Height * ratioY));

					var sourceRectangle = new RectangleF(PointF.Empty, SourceOriginalSize);

					// Clamps into the source: a side longer than the source is cut to the source
					// size and pinned to its edge, a rectangle sticking out left or top is moved
					// in, and one sticking out right or bottom is shifted back by the overflow
					// while keeping its size.
					if(targetRectangle.Width > sourceRectangle.Width)
						targetRectangle = new RectangleF(sourceRectangle.Left, targetRectangle.Top, sourceRectangle.Width, targetRectangle.Height);
					if(targetRectangle.Height > sourceRectangle.Height)
						targetRectangle = new RectangleF(targetRectangle.Left, sourceRectangle.Top, targetRectangle.Width, sourceRectangle.Height);

					if(targetRectangle.Left < sourceRectangle.Left)
						targetRectangle = new RectangleF(new PointF(sourceRectangle.Left, targetRectangle.Top), targetRectangle.Size);
					if(targetRectangle.Top < sourceRectangle.Top)
						targetRectangle = new RectangleF(new PointF(targetRectangle.Left, sourceRectangle.Top), targetRectangle.Size);
					if(targetRectangle.Right > sourceRectangle.Right)
						targetRectangle = new RectangleF(new PointF(targetRectangle.Left - (targetRectangle.Right - sourceRectangle.Right), targetRectangle.Top), targetRectangle.Size);
					if(targetRectangle.Bottom > sourceRectangle.Bottom)
						targetRectangle = new RectangleF(new PointF(targetRectangle.Left, targetRectangle.Top - (targetRectangle.Bottom - sourceRectangle.Bottom)), targetRectangle.Size);
				}

				// Rounds position and size to whole source pixels, so callers never see fractions
				// left by the scaling.
				return Rectangle.Round(targetRectangle);
			}

			// Takes a rectangle in source coordinates and stores its window-space equivalent,
			// running the getter's steps in reverse: clamp, scale down, then apply the
			// orientation.
			set
			{
				// Kept before clamping so a later resize can replay the caller's own request.
				_targetRectangleReal = value;

				var wndRectangle = ClientRectangle;
				var targetRectangle1 = value;
				// Same clamp as the getter, done in source coordinates. Example with a 1920x1080
				// source: (1800, 0, 300, 200) ends at Right 2100, so Left moves back by 180 to
				// 1620.
				var sourceRectangle = new RectangleF(PointF.Empty, SourceOriginalSize);
				if(targetRectangle1.Width > sourceRectangle.Width)
					targetRectangle1 = new RectangleF(sourceRectangle.Left, targetRectangle1.Top, sourceRectangle.Width, targetRectangle1.Height);
				if(targetRectangle1.Height > sourceRectangle.Height)
					targetRectangle1 = new RectangleF(targetRectangle1.Left, sourceRectangle.Top, targetRectangle1.Width, sourceRectangle.Height);

				if(targetRectangle1.Left < sourceRectangle.Left)
					targetRectangle1 = new RectangleF(new PointF(sourceRectangle.Left, targetRectangle1.Top), targetRectangle1.Size);
				if(targetRectangle1.Top < sourceRectangle.Top)
					targetRectangle1 = new RectangleF(new PointF(targetRectangle1.Left, sourceRectangle.Top), targetRectangle1.Size);
				if(targetRectangle1.Right > sourceRectangle.Right)
					targetRectangle1 = new RectangleF(new PointF(targetRectangle1.Left - (targetRectangle1.Right - sourceRectangle.Right), targetRectangle1.Top), targetRectangle1.Size);
				if(targetRectangle1.Bottom > sourceRectangle.Bottom)
					targetRectangle1 = new RectangleF(new PointF(targetRectangle1.Left, targetRectangle1.Top - (targetRectangle1.Bottom - sourceRectangle.Bottom)), targetRectangle1.Size);

				if(SourceOriginalSize.Width != 0 && SourceOriginalSize.Height != 0)
				{
					var ratioX = 1M;
					var ratioY = 1M;

					// Ratios are the getter's inverted, window over source; with a 1920x1080
					// source in a 960x540 window, (1620, 0, 300, 200) becomes (810, 0, 150, 100).
					switch(RotateFlip)
					{
						case RotateFlipType.RotateNoneFlipNone:
						case RotateFlipType.Rotate180FlipNone:
						case RotateFlipType.RotateNoneFlipX:
						case RotateFlipType.Rotate180FlipX:
							ratioX = (decimal)ClientRectangle.Width / SourceOriginalSize.Width;
							ratioY = (decimal)ClientRectangle.Height / SourceOriginalSize.Height;
							break;
						case RotateFlipType.Rotate90FlipNone:
						case RotateFlipType.Rotate270FlipNone:
						case RotateFlipType.Rotate90FlipX:
						case RotateFlipType.Rotate270FlipX:
							ratioX = (decimal)ClientRectangle.Height / SourceOriginalSize.Width;
							ratioY = (decimal)ClientRectangle.Width / SourceOriginalSize.Height;
							break;
					}

					targetRectangle1 = new RectangleF(
					(float)((decimal)targetRectangle1.X * ratioX),
					(float)((decimal)targetRectangle1.Y * ratioY),
					(float)((decimal)targetRectangle1.Width * ratioX),
					(float)((decimal)targetRectangle1.Height * ratioY));

					// Turns the scaled rectangle into displayed orientation; each case inverts the
					// matching getter case. Example for Rotate90FlipNone in a 540-wide window:
					// (50, 240, 80, 200) has Bottom 440, giving (100, 50, 200, 80).
					switch(RotateFlip)
					{
						case RotateFlipType.RotateNoneFlipNone:
							break;
						case RotateFlipType.Rotate90FlipNone:
							targetRectangle1 = new RectangleF(wndRectangle.Width - targetRectangle1.Bottom, targetRectangle1.Left, targetRectangle1.Height, targetRectangle1.Width);
							break;
						case RotateFlipType.Rotate180FlipNone:
							targetRectangle1 = new RectangleF(new PointF(wndRectangle.Width - targetRectangle1.Right, wndRectangle.Height - targetRectangle1.Bottom), targetRectangle1.Size);
							break;
						case RotateFlipType.Rotate270FlipNone:
							targetRectangle1 = new RectangleF(targetRectangle1.Top, wndRectangle.Height - targetRectangle1.Right, targetRectangle1.Height, targetRectangle1.Width);
							break;
						case RotateFlipType.RotateNoneFlipX:
							targetRectangle1 = new RectangleF(new PointF(wndRectangle.Width - targetRectangle1.Right, targetRectangle1.Top), targetRectangle1.Size);
							break;//=Rotate180FlipY
						case RotateFlipType.Rotate90FlipX://=Rotate270FlipY
							targetRectangle1 = new RectangleF(wndRectangle.Width - targetRectangle1.Bottom, wndRectangle.Height - targetRectangle1.Right, targetRectangle1.Height, targetRectangle1.Width);
							break;
						case RotateFlipType.Rotate180FlipX://=Rotate0FlipY
							targetRectangle1 = new RectangleF(new PointF(targetRectangle1.Left, wndRectangle.Height - targetRectangle1.Bottom), targetRectangle1.Size);
							break;
						case RotateFlipType.Rotate270FlipX://=Rotate90FlipY
							targetRectangle1 = new RectangleF(targetRectangle1.Top, targetRectangle1.Left, targetRectangle1.Height, targetRectangle1.Width);
							break;
						default:
							break;
					}
				}
				// Only a real change in window space repaints and notifies, so assigning an equal
				// value again is silent. The old value is read through the getter before the field
				// changes, so both event values are in source coordinates.
				if(_targetRectangle != targetRectangle1)
				{
					var oldValue = TargetRectangle;
					_targetRectangle = targetRectangle1;
					RePaint();
					OnPropertyChanged(() => TargetRectangle);

					// The new value is read back through the getter, so subscribers get the
					// clamped, rounded result rather than the assigned value.
					var handler = TargetRectangleChanged;
					if(handler != null)
						handler(this, new TargetRectangleChangedEventArgs(oldValue, TargetRectangle));
				}
			}
		}

		public RotateFlipType RotateFlip
		{
			get
			{
				return _rotateFlip;
			}
			// TargetRectangle is read before _rotateFlip changes, capturing it in source
			// coordinates under the old orientation; reassigning it after OriginalSize is updated
			// rebuilds the window rectangle for the new one. Reading it after the change would
			// apply the wrong mapping to the stored rectangle.
			set
			{
				var targetRectangle = TargetRectangle;
				_rotateFlip = value;

				// BeginRePaint and EndRePaint are paired through try/finally, so EndRePaint runs
				// even if an assignment throws.
				BeginRePaint();
				try
				{
					// OriginalSize takes the source size, with width and height swapped for the 90
					// and 270 cases.
					switch(value)
					{
						case RotateFlipType.RotateNoneFlipNone:
						case RotateFlipType.Rotate180FlipNone:
						case RotateFlipType.RotateNoneFlipX:
						case RotateFlipType.Rotate180FlipX:
							OriginalSize = new Size(SourceOriginalSize.Width, SourceOriginalSize.Height);
							break;
						case RotateFlipType.Rotate90FlipNone:
						case RotateFlipType.Rotate270FlipNone:
						case RotateFlipType.Rotate90FlipX:
						case RotateFlipType.Rotate270FlipX:
							OriginalSize = new Size(SourceOriginalSize.Height, SourceOriginalSize.Width);
							break;
					}

					TargetRectangle = targetRectangle;
				}
				finally
				{
					EndRePaint();
				}
			}
		}

		/// <summary>
		/// When true, WndProc reports points outside the widened target as HTTRANSPARENT.
		/// </summary>
		public bool Transparent { get; set; }
		/// <summary>
		/// Half-width of the grab band on each side: a band runs from the edge minus this value to
		/// the edge plus it.
		/// </summary>
		public Padding EdgeThickness { get; set; }
		/// <summary>
		/// Smallest width and height that edge and corner drags can leave.
		/// </summary>
		public Size MinSize { get; set; }

		public event EventHandler<TargetRectangleChangedEventArgs> TargetRectangleChanged;

		/// <summary>
		/// Sets default looks, places the mask over the parent control's window rectangle, and
		/// wires the mouse and reset handlers.
		/// </summary>
		public WFormCaptureMask(Control parentControl)
			: base(parentControl)
		{
			Transparent = true;
			MinSize = new Size(9, 9);
			EdgeThickness = new Padding(6);
			CornerRadiusFactor = 1F;
			CornerRadius = ArcRadius.Empty;
			CornerRadiusAdjust = ArcRadius.Empty;
			Thickness = 0;
			Font = GlobalFonts.Font12;
			BackColor = Color.FromArgb(221, Color.Black);
			ForeColor = Color.FromArgb(102, 204, 255);//#66CCFF

			// GetWindowRect gives the parent's bounds in screen coordinates.
			var rcParent = new NativeMethods.RECT();
			NativeMethods.GetWindowRect(ParentControl.Handle, ref rcParent);
			Bounds = rcParent;

			// While dragging, builds a new rectangle from the press; otherwise picks a cursor from
			// where the pointer sits relative to the target edges.
			MouseMove += (sender, args) =>
				{
					var frameMask = sender as WFormCaptureMask;
					if(frameMask != null)
					{
						if(frameMask.Enabled)
						{
							var rcTarget = frameMask._targetRectangle;

							if(frameMask.HtMouseDown != NativeMethods.HitTests.NoWhere)
							{
								// New position is the rectangle at the press plus the mouse travel
								// since the press; ptRightBottom is the matching far corner for
								// right and bottom drags.
								var rcOriginalBounds = frameMask._ptOriginalBounds;
								var ptLocation = rcOriginalBounds.Location + (Size)args.Location - (Size)frameMask._ptMouseDown;
								var ptRightBottom = ptLocation + rcOriginalBounds.Size;

								float left = rcTarget.Left, top = rcTarget.Top, right = rcTarget.Right, bottom = rcTarget.Bottom;
								var wndRectangle = frameMask.ClientRectangle;

								// Each case moves only the grabbed sides. A body drag keeps the
								// size and stays inside the client area; an edge drag stops at the
								// client edge and at MinSize from the opposite side. Example:
								// Right 300, MinSize 9, left edge dragged to X 320 gives Left =
								// min(320, 291) = 291.
								switch(frameMask.HtMouseDown)
								{
									case NativeMethods.HitTests.Client:
										left = Math.Max(wndRectangle.Left, Math.Min(ptLocation.X, wndRectangle.Right - rcTarget.Width));
										top = Math.Max(wndRectangle.Top, Math.Min(ptLocation.Y, wndRectangle.Bottom - rcTarget.Height));
										right = left + rcTarget.Width;
										bottom = top + rcTarget.Height;
										break;
									case NativeMethods.HitTests.Left:
										left = Math.Max(wndRectangle.Left, Math.Min(ptLocation.X, rcTarget.Right - frameMask.MinSize.Width));
										break;
									case NativeMethods.HitTests.Right:
										right = Math.Max(rcTarget.Left + frameMask.MinSize.Width, Math.Min(ptRightBottom.X, wndRectangle.Right));
										break;
									case NativeMethods.HitTests.Top:
										top = Math.Max(wndRectangle.Top, Math.Min(ptLocation.Y, rcTarget.Bottom - frameMask.MinSize.Height));
										break;
									case NativeMethods.HitTests.TopLeft:
										left = Math.Max(wndRectangle.Left, Math.Min(ptLocation.X, rcTarget.Right - frameMask.MinSize.Width));
										top = Math.Max(wndRectangle.Top, Math.Min(ptLocation.Y, rcTarget.Bottom - frameMask.MinSize.Height));
										break;
									case NativeMethods.HitTests.TopRight:
										top = Math.Max(wndRectangle.Top, Math.Min(ptLocation.Y, rcTarget.Bottom - frameMask.MinSize.Height));
										right = Math.Max(rcTarget.Left + frameMask.MinSize.Width, Math.Min(ptRightBottom.X, wndRectangle.Right));
										break;
									case NativeMethods.HitTests.Bottom:
										bottom = Math.Max(rcTarget.Top + frameMask.MinSize.Height, Math.Min(ptRightBottom.Y, wndRectangle.Bottom));
										break;
									case NativeMethods.HitTests.BottomLeft:
										left = Math.Max(wndRectangle.Left, Math.Min(ptLocation.X, rcTarget.Right - frameMask.MinSize.Width));
										bottom = Math.Max(rcTarget.Top + frameMask.MinSize.Height, Math.Min(ptRightBottom.Y, wndRectangle.Bottom));
										break;
									case NativeMethods.HitTests.BottomRight:
										right = Math.Max(rcTarget.Left + frameMask.MinSize.Width, Math.Min(ptRightBottom.X, wndRectangle.Right));
										bottom = Math.Max(rcTarget.Top + frameMask.MinSize.Height, Math.Min(ptRightBottom.Y, wndRectangle.Bottom));
										break;
								}

								var rcTarget2 = RectangleF.FromLTRB(left, top, right, bottom);

								// Briefly stores the new window rectangle to run it through the
								// getter, which converts, clamps and rounds it to source pixels,
								// then restores the old field before assigning through the setter.
								// The restore keeps the setter's change check and the event's old
								// value tied to the rectangle before this move, and the setter
								// also refreshes _targetRectangleReal.
								var rc = frameMask._targetRectangle;
								frameMask._targetRectangle = rcTarget2;
								var rcNew = frameMask.TargetRectangle;
								frameMask._targetRectangle = rc;
								frameMask.TargetRectangle = rcNew;//更新调整目标区域大小后的主面板及编辑图片等窗口
							}
							else
							{
								// Hover zones match MouseDown's: a band EdgeThickness wide on both
								// sides of each edge. Right-edge tests come first, so for a
								// rectangle narrower than twice the thickness the right zone wins.
								// Example: Left 100, Right 109, thickness 6: X 104 is at least
								// 103, so it counts as the right edge.
								var ptMouse = args.Location;
								if(ptMouse.X >= rcTarget.Right + frameMask.EdgeThickness.Right)
								{
									frameMask.ResetCursor();
								}
								else if(ptMouse.X >= rcTarget.Right - frameMask.EdgeThickness.Right)
								{
									if(ptMouse.Y >= rcTarget.Bottom + frameMask.EdgeThickness.Bottom)
										frameMask.ResetCursor();
									else if(ptMouse.Y >= rcTarget.Bottom - frameMask.EdgeThickness.Bottom)
										frameMask.Cursor = Cursors.SizeNWSE;
									else if(ptMouse.Y < rcTarget.Top - frameMask.EdgeThickness.Top)
									{
										frameMask.ResetCursor();
									}
									else if(ptMouse.Y < rcTarget.Top + frameMask.EdgeThickness.Top)
									{
										frameMask.Cursor = Cursors.SizeNESW;
									}
									else
										frameMask.Cursor = Cursors.SizeWE;
								}
								else if(ptMouse.X < rcTarget.Left - frameMask.EdgeThickness.Left)
								{
									frameMask.ResetCursor();
								}
								else if(ptMouse.X < rcTarget.Left + frameMask.EdgeThickness.Left)
								{
									if(ptMouse.Y >= rcTarget.Bottom + frameMask.EdgeThickness.Bottom)
										frameMask.ResetCursor();
									else if(ptMouse.Y >= rcTarget.Bottom - frameMask.EdgeThickness.Bottom)
										frameMask.Cursor = Cursors.SizeNESW;
									else if(ptMouse.Y < rcTarget.Top - frameMask.EdgeThickness.Top)
									{
										frameMask.ResetCursor();
									}
									else if(ptMouse.Y < rcTarget.Top + frameMask.EdgeThickness.Top)
									{
										frameMask.Cursor = Cursors.SizeNWSE;
									}
									else
										frameMask.Cursor = Cursors.SizeWE;
								}
								else
								{
									if(ptMouse.Y >= rcTarget.Bottom + frameMask.EdgeThickness.Bottom)
									{
										frameMask.ResetCursor();
									}
									else if(ptMouse.Y >= rcTarget.Bottom - frameMask.EdgeThickness.Bottom)
									{
										frameMask.Cursor = Cursors.SizeNS;
									}
									else if(ptMouse.Y < rcTarget.Top - frameMask.EdgeThickness.Top)
									{
										frameMask.ResetCursor();
									}
									else if(ptMouse.Y < rcTarget.Top + frameMask.EdgeThickness.Top)
									{
										frameMask.Cursor = Cursors.SizeNS;
									}
									else
										frameMask.Cursor = Cursors.SizeAll;
								}
							}
						}
						else
							frameMask.ResetCursor();
					}
				};
			// Saves the rectangle and point at the press, then classifies it with the same band
			// tests as the hover cursor; a press outside every band, or while disabled, leaves
			// NoWhere, so no drag starts.
			MouseDown += (sender, args) =>
				{
					if(args.Button == MouseButtons.Left)
					{
						var frameMask = sender as WFormCaptureMask;
						if(frameMask != null)
						{
							if(frameMask.Enabled)
							{
								var ptMouseLocation = args.Location;
								var rcTarget = frameMask._targetRectangle;

								frameMask._ptOriginalBounds = rcTarget;
								frameMask._ptMouseDown = ptMouseLocation;

								frameMask.HtMouseDown = NativeMethods.HitTests.NoWhere;
								if(ptMouseLocation.X >= rcTarget.Right + frameMask.EdgeThickness.Right)
								{
								}
								else if(ptMouseLocation.X >= rcTarget.Right - frameMask.EdgeThickness.Right)
								{
									if(ptMouseLocation.Y >= rcTarget.Bottom + frameMask.EdgeThickness.Bottom)
									{
									}
									else if(ptMouseLocation.Y >= rcTarget.Bottom - frameMask.EdgeThickness.Bottom)
									{
										frameMask.HtMouseDown = NativeMethods.HitTests.BottomRight;
									}
									else if(ptMouseLocation.Y < rcTarget.Top - frameMask.EdgeThickness.Top)
									{
									}
									else if(ptMouseLocation.Y < rcTarget.Top + frameMask.EdgeThickness.Top)
									{
										frameMask.HtMouseDown = NativeMethods.HitTests.TopRight;
									}
									else
										frameMask.HtMouseDown = NativeMethods.HitTests.Right;
								}
								else if(ptMouseLocation.X < rcTarget.Left - frameMask.EdgeThickness.Left)
								{
								}
								else if(ptMouseLocation.X < rcTarget.Left + frameMask.EdgeThickness.Left)
								{
									if(ptMouseLocation.Y >= rcTarget.Bottom + frameMask.EdgeThickness.Bottom)
									{
									}
									else if(ptMouseLocation.Y >= rcTarget.Bottom - frameMask.EdgeThickness.Bottom)
									{
										frameMask.HtMouseDown = NativeMethods.HitTests.BottomLeft;
									}
									else if(ptMouseLocation.Y < rcTarget.Top - frameMask.EdgeThickness.Top)
									{
									}
									else if(ptMouseLocation.Y < rcTarget.Top + frameMask.EdgeThickness.Top)
									{
										frameMask.HtMouseDown = NativeMethods.HitTests.TopLeft;
									}
									else
										frameMask.HtMouseDown = NativeMethods.HitTests.Left;
								}
								else
								{
									if(ptMouseLocation.Y >= rcTarget.Bottom + frameMask.EdgeThickness.Bottom)
									{
									}
									else if(ptMouseLocation.Y >= rcTarget.Bottom - frameMask.EdgeThickness.Bottom)
									{
										frameMask.HtMouseDown = NativeMethods.HitTests.Bottom;
									}
									else if(ptMouseLocation.Y < rcTarget.Top - frameMask.EdgeThickness.Top)
									{
									}
									else if(ptMouseLocation.Y < rcTarget.Top + frameMask.EdgeThickness.Top)
									{
										frameMask.HtMouseDown = NativeMethods.HitTests.Top;
									}
									else
										frameMask.HtMouseDown = NativeMethods.HitTests.Client;
								}
							}
							else
								frameMask.HtMouseDown = NativeMethods.HitTests.NoWhere;
						}
					}
				};
			// Clearing the zone on left-button release ends the drag; later moves only update the
			// cursor.
			MouseUp += (sender, args) =>
				{
					if(args.Button == MouseButtons.Left)
					{
						var frameMask = sender as WFormCaptureMask;
						if(frameMask != null)
						{
							frameMask.HtMouseDown = NativeMethods.HitTests.NoWhere;
						}
					}
				};

			// The window rectangle depends on client size, so it is rebuilt on Shown and
			// SizeChanged: with nothing stored the default is applied, otherwise the last
			// requested source rectangle is replayed through the setter.
			EventHandler resetTarget = (sender, args) =>
				{
					if(_targetRectangle.IsEmpty)
						ResetTargetRectangle();
					else
						TargetRectangle = _targetRectangleReal;//Shown及SizeChanged时重置目标大小
				};
			Shown += resetTarget;
			SizeChanged += resetTarget;
		}

		/// <summary>
		/// Always clears the no-activate extended style so the mask can be activated, and adds the
		/// transparent extended style only when disabled.
		/// </summary>
		protected override CreateParams CreateParams
		{
			get
			{
				CreateParams cp = base.CreateParams;
				cp.ExStyle &= ~(int)(NativeMethods.WindowExStyles.NoActivate);//WS_EX_NOACTIVATE
				if (Enabled)
					cp.ExStyle &= ~(int)(NativeMethods.WindowExStyles.Transparent);//WS_EX_TRANSPARENT
				else
					cp.ExStyle |= (int)(NativeMethods.WindowExStyles.Transparent);

				return cp;
			}
		}

		/// <summary>
		/// Darkens the inner area except the target, then, when enabled with a target, draws a
		/// dashed outline and eight square handles at the corners and edge midpoints.
		/// </summary>
		protected override void PerformPaint(Graphics g, RectangleF rcOuter, RectangleF rcInner, float scaleX = 1, float scaleY = 1)
		{
			g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
			g.Clear(Color.FromArgb(1, Color.Transparent));

			using (var br = new SolidBrush(BackColor))
			{
				// Excluding the target from the fill region leaves that area unfilled by
				// BackColor.
				using (var region = new Region(rcInner))
				{
					region.Exclude(_targetRectangle);
					g.FillRegion(br, region);
				}
			}

			if(Enabled)
            {
				if(!_targetRectangle.IsEmpty)
				{
					// Width and height shrink by 1 because DrawRectangle covers one pixel past its
					// width and height, which keeps the outline inside the target.
					var targetRectangle = new RectangleF(_targetRectangle.Location, new SizeF(_targetRectangle.Width - 1, _targetRectangle.Height - 1));

					using(var pen = new Pen(ForeColor) { DashPattern = new float[] { 5, 2 }, DashCap = System.Drawing.Drawing2D.DashCap.Flat })
						g.DrawRectangle(pen, Rectangle.Round(targetRectangle));
					using(var brPoint = new SolidBrush(ForeColor))
					{
						// Handle half-size: 2 when either side is under 13, 3 at scale 1 or less,
						// otherwise scaled by scaleX. Example: a 200x100 target at scaleX 1.5 gets
						// 4.5, so each handle is 9 by 9.
						float offsetRect;
						if(targetRectangle.Width < 13 || targetRectangle.Height < 13)
							offsetRect = 2;
						else if(scaleX <= 1)
							offsetRect = 3;
						else if(targetRectangle.Width < 26 || targetRectangle.Height < 26)
							offsetRect = 2 * scaleX;
						else
							offsetRect = 3 * scaleX;
						g.FillRectangles(brPoint, new[]
					{
						RectangleF.FromLTRB(targetRectangle.Left - offsetRect, targetRectangle.Top - offsetRect, targetRectangle.Left + offsetRect, targetRectangle.Top + offsetRect),//左上
						RectangleF.FromLTRB(targetRectangle.Left - offsetRect, targetRectangle.Bottom - offsetRect, targetRectangle.Left + offsetRect, targetRectangle.Bottom + offsetRect),//左下
						RectangleF.FromLTRB(targetRectangle.Right - offsetRect, targetRectangle.Top - offsetRect, targetRectangle.Right + offsetRect, targetRectangle.Top + offsetRect),//右上
						RectangleF.FromLTRB(targetRectangle.Right - offsetRect, targetRectangle.Bottom - offsetRect, targetRectangle.Right + offsetRect, targetRectangle.Bottom + offsetRect),//右下
						
						RectangleF.FromLTRB(targetRectangle.Left + targetRectangle.Width / 2 - offsetRect, targetRectangle.Top - offsetRect, targetRectangle.Left + targetRectangle.Width / 2 + offsetRect, targetRectangle.Top + offsetRect),//上中
						RectangleF.FromLTRB(targetRectangle.Left + targetRectangle.Width / 2 - offsetRect, targetRectangle.Bottom - offsetRect, targetRectangle.Left + targetRectangle.Width / 2 + offsetRect, targetRectangle.Bottom + offsetRect),//下中
						RectangleF.FromLTRB(targetRectangle.Left - offsetRect, targetRectangle.Top + targetRectangle.Height / 2 - offsetRect, targetRectangle.Left + offsetRect, targetRectangle.Top + targetRectangle.Height / 2 + offsetRect),//左中
						RectangleF.FromLTRB(targetRectangle.Right - offsetRect, targetRectangle.Top + targetRectangle.Height / 2 - offsetRect, targetRectangle.Right + offsetRect, targetRectangle.Top + targetRectangle.Height / 2 + offsetRect),//右中
					});
					}
				}
			}
		}

		/// <summary>
		/// Lets the base handle the message first, then overrides the WM_NCHITTEST result.
		/// </summary>
		protected override void WndProc(ref Message m)
		{
			base.WndProc(ref m);
			switch(m.Msg)
			{
				case (int)NativeMethods.WM.NCHITTEST:
					// Clickable area is the target widened by EdgeThickness, the outer limit of
					// the grab bands.
					var clientRectangle = RectangleF.FromLTRB(_targetRectangle.Left - EdgeThickness.Left, _targetRectangle.Top - EdgeThickness.Top, _targetRectangle.Right + EdgeThickness.Right, _targetRectangle.Bottom + EdgeThickness.Bottom);
					// Point(int) splits LParam's low and high words as signed shorts, keeping
					// negative screen positions. Outside the area with Transparent set, or
					// whenever disabled, HTTRANSPARENT passes the hit to windows below; otherwise
					// HTCLIENT sends mouse messages to the constructor's handlers.
					if((Transparent && !clientRectangle.Contains(PointToClient(new Point(unchecked((int)m.LParam.ToInt64()))))) || !Enabled)
					{
						m.Result = (IntPtr)(int)NativeMethods.HitTests.Transparent;
					}
					else
					{
						m.Result = (IntPtr)(int)NativeMethods.HitTests.Client;
					}
					break;
			}
		}

		/// <summary>
		/// Passes dialog keys to a WFormBase owner and always returns true, so the key counts as
		/// handled and default dialog handling such as focus moves is skipped.
		/// </summary>
		protected override bool ProcessDialogKey(Keys keyData)
		{
			if(Owner is WFormBase)
			{
				(Owner as WFormBase).PostProcessDialogKey(keyData);
			}

			return true;
		}

		/// <summary>
		/// Applies, by preference, the initial rectangle if one was ever set, the whole source area
		/// if its size is known, or else the client area.
		/// </summary>
		public void ResetTargetRectangle()
		{
			TargetRectangle = _isSetInitialTargetRectangle ? InitialTargetRectangle : (SourceOriginalSize.Width != 0 && SourceOriginalSize.Height != 0) ? new RectangleF(PointF.Empty, SourceOriginalSize) : ClientRectangle;
		}
	}
}
