/*
 * Drives subtitle editing for a conversion task. It keeps a selectable list of subtitle streams
 * and a selectable list of text style colour sets, plus font, colour, code page, position,
 * transparency and delay settings, and rebuilds the source's subtitle style from them. Changes to
 * the style-related properties pass through the inherited self-subscribed handler, which rewrites
 * the fields of the shared FontParam and then raises AssStyle; a stream selection change is also
 * copied to the source. External subtitle files can be inserted at the top of the stream list. The
 * snapshot override saves and restores both lists with their selections for transactions.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using Zenvitor.Infrastructure;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.Media.FFMpeg;
using Zenvitor.Media.FFMpeg.Resources;
using Zenvitor.VideoConverter.Component;
using Zenvitor.VideoConverter.WControl;
using Zenvitor.VideoEditor.Helper;

namespace Zenvitor.VideoConverter.Model.Controller
{
    internal class EditSubtitleController : EditController
    {
        /// <summary>
        /// Base palette for the style colour sets; the constructor uses each entry three times.
        /// </summary>
        private static readonly Color[] Colors = {
            Color.FromArgb(-16777216),
			Color.FromArgb(-1),
			Color.FromArgb(-15321072),
			Color.FromArgb(-16032610),
			Color.FromArgb(-15564154),
			Color.FromArgb(-10767558),
			Color.FromArgb(-6375644),
			Color.FromArgb(-2442711),
			Color.FromArgb(-2780382),
			Color.FromArgb(-3313380),
			Color.FromArgb(-3654365),
			Color.FromArgb(-1795420),
			Color.FromArgb(-7467677),
			Color.FromArgb(-11986571),
			Color.FromArgb(-13293958),
			Color.FromArgb(-15710580)
		};

        private Font _font;
        private Color? _fontColor;
        private string _codePage;
        private int _position;
        private int _positionValue;
        private int _transparency;
        private int _sdelay;

        /// <summary>
        /// Builds 48 colour sets from the 16-entry palette in three groups: shadow plus border
        /// colour, then back colour only, then border colour only. The list events are forwarded as
        /// property changes, so selection changes reach the handler. The closing StyleColors
        /// notification announces the filled list.
        /// </summary>
        public EditSubtitleController(Func<ConvertTask> getTask)
            : base(getTask)
        {
            // init StyleColors
            var colorList = Enumerable
                .Range(0, 3)
                .SelectMany(i => Colors.Select(color => new SubtitleStyleColors
                {
                    TextShadowColor = i == 0 ? color : Color.Empty,
                    TextBackColor = i == 1 ? color : Color.Empty,
                    TextBorderColor = i == 1 ? Color.Empty : color,
                })).ToArray();
            StyleColors = new SelectableList<SubtitleStyleColors>(colorList);
            StyleColors.CollectionChanged += (sender, args) => OnPropertyChanged(nameof(StyleColors));
            StyleColors.SelectedChanged += (sender, args) => OnPropertyChanged(nameof(CurrentStyleColor));

            SubtitleStreamInfos = new SelectableList<StreamInfo>();
            SubtitleStreamInfos.CollectionChanged += (sender,args) => OnPropertyChanged(nameof(SubtitleStreamInfos));
            SubtitleStreamInfos.SelectedChanged += (sender, args) => OnPropertyChanged(nameof(CurrentSubtitleStreamInfo));

            Font = GlobalFonts.Font18;
            OnPropertyChanged(nameof(StyleColors));
        }

        /// <summary>
        /// Discards the current style object first, so the rebuild triggered by the following
        /// setters writes into a fresh FontParam. The selection falls back to the first embedded
        /// stream, or to null when only external ones exist.
        /// </summary>
        public override void Reset()
        {
            Task.Source.sub_info = new FontParam();
            OnPropertyChanged(nameof(AssStyle));

            CurrentSubtitleStreamInfo = SubtitleStreamInfos.FirstOrDefault(info => info.IsExternal == false);
            Font = GlobalFonts.Font18;
            FontColor = null;
            CodePage = null;
            Position = 0;
            PositionValue = 0;
            Transparency = 0;
            Sdelay = 0;
        }

        /// <summary>
        /// Creates and stores an empty FontParam on first access, so the handler always has an
        /// object to fill.
        /// </summary>
        public FontParam AssStyle => Task.Source.sub_info ?? (Task.Source.sub_info = new FontParam());
        public SelectableList<StreamInfo> SubtitleStreamInfos { get; }
        public StreamInfo CurrentSubtitleStreamInfo
        {
            get => SubtitleStreamInfos.Current;
            set => SubtitleStreamInfos.Current = value;
        }

        // TextShadow, TextBack, TextBorder
        public SelectableList<SubtitleStyleColors> StyleColors { get; }
        /// <summary>
        /// Assigning null selects SubtitleStyleColors.Empty instead.
        /// </summary>
        public SubtitleStyleColors? CurrentStyleColor
        {
            get => StyleColors.Current;
            set => StyleColors.Current = value ?? SubtitleStyleColors.Empty;
        }

        public Font Font
        {
            get => _font;
            set => SetProperty(ref _font, value);
        } // font type, size
        public Color? FontColor
        {
            get => _fontColor;
            set => SetProperty(ref _fontColor, value);
        } // font color
        public string CodePage
        {
            get => _codePage;
            set => SetProperty(ref _codePage, value);
        } // code page
        public int Position
        {
            get => _position;
            set => SetProperty(ref _position, value);
        } // top, center, bottom
        public int PositionValue
        {
            get => _positionValue;
            set => SetProperty(ref _positionValue, value);
        } // 0 + margin, 50%
        public int Transparency
        {
            get => _transparency;
            set => SetProperty(ref _transparency, value);
        }
        /// <summary>
        /// Not among the handler's cases, so changing it leaves AssStyle untouched.
        /// </summary>
        public int Sdelay
        {
            get => _sdelay;
            set => SetProperty(ref _sdelay, value);
        } // sync, -450 ~ 450

        /// <summary>
        /// Rebuilds AssStyle in place after the base handler has run, whenever a font, colour,
        /// transparency, code page, position or stream property changes.
        /// </summary>
        protected override void InnerOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            base.InnerOnPropertyChanged(sender, args);
            switch (args.PropertyName)
            {
                case nameof(Font):
                case nameof(CurrentStyleColor):
                case nameof(FontColor):
                case nameof(Transparency):
                case nameof(CodePage):
                case nameof(Position):
                case nameof(PositionValue):
                case nameof(CurrentSubtitleStreamInfo):
                    {
                        // Only an external stream supplies a file path, which is used below to
                        // guess its encoding; embedded streams leave it null.
                        var filePath = CurrentSubtitleStreamInfo?.IsExternal ?? false 
                            ? CurrentSubtitleStreamInfo.Path 
                            : null;
                        var font = Font;
                        var fcolor = FontColor;
                        // Transparency 0–100 is scaled to an alpha of 0–255; for example, 100
                        // gives 255 and 40 gives 102. The same alpha goes into each colour below.
                        var alpha = Convert.ToInt32(Transparency*2.55);

                        // The outline colour comes from the set's back colour when its border
                        // style parameter is "3", from its border colour when it is "1", and is
                        // empty otherwise.
                        var textstyle = CurrentStyleColor ?? SubtitleStyleColors.Empty;

                        // text back color
                        var textbackcolor = textstyle.ParamsBorderStyle == "3"
                            ? textstyle.TextBackColor
                            : textstyle.ParamsBorderStyle == "1"
                                ? textstyle.TextBorderColor
                                : Color.Empty;
                        
                        var newstyle = AssStyle;

                        // White stands in for an unset or empty font colour.
                        newstyle.PrimaryColour =
                            Color.FromArgb(alpha, (fcolor == null || fcolor == Color.Empty) ? Color.White : fcolor.Value).ToAbgrString("&H");

                        // Black is used when no colour set is selected or the chosen back or
                        // border colour is empty.
                        newstyle.OutlineColour = Color.FromArgb(alpha,
                            textstyle.IsEmpty || textbackcolor == Color.Empty ? Color.Black : textbackcolor).ToAbgrString("&H");

                        // A missing shadow colour leaves BackColour null; otherwise an alpha of 0
                        // is replaced by 110.
                        newstyle.BackColour = textstyle.IsEmpty
                            ? null
                            : textstyle.TextShadowColor == Color.Empty
                                ? null
                                : Color.FromArgb(alpha == 0 ? 110 : alpha, textstyle.TextShadowColor).ToAbgrString("&H");
                        newstyle.BorderStyle = textstyle.ParamsBorderStyle;
                        newstyle.OutLine = textstyle.ParamsOutLine;
                        newstyle.Shadow = textstyle.ParamsShadow;

                        // Requests the family name under a fixed language identifier, so the name
                        // doesn't follow the current UI culture.
                        newstyle.Fontname = font?.FontFamily.GetName(1033);
                        // Sizes of 1 or below give null. Otherwise the size is scaled by the
                        // unit's pixel factor and written with ten decimals in invariant culture;
                        // for example, 18 with a factor of 1 gives "18.0000000000".
                        newstyle.FontSize = (font == null || font.Size <= 1f) ? null : (font.Size * font.Unit.UnitToPixelFactors().X).ToString("F10", CultureInfo.InvariantCulture);
                        // Style flags are written as "-1" for on and "0" for off, and as null when
                        // there is no font.
                        newstyle.Bold = font == null ? null : font.Bold ? "-1" : "0";
                        newstyle.Italic = font == null ? null : font.Italic ? "-1" : "0";
                        newstyle.Underline = font == null ? null : font.Underline ? "-1" : "0";
                        newstyle.StrikeOut = font == null ? null : font.Strikeout ? "-1" : "0";

                        // Position 0 gives "2", 1 gives "10" and 2 gives "6"; any other value also
                        // gives "2".
                        newstyle.Alignment = (2 + (Position == 2 ? 4 : 0) + (Position == 1 ? 8 : 0)).ToString("D", CultureInfo.InvariantCulture);

                        // Written as a plain integer in invariant culture, with 4 passed to
                        // EnsureRange as its lower bound.
                        newstyle.MarginV = (0 + MathExt.EnsureRange(PositionValue, 4, PositionValue)).ToString("D", CultureInfo.InvariantCulture);

                        int pagecode;
                        // An explicit code page wins. Otherwise an existing external file's
                        // content is used to guess one, with failures ignored, and 437 is the last
                        // fallback. File.Exists returns false for the null path of embedded
                        // streams, so those skip the guess.
                        int encodecode = int.TryParse(CodePage, NumberStyles.Any, CultureInfo.InvariantCulture, out pagecode) ? pagecode : -1;
                        if (encodecode < 0 && File.Exists(filePath))
                        {
                            try
                            {
                                encodecode = new FileInfo(filePath).GuessTextEncoding().CodePage;
                            }
                            catch
                            {
                            }
                        }
                        if (encodecode < 0)
                        {
                            encodecode = 437;
                        }
                        newstyle.CodePage = encodecode;
                        // Raised only after all fields are written, so listeners see a complete
                        // style.
                        OnPropertyChanged(nameof(AssStyle));
                    }
                    break;
            }

            switch (args.PropertyName)
            {
                // Runs after the style rebuild and hands the selected stream, or null, to the
                // source.
                case nameof(CurrentSubtitleStreamInfo):
                    Task.Source.SubtitleStreamInfo = CurrentSubtitleStreamInfo;
                    break;
            }
        }

        /// <summary>
        /// Skips StyleColors and passes every other name to the base implementation.
        /// </summary>
        protected override void DumpChangedProperty(string propertyName)
        {
            switch (propertyName)
            {
                case nameof(StyleColors):
                    return;
            }

            base.DumpChangedProperty(propertyName);
        }

        /// <summary>
        /// Opens a subtitle search page for the source file's name without its extension, with
        /// spaces turned into '+'.
        /// </summary>
        public void SearchSubtitle()
        {
            string filename = System.IO.Path.GetFileNameWithoutExtension(Path) ?? string.Empty;
            StringExt.OpenUrl(string.Format("http://www.opensubtitles.org/search2/sublanguageid-all/moviename-{0}", filename.Replace(' ', '+')));
        }

        /// <summary>
        /// Returns false and clears the selection when the file is missing. Returns true without
        /// changes when that file is already the selected top entry, with the path compared
        /// case-insensitively.
        /// </summary>
        public bool InsertTopExternalSubtitle(string file)
        {
            if (!File.Exists(file))
            {
                // set none
                CurrentSubtitleStreamInfo = null;
                return false;
            }

            if (SubtitleStreamInfos.Index == 0 && CurrentSubtitleStreamInfo?.IsExternal == true &&
                string.Equals(CurrentSubtitleStreamInfo?.Path, file, StringComparison.OrdinalIgnoreCase))
                return true;

            // insert & select
            StreamInfo info = new StreamInfo
            {
                IsExternal = true,
                Path = file,
                Index = -1,
            };
            // Probes the file for its first subtitle stream. The cast to nullable lets
            // FirstOrDefault return null rather than a zeroed struct when none exists. Probe
            // errors are swallowed and leave Info unset, so an unreadable file is still inserted.
            try
            {
                long start;
                info.Info = MediaLib.GetStreamInfo(file, out start)
                    .Select(x => (Stream_Info?) x)
                    .FirstOrDefault(x => x?.codec_type == AVMediaType.AVMEDIA_TYPE_SUBTITLE);
            }
            catch { }

            // remove duplicated external items
            SubtitleStreamInfos
                .Where(info1 => info1.IsExternal && string.Equals(file, info1.Path, StringComparison.OrdinalIgnoreCase))
                .ToArray().ForEach(info1 => SubtitleStreamInfos.Remove(info1));

            // Earlier external entries for the same path were copied to an array before removal,
            // so the list isn't modified while it is enumerated. The new entry then goes to the
            // top and is selected, which rebuilds the style.
            SubtitleStreamInfos.Insert(0, info);
            CurrentSubtitleStreamInfo = info;
            return true;
        }

        /// <summary>
        /// Deep-clones both lists and the font so later edits don't alter the snapshot, and records
        /// the selected indices. Restore refills each list before setting its index, because the
        /// index refers to positions in the refilled list. It captures subtitle state only, not the
        /// base preset and size.
        /// </summary>
        protected override IBackupBasic CreateBackupInfo()
        {
            var info = new BackupInfo()
            {
                SubtitleStreamInfos = SubtitleStreamInfos.ToArray().DeepClone(),
                SubtitleStreamInfoIndex = SubtitleStreamInfos.Index,
                StyleColors = StyleColors.ToArray().DeepClone(),
                StyleColorIndex = StyleColors.Index,
                Font = Font?.Clone() as Font,
                FontColor = FontColor,
                CodePage = CodePage,
                Position = Position,
                PositionValue = PositionValue,
                Transparency = Transparency,
                Sdelay = Sdelay,
            };
            return new BackupBasicAction<BackupInfo>(info, x =>
            {
                SubtitleStreamInfos.Clear();
                SubtitleStreamInfos.AddRange(x.SubtitleStreamInfos ?? new StreamInfo[0]);
                SubtitleStreamInfos.Index = x.SubtitleStreamInfoIndex;

                StyleColors.Clear();
                StyleColors.AddRange(x.StyleColors ?? new SubtitleStyleColors[0]);
                StyleColors.Index = x.StyleColorIndex;

                Font = x.Font;
                FontColor = x.FontColor;
                CodePage = x.CodePage;
                Position = x.Position;
                PositionValue = x.PositionValue;
                Transparency = x.Transparency;
                Sdelay = x.Sdelay;
            });
        }

        private class BackupInfo
        {
            public StreamInfo[] SubtitleStreamInfos { get; set; }
            public int SubtitleStreamInfoIndex { get; set; }
            public SubtitleStyleColors[] StyleColors { get; set; }
            public int StyleColorIndex { get; set; }
            public Font Font { get; set; }
            public Color? FontColor { get; set; }
            public string CodePage { get; set; }
            public int Position { get; set; }
            public int PositionValue { get; set; }
            public int Transparency { get; set; }
            public int Sdelay { get; set; }
        }
    }
}
