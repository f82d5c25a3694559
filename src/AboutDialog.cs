/*
 * Builds a fixed-size about window: the constructor sets the window properties and the shared
 * font, then BuildUI places every control at absolute pixel positions. The icon comes from an
 * embedded resource and is skipped when that resource is missing. A link label opens a web page
 * through the shell, and a copy button puts the contact address on the clipboard and shows a
 * confirmation for two seconds. A close button ends the dialog with an OK result.
 */
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;

namespace AutoTypeKeys;

internal sealed class AboutDialog : Form
{
    public AboutDialog()
    {
        Text            = "AutoTypeKeysについて";
        // The height has to contain the lowest control, the close button at y 182 with height 30,
        // which ends at 212 and leaves a 10 pixel margin.
        ClientSize      = new Size(380, 222);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox     = false;
        MinimizeBox     = false;
        StartPosition   = FormStartPosition.CenterParent;
        // The font is set before BuildUI, so labels that do not set their own font inherit this
        // one.
        Font            = new Font("Yu Gothic UI", 10f);
        BuildUI();
    }

    private void BuildUI()
    {
        // アイコン（埋め込み ico から PictureBox で表示）
        using Stream? icoStream = GetType().Assembly
            .GetManifestResourceStream("AutoTypeKeys.Resources.app_icon.ico");
        // A null stream means the resource name did not resolve. The dialog then shows without a
        // picture, and the labels keep their fixed positions to the right of the empty space.
        if (icoStream is not null)
        {
            var pb = new PictureBox
            {
                Location = new Point(15, 18),
                Size     = new Size(64, 64),
                SizeMode = PictureBoxSizeMode.StretchImage,
            };
            // The Icon picks the image in the .ico file closest to 64x64 and is disposed at the
            // end of the block. ToBitmap makes a separate bitmap, so the PictureBox keeps a usable
            // image.
            using var ico = new Icon(icoStream, 64, 64);
            pb.Image = ico.ToBitmap();
            Controls.Add(pb);
        }

        // ソフト名
        Controls.Add(new Label
        {
            Text      = "AutoTypeKeys",
            Location  = new Point(92, 18),
            Size      = new Size(270, 28),
            Font      = new Font("Yu Gothic UI", 13f, FontStyle.Bold),
            ForeColor = SystemColors.ControlText,
        });

        Controls.Add(new Label
        {
            Text     = "バージョン 1.2.6",
            Location = new Point(94, 50),
            Size     = new Size(270, 22),
        });
        Controls.Add(new Label
        {
            Text     = "Copyright © 2026 SELROTRO（cydemex）",
            Location = new Point(94, 74),
            Size     = new Size(270, 22),
        });

        // 区切り線
        Controls.Add(new Label
        {
            BorderStyle = BorderStyle.Fixed3D,
            Location    = new Point(15, 108),
            Size        = new Size(350, 2),
        });

        // リンク行
        var lnk = new LinkLabel
        {
            Text      = "使い方等はコチラ",
            LinkArea  = new LinkArea(5, 3),
            Location  = new Point(15, 118),
            Size      = new Size(350, 22),
            TextAlign = System.Drawing.ContentAlignment.MiddleLeft,
        };
        // Only the link area raises this event, and LinkArea(5, 3) marks the last three characters
        // of the text. UseShellExecute is needed so the URL opens in the default browser and is
        // not started as an executable.
        lnk.LinkClicked += (_, _) => Process.Start(
            new ProcessStartInfo("https://selrotro.jp/AutoTypeKeys.php") { UseShellExecute = true });
        Controls.Add(lnk);

        // コピーボタン付きメール行
        Controls.Add(new Label
        {
            Text      = "お問い合わせ先:",
            Location  = new Point(15, 148),
            Size      = new Size(110, 22),
            TextAlign = System.Drawing.ContentAlignment.MiddleLeft,
        });
        Controls.Add(new Label
        {
            Text      = "support@selrotro.jp",
            Location  = new Point(128, 148),
            Size      = new Size(155, 22),
            TextAlign = System.Drawing.ContentAlignment.MiddleLeft,
        });

        var btnCopyMail = new Button { Text = "コピー", Location = new Point(288, 146), Size = new Size(77, 26) };
        // Each click creates a new timer. If the button is clicked twice within two seconds, the
        // first timer to fire restores the label.
        btnCopyMail.Click += (_, _) =>
        {
            Clipboard.SetText("support@selrotro.jp");
            btnCopyMail.Text = "コピー済み ✓";
            var t = new Timer { Interval = 2000 };
            // Stopping and disposing inside the first Tick makes the timer fire once. The Windows
            // Forms timer ticks on the UI thread, so the button can be changed directly.
            t.Tick += (_, _) => { btnCopyMail.Text = "コピー"; t.Stop(); t.Dispose(); };
            t.Start();
        };
        Controls.Add(btnCopyMail);

        // 閉じるボタン
        var btnClose = new Button
        {
            Text         = "閉じる",
            Location     = new Point(280, 182),
            Size         = new Size(85, 30),
            DialogResult = DialogResult.OK,
        };
        btnClose.Click += (_, _) => Close();
        Controls.Add(btnClose);
        // Making the close button the AcceptButton lets Enter close the dialog. Its DialogResult
        // of OK is what a ShowDialog caller receives.
        AcceptButton = btnClose;
    }
}
