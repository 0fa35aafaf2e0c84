/*
 * Sets properties of WPF controls (visibility, text, tooltip, check state, image source) from any
 * thread by routing each change through the control's own Dispatcher. The two visibility setters
 * always queue the change at Normal priority, even when called on the UI thread. The other methods
 * first call CheckAccess: on the owning thread they assign at once, otherwise they queue the
 * assignment at Send priority. Because BeginInvoke is asynchronous, a queued change may not have
 * happened yet when the method returns.
 */
namespace Dormenia.Common
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Threading;
    using System.Windows.Media.Imaging;

    using System;

    public class DispatcherHelper
    {
        public static void SetImageVisibility(Image image, Visibility visibility)
        {
            // The change is queued even on the UI thread, so it takes effect only after the
            // current dispatcher work finishes; the returned operation is never awaited.
            var dispatcherOp = image.Dispatcher.BeginInvoke(
                DispatcherPriority.Normal,
                new Action(() =>
                {
                    image.Visibility = visibility;
                }));
        }

        public static void SetSeparatorVisibility(Separator separator, Visibility visibility)
        {
            var dispatcherOp = separator.Dispatcher.BeginInvoke(
                DispatcherPriority.Normal,
                new Action(() =>
                {
                    separator.Visibility = visibility;
                }));
        }

        public static void DisplayMessageTextBlock(TextBlock tblock, string msg)
        {
            // CheckAccess is true only on the thread that owns the control; any other thread must
            // go through BeginInvoke, because touching the control directly would throw.
            if (tblock.Dispatcher.CheckAccess())
            {
                tblock.Text = msg;
            }
            else
            {
                tblock.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, (System.Action)delegate
                {
                    tblock.Text = msg;
                });
            }
        }

        public static void DisplayMessageToolTipTextBlock(TextBlock tblock, string msg)
        {
            if (tblock.Dispatcher.CheckAccess())
            {
                tblock.Text = msg;
                // The same message is also set as the tooltip, in both branches.
                tblock.ToolTip = msg;
            }
            else
            {
                tblock.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, (System.Action)delegate
                {
                    tblock.Text = msg;
                    tblock.ToolTip = msg;
                });
            }
        }

        public static void CheckBoxControl(CheckBox checkBox, bool ischecked)
        {
            if (checkBox.Dispatcher.CheckAccess())
            {
                checkBox.IsChecked = ischecked;
            }
            else
            {
                checkBox.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, (System.Action)delegate
                {
                    checkBox.IsChecked = ischecked;
                });
            }
        }

        public static void TextBoxControl(TextBox tbox, string text)
        {
            if (tbox.Dispatcher.CheckAccess())
            {
                tbox.Text = text;
            }
            else
            {
                tbox.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, (System.Action)delegate
                {
                    tbox.Text = text;
                });
            }
        }

        public static void ImageControl(Image img, string source)
        {
            // The source is parsed as a relative URI; a string holding an absolute path or URI
            // makes this constructor throw before any dispatching happens.
            var uri = new Uri(source, UriKind.Relative);
            var imageBitmap = new BitmapImage(uri);
            // Freezing makes the bitmap read-only so it can be used from the UI thread even though
            // it was created on the caller's thread; without it, the queued assignment would throw
            // a cross-thread error.
            imageBitmap.Freeze();

            if (img.Dispatcher.CheckAccess())
            {
                img.Source = imageBitmap;
            }
            else
            {
                img.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, (System.Action)delegate
                {
                    img.Source = imageBitmap;
                });
            }
        }
    }
}
