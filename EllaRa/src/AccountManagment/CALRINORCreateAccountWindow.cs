using System.Reflection;
using Nuro.Processes;
using NuroWorldBuilderPlugins.AccountManagment;
using UnityEngine.UIElements;
using WorldBuilder.Plugins;
using WorldBuilder.UI;

namespace EllaRa.AccountManagment
{
    /// <summary>
    /// Account creation window that supplies the CALRINOR create-account process. All layout and
    /// validation comes from the base window.
    /// </summary>
    class CALRINORCreateAccountWindow : CreateAccountWindow
    {
        public CALRINORCreateAccountWindow(IReferenceProvider referenceProvider,
            VisualElement parent,
            UIWindow loginWindow,
            Assembly assembly,
            string termsAndConditionFilename) : base(referenceProvider,
                parent,
                loginWindow,
                assembly,
                termsAndConditionFilename)
        {
        }
        /// <summary>
        /// The base window calls this factory with the fields the user entered.
        /// </summary>
        protected override Process CreateCreateAccountProcess(string firstName, string lastName, string email, string password) => new CreateAccountProcess(firstName, lastName, email, password);
    }

}
