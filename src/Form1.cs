/*
 * Runs one unattended mail cycle for a small form: once the form is shown, a one-shot timer
 * connects to POP3, sends every queued message over SMTP, and then, unless OnlySend is set,
 * reconnects to POP3 to download new mail. Downloaded messages are saved as Shift_JIS text records
 * under Option.DataFolder, with attachments in per-message folders, and server copies are deleted
 * according to the Option settings. Progress goes to the text box and progress bars. At the end
 * the outcome is written to mail.msg and the form closes itself.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.IO;

using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using TKMP;
using TKMP.Net;
using TKMP.Writer;
using TKMP.Reader;

namespace HeartyMail
{
	public partial class Form1 : Form
	{
		/// <summary>
		/// When true, the receive pass after sending is skipped and only send-related error text is
		/// reported.
		/// </summary>
		public bool OnlySend;
        /// <summary>
        /// Set once any message is actually downloaded, so that mail.msg gets the new-mail notice.
        /// </summary>
        private bool MailAri;
		/// <summary>
		/// Holds the live POP3 connection only between a successful ConnectPop3 and the matching
		/// Close; it is null otherwise.
		/// </summary>
		private PopClient PopClient;

		/// <summary>
		/// Empty means no error so far. Timer_Tick writes a generic message only if nothing more
		/// specific was recorded earlier.
		/// </summary>
		private string ErrorMsg = "";

		public Form1(bool os)
		{
			OnlySend = os;
			InitializeComponent();
			// Loads the settings that every later step reads through Option.
			Option.Read();
		}

		private void Form1_Shown(object sender, EventArgs e)
		{
			// Starting the timer here, not in the constructor, lets the form paint before the
			// blocking network work begins on the UI thread.
			Timer.Enabled = true;
		}

		private void Timer_Tick(object sender, System.EventArgs e)
		{
			// Disabled first so the one-second timer cannot fire again while this long tick is
			// still running; the cycle runs exactly once.
			Timer.Enabled = false;
			if (!ConnectPop3())
			{
				if(OnlySend)
				    ErrorMsg = "送信できませんでした";
				else
				    ErrorMsg = "受信サーバーに接続できませんでした 送信できませんでした";
			}
			else
			{
				// The first POP3 connection only gates sending. It is closed before SMTP, and a
				// fresh one is opened later for receiving.
				PopClient.Close();
				PopClient = null;
				bool err = false;
				try
				{
					if (!SendSyori())
					{
						err = true;
					}
				}
				catch
				{
					err = true;
				}
				if(err)
				{
					if(ErrorMsg == "") ErrorMsg = "送信できませんでした";
				}
				else
				{
				    if (!OnlySend)
				    {
					    if(!ConnectPop3())
					    {
						    if(ErrorMsg == "") ErrorMsg = "受信サーバーに接続できませんでした";
					    }
					    else
					    {
				            RecieveSyori();
					        PopClient.Close();
					        PopClient = null;
					    }
				    }
				}
			}
			// Overwrites mail.msg on every run, so it holds only this run's error and new-mail
			// text, or nothing at all.
			StreamWriter sw = new StreamWriter(Option.DataFolder + "\\mail.msg", false, Encoding.GetEncoding("shift_jis"));
            if (ErrorMsg != "")  sw.Write(ErrorMsg);
            {
              if (MailAri) sw.Write("メールが来ていました！");
            }
			sw.Close();
			// Closes the form after one cycle, which ends the visible run.
			Close();
		}

		protected bool RecieveSyori()
		{
			MailData[] arr = PopClient.MailDatas;
			RecieveProgress.Maximum = arr.Length;
			RecieveProgress.Value = 0;
			AddMessage("受信数  " + arr.Length.ToString());
			// Walks the server list from the highest index down. Together with the break below, it
			// stops at the first message already stored once deletion is off.
			for(int ii=arr.Length-1 ;ii>=0;ii--)
			{
				RecieveProgress.Value += 1;
				MailData md = arr[ii];
				if (!md.ReadHeader())
				{
					AddMessage("データ受信に失敗しました");
					continue;
				}
				string subject,contentType;
				bool tenpu = false;
				string from,statas;
				Stream stream = md.HeaderStream;
				MailReader mr = new MailReader(stream, true);
				subject = mr.HeaderCollection["Subject"];
				from = mr.HeaderCollection["From"];
				statas = mr.HeaderCollection["Status"];
				CAddress ca = GetAddressAndName(from);
				from = ca.Address;
				string name = ca.Name;
				contentType = mr.HeaderCollection["Content-Type"];
				string dt = mr.HeaderCollection["Date"] ?? "";
				int d = dt.IndexOf('(');
				if (d != -1)
				{
					// Drops the parenthesised zone comment and the six characters before it; for
					// example, a header ending "+0900 (JST)" is cut just before "+0900 ".
					dt = dt.Substring(0, d - 6);
				}
				DateTime dt2;
				try
				{
					dt2 = DateTime.Parse(dt);
				}
				catch
				{
					// An unparsable date falls back to the current time, which still gives a
					// usable file name.
					dt2 = DateTime.Now;
				}
				// The file name is the timestamp plus the local part of the sender address.
				// Characters from kk become '_', so a local part "a.b" adds "a_b".
				string filename = dt2.ToString("yyyyMMddHHmmss");
				int gg = from.IndexOf('@');
				if (gg > 1)
				{
					string kk = "<>,./[]:;*+/!#$%&'(){}\"";
					for (int jj = 0; jj < gg; jj++)
					{
						char vv = from[jj];
						for (int ll = 0; ll < kk.Length; ll++)
						{
							if (vv == kk[ll]) { vv = '_'; break; }
						}
						filename += vv;
					}
				}
				string path = Option.DataFolder + "\\RecieveMail\\" + filename + ".ml";
				string sp = Option.DataFolder + "\\DelMail\\" + filename + ".ml";
				// A record in either RecieveMail or DelMail marks the message as already handled,
				// so it is not downloaded again.
				if (System.IO.File.Exists(path) || System.IO.File.Exists(sp))
				{
					AddMessage(name + "さんからのメール　スキップ");
					tenpu = Directory.Exists(Option.DataFolder + "\\添付Files\\" + filename);
					// With any deletion rule active, older messages are still checked for
					// deletion. Otherwise nothing further down the list is examined.
					if (Option.DeleteMail || Option.DeletePastDays !=9999)
					{
						DeleteCheck(md, dt2, tenpu);
					    continue;
					}
					else
						break;
				}
				AddMessage(name + "さんからのメール　受信中");
				// The handler is attached only for this body read so that IngProgress tracks this
				// one message.
				md.BodyDataReceive += new DataReceiveHandler(MailData_DataReceive);
				IngProgress.Maximum = md.Length;
				IngProgress.Value = 0;
				md.ReadBody();
				MailReader mr2 = new MailReader(md.DataStream, false);
				md.BodyDataReceive -= new DataReceiveHandler(MailData_DataReceive);
				// A message with no Content-Type header is decoded as Shift_JIS.
				if (contentType == null) mr2.EncodeCharset = "sjis";
				string mainText = mr2.MainText;
				if (mr2.FileCollection.Count > 0) tenpu = true;

                // Record layout: sender name, address, subject and date, each on its own CRLF
                // line, followed by the body.
                StreamWriter sw = new StreamWriter(path, false, Encoding.GetEncoding("shift_jis"));
				sw.Write(name + "\r\n");
				sw.Write(from + "\r\n");
				sw.Write(subject + "\r\n");
				sw.Write(dt2.ToString() + "\r\n");
				sw.Write(mainText);
				sw.Write("\r\n");
				sw.Close();
				if (tenpu)
				{
					string path2 = Option.DataFolder + "\\添付Files\\" + filename;
					DirectoryInfo di = new DirectoryInfo(path2);
					di.Create();
					foreach (TKMP.Reader.File file in mr2.FileCollection)
					{
						AddMessage("    添付ファイル " + file.FileName);
						file.FileSave(path2 + "\\");
					}
				}
                MailAri = true;
				DeleteCheck(md, dt2, tenpu);
			}
			return true;
		}

		private void DeleteCheck(MailData md, DateTime dt2, bool tenpu)
		{
			bool del = false;
			// With DeleteMail on, an attachment-bearing message is kept only when TenpuNotDel is
			// also set. Such a message still falls through to the age rule: with DeletePastDays
			// 30, a 31-day-old mail is deleted.
			if (!(Option.DeleteMail && Option.TenpuNotDel && tenpu))
			{
				if (Option.DeleteMail) del = true;
			}
			if (!del)
			{
				TimeSpan ts = DateTime.Now - dt2;
				if (ts.Days >= Option.DeletePastDays) del = true;
			}
			if (del) md.Delete();
		}

		protected CAddress GetAddressAndName(string from)
		{
			string address = "";
			string name = "";
			CAddress ca = new CAddress();
			int len = from.Length;
			if (from[len - 1] == '>')
			{
				bool b = false;
				int s;
				for (s=len-2 ; s >=0 ; s--)
				{
					if (from[s] == '<')
					{
						b = true;
						break;
					}
				}
				if(b)
				{
					address = from.Substring(s+1);
					address = address.Substring(0,address.Length-1);
					if(s>0) name = from.Substring(0,s);
				}
			}
			else if (from[len - 1] == ')')
			{
				bool b = false;
				int s;
				for (s = len - 2; s >= 0; s--)
				{
					if (from[s] == '(')
					{
						b = true;
						break;
					}
				}
				if (b)
				{
					address = from.Substring(s + 1);
					address = address.Substring(0, address.Length - 1);
					if (s > 0) name = from.Substring(0, s);
				}
			}
			else
			{
				address = from;
			}
			if(name != "")
			{
				name = name.Trim();
				// Surrounding double quotes are stripped only when something lies between them.
				if (name.Length > 2 && name[0] == '"' && name[name.Length - 1] == '"')
					name = name.Substring(1,name.Length-2);
			}
			if (name == "") name = address;
			if (address.IndexOf('@') > 0) { ca.Address = address; ca.Name = name; }
			else { ca.Address = name; ca.Name = address; }
			return ca;
		}

		protected bool SendSyori()
		{
			string path = Option.DataFolder + @"\SendMail";
			string[] files = Directory.GetFiles(path, "*.ml", SearchOption.TopDirectoryOnly);
			// An empty queue counts as success, so receiving still runs.
			if (files.Length == 0) return true;
			List<CSendData> listCSD = new List<CSendData>();
			foreach(string s in files)
			{
				CSendData sd = new CSendData();
				// SetData decides which queue files are usable; files it rejects stay in SendMail
				// untouched.
				if (sd.SetData(s)) listCSD.Add(sd);
			}
			if (listCSD.Count == 0) return true;
			string server = Option.SmtpServerName;
			int port = Option.SmtpPort;
			string acount = Option.SmtpAcount;
			string password = Option.SmtpPassWord;
			ISmtpLogon smtpLogon;
			SmtpClient smtp;
			if (acount == "")
				smtp = new SmtpClient(server, port);
			else
			{
				smtpLogon = new AuthLogin(acount,password);
				smtp = new SmtpClient(server, port, smtpLogon);
			}
			// SmtpS 1 selects SSL3 and 2 selects TLS; any other value leaves the client default.
			if (Option.SmtpS == 1)
			{
				smtp.AuthenticationProtocol = AuthenticationProtocols.Ssl3;
			}
			else if (Option.SmtpS == 2)
			{
				smtp.AuthenticationProtocol = AuthenticationProtocols.Tls;
			}
			smtp.MessageReceive += new MessageReceiveHandler(smtp_MessageReceive);
			smtp.MessageSend += new MessageSendHandler(smtp_MessageSend);
			try
			{
			    if (!smtp.Connect())
			    {
				    return false;
			    }
			}
			catch
			{
				ErrorMsg = "送信サーバー接続時ソケットエラー発生";
				return false;
			}
			string svroot = Option.DataFolder + @"\SentMail\";
			SendProgress.Maximum = listCSD.Count;
			SendProgress.Value = 0;
			foreach(CSendData m in listCSD)
			{
				SendProgress.Value += 1;
				SendProgress.Refresh();
				AddMessage(m.ToName + "さんに送信中");
				MailWriter mw = new MailWriter();
				mw.MailAddressValidate = false;
				mw.FromAddress = Option.MailAddress;
				mw.ToAddressList.Add(m.ToAddress);
				// Without attachments the body is a single text part. Otherwise the text part
				// comes first, followed by one FilePart per attachment path.
				if (m.TenpuFile.Count == 0)
				{
				    TextPart tp = new TextPart(m.Body);
				    mw.MainPart = tp;
				}
				else
				{
					IPart[] Parts = new IPart[m.TenpuFile.Count+1];
					Parts[0] = new TextPart(m.Body);
					int jj = 0;
					foreach(string ss in m.TenpuFile)
					{
						jj++;
						FilePart fp = new FilePart(ss);
						Parts[jj] = fp;
					}
					MultiPart mtp = new MultiPart(Parts);
					mw.MainPart = mtp;
				}
				mw.Headers.Add("From", Option.UserName + " <" + Option.MailAddress + ">");
				mw.Headers.Add("To", m.ToAddress);
				mw.Headers.Add("Subject", m.Subject);
				mw.Headers.Add("X-Mailer", "HeartyMailer");
				try
				{
				    smtp.TimeOutInterval = 200000;
				    smtp.SendMail(mw);
					string fname = System.IO.Path.GetFileName(m.FileName);
					// The queue file is moved to SentMail only after SendMail returns, so a failed
					// message stays queued for the next run.
					System.IO.File.Move(m.FileName,  svroot + "\\" + fname);
				}
				catch
				{
					// A single failure sets the error but does not stop the loop, and the method
					// still returns true.
					ErrorMsg = "送信できませんでした";
				}
			}
			smtp.Close();
			return true;
		}

		private void smtp_CertificateValidation(object sender, CertificateValidationArgs e)
		{
			e.Cancel = false;
		}

		private void smtp_MessageReceive(object sender, MessageArgs e)
		{
		}

		private void smtp_MessageSend(object sender, MessageArgs e)
		{
		}
		private void AddMessage(string m)
		{
			// The tick runs on the UI thread without pumping messages, so Refresh forces each line
			// to paint immediately.
			textBox1.Text = textBox1.Text + m + "\r\n";
			textBox1.Refresh();
		}
		protected bool ConnectPop3()
		{
			BasicPopLogon l = new BasicPopLogon(Option.PopAcount, Option.PopPassWord);
			int port = Option.Pop3Port;
			// Each call replaces the field with a new client. On failure the client is closed and
			// nulled, so callers use PopClient only after true.
			PopClient = new PopClient(l, Option.PopServerName, port);
			if (Option.Pop3S == 1)
			{
				PopClient.AuthenticationProtocol = AuthenticationProtocols.Ssl3;
			}
			if (Option.Pop3S == 2)
			{
				PopClient.AuthenticationProtocol = AuthenticationProtocols.Tls;
			}
			PopClient.MessageReceive += new MessageReceiveHandler(PopClient_MessageReceive);
			PopClient.MessageSend += new MessageSendHandler(PopClient_MessageSend);
			try
			{
			    if (!PopClient.Connect())
			    {
					AddMessage("接続失敗");
					PopClient.Close();
					PopClient = null;
				    return false;
			    }
			    AddMessage("接続成功");
			}
			catch
			{
				ErrorMsg = "受信サーバー接続時ソケットエラー発生";
				AddMessage("接続失敗");
				PopClient.Close();
				PopClient = null;
				return false;
			}

			return true;
		}
		private void pop_CertificateValidation(object sender, CertificateValidationArgs e)
		{
			e.Cancel = false;
		}

		private void MailData_DataReceive(object sender, DataReceiveArgs e)
		{
			MailData md = (MailData)sender;
			// ProgressBar throws when Value exceeds Maximum, so a read that overruns md.Length is
			// clamped.
			if (e.ReadLength > IngProgress.Maximum)
			{
				IngProgress.Value = IngProgress.Maximum;
				return;
			}
			IngProgress.Value = e.ReadLength;
		}
		private void PopClient_MessageReceive(object sender, MessageArgs e)
		{
			// Re-invokes on the UI thread when raised from another thread; after that the handler
			// does nothing.
			if (InvokeRequired)
			{
				MessageReceiveHandler mh = new MessageReceiveHandler(PopClient_MessageReceive);
				Invoke(mh, new object[] { sender, e });
				return;
			}
		}

		private void PopClient_MessageSend(object sender, MessageArgs e)
		{
			if (InvokeRequired)
			{
				MessageSendHandler mh = new MessageSendHandler(PopClient_MessageSend);
				Invoke(mh, new object[] { sender, e });
				return;
			}
		}

		private void Form1_Load(object sender, EventArgs e)
		{
			Rectangle screen = System.Windows.Forms.Screen.PrimaryScreen.Bounds;
			// Centers the form horizontally on the primary screen and places it 150 pixels from
			// the top.
			this.Left = ( screen.Width - this.Width)/2;
			this.Top = 150;
		}
	}
}
