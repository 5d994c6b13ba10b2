/*
 * Mirrors the user's purchased items into the open project as assets. A UI rebuild or Refresh
 * fetches the purchased items. Each item whose meta and asset files already exist is registered at
 * once. For any other item, its images and files are downloaded into Products/<guid>, its detail
 * is fetched, thumbnails are built from its jpg or png images, and its files are imported through
 * AssetImportManager, whose callback AddAsset registers the result. m_Assets tracks everything
 * this provider added, so a project load can remove those assets before it registers them again
 * from the meta files on disk.
 */
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using WorldBuilder.UI;
using WorldBuilder.Core;
using WorldBuilder.Plugins;
using WorldBuilder.AssetManagment;
using WorldBuilder.Core.Processes;
using Nuro.Processes;
using NuroWorldBuilderPlugins.AssetManagment;
using EllaRa.BackendCalls;
using EllaRa.UI;
using AssetTypes = WorldBuilder.AssetManagment.AssetTypes;
namespace EllaRa.AssetManagment
{
    /// <summary>
    /// Asset provider that mirrors the user's shop purchases into the project. Meta files and asset
    /// files live under the CALRINOR folder, while raw downloads land in a folder per product
    /// under "Products/".
    /// </summary>
    public class CALRINORAssetsProvider : PluginBase, IAssetsProvider
    {
        /// <summary>
        /// Every asset this provider has put into the AssetDatabase, whether from a project load,
        /// an already-downloaded purchase or a finished import. ClearAssetList removes exactly
        /// these, and OnFinishedGetItems searches them by metadata id to avoid adding an asset
        /// twice.
        /// </summary>
        private List<Asset> m_Assets = new List<Asset>();
        /// <summary>
        /// Replaced on every refresh. Each OnFinishedGetItems call is handed its own process, so a
        /// second refresh started before the first finishes does not change the earlier one's items.
        /// </summary>
        private CALRINORPurchasedItemsProcess m_PurchasedItemsProcess = null;

        /// <summary>
        /// Subfolder of the project's asset path that holds the meta and asset files, while raw
        /// downloads go under the separate Products folder.
        /// </summary>
        private const string ASSET_FOLDER_NAME = "CALRINOR";

        public override PluginFeatureFlags Features => PluginFeatureFlags.IsAssetsProvider;

        /// <summary>
        /// Adds the home and shop links to the profile menu and hooks the asset manager rebuild and
        /// project load events. As a result, every rebuild of the asset manager UI adds a shop
        /// button and starts a fresh fetch of purchased items.
        /// </summary>
        public override void CreateSetupProcess()
        {
            DropdownItem calrinorHomeItem = new DropdownItem("CALRINOR Home", action => Application.OpenURL(CALRINORCommunicationSettings.HomeUrl));
            ReferenceProvider.ProjectsScreenController.ProfileMenuItems.Add(calrinorHomeItem);

            DropdownItem calrinorShopItem = new DropdownItem("CALRINOR Shop", action => Application.OpenURL(CALRINORCommunicationSettings.ShopUrl));
            ReferenceProvider.ProjectsScreenController.ProfileMenuItems.Add(calrinorShopItem);

            ReferenceProvider.AssetManagerController.OnRebuildUI += OnAssetManagerControllerRebuildUI;
            ReferenceProvider.OnProjectLoaded += OnProjectLoaded;
            base.CreateSetupProcess();
        }

        /// <summary>
        /// Starts the same fetch as a UI rebuild, but adds no shop button.
        /// </summary>
        public void Refresh()
        {
            GetShopItems();
        }

        private void OnAssetManagerControllerRebuildUI()
        {
            CALRINOR_UIFactory.CreateShopButton(ReferenceProvider, ReferenceProvider.AssetManagerController.MenuContainer);
            GetShopItems();
        }

        private void GetShopItems()
        {
            // A new process per call; the finished handler reads OrderItems from the process it
            // is handed.
            m_PurchasedItemsProcess = new CALRINORPurchasedItemsProcess("Get Info for Purchased Items");
            // The lambda captures this local rather than the field, so a later refresh that
            // replaces the field cannot change which process the handler reads.
            CALRINORPurchasedItemsProcess purchasedItemsProcess = m_PurchasedItemsProcess;
            m_PurchasedItemsProcess.onFinished += (status) => OnFinishedGetItems(status, purchasedItemsProcess);
            m_PurchasedItemsProcess.Start();
            ReferenceProvider.ProgressScreen.Show(m_PurchasedItemsProcess);
        }

        private void OnFinishedGetItems(Process.ProcessStatus status, CALRINORPurchasedItemsProcess purchasedItemsProcess)
        {
            // A failed fetch leaves the assets already registered as they are.
            if (status != Process.ProcessStatus.Success)
            {
                Debug.LogError("CALRINORPurchasedItemsProcess failed");
                return;
            }

            Debug.Log($"<color=magenta>Found {purchasedItemsProcess.OrderItems.Count} product items</color>");

            string assetFolderPath = Path.Combine(ReferenceProvider.Project.AssetPath, ASSET_FOLDER_NAME);
            if (!Directory.Exists(assetFolderPath))
                Directory.CreateDirectory(assetFolderPath);


            foreach (CALRINORPurchasedItemsProcess.OrderItem item in purchasedItemsProcess.OrderItems)
            {

                // Both paths are derived from productGuid alone. An item counts as installed only
                // when its meta file and its asset file both exist, and one file without the other
                // sends the item down the download path again.
                string assetMetaPath =
                    AssetMetaFileHelper.GenerateAssetMetaFilePathFromId(ReferenceProvider.Project, ASSET_FOLDER_NAME, item.productGuid);
                string assetPath =
                    AssetFileHelper.GenerateAssetFilePathFromId(ReferenceProvider.Project, ASSET_FOLDER_NAME, item.productGuid);

                if (File.Exists(assetMetaPath) && File.Exists(assetPath))
                {
                    Debug.Log($"<color=green>Already downloaded: {item.name} </color>");
                    AssetMetaData metaData = AssetMetaFileHelper.Load(assetMetaPath);
                    // Registered only if the project load or an import has not done so already, and
                    // kept in m_Assets so that ClearAssetList removes it on the next project load.
                    if (metaData != null && !m_Assets.Exists(a => a.MetaData.Id == metaData.Id))
                    {
                        Asset asset = new Asset(this, metaData, assetPath, null, null, null, new LoadLocalAssetProcess(metaData, ReferenceProvider));
                        ReferenceProvider.AssetDatabase.AddAsset(asset);
                        m_Assets.Add(asset);
                    }
                }
                else
                {
                    Debug.Log($"<color=yellow>Download required: {item.name} </color>");
                    // Each item that needs downloading gets its own container and its own progress
                    // display, so the items are fetched independently of one another.
                    ContainerProcess containerProcess = new ContainerProcess("Get All Product Details");
                    List<Process> dependentProcessList = new List<Process>();

                    // Images are queued before files, and both go into the same dependency list. A
                    // file that is already on disk, or that belongs to an installed asset, adds
                    // nothing to the list.
                    DownloadAllFiles(item, dependentProcessList, item.images);
                    DownloadAllFiles(item, dependentProcessList, item.files);

                    CALRINORProductDetailProcess detailRequest = new CALRINORProductDetailProcess("Get Detail", item);
                    // The handler is given the item and this request, so it can read ProductDetail
                    // once the container reports the request finished.
                    detailRequest.onFinished += (stat) => OnFinishedGetDetail(stat, item, detailRequest);

                    // When downloads are queued, each is added on its own and the detail request
                    // is added with the whole list as its dependencies. When none are queued, for
                    // instance because every file is present or the item lists no images or files,
                    // the detail request is added alone.
                    if (dependentProcessList.Count > 0)
                    {
                        foreach (Process process in dependentProcessList)
                        {
                            containerProcess.Add(process);
                        }
                        containerProcess.Add(detailRequest, dependentProcessList);
                    }
                    else
                    {
                        containerProcess.Add(detailRequest);
                    }

                    containerProcess.Start();
                    ReferenceProvider.ProgressScreen.Show(containerProcess);
                }
            }
        }

        /// <summary>
        /// Appends one unstarted DownloadFileProcess to dependentList for each file that still has
        /// to be fetched, creating the product folder under Products/ on the way. A null list, null
        /// files or an empty file list returns before the folder is made.
        /// </summary>
        void DownloadAllFiles(CALRINORPurchasedItemsProcess.OrderItem item, List<Process> dependentList, List<CALRINORPurchasedItemsProcess.CALRINOR_File> files)
        {
            if (dependentList == null || files == null || files.Count == 0) return;

            // For example, with AssetPath "P" and productGuid "g" the folder is P/Products/g.
            string assetFolderPath = Path.Combine(ReferenceProvider.Project.AssetPath, "Products/", item.productGuid);
            if (!Directory.Exists(assetFolderPath))
                Directory.CreateDirectory(assetFolderPath);

            foreach (var file in files)
            {
                // An entry with no path cannot be mapped to a local file name.
                if (string.IsNullOrEmpty(file.virtualPath))
                {
                    Debug.LogWarning($"Virtual Path for {file.originalFilename} is not defined! Skipping...");
                    continue;
                }

                // Only the file name is kept, in the product's own folder under "Products/".
                string fileName = Path.GetFileName(file.virtualPath);
                string filePath = Path.Combine(assetFolderPath, fileName);

                // These paths depend only on the item, not on the file, so they are the same on
                // every pass of the loop.
                string assetMetaPath =
                    AssetMetaFileHelper.GenerateAssetMetaFilePathFromId(ReferenceProvider.Project, ASSET_FOLDER_NAME, item.productGuid);
                string assetPath =
                    AssetFileHelper.GenerateAssetFilePathFromId(ReferenceProvider.Project, ASSET_FOLDER_NAME, item.productGuid);

                // A file is skipped when it is already on disk, or when the item's asset has
                // already been imported and the raw download is no longer needed.
                if (File.Exists(filePath) || (File.Exists(assetMetaPath) && File.Exists(assetPath)))
                {
                    Debug.Log($"Skipped download of {fileName}, because it's already downloaded");
                    continue;
                }

                // The URL is built from the file's guid, and the virtual path only names the local
                // copy.
                string fileUrl = CALRINORCommunicationSettings.CreateUri($"micro_file/file/{file.guid}");
                DownloadFileProcess downloadProcess = new DownloadFileProcess(fileUrl, filePath);
                // The handler only logs the outcome. A failed download shows up later, when
                // CollectFilePaths logs the missing file.
                downloadProcess.onFinished += (status) => Debug.Log($"Download {fileName} / {filePath} finished with: {status}");
                dependentList.Add(downloadProcess);
                Debug.Log($"File added for: {filePath}");
            }
        }

        /// <summary>
        /// Turns a fetched product detail into an import. A product of unknown type has its
        /// downloaded files deleted, and any other product gets metadata built from the detail and
        /// is passed to AssetImportManager with AddAsset as the callback. Exceptions thrown in this
        /// call are logged rather than propagated; for example, a detail.guid that is not a valid
        /// Guid string makes the Guid constructor throw a FormatException in the no-image branch.
        /// </summary>
        private void OnFinishedGetDetail(Process.ProcessStatus status, CALRINORPurchasedItemsProcess.OrderItem item, CALRINORProductDetailProcess process)
        {
            try
            {
                if (status != Process.ProcessStatus.Success)
                {
                    Debug.LogWarning($"CALRINORProductDetailProcess failed  for product {item.name}");
                    return;
                }
                Debug.Log($"CALRINORProductDetailProcess succeeded  for product {item.name}");

                // The metadata is filled only at the end, inside the thumbnail callback or the
                // no-image branch.
                AssetMetaData metaData = new AssetMetaData();

                CALRINORProductDetailProcess.CALRINOR_ProductDetail detail = process.ProductDetail;

                // productTypeId 4, or any other value outside 1, 2, 3 and 5, maps to Unknown, and
                // such a product is removed instead of imported.
                AssetTypes assetType = FileType2AssetType(detail.productTypeId);
                if (assetType == AssetTypes.Unknown)
                {
                    RemoveDetail(detail);
                    return;
                }


                if (detail.images != null && detail.images.Length > 0)
                {
                    string assetFolderPath = Path.Combine(ReferenceProvider.Project.AssetPath, "Products/", detail.guid);
                    if (!Directory.Exists(assetFolderPath))
                        Directory.CreateDirectory(assetFolderPath);
                    List<string> thumbPaths = new List<string>();

                    // Only images already on disk are considered, and a missing one is passed over
                    // without a log entry.
                    foreach (CALRINORPurchasedItemsProcess.CALRINOR_File image in detail.images)
                    {
                        string fileName = Path.GetFileName(image.virtualPath);
                        string filePath = Path.Combine(assetFolderPath, fileName);

                        // The extension is lower-cased, so ".PNG" and ".Jpg" are also kept as
                        // thumbnails.
                        string thumbExtension = Path.GetExtension(fileName).ToLower();

                        if (File.Exists(filePath))
                        {
                            if (thumbExtension == ".jpeg" || thumbExtension == ".jpg" || thumbExtension == ".png")
                            {
                                thumbPaths.Add(filePath);
                            }
                            else
                            {
                                File.Delete(filePath); //Delete the downloaded ThumbNail if it is not png or jpg
                            }
                        }
                    }

                    // Each kept image is loaded as a texture from its local path, and all the
                    // loaders are handed to CreateThumbnailsProcess together once the container
                    // finishes.
                    List<DownloadImageWebRequestProcess> loadProcesses = new List<DownloadImageWebRequestProcess>();
                    ContainerProcess loadThumbnailTexturesProcess = new ContainerProcess("Load All Thumbnail Textures Process");
                    foreach (var path in thumbPaths)
                    {
                        DownloadImageWebRequestProcess loadHandler =
                            new DownloadImageWebRequestProcess("Thumbnail", path, null);

                        loadProcesses.Add(loadHandler);
                        loadThumbnailTexturesProcess.Add(loadHandler);
                        Debug.Log($"Thumbpath: {path}");
                    }
                    // Neither the load container's status nor the thumbnail process's status is
                    // checked. The import therefore goes ahead even if some loads fail, using
                    // whatever CreatedThumbnails holds.
                    loadThumbnailTexturesProcess.onFinished +=
                        (loadAllStatus) =>
                        {
                            CreateThumbnailsProcess thumbnailsProcess = new CreateThumbnailsProcess(new List<string>(), loadProcesses, "Create Thumbnails Process");
                            thumbnailsProcess.onFinished += (createThumbnailProcessStatus) =>
                            {
                                metaData.ChangeValues(new System.Guid(detail.guid),
                                                      FileType2AssetType(detail.productTypeId),
                                                      FetchLocalizedString(detail.name),
                                                      FetchLocalizedString(detail.shortDescription),
                                                      null,
                                                      thumbnailsProcess.CreatedThumbnails,
                                                      null);

                                // CollectFilePaths runs only here, at import time, and it renames
                                // bin downloads before their paths are passed on.
                                AssetImportData assetImportData = new AssetImportData(ASSET_FOLDER_NAME, metaData, CollectFilePaths(detail).ToArray(), AddAsset);
                                ReferenceProvider.AssetImportManager.ImportAssets(assetImportData);
                            };
                            thumbnailsProcess.Start();
                        };
                    loadThumbnailTexturesProcess.Start();
                }
                else
                {
                    // Without images the metadata gets no thumbnails, and the import starts at
                    // once.
                    metaData.ChangeValues(new System.Guid(detail.guid),
                                          FileType2AssetType(detail.productTypeId),
                                          FetchLocalizedString(detail.name),
                                          FetchLocalizedString(detail.shortDescription),
                                          null,
                                          null,
                                          null);

                    AssetImportData assetImportData = new AssetImportData(ASSET_FOLDER_NAME, metaData, CollectFilePaths(detail).ToArray(), AddAsset);
                    ReferenceProvider.AssetImportManager.ImportAssets(assetImportData);

                }

            }
            catch (System.Exception e)
            {
                Debug.LogError($"Item import failed: {item.name}");
                Debug.LogError($"Ex: {e.Message}");
                return;
            }

        }

        /// <summary>
        /// Deletes a rejected product's downloaded files and images from its Products folder. The
        /// file list comes from CollectFilePaths, which renames bin files to fbx first and logs
        /// each missing file, so the deletes hit the renamed paths. A null image array ends the
        /// method once the files are gone.
        /// </summary>
        void RemoveDetail(CALRINORProductDetailProcess.CALRINOR_ProductDetail detail)
        {
            List<string> assetPaths = CollectFilePaths(detail);

            foreach (string filePath in assetPaths)
            {
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }

            if (detail.images == null) return;

            string assetFolderPath = Path.Combine(ReferenceProvider.Project.AssetPath, "Products/", detail.guid);
            foreach (CALRINORPurchasedItemsProcess.CALRINOR_File image in detail.images)
            {
                string fileName = Path.GetFileName(image.virtualPath);
                string filePath = Path.Combine(assetFolderPath, fileName);

                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }
        }

        /// <summary>
        /// Values outside 1, 2, 3 and 5, including 4, give Unknown, which OnFinishedGetDetail
        /// treats as not importable.
        /// </summary>
        static AssetTypes FileType2AssetType(int fileType)
        {
            switch (fileType)
            {
                case 1: return AssetTypes.Object3D;
                case 2: return AssetTypes.Video;
                case 3: return AssetTypes.Image;
                case 5: return AssetTypes.ImageSequence;
                default: return AssetTypes.Unknown;
            }
        }

        /// <summary>
        /// The asset type that every file maps to through FileType2AssetType. NONE when the files
        /// map to different types or there are no files.
        /// </summary>
        public static AssetTypes GetUniformAssetype(CALRINORPurchasedItemsProcess.CALRINOR_File[] files)
        {
            // Examples: file types 1 and 1 give Object3D, 1 and 3 give NONE, and 4 and 4 give
            // Unknown, because Unknown counts here like any other type. A null array is read as
            // empty.
            AssetTypes uniformType = AssetTypes.NONE;
            foreach (var file in files ?? new CALRINORPurchasedItemsProcess.CALRINOR_File[0])
            {
                AssetTypes fileType = FileType2AssetType(file.fileType);
                if (uniformType != AssetTypes.NONE && uniformType != fileType)
                    return AssetTypes.NONE;
                uniformType = fileType;
            }
            return uniformType;
        }

        /// <summary>
        /// Returns the first entry whose language is "en", even if its value is empty, then the
        /// first non-empty value, and otherwise "unknown". For the entries de "Haus" and fr
        /// "Maison" the result is "Haus". A null array throws in the first loop.
        /// </summary>
        internal static string FetchLocalizedString(CALRINORProductDetailProcess.CALRINOR_LocalizedeString[] strings)
        {
            //If english return immediately
            foreach (var str in strings)
            {
                if (str.language == "en")
                {
                    return str.value;
                }
            }

            //Otherwise return first non empty
            foreach (var str in strings)
            {
                if (!string.IsNullOrEmpty(str.value))
                {
                    return str.value;
                }
            }

            //Most cases should never get this far.
            return "unknown";
        }

        bool CheckIfImageSequence(List<string> paths)
        {
            if (paths.Count > 1) return true; //There are many paths, so there is a sequence, disregarding the filetypes...

            foreach (string path in paths)
            {
                string extension = Path.GetExtension(path).ToLower();
                if (extension == ".pdf" || extension == ".ppt" || extension == ".pptx") //If there is a pdf or ppt, there is a sequence
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Rebuilds the registered set for a newly loaded project. Assets from the previous project
        /// are removed first, and then each *.wbm meta file in the asset folder whose asset file
        /// exists is registered. A null project leaves the list unchanged.
        /// </summary>
        private void OnProjectLoaded(IProject project)
        {
            if (project == null)
                return; //Closing a Project

            ClearAssetList();

            string assetFolderPath = Path.Combine(project.AssetPath, ASSET_FOLDER_NAME);
            if (!Directory.Exists(assetFolderPath))
                Directory.CreateDirectory(assetFolderPath);

            // Subfolders are not searched, so meta files count only when they sit directly in the
            // folder.
            string[] allMetaFiles = Directory.GetFiles(assetFolderPath, "*.wbm", SearchOption.TopDirectoryOnly);

            foreach (string filePath in allMetaFiles)
            {
                AssetMetaData metaData = AssetMetaFileHelper.Load(filePath);
                // An unreadable meta file is passed over, so the later assets still load.
                if (metaData == null) continue;
                string assetPath = AssetFileHelper.GenerateAssetFilePath(project, ASSET_FOLDER_NAME, metaData);
                if (!File.Exists(assetPath)) continue;

                Asset asset = new Asset(this, metaData, assetPath, null, null, null, new LoadLocalAssetProcess(metaData, ReferenceProvider));
                ReferenceProvider.AssetDatabase.AddAsset(asset);
                m_Assets.Add(asset);
            }
        }

        /// <summary>
        /// Removes from the database only the assets listed in m_Assets, so assets added by other
        /// providers stay.
        /// </summary>
        private void ClearAssetList()
        {
            foreach (Asset asset in m_Assets)
            {
                ReferenceProvider.AssetDatabase.RemoveAsset(asset);
            }
            m_Assets.Clear();
        }

        /// <summary>
        /// Returns the local path of each file in detail.files that exists under
        /// Products/&lt;guid&gt;, after any rename. Missing files are logged and left out, so the
        /// list can be shorter than detail.files or empty. A null files array throws.
        /// </summary>
        private List<string> CollectFilePaths(CALRINORProductDetailProcess.CALRINOR_ProductDetail detail)
        {
            List<string> allFileName = new List<string>();

            string assetFolderPath = Path.Combine(ReferenceProvider.Project.AssetPath, "Products/", detail.guid);
            foreach (var file in detail.files)
            {
                var fileName = Path.GetFileName(file.virtualPath);
                var fileOnDisk = Path.Combine(assetFolderPath, fileName);

                if (!File.Exists(fileOnDisk))
                {
                    Debug.LogError($"File {fileOnDisk} does not exist");
                    continue;
                }
                // Any path ending in "bin" (not only ".bin") is renamed to end in "fbx", for
                // example "a.bin" becomes "a.fbx". A renamed file left by an earlier attempt is
                // replaced by the new download.
                if(fileOnDisk.EndsWith("bin"))
                {
                    string newPath = fileOnDisk.Substring(0, fileOnDisk.Length - "bin".Length) + "fbx";
                    if (File.Exists(newPath))
                        File.Delete(newPath);
                    File.Move(fileOnDisk, newPath);
                    fileOnDisk = newPath;
                }
                // EndsWith compares case-sensitively, so a path ending in "BIN" or "Bin" is not
                // renamed and is added as it was downloaded.
                allFileName.Add(fileOnDisk);
            }

            return allFileName;
        }

        /// <summary>
        /// Import callback that looks up the meta file named by the guid and registers the asset
        /// only if its data is on disk. A Document is stored as a folder and any other type as a
        /// single file. A missing project, meta file, folder or file ends the call without
        /// registering anything.
        /// </summary>
        void AddAsset(System.Guid guid)
        {
            if (ReferenceProvider.Project == null)
                return;

            string assetFolderPath = Path.Combine(ReferenceProvider.Project.AssetPath, ASSET_FOLDER_NAME);
            // The guid is turned into a string in its default hyphenated form, for example
            // 0f8fad5b-d9cb-469f-a165-70867728950e.wbm.
            string assetMetaPath = Path.Combine(assetFolderPath, guid + ".wbm");
            if (!File.Exists(assetMetaPath))
                return;

            AssetMetaData metaData = AssetMetaFileHelper.Load(assetMetaPath);
            string assetPath;
            if (metaData.AssetType == AssetTypes.Document)
            {
                assetPath = AssetFileHelper.GenerateAssetFolderPath(ReferenceProvider.Project, ASSET_FOLDER_NAME, metaData.Id);
                if (!Directory.Exists(assetPath)) return;
            }
            else
            {
                assetPath = AssetFileHelper.GenerateAssetFilePath(ReferenceProvider.Project, ASSET_FOLDER_NAME, metaData);
                if (!File.Exists(assetPath)) return;
            }

            Asset asset = new Asset(this, metaData, assetPath, null, null, null, new LoadLocalAssetProcess(metaData, ReferenceProvider));
            ReferenceProvider.AssetDatabase.AddAsset(asset);
            m_Assets.Add(asset);
        }
    }
}
