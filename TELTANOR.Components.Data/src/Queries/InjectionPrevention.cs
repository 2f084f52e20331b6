/*
 * Doubles each single quote so a value can sit in a quoted SQL literal: it's becomes it''s.
 */
using System;

namespace TELTANOR.Components.Data.Queries {

    public class InjectionPrevention {

        public static string EscapeString(
            string value) {

            return value.Replace("'", "''");
        }
    }
}
