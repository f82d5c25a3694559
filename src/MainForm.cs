/*
 * Builds the main window, whose menu opens the licence and version dialogs modally with this form
 * as owner, and whose title shows Pro or free from the licence state read at construction and
 * again when the licence dialog reports a successful activation.
 */
using System.Drawing;
using System.Windows.Forms;

namespace AutoTypeKeys;

/// <summary>
/// メインウィンドウ。タイトルにライセンス状態を表示し、メニューからライセンス認証とバージョン情報を開く。
/// </summary>
internal sealed class MainForm : Form
{
    public MainForm()
    {
        ClientSize    = new Size(450, 250);
        StartPosition = FormStartPosition.CenterScreen;
        Font          = new Font("Yu Gothic UI", 10f);

        var menu = new MenuStrip();
        menu.Items.Add("ライセンス認証", null, (_, _) =>
        {
            // A modal dialog is not disposed when it closes, so the using declaration disposes it
            // as soon as ShowDialog returns.
            using var dlg = new LicenseDialog();
            dlg.ShowDialog(this);
        });
        menu.Items.Add("バージョン情報", null, (_, _) =>
        {
            using var dlg = new AboutDialog();
            dlg.ShowDialog(this);
        });
        Controls.Add(menu);
        MainMenuStrip = menu;
        UpdateTitle();
    }

    /// <summary>LicenseDialog が認証成功時に呼ぶ。</summary>
    public void OnLicenseActivated() => UpdateTitle();

    private void UpdateTitle()
    {
        Text = LicenseManager.IsProLicensed ? "AutoTypeKeys - Pro版" : "AutoTypeKeys - 無料版";
    }
}
