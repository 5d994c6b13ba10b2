/*
 * Sends the email and password as JSON to the login endpoint with POST. When the reply parses, it
 * stores the access and refresh tokens and the user id through CALRINORCommunicationSettings and
 * keeps the reply's message in ResultMessage. A reply that parses to null, or that lacks its data
 * object, marks the process failed and returns before the base success handling runs.
 */
using UnityEngine;
using Nuro.Processes;
using Newtonsoft.Json;
using EllaRa.BackendCalls;


namespace EllaRa.AccountManagment
{
    class LoginWebRequestProcess : WebRequestProcess
    {
        public string ResultMessage => m_ResultMessage;
        /// <summary>
        /// Stays null until a successful login has parsed its reply.
        /// </summary>
        private string m_ResultMessage = null;

        public LoginWebRequestProcess(string email, string password) :
            base(
                "CALRINOR Login",
                CALRINORCommunicationSettings.CreateUri("micro_auth/oauth/login")
                )
        {
            m_Method = MethodTypes.Post;

            LoginSendMessage message = new LoginSendMessage();
            message.email = email;
            message.password = password;

            m_Data = JsonConvert.SerializeObject(message);

        }

        protected override void OnSuccess(string requestResult)
        {
            // An empty or whitespace reply makes DeserializeObject return null, and that case
            // takes the failure branch below.
            var result = JsonConvert.DeserializeObject<LoginReceiveMessage>(requestResult);

            if (result != null && result.data != null)
            {
                // Both tokens and the user id are stored before base.OnSuccess runs, so they are
                // already in place when the process reports success.
                CALRINORCommunicationSettings.SetAccessAndRefreshTokens(result.data.accessToken, result.data.refreshToken);
                CALRINORCommunicationSettings.SetUserId(result.data.data.id);
                m_ResultMessage = result.message;
                Debug.Log($"Logged in as: {result.data.data.email} with id {result.data.data.id}");
            }
            else
            {
                // Without tokens and a user id the login has failed, whatever the status code said.
                Debug.LogError("CALRINOR login failed to deserialize message: " + requestResult);
                // Setting the status directly and returning skips base.OnSuccess, so this call
                // does nothing that the base does on success.
                m_Status = ProcessStatus.Failed;
                return;
            }

            base.OnSuccess(requestResult);
        }

        [System.Serializable]
        private class LoginSendMessage
        {
            public string email;
            public string password;
        }

        [System.Serializable]
        private class ResponseData
        {
            public string accessToken;
            public string refreshToken;
            public UserData data;
        }

        [System.Serializable]
        private class UserData
        {
            public string email;
            public int id;
        }

        [System.Serializable]
        private class LoginReceiveMessage : CALRINORResultMessageBase
        {
            public ResponseData data;
        }

    }
}
