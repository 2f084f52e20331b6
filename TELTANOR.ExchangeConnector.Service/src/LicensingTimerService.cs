/*
 * Keeps the service's license in check. Start initializes activation once and, on success, starts
 * a daily timer. The timer's handler checks the trial when the product is not activated and
 * validates the activation code online when it is. Problems are emailed, logged as critical and
 * raised through LicenseValidationFailed, whose subscriber decides whether the service stops.
 * Consecutive online validation errors are counted in connectionFailures, which any server answer
 * resets, so only an unbroken run of failures leads to a ConnectionFailure event.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Timers;
using TELTANOR.Components.Activation;
using TELTANOR.ExchangeConnector.BusinessLogic;
using TELTANOR.ExchangeConnector.BusinessLogic.Logging;
using Timer = System.Timers.Timer;

namespace TELTANOR.ExchangeConnector.Service
{
    /// <summary>
    /// ConnectionFailures carries the running count only for ConnectionFailure; the trial and
    /// invalid-license cases pass 0.
    /// </summary>
    public class LicenseValidationFailedEventArgs : EventArgs
    {
        public LicenseValidationFailedEventArgs(LicenseValidationFailureMode failureMode, int connectionFailures)
        {
            FailureMode = failureMode;
            ConnectionFailures = connectionFailures;
        }

        public LicenseValidationFailureMode FailureMode { get; }
        public int ConnectionFailures { get; }
    }

    public enum LicenseValidationFailureMode
    {
        ConnectionFailure,
        InvalidLicense,
        TrialExpired
    }

    public class LicensingTimerService : IDisposable
    {
        private readonly Timer licensingTimer;
        /// <summary>
        /// Guards connectionFailures and the activation calls in the Elapsed handler, which
        /// System.Timers.Timer can raise on several thread-pool threads at once.
        /// </summary>
        [NonSerialized] private readonly object syncRoot = new object();
        private int connectionFailures;

        private readonly ActivationService activationService = new ActivationService();

        public LicensingTimerService()
        {
            // The first check comes one day after Start, not at start-up, because Start itself
            // only initializes activation.
            TimeSpan unlicensedValidationInterval = TimeSpan.FromDays(1);
            licensingTimer = new Timer(unlicensedValidationInterval.TotalMilliseconds);
            licensingTimer.AutoReset = true;
            licensingTimer.Elapsed += licensingTimer_Elapsed;
        }

        public event EventHandler<LicenseValidationFailedEventArgs> LicenseValidationFailed;

        protected virtual void OnLicenseValidationFailed(LicenseValidationFailedEventArgs e)
        {
            LicenseValidationFailed?.Invoke(this, e);
        }

        /// <summary>
        /// Returns true only when Initialize succeeds and the timer is running. If Initialize
        /// returns false, Start returns false without sending email or logging. An
        /// ActivationException also sends an email and logs the error before returning false.
        /// </summary>
        public bool Start()
        {
            //initialize the activation service for license verification
            try
            {
                if (activationService.Initialize())
                {
                    licensingTimer.Start();
                    return true;
                }
            }
            catch (ActivationException ex)
            {
                EmailNotification.Send(Properties.Resources.LicenseInitializationFailedEmailSubject, Properties.Resources.LicenseInitializationFailedMessage, true);
                Logger.LogException(Properties.Resources.LicenseInitializationFailedMessage, ex);
            }

            return false;
        }

        public void Stop()
        {
            licensingTimer.Stop();
        }

        private void licensingTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            //check the trial, or validate the licence, at the timer time
            {
                try
                {
                    //a lock is needed because sometimes the event handler is executed twice simultaneously - seems like a Timer bug
                    lock (syncRoot)
                    {
                        if (!activationService.ActivationProduct.IsActivated)
                        {
                            // Blocking on the async call keeps the check inside the lock, because
                            // an await cannot appear inside a lock statement.
                            if (!activationService.IsTrialValid().GetAwaiter().GetResult())
                            {
                                //the service is no longer activated
                                EmailNotification.Send(Properties.Resources.TrialExpiredEmailSubject, Properties.Resources.TrialExpiredMessage, true);
                                Logger.LogCriticalError(Properties.Resources.TrialExpiredMessage);

                                LicenseValidationFailedEventArgs ea = new LicenseValidationFailedEventArgs(LicenseValidationFailureMode.TrialExpired, 0);
                                OnLicenseValidationFailed(ea);
                            }
                        }
                        else
                        {
                            //validate the activation code in online mode
                            try
                            {
                                ActivationValidationResult validationResult = activationService.ActivationProduct.ValidateActivationCode(activationService.ActivationProduct.ActivationCode, true).GetAwaiter().GetResult();
                                // An Expired result still counts as active; only the remaining
                                // results raise InvalidLicense.
                                bool isActive = validationResult == ActivationValidationResult.Valid
                                                || validationResult == ActivationValidationResult.Expired;
                                // Any answer from the server, valid or not, counts as a working
                                // connection and ends the failure run.
                                connectionFailures = 0;

                                if (!isActive)
                                {
                                    EmailNotification.Send(Properties.Resources.LicenseInvalidEmailSubject, Properties.Resources.LicenseInvalidMessage, true);
                                    Logger.LogCriticalError(Properties.Resources.LicenseInvalidMessage);

                                    LicenseValidationFailedEventArgs ea = new LicenseValidationFailedEventArgs(LicenseValidationFailureMode.InvalidLicense, 0);
                                    OnLicenseValidationFailed(ea);
                                }
                            }
                            catch (ActivationException)
                            {
                                // Only ActivationException counts as a connection failure; any
                                // other exception reaches the outer catch and ends the process
                                // through ReportException.
                                connectionFailures++;
                            }

                            // The event is raised on every failing tick from the fourth on. Counts
                            // 4, 5 and 6 are reported as 4, 5 and 6, and the service's handler
                            // stops the service on 5.
                            if (connectionFailures > 3)
                            {
                                EmailNotification.Send(Properties.Resources.LicenseValidationFailedEmailSubject, Properties.Resources.LicenseValidationFailedMessage, true);
                                Logger.LogCriticalError(Properties.Resources.LicenseValidationFailedMessage);
                                
                                LicenseValidationFailedEventArgs ea = new LicenseValidationFailedEventArgs(LicenseValidationFailureMode.ConnectionFailure, connectionFailures);
                                OnLicenseValidationFailed(ea);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // ReportException exits the process, so the failing tick is the last one.
                    ExchangeConnectorService.ReportException(ex, true);
                    ThreadPool.QueueUserWorkItem((_) => { throw ex; });
                }
            }
        }

#pragma warning disable CA2119

        public void Dispose()
        {
            licensingTimer?.Dispose();
            activationService?.Dispose();
        }

#pragma warning restore CA2119
    }
}
