/*
 * Supplies, for .NET Framework 4.8, the startup call and two members that newer .NET offers: a
 * placeholder hint for text boxes and PEM import for RSA. Both are C# extension blocks, so shared
 * code can write box.PlaceholderText = ... and rsa.ImportFromPem(pem) unchanged, as if they were
 * built in.
 */
using System.Drawing;
using System.IO;
using System.Security.Cryptography;
using System.Windows.Forms;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;

namespace AutoTypeKeys;

/// <summary>
/// .NET 8 で生成される ApplicationConfiguration の net48 版。
/// </summary>
internal static class ApplicationConfiguration
{
    public static void Initialize()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
    }
}

/// <summary>
/// .NET Framework 4.8 にない .NET 8 のメンバーを、呼び出し側を変えずに補う。
/// </summary>
internal static class NetFrameworkCompat
{
    extension(TextBox box)
    {
        /// <summary>
        /// 空の間だけ灰色のヒントを箱の中に表示する。ヒントは Text には入らない。
        /// </summary>
        public string PlaceholderText
        {
            set
            {
                var hint = new Label
                {
                    Text      = value,
                    ForeColor = SystemColors.GrayText,
                    BackColor = box.BackColor,
                    AutoSize  = true,
                    Location  = new Point(1, 1),
                    Cursor    = Cursors.IBeam,
                    Visible   = box.TextLength == 0,
                };
                // A click on the label lands on the label rather than the box, so it is forwarded
                // to give the box focus.
                hint.Click       += (_, _) => box.Focus();
                // Visibility is recomputed on every text change, so the hint reappears whenever
                // the box is emptied again.
                box.TextChanged  += (_, _) => hint.Visible = box.TextLength == 0;
                box.Controls.Add(hint);
            }
        }
    }

    extension(RSA rsa)
    {
        /// <summary>SubjectPublicKeyInfo 形式の公開鍵 PEM を読み込む。</summary>
        public void ImportFromPem(string pem)
        {
            // The cast requires the PEM to hold an RSA public key; any other object read from it
            // makes the cast throw.
            var key = (RsaKeyParameters)new PemReader(new StringReader(pem)).ReadObject();
            rsa.ImportParameters(DotNetUtilities.ToRSAParameters(key));
        }
    }
}
