/*
 * Supplies the main window's player picture box and its play and volume track bars to the
 * WFormPlayerBase base class, and sets the window's size, renderer, position and colour.
 */
using Zenvitor.VideoConverter.Component;
using Zenvitor.VideoConverter.Component.ToolStripRenderer;
using Zenvitor.VideoConverter.Controls.WControl;
using Zenvitor.VideoConverter.WControl;
using log4net;
using System.Drawing;
using System.Windows.Forms;

namespace Zenvitor.VideoConverter {
	internal partial class FormMain: WFormPlayerBase {
		public bool AppExiting { get; private set; }
		public NotifyIcon NotifyIcon { get; private set; }
		public override PictureBox Player {
			get { return _player; }
		}
		public override WImageTrackBar TrackBarPlay {
			get { return _trackBarPlay; }
		}
		public override WImageTrackBar TrackBarVolume {
			get { return _trackBarVolume; }
		}

		protected override Size DefaultSize {
			get { return new Size( 1200, 740 ); }
		}
		protected override Size DefaultMinimumSize {
			// Returning DefaultSize makes 1200 by 740 both the starting size and the smallest
			// size.
			get { return DefaultSize; }
		}

		public FormMain() {
			// ToolStripManager.Renderer is application-wide, so this affects tool strips beyond
			// this form.
			ToolStripManager.Renderer = new Office2007RendererEx();
			StartPosition = FormStartPosition.CenterScreen;
			BackColor = Color.FromArgb( 48, 56, 66 );
		}
	}
}
