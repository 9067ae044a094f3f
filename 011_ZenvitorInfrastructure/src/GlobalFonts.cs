/*
 * Builds, once, the user-interface fonts that callers share, each a pixel-sized font of a single
 * family chosen at type initialization. FindFamily picks that family. Create multiplies the size
 * by the vertical DPI scale, and CreateFixed keeps the size as given. All fonts are built during
 * static initialization and kept for the life of the process.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.Linq;
using Zenvitor.Infrastructure.Utility;

namespace Zenvitor.Infrastructure
{
    /// <summary>
    /// The fonts of the user interface. The number is the size in pixels; the plain fonts are
    /// scaled by the screen DPI (<see cref="DpiEx.ScaleXY"/>), the "Fixed" ones are not (their
    /// callers scale them). The family is the first of the preferred UI families that is
    /// installed, else the system's default sans-serif family.
    /// </summary>
    public static class GlobalFonts
    {
        /// <summary>
        /// Order is priority: the first name here that is installed wins, even if a later one is
        /// also present.
        /// </summary>
        private static readonly string[] PreferredFamilies =
        {
            "Microsoft YaHei UI", "Segoe UI", "Noto Sans", "DejaVu Sans", "Liberation Sans"
        };

        /// <summary>
        /// Static initializers run in textual order, so this field must stay above the font
        /// properties; moved below them, Create would build every font from a null family.
        /// </summary>
        private static readonly FontFamily Family = FindFamily();

        private static FontFamily FindFamily()
        {
            try
            {
                // The collection is only needed to test names; it is disposed, and a fresh
                // FontFamily is built from the matched name.
                using (var fonts = new InstalledFontCollection())
                {
                    // Picks the first preferred name that matches any installed family name,
                    // ignoring case; null when none is installed.
                    var name = PreferredFamilies.FirstOrDefault(preferred =>
                        fonts.Families.Any(family => string.Equals(family.Name, preferred, StringComparison.OrdinalIgnoreCase)));
                    if (name != null)
                    {
                        return new FontFamily(name);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while listing fonts is logged and falls through to the generic
                // sans-serif family rather than failing type initialization.
                Log.W(ex);
            }
            return FontFamily.GenericSansSerif;
        }

        private static Font Create(float size, FontStyle style = FontStyle.Regular)
        {
            // Only ScaleY is applied, to both axes alike; e.g. size 12 at ScaleY 1.5 gives an
            // 18-pixel font.
            return new Font(Family, size * DpiEx.ScaleY, style, GraphicsUnit.Pixel);
        }

        private static Font CreateFixed(float size, FontStyle style = FontStyle.Regular)
        {
            // No DPI factor: 12 stays 12 pixels whatever the screen scale.
            return new Font(Family, size, style, GraphicsUnit.Pixel);
        }

        public static Font Font9 { get; } = Create(9f);

        public static Font Font11 { get; } = Create(11f);

        public static Font Font11Fixed { get; } = CreateFixed(11f);

        public static Font Font12 { get; } = Create(12f);

        public static Font Font12Bold { get; } = Create(12f, FontStyle.Bold);

        public static Font Font12Fixed { get; } = CreateFixed(12f);

        public static Font Font12BoldFixed { get; } = CreateFixed(12f, FontStyle.Bold);

        public static Font Font13Bold { get; } = Create(13f, FontStyle.Bold);

        public static Font Font14 { get; } = Create(14f);

        public static Font Font14Bold { get; } = Create(14f, FontStyle.Bold);

        public static Font Font16 { get; } = Create(16f);

        public static Font Font16BoldFixed { get; } = CreateFixed(16f, FontStyle.Bold);

        public static Font Font17 { get; } = Create(17f);

        public static Font Font17BoldFixed { get; } = CreateFixed(17f, FontStyle.Bold);

        public static Font Font18 { get; } = Create(18f);

        public static Font Font20Bold { get; } = Create(20f, FontStyle.Bold);

        public static Font Font24Bold { get; } = Create(24f, FontStyle.Bold);

        public static Font Font26Bold { get; } = Create(26f, FontStyle.Bold);

        public static Font Font28Italic { get; } = Create(28f, FontStyle.Italic);

        public static Font Font32Bold { get; } = Create(32f, FontStyle.Bold);

        public static Font Font72 { get; } = Create(72f);
    }
}
