using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AutoTypeKeys.Tests;

internal static class TestEnvironment
{
    /// <summary>Where LicenseClient sends activations during the tests; nothing listens unless a test starts a server.</summary>
    public static string ServerPrefix { get; private set; } = "";

    /// <summary>
    /// Runs before any test: the licence file and Mono's key store go to a fresh folder, never the
    /// real user's.
    /// </summary>
    [ModuleInitializer]
    internal static void Initialize()
    {
        var home = Path.Combine(Path.GetTempPath(), "AutoTypeKeys.Tests." + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(home);
        Environment.SetEnvironmentVariable("HOME", home);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(home, ".config"));

        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        ServerPrefix = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        probe.Stop();
        Environment.SetEnvironmentVariable("LICENSE_API_URL", ServerPrefix + "api/activate.php");
    }

    public static T Find<T>(Control parent, Func<T, bool> match) where T : Control =>
        parent.Controls.OfType<T>().Single(match);

    public static T Field<T>(object owner, string name) =>
        (T)owner.GetType().GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!.GetValue(owner)!;
}
