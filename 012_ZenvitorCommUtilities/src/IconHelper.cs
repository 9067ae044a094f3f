using System;
using System.Drawing;
using System.Reflection;
using Zenvitor.Infrastructure.Utility;

namespace Zenvitor.CommUtilities
{
    /// <summary>
    /// Icons of the program.
    /// </summary>
    public static class IconHelper
    {
        private static Icon _entryAssemblyIcon;

        /// <summary>
        /// The icon of the program's executable (the application icon), read once. Null when it
        /// can't be read.
        /// </summary>
        public static Icon EntryAssemblyIcon
        {
            get
            {
                if (_entryAssemblyIcon == null)
                {
                    try
                    {
                        Assembly assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
                        _entryAssemblyIcon = Icon.ExtractAssociatedIcon(assembly.Location);
                    }
                    catch (Exception ex)
                    {
                        Log.E("IconHelper.EntryAssemblyIcon", ex);
                    }
                }
                return _entryAssemblyIcon;
            }
        }
    }
}
