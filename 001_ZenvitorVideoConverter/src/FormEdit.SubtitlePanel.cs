/*
 * Binds the edit form's subtitle panel to the task's subtitle edit controller through one
 * PropertyChanged handler that copies each changed controller property onto the panel's controls.
 * Whether the styling controls are usable depends on the current subtitle stream being external
 * with a file that exists on disk. When the ASS style changes, the handler builds an FFmpeg
 * subtitles filter argument and hands it to the player. After every notification the controller is
 * refreshed for the current play session, and the same handler is detached when the form is
 * disposed.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

using Zenvitor.Infrastructure;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.VideoConverter.Component;
using Zenvitor.VideoConverter.Model.Controller;
using Zenvitor.VideoEditor.Helper;
using Zenvitor.Media.FFMpeg.Resources;
using Zenvitor.VideoConverter.WControl;

namespace Zenvitor.VideoConverter
{
    /// <summary>
    /// 编辑窗体
    /// </summary>
    internal partial class FormEdit : WControl.WFormPlayerBase
    {
        #region 初始化

        /// <summary>
        /// 初始化字幕编辑面板
        /// </summary>
        private void _initializeSubtitleAdvanced()
        {
            var controller = ConversionTask.EditSubtitleController;

            // Kept in a local so that exactly this delegate instance can be removed again on
            // Disposed.
            PropertyChangedEventHandler handler = (sender, args) =>
            {
                switch (args.PropertyName)
                {
                    case "CurrentSubtitleStreamInfo" :
                    {
                        // Embedded streams yield a null path, and File.Exists(null) returns false,
                        // so all styling controls are disabled for them.
                        var path = controller.CurrentSubtitleStreamInfo?.IsExternal == true
                            ? controller.CurrentSubtitleStreamInfo.Path
                            : null;
                        var isExists = File.Exists(path);
                        _btSubtitleSelectFont.Enabled = isExists;
                        _btSubtitleCharset.Enabled = isExists;
                        _trackBarSubtitleTransparency.Enabled = isExists;
                        lblSubtitleTransparencyCaption.Disabled = !isExists;
                        lblSubtitleTransparency0.Disabled = !isExists;
                        lblSubtitleTransparency100.Disabled = !isExists;
                        lblSubtitleStyle.Disabled = !isExists;
                        _comboBoxSubtitleStyle.Disabled = !isExists;
                        _rbSubtitlePositionTop.Disabled = !isExists;
                        _rbSubtitlePositionMiddle.Disabled = !isExists;
                        rbSubtitlePositionBottom.Disabled = !isExists;
                        // The position slider works only while the position radios are enabled and
                        // Middle is not chosen; for example, an external file with Top checked
                        // enables it, while Middle checked disables it.
                        var enabled = !_rbSubtitlePositionMiddle.Disabled && !_rbSubtitlePositionMiddle.Checked;
                        _trackBarSubtitlePosition.Enabled = enabled;
                        lblSubtitlePositionCaption.Disabled = lblSubtitlePosition0.Disabled = lblSubtitlePosition100.Disabled = !enabled;
                        _textBoxSubtitlePath.Text = path;
                    }
                        break;
                    case "Duration" :
                        // The delay range is symmetric around zero, so a duration D allows delays
                        // from -D to D.
                        _timeSubtitleDelay.MaxValue = controller.Duration;
                        _timeSubtitleDelay.MinValue = -_timeSubtitleDelay.MaxValue;
                        break;
                    case "Sdelay" :
                        _timeSubtitleDelay.Value = controller.Sdelay;
                        break;
                    case "StyleColors" :
                        _comboBoxSubtitleStyle.Styles = controller.StyleColors;
                        break;
                    case "Font" :
                    case "FontColor" :
                    case "CodePage" :
                    case "CurrentStyleColor" :
                    {
                        // The code page arrives as a string; if it does not parse as an
                        // invariant-culture number, -1 is passed on to ToCharSet.
                        var charSet = int.TryParse(controller.CodePage
                            , NumberStyles.Any
                            , CultureInfo.InvariantCulture
                            , out var tempCp)
                            ? tempCp
                            : -1;
                        // Falls back to GlobalFonts.Font18 and white when no font or color is set,
                        // so the sample text always has something to draw with.
                        var font = controller.Font ?? GlobalFonts.Font18;
                        _comboBoxSubtitleStyle.SampleTextFont = new Font(font.FontFamily
                            , font.Size
                            , font.Style
                            , font.Unit
                            , charSet.ToCharSet());
                        _comboBoxSubtitleStyle.SampleTextColor = controller.FontColor ?? Color.White;
                        // A null style selects SubtitleStyleColors.Empty instead of leaving the
                        // combo box without a selection.
                        _comboBoxSubtitleStyle.SelectedItem = controller.CurrentStyleColor ?? SubtitleStyleColors.Empty;
                        }
                        break;
                    case "Position" :
                    {
                        var pos = controller.Position;
                        // Position codes are 2 for top and 1 for middle, and any other value, such
                        // as 0 or 5, falls through to bottom.
                        if (2 == pos)
                        {
                            _rbSubtitlePositionTop.Checked = true;
                        }
                        else if (1 == pos)
                        {
                            _rbSubtitlePositionMiddle.Checked = true;
                        }
                        else
                        {
                            rbSubtitlePositionBottom.Checked = true;
                        }
                        // Recomputed here because the radio just checked may have switched Middle
                        // on or off.
                        var enabled = !_rbSubtitlePositionMiddle.Disabled && !_rbSubtitlePositionMiddle.Checked;
                        _trackBarSubtitlePosition.Enabled = enabled;
                        lblSubtitlePositionCaption.Disabled = lblSubtitlePosition0.Disabled = lblSubtitlePosition100.Disabled = !enabled;
                    }
                        break;
                    case "PositionValue" :
                        _trackBarSubtitlePosition.Value = controller.PositionValue;
                        break;
                    case "Transparency" :
                        _trackBarSubtitleTransparency.Value = controller.Transparency;
                        break;
                    case "AssStyle" :
                        {
                            var path = controller.CurrentSubtitleStreamInfo?.IsExternal == true
                                ? controller.CurrentSubtitleStreamInfo.Path
                                : null;
                            // Only an existing external file gets a filter; in every other case
                            // the player's subtitles field is cleared with null.
                            if (File.Exists(path))
                            {
                                var subInfo = controller.AssStyle;
                                // Uses ToCodePageName when it gives a name, and otherwise the .NET
                                // encoding's BodyName, for the charenc option.
                                var fontName = subInfo.CodePage.ToCodePageName() ?? Encoding.GetEncoding(subInfo.CodePage).BodyName;
                                // Reflects over FontParam's public instance properties and keeps
                                // only the non-null ones as Name=Value pairs, so unset style
                                // fields are left out of force_style.
                                var values = typeof(FontParam).GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(fieldinfo => fieldinfo.GetValue(subInfo, null) != null).Select(fieldinfo => string.Format("{0}={1}", fieldinfo.Name, fieldinfo.GetValue(subInfo, null)));
                                var str = string.Format(":charenc={0}:force_style ='{1}'", fontName, string.Join(",", values));
                                // Backslashes are doubled and colons escaped because a colon
                                // separates filter options; for example, C:\a.srt becomes
                                // C\:\\a.srt before the options are appended.
                                var subpath = string.Format("{0}{1}", path.Replace("\\", "\\\\").Replace(":", "\\:"), str);
                                MediaLib.SetPlayField(PlayID, "subtitles", subpath);
                            }
                            else
                            {
                                MediaLib.SetPlayField(PlayID, "subtitles", (object)null);
                            }
                            break;
                        }

                }

                // Runs after every notification, including property names that no case handles.
                controller.Refresh(PlayID);
            };
            controller.PropertyChanged += handler;
            // Detaching on dispose stops the controller from calling into controls that have
            // already been disposed.
            Disposed += (s, e) => controller.PropertyChanged -= handler;
        }

        #endregion 初始化

    }
}
