using System;

namespace RalmeMex
{
	/// <summary>
	/// A chat line, live (USER_MESSAGE) or from a session's history (SESSIONMESSAGE).
	/// </summary>
	public class ChatMessage
	{
		/// <summary>Null for system lines, which carry no sender.</summary>
		public ChatUser Sender;
		public string Text;
		/// <summary>The message's "Type" property (AI_AGENT for a line of the AI assistant), else null.</summary>
		public string Type;
		/// <summary>The message's "Emotion" property (BUZZ for a nudge, SendEmotion), else null.</summary>
		public string Emotion;
		public bool Whisper;
		public DateTime ClientTime;

		/// <summary>
		/// Slots: 0 sender guid, 1 sender user id, 2 sender name, 3 text, 4 html, 5 target user id,
		/// 6 target name, 7 whisper, 8 UTC ticks.
		/// </summary>
		internal static ChatMessage FromArgs(ItemArgs args)
		{
			ChatMessage msg = new ChatMessage()
			{
				Text = args[3],
				Type = args.GetInfo("Type"),
				Emotion = args.GetInfo("Emotion"),
				Whisper = args[7] == "1",
				ClientTime = DateTime.Now,
			};
			if (args[1].Length > 0)
				msg.Sender = new ChatUser() { UserId = args[1], DisplayName = args[2] };
			long ticks;
			if (long.TryParse(args[8], out ticks))
				msg.ClientTime = AppState.ToClientTime(new DateTime(ticks, DateTimeKind.Utc).ToLocalTime());
			return msg;
		}
	}
}
