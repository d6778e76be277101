// Stand-in for TKMP.DLL, which no registry serves: the mail writer and reader HeartyMail calls, handing the work on to MimeKit.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using MimeKit;

namespace TKMP.Writer
{
	public interface IPart
	{
	}

	public class TextPart : MimeKit.TextPart, IPart
	{
		public TextPart(string text) : base("plain")
		{
			Text = text;
		}
	}

	public class FilePart : MimePart, IPart
	{
		public FilePart(string path) : base(MimeTypes.GetMimeType(path))
		{
			Content = new MimeContent(new MemoryStream(System.IO.File.ReadAllBytes(path)));
			ContentTransferEncoding = ContentEncoding.Base64;
			FileName = Path.GetFileName(path);
		}
	}

	public class MultiPart : Multipart, IPart
	{
		public MultiPart(IPart[] parts) : base("mixed")
		{
			foreach (IPart part in parts) Add((MimeEntity)part);
		}
	}

	public class MailWriter
	{
		public bool MailAddressValidate = true;
		public string FromAddress;
		public List<string> ToAddressList = new List<string>();
		public IPart MainPart;
		public HeaderList Headers = new HeaderList();

		internal MimeMessage Message()
		{
			MimeMessage message = new MimeMessage();
			foreach (Header header in Headers) message.Headers.Replace(header);
			message.Body = (MimeEntity)MainPart;
			return message;
		}

		internal MailboxAddress Address(string address)
		{
			ParserOptions options = new ParserOptions();
			options.AddressParserComplianceMode = MailAddressValidate ? RfcComplianceMode.Strict : RfcComplianceMode.Looser;
			return MailboxAddress.Parse(options, address);
		}
	}
}

namespace TKMP.Reader
{
	public class File
	{
		private MimePart part;

		internal File(MimePart part)
		{
			this.part = part;
		}

		public string FileName
		{
			get { return part.FileName; }
		}

		public void FileSave(string folder)
		{
			using (Stream stream = System.IO.File.Create(folder + FileName)) part.Content.DecodeTo(stream);
		}
	}

	public class MailReader
	{
		public HeaderList HeaderCollection;
		public string EncodeCharset;
		public List<File> FileCollection = new List<File>();
		private MimeMessage message;

		public MailReader(Stream stream, bool headerOnly)
		{
			message = MimeMessage.Load(stream);
			HeaderCollection = message.Headers;
			if (!headerOnly)
				foreach (MimePart part in message.Attachments.OfType<MimePart>()) FileCollection.Add(new File(part));
		}

		// A text part that declares no charset is read in EncodeCharset when one is set.
		// MimeKit gives the text with LF line breaks; the mail's own are CRLF.
		public string MainText
		{
			get
			{
				MimeKit.TextPart text = message.BodyParts.OfType<MimeKit.TextPart>().FirstOrDefault(p => !p.IsAttachment);
				if (text == null) return "";
				bool useCharset = EncodeCharset != null && text.ContentType.Charset == null;
				return (useCharset ? text.GetText(Encoding.GetEncoding(EncodeCharset)) : text.Text).Replace("\n", "\r\n");
			}
		}
	}
}
