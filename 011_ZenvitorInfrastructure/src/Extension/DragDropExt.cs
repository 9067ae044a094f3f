using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Zenvitor.Infrastructure.Extension
{
    /// <summary>
    /// Drag and drop of a control with a picture of it that follows the cursor. DoDragDrop starts the
    /// drag; the drop target reports DragEnter, DragOver, DragLeave and Drop so that the picture is
    /// shown, moved and hidden. The picture is shown beside the cursor, so it never covers the target.
    /// </summary>
    public static class DragDropExt
    {
        private static readonly Size CursorSpace = new Size(16, 16);

        private static Bitmap _image;
        private static DragImageForm _imageForm;

        /// <summary>
        /// Drags the data entries (format name, value) from the control and returns the effect the drop
        /// target chose. offset is the point of the control under the cursor.
        /// </summary>
        public static DragDropEffects DoDragDrop(Control control, Point offset, DragDropEffects allowedEffects, params KeyValuePair<string, object>[] data)
        {
            var dataObject = new DataObject();
            foreach (var pair in data ?? new KeyValuePair<string, object>[0])
            {
                dataObject.SetData(pair.Key, pair.Value);
            }
            if (control.Width > 0 && control.Height > 0)
            {
                _image = new Bitmap(control.Width, control.Height);
                control.DrawToBitmap(_image, new Rectangle(Point.Empty, control.Size));
            }
            try
            {
                return control.DoDragDrop(dataObject, allowedEffects);
            }
            finally
            {
                HideImage();
                if (_image != null)
                {
                    _image.Dispose();
                    _image = null;
                }
            }
        }

        /// <summary>
        /// The drag entered the target; point is in screen coordinates.
        /// </summary>
        public static void DragEnter(Control target, IDataObject data, Point point, DragDropEffects effect)
        {
            if (_image == null)
            {
                return;
            }
            if (_imageForm == null || _imageForm.IsDisposed)
            {
                _imageForm = new DragImageForm(_image);
            }
            MoveImage(point, effect);
            if (!_imageForm.Visible)
            {
                _imageForm.Show();
            }
        }

        /// <summary>
        /// The drag moved over the target; point is in screen coordinates.
        /// </summary>
        public static void DragOver(Point point, DragDropEffects effect)
        {
            if (_imageForm != null && !_imageForm.IsDisposed)
            {
                MoveImage(point, effect);
            }
        }

        public static void DragLeave()
        {
            HideImage();
        }

        public static void Drop(IDataObject data, Point point, DragDropEffects effect)
        {
            HideImage();
        }

        private static void MoveImage(Point point, DragDropEffects effect)
        {
            _imageForm.Location = point + CursorSpace;
            // A drop that is not allowed here shows the picture fainter.
            _imageForm.Opacity = effect == DragDropEffects.None ? 0.3 : 0.7;
        }

        private static void HideImage()
        {
            if (_imageForm != null)
            {
                _imageForm.Dispose();
                _imageForm = null;
            }
        }

        private class DragImageForm : Form
        {
            public DragImageForm(Image image)
            {
                FormBorderStyle = FormBorderStyle.None;
                ShowInTaskbar = false;
                StartPosition = FormStartPosition.Manual;
                TopMost = true;
                BackgroundImage = image;
                BackgroundImageLayout = ImageLayout.None;
                Size = image.Size;
            }

            protected override bool ShowWithoutActivation
            {
                get { return true; }
            }

            protected override CreateParams CreateParams
            {
                get
                {
                    var cp = base.CreateParams;
                    // WS_EX_TOOLWINDOW | WS_EX_NOACTIVATE | WS_EX_TRANSPARENT: no taskbar entry, no
                    // focus, and the mouse goes through to the window below.
                    cp.ExStyle |= 0x80 | 0x08000000 | 0x20;
                    return cp;
                }
            }
        }
    }
}
