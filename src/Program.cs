/*
 * Runs the mail form, send-only when the first argument is "send".
 */
using System;
using System.Windows.Forms;

namespace HeartyMail
{
	static class Program
	{
		[STAThread]
		static void Main(string[] args)
		{
			bool os = args.Length > 0 && args[0] == "send";
			Application.Run(new Form1(os));
		}
	}
}
