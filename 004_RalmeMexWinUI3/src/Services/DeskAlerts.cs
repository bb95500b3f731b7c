/*
 * Shows alerts as Windows app notifications with an optional sound, falling back to a plain system
 * beep. Initialize must run first: it records whether AppNotificationManager registration worked,
 * and Alert and Shutdown only touch the manager when it did. A toast that throws while being shown
 * falls through to the beep path.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using Microsoft.Windows.AppNotifications;

namespace RalmeMex.WinUI3.Services;

/// <summary>
/// Sound and visual alerts: a Windows toast through AppNotificationManager and an optional sound.
/// If toast registration fails, alerts degrade silently to sound only.
/// </summary>
public static class DeskAlerts
{
    [DllImport("user32.dll")]
    private static extern bool MessageBeep(uint type);

    /// <summary>
    /// Passed to MessageBeep to play the system asterisk sound.
    /// </summary>
    private const uint MB_ICONASTERISK = 0x00000040;
    private static bool _registered;

    public static bool SoundEnabled { get; set; } = true;

    /// <summary>Registers for toast notifications; call once at startup.</summary>
    public static void Initialize()
    {
        try
        {
            AppNotificationManager.Default.Register();
            _registered = true;
            Diagnostics.Log("DeskAlerts: toast notifications registered");
        }
        catch (Exception ex)
        {
            _registered = false;
            Diagnostics.Log("DeskAlerts: toast registration failed (sound-only mode): " + ex.Message);
        }
    }

    /// <summary>Unregisters toast notifications at shutdown.</summary>
    public static void Shutdown()
    {
        try
        {
            if (_registered)
                AppNotificationManager.Default.Unregister();
        }
        catch
        {
        }
    }

    public static void Alert(string title, string body, bool showToast, bool playSound)
    {
        // The global SoundEnabled switch can turn off the caller's requested sound but never turn
        // it on.
        playSound &= SoundEnabled;
        if (showToast && _registered)
        {
            try
            {
                // Title and body are escaped into the toast XML. The toast carries its own audio
                // element, set silent when no sound is wanted.
                var xml = "<toast>" +
                          "<visual><binding template=\"ToastGeneric\">" +
                          "<text>" + Escape(title) + "</text><text>" + Escape(body) + "</text>" +
                          "</binding></visual>" +
                          (playSound ? "<audio src=\"ms-winsoundevent:Notification.IM\"/>" : "<audio silent=\"true\"/>") +
                          "</toast>";
                AppNotificationManager.Default.Show(new AppNotification(xml));
                // Returning here means a shown toast never beeps as well; only a toast that throws
                // reaches the beep.
                return;
            }
            catch (Exception ex)
            {
                Diagnostics.Log("DeskAlerts: toast failed: " + ex.Message);
                // fall through to classic sound
            }
        }

        if (playSound)
        {
            try
            {
                MessageBeep(MB_ICONASTERISK);
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Escapes XML special characters so title or body text cannot break the toast markup; null
    /// becomes an empty string.
    /// </summary>
    private static string Escape(string? text) => SecurityElement.Escape(text ?? string.Empty) ?? string.Empty;
}
