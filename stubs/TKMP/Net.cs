// Stand-in for TKMP.DLL, which no registry serves: the POP3 and SMTP clients HeartyMail calls, handing the work on to MailKit.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using MailKit;
using MailKit.Net.Pop3;
using MailKit.Security;
using TKMP.Writer;

namespace TKMP
{
	public enum AuthenticationProtocols { None, Ssl3, Tls }

	public class MessageArgs : EventArgs
	{
		public string Message;
	}

	public delegate void MessageSendHandler(object sender, MessageArgs e);
	public delegate void MessageReceiveHandler(object sender, MessageArgs e);

	public class CertificateValidationArgs : EventArgs
	{
		public bool Cancel;
	}
}

namespace TKMP.Net
{
	public abstract class Client : IProtocolLogger
	{
		public AuthenticationProtocols AuthenticationProtocol;
		public event MessageSendHandler MessageSend;
		public event MessageReceiveHandler MessageReceive;
		protected MailService Service;
		private string host;
		private int port;

		protected Client(string host, int port)
		{
			this.host = host;
			this.port = port;
		}

		protected bool Open(Action logon)
		{
			Service.ServerCertificateValidationCallback = delegate { return true; };
			Service.Connect(host, port, AuthenticationProtocol == AuthenticationProtocols.Ssl3 ? SecureSocketOptions.SslOnConnect
				: AuthenticationProtocol == AuthenticationProtocols.Tls ? SecureSocketOptions.StartTls : SecureSocketOptions.None);
			try
			{
				logon();
			}
			catch (AuthenticationException)
			{
				return false;
			}
			return true;
		}

		public void Close()
		{
			if (Service.IsConnected) Service.Disconnect(true);
		}

		public IAuthenticationSecretDetector AuthenticationSecretDetector { get; set; }

		public void LogConnect(Uri uri)
		{
		}

		public void LogClient(byte[] buffer, int offset, int count)
		{
			foreach (string line in Lines(buffer, offset, count))
				if (MessageSend != null) MessageSend(this, new MessageArgs { Message = line });
		}

		public void LogServer(byte[] buffer, int offset, int count)
		{
			foreach (string line in Lines(buffer, offset, count))
				if (MessageReceive != null) MessageReceive(this, new MessageArgs { Message = line });
		}

		private static string[] Lines(byte[] buffer, int offset, int count)
		{
			return Encoding.ASCII.GetString(buffer, offset, count).Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
		}

		public void Dispose()
		{
		}
	}

	public class BasicPopLogon
	{
		public string User;
		public string PassWord;

		public BasicPopLogon(string user, string password)
		{
			User = user;
			PassWord = password;
		}
	}

	public class PopClient : Client
	{
		private BasicPopLogon logon;
		private Pop3Client pop;

		public PopClient(BasicPopLogon logon, string host, int port) : base(host, port)
		{
			this.logon = logon;
			Service = pop = new Pop3Client(this);
		}

		// USER/PASS: neither SASL nor APOP is tried.
		public bool Connect()
		{
			return Open(delegate
			{
				pop.AuthenticationMechanisms.Clear();
				pop.Capabilities &= ~Pop3Capabilities.Apop;
				pop.Authenticate(logon.User, logon.PassWord);
			});
		}

		public MailData[] MailDatas
		{
			get
			{
				IList<int> sizes = pop.GetMessageSizes();
				MailData[] arr = new MailData[sizes.Count];
				for (int i = 0; i < arr.Length; i++) arr[i] = new MailData(pop, i, sizes[i]);
				return arr;
			}
		}
	}

	public class DataReceiveArgs : EventArgs
	{
		public int ReadLength;
	}

	public delegate void DataReceiveHandler(object sender, DataReceiveArgs e);

	public class MailData : ITransferProgress
	{
		public int Length;
		public Stream HeaderStream;
		public Stream DataStream;
		public event DataReceiveHandler BodyDataReceive;
		private Pop3Client pop;
		private int index;

		internal MailData(Pop3Client pop, int index, int length)
		{
			this.pop = pop;
			this.index = index;
			Length = length;
		}

		public bool ReadHeader()
		{
			try
			{
				HeaderStream = pop.GetStream(index, true);
			}
			catch (Pop3CommandException)
			{
				return false;
			}
			return true;
		}

		public void ReadBody()
		{
			DataStream = pop.GetStream(index, false, default(System.Threading.CancellationToken), this);
		}

		public void Delete()
		{
			pop.DeleteMessage(index);
		}

		public void Report(long bytesTransferred, long totalSize)
		{
			Report(bytesTransferred);
		}

		public void Report(long bytesTransferred)
		{
			if (BodyDataReceive != null) BodyDataReceive(this, new DataReceiveArgs { ReadLength = (int)bytesTransferred });
		}
	}

	public interface ISmtpLogon
	{
		void Logon(MailKit.Net.Smtp.SmtpClient smtp);
	}

	public class AuthLogin : ISmtpLogon
	{
		private string user;
		private string password;

		public AuthLogin(string user, string password)
		{
			this.user = user;
			this.password = password;
		}

		public void Logon(MailKit.Net.Smtp.SmtpClient smtp)
		{
			smtp.Authenticate(new SaslMechanismLogin(user, password));
		}
	}

	public class SmtpClient : Client
	{
		private ISmtpLogon logon;
		private MailKit.Net.Smtp.SmtpClient smtp;

		public SmtpClient(string host, int port) : this(host, port, null)
		{
		}

		public SmtpClient(string host, int port, ISmtpLogon logon) : base(host, port)
		{
			this.logon = logon;
			Service = smtp = new MailKit.Net.Smtp.SmtpClient(this);
		}

		public int TimeOutInterval
		{
			get { return smtp.Timeout; }
			set { smtp.Timeout = value; }
		}

		public bool Connect()
		{
			return Open(delegate { if (logon != null) logon.Logon(smtp); });
		}

		public void SendMail(MailWriter mw)
		{
			smtp.Send(mw.Message(), mw.Address(mw.FromAddress), mw.ToAddressList.ConvertAll(mw.Address));
		}
	}
}
