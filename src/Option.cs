/*
 * Resets every setting to its default, then overrides any field named on a name=value line of the
 * Shift_JIS HeartyMail.ini in the program's folder, and last creates the three mail folders under
 * DataFolder.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace HeartyMail
{
	// 設定：プログラムのフォルダの HeartyMail.ini（1行に 名前=値）
	public class Option
	{
		public static string DataFolder, UserName, MailAddress;
		public static string PopServerName, PopAcount, PopPassWord;
		public static string SmtpServerName, SmtpAcount, SmtpPassWord;
		public static int Pop3Port, Pop3S, SmtpPort, SmtpS, DeletePastDays;
		public static bool DeleteMail, TenpuNotDel;

		public static void Read()
		{
			string folder = AppDomain.CurrentDomain.BaseDirectory;
			DataFolder = folder.TrimEnd('/', '\\');
			UserName = MailAddress = PopServerName = PopAcount = PopPassWord = SmtpServerName = SmtpAcount = SmtpPassWord = "";
			Pop3Port = 110;
			SmtpPort = 25;
			Pop3S = SmtpS = 0;
			DeletePastDays = 9999;
			DeleteMail = TenpuNotDel = false;
			string path = Path.Combine(folder, "HeartyMail.ini");
			if (System.IO.File.Exists(path))
			{
				foreach (string line in System.IO.File.ReadAllLines(path, Encoding.GetEncoding("shift_jis")))
				{
					int i = line.IndexOf('=');
					FieldInfo fi = i > 0 ? typeof(Option).GetField(line.Substring(0, i).Trim()) : null;
					// Keys are matched by name to public static fields through reflection, so
					// unknown keys and lines with no key are skipped. A value that fails
					// conversion to the field's type, such as Pop3Port=abc, throws.
					if (fi != null) fi.SetValue(null, Convert.ChangeType(line.Substring(i + 1).Trim(), fi.FieldType));
				}
			}
			// Runs after the ini is read, so a DataFolder set there is the one used.
			foreach (string s in new string[] { "SendMail", "SentMail", "RecieveMail" })
				Directory.CreateDirectory(DataFolder + "\\" + s);
		}
	}
}
