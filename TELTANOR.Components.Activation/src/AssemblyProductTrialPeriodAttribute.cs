/*
 * Assembly-level attribute that carries the trial length in days.
 * AppActivationInformation.TrialPeriodDays reads it and falls back to 30 days when it is absent.
 */
using System;

namespace TELTANOR.Components.Activation
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public class AssemblyProductTrialPeriodAttribute : Attribute
    {
        public AssemblyProductTrialPeriodAttribute(int days)
        {
            Days = days;
        }

        public int Days
        {
            get;
            private set;
        }
    }
}
