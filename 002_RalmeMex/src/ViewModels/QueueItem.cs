/*
 * Holds one queued user's name, department, id and wait time, plus a short wait label.
 */
using System;

namespace RalmeMex.ViewModels;

public class QueueItem
{
    public string Name { get; set; } = "";
    public string Department { get; set; } = "";
    public string UserId { get; set; } = "";
    public TimeSpan WaitTime { get; set; }
    /// <summary>
    /// Minutes truncate, so a 150-second wait shows "2m".
    /// </summary>
    public string WaitTimeDisplay => WaitTime.TotalMinutes < 1
        ? $"{WaitTime.Seconds}s"
        : $"{(int)WaitTime.TotalMinutes}m";
}
