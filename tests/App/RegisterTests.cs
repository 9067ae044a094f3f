/*
 * Checks licensing in the trial. A key file kept beside the program does not make it registered,
 * Activate refuses a key, and Register.Check shows the reminder, which a UI-thread timer catches
 * and closes.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using Zenvitor.CommUtilities;
using Zenvitor.VideoConverter.Component.ConfigFile;
using Zenvitor.VideoConverter.SubForm;

namespace Zenvitor.Tests.App
{
    public class RegisterTests
    {
        [Fact]
        public void AnyKey_IsRefused_AndTheProgramStaysATrial()
        {
            // The licence location is the application directory, so the file written next to the
            // binaries is the kept key.
            CommInfo.AppInfo = new CommAppInfo { LicenseSaveLocation = enumLicenseLocation.ApplicationDirectory };
            string kept = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "license.key");
            File.WriteAllText(kept, "AAAA-BBBB-CCCC-DDDD");
            try
            {
                // A kept key is confirmed with the licence server again at start.
                Register.Initialize();
                Assert.True(Register.IsTrial);

                Assert.False(Register.Activate("1234-5678-9ABC-DEF0"));
                Assert.True(Register.IsTrial);
                Assert.Null(Register.Email);
            }
            finally
            {
                // The key file and AppInfo are removed even when an assertion fails.
                File.Delete(kept);
                CommInfo.AppInfo = null;
            }
        }

        [Fact]
        public void Check_InTheTrial_ShowsTheReminder()
        {
            bool shown = false;
            // Check runs on the shared UI thread, and Run waits up to 30 s for it.
            UiThread.Run(() =>
            {
                using (var timer = new System.Windows.Forms.Timer { Interval = 200 })
                {
                    // The timer is disposed as soon as Check returns, so it can only fire while
                    // Check still runs a message loop.
                    timer.Tick += (sender, args) =>
                    {
                        var reminder = Application.OpenForms.OfType<FormRegisterReminder>().FirstOrDefault();
                        if (reminder != null)
                        {
                            shown = true;
                            reminder.Close();
                        }
                    };
                    timer.Start();
                    Register.Check(null);
                }
            }, TimeSpan.FromSeconds(30));

            Assert.True(shown);
        }
    }
}
