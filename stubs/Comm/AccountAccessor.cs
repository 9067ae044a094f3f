// Stand-in for the maker's sign-in service (see Passport.cs): nobody is signed in, so there is no
// account information.
using System.Collections.Generic;

namespace Zenvitor.CommUtilities.Passport
{
    /// <summary>
    /// The details of the signed-in account.
    /// </summary>
    public static class AccountAccessor
    {
        /// <summary>
        /// The values of the named fields (e.g. "userid", "email") of the signed-in account, or
        /// null when nobody is signed in.
        /// </summary>
        public static IDictionary<string, string[]> GetAccountInfo(params string[] fields)
        {
            return null;
        }
    }
}
