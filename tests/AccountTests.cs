/*
 * Tests of the account plug-in run on a host from StartHost: logging in, failing to log in,
 * logging in again on a later start, logging out, creating an account, asking for a password reset
 * and showing the start screen logos. Each test drives windows through their methods, or clicks
 * buttons by their text, inside Run. It then checks the printed popups and windows in the text
 * that Run returns, the tokens in CALRINORCommunicationSettings, the saved PlayerPrefs and backend
 * calls finished through Finish.
 */
using EllaRa.BackendCalls;
using Nuro.Processes;
using NuroWorldBuilderPlugins.AccountManagment;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

public class AccountTests : HostTests
{
    [Fact]
    public void LoginKeepsTheTokensForTheBackendCalls()
    {
        var host = StartHost();

        // A null here means no LoginWindow is left open after a start that logged in.
        Assert.Null(host.OpenWindow<LoginWindow>());
        Assert.Equal(1, CALRINORCommunicationSettings.UserId);
        // This backend call only passes with the tokens that the login kept, and the products are
        // compared in the order the call returns them.
        var items = Finish(new CALRINORPurchasedItemsProcess());
        Assert.Equal(new[] { Chair, Poster, Notes, Lamp }, items.OrderItems.Select(i => i.productGuid));
        var detail = Finish(new CALRINORProductDetailProcess(Chair));
        Assert.Equal("Chair", detail.ProductDetail.name.Single(n => n.language == "en").value);
        Assert.Equal(".bin", Path.GetExtension(detail.ProductDetail.files[0].virtualPath));
    }

    [Fact]
    public void WrongPasswordOrMissingTokenFails()
    {
        var host = StartHost(logIn: false);

        string output = Run(() => host.OpenWindow<LoginWindow>().Login(Email, "wrong"));
        Assert.Contains("[error popup] Login failed.", output);
        Assert.NotNull(host.OpenWindow<LoginWindow>());
        Assert.Null(CALRINORCommunicationSettings.AccessToken);
        // With no access token, the purchased-items call must fail.
        var items = Finish(new CALRINORPurchasedItemsProcess());
        Assert.Equal(Process.ProcessStatus.Failed, items.Status);
        // The converted data must be an empty collection, not null, since Assert.Empty fails on
        // null.
        Assert.Empty(items.ResultConvertedData);
    }

    [Fact]
    public void NextStartLogsInWithTheSavedCredentials()
    {
        // The first start logs in and saves the credentials; clearing the tokens afterwards makes
        // sure that any access token seen after the second start comes from the auto login.
        StartHost();
        CALRINORCommunicationSettings.SetAccessAndRefreshTokens(null, null);

        // A fresh host stands for the next start of the program.
        var host = new WorldBuilder.Host();
        string output = Run(() => host.Load("EllaRa", "CALRINORWizardDemo"));

        Assert.Contains("[window] Auto Login", output);
        Assert.NotNull(CALRINORCommunicationSettings.AccessToken);
        Assert.Null(host.OpenWindow<LoginWindow>());
        Assert.Equal(Email, PlayerPrefs.GetString("CALRINOR_USER_NAME"));
        Assert.Equal(Password, PlayerPrefs.GetString("CALRINOR_PASSWORD"));
    }

    [Fact]
    public void LogoutEndsTheTokenAndShowsTheLoginWindow()
    {
        var host = StartHost();

        Run(() => host.Click("Logout"));

        // The Unity stub's GetString gives "" for a missing key, so this checks that the saved
        // user name was removed.
        Assert.Equal("", PlayerPrefs.GetString("CALRINOR_USER_NAME"));
        Assert.NotNull(host.OpenWindow<LoginWindow>());
        Assert.Equal(Process.ProcessStatus.Failed, Finish(new CALRINORPurchasedItemsProcess()).Status);
    }

    [Fact]
    public void CreatedAccountCanLogInAndItsEmailIsThenTaken()
    {
        var host = StartHost(logIn: false);
        // A new GUID gives an email that is unused at the start of each run, so only this test's
        // first creation can make the second one fail.
        string email = Guid.NewGuid() + "@example.com";

        Run(() => host.Click("Create account"));
        Run(() => host.OpenWindow<CreateAccountWindow>().CreateAccount("Ada", "Lovelace", email, "secret"));
        Assert.Null(host.OpenWindow<CreateAccountWindow>());
        // A successful creation closed the window, so it is opened again with the same button
        // before the second try.
        Run(() => host.Click("Create account"));
        string output = Run(() => host.OpenWindow<CreateAccountWindow>().CreateAccount("Ada", "Lovelace", email, "other"));
        Assert.Contains("[error popup] Failed to create the account.", output);

        Assert.Contains("Logged in as: " + email, Run(() => host.OpenWindow<LoginWindow>().Login(email, "secret")));
    }

    [Fact]
    public void PasswordResetIsAcceptedForKnownEmailsOnly()
    {
        var host = StartHost(logIn: false);

        Run(() => host.Click("Forgot password"));
        string output = Run(() => host.OpenWindow<ResetPasswordWindow>().RequestReset("nobody@example.com"));
        Assert.Contains("[error popup] Failed to request a password reset.", output);
        output = Run(() => host.OpenWindow<ResetPasswordWindow>().RequestReset(Email));
        Assert.DoesNotContain("[error popup]", output);
        // An accepted request closes the reset window.
        Assert.Null(host.OpenWindow<ResetPasswordWindow>());
    }

    [Fact]
    public void StartScreenShowsTheLogos()
    {
        var host = StartHost(logIn: false);

        VisualElement funded = host.StartUIRoot.Children.Single(e => e.name == "Funded_By_EU");
        // One tuple compares width, height, top, left and position together: 413 by 92, placed
        // absolutely at (0,0).
        Assert.Equal((413f, 92f, 0f, 0f, Position.Absolute), (funded.style.width, funded.style.height, funded.style.top, funded.style.left, funded.style.position));
        // CreateContainer gives an Image container a StyleBackground with a null texture, so only
        // an image that was actually loaded passes here.
        Assert.NotNull(funded.style.backgroundImage.texture);
        // Descendants searches the whole tree of the window, not only its direct children.
        VisualElement logo = host.OpenWindow<LoginWindow>().Window.Descendants().Single(e => e.name == "Logo");
        Assert.NotNull(logo.style.backgroundImage.texture);
    }
}
