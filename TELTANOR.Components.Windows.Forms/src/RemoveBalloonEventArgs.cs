/*
 * Passes a control and the BalloonToolTip attached to it to event handlers. A handler can call
 * ClearBalloon, which sets that control's tooltip text to null.
 */
using System;
using System.Windows.Forms;

namespace TELTANOR.Components.Windows.Forms
{
    public class RemoveBalloonEventArgs : EventArgs
    {
        private readonly BalloonToolTip balloonToolTip;
        private readonly Control control;

        public RemoveBalloonEventArgs(BalloonToolTip balloonToolTip, Control control)
        {
            this.balloonToolTip = balloonToolTip;
            this.control = control;
        }

        public Control Control
        {
            get { return control; }
        }

        public void ClearBalloon()
        {
            balloonToolTip.SetToolTip(control, null);
        }
    }
}
