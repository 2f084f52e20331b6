/*
 * Combines error and warning lookups with presence flags and string-keyed dictionaries of current
 * errors and warnings.
 */
using System.Collections.Generic;
using System.ComponentModel;


namespace TELTANOR.Components.Data
{
    public interface IValidatableObject : IDataWarningInfo, IDataErrorInfo
    {
        bool HasErrors { get; }
        
        bool HasWarnings { get; }

        IDictionary<string, string> Errors { get; }

        IDictionary<string, string> Warnings { get; }
    }
}
