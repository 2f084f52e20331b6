/*
 * Builds the delivery methods for one POP3 mailbox from the current delivery settings. It always
 * yields an SMTP method first, chosen by whether the mailbox auto-detects recipients, and then a
 * folder method only when folder delivery is enabled. Because the method is an iterator, the
 * settings are read and the objects created only when the result is enumerated, and again on each
 * enumeration.
 */
using System.Collections.Generic ;
using TELTANOR.ExchangeConnector.BusinessLogic.Settings ;

namespace TELTANOR.ExchangeConnector.BusinessLogic
{
    public static class DeliveryMethodFactory
    {
        public static IEnumerable<IDeliveryMethod> GetDeliveryMethods( Pop3Mailbox mailbox )
        {
            var smtpConnection = new SmtpConnection( AppSettings.Current.Delivery.ExchangeServerName ,
                AppSettings.Current.Delivery.ExchangeSmtpPort , AppSettings.Current.Delivery.ExchangeSmtpUseSsl , AppSettings.Current.Delivery.ExchangeSmtpIgnoreSslTrust ,
                SmtpConnection.DefaultSmtpTimeout ) ;

            IDeliveryMethod deliveryMethod ;
            if ( mailbox.AutoDetectRecipients )
            {
                deliveryMethod = new SmtpAutoRecipientsDeliveryMethod( mailbox , smtpConnection ) ;
            }
            else
            {
                deliveryMethod = new SmtpManualRecipientsDeliveryMethod( mailbox , smtpConnection ) ;
            }

            yield return deliveryMethod ;

            if ( AppSettings.Current.Delivery.FolderDelivery.Enabled )
            {
                yield return new FolderDeliveryMethod( mailbox ) ;
            }
        }
    }
}
