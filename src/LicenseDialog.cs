/*
 * Shows the license state and this machine's ID and PC name, and activates a license key. The
 * constructor computes the machine ID once, builds the controls, and then fills the status from
 * LicenseManager. Activation trims the key, sends it with the machine ID and PC name through
 * LicenseClient, and passes the returned signature to LicenseManager.SaveLicense. Pro is enabled
 * only when SaveLicense returns true. On success the status is refreshed and an owning MainForm is
 * notified. Each failure path re-enables the activate button and shows the reason in red.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;

namespace AutoTypeKeys;

internal sealed class LicenseDialog : Form
{
    /// <summary>
    /// One value is shown, copied and sent to the server, so all three always match.
    /// </summary>
    private readonly string _machineId;

    // ライセンス状態
    private readonly Label  _lblStatus      = new();
    // Machine ID
    private readonly TextBox _txtMachineId  = new();
    // ライセンスキー入力
    private readonly TextBox _txtLicenseKey = new();
    // 認証ボタン
    private readonly Button  _btnActivate   = new();
    // コピーボタン
    private readonly Button  _btnCopy       = new();
    // 結果表示
    private readonly Label   _lblActivateResult = new();

    public LicenseDialog()
    {
        // This has to run before BuildUI, which writes the ID into the read-only text box.
        _machineId      = MachineIdProvider.GetMachineId();
        Text            = "ライセンス認証";
        ClientSize      = new Size(450, 318);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox     = false;
        MinimizeBox     = false;
        StartPosition   = FormStartPosition.CenterParent;
        Font            = new Font("Yu Gothic UI", 11f);
        BuildUI();
        // The first access to LicenseManager runs its static constructor, which loads any saved
        // license before the state is read.
        UpdateStatus();
        // フォーカスをライセンスキー欄に当てない
        Shown += (_, _) => ActiveControl = null;
    }

    private void BuildUI()
    {
        // --- ライセンス状態 ---
        Controls.Add(new Label
        {
            Text     = "ライセンス状態:",
            Location = new Point(15, 15),
            Size     = new Size(110, 20),
        });
        _lblStatus.Location = new Point(130, 15);
        _lblStatus.Size     = new Size(290, 20);
        _lblStatus.Font     = new Font("Yu Gothic UI", 10f, FontStyle.Bold);
        Controls.Add(_lblStatus);

        // 区切り線 1
        Controls.Add(new Label
        {
            BorderStyle = BorderStyle.Fixed3D,
            Location    = new Point(15, 42),
            Size        = new Size(410, 2),
        });

        // --- Machine ID(16桁+PC名) ---
        Controls.Add(new Label
        {
            Text     = "Machine ID:",
            Location = new Point(15, 77),
            Size     = new Size(95, 20),
        });
        _txtMachineId.Location  = new Point(115, 74);
        _txtMachineId.Size      = new Size(205, 28);
        _txtMachineId.ReadOnly  = true;
        // A read-only text box is used so the user can still select and copy part of the ID.
        _txtMachineId.Text      = _machineId;
        _txtMachineId.BackColor = SystemColors.Control;
        Controls.Add(_txtMachineId);

        Controls.Add(new Label
        {
            Text     = "PC名:",
            Location = new Point(15, 107),
            Size     = new Size(45, 20),
            TextAlign = System.Drawing.ContentAlignment.MiddleLeft,
        });
        var txtMachineName = new TextBox
        {
            Location  = new Point(115, 105),
            Size      = new Size(205, 28),
            ReadOnly  = true,
            Text      = Environment.MachineName,
            BackColor = SystemColors.Control,
        };
        Controls.Add(txtMachineName);

        _btnCopy.Text     = "コピー";
        _btnCopy.Location = new Point(328, 74);
        // The height of 59 makes the button span both rows, from the ID box at y 74 to the bottom
        // of the PC name box at 105 + 28 = 133.
        _btnCopy.Size     = new Size(97, 59);
        _btnCopy.Click   += OnCopyClick;
        Controls.Add(_btnCopy);

        // 区切り線 2
        Controls.Add(new Label
        {
            BorderStyle = BorderStyle.Fixed3D,
            Location    = new Point(15, 146),
            Size        = new Size(410, 2),
        });

        // --- ライセンスキー入力 ---
        Controls.Add(new Label
        {
            Text     = "ライセンスキー:",
            Location = new Point(15, 154),
            Size     = new Size(115, 22),
        });
        _txtLicenseKey.Location      = new Point(15, 178);
        _txtLicenseKey.Size          = new Size(305, 28);
        // The placeholder is only a hint. The key is not checked against this format before it is
        // sent.
        _txtLicenseKey.PlaceholderText = "XXXX-XXXX-XXXX-XXXX";
        Controls.Add(_txtLicenseKey);

        _btnActivate.Text     = "認証する";
        _btnActivate.Location = new Point(328, 178);
        _btnActivate.Size     = new Size(97, 28);
        _btnActivate.Click   += OnActivateClick;
        Controls.Add(_btnActivate);

        // 結果ラベル
        _lblActivateResult.Location = new Point(15, 214);
        _lblActivateResult.Size     = new Size(410, 36);
        // Dark red is the starting colour. Each outcome sets its own colour before it sets the
        // text.
        _lblActivateResult.ForeColor = System.Drawing.Color.DarkRed;
        Controls.Add(_lblActivateResult);

        // 区切り線 3
        Controls.Add(new Label
        {
            BorderStyle = BorderStyle.Fixed3D,
            Location    = new Point(15, 258),
            Size        = new Size(410, 2),
        });

        // Pro版 購入ボタン
        var btnBuy = new Button
        {
            Text     = "Pro版ライセンスを購入する →",
            Location = new Point(15, 270),
            Size     = new Size(230, 30),
            FlatStyle = FlatStyle.Flat,
            ForeColor = System.Drawing.Color.RoyalBlue,
            Cursor   = Cursors.Hand,
        };
        btnBuy.FlatAppearance.BorderColor = System.Drawing.Color.RoyalBlue;
        // Opens the purchase page in the default browser through the shell, the same way the about
        // dialog opens its link.
        btnBuy.Click += (_, _) => Process.Start(
            new ProcessStartInfo("https://buy.stripe.com/PAYMENT_LINK_ID") { UseShellExecute = true });
        Controls.Add(btnBuy);

        // 閉じるボタン
        var btnClose = new Button
        {
            Text     = "閉じる",
            Location = new Point(340, 270),
            Size     = new Size(85, 30),
        };
        btnClose.Click += (_, _) => Close();
        Controls.Add(btnClose);
    }

    private void UpdateStatus()
    {
        // This runs at construction and again after a successful activation. In the Pro state the
        // saved key is shown and the activate button is disabled. The free branch does not
        // re-enable the button.
        if (LicenseManager.IsProLicensed)
        {
            _lblStatus.Text      = "Pro版（認証済み）✓";
            _lblStatus.ForeColor = System.Drawing.Color.DarkGreen;
            if (LicenseManager.ActiveLicenseKey != null)
                _txtLicenseKey.Text = LicenseManager.ActiveLicenseKey;
            _btnActivate.Enabled = false;
        }
        else
        {
            _lblStatus.Text      = "無料版";
            _lblStatus.ForeColor = System.Drawing.Color.DarkOrange;
        }
    }

    private void OnCopyClick(object? sender, EventArgs e)
    {
        // The clipboard text has two lines, Machine ID: followed by the ID, then PC名: followed by
        // the computer name, so the user can paste both at once.
        Clipboard.SetText($"Machine ID:{_machineId}\nPC名:{Environment.MachineName}");
        _btnCopy.Text = "コピー済み ✓";
        var t = new Timer { Interval = 2000 };
        // Disposing in the first Tick makes each timer fire once. The button then returns to its
        // normal text after two seconds.
        t.Tick += (_, _) => { _btnCopy.Text = "コピー"; t.Stop(); t.Dispose(); };
        t.Start();
    }

    /// <summary>
    /// An async void handler is allowed here because it is an event handler. The await resumes on
    /// the UI thread, so controls can be updated after the network call. Exceptions are handled
    /// inside the try block.
    /// </summary>
    private async void OnActivateClick(object? sender, EventArgs e)
    {
        // Trimming means a key made only of spaces becomes empty and is rejected before any
        // request is made.
        var key = _txtLicenseKey.Text.Trim();
        if (string.IsNullOrEmpty(key))
        {
            _lblActivateResult.Text      = "ライセンスキーを入力してください。";
            _lblActivateResult.ForeColor = System.Drawing.Color.DarkRed;
            return;
        }

        // Disabling the button stops a second request from starting while the first one is still
        // running.
        _btnActivate.Enabled   = false;
        _btnActivate.Text      = "認証中...";
        _lblActivateResult.ForeColor = System.Drawing.Color.DarkBlue;
        _lblActivateResult.Text      = "サーバーに接続中...";

        try
        {
            // The device name sent is Environment.MachineName, the same value shown in the PC name
            // box.
            var result = await LicenseClient.ActivateAsync(key, _machineId, Environment.MachineName);

            // Success from the server is not enough on its own. SaveLicense must also verify the
            // signature before anything is stored.
            if (result.Success)
            {
                // 署名を検証して検証済みの場合のみ Pro 有効化（サーバーの言うことを盲信しない）
                if (!LicenseManager.SaveLicense(key, _machineId, result.Signature))
                {
                    _lblActivateResult.ForeColor = System.Drawing.Color.DarkRed;
                    _lblActivateResult.Text      = "署名の検証に失敗しました。サーバーの応答が不正です。";
                    _btnActivate.Text      = "認証する";
                    _btnActivate.Enabled   = true;
                    return;
                }
                _lblActivateResult.ForeColor = System.Drawing.Color.DarkGreen;
                _lblActivateResult.Text      = "認証に成功しました！Pro版として有効化されました。";
                // UpdateStatus switches the status to Pro and disables the button. The owner is
                // notified only when the dialog was shown with a MainForm as its owner.
                UpdateStatus();
                // メインフォームのタイトルを更新
                if (Owner is MainForm mf)
                    mf.OnLicenseActivated();
            }
            else
            {
                _lblActivateResult.ForeColor = System.Drawing.Color.DarkRed;
                _lblActivateResult.Text      = result.Message;
                _btnActivate.Text    = "認証する";
                _btnActivate.Enabled = true;
            }
        }
        catch (Exception ex)
        {
            // This catch also covers timeouts, non-success HTTP statuses, JSON errors and any
            // exception from SaveLicense writing the file. All of them are shown with the same
            // communication-error prefix.
            _lblActivateResult.ForeColor = System.Drawing.Color.DarkRed;
            _lblActivateResult.Text      = $"通信エラー: {ex.Message}";
            _btnActivate.Text    = "認証する";
            _btnActivate.Enabled = true;
        }
    }
}
