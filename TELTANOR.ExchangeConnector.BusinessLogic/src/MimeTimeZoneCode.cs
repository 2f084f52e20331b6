/*
 * Maps time zone abbreviations to whole-hour UTC offsets; aliases share values, so converting an
 * offset back to a name may return either alias.
 */
namespace TELTANOR.ExchangeConnector.BusinessLogic
{
    internal enum MimeTimeZoneCode : int
    {
        UT = 0,
        GMT = 0,
        EST = -5,
        EDT = -4,
        CST = -6,
        CDT = -5,
        MST = -7,
        MDT = -6,
        PST = -8,
        PDT = -7
    }
}
