/*
 * Configures the shared login plugin for this backend. It supplies the logo file names and
 * auto-login settings keys, and the overrides below hand the shared plugin its login, logout and
 * account-creation processes and windows. Setup hooks onLoginWindowCreated before the base setup
 * runs. That handler places an image container in the top-left corner of the start UI root and
 * fills its background once the embedded image has loaded.
 */
using UnityEngine;
using UnityEngine.UIElements;
using System.Reflection;

using Nuro.Processes;

using WorldBuilder.UI;
using WorldBuilder.Plugins;
using EllaRa.BackendCalls;
using NuroWorldBuilderPlugins.AccountManagment;

namespace EllaRa.AccountManagment
{
    /// <summary>
    /// CALRINOR branding and backend wiring for the shared login plugin. The base class drives the
    /// windows and processes that these overrides create.
    /// </summary>
    public class LoginPlugin : NuroWorldBuilderPlugins.AccountManagment.LoginPlugin
    {
        /// <summary>
        /// Public so that code outside the plugin can use the same key that IsLoggedInParameterKey
        /// returns.
        /// </summary>
        public const string IS_LOGGED_IN_PARAMETER_KEY = "calrinorIsLoggedIn";

        public override PluginFeatureFlags Features => PluginFeatureFlags.IsLoginCreator | PluginFeatureFlags.IsStartScreenCombinedLogo;

        // Localized Filenames
        public override string LocalizationFolderName => "Localization";
        public override string IsLoggedInParameterKey => IS_LOGGED_IN_PARAMETER_KEY;
        protected override string MainLogoFilename => "EllaRa.EmbededFiles.CALRINORLogo.png";
        protected override string AutoLoginLogoFilename => "EllaRa.EmbededFiles.CALRINORLogo.png";
        protected override string TermsAndConditionFilename => base.TermsAndConditionFilename;
        private string EUFundedLogoFilename => "EllaRa.EmbededFiles.FundedByEU_Horizontal.png";

        /// <summary>
        /// Auto login is switched on, and the two properties below name the settings keys for the
        /// stored user name and password.
        /// </summary>
        protected override bool IsAutoLoginEnabled => true;
        protected override string AutoLoginUserNameSettingsKeyName => "CALRINOR_USER_NAME";
        protected override string AutoLoginPasswordSettingsKeyName => "CALRINOR_PASSWORD";

        /// <summary>
        /// The handler is attached before the base setup runs, so it is already in place if the
        /// base setup creates the login window.
        /// </summary>
        public override void CreateSetupProcess()
        {
            onLoginWindowCreated += OnLoginWindowCreated;
            base.CreateSetupProcess();
        }

        protected override Process CreateLogoutProcess()
        {
            return new LogoutWebRequestProcess();
        }
        /// <summary>
        /// Each factory override returns the backend-specific window or process and passes its
        /// arguments through unchanged.
        /// </summary>
        protected override LoginWindow CreateLoginWindow(IReferenceProvider referenceProvider, VisualElement parent, string isLoggedInParameterKey, Assembly assembly, string imageFilename, bool isAutoLoginEnabled, string autoLoginUserNameSettingsKeyName, string autoLoginPasswordSettingsKeyName) => new CALRINORLoginWindow(referenceProvider, parent, isLoggedInParameterKey,assembly, imageFilename, isAutoLoginEnabled, autoLoginUserNameSettingsKeyName, autoLoginPasswordSettingsKeyName);

        protected override CreateAccountWindow CreateCreateAccountWindow(IReferenceProvider referenceProvider, VisualElement parent, UIWindow loginWindow, Assembly assembly, string termsAndConditionFilename) => new CALRINORCreateAccountWindow(referenceProvider, parent, loginWindow, assembly, termsAndConditionFilename);

        protected override ResetPasswordWindow CreateResetPasswordWindow(IReferenceProvider referenceProvider, VisualElement parent, UIWindow loginWindow) => new CALRINORForgotPasswordWindow(referenceProvider, parent, loginWindow);

        /// <summary>
        /// Adds the container to StartUIRoot, not to the login window it is given, and starts
        /// loading the image from the plugin's assembly without waiting. The background is set only
        /// when loading succeeds, so a failed load leaves an empty box of the same size.
        /// </summary>
        private void OnLoginWindowCreated(LoginWindow loginWindow)
        {
            var container = ReferenceProvider.ElementFactory.CreateContainer(ReferenceProvider.StartUIRoot, ContainerStyles.Image, "Funded_By_EU");
            LoadTextureFromDllProcess loadImageProcess = new LoadTextureFromDllProcess(Assembly, EUFundedLogoFilename);
            loadImageProcess.onFinished +=
                (status) =>
                {
                    if (status == Process.ProcessStatus.Success)
                    {
                        container.style.backgroundImage = new StyleBackground(loadImageProcess.Result);
                    }
                };
            loadImageProcess.Start();

            // The box is placed at the top-left corner with a fixed size of 413 by 92 pixels,
            // whatever the size of the loaded image.
            container.style.position = Position.Absolute;
            container.style.top = 0;
            container.style.left = 0;
            container.style.width = 413;
            container.style.height = 92;
        }
        /// <summary>
        /// The username is sent as the email field of the login request.
        /// </summary>
        protected override Process CreateLoginProcess(string username, string password) => new LoginWebRequestProcess(username, password);

        /// <summary>
        /// Uses the shared AutoLoginWindow with a fixed title text instead of a backend-specific
        /// window.
        /// </summary>
        protected override AutoLoginWindow CreateAutoLoginWindow(IReferenceProvider referenceProvider, VisualElement parent, Assembly assembly, string imageFilename) => new NuroWorldBuilderPlugins.AccountManagment.AutoLoginWindow(referenceProvider, parent, assembly, imageFilename, "Auto Login");
    }
}
