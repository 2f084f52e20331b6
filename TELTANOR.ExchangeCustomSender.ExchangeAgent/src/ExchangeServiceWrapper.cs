/*
 * Wraps an Exchange Web Services client bound to one URL and one credential set. It finds a
 * mailbox's search folder and then the most recently received item with a given Internet message
 * ID in that folder. The static constructor replaces the process-wide ServicePointManager
 * certificate callback the first time the class is used, so the callback applies to every HTTPS
 * connection in the process. That callback accepts a certificate only when there are no SSL policy
 * errors. Item lookups request ItemWrapper's header property, so results can be wrapped in
 * ItemWrapper without another fetch.
 */
using System;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using Microsoft.Exchange.WebServices.Data;

namespace TELTANOR.ExchangeCustomSender.ExchangeAgent
{
    public class ExchangeServiceWrapper
    {
        private readonly ExchangeService exchangeService;

        static ExchangeServiceWrapper()
        {
            ServicePointManager.ServerCertificateValidationCallback = CertificateValidationCallBack;
        }

        private static bool CertificateValidationCallBack(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        public ExchangeServiceWrapper(string ewsUrl, string username, string password, string domain)
        {
            exchangeService = new ExchangeService(ExchangeVersion.Exchange2010_SP2) { Credentials = new NetworkCredential(username, password, domain) };

            // Set the URL.
            exchangeService.Url = new Uri(ewsUrl);
        }

        public Folder GetSearchFolder(string mailbox)
        {
            FolderId searchFoldersFolderId = new FolderId(WellKnownFolderName.SearchFolders, new Mailbox(mailbox));

            FolderView folderView = new FolderView(1);

            FindFoldersResults findResults = exchangeService.FindFolders(searchFoldersFolderId, folderView);

            Folder searchFolder;

            // Returns a folder only when exactly one exists under SearchFolders. With a page size
            // of 1, MoreAvailable is true whenever a second folder exists, and that case yields
            // null.
            if (findResults.Folders.Count > 0 && !findResults.MoreAvailable)
            {
                searchFolder = findResults.Folders[0];
            }
            else
            {
                searchFolder = null;
            }

            return searchFolder;
        }

        public GroupedFindItemsResults<Item> GetMostRecentItemResultsByInternetMessageId(Folder folder, string internetMessageId)
        {
            SearchFilter messageIdFilter = new SearchFilter.IsEqualTo(EmailMessageSchema.InternetMessageId, internetMessageId);

            ItemView iv = new ItemView(1);

            iv.PropertySet = new PropertySet(EmailMessageSchema.InternetMessageId, ItemWrapper.InternetHeadersExtendedProperty);

            // Grouping by DateTimeReceived, descending with the Maximum aggregate, puts the group
            // with the newest receipt first, which FirstOrDefaultGroupItem then takes. The view
            // still limits the result to one item.
            Grouping groupByReceivedDateTime = new Grouping(ItemSchema.DateTimeReceived, SortDirection.Descending, ItemSchema.DateTimeReceived, AggregateType.Maximum);

            return folder.FindItems(messageIdFilter, iv, groupByReceivedDateTime);
        }
    }
}
