using System.Drawing;
using System.IO;

namespace RalmeMex.Properties
{
	/// <summary>
	/// The images and icons under the names the code uses. The pictures were not shipped, so each
	/// is a blank (transparent) 16x16 placeholder.
	/// </summary>
	internal class Resources
	{
		/// <summary>
		/// A new 32-bit ARGB bitmap, all zero and so fully transparent. Each property read makes a
		/// new one, which the caller owns.
		/// </summary>
		static Bitmap Blank()
		{
			return new Bitmap(16, 16);
		}

		/// <summary>A transparent 16x16 icon: one 32-bit image in an .ico file.</summary>
		static Icon BlankIcon()
		{
			MemoryStream ms = new MemoryStream();
			BinaryWriter w = new BinaryWriter(ms);
			// ICONDIR: reserved 0, type 1 for an icon, one image.
			w.Write((short)0); w.Write((short)1); w.Write((short)1);
			// Directory entry: 16x16, no palette, reserved 0.
			w.Write((byte)16); w.Write((byte)16); w.Write((byte)0); w.Write((byte)0);
			// One plane, 32 bpp. Image bytes are 40 + 1024 + 64 = 1128, starting at 22 = 6-byte
			// header + one 16-byte entry.
			w.Write((short)1); w.Write((short)32); w.Write(40 + 16 * 16 * 4 + 16 * 4); w.Write(22);
			// BITMAPINFOHEADER. The height is 32 because an icon's height counts the color image
			// and the mask together.
			w.Write(40); w.Write(16); w.Write(32); w.Write((short)1); w.Write((short)32);
			// No compression, then 1024 + 64 = 1088 bytes of pixels and mask; resolutions and
			// color counts are 0.
			w.Write(0); w.Write(16 * 16 * 4 + 16 * 4); w.Write(0); w.Write(0); w.Write(0); w.Write(0);
			// Pixels with alpha 0, so transparent.
			w.Write(new byte[16 * 16 * 4]);
			// AND mask: 16 rows of 16 bits, each row padded to 4 bytes.
			w.Write(new byte[16 * 4]);
			ms.Position = 0;
			return new Icon(ms);
		}

		/// <summary>
		/// Each read builds a new icon for the caller to dispose.
		/// </summary>
		internal static Icon task_cl => BlankIcon();
		internal static Icon task_cs => BlankIcon();
		internal static Icon task_da => BlankIcon();
		internal static Icon task_rq => BlankIcon();

		internal static Bitmap Organize => Blank();
		internal static Bitmap accept => Blank();
		internal static Bitmap agent => Blank();
		internal static Bitmap agent_chat => Blank();
		internal static Bitmap agent_delete => Blank();
		internal static Bitmap application_key => Blank();
		internal static Bitmap bell => Blank();
		internal static Bitmap bullet_wrench => Blank();
		internal static Bitmap cannedmsg => Blank();
		internal static Bitmap connect2 => Blank();
		internal static Bitmap customer => Blank();
		internal static Bitmap defaultavatar => Blank();
		internal static Bitmap delete => Blank();
		internal static Bitmap down => Blank();
		internal static Bitmap exclamation => Blank();
		internal static Bitmap exit => Blank();
		internal static Bitmap group => Blank();
		internal static Bitmap group_add => Blank();
		internal static Bitmap group_delete => Blank();
		internal static Bitmap group_edit => Blank();
		internal static Bitmap help => Blank();
		internal static Bitmap history => Blank();
		internal static Bitmap home => Blank();
		internal static Bitmap icon_disconnect => Blank();
		internal static Bitmap icon_members => Blank();
		internal static Bitmap icon_members1 => Blank();
		internal static Bitmap im_away => Blank();
		internal static Bitmap im_blocked => Blank();
		internal static Bitmap im_blocked_busy => Blank();
		internal static Bitmap im_offline => Blank();
		internal static Bitmap im_online => Blank();
		internal static Bitmap invite => Blank();
		internal static Bitmap mail => Blank();
		internal static Bitmap mails_stack => Blank();
		internal static Bitmap managers_default => Blank();
		internal static Bitmap monitor_window => Blank();
		internal static Bitmap option => Blank();
		internal static Bitmap search => Blank();
		internal static Bitmap tag => Blank();
		internal static Bitmap transfer => Blank();
		internal static Bitmap up => Blank();
		internal static Bitmap user_go => Blank();
	}
}
