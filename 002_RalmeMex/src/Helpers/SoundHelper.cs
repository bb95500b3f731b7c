/*
 * Plays notification sounds from the app's Assets/Sounds folder through one shared MediaPlayer.
 * Each Play picks a file by SoundType, disposes the previous player and starts a new one, so a new
 * sound cuts off any sound still playing. A missing file or any failure falls back to a Windows
 * system sound. Mute and volume are read when each sound starts.
 */
using System;
using System.IO;
using Windows.Media.Core;
using Windows.Media.Playback;

namespace RalmeMex.Helpers;

public enum SoundType
{
    NewChat,
    Message,
    Whisper,
    ChatJoin,
    ChatEnd,
    Invite,
    Alert,
    Nudge,
    Online
}

public static class SoundHelper
{
    private static MediaPlayer? _player;
    private static double _volume = 0.8;
    private static bool _muted;

    public static bool IsMuted
    {
        get => _muted;
        set => _muted = value;
    }

    public static double Volume
    {
        get => _volume;
        // The value stays between 0 and 1, so setting 1.5 stores 1.0.
        set => _volume = Math.Clamp(value, 0.0, 1.0);
    }

    public static void Play(SoundType sound)
    {
        // Muting also skips the system-sound fallback.
        if (_muted) return;
        try
        {
            var fileName = sound switch
            {
                SoundType.NewChat => "newalert.mp3",
                SoundType.Message => "ChatTag.mp3",
                SoundType.Whisper => "ChatWhsp.mp3",
                SoundType.ChatJoin => "ChatJoin.mp3",
                SoundType.ChatEnd => "ChatKick.mp3",
                SoundType.Invite => "ChatInvt.mp3",
                SoundType.Alert => "alert.mp3",
                SoundType.Nudge => "nudge.mp3",
                SoundType.Online => "online.mp3",
                _ => "alert.mp3"
            };
            var soundPath = Path.Combine(AppContext.BaseDirectory, "Assets", "Sounds", fileName);
            if (!File.Exists(soundPath))
            {
                PlaySystemSound();
                return;
            }
            _player?.Dispose();
            _player = new MediaPlayer { Volume = _volume, AutoPlay = true };
            _player.Source = MediaSource.CreateFromUri(new Uri(soundPath));
            _player.Play();
        }
        catch
        {
            PlaySystemSound();
        }
    }

    private static void PlaySystemSound()
    {
        try
        {
            // Uses the stock notify sound in the Windows Media folder, and plays nothing if that
            // file is absent.
            var sys = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Media", "Windows Notify System Generic.wav");
            if (File.Exists(sys))
            {
                _player?.Dispose();
                _player = new MediaPlayer { Volume = _volume, AutoPlay = true };
                _player.Source = MediaSource.CreateFromUri(new Uri(sys));
                _player.Play();
            }
        }
        catch { }
    }

    /// <summary>
    /// Stops any current sound; the next Play creates a fresh player.
    /// </summary>
    public static void Dispose()
    {
        _player?.Dispose();
        _player = null;
    }
}
