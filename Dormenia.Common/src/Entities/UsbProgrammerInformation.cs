using Dormenia.Common.Enums;

namespace Dormenia.Common.Entities
{
    /// <summary>
    /// A USB encoder, known by the id it reports in the encoder handshake.
    /// </summary>
    public class UsbProgrammerInformation : ProgrammerInformation
    {
        public UsbProgrammerInformation(int encoderId)
        {
            ProgrammerID = encoderId;
            ProgrammerType = EnumDeviceType.UsbProgrammer;
            ProgrammerName = EnumDeviceType.UsbProgrammer.ToString();
        }
    }
}
