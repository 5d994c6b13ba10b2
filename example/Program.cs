// The start: does the host's part for the two plug-ins and reads typed commands (see README.md).
using NuroWorldBuilderPlugins.AccountManagment;
using Nuro.Processes;
using WorldBuilder;
using WorldBuilder.Plugins;

var host = new Host();
host.Load("EllaRa", "CALRINORWizardDemo");
string line;
// Console.ReadLine returns null at the end of input, which ends the loop and the program.
while ((line = Console.ReadLine()) != null)
{
    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0) continue;
    // rest is the line after its first word, with inner spaces kept. For example, "wizard  My
    // Wizard " trims to "wizard  My Wizard"; Substring(6) gives "  My Wizard", which trims to "My
    // Wizard".
    string rest = line.Trim().Substring(words[0].Length).Trim();
    try
    {
        switch (words[0])
        {
            case "quit": return;
            case "ui": host.PrintUI(); break;
            case "click": if (!host.Click(rest)) Console.WriteLine("Nothing to click: " + rest); break;
            // Needs two more words. With fewer, words[1] or words[2] throws, and with no login
            // window open, OpenWindow gives null. The catch below reports either case.
            case "login": host.OpenWindow<LoginWindow>().Login(words[1], words[2]); break;
            case "create-account":
                // Clicks the login window's button only when no create-account window is open yet.
                // The window is then looked up again, because the click may have opened it.
                if (host.OpenWindow<CreateAccountWindow>() == null) host.Click("Create account");
                host.OpenWindow<CreateAccountWindow>().CreateAccount(words[1], words[2], words[3], words[4]);
                break;
            case "forgot-password":
                if (host.OpenWindow<ResetPasswordWindow>() == null) host.Click("Forgot password");
                host.OpenWindow<ResetPasswordWindow>().RequestReset(words[1]);
                break;
            case "open-project": host.OpenProject(rest); break;
            case "assets": host.AssetManagerController.RebuildUI(); break;
            case "refresh": foreach (var provider in host.Plugins.OfType<IAssetsProvider>()) provider.Refresh(); break;
            case "library": host.ProductLibrary.Refresh(); break;
            case "download":
                // words[1] is a product index as printed by the library command, and words[2] goes
                // unchanged to that product's download factory. A bad index or a non-number throws
                // and is reported below.
                Process download = host.ProductLibrary.Products[int.Parse(words[1])].CreateDownloadProductProcess(words[2]);
                download.onFinished += status => Console.WriteLine("Download: " + status);
                download.Start();
                break;
            case "wizards":
                foreach (var wizard in host.Wizards) Console.WriteLine(wizard.WizardName + ": " + wizard.WizardDescription);
                break;
            case "wizard": host.RunWizard(rest, () => Console.WriteLine("[host] wizard ended")); break;
            case "select": host.Select(int.Parse(words[1])); break;
            default: Console.WriteLine("Commands: login, create-account, forgot-password, click, ui, open-project, assets, refresh, library, download, wizards, wizard, select, quit"); break;
        }
    }
    catch (Exception e)
    {
        // A failing command, including one with missing words, is reported and the loop carries on
        // to the next line.
        Console.WriteLine("Can't do that now: " + e.Message);
    }
    // Process.Pump is called after every line, failed ones included, before the listings below are
    // printed.
    Process.Pump();
    // The asset list is printed only after the commands that can change it.
    if (words[0] is "assets" or "refresh" or "open-project")
        foreach (var asset in host.AssetDatabase.Assets) Console.WriteLine($"Asset: {asset.MetaData.Name} ({asset.MetaData.AssetType}) {asset.Path}");
    if (words[0] == "library")
        for (int i = 0; i < host.ProductLibrary.Products.Count; i++)
        {
            var product = host.ProductLibrary.Products[i];
            // The index printed here is the one download takes as its first word. ServerTime uses
            // the universal sortable "u" format.
            Console.WriteLine($"{i}: {product.Name} ({product.AssetType}, {product.ServerTime:u}) {product.Description}");
        }
}
