using System;

namespace EllaRa.BackendCalls
{
    /// <summary>
    /// Backend addresses and the login state that later backend calls use. The addresses are settings,
    /// read from the environment: CALRINOR_BACKEND_URL, CALRINOR_HOME_URL and CALRINOR_SHOP_URL.
    /// </summary>
    public static class CALRINORCommunicationSettings
    {
        public static string BackendUrl => Environment.GetEnvironmentVariable("CALRINOR_BACKEND_URL") ?? "http://127.0.0.1:5080/";
        public static string HomeUrl => Environment.GetEnvironmentVariable("CALRINOR_HOME_URL") ?? "https://marketplace.example/";
        public static string ShopUrl => Environment.GetEnvironmentVariable("CALRINOR_SHOP_URL") ?? "https://marketplace.example/shop";

        public static string AccessToken { get; private set; }
        public static string RefreshToken { get; private set; }
        public static int UserId { get; private set; }

        public static string CreateUri(string path) => BackendUrl.TrimEnd('/') + "/" + path;

        public static void SetAccessAndRefreshTokens(string accessToken, string refreshToken)
        {
            AccessToken = accessToken;
            RefreshToken = refreshToken;
        }

        public static void SetUserId(int userId)
        {
            UserId = userId;
        }
    }
}
