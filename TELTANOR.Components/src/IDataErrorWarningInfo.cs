/*
 * Joins the warning contract with IDataErrorInfo and exposes errors and warnings as flags and
 * per-property dictionaries.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace TELTANOR.Components
{
    /// <summary>
    /// Both bases declare a string indexer with the same signature, so an implementer must
    /// implement at least one explicitly.
    /// </summary>
    public interface IDataErrorWarningInfo : IDataWarningInfo, IDataErrorInfo
    {
        bool HasErrors { get; }

        bool HasWarnings { get; }

        IDictionary<string, string> Errors { get; }

        IDictionary<string, string> Warnings { get; }
    }
}
