/*
 * Builds a SpideredVideoInfo for a page URL from its query string: a title, an archive file name
 * in f and a chapter id. It fetches the page as Shift_JIS for a fallback title, then fetches the
 * archive file beside the page, finds the group for the chapter and joins its rtmp and movie
 * attributes into an RTMP address. Errors are not thrown to the caller; they end up as text in
 * ErrorMessage, alongside whatever fields were already set.
 */
using System.Web;
using Zenvitor.CommUtilities;
using Microsoft.VisualBasic.CompilerServices;
using System;

namespace Zenvitor.Net.Video.VideoInfoParser
{
	public class NHKOrJP : VideoInfoParserInterface
	{
		public NHKOrJP()
		{
		}

		public SpideredVideoInfo GetInfo(string webpageUrl)
		{
			SpideredVideoInfo localSpideredVideoInfo = new SpideredVideoInfo();
			localSpideredVideoInfo.WebpageUrl = webpageUrl;
			try
			{
				// The page is fetched and its title read before the query is examined, even when
				// the query supplies its own title.
				string str1 = CommUtilities.Utils.GetTitleFromHtml(XWebClient.GetHtmlFromCache(webpageUrl, "shift-jis"));
				Uri localUri = new Uri(webpageUrl);
				string localQuery = localUri.Query;
				string str2 = HttpUtility.ParseQueryString(localQuery).Get("f");
				string str3 = HttpUtility.ParseQueryString(localQuery).Get("chapter");
				// The title value is URL-decoded again after ParseQueryString has already decoded
				// it once, then cleaned of invalid characters.
				string localRemoveInvalidChars = CommUtilities.Utils.RemoveInvalidChars(HttpUtility.UrlDecode(HttpUtility.ParseQueryString(localQuery).Get("title")));
				if (!string.IsNullOrEmpty(localRemoveInvalidChars))
				{
					localSpideredVideoInfo.Title = localRemoveInvalidChars;
				}
				else
				{
					localSpideredVideoInfo.Title = str1;
				}
				if ((!string.IsNullOrEmpty(str2)) && (!string.IsNullOrEmpty(str3)))
				{
					// The archive file is resolved against the parent of the page URL, under an
					// archive folder named by f.
					string localGetHtmlFromCache = XWebClient.GetHtmlFromCache(CommUtilities.Utils.GetParentUriString(localUri) + "archive/" + str2);
					if (!string.IsNullOrEmpty(localGetHtmlFromCache))
					{
						// Takes the text from the chapter's group element onward; the rtmp and
						// movie lookups below take the first match in that text.
						string str4 = CommUtilities.Utils.RegexGet(localGetHtmlFromCache, "<group id=\"" + str3 + "\".*", true);
						string str5 = CommUtilities.Utils.RegexGet(str4, "rtmp=\".*?\"", true).Replace("rtmp=", "").Replace("\"", "").Trim();
						string str6 = CommUtilities.Utils.RegexGet(str4, "movie=\".*?\"", true).Replace("movie=", "").Replace("\"", "").Trim();
						string str7 = str5 + str6;
						if (!string.IsNullOrEmpty(str7))
						{
							localSpideredVideoInfo.ExtensionName = "mp4";
							localSpideredVideoInfo.ProtocolType = enumProtocolType.Protocol_RTMP;
							localSpideredVideoInfo.VideoUrl = str7;
						}
						else
						{
							localSpideredVideoInfo.ErrorMessage = "Sorry about that, the video you have requested Is Not available.";
						}
					}
				}
				else
				{
					localSpideredVideoInfo.ErrorMessage = "Error: the xml file or chapter id is empty";
				}
			}
			catch (Exception localException1)
			{
				// The ProjectData calls set and then clear the Visual Basic error state around the
				// handler; only the exception message is kept, in ErrorMessage.
				ProjectData.SetProjectError(localException1);
				Exception localException2 = localException1;
				localSpideredVideoInfo.ErrorMessage = "Excepion:" + localException2.Message;
				ProjectData.ClearProjectError();
			}
			return localSpideredVideoInfo;
		}
	}
}
