/*
 * Turns instrument records and symbol strings into the parts the data-feed code works with.
 * ToSecurityFilter builds a SecurityFilter from an Instrument2 by way of ToValidCode and
 * GetExchange. ParseSymbol splits a symbol into a base code, a month text, a letter and an expiry
 * date, using MonthNames and MonthNumbers, which share the same keys, and NearestYearEndingIn for
 * the year. Every literal comes from ResourceStrings.LookupString, so each match is an exact
 * ordinal comparison against a looked-up value.
 */
#region using

using System;
using System.Collections.Generic;
using System.Globalization;

using OBVENO.DataFeedsCore;
using OBVENO.Common.Logging;

using ChartWindows;

#endregion

internal static class ContractHelper
{
    #region Static and Readonly Fields

    /// <summary>
    /// Maps each month key to its text. The keys are the same lookups, in the same order, as the
    /// keys of MonthNumbers, so both tables must be changed together. The keys must resolve to
    /// distinct strings, or the collection initializer throws when the class is first used.
    /// </summary>
    private static readonly Dictionary<string, string> MonthNames = new Dictionary<string, string>
    {
        { ResourceStrings.LookupString(-1879444497), ResourceStrings.LookupString(-1879461747) },
        { ResourceStrings.LookupString(-1879461761), ResourceStrings.LookupString(-1879461785) },
        { ResourceStrings.LookupString(-1879461784), ResourceStrings.LookupString(-1879461808) },
        { ResourceStrings.LookupString(-1879461820), ResourceStrings.LookupString(-1879461812) },
        { ResourceStrings.LookupString(-1879461840), ResourceStrings.LookupString(-1879461832) },
        { ResourceStrings.LookupString(-1879461842), ResourceStrings.LookupString(-1879461866) },
        { ResourceStrings.LookupString(-1879461861), ResourceStrings.LookupString(-1879461885) },
        { ResourceStrings.LookupString(-1879461880), ResourceStrings.LookupString(-1879460880) },
        { ResourceStrings.LookupString(-1879460893), ResourceStrings.LookupString(-1879460885) },
        { ResourceStrings.LookupString(-1879460901), ResourceStrings.LookupString(-1879460925) },
        { ResourceStrings.LookupString(-1879464716), ResourceStrings.LookupString(-1879460939) },
        { ResourceStrings.LookupString(-1879460954), ResourceStrings.LookupString(-1879460946) }
    };

    /// <summary>
    /// Gives each month key its number from 1 to 12. For each number, ParseSymbol's switch picks
    /// the key with the same lookup, so this table runs the other way from that switch.
    /// </summary>
    private static readonly Dictionary<string, int> MonthNumbers = new Dictionary<string, int>
    {
        { ResourceStrings.LookupString(-1879444497), 1 },
        { ResourceStrings.LookupString(-1879461761), 2 },
        { ResourceStrings.LookupString(-1879461784), 3 },
        { ResourceStrings.LookupString(-1879461820), 4 },
        { ResourceStrings.LookupString(-1879461840), 5 },
        { ResourceStrings.LookupString(-1879461842), 6 },
        { ResourceStrings.LookupString(-1879461861), 7 },
        { ResourceStrings.LookupString(-1879461880), 8 },
        { ResourceStrings.LookupString(-1879460893), 9 },
        { ResourceStrings.LookupString(-1879460901), 10 },
        { ResourceStrings.LookupString(-1879464716), 11 },
        { ResourceStrings.LookupString(-1879460954), 12 }
    };

    #endregion

    #region Public Methods

    /// <summary>
    /// Four specific exchange names are replaced first, whatever the instrument. After that,
    /// instruments without expiration keep their own exchange name. Expiring instruments get one
    /// value when SecType is its default, another for three specific names, and a fallback
    /// otherwise.
    /// </summary>
    private static string GetExchange(this Instrument2 instrument)
    {
        if (instrument.ExchangeName == ResourceStrings.LookupString(-1879462891))
        {
            return ResourceStrings.LookupString(-1879462865);
        }

        if (instrument.ExchangeName == ResourceStrings.LookupString(-1879461913))
        {
            return ResourceStrings.LookupString(-1879461901);
        }

        if (instrument.ExchangeName == ResourceStrings.LookupString(-1879461944))
        {
            return ResourceStrings.LookupString(-1879461948);
        }

        if (instrument.ExchangeName == ResourceStrings.LookupString(-1879461996))
        {
            return ResourceStrings.LookupString(-1879461969);
        }

        if (!instrument.HasExpiration())
        {
            return instrument.ExchangeName;
        }

        if (instrument.SecType == default(SecType))
        {
            return ResourceStrings.LookupString(-1879460961);
        }

        if (instrument.Name == ResourceStrings.LookupString(-1879460990) || instrument.Name == ResourceStrings.LookupString(-1879461003) || instrument.Name == ResourceStrings.LookupString(-1879461000))
        {
            return ResourceStrings.LookupString(-1879461035);
        }

        return ResourceStrings.LookupString(-1879461030);
    }

    /// <summary>
    /// Replaces one substring throughout Name, then swaps two specific results for other codes;
    /// ParseSymbol's marker branch maps those two codes back.
    /// </summary>
    private static string ToValidCode(this Instrument2 instrument)
    {
        string result = instrument.Name.Replace(ResourceStrings.LookupString(-1879461041), ResourceStrings.LookupString(-1879461070));
        if (result == ResourceStrings.LookupString(-1879460990))
        {
            result = ResourceStrings.LookupString(-1879461063);
        }

        if (result == ResourceStrings.LookupString(-1879461003))
        {
            result = ResourceStrings.LookupString(-1879461098);
        }

        return result;
    }

    /// <summary>
    /// Type is copied unchanged; only Code and Exchange are rewritten.
    /// </summary>
    public static SecurityFilter ToSecurityFilter(this Instrument2 instrument)
    {
        SecurityFilter filter = new SecurityFilter
        {
            Code = instrument.ToValidCode(),
            Exchange = instrument.GetExchange(),
            Type = instrument.SecType
        };

        return filter;
    }

    /// <summary>
    /// Returns four items in a fixed order: result symbol, month text, letter and expiry DateTime.
    /// Any exception inside is logged at debug level and the values reached so far are returned.
    /// Causes include a symbol too short for Substring, a non-digit where a number is read, or an
    /// unknown month key. The month stays empty and the date stays default(DateTime) when the
    /// failure comes before they are set.
    /// </summary>
    public static object[] ParseSymbol(this string symbol)
    {
        string veryShortMonth, month = string.Empty;

        string resultSymbol = symbol, letter = string.Empty;

        DateTime expDate = new DateTime();

        try
        {
            // Without the marker, the symbol is parsed for month and year; with it, the marker is
            // stripped and the method returns early.
            if (symbol.IndexOf(ResourceStrings.LookupString(-1879461117), StringComparison.Ordinal) == -1)
            {
                veryShortMonth = string.Empty;

                // A symbol containing the separator is read as a letter followed by six trailing
                // characters. The two characters at Length-5 and Length-4 hold the month number,
                // and the last character holds one year digit. For a ten-character symbol, the
                // letter is characters 0 to 3, the month is read from indexes 5 and 6, and the
                // year from index 9.
                int pos = symbol.IndexOf(ResourceStrings.LookupString(-1879445204), StringComparison.Ordinal);
                if (pos != -1)
                {

                    int shortMonthNumber = Convert.ToInt32(symbol.Substring(symbol.Length - 5, 2));

                    // A month number outside 1 to 12 matches no case, so veryShortMonth ends up as
                    // the year digit alone. Reading its second character further down then throws,
                    // and the catch returns an empty month and the default date, with resultSymbol
                    // already rebuilt.
                    switch (shortMonthNumber)
                    {
                        case 1:
                            veryShortMonth = ResourceStrings.LookupString(-1879444497);
                            break;
                        case 2:
                            veryShortMonth = ResourceStrings.LookupString(-1879461761);
                            break;
                        case 3:
                            veryShortMonth = ResourceStrings.LookupString(-1879461784);
                            break;
                        case 4:
                            veryShortMonth = ResourceStrings.LookupString(-1879461820);
                            break;
                        case 5:
                            veryShortMonth = ResourceStrings.LookupString(-1879461840);
                            break;
                        case 6:
                            veryShortMonth = ResourceStrings.LookupString(-1879461842);
                            break;
                        case 7:
                            veryShortMonth = ResourceStrings.LookupString(-1879461861);
                            break;
                        case 8:
                            veryShortMonth = ResourceStrings.LookupString(-1879461880);
                            break;
                        case 9:
                            veryShortMonth = ResourceStrings.LookupString(-1879460893);
                            break;
                        case 10:
                            veryShortMonth = ResourceStrings.LookupString(-1879460901);
                            break;
                        case 11:
                            veryShortMonth = ResourceStrings.LookupString(-1879464716);
                            break;
                        case 12:
                            veryShortMonth = ResourceStrings.LookupString(-1879460954);
                            break;
                    }

                    int year = Convert.ToInt32(symbol[symbol.Length - 1].ToString(CultureInfo.InvariantCulture));

                    veryShortMonth += year.ToString(CultureInfo.InvariantCulture);
                    letter = symbol.Substring(0, symbol.Length - 6);

                    if (letter == ResourceStrings.LookupString(-1879461130))
                    {
                        letter = ResourceStrings.LookupString(-1879461126);
                    }

                    if (letter == ResourceStrings.LookupString(-1879461138))
                    {
                        letter = ResourceStrings.LookupString(-1879460954);
                    }

                    // The rebuilt symbol is the letter followed by the month key and year digit,
                    // which is the two-character ending that the no-separator branch reads.
                    resultSymbol = letter + veryShortMonth;
                }
                else
                {
                    // Without the separator, the last two characters are taken as the month key
                    // and year digit; letter stays empty and resultSymbol stays the input
                    // unchanged.
                    veryShortMonth = symbol.Substring(symbol.Length - 2);
                }
            }
            else
            {
                // letter is set only for the two codes remapped below. The month is returned empty
                // and the date as default(DateTime).
                resultSymbol = symbol.Replace(ResourceStrings.LookupString(-1879461117), string.Empty);

                if (resultSymbol == ResourceStrings.LookupString(-1879461063))
                {
                    resultSymbol = letter = ResourceStrings.LookupString(-1879460990);
                }

                if (resultSymbol == ResourceStrings.LookupString(-1879461098))
                {
                    resultSymbol = letter = ResourceStrings.LookupString(-1879461003);
                }

                return new object[] { resultSymbol, string.Empty, letter, expDate};
            }

            if (veryShortMonth != string.Empty)
            {


                // The first character must be a key of MonthNames, or the lookup throws
                // KeyNotFoundException before month is assigned.
                string shortLetter = veryShortMonth[0].ToString(CultureInfo.InvariantCulture);
                int shortYear = Convert.ToInt32(veryShortMonth[1].ToString(CultureInfo.InvariantCulture));
                int fullYear = NearestYearEndingIn(shortYear);

                // The month text is the MonthNames value, then the separator, then the full year.
                month = MonthNames[shortLetter] + ResourceStrings.LookupString(-1879445204) + fullYear.ToString(CultureInfo.InvariantCulture);
                // The day is fixed at 15, not the real expiry day.
                expDate = new DateTime(fullYear, MonthNumbers[shortLetter], 15);
            }
        }
        catch (Exception ex)
        {
            LoggerHelper.LogDebug(String.Empty, ex.Message);
        }

        return new object[] { resultSymbol, month, letter, expDate };
    }

    /// <summary>
    /// The year ending in the given digit that lies nearest the current year.
    /// </summary>
    public static int NearestYearEndingIn(int digit)
    {
        // The result depends on the clock, so it moves as the current year changes. The candidate
        // year is the one in the current decade ending in digit, shifted by ten when it lies more
        // than five years away. If the current year ends in 3 and digit is 9, the candidate is six
        // years ahead, so the year four years back is returned. With digit 8, the candidate five
        // years ahead is kept.
        int currentYear = DateTime.Today.Year;
        int year = currentYear - currentYear % 10 + digit;
        if (year > currentYear + 5)
        {
            year -= 10;
        }
        else if (year < currentYear - 5)
        {
            year += 10;
        }
        return year;
    }

    public static bool IsSpecialCode(this string name)
    {
        // This is an exact ordinal comparison against five looked-up codes; a null name equals
        // none of them, so the method returns false.
        return name == ResourceStrings.LookupString(-1879461164) || name == ResourceStrings.LookupString(-1879461157) || name == ResourceStrings.LookupString(-1879461182) || name == ResourceStrings.LookupString(-1879461175) || name == ResourceStrings.LookupString(-1879461200);
    }

    /// <summary>
    /// Builds the looked-up prefix, count copies of the unit string, and then the suffix; a count
    /// of zero or less gives the prefix and suffix alone.
    /// </summary>
    public static string Indent(this int count)
    {
        string result = ResourceStrings.LookupString(-1879463572);
        for (int i = 0; i < count; i++)
        {
            result += ResourceStrings.LookupString(-1879445470);
        }

        result += ResourceStrings.LookupString(-1879463600);
        return result;
    }

    #endregion
}
