/*
 * Builds a machine ID from WMI values: the system product UUID, the processor IDs and the first
 * physical network adapter's MAC address. If nothing is collected, the computer name is used
 * instead. The text is hashed with SHA-256 and the first 16 hex characters are formatted as four
 * groups of four. The result is cached for the rest of the process.
 */
using System;
using System.Management;
using System.Security.Cryptography;
using System.Text;

namespace AutoTypeKeys;

/// <summary>
/// ハードウェア情報（UUID・CPU・MAC）から安定した16桁の Machine ID を生成する。
/// XXXX-XXXX-XXXX-XXXX 形式で返す。
/// </summary>
internal static class MachineIdProvider
{
    private static string? _cached;

    public static string GetMachineId()
    {
        // Later calls return the cached string without running the WMI queries again.
        if (_cached != null) return _cached;

        var sb = new StringBuilder();

        // UUID（変わりにくいマザーボード固有値）
        AppendWmi(sb, "SELECT UUID FROM Win32_ComputerSystemProduct", "UUID");

        // CPU ID
        AppendWmi(sb, "SELECT ProcessorId FROM Win32_Processor", "ProcessorId");

        // MAC アドレス（物理NIC）
        AppendWmi(sb, "SELECT MACAddress FROM Win32_NetworkAdapter WHERE PhysicalAdapter=True AND MACAddress IS NOT NULL", "MACAddress", firstOnly: true);

        // The computer name is used only when all three queries added nothing, for example when
        // WMI fails.
        if (sb.Length == 0)
            sb.Append(Environment.MachineName);

        var hash = SHA256.HashData(Encoding.UTF8.GetBytes(sb.ToString()));
        // The first 16 uppercase hex characters come from the first 8 bytes of the hash.
        var hex  = Convert.ToHexString(hash)[..16];

        // For example, the hex 0123456789ABCDEF becomes 0123-4567-89AB-CDEF.
        _cached = $"{hex[..4]}-{hex[4..8]}-{hex[8..12]}-{hex[12..16]}";
        return _cached;
    }

    private static void AppendWmi(StringBuilder sb, string query, string property, bool firstOnly = false)
    {
        try
        {
            using var searcher = new ManagementObjectSearcher(query);
            // Without firstOnly every returned row is appended, so a machine with several
            // processors contributes each ProcessorId in turn.
            foreach (ManagementObject obj in searcher.Get())
            {
                // A null property value adds nothing, and a failed query is skipped, so the
                // remaining values still form the ID.
                sb.Append(obj[property]?.ToString() ?? "");
                if (firstOnly) break;
            }
        }
        catch
        {
            // WMI 取得失敗は無視して次へ
        }
    }
}
