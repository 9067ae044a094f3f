using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Zenvitor.Infrastructure.Utility;

namespace Zenvitor.Infrastructure.Extension
{
    public static class PathExt
    {
        /// <summary>
        /// A path dir/name.ext, or dir/name(n).ext with the smallest n, that is neither on disk nor in
        /// reserved. An extension already ending the name is not added twice.
        /// </summary>
        public static string GetValidPath(this string dir, string name, string ext, string[] reserved)
        {
            ext = (ext ?? string.Empty).Trim().TrimStart('.');
            name = name ?? string.Empty;
            if (ext.Length > 0 && name.EndsWith("." + ext, StringComparison.OrdinalIgnoreCase))
            {
                name = name.Substring(0, name.Length - ext.Length - 1);
            }
            var suffix = ext.Length > 0 ? "." + ext : string.Empty;
            var taken = new HashSet<string>((reserved ?? new string[0]).Where(s => !string.IsNullOrEmpty(s)).Select(NormalizePath), StringComparer.OrdinalIgnoreCase);
            var path = Path.Combine(dir ?? string.Empty, name + suffix);
            for (var i = 1; File.Exists(path) || Directory.Exists(path) || taken.Contains(NormalizePath(path)); i++)
            {
                path = Path.Combine(dir ?? string.Empty, string.Format("{0}({1}){2}", name, i, suffix));
            }
            return path;
        }

        public static string GetValidPath(this string dir, string name, string ext)
        {
            return GetValidPath(dir, name, ext, null);
        }

        /// <summary>
        /// As above; the extension is taken from fileName.
        /// </summary>
        public static string GetValidPath(this string dir, string fileName, string[] reserved)
        {
            return GetValidPath(dir, Path.GetFileNameWithoutExtension(fileName ?? string.Empty), Path.GetExtension(fileName ?? string.Empty), reserved);
        }

        public static string GetValidPath(this string dir, string fileName)
        {
            return GetValidPath(dir, fileName, (string[])null);
        }

        private static string NormalizePath(string path)
        {
            try
            {
                return Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            }
            catch
            {
                return path;
            }
        }

        /// <summary>
        /// Opens the folder in the file manager, with the files selected where the platform can. The
        /// folder is created when missing; a file path opens the folder that holds it.
        /// </summary>
        public static void OpenFolderAndSelectFiles(this string dir, params string[] files)
        {
            if (string.IsNullOrEmpty(dir))
            {
                return;
            }
            files = (files ?? new string[0]).Where(s => !string.IsNullOrEmpty(s)).ToArray();
            if (!Directory.Exists(dir) && File.Exists(dir))
            {
                files = new[] { dir }.Concat(files).ToArray();
                dir = Path.GetDirectoryName(Path.GetFullPath(dir));
            }
            Directory.CreateDirectory(dir);
            if (IsWindows)
            {
                var file = files.FirstOrDefault(File.Exists);
                ShellOpen("explorer.exe", file == null ? Quote(dir) : "/select," + Quote(file));
            }
            else
            {
                ShellOpen("xdg-open", Quote(Path.GetFullPath(dir)));
            }
        }

        internal static bool IsWindows
        {
            get { return Environment.OSVersion.Platform == PlatformID.Win32NT; }
        }

        internal static string Quote(string s)
        {
            return "\"" + s.Replace("\"", "\\\"") + "\"";
        }

        /// <summary>
        /// Starts a program that opens a folder, file or address and does not wait for it. A program that
        /// can't be started (e.g. no xdg-open installed) is logged.
        /// </summary>
        internal static void ShellOpen(string program, string arguments)
        {
            try
            {
                using (Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false }))
                {
                }
            }
            catch (Win32Exception ex)
            {
                Log.E(string.Format("Can't start {0} {1}", program, arguments), ex);
            }
        }
    }
}
