/*
 * Builds a POST request to the forgot-password endpoint whose body is a JSON object holding only
 * the given email. The constructor does its work by filling the inherited m_Method and m_Data
 * fields.
 */
using Nuro.Processes;
using UnityEngine.Networking;
using UnityEngine;
using EllaRa.BackendCalls;
using Newtonsoft.Json;

namespace EllaRa.AccountManagment
{
    public class ForgotPasswordWebRequest : WebRequestProcess
    {
        public ForgotPasswordWebRequest(string email) :
            base(
                "CALRINOR Forgot Password",
                CALRINORCommunicationSettings.CreateUri("micro_auth/oauth/forgot-password")
                )
        {
            m_Method = MethodTypes.Post;

            ForgotPasswordSendMessage message = new ForgotPasswordSendMessage();
            message.email = email;
            
            m_Data = JsonConvert.SerializeObject(message);
        }

        [System.Serializable]
        private class ForgotPasswordSendMessage
        {
            public string email;
        }
    }
}
