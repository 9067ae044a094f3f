/*
 * Shows the presets of a profile in a list box that uses the same row height and state colours as
 * the other image list boxes. Assigning Item rebuilds the rows from the profile's Presets. The
 * Format handler then displays each ProfilePreset row by its Name.
 */
using System.Drawing;
using System.Linq;
using Zenvitor.Media.FFMpeg.Resources;

namespace Zenvitor.VideoConverter.Controls.WControl
{
    /// <summary>
    /// List of the presets of one profile (Item), shown by name.
    /// </summary>
    public class WImageListBoxPreset : WImageListBox
    {
        private Profile _item;

        /// <summary>
        /// The profile whose presets are listed; setting it replaces the list.
        /// </summary>
        public Profile Item
        {
            get { return _item; }
            set
            {
                _item = value;
                // BeginUpdate, with EndUpdate in the finally block, stops the list from repainting
                // for each added row, and drawing still resumes if adding throws.
                BeginUpdate();
                try
                {
                    // The list is cleared first, so a null profile or one without presets leaves
                    // an empty list instead of the previous profile's rows.
                    Items.Clear();
                    if (value != null && value.Presets != null)
                    {
                        Items.AddRange(value.Presets.Cast<object>().ToArray());
                    }
                }
                finally
                {
                    EndUpdate();
                }
            }
        }

        public WImageListBoxPreset()
        {
            ItemHeight = 32;
            NormalBackColor = Color.White;
            NormalForeColor = Color.FromArgb(51, 51, 51);
            HoverBackColor = Color.FromArgb(230, 244, 251);
            DownBackColor = Color.FromArgb(28, 163, 233);
            DownForeColor = Color.White;
            Format += (sender, args) =>
            {
                var preset = args.ListItem as ProfilePreset;
                if (preset != null)
                    args.Value = preset.Name;
            };
            FormattingEnabled = true;
        }
    }
}
