using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using Zenvitor.CommUtilities;

namespace Zenvitor.Net.Video.VideoInfoParser
{
	/// <summary>
	/// Any site without a parser of its own: a page gives its title and the first video it embeds
	/// (&lt;video src&gt;, &lt;source src&gt; or og:video); an address that answers with media is
	/// the video itself.
	/// </summary>
	public class WebPage : VideoInfoParserInterface
	{
		private static readonly Regex VideoSource = new Regex(
			"<(?:video|source)\\b[^>]*?\\ssrc\\s*=\\s*[\"']([^\"']+)[\"']" +
			"|<meta\\b[^>]*?property\\s*=\\s*[\"']og:video(?::url)?[\"'][^>]*?content\\s*=\\s*[\"']([^\"']+)[\"']",
			RegexOptions.IgnoreCase);

		/// <summary>
		/// Like NHKOrJP it never throws: a failure is returned in ErrorMessage, with VideoUrl left
		/// empty.
		/// </summary>
		public SpideredVideoInfo GetInfo(string webpageUrl)
		{
			SpideredVideoInfo info = new SpideredVideoInfo();
			info.WebpageUrl = webpageUrl;
			try
			{
				Uri pageUri = new Uri(webpageUrl);
				Uri videoUri;
				string contentType = null;
				long length = 0;
				// HEAD tells a media file from a page without fetching the file. When it fails the
				// address is read as a page.
				using (HttpWebResponse head = EasyHttp.Head(webpageUrl))
				{
					if (head != null)
					{
						contentType = head.ContentType ?? string.Empty;
						length = head.ContentLength;
					}
				}
				if (contentType != null && contentType.IndexOf("html", StringComparison.OrdinalIgnoreCase) < 0
					&& !contentType.StartsWith("text/", StringComparison.OrdinalIgnoreCase))
				{
					videoUri = pageUri;
					info.Title = Uri.UnescapeDataString(Path.GetFileNameWithoutExtension(pageUri.AbsolutePath));
					info.FileSize = Math.Max(length, 0);
				}
				else
				{
					string html = XWebClient.GetHtmlFromCache(webpageUrl);
					info.Title = CommUtilities.Utils.GetTitleFromHtml(html);
					Match match = VideoSource.Match(html);
					if (!match.Success)
					{
						info.ErrorMessage = "Error: no video in the page";
						return info;
					}
					// The source may be relative to the page; the page is sent as its Referer.
					string source = match.Groups[1].Success ? match.Groups[1].Value : match.Groups[2].Value;
					videoUri = new Uri(pageUri, WebUtility.HtmlDecode(source));
					info.HttpHeaderReferer = webpageUrl;
				}
				info.VideoUrl = videoUri.AbsoluteUri;
				string extension = Path.GetExtension(videoUri.AbsolutePath).TrimStart('.');
				info.ExtensionName = string.IsNullOrEmpty(extension) ? "mp4" : extension;
			}
			catch (Exception ex)
			{
				info.ErrorMessage = "Exception:" + ex.Message;
			}
			return info;
		}
	}
}
