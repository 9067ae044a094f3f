namespace Zenvitor.CommUtilities
{
    /// <summary>
    /// Facts about the running edition of the program.
    /// </summary>
    public static class Tools
    {
        /// <summary>
        /// An enterprise installation runs on a volume licence and has no personal account, so
        /// the account and message buttons are hidden.
        /// </summary>
        public static bool IsEnterprise
        {
            get { return CommInfo.AppInfo != null && CommInfo.AppInfo.IsVolType; }
        }
    }
}
