/*
 * Holds the license state for the whole process. The static constructor loads license.dat from the
 * user's AppData folder. It decrypts the file for the current user, deserializes the JSON, and
 * sets Pro only when Activated is true, the stored machine ID equals the current one, and the RSA
 * signature over "machineId:licenseKey" verifies. Any other outcome, including an exception,
 * leaves the free state. SaveLicense runs the same signature check before it writes the file in
 * the same format and sets the state.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace AutoTypeKeys;

/// <summary>
/// ライセンス認証の状態を管理するクラス。
/// ローカルには認証済みフラグ・ライセンスキー・Machine ID・署名を保存し、
/// Pro判定は「サーバーから返された署名の検証」で行う（サーバーの言うことを盲信しない改竄対策）。
/// </summary>
internal static class LicenseManager
{
    /// <summary>
    /// The path resolves to the AutoTypeKeys folder under the roaming ApplicationData folder of the
    /// current Windows user.
    /// </summary>
    private static readonly string _licenseDir  = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "AutoTypeKeys");
    private static readonly string _licensePath = Path.Combine(_licenseDir, "license.dat");

    // サーバーが署名に使う秘密鍵と対になる公開鍵
    private const string PublicKeyPem =
        "-----BEGIN PUBLIC KEY-----\n" +
        "MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEA742TZvLkYPRpDU1VQBnm\n" +
        "Q9Pkjv8wfrMZaFmGpUtv5rg2tk/OvoWlnOfOM+Xp3AcNN3aBefCJI1e9ly3dCBHQ\n" +
        "w0n1B+vMZUDMTM/9icAMpFAQd+G7iDZZIR5/hpA/t3p+wxgpu7ZMwzzNJNUUmJkG\n" +
        "hXPja3RO0e+mQrYaNqROwWI7k47FJ59sax3nm4fCDPb5IJebwto8qBDxxbig7Xlb\n" +
        "0oSUK/jK82phn6P1Q+/o+pg0sOLwbQbhTMjfWya75fUTCnmsmzjHk+WR0xweQdEP\n" +
        "ipFxPQKTySbZusEbiGGY++J0L0bHOMApbbrwy/UyyCqs+eXCNsGT58Yq+0/ugd3b\n" +
        "tQIDAQAB\n" +
        "-----END PUBLIC KEY-----";

    /// <summary>
    /// Both properties change only in LoadLocalLicense and SaveLicense. They start as false and
    /// null.
    /// </summary>
    public static bool    IsProLicensed { get; private set; }
    public static string? ActiveLicenseKey { get; private set; }

    static LicenseManager()
    {
        LoadLocalLicense();
    }

    private static void LoadLocalLicense()
    {
        try
        {
            if (!File.Exists(_licensePath)) return;
            // With CurrentUser scope, a file copied from another user account fails to decrypt.
            // The exception is caught and the app stays in the free state.
            var bytes  = ProtectedData.Unprotect(File.ReadAllBytes(_licensePath), null, DataProtectionScope.CurrentUser);
            var data   = JsonSerializer.Deserialize<LicenseData>(Encoding.UTF8.GetString(bytes));
            // Deserialize returns null when the file holds the JSON literal null.
            if (data is null || !data.Activated) return;

            // Machine ID が一致しない場合はライセンス無効扱い（別PCへのコピー防止）
            if (data.MachineId != MachineIdProvider.GetMachineId()) return;

            // 保存済み署名が有効かを検証（サーバー署名なしでのPro化を防ぐ）
            if (!VerifySignature(data.MachineId, data.LicenseKey, data.Signature)) return;

            IsProLicensed     = true;
            ActiveLicenseKey  = data.LicenseKey;
        }
        catch
        {
            // 読み込み失敗は無料版扱い
        }
    }

    /// <summary>
    /// Returns false without touching the disk when verification fails. File and encryption errors
    /// are not caught here and reach the caller.
    /// </summary>
    public static bool SaveLicense(string licenseKey, string machineId, string signature)
    {
        // 受け取った署名が本当にサーバー（秘密鍵の持ち主）のものか検証する
        if (!VerifySignature(machineId, licenseKey, signature)) return false;

        // CreateDirectory does nothing when the folder already exists. Any earlier license.dat is
        // replaced by the write below.
        Directory.CreateDirectory(_licenseDir);
        var data = new LicenseData
        {
            LicenseKey = licenseKey,
            MachineId  = machineId,
            Signature  = signature,
            Activated  = true,
        };
        var json  = JsonSerializer.Serialize(data);
        var bytes = ProtectedData.Protect(Encoding.UTF8.GetBytes(json), null, DataProtectionScope.CurrentUser);
        File.WriteAllBytes(_licensePath, bytes);

        IsProLicensed    = true;
        ActiveLicenseKey = licenseKey;
        return true;
    }

    /// <summary>Machine ID + ":" + ライセンスキー の署名をサーバーの公開鍵（PublicKeyPem）で検証する。</summary>
    private static bool VerifySignature(string machineId, string licenseKey, string signature)
    {
        try
        {
            // The signed message is the machine ID and the key joined by a colon. For example, ID
            // 0123-4567-89AB-CDEF and key K1 give the UTF-8 bytes of "0123-4567-89AB-CDEF:K1".
            var data = Encoding.UTF8.GetBytes($"{machineId}:{licenseKey}");
            // Text that is not valid Base64 throws a FormatException, which the catch turns into
            // false.
            var sig  = Convert.FromBase64String(signature);
            using var rsa = RSA.Create();
            rsa.ImportFromPem(PublicKeyPem);
            // The check uses a SHA-256 hash with PKCS#1 v1.5 padding, so the server's signature
            // must be made with the same hash and padding.
            return rsa.VerifyData(data, sig, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// This is the JSON shape stored in license.dat. Its property names are written as they are
    /// declared.
    /// </summary>
    private sealed class LicenseData
    {
        public string LicenseKey { get; set; } = "";
        public string MachineId  { get; set; } = "";
        public string Signature  { get; set; } = "";
        public bool   Activated  { get; set; }
    }
}
