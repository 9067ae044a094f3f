/*
 * Groups an array of basic video entries under one DASH flag; it starts with the flag false and
 * Items null, so callers must check Items first.
 */
namespace Zenvitor.Net.Video
{
	public class SpideredVideoQualityInfo
	{
			private bool _IsDash;

			private SpideredBasicVideoInfo[] _Items;
			public SpideredVideoQualityInfo()
		{
			IsDash = false;
			Items = null;
		}

		public bool IsDash
		{
			get
			{
				return _IsDash;
			}
			set
			{
				_IsDash = value;
			}
		}

		public SpideredBasicVideoInfo[] Items
		{
			get
			{
				return _Items;
			}
			set
			{
				_Items = value;
			}
		}
	}
}
