using System;

namespace Zenvitor.Infrastructure.Extension
{
    public static class UriExt
    {
        /// <summary>
        /// The address in canonical form, with escaped characters such as %2F in the path and query kept
        /// as given. Older frameworks unescaped them and needed their Uri forced into this form; the
        /// framework here (.NET 4.5 and later, Mono) builds it so already, so the address is returned
        /// as it is.
        /// </summary>
        public static Uri ForceCanonical(this Uri uri)
        {
            return uri;
        }
    }
}
