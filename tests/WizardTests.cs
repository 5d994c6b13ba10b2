/*
 * Drives the wizard through the host and checks its tables, its error popups and its cancel
 * callback.
 */
using WorldBuilder.UI;
using Xunit;

public class WizardTests : HostTests
{
    /// <summary>
    /// Tables come in tree order: the first lists purchases and the second the files of the
    /// selected purchase.
    /// </summary>
    private static UITable[] Tables(WorldBuilder.Host host) => host.WizardRoot.Descendants().OfType<UITable>().ToArray();

    [Fact]
    public void WizardListsThePurchasesAndTheFilesOfTheSelectedOne()
    {
        var host = StartHost();
        int cancels = 0;
        Assert.Contains(host.Wizards, w => w.WizardName == "CALRINOR_WizardDemo" && w.WizardDescription == "This is a Wizard Demo Plugin for CALRINOR.");

        Run(() => host.RunWizard("CALRINOR_WizardDemo", () => cancels++));
        Assert.Equal(4, Tables(host)[0].Children.Count);
        Run(() => host.Select(1));
        // Each file row reads as name, type and file id.
        Assert.Equal(new[] { "- poster.png | 3 | de97ffe8-8ded-4006-896e-5b7dbf3df0ee", "- poster_thumb.png | 3 | 6e20b16a-18ac-4061-ba1b-e2ee0ca5722e" },
            Tables(host)[1].Children.Select(r => r.ToString()));
        Run(() => host.Click("Close"));

        Assert.Empty(host.WizardRoot.Children);
        // Closing the wizard calls the cancel callback exactly once.
        Assert.Equal(1, cancels);
    }

    [Fact]
    public void WizardShowsErrorsForSeveralRowsAndWithoutLogin()
    {
        var host = StartHost();
        Run(() => host.RunWizard("CALRINOR_WizardDemo", null));
        Run(() => host.Select(0));

        // Selecting the last of the four rows prints an error popup, and the file table keeps a
        // single row.
        Assert.Contains("[error popup] Failed to display product files.", Run(() => host.Select(3)));
        Assert.Single(Tables(host)[1].Children);
        Run(() => host.Click("Close"));

        // A host with no login cannot load the products, so the wizard shows an error when it
        // starts.
        host = StartHost(logIn: false);
        Assert.Contains("[error popup] Failed to access products.", Run(() => host.RunWizard("CALRINOR_WizardDemo", null)));
    }
}
