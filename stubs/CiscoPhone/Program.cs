// Start of the Cisco IP phone / CME stand-in (see CiscoPhoneStandIn.cs): serves until Enter or Ctrl+C and prints each
// command it receives.
//   mono CiscoPhoneStandIn.exe --user U --password P --mac 0011AABBCCDD [--cme-user U --cme-password P]
//                              [--extension 2001] [--port 80 ...]
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Stubs.CiscoPhone
{
	internal static class Program
	{
		private static int Main(string[] args)
		{
			var options = new Dictionary<string, string>();
			var ports = new List<int>();
			for (var i = 0; i + 1 < args.Length; i += 2)
			{
				if (args[i] == "--port")
				{
					ports.Add(int.Parse(args[i + 1]));
				}
				else
				{
					options[args[i].TrimStart('-')] = args[i + 1];
				}
			}

			if (!options.ContainsKey("user") || !options.ContainsKey("password") || !options.ContainsKey("mac"))
			{
				Console.Error.WriteLine("usage: CiscoPhoneStandIn --user U --password P --mac MAC [--cme-user U --cme-password P] [--extension N] [--port N ...]");
				return 2;
			}

			if (ports.Count == 0)
			{
				ports.Add(80);
			}

			using (var standIn = new CiscoPhoneStandIn(options["user"], options["password"], options["mac"],
			                                           options.TryGetValue("cme-user", out var cmeUser) ? cmeUser : options["user"],
			                                           options.TryGetValue("cme-password", out var cmePassword) ? cmePassword : options["password"],
			                                           options.TryGetValue("extension", out var extension) ? int.Parse(extension) : 2001,
			                                           ports.ToArray()))
			{
				standIn.CommandReceived += command => Console.WriteLine("{0:HH:mm:ss} {1}", DateTime.Now, command);
				Console.WriteLine("Cisco IP phone and CME stand-in on 127.0.0.1, port(s) {0}", string.Join(", ", ports));
				var stop = new ManualResetEvent(false);
				Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
				if (!Console.IsInputRedirected)
				{
					new Thread(() => { Console.ReadLine(); stop.Set(); }) { IsBackground = true }.Start();
				}

				stop.WaitOne();
			}

			return 0;
		}
	}
}
