/*
 * Queues Shift_JIS mail files and writes HeartyMail.ini into the base directory, where Option.Read
 * looks for it. Each test runs the form until it closes, then checks the text in mail.msg, the
 * data folders and how many messages the server still holds. POP3 is on 1110 and SMTP on 2525,
 * with further ports for the TLS and refusal cases. The constructor wipes the data folder and
 * empties the mailbox, and tests run one at a time because they all share that folder, the ini
 * file and the mailbox.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using MailKit.Net.Pop3;
using MimeKit;
using MimeKit.Utils;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HeartyMail.Tests
{
	// Runs Form1 as the program does, against stubs/mailserver (mailbox hearty@localhost).
	public class FormTests
	{
		static readonly Encoding Sjis = Encoding.GetEncoding("shift_jis");
		readonly string data = Path.Combine(Path.GetTempPath(), "heartymail-tests");

		public FormTests()
		{
			if (Directory.Exists(data)) Directory.Delete(data, true);
			Directory.CreateDirectory(Path.Combine(data, "SendMail"));
			Server(true);
		}

		/// <summary>
		/// Returns the message count found at login; with clear set, it also marks every message
		/// deleted, and the server carries this out when Disconnect(true) ends the session.
		/// </summary>
		static int Server(bool clear)
		{
			using (Pop3Client pop = new Pop3Client())
			{
				pop.Connect("localhost", 1110, MailKit.Security.SecureSocketOptions.None);
				pop.Authenticate("hearty", "hearty");
				int count = pop.Count;
				if (clear && count > 0) pop.DeleteMessages(0, count);
				pop.Disconnect(true);
				return count;
			}
		}

		/// <summary>
		/// Settings in ini follow the fixed lines, and Option.Read applies lines in order, so the
		/// later value wins: "SmtpPort=1587" leaves SmtpPort at 1587, not 2525.
		/// </summary>
		string Run(string ini, bool onlySend = false)
		{
			System.IO.File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HeartyMail.ini"),
				"DataFolder=" + data + "\nUserName=ハーティ\nMailAddress=hearty@localhost\nPopServerName=localhost\nPop3Port=1110\n"
				+ "PopAcount=hearty\nPopPassWord=hearty\nSmtpServerName=localhost\nSmtpPort=2525\n" + ini, Sjis);
			Application.Run(new Form1(onlySend));
			return System.IO.File.ReadAllText(Path.Combine(data, "mail.msg"), Sjis);
		}

		/// <summary>
		/// Writes a queue file in the layout CSendData.SetData reads; an address such as "nowhere@"
		/// still passes its at-sign check.
		/// </summary>
		void Queue(string name, string address, string tenpu = "")
		{
			System.IO.File.WriteAllText(Path.Combine(data, "SendMail", name), "相手\n" + address + "\n件名" + name + "\n" + tenpu + "\n本文1\n本文2\n", Sjis);
		}

		string[] Files(string folder)
		{
			return Directory.GetFiles(Path.Combine(data, folder)).Select(Path.GetFileName).ToArray();
		}

		/// <summary>
		/// Puts a hand-made raw mail into the mailbox over SMTP, bypassing Form1, so the test
		/// controls headers such as Date and Content-Type.
		/// </summary>
		static void Deliver(string raw)
		{
			using (MailKit.Net.Smtp.SmtpClient smtp = new MailKit.Net.Smtp.SmtpClient())
			{
				smtp.Connect("localhost", 2525, MailKit.Security.SecureSocketOptions.None);
				smtp.Send(MimeMessage.Load(new MemoryStream(Sjis.GetBytes(raw))));
				smtp.Disconnect(true);
			}
		}

		[Fact]
		public void SendsQueuedMailAndReceivesItWithItsAttachment()
		{
			byte[] bytes = { 0, 1, 2, 255, 13, 10, 46 };
			string tenpu = Path.Combine(data, "添付.bin");
			System.IO.File.WriteAllBytes(tenpu, bytes);
			Queue("a.ml", "hearty@localhost", tenpu);
			Queue("bad.ml", "nowhere@");
			// a.ml goes to the mailbox and comes back, while bad.ml fails to send, so both
			// messages appear, the send failure first.
			Assert.Equal("送信できませんでしたメールが来ていました！", Run(""));
			Assert.Equal(new[] { "a.ml" }, Files("SentMail"));
			Assert.Equal(new[] { "bad.ml" }, Files("SendMail"));
			string name = Path.GetFileNameWithoutExtension(Files("RecieveMail").Single());
			// Received files are named by the mail's Date as yyyyMMddHHmmss plus a suffix. The
			// saved file's fourth line is that date in DateTime.ToString form, and attachments go
			// under 添付Files in a folder of the same base name.
			string date = DateTime.ParseExact(name.Substring(0, 14), "yyyyMMddHHmmss", null).ToString();
			Assert.Equal("ハーティ\r\nhearty@localhost\r\n件名a.ml\r\n" + date + "\r\n本文1\r\n本文2\r\n",
				System.IO.File.ReadAllText(Path.Combine(data, "RecieveMail", name + ".ml"), Sjis));
			Assert.Equal(bytes, System.IO.File.ReadAllBytes(Path.Combine(data, "添付Files", name, "添付.bin")));
		}

		[Fact]
		public void SendOnlyReceivesNothing()
		{
			Queue("a.ml", "hearty@localhost");
			Assert.Equal("", Run("", true));
			Assert.Equal(new[] { "a.ml" }, Files("SentMail"));
			Assert.Empty(Files("RecieveMail"));
			Assert.Equal(1, Server(false));
		}

		[Theory]
		[InlineData("SmtpPort=1587\nSmtpS=2\nPop3Port=1995\nPop3S=1\n")]
		[InlineData("SmtpPort=1465\nSmtpS=1\nPop3S=2\n")]
		public void LogsInOverTls(string ini)
		{
			Queue("a.ml", "hearty@localhost");
			Assert.Equal("メールが来ていました！", Run("SmtpAcount=hearty\nSmtpPassWord=hearty\n" + ini));
			Assert.Equal(new[] { "a.ml" }, Files("SentMail"));
			Assert.Single(Files("RecieveMail"));
		}

		/// <summary>
		/// In every row the queued mail stays in SendMail; the last row shows that a bad POP3 port
		/// still stops sending in send-only mode.
		/// </summary>
		[Theory]
		[InlineData("SmtpPort=1587\nSmtpAcount=hearty\nSmtpPassWord=wrong\n", false, "送信できませんでした")]
		[InlineData("SmtpPort=1999\n", false, "送信サーバー接続時ソケットエラー発生")]
		[InlineData("PopPassWord=wrong\n", false, "受信サーバーに接続できませんでした 送信できませんでした")]
		[InlineData("Pop3Port=1999\n", false, "受信サーバーに接続できませんでした 送信できませんでした")]
		[InlineData("Pop3Port=1999\n", true, "送信できませんでした")]
		public void ReportsServersThatRefuse(string ini, bool onlySend, string msg)
		{
			Queue("a.ml", "hearty@localhost");
			Assert.Equal(msg, Run(ini, onlySend));
			Assert.Equal(new[] { "a.ml" }, Files("SendMail"));
		}

		[Theory]
		[InlineData("DeleteMail=true\n", "", 0)]
		[InlineData("DeleteMail=true\nTenpuNotDel=true\n", "添付", 1)]
		public void DeletesByTheSettings(string ini, string tenpu, int left)
		{
			if (tenpu != "") System.IO.File.WriteAllText(tenpu = Path.Combine(data, tenpu), "x");
			Queue("a.ml", "hearty@localhost", tenpu);
			Run(ini);
			Run(ini);
			Assert.Equal(left, Server(false));
		}

		// A mail without Content-Type is read as Shift_JIS; one older than DeletePastDays is deleted; one without Date is received.
		[Fact]
		public void DeletesOldMailAndReadsUntypedTextAsShiftJis()
		{
			DateTime old = DateTime.Now.AddDays(-10);
			Deliver("From: 山田 <yamada@example.com>\r\nTo: hearty@localhost\r\nSubject: old\r\nDate: " + DateUtils.FormatDate(old) + "\r\n\r\n昔の本文\r\n");
			Deliver("From: sato@example.com\r\nTo: hearty@localhost\r\nSubject: no date\r\n\r\nbody\r\n");
			Queue("a.ml", "hearty@localhost");
			Assert.Equal("メールが来ていました！", Run("DeletePastDays=5\n"));
			// Three messages reached the mailbox (two delivered, plus a.ml); removing the
			// ten-day-old one leaves 2.
			Assert.Equal(2, Server(false));
			Assert.Single(Files("RecieveMail"), f => f.EndsWith("sato.ml"));
			// The file is named from the Date and the From local part; lines[4] is the first body
			// line, after name, address, subject and date.
			string[] lines = System.IO.File.ReadAllLines(Path.Combine(data, "RecieveMail", old.ToString("yyyyMMddHHmmss") + "yamada.ml"), Sjis);
			Assert.Equal("昔の本文", lines[4]);
		}

		[Theory]
		[InlineData("RecieveMail")]
		[InlineData("DelMail")]
		public void SkipsMailAlreadyReceived(string folder)
		{
			DateTime date = new DateTime(2026, 1, 2, 3, 4, 5);
			Deliver("From: yamada@example.com\r\nTo: hearty@localhost\r\nSubject: s\r\nDate: " + DateUtils.FormatDate(date) + "\r\n\r\nbody\r\n");
			Directory.CreateDirectory(Path.Combine(data, folder));
			System.IO.File.WriteAllText(Path.Combine(data, folder, "20260102030405yamada.ml"), "old");
			// A file already in RecieveMail or DelMail under the name the mail would get makes the
			// form skip it: the file keeps "old" and no new-mail message is returned.
			Assert.Equal("", Run(""));
			Assert.Equal("old", System.IO.File.ReadAllText(Path.Combine(data, folder, "20260102030405yamada.ml")));
			Assert.Equal(folder == "RecieveMail" ? 1 : 0, Files("RecieveMail").Length);
		}

		/// <summary>
		/// Subclasses Form1 only to reach GetAddressAndName, which must therefore be visible to
		/// derived classes.
		/// </summary>
		class AddressForm : Form1
		{
			public AddressForm() : base(false)
			{
			}

			public string Get(string from)
			{
				CAddress ca = GetAddressAndName(from);
				return ca.Address + "|" + ca.Name;
			}
		}

		[Fact]
		public void SplitsAddressAndName()
		{
			using (AddressForm form = new AddressForm())
			{
				Assert.Equal("a@b|Name", form.Get("Name <a@b>"));
				Assert.Equal("a@b|Name", form.Get("\"Name\" <a@b>"));
				Assert.Equal("a@b|Name", form.Get("a@b (Name)"));
				Assert.Equal("a@b|a@b", form.Get("a@b"));
			}
		}
	}
}
