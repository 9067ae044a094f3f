using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Zenvitor.CommUtilities;
using Zenvitor.CommUtilities.License;
using Zenvitor.Infrastructure.Utility;
using Zenvitor.VideoConverter.SubForm;

namespace Zenvitor.VideoConverter.Component.ConfigFile
{
    /// <summary>
    /// The program's licence. A licence key counts only when the licence server activates it; the
    /// activated key is kept in license.key (beside the program or in the app data folder, as
    /// CommInfo.AppInfo.LicenseSaveLocation says) and confirmed again at each start. Without one
    /// the program is a trial, and <see cref="Check"/> reminds the user to register.
    /// </summary>
    internal static class Register
    {
        private const string LicenseFileName = "license.key";

        static Register()
        {
            IsTrial = true;
        }

        public static bool IsTrial { get; private set; }

        /// <summary>
        /// The address the licence is registered to; null in the trial.
        /// </summary>
        public static string Email { get; private set; }

        /// <summary>
        /// An activated volume licence covers every seat: there is nothing to buy or register.
        /// </summary>
        public static bool IsPublicLicense
        {
            get { return !IsTrial && CommInfo.AppInfo != null && CommInfo.AppInfo.IsVolType; }
        }

        /// <summary>
        /// Whether the licence comes with a signed-in account instead of a key. Accounts need the
        /// sign-in service, which this build does not have (stubs/Comm/Passport.cs), so the
        /// licence is a key.
        /// </summary>
        public static bool UseAccount
        {
            get { return false; }
        }

        /// <summary>
        /// Licence editions (CommAppInfo.Type) compare by name, ignoring case.
        /// </summary>
        public static IComparer<string> LicenseComparer
        {
            get { return StringComparer.OrdinalIgnoreCase; }
        }

        private static string LicenseFile
        {
            get
            {
                bool besideProgram = CommInfo.AppInfo != null && CommInfo.AppInfo.LicenseSaveLocation == enumLicenseLocation.ApplicationDirectory;
                return Path.Combine(besideProgram ? AppDomain.CurrentDomain.BaseDirectory : Global.AppDataDir, LicenseFileName);
            }
        }

        /// <summary>
        /// Reads the kept licence key and has the licence server confirm it.
        /// </summary>
        public static void Initialize()
        {
            IsTrial = true;
            Email = null;
            try
            {
                if (File.Exists(LicenseFile))
                {
                    Activate(File.ReadAllText(LicenseFile));
                }
            }
            catch (Exception ex)
            {
                Log.E("Register.Initialize", ex);
            }
        }

        /// <summary>
        /// Has the licence server activate <paramref name="key"/>. An activated key ends the trial
        /// and is kept; a refused one changes nothing.
        /// </summary>
        public static bool Activate(string key)
        {
            string email;
            if (string.IsNullOrWhiteSpace(key) || !LicenseServer.Activate(CommInfo.AppInfo, key.Trim(), out email))
            {
                return false;
            }
            IsTrial = false;
            Email = email;
            File.WriteAllText(LicenseFile, key.Trim());
            return true;
        }

        /// <summary>
        /// Opens the registration form.
        /// </summary>
        public static void Show(IWin32Window owner)
        {
            using (var form = new FormRegister())
            {
                form.ShowDialog(owner);
            }
        }

        /// <summary>
        /// In the trial, shows the reminder to register.
        /// </summary>
        public static void Check(IWin32Window owner)
        {
            if (IsTrial)
            {
                using (var reminder = new FormRegisterReminder())
                {
                    reminder.ShowDialog(owner);
                }
            }
        }
    }
}
