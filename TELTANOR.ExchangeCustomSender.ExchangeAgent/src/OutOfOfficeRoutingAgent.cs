/*
 * Tracks outgoing messages and marks out-of-office replies with the address the original mail was
 * sent to. When a message is submitted, an interpersonal message that is not an OOF template is
 * cached under its trimmed Message-ID, along with its lowercased envelope recipients. When an OOF
 * template arrives, its In-Reply-To id is looked up in that cache. The first cached recipient that
 * is one of the replying user's addresses is written into a custom header. If the id is not cached
 * and an EWS URL is configured, the user's mailbox is searched instead. The static cache is shared
 * by all instances and locked on syncRoot, and entries older than 15 minutes are purged after each
 * message.
 */
using System;
using System.Collections.ObjectModel;
using System.Text;
using Microsoft.Exchange.Data.Mime;
using Microsoft.Exchange.Data.Transport;
using Microsoft.Exchange.Data.Transport.Email;
using Microsoft.Exchange.Data.Transport.Routing;
using Microsoft.Exchange.WebServices.Data;

namespace TELTANOR.ExchangeCustomSender.ExchangeAgent
{

	public class OutOfOfficeRoutingAgent : RoutingAgent
	{

		#region Private variables

		/// <summary>
		/// Two message classes mark an auto-reply, and they are compared with the class ignoring
		/// case.
		/// </summary>
		private const string OofTemplateMessageClass = "IPM.Note.Rules.OofTemplate.Microsoft";
		private const string ExternalOofTemplateMessageClass = "IPM.Note.Rules.ExternalOofTemplate.Microsoft";

		[NonSerialized]
		private static readonly object syncRoot = new object();

		/// <summary>
		/// Static, so every agent the factory creates reads and writes the same cache, and every
		/// access below takes the syncRoot lock.
		/// </summary>
		private static readonly MessageCollection recentMessages = new MessageCollection();

		#endregion

		#region Constructor

		public OutOfOfficeRoutingAgent()
		{
			Tracing.TraceInformation("Initializing Exchange OOF Transport Agent.");

			OnSubmittedMessage += OutOfOfficeRoutingAgent_OnSubmittedMessage;

			Tracing.TraceInformation("OOF Transport Agent subscribed to OnSubmittedMessage event.");
		}

		#endregion

		#region Events delegates

		/// <summary>
		/// Each call appends one more header, and the handler calls it at most once per message.
		/// The id is used only in the trace text.
		/// </summary>
		private static void AddForceFromAddressHeader(string forceFromAddress, HeaderList headerList, string inReplyToMessageId)
		{
			Header forceFromAddressHeader = Header.Create(ExchangeProperties.ForceFromAddressPropertyName);

			forceFromAddressHeader.Value = forceFromAddress;

			headerList.AppendChild(forceFromAddressHeader);

			Tracing.TraceInformation("Successfully set reply custom header on message with ID {0}.", inReplyToMessageId);
		}

		private void OutOfOfficeRoutingAgent_OnSubmittedMessage(SubmittedMessageEventSource source, QueuedMessageEventArgs e)
		{
			try
			{
				// A null MailItem skips all processing, including the purge.
				MailItem mailItem = e.MailItem;

				if (mailItem != null)
				{
					EmailMessage msgInfo = mailItem.Message;

					// Messages that are not interpersonal are neither cached nor matched, but they
					// still trigger the purge below.
					if (msgInfo != null &&
						msgInfo.IsInterpersonalMessage)
					{
						string messageClass = msgInfo.MapiMessageClass;

						Tracing.TraceInformation("OOF Agent processing message with ID [{0}], message class [{1}], subject [{2}].",
							mailItem.Message.MessageId ?? "null", messageClass ?? "null", mailItem.Message.Subject ?? "null");

						if (messageClass != null &&
							(messageClass.Equals(OofTemplateMessageClass, StringComparison.InvariantCultureIgnoreCase) ||
							 messageClass.Equals(ExternalOofTemplateMessageClass, StringComparison.InvariantCultureIgnoreCase)))
						{
							Tracing.TraceInformation("OOF Agent processing message with ID [{0}], matched a known OOF message.",
								mailItem.Message.MessageId ?? "null");

							HeaderList headerList = msgInfo.RootPart.Headers;

							if (headerList != null)
							{
								Tracing.TraceInformation("OOF Agent found a valid header collection for message with ID [{0}].",
									mailItem.Message.MessageId ?? "null");

								Header inReplyToHeader = headerList.FindFirst(HeaderId.InReplyTo);

								if (inReplyToHeader != null)
								{
									Tracing.TraceInformation("OOF Agent found a valid In-Reply-To header for message with ID [{0}].",
										mailItem.Message.MessageId ?? "null");

									// The value is trimmed so it matches cached ids, which are
									// trimmed before they are stored.
									string inReplyToMessageId = inReplyToHeader.Value.Trim();

									if (!string.IsNullOrEmpty(inReplyToMessageId))
									{
										// The lock is held for the whole lookup, including any EWS
										// search, so other submitted messages wait until it
										// finishes.
										lock (syncRoot)
										{
											Message cachedMessage = recentMessages[inReplyToMessageId];

											if (cachedMessage != null)
											{
												// The cached recipients are checked in order, and
												// the first one found among the sender's resolved
												// addresses wins. For example, with cached
												// recipients [a, b] and sender addresses {b, c}, the
												// header gets b. The comparison uses exact strings
												// against the lowercased cached values.
												ReadOnlyCollection<string> senderAddresses = ExchangeAddressResolver.GetSmtpAddresses(msgInfo.From.SmtpAddress);

												bool matchFound = false;

												foreach (string toAddress in cachedMessage.ToSmtpAddresses)
												{
													if (senderAddresses.Contains(toAddress))
													{
														AddForceFromAddressHeader(toAddress, headerList, inReplyToMessageId);
														matchFound = true;
														break;
													}
												}

												if (!matchFound)
												{
													Tracing.TraceError(
														"No recipient addresses matched with user addresses in exchange for OOF message with ID {0}.",
														inReplyToMessageId);
												}
											}
											else if (AppConfiguration.DefaultInstance.ExchangeWebServicesUrl != null)
											{
												// Check the Exchange Mail Store for matching messages.
												ExchangeServiceWrapper exchangeService = new ExchangeServiceWrapper(
													AppConfiguration.DefaultInstance.ExchangeWebServicesUrl,
													AppConfiguration.DefaultInstance.ExchangeUsername,
													AppConfiguration.DefaultInstance.ExchangePassword,
													AppConfiguration.DefaultInstance.ExchangeDomain);

												// Fallback for replies whose original is no longer
												// in the cache, such as one older than 15 minutes or
												// sent before the agent started.
												Folder searchFolder = exchangeService.GetSearchFolder(msgInfo.From.SmtpAddress);

												GroupedFindItemsResults<Item> matchingItemsResults = exchangeService.GetMostRecentItemResultsByInternetMessageId(searchFolder, inReplyToMessageId);

												// Extra matches are only logged, and the first
												// grouped item is the one used.
												if (matchingItemsResults.MoreAvailable)
												{
													Tracing.TraceInformation("Message with ID {0} matched more than 1 item, using most recent.",
														inReplyToMessageId);
												}

												Item matchingItem = matchingItemsResults.FirstOrDefaultGroupItem();

												if (matchingItem != null)
												{
													// No header is added when the wrapper cannot work
													// out a received address.
													ItemWrapper itemWrapper = new ItemWrapper(msgInfo.From.SmtpAddress, matchingItem);

													if (itemWrapper.ReceivedEmailAddress != null)
													{
														// Make sure we only generate this header once when processing an OOF message.
														AddForceFromAddressHeader(itemWrapper.ReceivedEmailAddress, headerList, inReplyToMessageId);
													}
													else
													{
														Tracing.TraceInformation(
															"Original email address count not be determined on message with ID {0}.",
															inReplyToMessageId);
													}
												}
												else
												{
													Tracing.TraceError(
														"Message with ID {0} not found in the recent message cache, or in the Exchange store.",
														inReplyToMessageId);
												}
											}
										}
									}
									else
									{
										Tracing.TraceInformation("OOF reply detected with blank In-Reply-To header.");
									}
								}
								else
								{
									// We *should* be able to assume that any message with this message class is an OOF reply.
									// Log all the headers for this message so we can figure out what we are failing to match on.
									StringBuilder headersInfo = new StringBuilder();

									// Writes out every header to help diagnose OOF replies that
									// carry no In-Reply-To.
									foreach (Header header in headerList)
									{
										headersInfo.AppendFormat("{0}: {1}\r\n", header.Name ?? "null", header.Value ?? "null");
									}

									Tracing.TraceInformation("OOF reply detected without In-Reply-To header. All message headers: {0}", headersInfo);
								}
							}
						}
						else
						{
							// Every interpersonal message that is not an OOF template and has an
							// id is cached, so a later auto-reply to it can be matched.
							if (mailItem.Message.MessageId != null &&
								!String.IsNullOrEmpty(mailItem.Message.MessageId))
							{
								Message newMessageInfo = new Message();

								newMessageInfo.MessageId = mailItem.Message.MessageId.Trim();

								foreach (EnvelopeRecipient toAddress in mailItem.Recipients)
								{
									RoutingAddress ra = toAddress.Address;

									string s = ra.ToString();

									if (!String.IsNullOrEmpty(s))
									{
										// Addresses are stored lowercased, and empty addresses are
										// left out.
										newMessageInfo.ToSmtpAddresses.Add(s.ToLower());
									}
								}

								// Uses local time, as the purge cutoff does, so the two stay
								// comparable.
								newMessageInfo.DateTimeCached = DateTime.Now;

								lock (syncRoot)
								{
									// A repeated Message-ID is ignored by the collection, so the
									// entry keeps its first recipients and its first timestamp.
									recentMessages.Add(newMessageInfo);
								}
							}
							else
							{
								Tracing.TraceError("Message with null or empty message ID header found.");
							}
						}
					}

					// An entry cached at minute 0 is removed on the first processed message after
					// minute 15. If no messages arrive, nothing is purged.
					DateTime cutoff = DateTime.Now.AddMinutes(-15);

					lock (syncRoot)
					{
						recentMessages.PurgeMessages(cutoff);
					}
				}
			}
			catch (Exception ex)
			{
				// Every exception is logged and not rethrown, so a failure only stops the steps
				// that remain for this message.
				Tracing.TraceError(ex.ToString());
			}
		}

		#endregion

	}

}
