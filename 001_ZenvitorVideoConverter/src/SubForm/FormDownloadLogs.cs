/*
 * Builds a log viewer window that lists timestamped download messages from a shared dictionary in
 * a read-only monospaced text box. The whole UI is built in OnCreateControl: a three-row table
 * holding a painted title bar with a close button, the text box, and a row of Refresh, Copy and OK
 * buttons. Refresh rebuilds the text from the dictionary, sorted by timestamp. Copy puts the shown
 * text on the clipboard. The Shown event clicks Refresh, so the log is filled the first time the
 * window appears.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Drawing.Text;
using System.Linq;
using System.Windows.Forms;

using Zenvitor.Infrastructure;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.VideoConverter.Controls.WControl;
using Zenvitor.VideoConverter.Resources;


// ReSharper disable once CheckNamespace
namespace Zenvitor.VideoConverter.SubForm
{
internal class FormDownloadLogs : WFormBase
{
	/// <summary>
	/// The constructor stores the caller's dictionary reference, so entries added to it after the
	/// form is created show up on the next refresh.
	/// </summary>
	public readonly ConcurrentDictionary<DateTimeOffset, string> DownloadLogs;

	public FormDownloadLogs(ConcurrentDictionary<DateTimeOffset, string> downloadLogs)
	{
		DownloadLogs = downloadLogs;
		ShowInTaskbar = false;
		BackColor = Color.White;
		// The title bar's Paint handler draws this localized Text next to the icon.
		Text = CommUtilities.Lang.Get("download_log");
	}

	protected override Size DefaultSize
	{
		// 0x03C0 by 0x02D0 is 960 by 720 pixels.
		get { return new Size(0x03C0, 0x02D0); }
	}

	protected override void OnCreateControl()
	{
		// 暂停排版
		SuspendLayout();

		var pnlMain = new WImageTableLayoutPanel
		{
			Dock = DockStyle.Fill,
			RowCount = 3
		};
		// The rows are a fixed 30 px title bar, a text box that takes all remaining height, and a
		// fixed 50 px button row.
		pnlMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 30));
		pnlMain.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
		pnlMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 50));
		pnlMain.MouseDown += OnMouseDownHandler;
		pnlMain.MouseMove += OnMouseMoveHandler;
		Controls.Add(pnlMain);

		var pnlTop = new WImagePanel
		{
			Dock = DockStyle.Fill,
			BackColor = Color.FromArgb(0x48, 0x54, 0x64),
			BorderColor = Color.FromArgb(0x55, 0x63, 0x76),
			BorderSides = AnchorStyles.Bottom
		};
		pnlTop.MouseDown += OnMouseDownHandler;
		pnlTop.MouseMove += OnMouseMoveHandler;
		// Draws the form icon at 18x18 and the title text inside the scaled coordinate space, so
		// both keep their position relative to the panel at other DPI settings.
		pnlTop.Paint += delegate(object sender, PaintEventArgs args)
			{
				var g = args.Graphics;
				g.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
				g.ScaleTransform(sender as Control);

				using (var bitmap = Icon.ToBitmap())
				{
					g.DrawImage(bitmap, new Rectangle(7, 7, 18, 18));
				}
				using (var font = new SolidBrush(Color.FromArgb(0xD8, 0xF2, 0xFE)))
				{
					g.DrawString(Text, GlobalFonts.Font12BoldFixed, font, new Point(30, 8));
				}

				// Clears the scale transform so nothing painted after this handler on the same
				// Graphics inherits it.
				g.ResetTransform();
			};
		pnlMain.Controls.Add(pnlTop, 0, 0);

		var btClose = new WImageButton
		{
			Bounds = new Rectangle(pnlTop.Right - 29, pnlTop.Top + 1, 28, 28),
			Anchor = AnchorStyles.Top | AnchorStyles.Right,
			NormalImage = Images.close_normal,
			DownImage = Images.close_down,
			HoverImage = Images.close_hover
		};
		btClose.Click += delegate(object sender, EventArgs args)
			{
				Close();
			};
		// Setting the button as CancelButton makes the Escape key trigger its Click, which closes
		// the form.
		CancelButton = btClose;
		pnlTop.Controls.Add(btClose);

		var pnlBottom = new WImageTableLayoutPanel
		{
			Dock = DockStyle.Fill,
			Margin = new Padding(20, 0, 20, 20),
			ColumnCount = 4
		};
		pnlBottom.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
		// The 100% column takes the free width, which pushes Copy and OK (columns 2 and 3) to the
		// right and leaves Refresh alone on the left.
		pnlBottom.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
		pnlBottom.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
		pnlBottom.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
		pnlBottom.MouseDown += OnMouseDownHandler;
		pnlBottom.MouseMove += OnMouseMoveHandler;
		pnlMain.Controls.Add(pnlBottom, 0, 2);

		var btRefresh = new WImageButtonRoundCorner
		{
			Dock = DockStyle.Fill,
			AutoSize = true,
			MinimumSize = new Size(100, 25),
			Margin = new Padding(0, 0, 8, 0),
			CornerRadius = new ArcRadiusF(4.5F),
			NormalBackColor = Color.FromArgb(0x59, 0x5E, 0x64),
			HoverBackColor = Color.FromArgb(0x1C, 0xA3, 0xE9),
			DownBackColor = Color.FromArgb(0x17, 0x86, 0xBF),
			NormalForeColor = Color.FromArgb(0xCD, 0xCF, 0xD2),
			HoverForeColor = Color.FromArgb(0xFF, 0xFF, 0xFF),
			DownForeColor = Color.FromArgb(0xD1, 0xE7, 0xF2),
			Text = CommUtilities.Lang.Get("refresh"),
			TextAlign = ContentAlignment.MiddleCenter
		};
		pnlBottom.Controls.Add(btRefresh, 0, 0);

		var btCopy = new WImageButtonRoundCorner
		{
			Dock = DockStyle.Fill,
			AutoSize = true,
			MinimumSize = new Size(100, 25),
			Margin = new Padding(0, 0, 8, 0),
			CornerRadius = new ArcRadiusF(4.5F),
			NormalBackColor = Color.FromArgb(0x59, 0x5E, 0x64),
			HoverBackColor = Color.FromArgb(0x1C, 0xA3, 0xE9),
			DownBackColor = Color.FromArgb(0x17, 0x86, 0xBF),
			NormalForeColor = Color.FromArgb(0xCD, 0xCF, 0xD2),
			HoverForeColor = Color.FromArgb(0xFF, 0xFF, 0xFF),
			DownForeColor = Color.FromArgb(0xD1, 0xE7, 0xF2),
			Text = CommUtilities.Lang.Get("clipboard_copy"),
			TextAlign = ContentAlignment.MiddleCenter
		};
		pnlBottom.Controls.Add(btCopy, 2, 0);

		var btOk = new WImageButtonRoundCorner
		{
			Dock = DockStyle.Fill,
			AutoSize = true,
			MinimumSize = new Size(100, 25),
			CornerRadius = new ArcRadiusF(4.5F),
			NormalBackColor = Color.FromArgb(0x4E, 0x5A, 0x6C),
			HoverBackColor = Color.FromArgb(0x1C, 0xA3, 0xE9),
			DownBackColor = Color.FromArgb(0x17, 0x86, 0xBF),
			NormalForeColor = Color.FromArgb(0xCD, 0xCF, 0xD2),
			HoverForeColor = Color.FromArgb(0xFF, 0xFF, 0xFF),
			DownForeColor = Color.FromArgb(0xD1, 0xE7, 0xF2),
			Text = CommUtilities.Lang.Get("ok"),
			TextAlign = ContentAlignment.MiddleCenter,
			DialogResult = DialogResult.OK
		};
		pnlBottom.Controls.Add(btOk, 3, 0);

		var panelContent = new WImageTextBox
		{
			Dock = DockStyle.Fill,
			Margin = new Padding(20, 20, 20, 10),
			WordWrap = false,
			ScrollBars = ScrollBars.Both,
			Multiline = true,
			ReadOnly = true,
			HideCaret = true,
			Font = new Font(FontFamily.GenericMonospace, 9)
		};
		pnlMain.Controls.Add(panelContent, 0, 1);

		btRefresh.Click += delegate(object sender, EventArgs args)
			{
				// When the dictionary is null the existing text is kept as is, but the caret still
				// moves and the box still gets focus.
				if (DownloadLogs != null)
				{
					// Lines are sorted by timestamp, oldest first. For example, an entry logged at
					// 10:00 comes before one logged at 10:05, each written as "[time] : message".
					// Enumerating a ConcurrentDictionary does not throw if other threads add
					// entries during the loop.
					var result = from pair in DownloadLogs
					             orderby pair.Key
					             select string.Format("[{0}] : {1}", pair.Key, pair.Value);
					panelContent.Text = string.Join(Environment.NewLine, result);
				}
				// TextBox clamps int.MaxValue to the text length, which puts the caret after the
				// last line so the newest entry is in view.
				panelContent.SelectionStart = int.MaxValue;
				if (panelContent.CanFocus && !panelContent.ContainsFocus)
				{
					panelContent.Focus();
				}
			};
		btCopy.Click += delegate(object sender, EventArgs args)
			{
				// Clipboard.SetText throws on null or empty text, so an empty log is never copied.
				if (!string.IsNullOrEmpty(panelContent.Text))
				{
					Clipboard.SetText(panelContent.Text);
				}
			};
		Shown += delegate(object sender, EventArgs args)
			{
				// The Click handlers are attached before the form is shown, so this call fills the
				// text box with the current log.
				btRefresh.PerformClick();
			};

		// 恢复排版
		ResumeLayout();

		// The base method is called only after all child controls exist and layout has resumed.
		base.OnCreateControl();
	}
}
}
