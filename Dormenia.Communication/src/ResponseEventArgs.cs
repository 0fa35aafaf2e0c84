/*
 * Carries the outcome of one command to listeners: which command it was, whether it succeeded, an
 * error code and the received text, all set through the one constructor.
 */
using Dormenia.Common.Enums;

namespace Dormenia.Communication
{
    public struct ResponseEventArgs
    {
        public EnumCommandsType CommandType;
        public bool IsSuccess;
        public EnumResponseError ErrorIndex;
        public string ReceivedMessage;

        public ResponseEventArgs(EnumCommandsType cmdType, bool isSuccess, EnumResponseError errorIndex, string response) {
            CommandType = cmdType;
            IsSuccess = isSuccess;
            ErrorIndex = errorIndex;
            ReceivedMessage = response;
        }
    }
}
