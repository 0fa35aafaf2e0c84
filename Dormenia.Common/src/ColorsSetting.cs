/*
 * Supplies one WPF brush, Brushes.LightPink, through a static read-only property.
 */
using System.Windows.Media;

namespace Dormenia.Common
{
    public class ColorsSetting
    {
        public static Brush ValidTextboxColor
        {
            get { return Brushes.LightPink; }
        }
    }
}
