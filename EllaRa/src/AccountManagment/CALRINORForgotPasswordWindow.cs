using Nuro.Processes;
using NuroWorldBuilderPlugins.AccountManagment;
using UnityEngine.UIElements;
using WorldBuilder.Plugins;
using WorldBuilder.UI;

namespace EllaRa.AccountManagment
{
    /// <summary>
    /// Password reset window that supplies the CALRINOR forgot-password request. All layout comes from
    /// the base window.
    /// </summary>
    class CALRINORForgotPasswordWindow : ResetPasswordWindow
    {
        public CALRINORForgotPasswordWindow(IReferenceProvider referenceProvider,
            VisualElement parent,
            UIWindow loginWindow) : base(referenceProvider,
                parent,
                loginWindow)
        {
        }

        protected override Process CreateResetPasswordProcess(string email) => new ForgotPasswordWebRequest(email);
    }
}
