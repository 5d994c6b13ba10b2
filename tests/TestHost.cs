/*
 * Runs the backend once for every test class in the "backend" collection and tells the plug-ins
 * its address through an environment variable. Parallel test runs are turned off because the tests
 * share the console, PlayerPrefs, the stored tokens and this listener. HostTests gives each test a
 * freshly loaded host, logged in unless asked otherwise. Its Run helper captures console output
 * while the queued processes are pumped, and Finish and NewFolder build on it.
 */
using System.Net;
using System.Net.Sockets;
using EllaRa.BackendCalls;
using Nuro.Processes;
using NuroWorldBuilderPlugins.AccountManagment;
using UnityEngine;
using WorldBuilder;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the backend replacement once, on a free loopback port, and points the plug-ins at it.</summary>
public class BackendFixture : IDisposable
{
    private readonly HttpListener m_Listener;

    public BackendFixture()
    {
        // Port 0 lets the operating system choose a free port; the probe is stopped so the HTTP
        // listener can bind that port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        string url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        probe.Stop();
        m_Listener = Backend.Start(url);
        Environment.SetEnvironmentVariable("CALRINOR_BACKEND_URL", url);
    }

    public void Dispose() => m_Listener.Stop();
}

[CollectionDefinition("backend")]
public class BackendCollection : ICollectionFixture<BackendFixture> { }

/// <summary>The host as the example starts it, with no saved login and no token.</summary>
[Collection("backend")]
public abstract class HostTests
{
    protected const string Email = "demo@example.com";
    protected const string Password = "demo1234";
    /// <summary>
    /// Product ids as strings, matching the backend's data and compared with the tests' results.
    /// </summary>
    protected const string Chair = "7be58b7b-0972-4fec-9096-e0dab2e3d32f";
    protected const string Poster = "942d4006-44bf-4cc0-9fd4-e8ce8c3029c7";
    protected const string Notes = "64404729-aae5-40e9-8a05-a95ce917b671";
    protected const string Lamp = "38cba4d4-b04a-4234-b4f2-466a20632dcb";

    protected static Host StartHost(bool logIn = true)
    {
        // Clearing saved preferences and tokens keeps a login from an earlier test from carrying
        // over.
        PlayerPrefs.DeleteAll();
        CALRINORCommunicationSettings.SetAccessAndRefreshTokens(null, null);
        var host = new Host();
        host.Load("EllaRa", "CALRINORWizardDemo");
        if (logIn)
            Run(() => host.OpenWindow<LoginWindow>().Login(Email, Password));
        return host;
    }

    /// <summary>Does the action, pumps the processes and returns what was printed.</summary>
    protected static string Run(Action action)
    {
        TextWriter console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try
        {
            action();
            // Pumping after the action lets the processes it started run before the output is
            // read.
            Process.Pump();
        }
        finally
        {
            // Restoring the console in finally keeps later tests printing normally even if the
            // action throws.
            Console.SetOut(console);
        }
        return output.ToString();
    }

    protected static T Finish<T>(T process) where T : Process
    {
        Run(process.Start);
        return process;
    }

    /// <summary>
    /// Each call creates a new, uniquely named temporary folder.
    /// </summary>
    protected static string NewFolder() => Directory.CreateTempSubdirectory("wb-test").FullName;
}
