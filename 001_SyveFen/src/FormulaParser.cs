/*
 * Splits a formula string into tokens, converts them to postfix order with an operator stack, and
 * evaluates postfix token arrays with decimal arithmetic. ParseFormula tokenizes once to collect
 * '$' entries into an OrderCollection and a sign map, and again to build the postfix array stored
 * in the returned ConfigBundle. Substitute replaces postfix tokens that name known PriceTimeEntry
 * values with their prices and passes the result to Evaluate, which runs under a per-instance
 * lock.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

// Formelrechner.
public sealed class FormulaParser
{
    // Operatoren der Formeln.
    private static List<string> lstOperators
        = new List<string>(new string[] { "(", ")", "+", "-", "*", "/", "^" });
    // Operatoren, die beim Zerlegen als einzelnes Zeichen gelten.
    private static List<string> lstSingleCharOperators
        = new List<string>(new string[] { "(", ")", "+", "-", "*", "/", "^" });

    /// <summary>
    /// Instance lock taken by Evaluate, so concurrent calls on one parser run one at a time.
    /// </summary>
    private object objAddLocker = new object();


    /// <summary>
    /// A digit starts a number that takes further digits, '.' and ','; a letter starts a name that
    /// takes letters, digits and '~'. Every other character, spaces included, becomes a
    /// one-character token, so "ab1+2.5" gives "ab1", "+" and "2.5".
    /// </summary>
    private static IEnumerable<string> Tokenize(string data)
    {
        int i = 0;
        while (i < data.Length)
        {
            string strToken = "" + data[i];
            if (!lstSingleCharOperators.Contains(data[i].ToString()))
            {
                // numbers and decimal-points or thousand-points are 'word-chars'
                if (char.IsDigit(data[i]))
                {
                    for (int j = i + 1; j < data.Length; j++)
                    {
                        if (!char.IsDigit(data[j]) && (data[j] != '.' && data[j] != ','))
                        {
                            break;
                        }

                        strToken += data[j];
                    }
                }
                else if (char.IsLetter(data[i]))
                {
                    // letters, digits and '~' are 'word-chars' too
                    for (int j = i + 1; j < data.Length; j++)
                    {
                        if (!char.IsLetter(data[j]) && !char.IsDigit(data[j]) && data[j] != '~')
                        {
                            break;
                        }
                        strToken += data[j];
                    }
                }
            }
            yield return strToken;
            // Advancing by the token's length puts every character into exactly one token.
            i += strToken.Length;
        }
    }

    // Liefert die neue Formel zurück
    public ConfigBundle ParseFormula(string inputFormel)
    {
        inputFormel = inputFormel.Replace(",", ".");    // Ist wichtig wg. Parametererkennung vorher nötig.

        var returnValue = new OrderCollection();
        var efi = Tokenize(inputFormel).ToList();

        var dictStoredValues = new Dictionary<string, bool>();
        var tmpStoredValue = true;
        var tmpCloseTimeValue = 1;

        // Walks the tokens left to right: an integer token sets the count and a '-' clears the
        // flag for the next '$' token, and both reset to 1 and true once that token is recorded.
        foreach (var efiElement in efi)
        {
            // int.TryParse rejects tokens such as "2.5", so only whole numbers set the count.
            var isCloseValue = int.TryParse(efiElement, out var closeTimeValue);
            if (isCloseValue)
            {
                tmpCloseTimeValue = closeTimeValue;
            }
            if (efiElement == "-")
            {
                tmpStoredValue = false;
            }
            // Only the first occurrence of a '$' token is recorded; later duplicates leave both
            // collections unchanged.
            if (efiElement.Contains("$") && !dictStoredValues.ContainsKey(efiElement))
            {
                dictStoredValues.Add(efiElement, tmpStoredValue);

                returnValue.AddEntry(efiElement, tmpCloseTimeValue, tmpStoredValue);
                tmpStoredValue = true;
                tmpCloseTimeValue = 1;
            }
        }
        // return values 
        return new ConfigBundle
        {
            Names = ExtractKeyFormelInformation(inputFormel),
            OptionFlags = dictStoredValues,
            Display = returnValue
        };
    }

    // Wandelt die Formel in Postfix-Notation um
    private static string[] ExtractKeyFormelInformation(string strInfo)
    {
        // Shunting-yard: operands go straight to output, and operators wait on the stack until an
        // operator of no higher priority arrives or a ')' pops back to its '('. For example,
        // "a+b*c" gives a, b, c, *, +.
        var inputData = Tokenize(strInfo).ToList();
        var s = new Stack<string>();
        var output = new List<string>();

        foreach (var token in inputData)
        {
            if (lstOperators.Contains(token))
            {
                if (s.Count > 0 && token != "(")
                {
                    if (token == ")")
                    {
                        var popToken = s.Pop();
                        while (popToken != "(")
                        {
                            output.Add(popToken);
                            popToken = s.Pop();
                        }
                    }
                    else
                    {
                        // Pops while the stack top has equal or higher priority, so equal
                        // operators, '^' included, are emitted left to right; a '(' on top
                        // (priority 0) stops the loop.
                        while (s.Count > 0 && DictionaryOperatorsByPriority(token) <= DictionaryOperatorsByPriority(s.Peek()))
                        {
                            output.Add(s.Pop());
                        }
                        s.Push(token);
                    }
                }
                else
                {
                    s.Push(token);
                }
            }
            else
            {
                output.Add(token);
            }
        }
        // Stack enumeration runs from top to bottom, so leftover operators come out in pop order.
        if (s.Count > 0)
        {
            foreach (var element in s)
            {
                output.Add(element);
            }
        }

        return output.ToArray();
    }

    // Hilfsfunktion für ExtractKeyInformation
    private static byte DictionaryOperatorsByPriority(string key)
    {
        switch (key)
        {
            case "(":
            case ")":
                return 0;
            case "+":
            case "-":
                return 1;
            case "*":
            case "/":
                return 2;
            case "^":
                return 3;
            default:
                return 4;
        }
    }

    // Liefert die Variablen der Formel zurück
    public List<string> GetVariableNames(string inputFormel)
    {
        var strKeys = ParseFormula(inputFormel).Names;
        var lstVariables = new List<string>();
        foreach (var strKey in strKeys)
        {
            if (!lstOperators.Contains(strKey))
            {
                try
                {
                    Convert.ToDouble(strKey, CultureInfo.InvariantCulture);
                }
                catch
                {
                    lstVariables.Add(strKey);
                }
            }
        }
        return lstVariables;
    }

    // Ersetzt die Variablen durch ihre Werte und errechnet die Formel
    public PriceTimeEntry Substitute(string[] strExtractedFormel, Dictionary<string, PriceTimeEntry> dictValues)
    {
        var lstKeys = new List<string>();
        var latestTime = default(DateTime);
        foreach (var strKey in strExtractedFormel)
        {
            if (dictValues.ContainsKey(strKey))
            {
                var entry = dictValues[strKey];
                var strPrice = entry.Price.ToString(CultureInfo.InvariantCulture);
                if (entry.Time > latestTime)
                {
                    latestTime = entry.Time;
                }
                lstKeys.Add(strPrice);
            }
            else
            {
                lstKeys.Add(strKey);
            }
        }

        var decResult = Evaluate(lstKeys.ToArray());
        return new PriceTimeEntry
        {
            Time = latestTime,
            Price = decResult
        };
    }

    // Errechnet die in der Formel hinterlegten Zahlenoperationen.
    public decimal Evaluate(string[] strExtractedFormel)
    {
        decimal resultDecimal;

        lock (objAddLocker)
        {
            if (strExtractedFormel.Length == 1)
            {
                resultDecimal = decimal.Parse(strExtractedFormel[0], CultureInfo.InvariantCulture);
            }
            else
            {
                var stackInformations = new Stack<string>();
                var queueCalculate = new Queue<string>(strExtractedFormel);
                var strTmpKey = queueCalculate.Dequeue();

                do
                {
                    if (!lstOperators.Contains(strTmpKey))
                    {
                        stackInformations.Push(strTmpKey);
                        strTmpKey = queueCalculate.Dequeue();
                    }
                    else
                    {
                        decimal decResult = new decimal(0);
                        try
                        {
                            switch (strTmpKey)
                            {
                                case "+":
                                    var decNumber1Plus = decimal.Parse(stackInformations.Pop(), CultureInfo.InvariantCulture);
                                    var decNumber2Plus = decimal.Parse(stackInformations.Pop(), CultureInfo.InvariantCulture);
                                    decResult = decNumber2Plus + decNumber1Plus;
                                    break;
                                case "-":
                                    var decNumber1Minus = decimal.Parse(stackInformations.Pop(), CultureInfo.InvariantCulture);
                                    var decNumber2Minus = decimal.Parse(stackInformations.Pop(), CultureInfo.InvariantCulture);
                                    decResult = decNumber2Minus - decNumber1Minus;
                                    break;
                                case "*":
                                    var decNumber1Mal = decimal.Parse(stackInformations.Pop(), CultureInfo.InvariantCulture);
                                    var decNumber2Mal = decimal.Parse(stackInformations.Pop(), CultureInfo.InvariantCulture);
                                    decResult = decNumber2Mal * decNumber1Mal;
                                    break;
                                case "/":
                                    var decNumber1Dividend = decimal.Parse(stackInformations.Pop(), CultureInfo.InvariantCulture);
                                    var decNumber2Dividend = decimal.Parse(stackInformations.Pop(), CultureInfo.InvariantCulture);
                                    decResult = decNumber2Dividend / decNumber1Dividend;
                                    break;
                                case "^":
                                    var decHochZahl = decimal.Parse(stackInformations.Pop(), CultureInfo.InvariantCulture);
                                    var decBasisZahl = decimal.Parse(stackInformations.Pop(), CultureInfo.InvariantCulture);
                                    // Power goes through double via Math.Pow and back to decimal,
                                    // so a result outside decimal's range throws inside the try.
                                    decResult = Convert.ToDecimal(Math.Pow(decimal.ToDouble(decBasisZahl), decimal.ToDouble(decHochZahl)));
                                    break;
                            }
                        }
                        catch (Exception e)
                        {
                            // A failed parse or operation is written to the console, and the
                            // pushed result stays 0.
                            Console.WriteLine(e);
                        }
                        stackInformations.Push(decResult.ToString(CultureInfo.InvariantCulture));
                        // Leaving here after the last operator is what ends the loop, since the
                        // Count >= 0 condition holds for any queue.
                        if (queueCalculate.Count <= 0)
                        {
                            break;
                        }

                        strTmpKey = queueCalculate.Dequeue();
                    }
                } while (queueCalculate.Count >= 0);
                resultDecimal = decimal.Parse(stackInformations.Pop(), CultureInfo.InvariantCulture);
            }
        }

        return resultDecimal;
    }
}
