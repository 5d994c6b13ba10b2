// Stand-in for the host's shared login plug-in and its windows (NuroWorldBuilderPlugins.AccountManagment),
// which can't be had here. It drives the overrides: windows, login, auto-login, logout, saved credentials.
using System.Reflection;
using Nuro.Processes;
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.Plugins;
using WorldBuilder.UI;

namespace NuroWorldBuilderPlugins.AccountManagment
{
    public abstract class LoginPlugin : PluginBase
    {
        public event Action<LoginWindow> onLoginWindowCreated;
        public abstract string LocalizationFolderName { get; }
        public abstract string IsLoggedInParameterKey { get; }
        protected abstract string MainLogoFilename { get; }
        protected abstract string AutoLoginLogoFilename { get; }
        protected virtual string TermsAndConditionFilename => null;
        protected abstract bool IsAutoLoginEnabled { get; }
        protected abstract string AutoLoginUserNameSettingsKeyName { get; }
        protected abstract string AutoLoginPasswordSettingsKeyName { get; }

        private LoginWindow m_LoginWindow;

        protected abstract Process CreateLoginProcess(string username, string password);
        protected abstract Process CreateLogoutProcess();
        protected abstract LoginWindow CreateLoginWindow(IReferenceProvider referenceProvider, VisualElement parent, string isLoggedInParameterKey, Assembly assembly, string imageFilename, bool isAutoLoginEnabled, string autoLoginUserNameSettingsKeyName, string autoLoginPasswordSettingsKeyName);
        protected abstract AutoLoginWindow CreateAutoLoginWindow(IReferenceProvider referenceProvider, VisualElement parent, Assembly assembly, string imageFilename);
        protected abstract CreateAccountWindow CreateCreateAccountWindow(IReferenceProvider referenceProvider, VisualElement parent, UIWindow loginWindow, Assembly assembly, string termsAndConditionFilename);
        protected abstract ResetPasswordWindow CreateResetPasswordWindow(IReferenceProvider referenceProvider, VisualElement parent, UIWindow loginWindow);

        public override void CreateSetupProcess()
        {
            ReferenceProvider.ProjectsScreenController.ProfileMenuItems.Add(new DropdownItem("Logout", item => Logout()));
            string userName = PlayerPrefs.GetString(AutoLoginUserNameSettingsKeyName);
            if (IsAutoLoginEnabled && userName != "")
            {
                AutoLoginWindow autoLoginWindow = CreateAutoLoginWindow(ReferenceProvider, ReferenceProvider.StartUIRoot, Assembly, AutoLoginLogoFilename);
                autoLoginWindow.Open();
                Login(userName, PlayerPrefs.GetString(AutoLoginPasswordSettingsKeyName), autoLoginWindow);
            }
            else
                ShowLoginWindow();
        }

        private void ShowLoginWindow()
        {
            if (m_LoginWindow == null)
            {
                m_LoginWindow = CreateLoginWindow(ReferenceProvider, ReferenceProvider.StartUIRoot, IsLoggedInParameterKey, Assembly, MainLogoFilename, IsAutoLoginEnabled, AutoLoginUserNameSettingsKeyName, AutoLoginPasswordSettingsKeyName);
                m_LoginWindow.onLogin += (userName, password) => Login(userName, password, m_LoginWindow);
                m_LoginWindow.onCreateAccount += () => CreateCreateAccountWindow(ReferenceProvider, ReferenceProvider.StartUIRoot, m_LoginWindow, Assembly, TermsAndConditionFilename).Open();
                m_LoginWindow.onForgotPassword += () => CreateResetPasswordWindow(ReferenceProvider, ReferenceProvider.StartUIRoot, m_LoginWindow).Open();
                onLoginWindowCreated?.Invoke(m_LoginWindow);
            }
            m_LoginWindow.Open();
        }

        private void Login(string userName, string password, UIWindow window)
        {
            Process loginProcess = CreateLoginProcess(userName, password);
            loginProcess.onFinished += status =>
            {
                if (status == Process.ProcessStatus.Success)
                {
                    window.Close();
                    PlayerPrefs.SetString(IsLoggedInParameterKey, "true");
                    PlayerPrefs.SetString(AutoLoginUserNameSettingsKeyName, userName);
                    PlayerPrefs.SetString(AutoLoginPasswordSettingsKeyName, password);
                    return;
                }
                ReferenceProvider.PopupSystem.ShowErrorPopup("Login failed.");
                if (window != m_LoginWindow)
                    window.Close();
                ShowLoginWindow();
            };
            loginProcess.Start();
            ReferenceProvider.ProgressScreen.Show(loginProcess);
        }

        private void Logout()
        {
            Process logoutProcess = CreateLogoutProcess();
            logoutProcess.onFinished += status =>
            {
                PlayerPrefs.DeleteKey(IsLoggedInParameterKey);
                PlayerPrefs.DeleteKey(AutoLoginUserNameSettingsKeyName);
                PlayerPrefs.DeleteKey(AutoLoginPasswordSettingsKeyName);
                ShowLoginWindow();
            };
            logoutProcess.Start();
        }
    }

    /// <summary>A window that shows a logo read from the plug-in's assembly.</summary>
    public class LogoWindow : UIWindow
    {
        public LogoWindow(IReferenceProvider referenceProvider, VisualElement parent, string name, Assembly assembly, string imageFilename)
            : base(referenceProvider, parent, null, WindowStyles.Fixed, name)
        {
            VisualElement logo = referenceProvider.ElementFactory.CreateContainer(Content, ContainerStyles.Image, "Logo");
            var loadLogoProcess = new LoadTextureFromDllProcess(assembly, imageFilename);
            loadLogoProcess.onFinished += status =>
            {
                if (status == Process.ProcessStatus.Success)
                    logo.style.backgroundImage = new StyleBackground(loadLogoProcess.Result);
            };
            loadLogoProcess.Start();
        }
    }

    public class LoginWindow : LogoWindow
    {
        public event Action<string, string> onLogin;
        public event Action onCreateAccount;
        public event Action onForgotPassword;

        public LoginWindow(IReferenceProvider referenceProvider, VisualElement parent, string isLoggedInParameterKey, Assembly assembly, string imageFilename, bool isAutoLoginEnabled, string autoLoginUserNameSettingsKeyName, string autoLoginPasswordSettingsKeyName)
            : base(referenceProvider, parent, "Login", assembly, imageFilename)
        {
            referenceProvider.ElementFactory.CreateButton(Footer, "Create account").clicked += () => onCreateAccount?.Invoke();
            referenceProvider.ElementFactory.CreateButton(Footer, "Forgot password").clicked += () => onForgotPassword?.Invoke();
        }

        /// <summary>What the Login button does with the email and password typed in.</summary>
        public void Login(string email, string password) => onLogin?.Invoke(email, password);
    }

    public class AutoLoginWindow : LogoWindow
    {
        public AutoLoginWindow(IReferenceProvider referenceProvider, VisualElement parent, Assembly assembly, string imageFilename, string title)
            : base(referenceProvider, parent, title, assembly, imageFilename) { }
    }

    /// <summary>Runs a process that a form submits; success closes the window, failure shows a popup.</summary>
    public class FormWindow : UIWindow
    {
        private readonly string m_FailureMessage;

        public FormWindow(IReferenceProvider referenceProvider, VisualElement parent, string name, string failureMessage)
            : base(referenceProvider, parent, null, WindowStyles.Floating, name)
        {
            m_FailureMessage = failureMessage;
        }

        protected void Submit(Process process)
        {
            process.onFinished += status =>
            {
                if (status == Process.ProcessStatus.Success)
                    Close();
                else
                    ReferenceProvider.PopupSystem.ShowErrorPopup(m_FailureMessage);
            };
            process.Start();
            ReferenceProvider.ProgressScreen.Show(process);
        }
    }

    public abstract class CreateAccountWindow : FormWindow
    {
        public CreateAccountWindow(IReferenceProvider referenceProvider, VisualElement parent, UIWindow loginWindow, Assembly assembly, string termsAndConditionFilename)
            : base(referenceProvider, parent, "Create account", "Failed to create the account.") { }

        protected abstract Process CreateCreateAccountProcess(string firstName, string lastName, string email, string password);

        /// <summary>What the Create button does with the fields typed in.</summary>
        public void CreateAccount(string firstName, string lastName, string email, string password) =>
            Submit(CreateCreateAccountProcess(firstName, lastName, email, password));
    }

    public abstract class ResetPasswordWindow : FormWindow
    {
        public ResetPasswordWindow(IReferenceProvider referenceProvider, VisualElement parent, UIWindow loginWindow)
            : base(referenceProvider, parent, "Forgot password", "Failed to request a password reset.") { }

        protected abstract Process CreateResetPasswordProcess(string email);

        /// <summary>What the Send button does with the email typed in.</summary>
        public void RequestReset(string email) => Submit(CreateResetPasswordProcess(email));
    }
}
