using System;
using System.Collections.Generic;

namespace Zenvitor.CommUtilities
{
    /// <summary>
    /// Where the licence of the program is kept.
    /// </summary>
    public enum enumLicenseLocation
    {
        /// <summary>Beside the program.</summary>
        ApplicationDirectory,
        /// <summary>In the user's application data folder.</summary>
        AppDataDirectory
    }

    /// <summary>
    /// How the program may be activated: by licence key, by a signed-in account, or both.
    /// </summary>
    [Flags]
    public enum enumAppActivateType
    {
        LicenseKey = 1,
        Account = 2
    }

    /// <summary>
    /// The program's identity as the common parts see it.
    /// </summary>
    public class CommAppInfo
    {
        public string AppID { get; set; }

        /// <summary>
        /// The edition, e.g. "trial".
        /// </summary>
        public string Type { get; set; }

        public string Version { get; set; }

        public string Language { get; set; }

        /// <summary>
        /// Compares licence editions (<see cref="Type"/> values).
        /// </summary>
        public IComparer<string> LicenseCompare { get; set; }

        public enumLicenseLocation LicenseSaveLocation { get; set; }

        public enumAppActivateType ActivateType { get; set; }

        /// <summary>
        /// A volume (site) licence edition: activated by key only, with no personal account.
        /// </summary>
        public bool IsVolType { get; set; }
    }
}
