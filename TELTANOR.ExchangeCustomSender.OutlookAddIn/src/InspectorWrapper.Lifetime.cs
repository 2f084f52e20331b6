using Outlook = Microsoft.Office.Interop.Outlook;

namespace TELTANOR.ExchangeCustomSender.OutlookAddIn
{
   public partial class InspectorWrapper
   {
      private readonly bool temporary;

      #region Constructor

      /// <summary>
      /// Wraps an inspector and sets up its item: the sender address and its signature.
      /// </summary>
      /// <param name="inspector">The inspector.</param>
      /// <param name="temporary"><c>true</c> when the caller disposes the wrapper (a ribbon callback);
      /// <c>false</c> when it lives as long as the inspector window and disposes itself when the
      /// window closes.</param>
      public InspectorWrapper(Outlook.Inspector inspector, bool temporary)
      {
         this.inspector = inspector;
         this.temporary = temporary;

         if (!temporary)
            ((Outlook.InspectorEvents_10_Event)inspector).Close += inspector_Close;

         Initialize();
      }

      #endregion

      #region Event handlers

      private void inspector_Close()
      {
         Dispose();
      }

      #endregion

      #region IDisposable

      public void Dispose()
      {
         if (inspector == null)
            return;

         if (!temporary)
            ((Outlook.InspectorEvents_10_Event)inspector).Close -= inspector_Close;

         if (commandBarsWrapper != null)
         {
            commandBarsWrapper.Dispose();
            commandBarsWrapper = null;
         }

         if (currentItemWrapper != null)
         {
            currentItemWrapper.Dispose();
            currentItemWrapper = null;
         }

         inspector.SafelyReleaseComObject();
         inspector = null;
      }

      #endregion
   }
}
