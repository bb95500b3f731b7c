/*
 * Shows an account's license details in three states. SetLoadingState runs while a lookup is in
 * progress, then SetLicenseInfo fills in the result or SetLoadError reports a failure. Each setter
 * rewrites every text field and the loading ring, so whichever one runs last decides what the
 * dialog shows.
 */
using Microsoft.UI.Xaml.Controls;

namespace RalmeMex.Views.Dialogs;

public sealed partial class LicenseDialog : ContentDialog
{
    public LicenseDialog()
    {
        InitializeComponent();
    }

    public void SetLoadingState(string accountId)
    {
        AccountIdText.Text = string.IsNullOrWhiteSpace(accountId) ? "-" : accountId;
        LicenseTypeText.Text = "Loading...";
        LicenseStatusText.Text = "Loading...";
        ExpiryDateText.Text = "-";
        DaysRemainingText.Text = "-";
        LicenseSummaryText.Text = "Loading license details...";
        LoadingRing.IsActive = true;
    }

    public void SetLicenseInfo(LicenseInfo info)
    {
        var status = BuildStatus(info);
        var daysRemaining = BuildDaysRemaining(info.ExpiryDate);

        AccountIdText.Text = string.IsNullOrWhiteSpace(info.AccountId) ? "-" : info.AccountId;
        LicenseTypeText.Text = string.IsNullOrWhiteSpace(info.LicenseType) ? "Unknown" : info.LicenseType;
        LicenseStatusText.Text = status;
        ExpiryDateText.Text = info.ExpiryDate?.ToString("yyyy-MM-dd") ?? "N/A";
        DaysRemainingText.Text = daysRemaining;
        // Built from the type text already filled in above, so a blank type gives a line such as
        // "Unknown license, 3 days remaining.".
        LicenseSummaryText.Text = $"{LicenseTypeText.Text} license, {daysRemaining.ToLowerInvariant()}.";
        LoadingRing.IsActive = false;
    }

    public void SetLoadError(string accountId, string message)
    {
        AccountIdText.Text = string.IsNullOrWhiteSpace(accountId) ? "-" : accountId;
        LicenseTypeText.Text = "Unavailable";
        LicenseStatusText.Text = "Unable to load";
        ExpiryDateText.Text = "-";
        DaysRemainingText.Text = "-";
        LicenseSummaryText.Text = string.IsNullOrWhiteSpace(message)
            ? "Unable to load license details right now."
            : message;
        LoadingRing.IsActive = false;
    }

    private static string BuildStatus(LicenseInfo info)
    {
        // A license type of "Expired" wins over any expiry date. With no date, a ResultCode of 0
        // means Active and any other code means Unknown.
        if (string.Equals(info.LicenseType, "Expired", System.StringComparison.OrdinalIgnoreCase))
            return "Expired";

        if (info.ExpiryDate == null)
            return info.ResultCode == 0 ? "Active" : "Unknown";

        // Both dates are cut to midnight, so the difference counts calendar days. An expiry of
        // today gives 0 and reads "Expiring soon", and anything 7 or more days out is Active.
        var daysRemaining = (info.ExpiryDate.Value.Date - System.DateTime.Now.Date).TotalDays;
        if (daysRemaining < 0)
            return "Expired";
        if (daysRemaining < 7)
            return "Expiring soon";

        return "Active";
    }

    private static string BuildDaysRemaining(System.DateTime? expiryDate)
    {
        if (expiryDate == null)
            return "Unknown";

        var daysRemaining = (expiryDate.Value.Date - System.DateTime.Now.Date).TotalDays;
        if (daysRemaining < 0)
            return "Expired";
        // Because both values are dates only, the difference is a whole number, so this case means
        // the license expires today. Expiry tomorrow gives 1 and reads "1 day remaining".
        if (daysRemaining < 1)
            return "Less than 1 day";

        var roundedDays = (int)System.Math.Floor(daysRemaining);
        return roundedDays == 1 ? "1 day remaining" : $"{roundedDays} days remaining";
    }
}
