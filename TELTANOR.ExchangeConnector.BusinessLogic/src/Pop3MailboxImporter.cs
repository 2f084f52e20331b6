/*
 * Reads a CSV file of POP3 mailbox settings and turns each row into a Pop3Mailbox, resolving
 * recipient addresses against the Exchange recipients listed by ActiveDirectory. All seventeen
 * named columns must be present; the first one that is missing stops the import with an
 * ImportException before any row is read. Problems within a row don't stop the import. They are
 * added to ImportErrors, and a row that fails validation is left out of Mailboxes. Neither
 * collection is cleared, so both keep growing across calls to Import. IO and access errors are
 * rethrown as ImportException, with the original error as the inner exception.
 */
using System ;
using System.IO ;
using System.Linq ;
using System.Data ;
using System.Globalization ;
using System.Collections.ObjectModel ;
using System.Collections.Generic ;
using TELTANOR.Components.Exchange.Ldap ;
using TELTANOR.Components.Text ;

// ReSharper disable AssignNullToNotNullAttribute
// ReSharper disable PossibleNullReferenceException
// ReSharper disable UseNullPropagation

namespace TELTANOR.ExchangeConnector.BusinessLogic
{
    public class Pop3MailboxImporter
    {
        /// <summary>
        /// Holds the mailboxes that passed validation, including any that were disabled because a
        /// recipient address matched nothing.
        /// </summary>
        public Collection<Pop3Mailbox> Mailboxes { get ; } = new Collection<Pop3Mailbox>() ;

        /// <summary>
        /// Gets one message for each failed validation check and for each recipient address that
        /// matched no Exchange recipient or several.
        /// </summary>
        public Collection<string> ImportErrors { get ; } = new Collection<string>() ;

        /// <summary>
        /// Column names looked up in the parsed table. Each one is also used as the cell index for
        /// every row.
        /// </summary>
        private const string Username = "Username" ;

        private const string Password = "Password" ;

        private const string Server = "Server" ;

        private const string Port = "Port" ;

        private const string Secure = "Secure" ;

        private const string IgnoreSslTrust = "IgnoreSslTrust" ;

        private const string DisableAPop = "DisableAPop";

        private const string LeaveMessagesOnServer = "LeaveMessagesOnServer" ;

        private const string DaysToLeaveOnServer = "DaysToLeaveOnServer" ;

        private const string AutoDetectRecipients = "AutoDetectRecipients" ;

        private const string AppendDeliveryFailureHeader = "AppendDeliveryFailureHeader" ;

        private const string AppendDeliveryFailureSubject = "AppendDeliveryFailureSubject" ;

        private const string Timeout = "Timeout" ;

        private const string SearchReceivedField = "SearchReceivedField" ;

        private const string SearchCustomHeaders = "SearchCustomHeaders" ;

        private const string Recipients = "Recipients" ;

        private const string FallbackRecipients = "FallbackRecipients" ;

        public void Import( string fileName )
        {
            try
            {
                // A missing file leads to the ImportException in the else branch. That exception
                // is not wrapped, because the catch below only accepts IO and access errors.
                if ( File.Exists( fileName ) )
                {
                    string fileContents ;
                    // StreamReader picks the encoding from a byte order mark if the file has one,
                    // and otherwise reads UTF-8.
                    using ( var streamReader = new StreamReader( fileName ) )
                    {
                        fileContents = streamReader.ReadToEnd() ;
                    }

                    var dataTable = new DataTable() ;
                    CsvParser.Parse( dataTable , fileContents , true ) ;

                    // Every column must exist, but a cell may hold DBNull, which leaves that
                    // mailbox property as Pop3Mailbox set it.
                    if ( dataTable.Columns[Username] == null )
                    {
                        const string errorMessage = "The column Username could not be found in the import file. All columns are required." ;
                        throw new ImportException( errorMessage ) ;
                    }

                    if ( dataTable.Columns[Password] == null )
                    {
                        const string errorMessage = "The column Password could not be found in the import file. All columns are required." ;
                        throw new ImportException( errorMessage ) ;
                    }

                    if ( dataTable.Columns[Server] == null )
                    {
                        const string errorMessage = "The column Server could not be found in the import file. All columns are required." ;
                        throw new ImportException( errorMessage ) ;
                    }

                    if ( dataTable.Columns[Port] == null )
                    {
                        const string errorMessage = "The column Port could not be found in the import file. All columns are required." ;
                        throw new ImportException( errorMessage ) ;
                    }

                    if ( dataTable.Columns[Secure] == null )
                    {
                        const string errorMessage = "The column Secure could not be found in the import file. All columns are required." ;
                        throw new ImportException( errorMessage ) ;
                    }

                    if ( dataTable.Columns[IgnoreSslTrust] == null )
                    {
                        const string errorMessage = "The column IgnoreSslTrust could not be found in the import file. All columns are required." ;
                        throw new ImportException( errorMessage ) ;
                    }

                    if ( dataTable.Columns[DisableAPop] == null )
                    {
                        const string errorMessage = "The column DisableAPop could not be found in the import file. All columns are required." ;
                        throw new ImportException( errorMessage ) ;
                    }

                    if ( dataTable.Columns[LeaveMessagesOnServer] == null )
                    {
                        const string errorMessage = "The column LeaveMessagesOnServer could not be found in the import file. All columns are required." ;
                        throw new ImportException( errorMessage ) ;
                    }

                    if ( dataTable.Columns[DaysToLeaveOnServer] == null )
                    {
                        const string errorMessage = "The column DaysToLeaveOnServer could not be found in the import file. All columns are required." ;
                        throw new ImportException( errorMessage ) ;
                    }

                    if ( dataTable.Columns[AutoDetectRecipients] == null )
                    {
                        const string errorMessage = "The column AutoDetectRecipients could not be found in the import file. All columns are required." ;
                        throw new ImportException( errorMessage ) ;
                    }

                    if ( dataTable.Columns[AppendDeliveryFailureHeader] == null )
                    {
                        const string errorMessage = "The column AppendDeliveryFailureHeader could not be found in the import file. All columns are required." ;
                        throw new ImportException( errorMessage ) ;
                    }

                    if ( dataTable.Columns[AppendDeliveryFailureSubject] == null )
                    {
                        const string errorMessage = "The column AppendDeliveryFailureSubject could not be found in the import file. All columns are required." ;
                        throw new ImportException( errorMessage ) ;
                    }

                    if ( dataTable.Columns[Timeout] == null )
                    {
                        const string errorMessage = "The column Timeout could not be found in the import file. All columns are required." ;
                        throw new ImportException( errorMessage ) ;
                    }

                    if ( dataTable.Columns[SearchReceivedField] == null )
                    {
                        const string errorMessage = "The column SearchReceivedField could not be found in the import file. All columns are required." ;
                        throw new ImportException( errorMessage ) ;
                    }

                    if ( dataTable.Columns[SearchCustomHeaders] == null )
                    {
                        const string errorMessage = "The column SearchCustomHeaders could not be found in the import file. All columns are required." ;
                        throw new ImportException( errorMessage ) ;
                    }

                    if ( dataTable.Columns[Recipients] == null )
                    {
                        const string errorMessage = "The column Recipients could not be found in the import file. All columns are required." ;
                        throw new ImportException( errorMessage ) ;
                    }

                    if ( dataTable.Columns[FallbackRecipients] == null )
                    {
                        const string errorMessage = "The column FallbackRecipients could not be found in the import file. All columns are required." ;
                        throw new ImportException( errorMessage ) ;
                    }

                    // Created once for the whole file. Its MailRecipients is searched again for
                    // every recipient and fallback address in every row.
                    var activeDirectory = new ActiveDirectory() ;
                    foreach ( DataRow row in dataTable.Rows )
                    {
                        // Each cell is cast to string, so a cell holding another type throws
                        // InvalidCastException, and that exception is not wrapped by the catch
                        // below.
                        var mailbox = new Pop3Mailbox() ;
                        if ( !Convert.IsDBNull( row[Username] ) )
                        {
                            mailbox.Name = (string) row[Username] ;
                        }

                        if ( !Convert.IsDBNull( row[Password] ) )
                        {
                            mailbox.Password = (string) row[Password] ;
                        }

                        if ( !Convert.IsDBNull( row[Server] ) )
                        {
                            mailbox.ServerName = (string) row[Server] ;
                        }

                        if ( !Convert.IsDBNull( row[Port] ) )
                        {
                            // 110 is passed as the fallback for a port that doesn't convert.
                            // DaysToLeaveOnServer gets 0 and Timeout gets 5 in the same way below.
                            mailbox.ServerPort = SafeConvert.ToInt32( (string) row[Port] , 110 , null ) ;
                        }

                        if ( !Convert.IsDBNull( row[Secure] ) )
                        {
                            var secureString = (string) row[Secure] ;
                            // An empty Secure cell leaves SslMode unchanged.
                            if ( !string.IsNullOrEmpty( secureString ) )
                            {
                                // The cell must equal an SslMode member name exactly, case
                                // included, because Contains on the name array compares strings
                                // ordinally; for example, Explicit selects SslMode.Explicit.
                                var sslModeTypes = Enum.GetNames( typeof( SslMode ) ) ;
                                if ( sslModeTypes.Contains( secureString ) )
                                {
                                    mailbox.SslMode = secureString.Parse<SslMode>() ;
                                }
                                else
                                {
                                    //if we get an unknown value here, then we will assume the input is a boolean value, and handle it appropriately
                                    var useSsl = SafeConvert.ToBoolean( secureString , false , CultureInfo.InvariantCulture ) ;
                                    // Example: true gives Explicit and false gives Disabled. Text
                                    // that is neither a member name nor a convertible boolean uses
                                    // the fallback false, so it also gives Disabled.
                                    mailbox.SslMode = useSsl ? SslMode.Explicit : SslMode.Disabled ;
                                }
                            }
                        }

                        // These boolean columns pass false as their fallback, except
                        // SearchReceivedField and SearchCustomHeaders, which pass true.
                        if ( !Convert.IsDBNull( row[IgnoreSslTrust] ) )
                        {
                            mailbox.IgnoreSslTrust = SafeConvert.ToBoolean( (string) row[IgnoreSslTrust] , false , CultureInfo.InvariantCulture ) ;
                        }

                        if ( !Convert.IsDBNull( row[DisableAPop] ) )
                        {
                            mailbox.DisableAPop = SafeConvert.ToBoolean( (string) row[DisableAPop] , false , CultureInfo.InvariantCulture ) ;
                        }

                        if ( !Convert.IsDBNull( row[LeaveMessagesOnServer] ) )
                        {
                            mailbox.LeaveMessagesOnServer = SafeConvert.ToBoolean( (string) row[LeaveMessagesOnServer] , false , CultureInfo.InvariantCulture ) ;
                        }

                        if ( !Convert.IsDBNull( row[DaysToLeaveOnServer] ) )
                        {
                            mailbox.DaysToLeaveOnServer = SafeConvert.ToInt32( (string) row[DaysToLeaveOnServer] , 0 , null ) ;
                        }

                        if ( !Convert.IsDBNull( row[AutoDetectRecipients] ) )
                        {
                            mailbox.AutoDetectRecipients = SafeConvert.ToBoolean( (string) row[AutoDetectRecipients] , false , CultureInfo.InvariantCulture ) ;
                        }

                        if ( !Convert.IsDBNull( row[AppendDeliveryFailureHeader] ) )
                        {
                            mailbox.AppendDeliveryFailureHeader = SafeConvert.ToBoolean( (string) row[AppendDeliveryFailureHeader] , false , CultureInfo.InvariantCulture ) ;
                        }

                        if ( !Convert.IsDBNull( row[AppendDeliveryFailureSubject] ) )
                        {
                            mailbox.AppendDeliveryFailureSubject = SafeConvert.ToBoolean( (string) row[AppendDeliveryFailureSubject] , false , CultureInfo.InvariantCulture ) ;
                        }

                        if ( !Convert.IsDBNull( row[Timeout] ) )
                        {
                            mailbox.Timeout = SafeConvert.ToInt32( (string) row[Timeout] , 5 , null ) ;
                        }

                        if ( !Convert.IsDBNull( row[SearchReceivedField] ) )
                        {
                            mailbox.SearchReceivedField = SafeConvert.ToBoolean( (string) row[SearchReceivedField] , true , CultureInfo.InvariantCulture ) ;
                        }

                        if ( !Convert.IsDBNull( row[SearchCustomHeaders] ) )
                        {
                            mailbox.SearchCustomHeaders = SafeConvert.ToBoolean( (string) row[SearchCustomHeaders] , true , CultureInfo.InvariantCulture ) ;
                        }

                        if ( !Convert.IsDBNull( row[Recipients] ) )
                        {
                            var recipientString = (string) row[Recipients] ;
                            // Addresses are split on commas only and are not trimmed. Each is then
                            // compared with every Exchange address using exact, case-sensitive
                            // equality. So in a list with a space after each comma, every entry
                            // after the first starts with that space and matches no directory
                            // address that lacks one.
                            var recipients = recipientString.Split( new[] { "," } , StringSplitOptions.RemoveEmptyEntries ) ;
                            foreach ( var emailAddress in recipients )
                            {
                                var recipient = activeDirectory.MailRecipients.Where( e => e.EmailAddress == emailAddress ).ToList() ;
                                // An unmatched address records an error and disables the mailbox,
                                // but the mailbox is still imported. The exception is when
                                // Recipients is left empty while AutoDetectRecipients is false,
                                // which fails validation below.
                                if ( recipient.Count == 0 )
                                {
                                    var message = "The email address " + emailAddress + " did not match any Exchange recipients. The mailbox " + mailbox.Name + " will be disabled." ;
                                    ImportErrors.Add( message ) ;
                                    mailbox.Enabled = false ;
                                }
                                else if ( recipient.Count > 1 )
                                {
                                    var message = "The email address " + emailAddress + " matched more than one Exchange recipient. Please check the recipients for the mailbox " + mailbox.Name + "." ;
                                    ImportErrors.Add( message ) ;
                                    foreach ( var exchangeRecipient in recipient )
                                    {
                                        var newRecipient = new Recipient( exchangeRecipient.CommonName , exchangeRecipient.EmailAddress , exchangeRecipient.LegacyAccountName , exchangeRecipient.IsPublicFolder ) ;
                                        mailbox.Recipients.Add( newRecipient ) ;
                                    }
                                }
                                else
                                {
                                    // With exactly one match, a copy of it is added as a new
                                    // Recipient built from its name, address, account name and
                                    // public-folder flag.
                                    var exchangeRecipient = recipient[0] ;
                                    {
                                        var newRecipient = new Recipient( exchangeRecipient.CommonName , exchangeRecipient.EmailAddress , exchangeRecipient.LegacyAccountName , exchangeRecipient.IsPublicFolder ) ;
                                        mailbox.Recipients.Add( newRecipient ) ;
                                    }
                                }
                            }
                        }

                        if ( !Convert.IsDBNull( row[FallbackRecipients] ) )
                        {
                            // Fallback addresses follow the same split and matching rules, and an
                            // unmatched one also disables the mailbox. The validation below does
                            // not check them.
                            var recipientString = (string) row[FallbackRecipients] ;
                            var recipients = recipientString.Split( new[] { "," } , StringSplitOptions.RemoveEmptyEntries ) ;
                            foreach ( var fallbackRecipientEmailAddress in recipients )
                            {
                                var recipient = activeDirectory.MailRecipients.Where( e => e.EmailAddress == fallbackRecipientEmailAddress ).ToList() ;
                                if ( recipient.Count == 0 )
                                {
                                    var message = "The email address " + fallbackRecipientEmailAddress + " did not match any Exchange recipients. Please check the Recipients on the Undeliverable Messages tab for the mailbox " + mailbox.Name + "." ;
                                    ImportErrors.Add( message ) ;
                                    mailbox.Enabled = false ;
                                }
                                else if ( recipient.Count > 1 )
                                {
                                    var message = "The email address " + fallbackRecipientEmailAddress + " matched more than one Exchange recipient. Please check the Recipients on the Undeliverable Messages tab for the mailbox " + mailbox.Name + "." ;
                                    ImportErrors.Add( message ) ;
                                    foreach ( var exchangeRecipient in recipient )
                                    {
                                        var newRecipient = new Recipient( exchangeRecipient.CommonName , exchangeRecipient.EmailAddress , exchangeRecipient.LegacyAccountName , exchangeRecipient.IsPublicFolder ) ;
                                        mailbox.FallbackRecipients.Add( newRecipient ) ;
                                    }
                                }
                                else
                                {
                                    var exchangeRecipient = recipient[0] ;
                                    {
                                        var newRecipient = new Recipient( exchangeRecipient.CommonName , exchangeRecipient.EmailAddress , exchangeRecipient.LegacyAccountName , exchangeRecipient.IsPublicFolder ) ;
                                        mailbox.FallbackRecipients.Add( newRecipient ) ;
                                    }
                                }
                            }
                        }

                        // Every failed check for the row is reported, one message each, and then
                        // the row is skipped. The message uses mailbox.Name, which is empty when
                        // the Username check is one of those that failed.
                        var errors = new List<string>() ;
                        if ( string.IsNullOrEmpty( mailbox.Name ) )
                        {
                            errors.Add( "The Username must be specified." ) ;
                        }

                        if ( string.IsNullOrEmpty( mailbox.Password ) )
                        {
                            errors.Add( "The Password must be specified." ) ;
                        }

                        if ( string.IsNullOrEmpty( mailbox.ServerName ) )
                        {
                            errors.Add( "The Server Name must be specified." ) ;
                        }

                        // Example: with AutoDetectRecipients false and every listed address
                        // unmatched, Recipients stays empty, so the row is rejected here instead
                        // of being imported disabled.
                        if ( !mailbox.AutoDetectRecipients && mailbox.Recipients.Count == 0 )
                        {
                            errors.Add( "At least one Recipient must be specified if AutoDetectRecipients is false." ) ;
                        }

                        if ( errors.Any() )
                        {
                            foreach ( var error in errors )
                            {
                                ImportErrors.Add( "The mailbox " + mailbox.Name + " could was not imported due to a validation error: " + error ) ;
                            }

                            continue ;
                        }

                        Mailboxes.Add( mailbox ) ;
                    }
                }
                else
                {
                    throw new ImportException( "The file " + fileName + " could not be found." ) ;
                }
            }
            catch ( Exception exception ) when ( exception is IOException || exception is UnauthorizedAccessException )
            {
                // Only IO and access errors are wrapped. An ImportException, or any other
                // exception, passes through unchanged.
                throw new ImportException( "Unable to import the file." , exception ) ;
            }
        }
    }
}
