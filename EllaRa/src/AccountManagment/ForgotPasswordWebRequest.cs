using Nuro.Processes;
using UnityEngine.Networking;
using UnityEngine;
using EllaRa.BackendCalls;
using Newtonsoft.Json;

namespace EllaRa.AccountManagment
{
    /// <summary>
    /// Posts the email to the forgot-password endpoint. No login token is attached.
    /// </summary>
    public class ForgotPasswordWebRequest : WebRequestProcess
    {
        public ForgotPasswordWebRequest(string email) :
            base(
                "CALRINOR Forgot Password",
                CALRINORCommunicationSettings.CreateUri("micro_auth/oauth/forgot-password")
                )
        {
            m_Method = MethodTypes.Post;

            // The message class is named Logout, but the JSON it sends is just {"email": ...} for
            // the reset request.
            LogoutSendMessage message = new LogoutSendMessage();
            message.email = email;
            
            m_Data = JsonConvert.SerializeObject(message);
        }

        [System.Serializable]
        private class LogoutSendMessage
        {
            public string email;
        }
    }
}
