/*
 * Tests the client end to end: each test signs in through fresh clients and checks the events and
 * cached user. NextEvent turns the first event a client raises into a return value, and Login and
 * SignIn build on it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xunit;
using Zalbevan.Cloud;

// Runs against the stand-ins that stubs/run starts. The tests share the token cache, so they stay in
// one class, which xunit runs one test at a time.
public class ZalbevanCloudClientTests
{
    /// <summary>
    /// Subscribes before running the action, so an event raised synchronously is not missed.
    /// TrySetResult keeps only the first event. The test fails if none arrives within 60 seconds.
    /// </summary>
    private static EventArgs NextEvent(ZalbevanCloudClient client, Action action)
    {
        var raised = new TaskCompletionSource<EventArgs>();
        client.LoginStatusChanged += (sender, e) => raised.TrySetResult(e);
        client.LoginFailed += (sender, e) => raised.TrySetResult(e);
        action();
        Assert.True(raised.Task.Wait(TimeSpan.FromSeconds(60)));
        return raised.Task.Result;
    }

    private static EventArgs Login(string login)
    {
        var client = new ZalbevanCloudClient();
        client.Start();
        // The hint reaches MSAL as an extra login_hint query parameter.
        return NextEvent(client, () => client.LoginAsync("en", "login_hint=" + login));
    }

    private static ZalbevanUserData SignIn(string login)
    {
        // Fails the test if the login reported a failure instead.
        return Assert.IsType<ZalbevanLoginStatusChangedEventArgs>(Login(login)).UserData;
    }

    [Fact]
    public void SignInGivesEachUserTheirOwnClaims()
    {
        var ada = SignIn("ada");
        Assert.Equal(("Ada", "Lovelace", "Ada Lovelace", "ada@zalbevan.example", "ada-0001"),
            (ada.FirstName, ada.LastName, ada.DisplayName, ada.EmailAddress, ada.AccountId));
        Assert.NotEmpty(ada.AccessToken);
        var zoe = SignIn("zoe");
        Assert.Equal(("Zoë", "Ørsted", "zoe-0002"), (zoe.FirstName, zoe.LastName, zoe.AccountId));
        var kim = SignIn("kim");
        // Claims the user lacks come back null, not empty.
        Assert.Equal((null, null, "Kim", null), (kim.FirstName, kim.LastName, kim.DisplayName, kim.EmailAddress));
    }

    [Fact]
    public void RefusedSignInRaisesLoginFailed()
    {
        // The refusal message names the login that was refused.
        Assert.Contains("nobody", Assert.IsType<ZalbevanLoginFailedEventArgs>(Login("nobody")).Error.Message);
    }

    [Fact]
    public void StartAnnouncesTheCachedUser()
    {
        // Leaves an account in the shared cache file for the new client below to find.
        SignIn("ada");
        var client = new ZalbevanCloudClient();
        // Start itself is the action, so the handlers are attached before it announces.
        var announced = Assert.IsType<ZalbevanLoginStatusChangedEventArgs>(NextEvent(client, client.Start)).UserData;
        Assert.True(client.TryGetUserDataFromCache(out var cached));
        Assert.NotNull(announced.AccountId);
        Assert.Equal(announced.AccountId, cached.AccountId);
    }

    [Fact]
    public void SignOutRaisesNoUserAndTheCacheThenMisses()
    {
        SignIn("ada");
        var client = new ZalbevanCloudClient();
        client.Start();
        Assert.Null(Assert.IsType<ZalbevanLoginStatusChangedEventArgs>(NextEvent(client, client.LogoutAsync)).UserData);
        // The out value is null whenever the cache misses.
        Assert.False(client.TryGetUserDataFromCache(out var cached));
        Assert.Null(cached);
    }

    [Fact]
    public void StartThatCannotCreateTheApplicationFailsOnceAndFindsNoCachedUser()
    {
        SignIn("ada");
        var settings = Path.Combine(AppContext.BaseDirectory, "msalsettings.json");
        // Without the settings file, creating the application fails during Start. The finally
        // block restores the file for the other tests.
        File.Move(settings, settings + ".away");
        try
        {
            var client = new ZalbevanCloudClient();
            var raised = new List<EventArgs>();
            client.LoginStatusChanged += (sender, e) => raised.Add(e);
            client.LoginFailed += (sender, e) => raised.Add(e);
            client.Start();
            // Exactly one event, the failure, is raised, even though the cache file still holds an
            // account.
            Assert.IsType<ZalbevanLoginFailedEventArgs>(Assert.Single(raised));
        }
        finally
        {
            File.Move(settings + ".away", settings);
        }
    }
}
