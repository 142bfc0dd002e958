using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace Shared.Utilities
{
    /// <summary>
    /// Sends the given requests together and keeps a coroutine waiting until every one of them is
    /// done. The requests must not have been sent yet.
    /// </summary>
    public class WaitForWebRequests : CustomYieldInstruction
    {
        private readonly UnityWebRequest[] m_requests;

        public WaitForWebRequests(params UnityWebRequest[] requests)
        {
            m_requests = requests;

            foreach (var request in m_requests)
            {
                request.SendWebRequest();
            }
        }

        public override bool keepWaiting => m_requests.Any(request => !request.isDone);
    }
}
