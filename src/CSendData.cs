/*
 * Loads one queued outgoing mail from a Shift_JIS file into the public fields, returning false
 * before setting any of them when the file has fewer than four lines or its address line has no at
 * sign.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace HeartyMail
{
	// 送信待ちのメール1通：1行目 宛名、2行目 アドレス、3行目 件名、4行目 添付ファイル（|区切り）、5行目から本文
	public class CSendData
	{
		public string FileName;
		public string ToName;
		public string ToAddress;
		public string Subject;
		public string Body;
		public List<string> TenpuFile = new List<string>();

		public bool SetData(string path)
		{
			string[] lines = System.IO.File.ReadAllLines(path, Encoding.GetEncoding("shift_jis"));
			if (lines.Length < 4 || lines[1].IndexOf('@') == -1) return false;
			FileName = path;
			ToName = lines[0];
			ToAddress = lines[1];
			Subject = lines[2];
			TenpuFile.AddRange(lines[3].Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries));
			// Lines from the fifth on are joined with CRLF, so a file of exactly four lines gives
			// an empty body.
			Body = string.Join("\r\n", lines, 4, lines.Length - 4);
			return true;
		}
	}
}
