// Does Exchange transport's part for the custom sender agents and no more: creates both agent factories and their
// agents, then hands each .eml file named on the command line to them as transport would (submitted, then
// categorised), and writes what leaves transport to <file>.out.eml.
using System;
using System.IO;
using Microsoft.Exchange.Data.Transport;
using Microsoft.Exchange.Data.Transport.Routing;
using TELTANOR.ExchangeCustomSender.ExchangeAgent;

static class Program
{
	static void Main(string[] args)
	{
		RoutingAgent outOfOffice = new OutOfOfficeRoutingAgentFactory().CreateAgent(new SmtpServer());
		RoutingAgent customSender = new CustomSenderAgentFactory().CreateAgent(new SmtpServer());

		foreach (string path in args)
		{
			MailItem mailItem;
			using (FileStream stream = File.OpenRead(path))
			{
				mailItem = new MailItem(stream);
			}

			outOfOffice.RaiseSubmittedMessage(mailItem);
			customSender.RaiseCategorizedMessage(mailItem);

			string output = Path.ChangeExtension(path, ".out.eml");
			using (Stream mime = mailItem.GetMimeReadStream())
			using (FileStream file = File.Create(output))
			{
				mime.CopyTo(file);
			}
			Console.WriteLine("{0}: envelope from {1}, written to {2}", Path.GetFileName(path), mailItem.FromAddress, output);
		}
	}
}
