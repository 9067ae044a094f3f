/*
 * Stores five recording hotkeys and an on/off switch as configuration, and registers the hotkeys
 * system-wide on a window handle through Win32 atoms. SetHotkeys reads the given Keys properties
 * from an instance and first unregisters any earlier registration for the same handle and
 * property. It then creates one atom per handle, instance and property, turns that atom into a
 * hotkey ID, and records in HotkeysEnabled whether registration succeeded. ResetHotkeys undoes the
 * registrations for one handle and, when asked, registers them again from the current key values.
 * Both static methods are synchronized, so only one runs at a time.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Xml.Serialization;
using Zenvitor.Infrastructure;
using Zenvitor.Infrastructure.Configuration;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.Infrastructure.NativeMethod;
using Zenvitor.Infrastructure.Utility;

namespace Zenvitor.VideoConverter.Component.ConfigFile
{
    [ConfigurationPattern(Pattern.Ini, "Hotkeys")]
    internal class SettingsHotkeys : Configuration
    {
        [XmlIgnore]
        [ConfigurationIgnore]
        public static readonly ConcurrentDictionary<Tuple<IntPtr, object, PropertyInfo>, bool> HotkeysEnabled;

        private volatile bool _initialized;

        static SettingsHotkeys()
        {
            HotkeysEnabled =
                new ConcurrentDictionary<Tuple<IntPtr, object, PropertyInfo>, bool>(new KeyComparer());
        }

        /// <summary>
        /// Two keys are equal when their handle and property match; the instance is neither
        /// compared nor hashed, so one property on one handle has a single entry whichever instance
        /// registered it.
        /// </summary>
        private class KeyComparer : IEqualityComparer<Tuple<IntPtr, object, PropertyInfo>>
        {
            public bool Equals(Tuple<IntPtr, object, PropertyInfo> x, Tuple<IntPtr, object, PropertyInfo> y)
            {
                if (x == null || y == null) return x == null && y == null;

                var comparer = EqualityComparer<object>.Default;
                return comparer.Equals(x.Item1, y.Item1) && comparer.Equals(x.Item3, y.Item3);
            }

            public int GetHashCode(Tuple<IntPtr, object, PropertyInfo> obj)
            {
                var comparer = EqualityComparer<object>.Default;
                return CombineHashCodes(comparer.GetHashCode(obj.Item1),
                    comparer.GetHashCode(obj.Item3));
            }

            private static int CombineHashCodes(int h1, int h2)
            {
                // Computes h1 * 33 xor h2; for example h1 = 2 and h2 = 5 give (64 + 2) ^ 5 = 71.
                return ((h1 << 5) + h1) ^ h2;
            }
        }

        public SettingsHotkeys()
            : base(Global.SettingsFile)
        {
            // Defaults are set in the constructor, so a new object holds usable keys even if Load
            // is never called.
            Reset();
        }

        public bool Enabled { get; set; }

        public Keys RecordingStart { get; set; }

        public Keys RecordingPause { get; set; }

        public Keys RecordingStop { get; set; }

        public Keys RecordingMute { get; set; }

        public Keys RecordingShowHideToolbar { get; set; }

        public override void Load()
        {
            base.Load();
            // The object is marked initialized once base.Load returns, even when Load recorded an
            // Error; the error is only logged.
            _initialized = true;
            if (Error != null)
            {
                Log.W(Error);
            }
        }

        public override void Save()
        {
            base.Save();

            if (Error != null)
            {
                Log.W(Error);
            }
        }


        public void ReLoad()
        {
            // Clearing the flag first keeps it false while the reload runs.
            _initialized = false;
            Load();
        }

        public void Reset()
        {
            Enabled = true;

            RecordingStart = Keys.Control | Keys.F6;
            RecordingPause = Keys.Control | Keys.F7;
            RecordingStop = Keys.Control | Keys.F10;
            RecordingMute = Keys.Control | Keys.F8;
            RecordingShowHideToolbar = Keys.Control | Keys.Alt | Keys.E;
        }


        public void Assign(SettingsHotkeys hotkeys)
        {
            Enabled = hotkeys.Enabled;

            RecordingStart = hotkeys.RecordingStart;
            RecordingPause = hotkeys.RecordingPause;
            RecordingStop = hotkeys.RecordingStop;
            RecordingMute = hotkeys.RecordingMute;
            RecordingShowHideToolbar = hotkeys.RecordingShowHideToolbar;
        }


        /// <summary>
        /// Synchronized on a static method locks on the type, so this method and SetHotkeys never
        /// interleave.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void ResetHotkeys(IntPtr handle = default(IntPtr),bool unregister=true)
        {
            // ToArray forces the query, so UnregisterHotKey runs for every entry of this handle
            // whose atom still exists. FindAtom returns 0 for an unknown string, which makes the
            // ID negative and skips that entry. String atoms start at 0xC000, so atom 0xC005 gives
            // ID 5.
            var previous =
                (from pair in HotkeysEnabled
                where pair.Key.Item1 == handle
                select new
                {
                    key = pair.Key,
                    handle = pair.Key.Item1,
                    ID = NativeMethods.FindAtom(GetAtomString(pair.Key)) - 0xC000
                } into item
                where item.ID >= 0
                select item)
                .Select(item =>
                {
                    NativeMethods.UnregisterHotKey(item.handle, item.ID);
                    return item;
                })
                .ToArray();
            // With unregister true, which is the default, the method stops here and HotkeysEnabled
            // keeps its old entries.
            if (unregister)
            {
                return;
            }


            // Otherwise each entry that was unregistered gets its atom again, has its current Keys
            // value read from the instance, and is registered again, overwriting the stored
            // result.
            previous.
                Select(item =>
                    new
                    {
                        key = item.key,
                        ID = NativeMethods.AddAtom(GetAtomString(item.key)) - 0xC000,
                        value = (RuntimeExt.GetValue(item.key.Item3, item.key.Item2, new object[0]) as Keys?) ?? default(Keys)
                    })
                .Where(item => item.ID >= 0)
                .ForEach(item =>
                {
                    HotkeysEnabled.AddOrUpdate(
                        item.key,
                        key => RegisterHotKey(key.Item1, item.ID, item.value),
                        (key, value) => RegisterHotKey(key.Item1, item.ID, item.value));
                });
        }


        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void SetHotkeys(IntPtr handle, PropertyInfo[] hotkeyInfos, object instance = null)
        {
            // Only earlier registrations for this handle and these properties are released, so
            // hotkeys for other properties or windows stay active.
            HotkeysEnabled
                .Where(pair => pair.Key.Item1 == handle && hotkeyInfos.Contains(pair.Key.Item3))
                .Select(pair =>
                    new
                    {
                        key = pair.Key,
                        handle = pair.Key.Item1,
                        ID = NativeMethods.FindAtom(GetAtomString(pair.Key)) - 0xC000
                    })
                .Where(item => item.ID >= 0)
                .ForEach(item => NativeMethods.UnregisterHotKey(item.handle, item.ID));

            // A property whose value is not a Keys yields Keys.None. If AddAtom returns 0, the ID
            // is negative and the property is skipped without an entry.
            hotkeyInfos
                .Select(info =>
                    new
                    {
                        key = new Tuple<IntPtr, object, PropertyInfo>(handle, instance, info),
                        ID = NativeMethods.AddAtom(GetAtomString(handle, instance, info)) - 0xC000,
                        value = (RuntimeExt.GetValue(info, instance, new object[0]) as Keys?) ?? default(Keys)
                    })
                .Where(item => item.ID >= 0)
                .ForEach(item =>
                {
                    // AddOrUpdate stores the new success flag whether or not the key already
                    // existed.
                    HotkeysEnabled.AddOrUpdate(
                        item.key,
                        key => RegisterHotKey(key.Item1, item.ID, item.value),
                        (key, value) => RegisterHotKey(key.Item1, item.ID, item.value));
                });
        }


        private static bool RegisterHotKey(IntPtr handle, int id, Keys key)
        {
            // Keys keeps the key code in the low bits and the modifiers as high flags; for
            // example, Control|F6 becomes key code F6 with MOD_CONTROL plus MOD_NOREPEAT, which
            // stops auto-repeat while the keys are held down.
            var virtualKey = key & Keys.KeyCode;
            var control = ((key & Keys.Control) == Keys.Control ? NativeMethods.HotKeyModifiers.MOD_CONTROL : 0);
            var shift = ((key & Keys.Shift) == Keys.Shift ? NativeMethods.HotKeyModifiers.MOD_SHIFT : 0);
            var alt = ((key & Keys.Alt) == Keys.Alt ? NativeMethods.HotKeyModifiers.MOD_ALT : 0);

            if (!NativeMethods.RegisterHotKey(handle, id,
                NativeMethods.HotKeyModifiers.MOD_NOREPEAT | control | shift | alt, (uint) virtualKey))
            {
                return false;
            }

            return true;
        }

        private static string GetAtomString(Tuple<IntPtr, object, PropertyInfo> key)
        {
            return GetAtomString(key.Item1, key.Item2, key.Item3);
        }

        private static string GetAtomString(IntPtr handle, object instance, PropertyInfo info)
        {
            // The atom text combines the handle, declaring type, property name and instance text,
            // and a null instance formats as empty. The same property therefore gets a different
            // atom on each window.
            return string.Format("{0:}({1}.{2}@{3})", handle, info.DeclaringType, info.Name, instance);
        }
    }
}
