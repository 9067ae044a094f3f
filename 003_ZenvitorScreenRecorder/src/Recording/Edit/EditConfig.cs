/*
 * Holds the drawing settings for editing as static values (line colour, highlight colour, line
 * width and font size), and notifies subscribers when one of them changes. Each setter stores the
 * new value only when it differs from the current one, and then calls every registered handler on
 * the caller's thread with the property name and the new value. Handlers are kept in one delegate
 * on a private singleton instance. The static Register and Unregister methods reach that delegate
 * through the instance's event.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Zenvitor.ScreenRecorder.Recording.Edit
{
    public class EditConfig
    {
        public delegate void EditConfigEventHandler(EditConfigEventArgs e);

        /// <summary>
        /// Private singleton that owns the handler delegate, so the static setters have an instance
        /// to raise the event on.
        /// </summary>
        private static EditConfig instance = new EditConfig();
        private static Color lineColor = Color.Red;
        private static Color highlightColor = Color.Yellow;
        private static int lineWidth = 2;
        /// <summary>
        /// The default font size is 16, passed through DpiProcessor along the X axis, and is
        /// computed once when the type is initialized.
        /// </summary>
        private static int fontSize = DpiProcessor.GetScaledValue(16, ScaleXY.X);

        /// <summary>
        /// Starts as an empty lambda, so the setters can invoke it without a null check even when
        /// nobody has subscribed.
        /// </summary>
        private EditConfigEventHandler configChangedHandlers = new EditConfigEventHandler((e) => { });
        public event EditConfigEventHandler ConfigChanged
        {
            add
            {
                EditConfigEventHandler spcg = configChangedHandlers;
                EditConfigEventHandler updated;

                do
                {
                    updated = spcg;
                    // Lock-free update: build the combined delegate from the snapshot, then swap
                    // it in only if the field still holds that snapshot. Otherwise, retry with the
                    // value another thread wrote.
                    EditConfigEventHandler updating = (EditConfigEventHandler)Delegate.Combine(updated, value);

                    spcg = System.Threading.Interlocked.CompareExchange<EditConfigEventHandler>(ref configChangedHandlers, updating, updated);
                } while (spcg != updated);
            }

            remove
            {
                EditConfigEventHandler spcg = configChangedHandlers;
                EditConfigEventHandler updated;

                do
                {
                    updated = spcg;
                    EditConfigEventHandler updating = (EditConfigEventHandler)Delegate.Remove(updated, value);

                    spcg = System.Threading.Interlocked.CompareExchange<EditConfigEventHandler>(ref configChangedHandlers, updating, updated);
                } while (spcg != updated);
            }
        }

        public static Color LineColor
        {
            set
            {
                if (lineColor != value)
                {
                    lineColor = value;
                    // Raised only on a real change, so setting Color.Red while it is already
                    // Color.Red notifies no one.
                    instance.configChangedHandlers(new EditConfigEventArgs("LineColor", lineColor));
                }
            }
            get
            {
                return lineColor;
            }
        }

        public static Color HighlightColor
        {
            set
            {
                if (highlightColor != value)
                {
                    highlightColor = value;
                    instance.configChangedHandlers(new EditConfigEventArgs("HighlightColor", highlightColor));
                }
            }
            get
            {
                return highlightColor;
            }
        }

        public static int LineWidth
        {
            set
            {
                if (lineWidth != value)
                {
                    lineWidth = value;
                    instance.configChangedHandlers(new EditConfigEventArgs("LineWidth", lineWidth));
                }
            }
            get
            {
                return lineWidth;
            }
        }

        public static int FontSize
        {
            set
            {
                if (fontSize != value)
                {
                    fontSize = value;
                    instance.configChangedHandlers(new EditConfigEventArgs("FontSize", fontSize));
                }
            }
            get
            {
                return fontSize;
            }
        }

        /// <summary>
        /// A null handler is ignored rather than combined.
        /// </summary>
        public static void RegisterPropertyChangedHanler(EditConfigEventHandler handler)
        {
            if (handler != null)
            {
                instance.ConfigChanged += handler;
            }
        }

        public static void UnregisterPropertyChangedHanler(EditConfigEventHandler handler)
        {
            if (handler != null)
            {
                instance.ConfigChanged -= handler;
            }
        }
    }
}
