using Nuro.Processes;
using UnityEngine.Networking;
using UnityEngine;
using EllaRa.BackendCalls;

namespace EllaRa.AccountManagment

{
    /// <summary>
    /// Logout call. It derives from CALRINORWebRequest rather than WebRequestProcess, unlike login
    /// and password reset.
    /// </summary>
    class LogoutWebRequestProcess : CALRINORWebRequest
    {
        public LogoutWebRequestProcess() :
            base(
                "CALRINOR Logout",
                CALRINORCommunicationSettings.CreateUri("micro_auth/oauth/logout")
                )
        {
            m_Method = MethodTypes.Post;            
        }
    }
}
