using System.Drawing;
using System.Linq;
using Zenvitor.Media.FFMpeg.Resources;

namespace Zenvitor.VideoConverter.Controls.WControl
{
    /// <summary>
    /// List of the output formats (profiles) of one kind, shown by name.
    /// </summary>
    public class WImageListBoxProfile : WImageListBox
    {
        private Profile[] _items;

        /// <summary>
        /// The profiles listed; setting it replaces the list and clears the selection.
        /// </summary>
        public new Profile[] Items
        {
            get { return _items; }
            set
            {
                _items = value;
                BeginUpdate();
                try
                {
                    base.Items.Clear();
                    if (value != null)
                    {
                        base.Items.AddRange(value.Cast<object>().ToArray());
                    }
                }
                finally
                {
                    EndUpdate();
                }
            }
        }

        public WImageListBoxProfile()
        {
            ItemHeight = 32;
            NormalBackColor = Color.White;
            NormalForeColor = Color.FromArgb(51, 51, 51);
            HoverBackColor = Color.FromArgb(230, 244, 251);
            DownBackColor = Color.FromArgb(28, 163, 233);
            DownForeColor = Color.White;
            Format += (sender, args) =>
            {
                var profile = args.ListItem as Profile;
                if (profile != null)
                    args.Value = profile.Name;
            };
            FormattingEnabled = true;
        }

        /// <summary>
        /// Selects the listed profile equal to profile (same name and extension); nothing is
        /// selected when it is not listed.
        /// </summary>
        public void SetSelectedProfile(Profile profile)
        {
            SelectedIndex = profile == null || _items == null ? -1 : System.Array.FindIndex(_items, item => item != null && item.Equals(profile));
        }
    }
}
