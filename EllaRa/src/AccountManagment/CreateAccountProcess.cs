/*
 * Builds a POST request to the backend's register path whose body is the four account fields as
 * JSON. It derives from WebRequestProcess directly, not from CALRINORWebRequest, so no
 * Authorization header is added. Starting it is left to the caller.
 */
using Nuro.Processes;
using Newtonsoft.Json;
using EllaRa.BackendCalls;

namespace EllaRa.AccountManagment
{
    /// <summary>
    /// Registers a new account. No login token is attached.
    /// </summary>
    class CreateAccountProcess : WebRequestProcess
    {
        public CreateAccountProcess(string firstName, string lastName, string email, string password) :
            base(
                "CALRINOR Create Account",
                CALRINORCommunicationSettings.CreateUri("micro_auth/oauth/register")
                )
        {
            m_Method = MethodTypes.Post;

            CreateAccountSendMessage message = new CreateAccountSendMessage();
            message.firstName = firstName;
            message.lastName = lastName;
            message.email = email;
            message.password = password;

            // Newtonsoft writes the public fields under their own names (firstName, lastName,
            // email, password), so renaming a field changes the JSON key the backend receives.
            m_Data = JsonConvert.SerializeObject(message);
        }

        [System.Serializable]
        private class CreateAccountSendMessage
        {
            public string firstName;
            public string lastName;
            public string email;
            public string password;
        }
    }
}
