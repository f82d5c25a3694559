/*
 * Sends one activation request as JSON to a license endpoint and maps the JSON reply onto
 * ActivationResponse. The endpoint is read once from the LICENSE_API_URL environment variable,
 * with a built-in address as the fallback. All calls share one HttpClient with a 15 second
 * timeout.
 */
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;

namespace AutoTypeKeys;

internal sealed class ActivationResponse
{
    public bool   Success         { get; set; }
    public string Message         { get; set; } = "";
    public int    RegisteredCount { get; set; }
    public int    MaxDevices      { get; set; }
    public string Signature       { get; set; } = "";
}

internal static class LicenseClient
{
    /// <summary>
    /// This static field is initialized once per process, so later changes to the environment
    /// variable are not seen.
    /// </summary>
    private static readonly string ApiUrl = Environment.GetEnvironmentVariable("LICENSE_API_URL") ?? "https://license-api.example/api/activate.php";

    private static readonly HttpClient _http = new()
    {
        Timeout = TimeSpan.FromSeconds(15),
    };

    /// <summary>
    /// Case-insensitive matching lets camel-case reply fields such as success bind to Success.
    /// </summary>
    private static readonly JsonSerializerOptions _jsonOpts = new()
    {
        PropertyNameCaseInsensitive = true,
    };

    public static async Task<ActivationResponse> ActivateAsync(
        string licenseKey, string machineId, string deviceName)
    {
        var request = new
        {
            licenseKey,
            machineId,
            deviceName,
        };

        using var response = await _http.PostAsJsonAsync(ApiUrl, request);
        // A non-success status code throws here, so the caller receives an exception and not a
        // failed ActivationResponse.
        response.EnsureSuccessStatusCode();
        // A body that is the JSON literal null gives a failure object. Malformed JSON throws
        // instead.
        return await response.Content.ReadFromJsonAsync<ActivationResponse>(_jsonOpts)
               ?? new ActivationResponse { Success = false, Message = "レスポンスの解析に失敗しました" };
    }
}
