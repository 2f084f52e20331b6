/*
 * Carries a target type and a value; Value starts as the raw string and is settable.
 */
using System;

namespace TELTANOR.Components.Text
{
    public class ParseEventArgs
    {
        public ParseEventArgs(Type desiredType, string value)
        {
            DesiredType = desiredType;
            Value = value;
        }

        public Type DesiredType { get; }

        public object Value { get; set; }
    }
}
