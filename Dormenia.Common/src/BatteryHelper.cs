/*
 * Maps a battery level to one of four labels by fixed integer bands.
 */
using System;
using System.Linq;

namespace Dormenia.Common
{
    public class BatteryHelper
    {
        public string BatteryStatus(int level)
        {
            // Range takes a start and a count, so the bands are 0–29, 30–69 and 70–90; every other
            // level, negatives included, gives Full.
            if (Enumerable.Range(0, 30).Contains(level))
            {
                return "Low";
            }
            else if (Enumerable.Range(30, 40).Contains(level))
            {
                return "Medium";
            }
            else if (Enumerable.Range(70, 21).Contains(level))
            {
                return "High";
            }
            else
            {
                return "Full";
            }
        }
    }
}
