using System;
using System.Timers;
using Zenvitor.CommUtilities;
using Zenvitor.CommUtilities.Passport;
using Zenvitor.VideoConverter.Controls.WControl;
using Zenvitor.VideoConverter.WControl;

namespace Zenvitor.VideoConverter
{
    partial class FormMain
    {
        /// <summary>
        /// The logo advertisement (stubs/App/FormLogoAd.cs): it never shows.
        /// </summary>
        private FormLogoAd _formLogoAd;

        /// <summary>
        /// Attaches the start-up handlers of <see cref="StartupHandlers"/> (tray icon and menu,
        /// captions, CommInfo and licence, profiles, watermark, the delayed update and licence
        /// check, the maximise handler) to the controls that OnCreateControl builds.
        /// </summary>
        private void AttachStartupHandlers(WImageTableLayoutPanel pnlControlBox, WImageButton btAccount,
            WImageButton btMessage, WImageButton btMenu, WImageButton btMin, WImageCheckBox btMax, WImageButton btClose)
        {
            var startup = new StartupHandlers
            {
                awu = this,
                pnlControlBox = pnlControlBox,
                btAccount = btAccount,
                btMessage = btMessage,
                btMenu = btMenu,
                btMin = btMin,
                btMax = btMax,
                btClose = btClose,
            };
            Load += startup.SetUpTrayAndTexts;
            Load += startup.axk;
            Load += startup.axp;
            SizeChanged += startup.OnFormSizeChanged;
        }

        /// <summary>
        /// The captured state of the start-up handlers.
        /// </summary>
        private sealed partial class StartupHandlers
        {
            internal FormMain awu;
            internal WImageTableLayoutPanel pnlControlBox;
            internal WImageButton btAccount;
            internal WImageButton btMessage;
            internal WImageButton btMenu;
            internal WImageButton btMin;
            internal WImageCheckBox btMax;
            internal WImageButton btClose;
            internal bool showAccountAlert;
            internal int newMessageCount;
            internal Action aww;
            internal Action showMessageButtonAction;
            internal Action axa;
            internal Action<Passport, EventArgs> awx;
            internal Action<Passport, int> awz;
            internal ElapsedEventHandler axb;
        }

        /// <summary>
        /// The cached static handler of the start-up code: a language change is handed on to
        /// the common parts' application information.
        /// </summary>
        private static class bo
        {
            internal static Lang.CurrentLanguageChangedEventHandler abx;
            internal static readonly Handlers yx = new Handlers();

            internal sealed class Handlers
            {
                internal void aks(object sender, EventArgs args)
                {
                    if (CommInfo.AppInfo != null)
                    {
                        CommInfo.AppInfo.Language = Lang.CurrentLanguageName;
                    }
                }
            }
        }
    }
}
