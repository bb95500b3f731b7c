using System;
using System.Globalization;
using System.Threading.Tasks;

namespace RalmeMex;

/// <summary>The site's licence, as the main site's licence look-up reports it.</summary>
public class LicenseInfo
{
    public string AccountId { get; set; } = "";
    public string LicenseType { get; set; } = "";
    public DateTime? ExpiryDate { get; set; }
    /// <summary>0 when the look-up succeeded.</summary>
    public int ResultCode { get; set; }
}

/// <summary>
/// The licence look-up of the signed-in site (LoadLicense on the main site's mlcws.asmx).
/// </summary>
public static class MainSiteLicenseService
{
    /// <summary>
    /// A refusal (a non-zero result with an error message) throws with the server's message;
    /// otherwise the answer's licence type and expiry date are returned with its result code.
    /// </summary>
    public static async Task<LicenseInfo> LoadLicenseAsync()
    {
        var response = await MainSiteSoap.CallAsync("LoadLicense",
            ("hccid", AppState.SiteId), ("agentname", AppState.UserName), ("agentpwd", AppState.Password)).ConfigureAwait(false);

        int.TryParse(MainSiteSoap.Result(response)?.Value, out int resultCode);
        string error = MainSiteSoap.Child(response, "errormessage")?.Value?.Trim() ?? "";
        if (resultCode != 0 && error.Length > 0)
            throw new InvalidOperationException(error);

        DateTime? expiry = null;
        if (DateTime.TryParse(MainSiteSoap.Child(response, "expirydate")?.Value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
            expiry = date;
        return new LicenseInfo
        {
            AccountId = AppState.SiteId ?? "",
            LicenseType = MainSiteSoap.Child(response, "licensetype")?.Value?.Trim() ?? "",
            ExpiryDate = expiry,
            ResultCode = resultCode,
        };
    }
}
