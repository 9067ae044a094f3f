// Stand-in for the maker's sign-in (account) service, which can't be had here. Nobody is signed
// in, no account expires, no message arrives, and the account and message windows only say that
// the account service is not available.
using System;
using System.Windows.Forms;

namespace Zenvitor.CommUtilities.Passport
{
    /// <summary>
    /// The user's account with the maker's sign-in service.
    /// </summary>
    public class Passport
    {
        public static readonly Passport Instance = new Passport();

        public bool IsLogged
        {
            get { return false; }
        }

        public bool IsSignedIn
        {
            get { return false; }
        }

        public bool IsExpired
        {
            get { return false; }
        }

        /// <summary>
        /// Raised when the signed-in account is about to expire; never, while nobody is signed in.
        /// </summary>
        public event Action<Passport, EventArgs> OnPassportAccountWillExpire;

        /// <summary>
        /// Raised with the number of new messages; never, while nobody is signed in.
        /// </summary>
        public event Action<Passport, int> OnPassportMessageAvaliable;

        /// <summary>
        /// The account window (sign in, account details).
        /// </summary>
        public void DisplayPassportAccount()
        {
            ShowNotAvailable();
        }

        /// <summary>
        /// The message window of the account.
        /// </summary>
        public void DisplayPassportMessage()
        {
            ShowNotAvailable();
        }

        private static void ShowNotAvailable()
        {
            MessageBox.Show(Lang.Get("account_unavailable"), Lang.Get("FullName", true), MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }
}
