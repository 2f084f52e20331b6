/*
 * Pairs a sender address with a default signature name, and keeps a collection of such pairs. Both
 * types can be cloned. The collection's Clone builds a new collection holding a copy of each item,
 * so editing the copy's entries leaves the originals unchanged. Each explicit ICloneable.Clone
 * forwards to the typed Clone.
 */
using System.Collections.ObjectModel;

namespace TELTANOR.ExchangeCustomSender.OutlookAddIn.Configuration
{
   public class FromAddressSettings : System.ICloneable
   {
      private string fromAddress;
      public string FromAddress
      {
         get
         {
            return this.fromAddress;
         }
         set
         {
            this.fromAddress = value;
         }
      }

      private string defaultSignature;
      public string DefaultSignature
      {
         get
         {
            return this.defaultSignature;
         }
         set
         {
            this.defaultSignature = value;
         }
      }

      public FromAddressSettings Clone()
      {
         return new FromAddressSettings
                   {
                      FromAddress = this.FromAddress,
                      DefaultSignature = this.DefaultSignature,
                   };
      }

      #region ICloneable Members

      /// <summary>
      /// Callers holding the concrete type get a typed FromAddressSettings from Clone without
      /// casting.
      /// </summary>
      object System.ICloneable.Clone()
      {
         return Clone();
      }

      #endregion
   }

   public class FromAddressSettingsCollection : System.Collections.ObjectModel.Collection<FromAddressSettings>, System.ICloneable
   {
      #region ICloneable Members

      /// <summary>
      /// Deep clone operation
      /// </summary>
      /// <returns></returns>
      public FromAddressSettingsCollection Clone()
      {
         FromAddressSettingsCollection clone = new FromAddressSettingsCollection();
         foreach (FromAddressSettings oSource in this)
         {
            // Each item is copied instead of being added by reference, which makes the clone deep.
            // An empty source yields an empty clone.
            FromAddressSettings oCloneItem = oSource.Clone();
            clone.Add(oCloneItem);
         }
         return clone;
      }

      object System.ICloneable.Clone()
      {
         return Clone();
      }

      #endregion
   }
}
