/*
 * A video entry that also carries its own array of format items, which stays null until assigned.
 */
namespace Zenvitor.Net.Video
{
	public class SpideredVideoSegmentItem : SpideredBasicVideoInfo
	{
			private SpideredVideoFormatItem[] _Formats;
			public SpideredVideoSegmentItem()
		{
			Formats = null;
		}

		public SpideredVideoFormatItem[] Formats
		{
			get
			{
				return _Formats;
			}
			set
			{
				_Formats = value;
			}
		}
	}
}
