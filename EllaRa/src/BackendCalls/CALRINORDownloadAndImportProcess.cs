/*
 * Downloads every file of one purchased order item into a per-product folder under the temporary
 * cache. The files then go to the asset import manager together with metadata built from the
 * product detail. Once the import callback fires, the product library is refreshed and the folder
 * is deleted. The coroutine starts and awaits each download in turn. One failed download fails the
 * whole process and removes the folder.
 */
using Nuro.Processes;
using System;
using System.Collections;
using System.Collections.Generic;

using WorldBuilder.AssetManagment;
using WorldBuilder.Core;
using WorldBuilder.Plugins;
using WorldBuilder.CALRINOR;

namespace EllaRa.BackendCalls
{
    public class CALRINORDownloadAndImportProcess : Process
    {
        /// <summary>
        /// Destination handed unchanged to ImportAssets; this class never reads or creates it.
        /// </summary>
        private string m_LibraryPath;
        private CALRINORPurchasedItemsProcess.OrderItem m_OrderItem;
        private CALRINORProductDetailProcess.CALRINOR_ProductDetail m_Detail;
        private IReferenceProvider m_ReferenceProvider;


        public CALRINORDownloadAndImportProcess( IReferenceProvider referenceProvider, string libraryPath, CALRINORPurchasedItemsProcess.OrderItem orderItem, CALRINORProductDetailProcess.CALRINOR_ProductDetail detail ) : base( "CALRINORDownloadAndImportProcess" )
        {
            m_LibraryPath = libraryPath;
            m_OrderItem = orderItem;
            m_Detail = detail;
            m_ReferenceProvider = referenceProvider;
        }

        /// <summary>
        /// Early exits set m_Status to Failed; the path that completes normally sets no status in
        /// this method.
        /// </summary>
        protected override IEnumerator ProcessFunc()
        {
            // Start Download Process
            string tempBasePath = System.IO.Path.GetFullPath( System.IO.Path.Combine( UnityEngine.Application.temporaryCachePath, "CALRINOR/" ) );
            // A null productGuid becomes an empty string, which resolves to the cache folder
            // itself and is rejected below. A value such as "..\x" resolves outside the cache and
            // is rejected too.
            string tempFilePath = System.IO.Path.GetFullPath( System.IO.Path.Combine( tempBasePath, m_OrderItem.productGuid ?? string.Empty ) );
            if( !IsInsideFolder( tempBasePath, tempFilePath ) )
            {
                UnityEngine.Debug.LogWarning( "Product " + m_OrderItem.productGuid + " does not resolve to a folder inside the download cache!" );
                m_Status = ProcessStatus.Failed;
                yield break;
            }
            if( !System.IO.Directory.Exists( tempFilePath ) )
            {
                System.IO.Directory.CreateDirectory( tempFilePath );
            }
            // Local paths in download order; this list becomes the file array of the import data.
            List<string> files = new List<string>();

            foreach( CALRINORPurchasedItemsProcess.CALRINOR_File file in m_OrderItem.files )
            {
                // A file without a virtual path is neither downloaded nor passed to the import,
                // and the remaining files still proceed.
                if( string.IsNullOrEmpty( file.virtualPath ) )
                {
                    UnityEngine.Debug.LogWarning( "Virtual Path for " + file.originalFilename + " is not defined! Skipping..." );
                    continue;
                }
                // Only the last segment of the virtual path is kept, so every file lands flat in
                // the product folder, and equal names map to the same local path.
                string fileName = System.IO.Path.GetFileName( file.virtualPath );
                // A ".bin" name is saved as ".fbx"; only the extension changes.
                if( fileName.EndsWith( ".bin" ) )
                {
                    fileName = System.IO.Path.ChangeExtension( fileName, ".fbx" );
                }
                string tempFileName = System.IO.Path.Combine( tempFilePath, fileName );
                files.Add( tempFileName );
                // The server address is built from the file's guid, not from its virtual path.
                string downloadUrl = CALRINORCommunicationSettings.CreateUri( "micro_file/file/" + file.guid );
                var downloadProcess = new DownloadFileProcess( downloadUrl, tempFileName );

                downloadProcess.Start();
                // Waiting here before the loop continues means downloads run strictly one after
                // another.
                yield return new UnityEngine.WaitUntil( downloadProcess.IsFinished );
                UnityEngine.Debug.Log( $"Download {fileName} / {tempFileName} finished with: {downloadProcess.Status}" );
                if( downloadProcess.Status != ProcessStatus.Success )
                {
                    m_Status = ProcessStatus.Failed;
                    // Removes the whole product folder, including files already downloaded, and
                    // skips the import.
                    System.IO.Directory.Delete( tempFilePath, true );
                    yield break;
                }
            }

            /////// Start Import Process ///////
            bool isImportFinished = false;

            // The asset id comes from the detail's guid, and the type comes from the detail's
            // files. The name and short description are localized.
            var metaData = new AssetMetaData();
            metaData.ChangeValues( new System.Guid( m_Detail.guid ),
                EllaRa.AssetManagment.CALRINORAssetsProvider.GetUniformAssetype( m_Detail.files ),
                EllaRa.AssetManagment.CALRINORAssetsProvider.FetchLocalizedString( m_Detail.name ),
                EllaRa.AssetManagment.CALRINORAssetsProvider.FetchLocalizedString( m_Detail.shortDescription )
            );
            // Records CALRINOR as the source, a label made from the owner's label, no default
            // image, and the order item's lisenceGuid.
            metaData.Origin.ChangeValues( AssetSourceTypes.CALRINOR,
                "CALRINOR: " + m_Detail.owner.label,
                defaultImage: null, "https://marketplace.example/", null, null, m_OrderItem.lisenceGuid );
            // The callback ignores the Guid it receives and only sets the flag. This is the only
            // thing that ends the wait below.
            var importData = new AssetImportData( "CALRINOR", metaData, files.ToArray(), ( System.Guid a ) => isImportFinished = true );

            m_ReferenceProvider.AssetImportManager.ImportAssets( importData, m_LibraryPath );
            yield return new UnityEngine.WaitUntil( () => isImportFinished );

            // The refresh is requested only after the import has reported completion.
            m_ReferenceProvider.ProductLibrary.Refresh();

            // Clean up after process finished
            if( System.IO.Directory.Exists( tempFilePath ) )
            {
                System.IO.Directory.Delete( tempFilePath, true );
            }
        }

        /// <summary>
        /// Requires fullPath to lie strictly below basePath; the folder itself does not count.
        /// Example: base "C:\cache\CALRINOR\" accepts "C:\cache\CALRINOR\abc" but not
        /// "C:\cache\CALRINOR" or "C:\cache\CALRINORabc". Case is ignored.
        /// </summary>
        private static bool IsInsideFolder( string basePath, string fullPath )
        {
            // A separator is appended only when missing, so "C:\cache\CALRINOR" becomes
            // "C:\cache\CALRINOR\" before the prefix test.
            string baseWithSeparator = basePath.EndsWith( System.IO.Path.DirectorySeparatorChar.ToString() ) || basePath.EndsWith( System.IO.Path.AltDirectorySeparatorChar.ToString() )
                ? basePath
                : basePath + System.IO.Path.DirectorySeparatorChar;
            return fullPath.Length > baseWithSeparator.Length
                && fullPath.StartsWith( baseWithSeparator, StringComparison.OrdinalIgnoreCase );
        }
    }
}
