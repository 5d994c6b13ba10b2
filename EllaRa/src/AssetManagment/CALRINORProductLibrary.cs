/*
 * Connects the CALRINOR shop to the product library. Each refresh gets a new process that fetches
 * purchased items. Setup hooks the asset manager's UI rebuild event so that a shop button is added
 * to the library page menu every time that UI is rebuilt.
 */
using Nuro.Processes;
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.AssetLibrary;
using WorldBuilder.AssetManagment;
using WorldBuilder.Core;
using WorldBuilder.Plugins;
using EllaRa.AssetManagment;
using EllaRa.BackendCalls;
using EllaRa.UI;

namespace EllaRa.AssetManagment
{
    internal class CALRINORProductLibrary : PluginBase, IProductLibrary
    {
        public override PluginFeatureFlags Features => PluginFeatureFlags.ProductLibrary;

        public Process CreateRefreshProcess()
        {
            // The process is returned without being started, and a new one is built for every
            // call.
            return new CALRINORFetchPurchasedItemsProcess( ReferenceProvider );
        }

        public override void CreateSetupProcess()
        {
            base.CreateSetupProcess();
            // Base setup runs before the subscription, so the handler is only attached after the
            // plugin's own setup has completed.
            ReferenceProvider.AssetManagerController.OnRebuildUI += OnAssetManagerControllerRebuildUI;
        }

        private void OnAssetManagerControllerRebuildUI()
        {
            CALRINOR_UIFactory.CreateShopButton( ReferenceProvider, ReferenceProvider.AssetManagerController.LibraryPageMenuContainer );
        }
    }
}
