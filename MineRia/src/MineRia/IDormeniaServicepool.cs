using System.ServiceModel;
using Dormenia.Common.Entities;
using Dormenia.Common.Enums;

namespace MineRia
{
    public interface IAcsysconnectAgentCallback
    {
        [OperationContract(IsOneWay = true)]
        void OnCallbackReturn(string message);
    }

    /// <summary>
    /// Control contract for starting, pausing and handling the encoder; messages reach the client
    /// through IAcsysconnectAgentCallback.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IAcsysconnectAgentCallback))]
    interface IAcsysconnectControlService
    {
        [OperationContract]
        bool Start();

        [OperationContract]
        bool Stop();

        [OperationContract]
        bool Pause();

        [OperationContract]
        bool Resume();

        [OperationContract]
        bool ReattachEncoder();

        [OperationContract]
        bool DetachEncoder();

        [OperationContract]
        bool FindAndAttachEncoder();

        [OperationContract]
        void GetDisplayMessage();
    }

    /// <summary>
    /// Clients of IMineRia implement this to receive lock creation status; it is one-way, so the
    /// service does not wait for a reply.
    /// </summary>
    public interface IOperationCallback
    {
        [OperationContract(IsOneWay = true)]
        void OnCallbackReturn(CreateLocksResult createLocksResult);
    }
}
