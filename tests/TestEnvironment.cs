using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AutoTypeKeys.Tests;

internal static class TestEnvironment
{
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
    }

    /// <summary>Awaited continuations of the forms' async handlers come back to this thread.</summary>
    public static void UseFormsContext() =>
        SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());

    public static T Find<T>(Control parent, Func<T, bool> match) where T : Control =>
        parent.Controls.OfType<T>().Single(match);

    public static T Field<T>(object owner, string name) =>
        (T)owner.GetType().GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!.GetValue(owner)!;
}
