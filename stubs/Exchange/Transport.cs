// Stand-in for Exchange's transport agent API (Microsoft.Exchange.Data.Transport, .Routing, .Email and
// Microsoft.Exchange.Data.Mime), which no registry serves. Only the members the product's agents call, plus the
// two calls with which a host hands a message to an agent (RoutingAgent.RaiseSubmittedMessage and
// RaiseCategorizedMessage). Messages are real MIME, parsed and written by MimeKit.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MimeKit;
using Microsoft.Exchange.Data.Transport.Email;

namespace Microsoft.Exchange.Data.Transport
{
	/// <summary>The transport server an agent is created for.</summary>
	public class SmtpServer
	{
	}

	public struct RoutingAddress
	{
		private readonly string address;

		public RoutingAddress(string address)
		{
			this.address = address;
		}

		public override string ToString()
		{
			return address ?? string.Empty;
		}
	}

	public class EnvelopeRecipient
	{
		public EnvelopeRecipient(RoutingAddress address)
		{
			Address = address;
		}

		public RoutingAddress Address { get; }
	}

	/// <summary>
	/// A message in transport: its envelope (sender and recipients, taken from the From, To, Cc and Bcc headers when
	/// it is read) and its MIME content.
	/// </summary>
	public class MailItem
	{
		public MailItem(Stream mimeStream)
		{
			Message = new EmailMessage(MimeMessage.Load(mimeStream));
			var sender = Message.Mime.From.Mailboxes.FirstOrDefault();
			FromAddress = new RoutingAddress(sender?.Address);
			Recipients = Message.Mime.To.Mailboxes.Concat(Message.Mime.Cc.Mailboxes).Concat(Message.Mime.Bcc.Mailboxes)
				.Select(m => new EnvelopeRecipient(new RoutingAddress(m.Address))).ToList();
		}

		public EmailMessage Message { get; }

		public RoutingAddress FromAddress { get; set; }

		public IEnumerable<EnvelopeRecipient> Recipients { get; }

		public Stream GetMimeReadStream()
		{
			var stream = new MemoryStream();
			var options = FormatOptions.Default.Clone();
			options.NewLineFormat = NewLineFormat.Dos;
			Message.Mime.WriteTo(options, stream);
			stream.Position = 0;
			return stream;
		}

		/// <summary>What is written replaces the message's content when the stream is closed.</summary>
		public Stream GetMimeWriteStream()
		{
			return new MimeWriteStream(this);
		}

		private sealed class MimeWriteStream : MemoryStream
		{
			private readonly MailItem owner;

			public MimeWriteStream(MailItem owner)
			{
				this.owner = owner;
			}

			protected override void Dispose(bool disposing)
			{
				if (disposing && owner != null && CanRead)
				{
					Position = 0;
					owner.Message.Mime = MimeMessage.Load(this);
				}
				base.Dispose(disposing);
			}
		}
	}

	public class QueuedMessageEventArgs : EventArgs
	{
		public QueuedMessageEventArgs(MailItem mailItem)
		{
			MailItem = mailItem;
		}

		public MailItem MailItem { get; }
	}
}

namespace Microsoft.Exchange.Data.Transport.Routing
{
	public class SubmittedMessageEventSource
	{
	}

	public class CategorizedMessageEventSource
	{
	}

	public delegate void SubmittedMessageEventHandler(SubmittedMessageEventSource source, QueuedMessageEventArgs e);

	public delegate void CategorizedMessageEventHandler(CategorizedMessageEventSource source, QueuedMessageEventArgs e);

	public abstract class RoutingAgentFactory
	{
		public abstract RoutingAgent CreateAgent(SmtpServer server);
	}

	public abstract class RoutingAgent
	{
		protected event SubmittedMessageEventHandler OnSubmittedMessage;

		protected event CategorizedMessageEventHandler OnCategorizedMessage;

		/// <summary>The host's call when a message has been submitted.</summary>
		public void RaiseSubmittedMessage(MailItem mailItem)
		{
			OnSubmittedMessage?.Invoke(new SubmittedMessageEventSource(), new QueuedMessageEventArgs(mailItem));
		}

		/// <summary>The host's call when a message's recipients have been resolved.</summary>
		public void RaiseCategorizedMessage(MailItem mailItem)
		{
			OnCategorizedMessage?.Invoke(new CategorizedMessageEventSource(), new QueuedMessageEventArgs(mailItem));
		}
	}
}

namespace Microsoft.Exchange.Data.Transport.Email
{
	public class EmailMessage
	{
		internal EmailMessage(MimeMessage mime)
		{
			Mime = mime;
		}

		internal MimeMessage Mime { get; set; }

		/// <summary>The Message-ID header as written, angle brackets included.</summary>
		public string MessageId => Mime.Headers[HeaderId.MessageId]?.Trim();

		public Microsoft.Exchange.Data.Mime.MimePart RootPart => new Microsoft.Exchange.Data.Mime.MimePart(this);

		public string Subject
		{
			get => Mime.Subject;
			set => Mime.Subject = value;
		}

		public EmailRecipient From
		{
			get
			{
				var mailbox = Mime.From.Mailboxes.FirstOrDefault();
				return mailbox == null ? null : new EmailRecipient(mailbox);
			}
		}

		/// <summary>Delivery and read reports are system messages.</summary>
		public bool IsSystemMessage => Mime.Body is MultipartReport;

		public bool IsInterpersonalMessage => !IsSystemMessage;

		/// <summary>
		/// The MAPI class the store would give the content: a calendar request or cancellation is a meeting item, an
		/// automatic reply (Auto-Submitted: auto-replied) an out-of-office reply, anything else a note.
		/// </summary>
		public string MapiMessageClass
		{
			get
			{
				var calendar = Mime.BodyParts.OfType<TextPart>().FirstOrDefault(p => p.ContentType.IsMimeType("text", "calendar"));
				if (calendar != null)
				{
					string method = (calendar.ContentType.Parameters["method"] ?? string.Empty).ToUpperInvariant();
					if (method.Length == 0 && calendar.Text.IndexOf("METHOD:CANCEL", StringComparison.OrdinalIgnoreCase) >= 0)
						method = "CANCEL";
					return method == "CANCEL" ? "IPM.Schedule.Meeting.Canceled" : "IPM.Schedule.Meeting.Request";
				}
				string autoSubmitted = Mime.Headers["Auto-Submitted"];
				if (autoSubmitted != null && autoSubmitted.Trim().Equals("auto-replied", StringComparison.OrdinalIgnoreCase))
				{
					return "IPM.Note.Rules.OofTemplate.Microsoft";
				}
				return "IPM.Note";
			}
		}
	}

	public class EmailRecipient
	{
		private readonly MailboxAddress mailbox;

		internal EmailRecipient(MailboxAddress mailbox)
		{
			this.mailbox = mailbox;
		}

		public string SmtpAddress
		{
			get => mailbox.Address;
			set => mailbox.Address = value;
		}
	}
}

namespace Microsoft.Exchange.Data.Mime
{
	public enum HeaderId
	{
		InReplyTo
	}

	/// <summary>The top-level part of a message; its headers are the message's headers.</summary>
	public class MimePart
	{
		private readonly EmailMessage message;

		internal MimePart(EmailMessage message)
		{
			this.message = message;
		}

		public HeaderList Headers => new HeaderList(message);
	}

	public class Header
	{
		private MimeKit.Header attached;
		private string value;

		private Header(string name)
		{
			Name = name;
		}

		internal Header(MimeKit.Header header) : this(header.Field)
		{
			attached = header;
		}

		public static Header Create(string name)
		{
			return new Header(name);
		}

		public string Name { get; }

		public string Value
		{
			get => attached != null ? attached.Value : value;
			set
			{
				if (attached != null)
					attached.Value = value;
				else
					this.value = value;
			}
		}

		internal void Attach(MimeKit.Header header)
		{
			attached = header;
		}
	}

	public class HeaderList : IEnumerable<Header>
	{
		private readonly EmailMessage message;

		internal HeaderList(EmailMessage message)
		{
			this.message = message;
		}

		public Header FindFirst(string name)
		{
			var header = message.Mime.Headers.FirstOrDefault(h => h.Field.Equals(name, StringComparison.OrdinalIgnoreCase));
			return header == null ? null : new Header(header);
		}

		public Header FindFirst(HeaderId headerId)
		{
			switch (headerId)
			{
				case HeaderId.InReplyTo:
					return FindFirst("In-Reply-To");
				default:
					throw new ArgumentOutOfRangeException(nameof(headerId));
			}
		}

		public void AppendChild(Header header)
		{
			var added = new MimeKit.Header(header.Name, header.Value ?? string.Empty);
			message.Mime.Headers.Add(added);
			header.Attach(added);
		}

		public IEnumerator<Header> GetEnumerator()
		{
			return message.Mime.Headers.Select(h => new Header(h)).ToList().GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
