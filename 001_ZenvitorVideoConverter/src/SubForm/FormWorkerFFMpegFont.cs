/*
 * Shows a progress form while the font cache loads elsewhere, and closes it once the shared
 * InitializingEvent stops being set. When the form is shown, a background task polls the event
 * every 100 ms. Its continuation runs on the UI synchronization context and maps cancellation,
 * fault or normal completion to Cancel, Abort or OK, which ends the dialog.
 */
using Zenvitor.CommUtilities;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Zenvitor.VideoConverter.SubForm
{
    using Controls.WControl;
    using Model;

    class FormWorkerFFMpegFont : WFormProgress
    {
        public ManualResetEventSlim InitializingEvent { get; set; }

        /// <summary>
        /// Declared without an access modifier, so only code inside this class can construct it.
        /// </summary>
        FormWorkerFFMpegFont() : base()
        {
            this.AutoDispose = true;
            this.Name = Lang.Get("loading");
            this.Text = Lang.Get("loading_font_cache") + "...";
            this.Shown += (object sender, EventArgs args) =>
            {
                // InitializingEvent must be assigned before the form is shown; if it is null at
                // that moment, no task starts.
                if (InitializingEvent != null)
                {
                    Task.Factory.StartNew(() =>
                    {
                        // The loop ends once the event is Reset or set to null.
                        while (InitializingEvent != null && InitializingEvent.IsSet)
                        {
                            Thread.Sleep(TimeSpan.FromMilliseconds(100.0));
                        }
                        return;
                    })
                    .ContinueWith((task) =>
                    {
                        if (task.IsCanceled)
                            DialogResult = System.Windows.Forms.DialogResult.Cancel;
                        else if (task.IsFaulted)
                            DialogResult = System.Windows.Forms.DialogResult.Abort;
                        else
                            DialogResult = System.Windows.Forms.DialogResult.OK;
                    }, TaskScheduler.FromCurrentSynchronizationContext());
                }
            };
        }
    }
}
