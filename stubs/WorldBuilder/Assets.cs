// Stand-in for the host's asset management (WorldBuilder.AssetManagment, .AssetLibrary, .CALRINOR), which can't
// be had here: meta files are JSON, an imported asset is a copy of its first file.
using Newtonsoft.Json;
using Nuro.Processes;
using UnityEngine;
using WorldBuilder.CALRINOR;
using WorldBuilder.Core;
using WorldBuilder.Plugins;

namespace WorldBuilder.CALRINOR
{
    public enum AssetSourceTypes { CALRINOR }
}

namespace WorldBuilder.AssetLibrary
{
    public class AssetLibraryProduct
    {
        public Guid Id { get; set; }
        public string Origin { get; set; }
        public AssetManagment.AssetTypes AssetType { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public DateTime ServerTime { get; set; }
        public long ServerSize { get; set; }
        public string ProviderFolderName { get; set; }
        public Func<string, Process> CreateDownloadProductProcess { get; set; }
    }
}

namespace WorldBuilder.AssetManagment
{
    public enum AssetTypes { NONE, Unknown, Object3D, Video, Image, ImageSequence, Document }

    public class AssetOrigin
    {
        public AssetSourceTypes SourceType;
        public string Label;
        public string Url;
        public string LicenseGuid;

        public void ChangeValues(AssetSourceTypes sourceType, string label, Texture2D defaultImage, string url, string author, string version, string licenseGuid)
        {
            SourceType = sourceType;
            Label = label;
            Url = url;
            LicenseGuid = licenseGuid;
        }
    }

    public class AssetMetaData
    {
        public Guid Id;
        public AssetTypes AssetType;
        public string Name;
        public string Description;
        public List<Texture2D> Thumbnails;
        public AssetOrigin Origin = new AssetOrigin();

        public AssetMetaData() { }

        public AssetMetaData(Guid id, AssetTypes assetType, string name, string description, string[] tags, List<Texture2D> thumbnails, string author)
        {
            ChangeValues(id, assetType, name, description, tags, thumbnails, author);
        }

        public void ChangeValues(Guid id, AssetTypes assetType, string name, string description, string[] tags = null, List<Texture2D> thumbnails = null, string author = null)
        {
            Id = id;
            AssetType = assetType;
            Name = name;
            Description = description;
            Thumbnails = thumbnails;
        }
    }

    public class Asset
    {
        public AssetMetaData MetaData { get; }
        public string Path { get; }

        public Asset(IAssetsProvider provider, AssetMetaData metaData, string path, Texture2D preview, string[] tags, Process unloadProcess, Process loadProcess)
        {
            MetaData = metaData;
            Path = path;
        }
    }

    public static class AssetMetaFileHelper
    {
        public static string GenerateAssetMetaFilePathFromId(IProject project, string folderName, string id) => Path.Combine(project.AssetPath, folderName, id + ".wbm");
        public static AssetMetaData Load(string path) => JsonConvert.DeserializeObject<AssetMetaData>(File.ReadAllText(path));
        public static void Save(string path, AssetMetaData metaData) => File.WriteAllText(path, JsonConvert.SerializeObject(metaData));
    }

    public static class AssetFileHelper
    {
        public static string GenerateAssetFilePathFromId(IProject project, string folderName, string id) => Path.Combine(project.AssetPath, folderName, id + ".wba");
        public static string GenerateAssetFilePath(IProject project, string folderName, AssetMetaData metaData) => GenerateAssetFilePathFromId(project, folderName, metaData.Id.ToString());
        public static string GenerateAssetFolderPath(IProject project, string folderName, Guid id) => Path.Combine(project.AssetPath, folderName, id.ToString());
    }

    public class AssetImportData
    {
        public string FolderName { get; }
        public AssetMetaData MetaData { get; }
        public string[] FilePaths { get; }
        public Action<Guid> OnImported { get; }

        public AssetImportData(string folderName, AssetMetaData metaData, string[] filePaths, Action<Guid> onImported)
        {
            FolderName = folderName;
            MetaData = metaData;
            FilePaths = filePaths;
            OnImported = onImported;
        }
    }

    public class AssetDatabase
    {
        public List<Asset> Assets { get; } = new List<Asset>();
        public List<AssetMetaData> SignalledAssetData { get; } = new List<AssetMetaData>();

        /// <summary>Adds the asset, in place of one with the same id.</summary>
        public void AddAsset(Asset asset)
        {
            Assets.RemoveAll(a => a.MetaData.Id == asset.MetaData.Id);
            Assets.Add(asset);
        }

        public void RemoveAsset(Asset asset) => Assets.Remove(asset);
        public void SignalAssetData(AssetMetaData metaData, bool isRemote) => SignalledAssetData.Add(metaData);
    }

    /// <summary>
    /// Writes the meta file and the asset file (the first file; with more files, all of them go into the
    /// asset's folder too) under the project's asset path or the given library path, then calls back with the id.
    /// </summary>
    public class AssetImportManager
    {
        private readonly IReferenceProvider m_ReferenceProvider;

        public AssetImportManager(IReferenceProvider referenceProvider) { m_ReferenceProvider = referenceProvider; }

        public void ImportAssets(AssetImportData data, string libraryPath = null)
        {
            IProject target = libraryPath == null ? m_ReferenceProvider.Project : new Project(libraryPath);
            Directory.CreateDirectory(Path.Combine(target.AssetPath, data.FolderName));
            AssetMetaFileHelper.Save(AssetMetaFileHelper.GenerateAssetMetaFilePathFromId(target, data.FolderName, data.MetaData.Id.ToString()), data.MetaData);
            if (data.FilePaths.Length > 0)
                File.Copy(data.FilePaths[0], AssetFileHelper.GenerateAssetFilePath(target, data.FolderName, data.MetaData), true);
            if (data.FilePaths.Length > 1)
            {
                string folder = Directory.CreateDirectory(AssetFileHelper.GenerateAssetFolderPath(target, data.FolderName, data.MetaData.Id)).FullName;
                foreach (string file in data.FilePaths)
                    File.Copy(file, Path.Combine(folder, Path.GetFileName(file)), true);
            }
            Debug.Log($"[import] {data.MetaData.Name} into {Path.Combine(target.AssetPath, data.FolderName)}");
            data.OnImported?.Invoke(data.MetaData.Id);
        }
    }

    /// <summary>A project folder; its assets lie in it.</summary>
    public class Project : IProject
    {
        public string AssetPath { get; }
        public Project(string folder) { AssetPath = Path.GetFullPath(folder); }
    }
}
