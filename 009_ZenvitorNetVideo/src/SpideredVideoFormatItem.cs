/*
 * Inherits every field and default of SpideredBasicVideoInfo unchanged; segment items hold these
 * in Formats.
 */
namespace Zenvitor.Net.Video
{
	public class SpideredVideoFormatItem : SpideredBasicVideoInfo
	{
		public SpideredVideoFormatItem()
		{
		}
	}
}
