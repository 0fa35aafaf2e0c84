using Dormenia.Common.Enums;

namespace Dormenia.Communication
{
    /// <summary>
    /// Carries the command type, its sending status, the success flag and the sent bytes or error
    /// text of one command sent to the encoder.
    /// </summary>
    public struct CommandEventArgs
    {
        public EnumCommandsType CommandType;
        public EnumCommandsStatus CommandStatus;
        public bool IsSuccess;
        public string Message;

        public CommandEventArgs(EnumCommandsType cmdType, EnumCommandsStatus cmdStatus, bool isSuccess, string message)
        {
            CommandType = cmdType;
            CommandStatus = cmdStatus;
            IsSuccess = isSuccess;
            Message = message;
        }
    }
}
