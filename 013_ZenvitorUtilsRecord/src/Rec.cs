/*
 * Runs one screen and sound recording at a time through a RecSession. The lock `sync` guards the
 * current session, `Status`, both timers and the pending move. Start prepares the session and
 * waits for its first part to capture, then a 100 ms tick watches ffmpeg, applies the duration
 * stop and reports progress. Pause, resume and region moves end one part and start the next. Stop,
 * Cancel and Fail set `Ending` under the lock, so only the first of them ends a session; events
 * are raised after the lock is left.
 */
using System;
using System.IO;
using System.Drawing;
using System.Media;
using System.Threading;
using System.Windows.Forms;
using Zenvitor.Infrastructure.Utility;

namespace Zenvitor.Utils.Record
{
    /// <summary>
    /// The screen and sound recorder. Start records what Options describe; the events tell how
    /// it goes, in this order: onStart, onRecording (every 100 ms), onPaused and onResume, then
    /// onStopping, onStopped (the recorder is free again), onProcessing while the parts are
    /// joined into Options.OutputFile, and onCompleted. onError ends a recording at any point.
    /// The events come on the recorder's threads.
    /// </summary>
    public static partial class Rec
    {
        public delegate void onStartEventHandler(string identify);

        public delegate void onRecordingEventHandler(string identify, long millisecond);

        public delegate void onErrorEventHandler(string identify, enumErrorCode errorCode, string message);

        public delegate void onPausedEventHandler(string identify, long millisecond);

        public delegate void onResumeEventHandler(string identify);

        public delegate void onStoppingEventHandler(string identify, enumRecStopType stopType, string outputFile, long millisecond);

        public delegate void onStoppedEventHandler(string identify, enumRecStopType stopType, string outputFile);

        public delegate void onProcessingEventHandler(string identify, string outputFile, int percent);

        public delegate void onCompletedEventHandler(string identify, enumRecStopType stopType, string outputFile);

        public static event onStartEventHandler onStart;

        public static event onRecordingEventHandler onRecording;

        public static event onErrorEventHandler onError;

        public static event onPausedEventHandler onPaused;

        public static event onResumeEventHandler onResume;

        public static event onStoppingEventHandler onStopping;

        public static event onStoppedEventHandler onStopped;

        public static event onProcessingEventHandler onProcessing;

        public static event onCompletedEventHandler onCompleted;

        /// <summary>
        /// A moved region is recorded from its new place once it has stayed there this long, so
        /// dragging does not start a new part for every mouse move.
        /// </summary>
        private const int MoveSettleMilliseconds = 300;

        /// <summary>
        /// Guards session, Status, tickTimer, moveTimer and pendingLocation; every method reading
        /// or changing them takes it first.
        /// </summary>
        private static readonly object sync = new object();
        /// <summary>
        /// The running recording; null when the recorder is free. Start sets it and EndCapture
        /// clears it.
        /// </summary>
        private static RecSession session;
        /// <summary>
        /// Carries its session as state, so a tick can tell whether it still belongs to the current
        /// recording.
        /// </summary>
        private static System.Threading.Timer tickTimer;
        private static System.Threading.Timer moveTimer;
        /// <summary>
        /// The latest location asked for while recording; OnMoveSettled applies it and clears it.
        /// </summary>
        private static Point? pendingLocation;

        static Rec()
        {
            Options = new Option();
            Status = enumRecStatus.NotStarted;
        }

        /// <summary>
        /// The options the next Start records with.
        /// </summary>
        public static Option Options { get; private set; }

        public static enumRecStatus Status { get; private set; }

        /// <summary>
        /// Finds the devices: the audio devices and the webcams when asked. Throws when there is
        /// no ffmpeg to record with.
        /// </summary>
        public static void Init(bool initVideo, bool initAudio, bool initWebcam)
        {
            if (RecSession.FFmpegPath == null)
            {
                throw new FileNotFoundException("ffmpeg was not found on the PATH.", "ffmpeg");
            }
            if (initAudio)
            {
                RecAudio.Refresh();
            }
            if (initWebcam)
            {
                RecWebcam.Refresh();
            }
        }

        /// <summary>
        /// Drops a recording still running; its parts are not joined.
        /// </summary>
        public static void Release()
        {
            Cancel();
        }

        public static enumErrorCode Start()
        {
            return Start(null);
        }

        /// <summary>
        /// Starts recording the screen given (for SelectedScreen), else what Options.RecordType
        /// and RecordRect say. Another code than NoError also comes as onError.
        /// </summary>
        public static enumErrorCode Start(Screen screen)
        {
            RecSession newSession;
            string message;
            enumErrorCode code;
            // Preparing inside the lock makes a second Start wait and then get Busy. StartPart may
            // keep the lock up to 10 s while ffmpeg opens its inputs.
            lock (sync)
            {
                if (session != null)
                {
                    Log.W("Rec.Start while a recording runs.");
                    return enumErrorCode.Busy;
                }

                newSession = new RecSession(Options, screen);
                code = newSession.Prepare(out message);
                // StartPart is only tried when Prepare passed; its failure becomes CaptureFailed
                // with ffmpeg's last lines as the message.
                if (code == enumErrorCode.NoError && !newSession.StartPart(out message))
                {
                    code = enumErrorCode.CaptureFailed;
                }
                if (code == enumErrorCode.NoError)
                {
                    session = newSession;
                    Status = enumRecStatus.Recording;
                    // The first tick comes 100 ms after the capture runs, then every 100 ms.
                    tickTimer = new System.Threading.Timer(OnTick, newSession, 100, 100);
                }
            }

            // The failed session was never stored, so only its temp folder (if DeleteTempFiles)
            // and onError remain to handle.
            if (code != enumErrorCode.NoError)
            {
                Log.E(string.Format("Recording did not start, {0}: {1}", code, message));
                newSession.DeleteTemp();
                Raise(onError, h => h(newSession.Id, code, message));
                return code;
            }

            Beep(newSession);
            Raise(onStart, h => h(newSession.Id));
            return enumErrorCode.NoError;
        }

        public static void Pause()
        {
            RecSession current;
            lock (sync)
            {
                current = session;
                // Only a running recording pauses; StopPart also stops the stopwatch, so Elapsed
                // leaves the pause out.
                if (current == null || current.Ending || Status != enumRecStatus.Recording)
                {
                    return;
                }
                current.StopPart();
                Status = enumRecStatus.Paused;
            }
            Raise(onPaused, h => h(current.Id, current.Elapsed));
        }

        public static void Resume()
        {
            RecSession current;
            string message;
            lock (sync)
            {
                current = session;
                if (current == null || current.Ending || Status != enumRecStatus.Paused)
                {
                    return;
                }
                // Each start writes a new part numbered by the parts kept so far: after part000 is
                // paused, the resume records part001.
                if (current.StartPart(out message))
                {
                    Status = enumRecStatus.Recording;
                    // StartPart leaves an empty string on success, so null is what marks success
                    // below.
                    message = null;
                }
            }
            if (message != null)
            {
                // Fail ends the session and raises onError instead of onResume.
                Fail(current, message);
                return;
            }
            Raise(onResume, h => h(current.Id));
        }

        /// <summary>
        /// Stops the recording; the output file is written afterwards, on another thread unless
        /// waitForCompletion is set.
        /// </summary>
        public static void Stop(bool waitForCompletion)
        {
            RecSession current;
            lock (sync)
            {
                current = session;
            }
            // With no session, or one already ending, the private Stop returns at once.
            Stop(current, enumRecStopType.ByHotkey, waitForCompletion);
        }

        /// <summary>
        /// Ends the recording without writing it.
        /// </summary>
        public static void Cancel()
        {
            RecSession current;
            lock (sync)
            {
                current = session;
                if (current == null || current.Ending)
                {
                    return;
                }
                // Setting Ending under the lock keeps Stop, Fail and the tick from also ending
                // this session.
                current.Ending = true;
                EndCapture(current);
            }
            // The parts are never joined: the temp folder goes (if DeleteTempFiles) and onStopped
            // comes with an empty output path.
            current.DeleteTemp();
            Raise(onStopped, h => h(current.Id, enumRecStopType.ByHotkey, ""));
        }

        /// <summary>
        /// Moves the recorded region (screen coordinates of its top left corner).
        /// </summary>
        public static void MoveRegionLocation(int x, int y)
        {
            lock (sync)
            {
                // Only a region with video, not one following the mouse, can move (CanMove).
                if (session == null || !session.CanMove || session.Ending)
                {
                    return;
                }
                // No part runs while paused, so the new location is set at once and the next
                // Resume records there.
                if (Status == enumRecStatus.Paused)
                {
                    session.MoveRegion(new Point(x, y));
                    return;
                }
                // Each call restarts the 300 ms wait and only the last location counts: calls at
                // 0, 100 and 200 ms give one new part at about 500 ms.
                pendingLocation = new Point(x, y);
                if (moveTimer == null)
                {
                    moveTimer = new System.Threading.Timer(OnMoveSettled, session, MoveSettleMilliseconds, Timeout.Infinite);
                }
                else
                {
                    moveTimer.Change(MoveSettleMilliseconds, Timeout.Infinite);
                }
            }
        }

        /// <summary>
        /// Clears the level display (Options.AudioFeedbackDisplayBox) to its background colour.
        /// </summary>
        public static void ResetVolumeSpectrumBackgroundColor()
        {
            // Read without the lock; the box may belong to another thread.
            PictureBox box = Options.AudioFeedbackDisplayBox;
            if (box == null || box.IsDisposed)
            {
                return;
            }
            Action clear = () =>
            {
                box.Image = null;
                box.Invalidate();
            };
            // Events come on recorder threads, so the clearing is sent to the box's UI thread when
            // needed.
            if (box.InvokeRequired)
            {
                box.BeginInvoke(clear);
            }
            else
            {
                clear();
            }
        }

        private static void Stop(RecSession current, enumRecStopType stopType, bool waitForCompletion)
        {
            lock (sync)
            {
                // A stale tick, a second Stop or one after Cancel or Fail finds the session
                // changed or Ending set and does nothing.
                if (current == null || current != session || current.Ending)
                {
                    return;
                }
                current.Ending = true;
            }

            // Taken before the part ends; onStopping is raised while ffmpeg still captures.
            long millisecond = current.Elapsed;
            Raise(onStopping, h => h(current.Id, stopType, current.OutputFile, millisecond));
            lock (sync)
            {
                EndCapture(current);
            }
            // StopPart has already waited for ffmpeg to finish the part, so the beep and onStopped
            // come after the capture ended.
            Beep(current);
            Raise(onStopped, h => h(current.Id, stopType, current.OutputFile));

            var processing = new Thread(() =>
            {
                string message;
                // Process reports 0 to 99 while ffmpeg joins the parts and 100 once the file
                // exists.
                if (current.Process(percent => Raise(onProcessing, h => h(current.Id, current.OutputFile, percent)), out message))
                {
                    current.DeleteTemp();
                    Raise(onCompleted, h => h(current.Id, stopType, current.OutputFile));
                }
                else
                {
                    Log.E(message);
                    current.DeleteTemp();
                    Raise(onError, h => h(current.Id, enumErrorCode.ProcessFailed, message));
                }
            });
            processing.IsBackground = true;
            processing.Start();
            // Joining makes the caller wait until onCompleted or onError has been raised.
            if (waitForCompletion)
            {
                processing.Join();
            }
        }

        /// <summary>
        /// Ends the capture of the session and frees the recorder. Called under the lock.
        /// </summary>
        private static void EndCapture(RecSession current)
        {
            // Callbacks still queued after disposal check the session under the lock and return,
            // since session is null by then.
            if (tickTimer != null)
            {
                tickTimer.Dispose();
                tickTimer = null;
            }
            if (moveTimer != null)
            {
                moveTimer.Dispose();
                moveTimer = null;
            }
            pendingLocation = null;
            // StopPart waits up to 5 s for ffmpeg to write the part's recorded time, then up to 10
            // s for it to exit.
            current.StopPart();
            session = null;
            Status = enumRecStatus.Stopped;
        }

        /// <summary>
        /// The capture broke off: the recording ends with onError.
        /// </summary>
        private static void Fail(RecSession current, string message)
        {
            lock (sync)
            {
                // A session already stopped, cancelled or failed is left alone, so onError comes
                // at most once.
                if (current != session || current.Ending)
                {
                    return;
                }
                current.Ending = true;
                EndCapture(current);
            }
            Log.E("Recording failed: " + message);
            current.DeleteTemp();
            Raise(onError, h => h(current.Id, enumErrorCode.CaptureFailed, message));
        }

        private static void OnTick(object state)
        {
            var current = (RecSession)state;
            bool recording;
            // When the lock is held, for example during a StartPart of up to 10 s, this tick is
            // skipped rather than left waiting.
            if (!Monitor.TryEnter(sync))
            {
                return;
            }
            try
            {
                if (current != session || current.Ending)
                {
                    return;
                }
                recording = Status == enumRecStatus.Recording;
                // ffmpeg ended a part nobody asked to end. Fail runs on a pool thread after this
                // tick releases the lock.
                if (recording && !current.CaptureAlive)
                {
                    ThreadPool.QueueUserWorkItem(_ => Fail(current, "ffmpeg stopped capturing: " + current.CaptureLog));
                    return;
                }
            }
            finally
            {
                Monitor.Exit(sync);
            }

            long millisecond = current.Elapsed;
            // The duration counts recorded time only: with 60000 the first tick at or past 60 s
            // stops it, up to about 100 ms late.
            if (current.StopType == enumRecStopType.ForDuration && current.StopForDuration > 0 && millisecond >= current.StopForDuration)
            {
                Stop(current, enumRecStopType.ForDuration, false);
                return;
            }
            // Ticks go on while paused, but onRecording is only raised while recording.
            if (recording)
            {
                Raise(onRecording, h => h(current.Id, millisecond));
            }
        }

        private static void OnMoveSettled(object state)
        {
            var current = (RecSession)state;
            string message = null;
            lock (sync)
            {
                if (current != session || current.Ending || pendingLocation == null)
                {
                    return;
                }
                // The old part ends before the move, so each part keeps one location throughout.
                current.StopPart();
                current.MoveRegion(pendingLocation.Value);
                pendingLocation = null;
                // If Pause came during the wait, the location is set and no part starts; success
                // leaves an empty message, hence the null.
                if (Status != enumRecStatus.Recording || current.StartPart(out message))
                {
                    message = null;
                }
            }
            if (message != null)
            {
                Fail(current, message);
            }
        }

        private static void Beep(RecSession current)
        {
            if (current.PlaySoundTip)
            {
                SystemSounds.Beep.Play();
            }
        }

        /// <summary>
        /// Calls each handler of the event; a handler that throws is logged and the others still
        /// run.
        /// </summary>
        private static void Raise<T>(T handlers, Action<T> call) where T : class
        {
            // An event field is null when nothing is subscribed.
            var multicast = handlers as Delegate;
            if (multicast == null)
            {
                return;
            }
            foreach (Delegate handler in multicast.GetInvocationList())
            {
                try
                {
                    // Casting through object is needed because T is only constrained to a
                    // reference type, not to a delegate.
                    call((T)(object)handler);
                }
                catch (Exception ex)
                {
                    Log.E("Error in a recorder event handler.", ex);
                }
            }
        }
    }
}
