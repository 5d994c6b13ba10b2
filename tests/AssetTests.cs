/*
 * Tests the asset side of the host, run against the local backend from HostTests with the fixed
 * product ids it declares. Each test starts a host, drives clicks, refreshes or processes through
 * Run and Finish, and then checks three things: the text printed to the console, the host's asset
 * database, and the files written into a project or library folder. Project tests cover mirroring
 * purchases, refreshing again and switching projects. Library tests cover listing products, typing
 * them by their files and downloading with clean-up on failure.
 */
using EllaRa.AssetManagment;
using EllaRa.BackendCalls;
using Nuro.Processes;
using UnityEngine.UIElements;
using WorldBuilder.AssetManagment;
using Xunit;
using File_ = EllaRa.BackendCalls.CALRINORPurchasedItemsProcess.CALRINOR_File;

public class AssetTests : HostTests
{
    [Fact]
    public void ProfileMenuAndShopButtonsOpenTheirAddresses()
    {
        var host = StartHost();

        // Opening an address is printed as an "[open url]" line; the trailing newline makes the
        // home address match only as a whole line, not as the start of a longer address.
        Assert.Contains("[open url] " + CALRINORCommunicationSettings.HomeUrl + "\n", Run(() => host.Click("CALRINOR Home")));
        Assert.Contains("[open url] " + CALRINORCommunicationSettings.ShopUrl, Run(() => host.Click("CALRINOR Shop")));
        host.OpenProject(NewFolder());
        // Rebuilding twice and then expecting a single button in each menu checks that a rebuild
        // replaces its buttons instead of adding more.
        Run(host.AssetManagerController.RebuildUI);
        Run(host.AssetManagerController.RebuildUI);
        Assert.Single(host.AssetManagerController.MenuContainer.Children.OfType<Button>());
        Assert.Single(host.AssetManagerController.LibraryPageMenuContainer.Children.OfType<Button>());
        Assert.Contains("[open url] " + CALRINORCommunicationSettings.ShopUrl, Run(() => host.Click("Shop")));
    }

    [Fact]
    public void PurchasesAreMirroredIntoTheProject()
    {
        var host = StartHost();
        string project = NewFolder();
        host.OpenProject(project);

        Run(host.AssetManagerController.RebuildUI);

        // Names are sorted before comparing, so the order of import does not matter; Notes is
        // purchased but never mirrored, as the checks below on its files confirm.
        Assert.Equal(new[] { "Chair", "Lamp", "Poster" }, host.AssetDatabase.Assets.Select(a => a.MetaData.Name).Order());
        Assert.True(File.Exists(Path.Combine(project, "Products", Chair, "model.fbx")));
        Assert.Equal("lamp model", File.ReadAllText(Path.Combine(project, "CALRINOR", Lamp + ".wba")).Trim());
        Assert.False(File.Exists(Path.Combine(project, "Products", Notes, "notes.txt")));
        Assert.False(File.Exists(Path.Combine(project, "CALRINOR", Notes + ".wbm")));
        Assert.True(File.Exists(Path.Combine(project, "CALRINOR", Chair + ".wba")));
        // Poster's meta file carries exactly one thumbnail, while Chair's has none at all (null,
        // not an empty list).
        Assert.Single(AssetMetaFileHelper.Load(Path.Combine(project, "CALRINOR", Poster + ".wbm")).Thumbnails);
        Assert.Null(AssetMetaFileHelper.Load(Path.Combine(project, "CALRINOR", Chair + ".wbm")).Thumbnails);

        // Refresh is called through the plug-in interface, which the cast to IAssetsProvider makes
        // possible.
        Action refresh = ((WorldBuilder.Plugins.IAssetsProvider)host.Plugins.OfType<CALRINORAssetsProvider>().Single()).Refresh;
        string output = Run(refresh);
        // A second refresh skips finished products: it reports them as already downloaded, fetches
        // no model file again and leaves the asset count at three.
        Assert.Contains("Already downloaded: Chair", output);
        Assert.DoesNotContain("model.bin", output);
        Assert.Equal(3, host.AssetDatabase.Assets.Count);

        // An import that did not finish leaves the renamed file behind; the next refresh imports again.
        File.Delete(Path.Combine(project, "CALRINOR", Chair + ".wba"));
        Run(refresh);
        // The re-imported Chair file holds the chair model again, so the deleted file was
        // restored.
        Assert.Equal("chair model", File.ReadAllText(Path.Combine(project, "CALRINOR", Chair + ".wba")).Trim());

        // A fresh, empty project leaves the database empty, so no assets carry over from the
        // previous project.
        host.OpenProject(NewFolder());
        Assert.Empty(host.AssetDatabase.Assets);
    }

    [Fact]
    public void OpeningAProjectReplacesTheAssetsWithItsOwn()
    {
        var host = StartHost();
        string first = NewFolder(), second = NewFolder();
        host.OpenProject(first);
        Run(host.AssetManagerController.RebuildUI);
        // Copies the first project's asset folder into the second, creating the folder first;
        // Lamp's asset file is then removed so the second project differs.
        foreach (string file in Directory.GetFiles(Path.Combine(first, "CALRINOR")))
            File.Copy(file, Path.Combine(Directory.CreateDirectory(Path.Combine(second, "CALRINOR")).FullName, Path.GetFileName(file)));
        File.Delete(Path.Combine(second, "CALRINOR", Lamp + ".wba"));

        host.OpenProject(second);

        Assert.Equal(new[] { "Chair", "Poster" }, host.AssetDatabase.Assets.Select(a => a.MetaData.Name).Order());
        // Every asset path must lie under the second folder, proving the assets were reloaded
        // rather than kept from the first project.
        Assert.All(host.AssetDatabase.Assets, a => Assert.StartsWith(second, a.Path));
    }

    [Fact]
    public void FilesOfOneTypeGiveThatType()
    {
        // Builds a file record with only its type set.
        File_ Typed(int type) => new File_ { fileType = type };
        // As asserted here, files that are all of type 1 give Object3D, type 3 gives Image and
        // type 4 gives Unknown; mixed types or no files give NONE.
        Assert.Equal(AssetTypes.Object3D, CALRINORAssetsProvider.GetUniformAssetype(new[] { Typed(1), Typed(1) }));
        Assert.Equal(AssetTypes.Image, CALRINORAssetsProvider.GetUniformAssetype(new[] { Typed(3) }));
        Assert.Equal(AssetTypes.Unknown, CALRINORAssetsProvider.GetUniformAssetype(new[] { Typed(4) }));
        Assert.Equal(AssetTypes.NONE, CALRINORAssetsProvider.GetUniformAssetype(new[] { Typed(1), Typed(3) }));
        Assert.Equal(AssetTypes.NONE, CALRINORAssetsProvider.GetUniformAssetype(new File_[0]));
    }

    [Fact]
    public void LibraryListsThePurchasesOfOneType()
    {
        var host = StartHost();

        Run(host.ProductLibrary.Refresh);

        var products = host.ProductLibrary.Products;
        // Lamp is not listed, and the order of the products is checked as well.
        Assert.Equal(new[] { Chair, Poster, Notes }, products.Select(p => p.Id.ToString()));
        Assert.Equal(("Chair", "A simple wooden chair model.", AssetTypes.Object3D), (products[0].Name, products[0].Description, products[0].AssetType));
        // Converted to UTC so the result does not depend on the machine's time zone.
        Assert.Equal(new DateTime(2026, 3, 1, 10, 0, 0, DateTimeKind.Utc), products[0].ServerTime.ToUniversalTime());
        // Refreshing also signals each product's metadata to the asset database.
        Assert.Contains(host.AssetDatabase.SignalledAssetData, m => m.Id == products[1].Id && m.Name == "Poster");
    }

    [Fact]
    public void DownloadImportsTheProductIntoTheLibraryFolder()
    {
        var host = StartHost();
        string library = NewFolder();
        Run(host.ProductLibrary.Refresh);

        Process download = Finish(host.ProductLibrary.Products[0].CreateDownloadProductProcess(library));

        Assert.Equal(Process.ProcessStatus.Success, download.Status);
        Assert.Equal("chair model", File.ReadAllText(Path.Combine(library, "CALRINOR", Chair + ".wba")).Trim());
        // The meta file records the product's studio as its origin label.
        Assert.Equal("CALRINOR: Demo Studio", AssetMetaFileHelper.Load(Path.Combine(library, "CALRINOR", Chair + ".wbm")).Origin.Label);
        // The temporary download folder for the product is deleted once the import has finished.
        Assert.False(Directory.Exists(Path.Combine(UnityEngine.Application.temporaryCachePath, "CALRINOR", Chair)));
        Assert.Equal(3, host.ProductLibrary.Products.Count);
    }

    [Fact]
    public void DownloadFailsForMissingFilesAndForeignFolders()
    {
        var host = StartHost();
        // The import process takes a product detail, so one is fetched first.
        var detail = Finish(new CALRINORProductDetailProcess(Chair)).ProductDetail;
        // A file id unknown to the backend makes the download fail.
        var missing = new CALRINORPurchasedItemsProcess.OrderItem { productGuid = Chair, files = new List<File_> { new File_ { guid = Guid.NewGuid().ToString(), virtualPath = "x/missing.bin" } } };
        // A product id containing ".." would place the temporary folder outside the cache folder;
        // the import must fail and must create nothing there.
        var escaping = new CALRINORPurchasedItemsProcess.OrderItem { productGuid = "../escaped", files = new List<File_>() };
        string library = NewFolder();

        Assert.Equal(Process.ProcessStatus.Failed, Finish(new CALRINORDownloadAndImportProcess(host, library, missing, detail)).Status);
        Assert.False(Directory.Exists(Path.Combine(UnityEngine.Application.temporaryCachePath, "CALRINOR", Chair)));
        Assert.Equal(Process.ProcessStatus.Failed, Finish(new CALRINORDownloadAndImportProcess(host, library, escaping, detail)).Status);
        Assert.False(Directory.Exists(Path.Combine(UnityEngine.Application.temporaryCachePath, "escaped")));
        // Neither failed import leaves anything in the library folder.
        Assert.Empty(Directory.GetFileSystemEntries(library));
    }
}
