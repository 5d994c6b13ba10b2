/*
 * Passes every constructor argument unchanged to the base LoginWindow and adds nothing, so the
 * CALRINOR login window looks and behaves exactly as the base login window does.
 */
using System.Reflection;
using NuroWorldBuilderPlugins.AccountManagment;
using UnityEngine.UIElements;
using WorldBuilder.Plugins;

namespace EllaRa.AccountManagment
{
    /// <summary>
    /// CALRINOR login window. All layout and the login flow come from the base window.
    /// </summary>
    class CALRINORLoginWindow : LoginWindow
    {
        /// <summary>
        /// The auto-login flag and the two settings key names are only forwarded here; what is done
        /// with them is decided by the base window.
        /// </summary>
        public CALRINORLoginWindow(IReferenceProvider referenceProvider,
            VisualElement parent,
            string isLoggedInParameterKey,
            Assembly assembly,
            string imageFilename,
            bool isAutoLoginEnabled,
            string autoLoginUserNameSettingsKeyName,
            string autoLoginPasswordSettingsKeyName) : base(referenceProvider,
                parent,
                isLoggedInParameterKey,
                assembly,
                imageFilename,
                isAutoLoginEnabled,
                autoLoginUserNameSettingsKeyName,
                autoLoginPasswordSettingsKeyName)
        {
        }
    }
}
