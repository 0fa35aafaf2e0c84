/*
 * Hosts one WCF service object that implements both the control contract and the agent callback
 * contract. Each control operation returns true with no other work, and the display-message and
 * callback methods have empty bodies.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.ServiceModel;
using System.ServiceProcess;

namespace MineRia
{
    /// <summary>
    /// One instance serves every call, so any field added here is shared by all clients; Reentrant
    /// lets calls come back in while an outgoing call is pending.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, UseSynchronizationContext = false, ConcurrencyMode = ConcurrencyMode.Reentrant)]
    class AcsysconnectControlService : IAcsysconnectAgentCallback, IAcsysconnectControlService
    {
        public bool Start()
        {
            return true;
        }

        public bool Stop()
        {
            return true;
        }

        public bool Pause()
        {
            return true;
        }

        public bool Resume()
        {
            return true;
        }

        public bool ReattachEncoder()
        {
            return true;
        }

        public void GetDisplayMessage()
        {
        }

        public bool DetachEncoder()
        {
            return true;
        }

        public bool FindAndAttachEncoder()
        {
            return true;
        }

        public void OnCallbackReturn(string message)
        {
        }
    }
}
