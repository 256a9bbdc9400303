/*
 * Runs a command-line sign-in demo against ZalbevanCloudClient. Both event handlers print the
 * outcome and set one shared signal. After Start, the main thread resets that signal, fires a
 * login or logout without awaiting it, and blocks until either handler reports.
 */
using System;
using System.Linq;
using System.Threading;
using Zalbevan.Cloud;

// Usage: Example [login LANGUAGE [name=value ...] | logout]; with no argument it only starts, so a
// cached user shows.
var eventRaised = new ManualResetEventSlim();
// With one argument, or an unknown one, nothing happens between Start and Stop.
var client = new ZalbevanCloudClient();
client.LoginStatusChanged += (sender, e) =>
{
    var user = e.UserData;
    Console.WriteLine(user == null ? "signed out" : $"signed in: {user.FirstName} {user.LastName} " +
        $"({user.DisplayName}), e-mail {user.EmailAddress}, account {user.AccountId}");
    // A null UserData reports a signed-out state, so a logout also releases the wait here.
    eventRaised.Set();
};
client.LoginFailed += (sender, e) =>
{
    Console.WriteLine($"login failed: {e.Error.Message}");
    eventRaised.Set();
};

client.Start();
// Clears any signal raised while Start announced a cached user, so the Wait below blocks until the
// login or logout itself reports.
eventRaised.Reset();
if (args.Length > 1 && args[0] == "login")
{
    // The task is not awaited; the handlers set the signal instead. Extra arguments go through
    // unchanged, for example "login_hint=x".
    client.LoginAsync(args[1], args.Skip(2).ToArray());
    eventRaised.Wait();
}
else if (args.Length > 0 && args[0] == "logout")
{
    client.LogoutAsync();
    eventRaised.Wait();
}

client.Stop();
