using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.Plugins;
using EllaRa.BackendCalls;

namespace EllaRa.UI
{
    /// <summary>
    /// CALRINOR elements that more than one plugin places in the host's UI.
    /// </summary>
    public static class CALRINOR_UIFactory
    {
        /// <summary>
        /// Adds a button to the container that opens the CALRINOR shop.
        /// </summary>
        public static Button CreateShopButton(IReferenceProvider referenceProvider, VisualElement container)
        {
            Button shopButton = referenceProvider.ElementFactory.CreateButton(container, "Shop");
            shopButton.clicked += () => Application.OpenURL(CALRINORCommunicationSettings.ShopUrl);
            return shopButton;
        }
    }
}
