/*
 * Describes one playable video stream: its id, a title, the address and play path, format fields,
 * size and duration, HTTP header values to send with requests, and the protocol. Title is the only
 * property with logic: it strips invalid characters and falls back to a name built from the
 * current time, recording the fallback in IsAutoTitle. ToString joins the format fields, protocol
 * and URL into one line, and IsDash reads the format note.
 */
using Zenvitor.CommUtilities;
using Microsoft.VisualBasic.CompilerServices;

namespace Zenvitor.Net.Video
{
	public class SpideredBasicVideoInfo
	{
			private string _VideoID;

			/// <summary>
			/// Backing value for Title, stored as object and turned back into a string by the Title
			/// getter through Conversions.ToString.
			/// </summary>
			private object m_title;

			private bool _IsAutoTitle;

			private string _VideoUrl;

			private string _PlayPath;

			private string _FormatName;

			private string _ExtensionName;

			private string _FormatNote;

			private string _FormatID;

			private int _Width;

			private int _Height;

			private long _FileSize;

			private long _Duration;

			private string _HttpHeaderUserAgent;

			private string _HttpHeaderCookie;

			private string _HttpHeaderReferer;

			private enumProtocolType _ProtocolType;
			public SpideredBasicVideoInfo()
		{
			VideoID = string.Empty;
			// Set directly rather than through Title, so IsAutoTitle stays false here even though
			// this default is a generated time-based name.
			m_title = CommUtilities.Utils.GetFilenameFromTime(true, "-");
			IsAutoTitle = false;
			VideoUrl = string.Empty;
			PlayPath = string.Empty;
			FormatName = string.Empty;
			ExtensionName = string.Empty;
			FormatNote = string.Empty;
			FormatID = string.Empty;
			Width = 0;
			Height = 0;
			FileSize = 0L;
			Duration = 0L;
			HttpHeaderUserAgent = string.Empty;
			HttpHeaderCookie = string.Empty;
			HttpHeaderReferer = string.Empty;
			// HTTP is the default until a parser chooses another protocol, such as RTMP.
			ProtocolType = enumProtocolType.Protocol_HTTP;
		}

		public string VideoID
		{
			get
			{
				return _VideoID;
			}
			set
			{
				_VideoID = value;
			}
		}

		/// <summary>
		/// Written only by the Title setter and the constructor; true when the last title assigned
		/// was empty after cleaning and was replaced by a time-based name.
		/// </summary>
		internal bool IsAutoTitle
		{
			get
			{
				return _IsAutoTitle;
			}
			set
			{
				_IsAutoTitle = value;
			}
		}

		public string Title
		{
			get
			{
				return Conversions.ToString(m_title);
			}
			set
			{
				// Cleaning runs first, so a value made only of invalid characters counts as empty
				// and takes the time-based fallback just like an empty or null-like result.
				string localRemoveInvalidChars = CommUtilities.Utils.RemoveInvalidChars(value);
				if (string.IsNullOrEmpty(localRemoveInvalidChars))
				{
					localRemoveInvalidChars = CommUtilities.Utils.GetFilenameFromTime(true, "-");
					IsAutoTitle = true;
				}
				else
				{
					IsAutoTitle = false;
				}
				m_title = localRemoveInvalidChars;
			}
		}

		public string VideoUrl
		{
			get
			{
				return _VideoUrl;
			}
			set
			{
				_VideoUrl = value;
			}
		}

		public string PlayPath
		{
			get
			{
				return _PlayPath;
			}
			set
			{
				_PlayPath = value;
			}
		}

		public string FormatName
		{
			get
			{
				return _FormatName;
			}
			set
			{
				_FormatName = value;
			}
		}

		public string ExtensionName
		{
			get
			{
				return _ExtensionName;
			}
			set
			{
				_ExtensionName = value;
			}
		}

		public string FormatNote
		{
			get
			{
				return _FormatNote;
			}
			set
			{
				_FormatNote = value;
			}
		}

		public string FormatID
		{
			get
			{
				return _FormatID;
			}
			set
			{
				_FormatID = value;
			}
		}

		public int Width
		{
			get
			{
				return _Width;
			}
			set
			{
				_Width = value;
			}
		}

		public int Height
		{
			get
			{
				return _Height;
			}
			set
			{
				_Height = value;
			}
		}

		public long FileSize
		{
			get
			{
				return _FileSize;
			}
			set
			{
				_FileSize = value;
			}
		}

		public long Duration
		{
			get
			{
				return _Duration;
			}
			set
			{
				_Duration = value;
			}
		}

		public string HttpHeaderUserAgent
		{
			get
			{
				return _HttpHeaderUserAgent;
			}
			set
			{
				_HttpHeaderUserAgent = value;
			}
		}

		public string HttpHeaderCookie
		{
			get
			{
				return _HttpHeaderCookie;
			}
			set
			{
				_HttpHeaderCookie = value;
			}
		}

		public string HttpHeaderReferer
		{
			get
			{
				return _HttpHeaderReferer;
			}
			set
			{
				_HttpHeaderReferer = value;
			}
		}

		public enumProtocolType ProtocolType
		{
			get
			{
				return _ProtocolType;
			}
			set
			{
				_ProtocolType = value;
			}
		}

		/// <summary>
		/// ProtocolType is formatted by its enum member name, giving a line such as the id,
		/// extension, format name, note, protocol name and URL in that order.
		/// </summary>
		public override string ToString()
		{
			return string.Format("{0}, {1}, {2}, {3}, {4}, {5}", new object[]
			{
				FormatID, ExtensionName, FormatName, FormatNote, ProtocolType, VideoUrl
			});
		}

		internal bool IsDash
		{
			get
			{
				// Lowercasing makes the match case-insensitive, so a note containing DASH or Dash
				// counts; a FormatNote set to null would make this throw.
				return FormatNote.ToLower().Contains("dash");
			}
		}
	}
}
