/*
 * Checks the windows without any server: the main window's free title and the licence dialog's
 * owner, the About dialog's copy button, and the licence dialog's machine ID with its clipboard
 * text.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xunit;
using static AutoTypeKeys.Tests.TestEnvironment;

namespace AutoTypeKeys.Tests;

public class FormTests
{
    [Fact]
    public void MainWindowShowsFreeStateAndOpensLicenseDialogAsOwner()
    {
        using var main = new MainForm();
        main.Show();
        Assert.Contains("無料版", main.Text);

        Form? owner = null;
        // PerformClick blocks inside ShowDialog, so a Windows Forms timer, whose ticks run on the
        // modal message loop, finds the opened dialog, records its owner and closes it so the
        // click can return.
        var timer = new Timer { Interval = 100 };
        timer.Tick += (_, _) =>
        {
            if (Application.OpenForms.OfType<LicenseDialog>().FirstOrDefault() is not { } dlg) return;
            timer.Stop();
            owner = dlg.Owner;
            dlg.Close();
        };
        timer.Start();
        main.MainMenuStrip!.Items[0].PerformClick();
        timer.Dispose();

        Assert.Same(main, owner);
    }

    [Fact]
    public void AboutCopyPutsSupportAddressOnClipboard()
    {
        using var about = new AboutDialog();
        about.Show();
        var copy = Find<Button>(about, b => b.Text == "コピー");

        copy.PerformClick();

        Assert.Equal("support@selrotro.jp", Clipboard.GetText());
        Assert.Equal("コピー済み ✓", copy.Text);
    }

    [Fact]
    public void LicenseDialogShowsStableMachineIdAndCopiesIt()
    {
        using var dlg = new LicenseDialog();
        dlg.Show();
        var id = Find<TextBox>(dlg, t => t.Text == MachineIdProvider.GetMachineId()).Text;
        using var second = new LicenseDialog();

        Assert.Matches(new Regex("^[0-9A-F]{4}(-[0-9A-F]{4}){3}$"), id);
        // A second dialog that is never shown must hold the same ID in its private field, so the
        // ID stays the same across instances.
        Assert.Equal(id, Field<string>(second, "_machineId"));

        Find<Button>(dlg, b => b.Text == "コピー").PerformClick();
        Assert.Equal($"Machine ID:{id}\nPC名:{Environment.MachineName}", Clipboard.GetText());
    }
}
