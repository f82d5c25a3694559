/*
 * Drives the licence dialog's activation through its private controls against a local HTTP
 * listener. The tests check the result text, the button state and the request count, and they
 * check that nothing is licensed or saved after a bad answer. Each test starts a Server on
 * ServerPrefix that gives one status and JSON body to every request. Activate then shows a dialog,
 * enters a key, clicks the button and pumps Windows messages until the button leaves its busy
 * text. Tests run one at a time, so only one server holds the port.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;
using static AutoTypeKeys.Tests.TestEnvironment;

namespace AutoTypeKeys.Tests;

public class ActivationTests
{
    /// <summary>Plays the activation server on LICENSE_API_URL: one fixed answer to every request.</summary>
    private sealed class Server : IDisposable
    {
        private readonly HttpListener _listener = new();
        /// <summary>
        /// The listener task increments this with Interlocked and the test thread reads it
        /// afterwards; a count of zero shows the dialog never sent a request.
        /// </summary>
        public int Requests;

        public Server(int status, string json)
        {
            _listener.Prefixes.Add(ServerPrefix);
            _listener.Start();
            // The answer loop runs on the thread pool, so the constructor returns at once and the
            // test thread stays free to pump messages for the dialog.
            Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    var ctx = await _listener.GetContextAsync();
                    Interlocked.Increment(ref Requests);
                    // The request body is read to its end and discarded before the fixed answer is
                    // written.
                    new StreamReader(ctx.Request.InputStream).ReadToEnd();
                    var body = Encoding.UTF8.GetBytes(json);
                    ctx.Response.StatusCode  = status;
                    ctx.Response.ContentType = "application/json";
                    ctx.Response.OutputStream.Write(body, 0, body.Length);
                    ctx.Response.Close();
                }
            });
        }

        /// <summary>
        /// Closing the listener ends the answer loop and frees the port for the next test.
        /// </summary>
        public void Dispose() => _listener.Close();
    }

    /// <summary>Types the key, clicks 認証する and pumps messages until the handler has finished.</summary>
    private static LicenseDialog Activate(string key)
    {
        // Awaited continuations of the async click handler come back to this thread, as under Application.Run.
        SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
        var dlg = new LicenseDialog();
        dlg.Show();
        var button = Field<Button>(dlg, "_btnActivate");
        Field<TextBox>(dlg, "_txtLicenseKey").Text = key;
        button.PerformClick();
        var wait = Stopwatch.StartNew();
        // The wait ends once the button no longer reads 認証中... or after 30 seconds; if the handler
        // never sets that text, the wait ends at once.
        while (button.Text == "認証中..." && wait.Elapsed < TimeSpan.FromSeconds(30))
        {
            Application.DoEvents();
            Thread.Sleep(10);
        }
        return dlg;
    }

    private static string Result(LicenseDialog dlg) => Field<Label>(dlg, "_lblActivateResult").Text;

    [Theory]
    [InlineData("")]
    [InlineData("   ")]
    public void EmptyKeyAsksForOneWithoutContactingServer(string key)
    {
        using var server = new Server(200, "{}");
        using var dlg = Activate(key);

        Assert.Equal("ライセンスキーを入力してください。", Result(dlg));
        Assert.Equal(0, server.Requests);
    }

    [Fact]
    public void RefusalShowsServerMessageAndReenablesButton()
    {
        using var server = new Server(200, "{\"success\":false,\"message\":\"このキーは無効です\"}");
        using var dlg = Activate("AAAA-BBBB-CCCC-DDDD");

        Assert.Equal("このキーは無効です", Result(dlg));
        Assert.True(Field<Button>(dlg, "_btnActivate").Enabled);
        Assert.Equal("無料版", Field<Label>(dlg, "_lblStatus").Text);
        Assert.Equal(1, server.Requests);
    }

    [Fact]
    public void SuccessWithForeignSignatureIsRejected()
    {
        // This Base64 value was not produced by the expected key, so verification must fail and
        // the dialog must neither license nor save anything.
        var signature = Convert.ToBase64String(new byte[256]);
        using var server = new Server(200, $"{{\"success\":true,\"message\":\"OK\",\"signature\":\"{signature}\"}}");
        using var dlg = Activate("AAAA-BBBB-CCCC-DDDD");

        Assert.Equal("署名の検証に失敗しました。サーバーの応答が不正です。", Result(dlg));
        Assert.False(LicenseManager.IsProLicensed);
        // The licence file is looked for under the application-data folder, which the test
        // environment points at a fresh temporary home.
        var licenseFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "AutoTypeKeys", "license.dat");
        Assert.False(File.Exists(licenseFile));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void ServerErrorOrNoServerIsReportedAsCommunicationError(bool serverUp)
    {
        // With serverUp false nothing listens on ServerPrefix, so the request cannot connect; a
        // using declaration on null is allowed and disposes nothing.
        using var server = serverUp ? new Server(500, "{\"success\":true}") : null;
        using var dlg = Activate("AAAA-BBBB-CCCC-DDDD");

        Assert.StartsWith("通信エラー: ", Result(dlg));
        Assert.True(Field<Button>(dlg, "_btnActivate").Enabled);
    }
}
