using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Threading;

namespace TELTANOR.ExchangeConnector.BusinessLogic.Properties
{
    [GeneratedCode("DMKSoftware.CodeGenerators.Tools.StronglyTypedResourceBuilderEx", "3.0.0.0"), DebuggerNonUserCode, Obfuscation(Exclude=true, ApplyToMembers=true)]
    public class Resources
    {
        public class ResourceNames
        {
            public const string ActiveDirectoryDefaultEmailAddressErrorMessage = "ActiveDirectoryDefaultEmailAddressErrorMessage";

            public const string ActiveDirectoryRecipientsErrorMessage = "ActiveDirectoryRecipientsErrorMessage";

            public const string ActiveDirectoryUserEmptyErrorMessage = "ActiveDirectoryUserEmptyErrorMessage";

            public const string ActiveDirectoryUserNoAddressesErrorMessage = "ActiveDirectoryUserNoAddressesErrorMessage";

            public const string ActiveDirectoryUserNoDefaultAddressErrorMessage = "ActiveDirectoryUserNoDefaultAddressErrorMessage";

            public const string ActiveDirectoryUserNotFoundErrorMessage = "ActiveDirectoryUserNotFoundErrorMessage";

            public const string CorruptFileErrorMessage = "CorruptFileErrorMessage";

            public const string CorruptFileSavingErrorMessage = "CorruptFileSavingErrorMessage";

            public const string CriticalErrorEmailSubject = "CriticalErrorEmailSubject";

            public const string DeliveryFailureEmailAttachmentErrorMessage = "DeliveryFailureEmailAttachmentErrorMessage";

            public const string DeliveryFailureEmailFailureMessage = "DeliveryFailureEmailFailureMessage";

            public const string DeliveryFailureEmailSubject = "DeliveryFailureEmailSubject";

            public const string DeliveryFailureFolderErrorMessage = "DeliveryFailureFolderErrorMessage";

            public const string DeliveryFailureFolderPermissionMessage = "DeliveryFailureFolderPermissionMessage";

            public const string DeliveryFailureNoRecipientsDetectedMessage = "DeliveryFailureNoRecipientsDetectedMessage";

            public const string DownloadSkippedNoRecipientsMessage = "DownloadSkippedNoRecipientsMessage";

            public const string EmailNotificationFailureMessage = "EmailNotificationFailureMessage";

            public const string IOFileReadErrorMessage = "IOFileReadErrorMessage";

            public const string IOFileWriteErrorMessage = "IOFileWriteErrorMessage";

            public const string LdapQueryWithoutPublicFolders = "LdapQueryWithoutPublicFolders";

            public const string LdapQueryWithPublicFolders = "LdapQueryWithPublicFolders";

            public const string LdapRecipientSearchQuery = "LdapRecipientSearchQuery";

            public const string Pop3ErrorEmailSubject = "Pop3ErrorEmailSubject";

            public const string Pop3ErrorMessage = "Pop3ErrorMessage";

            public const string Pop3ErrorNoInternetMessage = "Pop3ErrorNoInternetMessage";

            public const string Pop3LoginErrorEmailSubject = "Pop3LoginErrorEmailSubject";

            public const string Pop3LoginErrorMessage = "Pop3LoginErrorMessage";

            public const string SmtpAllRecipientsErrorMessage = "SmtpAllRecipientsErrorMessage";

            public const string SmtpErrorMessage = "SmtpErrorMessage";

            public const string SmtpQueueErrorMessage = "SmtpQueueErrorMessage";

            public const string SmtpRecipientErrorMessage = "SmtpRecipientErrorMessage";

            public const string SmtpSenderErrorMessage = "SmtpSenderErrorMessage";

            public const string SqlLoggingErrorEmailSubject = "SqlLoggingErrorEmailSubject";

            public const string SqlLoggingErrorMessage = "SqlLoggingErrorMessage";
        }

        private static object _internalSyncObject;
        private static ResourceManager _resourceManager;
        private static CultureInfo _resourceCulture;

        public static object InternalSyncObject
        {
            get
            {
                if ((_internalSyncObject == null))
                {
                    Interlocked.CompareExchange(ref _internalSyncObject, new object(), null);
                }
                return _internalSyncObject;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static ResourceManager ResourceManager
        {
            get
            {
                if ((_resourceManager == null))
                {
                    Monitor.Enter(InternalSyncObject);
                    try {
                        if ((_resourceManager == null))
                        {
                            Interlocked.Exchange(ref _resourceManager, new ResourceManager("TELTANOR.ExchangeConnector.BusinessLogic.Properties.Resources", typeof(Resources).Assembly));
                        }
                    }
                    finally {
                        Monitor.Exit(InternalSyncObject);
                    }
                }
                return _resourceManager;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static CultureInfo Culture
        {
            get
            {
                return _resourceCulture;
            }
            set
            {
                _resourceCulture = value;
            }
        }

        public static string ActiveDirectoryDefaultEmailAddressErrorMessage
        {
            get
            {
                return ResourceManager.GetString("ActiveDirectoryDefaultEmailAddressErrorMessage", _resourceCulture);
            }
        }

        public static string ActiveDirectoryRecipientsErrorMessage
        {
            get
            {
                return ResourceManager.GetString("ActiveDirectoryRecipientsErrorMessage", _resourceCulture);
            }
        }

        public static string ActiveDirectoryUserEmptyErrorMessage
        {
            get
            {
                return ResourceManager.GetString("ActiveDirectoryUserEmptyErrorMessage", _resourceCulture);
            }
        }

        public static string ActiveDirectoryUserNoAddressesErrorMessage
        {
            get
            {
                return ResourceManager.GetString("ActiveDirectoryUserNoAddressesErrorMessage", _resourceCulture);
            }
        }

        public static string ActiveDirectoryUserNoDefaultAddressErrorMessage
        {
            get
            {
                return ResourceManager.GetString("ActiveDirectoryUserNoDefaultAddressErrorMessage", _resourceCulture);
            }
        }

        public static string ActiveDirectoryUserNotFoundErrorMessage
        {
            get
            {
                return ResourceManager.GetString("ActiveDirectoryUserNotFoundErrorMessage", _resourceCulture);
            }
        }

        public static string CorruptFileErrorMessage
        {
            get
            {
                return ResourceManager.GetString("CorruptFileErrorMessage", _resourceCulture);
            }
        }

        public static string CorruptFileSavingErrorMessage
        {
            get
            {
                return ResourceManager.GetString("CorruptFileSavingErrorMessage", _resourceCulture);
            }
        }

        public static string CriticalErrorEmailSubject
        {
            get
            {
                return ResourceManager.GetString("CriticalErrorEmailSubject", _resourceCulture);
            }
        }

        public static string DeliveryFailureEmailAttachmentErrorMessage
        {
            get
            {
                return ResourceManager.GetString("DeliveryFailureEmailAttachmentErrorMessage", _resourceCulture);
            }
        }

        public static string DeliveryFailureEmailFailureMessage
        {
            get
            {
                return ResourceManager.GetString("DeliveryFailureEmailFailureMessage", _resourceCulture);
            }
        }

        public static string DeliveryFailureEmailSubject
        {
            get
            {
                return ResourceManager.GetString("DeliveryFailureEmailSubject", _resourceCulture);
            }
        }

        public static string DeliveryFailureFolderErrorMessage
        {
            get
            {
                return ResourceManager.GetString("DeliveryFailureFolderErrorMessage", _resourceCulture);
            }
        }

        public static string DeliveryFailureFolderPermissionMessage
        {
            get
            {
                return ResourceManager.GetString("DeliveryFailureFolderPermissionMessage", _resourceCulture);
            }
        }

        public static string DeliveryFailureNoRecipientsDetectedMessage
        {
            get
            {
                return ResourceManager.GetString("DeliveryFailureNoRecipientsDetectedMessage", _resourceCulture);
            }
        }

        public static string DownloadSkippedNoRecipientsMessage
        {
            get
            {
                return ResourceManager.GetString("DownloadSkippedNoRecipientsMessage", _resourceCulture);
            }
        }

        public static string EmailNotificationFailureMessage
        {
            get
            {
                return ResourceManager.GetString("EmailNotificationFailureMessage", _resourceCulture);
            }
        }

        public static string IOFileReadErrorMessage
        {
            get
            {
                return ResourceManager.GetString("IOFileReadErrorMessage", _resourceCulture);
            }
        }

        public static string IOFileWriteErrorMessage
        {
            get
            {
                return ResourceManager.GetString("IOFileWriteErrorMessage", _resourceCulture);
            }
        }

        public static string LdapQueryWithoutPublicFolders
        {
            get
            {
                return ResourceManager.GetString("LdapQueryWithoutPublicFolders", _resourceCulture);
            }
        }

        public static string LdapQueryWithPublicFolders
        {
            get
            {
                return ResourceManager.GetString("LdapQueryWithPublicFolders", _resourceCulture);
            }
        }

        public static string LdapRecipientSearchQuery
        {
            get
            {
                return ResourceManager.GetString("LdapRecipientSearchQuery", _resourceCulture);
            }
        }

        public static string Pop3ErrorEmailSubject
        {
            get
            {
                return ResourceManager.GetString("Pop3ErrorEmailSubject", _resourceCulture);
            }
        }

        public static string Pop3ErrorMessage
        {
            get
            {
                return ResourceManager.GetString("Pop3ErrorMessage", _resourceCulture);
            }
        }

        public static string Pop3ErrorNoInternetMessage
        {
            get
            {
                return ResourceManager.GetString("Pop3ErrorNoInternetMessage", _resourceCulture);
            }
        }

        public static string Pop3LoginErrorEmailSubject
        {
            get
            {
                return ResourceManager.GetString("Pop3LoginErrorEmailSubject", _resourceCulture);
            }
        }

        public static string Pop3LoginErrorMessage
        {
            get
            {
                return ResourceManager.GetString("Pop3LoginErrorMessage", _resourceCulture);
            }
        }

        public static string SmtpAllRecipientsErrorMessage
        {
            get
            {
                return ResourceManager.GetString("SmtpAllRecipientsErrorMessage", _resourceCulture);
            }
        }

        public static string SmtpErrorMessage
        {
            get
            {
                return ResourceManager.GetString("SmtpErrorMessage", _resourceCulture);
            }
        }

        public static string SmtpQueueErrorMessage
        {
            get
            {
                return ResourceManager.GetString("SmtpQueueErrorMessage", _resourceCulture);
            }
        }

        public static string SmtpRecipientErrorMessage
        {
            get
            {
                return ResourceManager.GetString("SmtpRecipientErrorMessage", _resourceCulture);
            }
        }

        public static string SmtpSenderErrorMessage
        {
            get
            {
                return ResourceManager.GetString("SmtpSenderErrorMessage", _resourceCulture);
            }
        }

        public static string SqlLoggingErrorEmailSubject
        {
            get
            {
                return ResourceManager.GetString("SqlLoggingErrorEmailSubject", _resourceCulture);
            }
        }

        public static string SqlLoggingErrorMessage
        {
            get
            {
                return ResourceManager.GetString("SqlLoggingErrorMessage", _resourceCulture);
            }
        }

        public static string ActiveDirectoryDefaultEmailAddressErrorMessageFormat(object arg0)
        {
            return string.Format(_resourceCulture, ActiveDirectoryDefaultEmailAddressErrorMessage, arg0);
        }

        public static string ActiveDirectoryUserNoAddressesErrorMessageFormat(object arg0)
        {
            return string.Format(_resourceCulture, ActiveDirectoryUserNoAddressesErrorMessage, arg0);
        }

        public static string ActiveDirectoryUserNoDefaultAddressErrorMessageFormat(object arg0)
        {
            return string.Format(_resourceCulture, ActiveDirectoryUserNoDefaultAddressErrorMessage, arg0);
        }

        public static string ActiveDirectoryUserNotFoundErrorMessageFormat(object arg0)
        {
            return string.Format(_resourceCulture, ActiveDirectoryUserNotFoundErrorMessage, arg0);
        }

        public static string CorruptFileErrorMessageFormat(object arg0, object arg1)
        {
            return string.Format(_resourceCulture, CorruptFileErrorMessage, arg0, arg1);
        }

        public static string CorruptFileSavingErrorMessageFormat(object arg0, object arg1)
        {
            return string.Format(_resourceCulture, CorruptFileSavingErrorMessage, arg0, arg1);
        }

        public static string CriticalErrorEmailSubjectFormat(object arg0)
        {
            return string.Format(_resourceCulture, CriticalErrorEmailSubject, arg0);
        }

        public static string DeliveryFailureEmailSubjectFormat(object arg0)
        {
            return string.Format(_resourceCulture, DeliveryFailureEmailSubject, arg0);
        }

        public static string DeliveryFailureFolderErrorMessageFormat(object arg0, object arg1, object arg2)
        {
            return string.Format(_resourceCulture, DeliveryFailureFolderErrorMessage, arg0, arg1, arg2);
        }

        public static string DeliveryFailureFolderPermissionMessageFormat(object arg0, object arg1, object arg2)
        {
            return string.Format(_resourceCulture, DeliveryFailureFolderPermissionMessage, arg0, arg1, arg2);
        }

        public static string DeliveryFailureNoRecipientsDetectedMessageFormat(object arg0, object arg1)
        {
            return string.Format(_resourceCulture, DeliveryFailureNoRecipientsDetectedMessage, arg0, arg1);
        }

        public static string DownloadSkippedNoRecipientsMessageFormat(object arg0, object arg1)
        {
            return string.Format(_resourceCulture, DownloadSkippedNoRecipientsMessage, arg0, arg1);
        }

        public static string EmailNotificationFailureMessageFormat(object arg0, object arg1, object arg2, object arg3, object arg4)
        {
            return string.Format(_resourceCulture, EmailNotificationFailureMessage, arg0, arg1, arg2, arg3, arg4);
        }

        public static string IOFileReadErrorMessageFormat(object arg0, object arg1)
        {
            return string.Format(_resourceCulture, IOFileReadErrorMessage, arg0, arg1);
        }

        public static string IOFileWriteErrorMessageFormat(object arg0, object arg1)
        {
            return string.Format(_resourceCulture, IOFileWriteErrorMessage, arg0, arg1);
        }

        public static string LdapQueryWithoutPublicFoldersFormat(object arg0, object arg1)
        {
            return string.Format(_resourceCulture, LdapQueryWithoutPublicFolders, arg0, arg1);
        }

        public static string LdapQueryWithPublicFoldersFormat(object arg0, object arg1)
        {
            return string.Format(_resourceCulture, LdapQueryWithPublicFolders, arg0, arg1);
        }

        public static string LdapRecipientSearchQueryFormat(object arg0, object arg1)
        {
            return string.Format(_resourceCulture, LdapRecipientSearchQuery, arg0, arg1);
        }

        public static string Pop3ErrorEmailSubjectFormat(object arg0)
        {
            return string.Format(_resourceCulture, Pop3ErrorEmailSubject, arg0);
        }

        public static string Pop3ErrorMessageFormat(object arg0, object arg1, object arg2)
        {
            return string.Format(_resourceCulture, Pop3ErrorMessage, arg0, arg1, arg2);
        }

        public static string Pop3ErrorNoInternetMessageFormat(object arg0, object arg1)
        {
            return string.Format(_resourceCulture, Pop3ErrorNoInternetMessage, arg0, arg1);
        }

        public static string Pop3LoginErrorEmailSubjectFormat(object arg0)
        {
            return string.Format(_resourceCulture, Pop3LoginErrorEmailSubject, arg0);
        }

        public static string Pop3LoginErrorMessageFormat(object arg0, object arg1)
        {
            return string.Format(_resourceCulture, Pop3LoginErrorMessage, arg0, arg1);
        }

        public static string SmtpAllRecipientsErrorMessageFormat(object arg0)
        {
            return string.Format(_resourceCulture, SmtpAllRecipientsErrorMessage, arg0);
        }

        public static string SmtpQueueErrorMessageFormat(object arg0, object arg1, object arg2)
        {
            return string.Format(_resourceCulture, SmtpQueueErrorMessage, arg0, arg1, arg2);
        }

        public static string SmtpRecipientErrorMessageFormat(object arg0)
        {
            return string.Format(_resourceCulture, SmtpRecipientErrorMessage, arg0);
        }

        public static string SmtpSenderErrorMessageFormat(object arg0)
        {
            return string.Format(_resourceCulture, SmtpSenderErrorMessage, arg0);
        }

        public static string SqlLoggingErrorEmailSubjectFormat(object arg0)
        {
            return string.Format(_resourceCulture, SqlLoggingErrorEmailSubject, arg0);
        }
    }
}
