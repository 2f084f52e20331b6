/*
 * Turns a free-form phone number into a dial string for the phone system. NormalizeNumber first
 * keeps only digits and plus signs, then takes one of four routes: numbers starting with "+" are
 * passed through for E.164, shortened when they carry the home country (and area) code, or dialed
 * internationally; numbers without "+" are handled by whether a trunk prefix and home area codes
 * are configured. Every route except E.164 passthrough ends by putting the outbound dial prefix in
 * front when one is set. All settings are kept in readonly fields set at construction.
 */
namespace TELTANOR.OutlookClickToDial.BusinessLogic
{
    using System;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Converts phone numbers into a system-appropriate format.
    /// </summary>
    public class PhoneNumberNormalizer
    {
        /// <summary>
        /// When true, any number starting with "+" is returned with only its formatting removed,
        /// ignoring every other setting.
        /// </summary>
        private readonly bool enableE164Dialing;
        private readonly string outboundDialPrefix;
        /// <summary>
        /// Used only for "+" numbers whose country code is not the home one, placed after the
        /// outbound prefix.
        /// </summary>
        private readonly string internationalDialPrefix;
        /// <summary>
        /// Matched after the "+" to recognise national numbers, and prepended to numbers without
        /// "+" when prependHomeCountryCode is set; if null there, string concatenation adds
        /// nothing.
        /// </summary>
        private readonly string homeCountryCode;
        private readonly string trunkPrefix;
        /// <summary>
        /// Tried in array order and the first matching entry wins, so a shorter code listed first,
        /// such as "4", shadows a longer one starting with it, such as "425".
        /// </summary>
        private readonly string[] homeAreaCodes;
        /// <summary>
        /// Consulted only for "+home country" numbers while a trunk prefix is set: a stripped
        /// number starting with it gets no trunk prefix.
        /// </summary>
        private readonly string nationalSpecialNumberPrefix;
        /// <summary>
        /// Applied to national numbers on every route except those that matched a home area code;
        /// never applied to international or E.164 numbers.
        /// </summary>
        private readonly bool prependHomeCountryCode;
        /// <summary>
        /// When true, a matched home area code stays in the result instead of being cut; it never
        /// adds an area code that was not in the number.
        /// </summary>
        private readonly bool prependHomeAreaCode;

        /// <summary>
        /// Initializes a new instance of the <see cref="PhoneNumberNormalizer" /> class.
        /// </summary>
        /// <param name="enableE164Dialing">Determines whether E.164 dialing is always on.</param>
        /// <param name="outboundDialPrefix">The outbound dial prefix required to talk to a system trunk outside the network. May be <see langword="null"/>.</param>
        /// <param name="internationalDialPrefix">The prefix required to dial a number outside the country. May be <see langword="null"/>.</param>
        /// <param name="homeCountryCode">The system's home country code. May be <see langword="null"/>.</param>
        /// <param name="trunkPrefix">The prefix required to dial a number to any site in any area code nationally. May be <see langword="null"/>.</param>
        /// <param name="homeAreaCodes">The home area codes of the system. May be <see langword="null"/>.</param>
        /// <param name="nationalSpecialNumberPrefix">The prefix that indicates <paramref name="homeCountryCode"/> is not part of national trunk prefix.</param>
        /// <param name="prependHomeCountryCode"><see langword="true"/> to prepend a calling party number with the home country code.</param>
        /// <param name="prependHomeAreaCode"><see langword="true"/> to prepend a calling party number number with the home country code and area code.</param>
        public PhoneNumberNormalizer(bool enableE164Dialing, string outboundDialPrefix, string internationalDialPrefix, string homeCountryCode, string trunkPrefix, string[] homeAreaCodes, string nationalSpecialNumberPrefix, bool prependHomeCountryCode, bool prependHomeAreaCode)
        {
            // Values are stored as given without checks, so each prefix is concatenated exactly as
            // passed in.
            this.enableE164Dialing = enableE164Dialing;
            this.outboundDialPrefix = outboundDialPrefix;
            this.internationalDialPrefix = internationalDialPrefix;
            this.homeCountryCode = homeCountryCode;
            this.trunkPrefix = trunkPrefix;
            this.homeAreaCodes = homeAreaCodes;
            this.nationalSpecialNumberPrefix = nationalSpecialNumberPrefix;
            this.prependHomeCountryCode = prependHomeCountryCode;
            this.prependHomeAreaCode = prependHomeAreaCode;
        }

        /// <summary>
        /// Normalizes the given phone number according to the instance's settings.
        /// </summary>
        /// <param name="number">The phone number to normalize.</param>
        /// <returns>A correctly-formatted number according to the instance's settings.</returns>
        public string NormalizeNumber(string number)
        {
            // Every character except digits and "+" is removed, so "+1 (425) 555-0100" becomes
            // "+14255550100"; a "+" inside the number is kept as well. A null number makes
            // Regex.Replace throw ArgumentNullException.
            var normalizedNumber = Regex.Replace(number, @"[^\+0-9]", string.Empty).Trim();
            if (normalizedNumber.StartsWith("+"))
            {
                if (this.enableE164Dialing)
                {
                    return normalizedNumber;
                }

                // Without a home country code no number is national, so it is dialed as international.
                if (this.homeAreaCodes != null && !string.IsNullOrEmpty(this.homeCountryCode))
                {
                    foreach (var areaCode in this.homeAreaCodes)
                    {
                        // Example: country "1", area codes {"425"}, "+14255550100" matches here.
                        // An empty area code entry matches every "+1" number and so takes over the
                        // home-country handling below.
                        if (normalizedNumber.StartsWith("+" + this.homeCountryCode + areaCode))
                        {
                            string strippedPhoneNumber;
                            // With prependHomeAreaCode only the "+" and country code are cut
                            // ("4255550100"); otherwise the area code goes too ("5550100").
                            // Neither the trunk prefix nor the home country code is added on this
                            // route.
                            if (this.prependHomeAreaCode)
                            {
                                strippedPhoneNumber = normalizedNumber.Substring(1 + this.homeCountryCode.Length, normalizedNumber.Length - 1 - this.homeCountryCode.Length).Trim();
                            }
                            else
                            {
                                strippedPhoneNumber = normalizedNumber.Substring((1 + this.homeCountryCode.Length) + areaCode.Length, normalizedNumber.Length - 1 - this.homeCountryCode.Length - areaCode.Length).Trim();
                            }

                            string strippedNormalizedNumber;
                            // With outbound prefix "9" the result "5550100" becomes "95550100".
                            if (!string.IsNullOrEmpty(this.outboundDialPrefix))
                            {
                                strippedNormalizedNumber = this.outboundDialPrefix + strippedPhoneNumber;
                            }
                            else
                            {
                                strippedNormalizedNumber = strippedPhoneNumber;
                            }

                            return strippedNormalizedNumber;
                        }
                    }
                }

                // Home country without a home area code match: "+14085550100" with country "1"
                // gives "4085550100", or "14085550100" when prependHomeCountryCode is set.
                if (!string.IsNullOrEmpty(this.homeCountryCode) && normalizedNumber.StartsWith("+" + this.homeCountryCode))
                {
                    var strippedPhoneNumber = normalizedNumber.Substring(1 + this.homeCountryCode.Length, normalizedNumber.Length - 1 - this.homeCountryCode.Length);
                    if (this.prependHomeCountryCode)
                    {
                        strippedPhoneNumber = this.homeCountryCode + strippedPhoneNumber;
                    }

                    string strippedNormalizedNumber;
                    if (!string.IsNullOrEmpty(this.outboundDialPrefix))
                    {
                        if (!string.IsNullOrEmpty(this.trunkPrefix))
                        {
                            // The special-prefix test runs on the stripped number after any
                            // country code was prepended. Example: outbound "9", trunk "1", no
                            // special match: "4085550100" becomes "914085550100".
                            if (!string.IsNullOrEmpty(this.nationalSpecialNumberPrefix) && strippedPhoneNumber.StartsWith(this.nationalSpecialNumberPrefix))
                            {
                                strippedNormalizedNumber = this.outboundDialPrefix + strippedPhoneNumber;
                            }
                            else
                            {
                                strippedNormalizedNumber = this.outboundDialPrefix + this.trunkPrefix + strippedPhoneNumber;
                            }
                        }
                        else
                        {
                            strippedNormalizedNumber = this.outboundDialPrefix + strippedPhoneNumber;
                        }
                    }
                    else if (!string.IsNullOrEmpty(this.trunkPrefix))
                    {
                        // Same choice without an outbound prefix: a number starting with
                        // nationalSpecialNumberPrefix is dialed as it is, anything else gets the
                        // trunk prefix.
                        if (!string.IsNullOrEmpty(this.nationalSpecialNumberPrefix) && strippedPhoneNumber.StartsWith(this.nationalSpecialNumberPrefix))
                        {
                            strippedNormalizedNumber = strippedPhoneNumber;
                        }
                        else
                        {
                            strippedNormalizedNumber = this.trunkPrefix + strippedPhoneNumber;
                        }
                    }
                    else
                    {
                        strippedNormalizedNumber = strippedPhoneNumber;
                    }

                    return strippedNormalizedNumber;
                }

                // Foreign number: the "+" is dropped and the international prefix takes its place.
                // Example: outbound "9", international "011", "+442071234567" gives
                // "9011442071234567"; with neither set the bare "442071234567" is returned.
                var standardPhoneNumber = normalizedNumber.Substring(1, normalizedNumber.Length - 1);
                {
                    string standardNormalizedNumber;
                    if (!string.IsNullOrEmpty(this.outboundDialPrefix))
                    {
                        if (!string.IsNullOrEmpty(this.internationalDialPrefix))
                        {
                            standardNormalizedNumber = this.outboundDialPrefix + this.internationalDialPrefix + standardPhoneNumber;
                        }
                        else
                        {
                            standardNormalizedNumber = this.outboundDialPrefix + standardPhoneNumber;
                        }
                    }
                    else if (!string.IsNullOrEmpty(this.internationalDialPrefix))
                    {
                        standardNormalizedNumber = this.internationalDialPrefix + standardPhoneNumber;
                    }
                    else
                    {
                        standardNormalizedNumber = standardPhoneNumber;
                    }

                    return standardNormalizedNumber;
                }
            }

            // No leading "+" from here on; the route depends on whether a trunk prefix and home
            // area codes are set.
            if (!string.IsNullOrEmpty(this.trunkPrefix))
            {
                if (this.homeAreaCodes != null && this.homeAreaCodes.Length > 0)
                {
                    string areaCodeNormalizedNumber;
                    foreach (var areaCode in this.homeAreaCodes)
                    {
                        // Empty entries are skipped here, unlike the "+" route and the no-trunk
                        // route below, where an empty entry matches every number.
                        if (!string.IsNullOrEmpty(areaCode))
                        {
                            // For each entry the trunk-plus-area form is tested before the bare
                            // area code. Example: trunk "1", area "425": "14255550100" gives
                            // "5550100"; with prependHomeAreaCode the whole "14255550100" is kept,
                            // trunk prefix included.
                            if (normalizedNumber.StartsWith(this.trunkPrefix + areaCode))
                            {
                                string strippedPhoneNumber;
                                if (this.prependHomeAreaCode)
                                {
                                    strippedPhoneNumber = normalizedNumber;
                                }
                                else
                                {
                                    strippedPhoneNumber = normalizedNumber.Substring(this.trunkPrefix.Length + areaCode.Length, normalizedNumber.Length - this.trunkPrefix.Length - areaCode.Length);
                                }

                                if (!string.IsNullOrEmpty(this.outboundDialPrefix))
                                {
                                    areaCodeNormalizedNumber = this.outboundDialPrefix + strippedPhoneNumber;
                                }
                                else
                                {
                                    areaCodeNormalizedNumber = strippedPhoneNumber;
                                }

                                return areaCodeNormalizedNumber;
                            }

                            // Area code dialed without the trunk prefix: "4255550100" gives
                            // "5550100", or stays whole with prependHomeAreaCode.
                            if (normalizedNumber.StartsWith(areaCode))
                            {
                                string strippedPhoneNumber;
                                if (this.prependHomeAreaCode)
                                {
                                    strippedPhoneNumber = normalizedNumber;
                                }
                                else
                                {
                                    strippedPhoneNumber = normalizedNumber.Substring(areaCode.Length, normalizedNumber.Length - areaCode.Length);
                                }

                                if (!string.IsNullOrEmpty(this.outboundDialPrefix))
                                {
                                    areaCodeNormalizedNumber = this.outboundDialPrefix + strippedPhoneNumber;
                                }
                                else
                                {
                                    areaCodeNormalizedNumber = strippedPhoneNumber;
                                }

                                return areaCodeNormalizedNumber;
                            }
                        }
                    }

                    // No home area code matched, so the number is treated as national:
                    // "2065550100" becomes "12065550100"; a number already starting with the trunk
                    // digits is not prefixed again, even when those digits belong to the number
                    // itself.
                    if (!normalizedNumber.StartsWith(this.trunkPrefix))
                    {
                        normalizedNumber = this.trunkPrefix + normalizedNumber;
                    }

                    // The country code goes in front of the trunk prefix: "1" and "12065550100"
                    // give "112065550100"; a null homeCountryCode adds nothing.
                    if (this.prependHomeCountryCode)
                    {
                        normalizedNumber = this.homeCountryCode + normalizedNumber;
                    }

                    if (!string.IsNullOrEmpty(this.outboundDialPrefix))
                    {
                        areaCodeNormalizedNumber = this.outboundDialPrefix + normalizedNumber;
                    }
                    else
                    {
                        areaCodeNormalizedNumber = normalizedNumber;
                    }

                    return areaCodeNormalizedNumber;
                }
                
                {
                    // Trunk prefix set but no home area codes: the trunk prefix is not added on
                    // this route, only the optional country code and outbound prefix.
                    if (this.prependHomeCountryCode)
                    {
                        normalizedNumber = this.homeCountryCode + normalizedNumber;
                    }

                    string trunkNormalizedNumber;
                    if (!string.IsNullOrEmpty(this.outboundDialPrefix))
                    {
                        trunkNormalizedNumber = this.outboundDialPrefix + normalizedNumber;
                    }
                    else
                    {
                        trunkNormalizedNumber = normalizedNumber;
                    }

                    return trunkNormalizedNumber;
                }
            }

            // No trunk prefix: area codes are cut as in the trunk route, but entries are not
            // checked for empty, and StartsWith throws ArgumentNullException on a null entry.
            if (this.homeAreaCodes != null && this.homeAreaCodes.Length > 0)
            {
                string areaCodeNormalizedNumber;
                foreach (var areaCode in this.homeAreaCodes)
                {
                    if (normalizedNumber.StartsWith(areaCode))
                    {
                        string strippedPhoneNumber;
                        if (this.prependHomeAreaCode)
                        {
                            strippedPhoneNumber = normalizedNumber;
                        }
                        else
                        {
                            strippedPhoneNumber = normalizedNumber.Substring(areaCode.Length, normalizedNumber.Length - areaCode.Length);
                        }

                        if (!string.IsNullOrEmpty(this.outboundDialPrefix))
                        {
                            areaCodeNormalizedNumber = this.outboundDialPrefix + strippedPhoneNumber;
                        }
                        else
                        {
                            areaCodeNormalizedNumber = strippedPhoneNumber;
                        }

                        return areaCodeNormalizedNumber;
                    }
                }

                // No area code matched: only the optional country code and outbound prefix are
                // added, with no trunk prefix.
                if (this.prependHomeCountryCode)
                {
                    normalizedNumber = this.homeCountryCode + normalizedNumber;
                }

                if (!string.IsNullOrEmpty(this.outboundDialPrefix))
                {
                    areaCodeNormalizedNumber = this.outboundDialPrefix + normalizedNumber;
                }
                else
                {
                    areaCodeNormalizedNumber = normalizedNumber;
                }

                return areaCodeNormalizedNumber;
            }
            
            {
                // Neither trunk prefix nor home area codes: "5550100" with outbound "9" becomes
                // "95550100", or "915550100" with prependHomeCountryCode and country "1".
                if (this.prependHomeCountryCode)
                {
                    normalizedNumber = this.homeCountryCode + normalizedNumber;
                }

                string noSettingsNormalizedNumber;
                if (!string.IsNullOrEmpty(this.outboundDialPrefix))
                {
                    noSettingsNormalizedNumber = this.outboundDialPrefix + normalizedNumber;
                }
                else
                {
                    noSettingsNormalizedNumber = normalizedNumber;
                }

                return noSettingsNormalizedNumber;
            }
        }
    }
}
