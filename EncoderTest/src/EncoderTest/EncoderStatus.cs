/*
 * Gives static access to a single encoder status window and forwards connect status, encode status
 * and detail text to it. The window is found or created lazily on first use and cached in a static
 * field, so every later call updates that same window.
 */
using Dormenia.Common.Enums;
using System.Windows;

namespace EncoderTest
{
    public class EncoderStatus
    {
        /// <summary>
        /// Cached window; stays null until EncoderStatusWin is first read by one of the setters.
        /// </summary>
        private static EncoderStatusWindow encoderStatusWindow = null;

        private static EncoderStatusWindow EncoderStatusWin
        {
            get
            {
                // On first use, an already open EncoderStatusWindow is adopted, found by exact
                // type match among the application's windows; only if none exists is a new one
                // created and shown.
                if (encoderStatusWindow == null)
                {
                    System.Collections.IEnumerator itr = Application.Current.Windows.GetEnumerator();
                    while (itr.MoveNext())
                    {
                        if (itr.Current.GetType() == typeof(EncoderStatusWindow))
                        {
                            encoderStatusWindow = (EncoderStatusWindow)itr.Current;
                            break;
                        }
                    }
                    if (encoderStatusWindow == null)
                    {
                        encoderStatusWindow = new EncoderStatusWindow();
                        // Show returns at once, so the caller's update is applied to the open window.
                        encoderStatusWindow.Show();
                    }
                }

                return encoderStatusWindow;
            }
        }

        public static void SetEncoderConnectStatus(EnumEncoderConnectStatus encoderConnectStatus)
        {
            EncoderStatusWin.SetEncoderConnectStatus(encoderConnectStatus);
        }

        public static void SetEncodeStatus(EnumEncoderStatus encoderStatus)
        {
            EncoderStatusWin.SetEncodeStatus(encoderStatus);
        }

        public static void SetEncoderDetailDescription(string detailDescription)
        {
            EncoderStatusWin.SetEncoderDetailDescription(detailDescription);
        }
    }
}
