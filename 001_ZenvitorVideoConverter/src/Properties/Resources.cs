namespace Zenvitor.VideoConverter.Properties
{
    /// <summary>
    /// Text resources of the program itself (the pictures and texts shared with the other parts
    /// are in Zenvitor.VideoConverter.Resources).
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// fonts.conf for FFmpeg's subtitle renderer: UtilFFMpegFont puts the system font folder
        /// into &lt;dir&gt; and the font cache folder into &lt;cachedir&gt;, which
        /// CommonClass.GetFontCachePath reads back from the start of its line.
        /// </summary>
        internal const string FontConfig =
@"<?xml version=""1.0""?>
<!DOCTYPE fontconfig SYSTEM ""fonts.dtd"">
<fontconfig>
<dir></dir>
<cachedir></cachedir>
<config>
<rescan><int>30</int></rescan>
</config>
</fontconfig>
";
    }
}
