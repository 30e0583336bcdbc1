/*
 * Static helpers for the program's folder, reading and writing XML values, byte arrays and hex
 * text, images and time spans. The typed GetXmlNodeData overloads all pass through one private
 * generic method: it reads the node text as a string, then runs the matching TryParse and returns
 * the caller's default when the node is missing or the text does not parse. AddXmlNode writes a
 * value through its ToString, so a bool written as "True" reads back through bool.TryParse.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Xml;

namespace FenviVo.Generic
{
	public class Util
	{
		/// <summary>
		/// Folder of the running program, without a trailing separator.
		/// </summary>
		public static string WorkingDir
		{
			// Trimming the separator lets callers append paths that begin with one, as in
			// WorkingDir + "\\res\\error.png".
			get { return AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/'); }
		}

		public static XmlNode GetXmlNode(XmlNode node, string path)
		{
			// The path is an XPath expression, and the result is null when nothing matches.
			return node.SelectSingleNode(path);
		}

		public static string GetXmlNodeData(XmlNode node, string path)
		{
			return GetXmlNodeData(node, path, "");
		}

		public static string GetXmlNodeData(XmlNode node, string path, string def)
		{
			// A null node gives the default instead of throwing.
			XmlNode n = (node == null) ? null : node.SelectSingleNode(path);
			return (n == null) ? def : n.InnerText;
		}

		private delegate bool Parser<T>(string text, out T value);

		/// <summary>
		/// The node's text parsed, or the default when the node is missing or does not parse.
		/// </summary>
		private static T GetXmlNodeData<T>(XmlNode node, string path, T def, Parser<T> parse)
		{
			T val;
			// A missing node yields "", which none of the parsers used here accept, so the default
			// is returned; "abc" read as an int also gives def.
			return parse(GetXmlNodeData(node, path, ""), out val) ? val : def;
		}

		public static bool GetXmlNodeData(XmlNode node, string path, bool def)
		{
			return GetXmlNodeData(node, path, def, bool.TryParse);
		}

		public static int GetXmlNodeData(XmlNode node, string path, int def)
		{
			return GetXmlNodeData(node, path, def, int.TryParse);
		}

		public static ushort GetXmlNodeData(XmlNode node, string path, ushort def)
		{
			return GetXmlNodeData(node, path, def, ushort.TryParse);
		}

		public static byte GetXmlNodeData(XmlNode node, string path, byte def)
		{
			return GetXmlNodeData(node, path, def, byte.TryParse);
		}

		public static ulong GetXmlNodeData(XmlNode node, string path, ulong def)
		{
			return GetXmlNodeData(node, path, def, ulong.TryParse);
		}

		/// <summary>
		/// Appends an element holding the value's text (empty for null).
		/// </summary>
		public static void AddXmlNode(XmlNode parent, string name, object value)
		{
			XmlNode node = parent.OwnerDocument.CreateElement(name);
			node.InnerText = (value == null) ? "" : value.ToString();
			parent.AppendChild(node);
		}

		public static int GetXmlNodeAttributeValue(XmlNode node, string name, int def)
		{
			int val;
			XmlAttribute attr = node.Attributes[name];
			// A missing attribute or non-integer text gives def.
			return (attr != null && int.TryParse(attr.Value, out val)) ? val : def;
		}

		public static bool IsStringEmpty(string s)
		{
			return (s == null) || (s.Length == 0);
		}

		/// <summary>
		/// "john@streaming.example" gives "john".
		/// </summary>
		public static string UndecorateLogin(string login)
		{
			if (login == null) return "";
			int at = login.IndexOf('@');
			// A login without '@' comes back unchanged; "@x" gives "".
			return (at >= 0) ? login.Substring(0, at) : login;
		}

		public static void CopyArray(byte[] src, int srcIndex, byte[] dst, int dstIndex, int length)
		{
			Array.Copy(src, srcIndex, dst, dstIndex, length);
		}

		public static bool CompareByteArrays(byte[] a, byte[] b)
		{
			// Two nulls compare unequal, as do null and an empty array.
			if (a == null || b == null || a.Length != b.Length) return false;
			for (int i = 0; i < a.Length; i++)
				if (a[i] != b[i]) return false;
			return true;
		}

		public static string ByteArray2HexString(byte[] arr)
		{
			return ByteArray2HexString(arr, "");
		}

		public static string ByteArray2HexString(byte[] arr, string separator)
		{
			if (arr == null) return "";
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < arr.Length; i++)
			{
				if (i > 0) sb.Append(separator);
				// "X2" gives two upper-case digits per byte, so {10, 255} with separator ":" gives
				// "0A:FF".
				sb.Append(arr[i].ToString("X2"));
			}
			return sb.ToString();
		}

		/// <summary>
		/// An empty string gives null, the value ByteArray2HexString writes as empty.
		/// </summary>
		public static byte[] HexString2ByteArray(string hex)
		{
			if (IsStringEmpty(hex)) return null;
			// An odd length drops the last character ("ABC" gives one byte), and non-hex
			// characters make Convert.ToByte throw.
			byte[] arr = new byte[hex.Length / 2];
			for (int i = 0; i < arr.Length; i++)
				arr[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
			return arr;
		}

		public static long DateTimeToUnixMilliseconds(DateTime time)
		{
			// Local times are converted to UTC first, and the cast drops fractional milliseconds.
			return (long)time.ToUniversalTime().Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
		}

		/// <summary>
		/// Scales the image to fit width x height, keeping its proportions.
		/// </summary>
		public static Image Scale(Image img, int width, int height)
		{
			// The smaller ratio fits both bounds: 200x100 into 50x50 gives 0.25 and a 50x25
			// bitmap; Math.Max keeps each side at least one pixel.
			double ratio = Math.Min((double)width / img.Width, (double)height / img.Height);
			Bitmap bmp = new Bitmap(Math.Max(1, (int)(img.Width * ratio)), Math.Max(1, (int)(img.Height * ratio)));
			using (Graphics g = Graphics.FromImage(bmp))
			{
				g.DrawImage(img, 0, 0, bmp.Width, bmp.Height);
			}
			return bmp;
		}

		/// <summary>
		/// Null when the bytes are no image.
		/// </summary>
		public static Image ByteArray2Image(byte[] data)
		{
			try
			{
				// Null data also ends in the catch, because MemoryStream rejects a null array.
				return Image.FromStream(new MemoryStream(data));
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// "01:02:03" for one hour, two minutes and three seconds.
		/// </summary>
		public static string FormatTimeSpan(TimeSpan span)
		{
			// TotalHours lets hours pass 24, so 26 hours gives "26:00:00".
			return string.Format("{0:00}:{1:00}:{2:00}", (int)span.TotalHours, span.Minutes, span.Seconds);
		}
	}
}
