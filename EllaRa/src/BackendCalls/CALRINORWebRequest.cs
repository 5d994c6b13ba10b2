using Nuro.Processes;

namespace EllaRa.BackendCalls
{
    /// <summary>
    /// A backend call on behalf of the logged-in user: it sends the access token that login stored.
    /// </summary>
    public class CALRINORWebRequest : WebRequestProcess
    {
        public CALRINORWebRequest(string name, string uri) : base(name, uri)
        {
            m_Headers["Authorization"] = "Bearer " + CALRINORCommunicationSettings.AccessToken;
        }
    }
}
