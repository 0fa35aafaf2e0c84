/*
 * Builds a weekly access schedule from nested packed structures: a slice is a start byte and an
 * end byte, a day holds five slices, and a week holds seven days starting with Sunday.
 */
using System.Runtime.InteropServices;

namespace Dormenia.Communication.Protocol
{
    [StructLayout(LayoutKind.Sequential, Pack =1, Size = 2)]
    public struct SliceStructure
    {        
        public byte StartTime;        
        public byte EndTime;
    }

    [StructLayout(LayoutKind.Sequential, Pack =1, Size = 10)]
    public struct DaySliceStructure
    {
        public SliceStructure Slice1;
        public SliceStructure Slice2;
        public SliceStructure Slice3;
        public SliceStructure Slice4;
        public SliceStructure Slice5;               
    }

    /// <summary>
    /// 7 days × 5 slices × 2 bytes = 70, matching Size; field order sets byte order, so the days
    /// must stay in this sequence.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 70)]
    public struct WeeklyDaySliceStructure
    {
        public DaySliceStructure SundaySlices;
        public DaySliceStructure MondaySlices;
        public DaySliceStructure TeusdaySlices;       
        public DaySliceStructure WednesdaySlices;
        public DaySliceStructure ThursdaySlices;
        public DaySliceStructure FridaySlices;
        public DaySliceStructure SaturdaySlices;
    }
}
