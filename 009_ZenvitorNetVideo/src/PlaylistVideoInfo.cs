/*
 * Holds one page of a playlist result: a title, the total item count, the page number and page
 * size, the items as string-keyed string pairs, and an error message. A new instance starts on
 * page 1 with 20 items per page and empty strings.
 */
using System.Collections.Generic;

namespace Zenvitor.Net.Video
{
	public class PlaylistVideoInfo
	{
			private string _Title;

			private int _TotalCount;

			private int _CurrentPage;

			private Dictionary<string, string>[] _Items;

			private string _ErrorMessage;

			private int _CountPerPage;
			public PlaylistVideoInfo()
		{
			Title = string.Empty;
			TotalCount = 0;
			CurrentPage = 1;
			// Items stays null until a caller fills it, so readers must check it before iterating;
			// each element is one item's key/value fields.
			Items = null;
			ErrorMessage = string.Empty;
			CountPerPage = 20;
		}

		public string Title
		{
			get
			{
				return _Title;
			}
			set
			{
				_Title = value;
			}
		}

		public int TotalCount
		{
			get
			{
				return _TotalCount;
			}
			set
			{
				_TotalCount = value;
			}
		}

		public int CurrentPage
		{
			get
			{
				return _CurrentPage;
			}
			set
			{
				_CurrentPage = value;
			}
		}

		public Dictionary<string, string>[] Items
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

		public string ErrorMessage
		{
			get
			{
				return _ErrorMessage;
			}
			set
			{
				_ErrorMessage = value;
			}
		}

		public int CountPerPage
		{
			get
			{
				return _CountPerPage;
			}
			set
			{
				_CountPerPage = value;
			}
		}
	}
}
