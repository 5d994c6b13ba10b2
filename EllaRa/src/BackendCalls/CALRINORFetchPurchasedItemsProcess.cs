/*
 * Rebuilds the library's CALRINOR entries by first fetching the purchased order items. Each item
 * then gets its product detail fetched, and the pair becomes an AssetLibraryProduct. Every product
 * built this way is added to the product library and its metadata is signalled to the asset
 * database. Each product also carries a factory that creates a CALRINORDownloadAndImportProcess
 * for the same order item and detail, so downloading waits until a library path is supplied.
 */
using Nuro.Processes;
using System;
using System.Collections;
using System.Collections.Generic;

using WorldBuilder.AssetLibrary;
using WorldBuilder.AssetManagment;
using WorldBuilder.Plugins;
using WorldBuilder.CALRINOR;

namespace EllaRa.BackendCalls
{
    public class CALRINORFetchPurchasedItemsProcess : Process
    {
        private IReferenceProvider m_ReferenceProvider;


        public CALRINORFetchPurchasedItemsProcess( IReferenceProvider referenceProvider ) : base( "CALRINOR FetchPurchasedItems" )
        {
            m_ReferenceProvider = referenceProvider;
        }

        protected override System.Collections.IEnumerator ProcessFunc()
        {
            var fetchOrdersProcess = new CALRINORPurchasedItemsProcess();
            fetchOrdersProcess.Start();
            yield return new UnityEngine.WaitUntil( fetchOrdersProcess.IsFinished );
            // Details are fetched one order item at a time, and each fetch finishes before the
            // next begins.
            foreach( var orderItem in fetchOrdersProcess.ResultConvertedData )
            {
                var productDetailProcess = new CALRINORProductDetailProcess( orderItem.productGuid );
                productDetailProcess.Start();
                yield return new UnityEngine.WaitUntil( productDetailProcess.IsFinished );
                // An item whose files give type NONE yields null and is skipped, so it is neither
                // added nor signalled.
                var product = GenerateProduct( orderItem, productDetailProcess.ResultConvertedData );
                if( product != null )
                {
                    m_ReferenceProvider.ProductLibrary.AddLibraryProduct( product );
                    // The signalled metadata repeats the product's id, type, name and description
                    // and leaves the remaining three values null.
                    m_ReferenceProvider.AssetDatabase.SignalAssetData(
                    new AssetMetaData( product.Id,
                        product.AssetType,
                        product.Name,
                        product.Description,
                        null,
                        null,
                        null
                    ),
                    true
                    );
                }
            }
        }

        /// <summary>
        /// Utility Method to create a library product from server data.
        /// </summary>
        private AssetLibraryProduct GenerateProduct( CALRINORPurchasedItemsProcess.OrderItem orderItem, CALRINORProductDetailProcess.CALRINOR_ProductDetail detail )
        {
            // The uniform asset type of the detail's files decides whether the item can become a
            // library product at all.
            AssetTypes type = EllaRa.AssetManagment.CALRINORAssetsProvider.GetUniformAssetype( detail.files );

            UnityEngine.Debug.Log( $"Asset {EllaRa.AssetManagment.CALRINORAssetsProvider.FetchLocalizedString( detail.name )} has a Type of {type}" );
            if( type == AssetTypes.NONE )
            {
                return null;
            }
            // The Id is parsed from productGuid and ServerTime from createdAt, so malformed values
            // throw here. The description uses fullDescription, whereas the import metadata uses
            // shortDescription.
            var product = new AssetLibraryProduct()
            {
                Id = new System.Guid( orderItem.productGuid ),
                Origin = "CALRINOR",
                AssetType = type,
                Name = EllaRa.AssetManagment.CALRINORAssetsProvider.FetchLocalizedString( detail.name ),
                Description = EllaRa.AssetManagment.CALRINORAssetsProvider.FetchLocalizedString( detail.fullDescription ),
                ServerTime = DateTime.Parse( detail.createdAt ),
                ServerSize = -1,
                ProviderFolderName = "CALRINOR",
                CreateDownloadProductProcess = ( string path ) => CreateDownloadProductProcess( path, orderItem, detail )
            };
            return product;
        }

        private Process CreateDownloadProductProcess( string libraryPath, CALRINORPurchasedItemsProcess.OrderItem orderItem, CALRINORProductDetailProcess.CALRINOR_ProductDetail detail )
        {
            return new CALRINORDownloadAndImportProcess( m_ReferenceProvider, libraryPath, orderItem, detail );
        }
    }

}
