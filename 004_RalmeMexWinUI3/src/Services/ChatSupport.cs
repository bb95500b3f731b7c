/*
 * Turns positional string rows from an ItemArgs object into chat message, visitor feedback and
 * live session records, and also defines plain department and agent holders. Each FromArgs reads
 * columns at fixed indexes and skips the ones it does not use, so the column order of the row is
 * the contract. Numeric columns that fail to parse fall back to zero or to the current time rather
 * than throwing. Tick columns become local time on the assumption that they are UTC ticks, and
 * session times are further shifted by a caller-supplied server-to-client offset.
 */
using RalmeMex.WinUI3.Models;
using System.Collections.Generic;
using System.Net.Http;

namespace RalmeMex.WinUI3.Services;

// Message read from a serialized ItemArgs row. Fields hold the raw strings
// from the row without trimming.
public sealed class LiveMessage
{
    /// <summary>
    /// Column layout: 0 sender guid, 1 sender user id, 2 sender name, 3 text, 4 html, 5 target user
    /// id, 6 target name, 7 whisper flag, 8 ticks. Target and whisper fields are read only when a
    /// sender user id is present, so a row with no sender never carries a target.
    /// </summary>
    public static LiveMessage FromArgs(ItemArgs args)
    {
        var message = new LiveMessage
        {
            Text = args[3],
            Html = args[4],
        };

        if (!string.IsNullOrEmpty(args[1]))
        {
            message.SenderGuid = args[0];
            message.SenderUserId = args[1];
            message.SenderName = args[2];
            if (!string.IsNullOrEmpty(args[5]))
            {
                message.TargetUserId = args[5];
                message.TargetName = args[6];
                // Only the exact string "1" marks a whisper; "true" or "01" read as false.
                message.Whisper = args[7] == "1";
            }
        }

        // A bad or empty tick column leaves RawTicks at 0, which SessionMessageLog treats as
        // never-duplicate, and leaves ClientTime at the construction-time default.
        if (!string.IsNullOrEmpty(args[8]) && long.TryParse(args[8], out var ticks))
        {
            message.RawTicks = ticks;
            // new DateTime(ticks) has Unspecified kind, which ToLocalTime treats as UTC before
            // converting.
            message.ClientTime = new DateTime(ticks).ToLocalTime();
        }

        return message;
    }

    // Ticks exactly as they came off the wire; used for duplicate detection.
    public long RawTicks;

    public bool IsHistorical;

    public DateTime ClientTime = DateTime.Now;

    // Identity of the sender; left empty when the row carries no sender user id.
    public string SenderGuid = string.Empty;
    public string SenderUserId = string.Empty;
    public string SenderName = string.Empty;

    // Recipient of a targeted message; empty for ordinary messages.
    public string TargetUserId = string.Empty;
    public string TargetName = string.Empty;

    public string Text = string.Empty;
    public string Html = string.Empty;
    public bool Whisper;
}

// Feedback submitted by a visitor. FbTime is read as ticks and converted to
// local time.
public sealed class LiveFeedback
{
    public int FeedbackId;

    public string CustomerId = string.Empty;
    public string DisplayName = string.Empty;
    public string Name = string.Empty;
    public string Email = string.Empty;
    public string Title = string.Empty;
    public string Content = string.Empty;
    public string Comment = string.Empty;
    public string CommentBy = string.Empty;
    public string IPAddress = string.Empty;
    public string Culture = string.Empty;
    public string Browser = string.Empty;
    public string Platform = string.Empty;
    public string PageUrl = string.Empty;
    public DateTime FbTime;

    /// <summary>
    /// Columns 0 to 13 map in order from FeedbackId to Platform. Five columns (14 to 18) are
    /// skipped, VisitorIP (19) is skipped, and PageUrl is read from column 20. Inserting or
    /// removing a column shifts every later read.
    /// </summary>
    public static LiveFeedback FromArgs(ItemArgs args)
    {
        var i = 0;
        var feedback = new LiveFeedback
        {
            FeedbackId = int.TryParse(args[i++], out var id) ? id : 0,
            FbTime = long.TryParse(args[i++], out var fbTicks) ? new DateTime(fbTicks).ToLocalTime() : DateTime.Now,
            CustomerId = args[i++],
            DisplayName = args[i++],
            Name = args[i++],
            Email = args[i++],
            Title = args[i++],
            Content = args[i++],
            Comment = args[i++],
            CommentBy = args[i++],
            IPAddress = args[i++],
            Culture = args[i++],
            Browser = args[i++],
            Platform = args[i++],
        };
        i += 5; // unused columns

        i++; // VisitorIP
        feedback.PageUrl = args[i];
        return feedback;
    }
}

// A live session summary, with times shifted by the server-to-client offset.
public sealed class LiveSupportSession
{
    public int SessionId;
    public int DepartmentId;
    public DateTime BeginTime;
    public DateTime ActiveTime;

    public string AgentUserId = string.Empty;
    public string CustomerId = string.Empty;
    public string DisplayName = string.Empty;
    public string Email = string.Empty;
    public string IPAddress = string.Empty;
    public string Culture = string.Empty;
    public string Platform = string.Empty;
    public string Browser = string.Empty;
    public int AgentRating;
    public string Question = string.Empty;
    public string PageTitle = string.Empty;
    public string PageUrl = string.Empty;
    public string Referrer = string.Empty;
    public string CountryName = string.Empty;
    public string City = string.Empty;

    // "City, Country" with either part left out rather than dangling a comma.
    public string Location
    {
        get
        {
            if (!string.IsNullOrEmpty(City) && !string.IsNullOrEmpty(CountryName)) return City + ", " + CountryName;
            if (!string.IsNullOrEmpty(CountryName)) return CountryName;
            return City;
        }
    }

    /// <summary>
    /// Column trace: 0 id, 1 begin ticks, 2 department, 3 agent, 4 customer, 5 display name, 6
    /// active ticks, 7 email, 8 IP, 9 culture, 10 platform, 11 browser, 12 rating, 13 skipped, 14
    /// question, 15 to 18 skipped, 19 geo, 20 page title, 21 page URL, 22 referrer.
    /// </summary>
    public static LiveSupportSession FromArgs(ItemArgs args, TimeSpan serverToClientOffset)
    {
        var i = 0;
        var session = new LiveSupportSession();
        session.SessionId = int.TryParse(args[i++], out var id) ? id : 0;
        // The offset is added after local conversion, and also to the DateTime.Now fallback when
        // the ticks fail to parse.
        session.BeginTime = (long.TryParse(args[i++], out var begin) ? new DateTime(begin).ToLocalTime() : DateTime.Now) + serverToClientOffset;
        session.DepartmentId = int.TryParse(args[i++], out var deptId) ? deptId : 0;
        session.AgentUserId = args[i++];
        session.CustomerId = args[i++];
        session.DisplayName = args[i++];
        session.ActiveTime = (long.TryParse(args[i++], out var active) ? new DateTime(active).ToLocalTime() : DateTime.Now) + serverToClientOffset;
        session.Email = args[i++];
        session.IPAddress = args[i++];
        session.Culture = args[i++];
        session.Platform = args[i++];
        session.Browser = args[i++];
        // On a failed parse, TryParse writes 0 into AgentRating.
        int.TryParse(args[i++], out session.AgentRating);
        i++; // unused column
        session.Question = args[i++];

        i += 4; // unused columns
        var geo = args[i++];
        if (!string.IsNullOrEmpty(geo))
        {
            // '|'-separated geolocation: country name at [1], city at [4].
            var parts = geo.Split('|');
            // At least five parts are required. For example, "x|France|y|z|Paris" gives
            // CountryName "France" and City "Paris"; a shorter value leaves both empty.
            if (parts.Length > 4)
            {
                session.CountryName = parts[1];
                session.City = parts[4];
            }
        }

        session.PageTitle = args[i++];
        session.PageUrl = args[i++];
        session.Referrer = args[i++];
        return session;
    }
}

// One of a department's agents.
public sealed class LiveDepartmentAgent
{
    public string UserId = string.Empty;
    public string Name = string.Empty;
}

public sealed class LiveDepartment
{
    public string Name = string.Empty;
    public string DepartmentId = string.Empty;
    /// <summary>
    /// Starts as an empty list, so callers can add agents without a null check.
    /// </summary>
    public List<LiveDepartmentAgent> Agents = new();
}
