/*
 * Turns a C-style template such as "%05d" into a .NET composite format string and applies it with
 * string.Format. Each % specifier, with its optional width or precision, is rewritten in place
 * into a FormatMap template. The template's marker strings are then replaced by the alignment, by
 * the numeric format and, after a split on the data marker, by the argument index. Specifiers are
 * numbered in order from 0; when they outnumber the arguments, the array is padded with marker
 * texts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Types.Extensions.String;

namespace Types.Extensions.String.DataFormatter
{
    internal class CStyleDataFormatter:IDataFormatter
    {
        /// <summary>
        /// Marker strings in the FormatMap templates: the data marker is replaced by the argument
        /// index, and the other two by the alignment and the numeric format part.
        /// </summary>
        private const string DataIdentifier = "9ACEE749B82F";
        private const string PaddingIdentifier = "9ACEE749B820";
        private const string PaddingZeroIdentifier = "FC88A7CDE1EB";
        private const char FloatDataIdentifier = '.';
        private const string FormatIdentifier = "%";
        internal const string NoArgumentIndicator = "MissingArgument";

        /// <summary>
        /// The float entry is left open at the '.' so FormatData can append the precision zeros and
        /// the closing brace.
        /// </summary>
        private static readonly Dictionary<string, string> FormatMap = new Dictionary<string, string>
        {
            {"%d", "{"+DataIdentifier+","+PaddingIdentifier+":D"+PaddingZeroIdentifier+"}"},
            {"%u", "{"+DataIdentifier+","+PaddingIdentifier+":D"+PaddingZeroIdentifier+"}"},
            {"%X", "{"+DataIdentifier+":X"+PaddingZeroIdentifier+"}"},
            {"%x", "{"+DataIdentifier+":X"+PaddingZeroIdentifier+"}"},
            {"%ld", "{"+DataIdentifier+","+PaddingIdentifier+":D"+PaddingZeroIdentifier+"}"},
            {"%.f", "{"+DataIdentifier+","+PaddingIdentifier+":"+ PaddingZeroIdentifier+FloatDataIdentifier},
            {"%p", "{"+DataIdentifier+","+PaddingIdentifier+":X"+PaddingZeroIdentifier+"}"},
        };
        public string FormatData(string data, params object[] arguments)
        {
            // Without arguments, or with no '%' in data, the text is returned untouched, braces
            // included.
            if (arguments == null || !arguments.Any() || data.IndexOf(FormatIdentifier, StringComparison.InvariantCultureIgnoreCase) == -1)
            {
                return data;
            }

            // Braces in the text are literal, so they are doubled for string.Format.
            data = data.Replace("{", "{{").Replace("}", "}}");
            // Each pass rewrites the first remaining '%'; the inserted templates contain no '%',
            // so the loop ends once every specifier is replaced.
            while (true)
            {
                var formatIdentifierIndex = data.IndexOf(FormatIdentifier, StringComparison.InvariantCultureIgnoreCase);
                if (formatIdentifierIndex == -1)
                {
                    break;
                }

                var paddingData = new StringBuilder();
                string padding;
                // Collects '-' and digit characters after '%' as the width; for "%-5d" padding
                // becomes "-5".
                do
                {
                    padding = data[++formatIdentifierIndex].ToString();
                    if (padding == "-" || padding.IsNumericString())
                    {
                        paddingData.Append(padding);
                    }
                } while (padding == "-" || padding.IsNumericString());

                padding = paddingData.ToString();
                // Steps back to the character right after '%' and deletes the width, leaving "%d"
                // in data.
                formatIdentifierIndex = formatIdentifierIndex - paddingData.Length;
                data = data.Remove(formatIdentifierIndex, paddingData.Length);
                // The key is '%' plus the next character, for example "%d", or the next two after
                // the long prefix, "%ld"; a width such as 08 is kept in padding and not in the key.
                var key = $"{FormatIdentifier}{data[formatIdentifierIndex]}";
                if (key == "%l")
                {
                    key += data[formatIdentifierIndex + 1];
                }

                bool IsFloat()
                {
                    if (data[formatIdentifierIndex] != FloatDataIdentifier)
                    {
                        return false;
                    }

                    for (var i = formatIdentifierIndex + 1; i < data.Length; i++)
                    {
                        if (data[i] == 'f')
                        {
                            return true;
                        }
                    }

                    return false;
                }
                
                var isFloatFormat = IsFloat();
                var keyLength = key.Length;

                // Handles a '.' form with no 'f' after it: drops the '.', keeps the digits as
                // padding and takes the character before the next space, or the end, as the type.
                // For "%.3d " the key becomes "%d" with padding 3. Any other key missing from
                // FormatMap, such as "%s", makes the FormatMap lookup throw KeyNotFoundException.
                void HandleFormatPrefix()
                {
                    if (data[formatIdentifierIndex] == FloatDataIdentifier)
                    {
                        data = data.Remove(formatIdentifierIndex, 1);
                        paddingData.Length = 0;
                        int i;
                        for (i = formatIdentifierIndex; i < data.Length; i++)
                        {
                            if(data[i].ToString().IsNumericString())
                            {
                                paddingData.Append(data[i]);
                            }

                            if (data[i] == ' ')
                            {
                                break;
                            }
                        }

                        key = key.Replace(FloatDataIdentifier, data[i-1]);

                        padding = paddingData.ToString();
                        keyLength = key.Length + padding.Length;
                    }
                }

                // Alignment for the composite item: a width starting with 0, or none, gives 0; "5"
                // right-aligns in five columns and "-5" left-aligns. The hex entries have no
                // alignment slot.
                string CalculatePadding()
                {
                    if (key.ToLower() == "%x")
                    {
                        return string.Empty;
                    }

                    return padding.StartsWith("0") || padding == string.Empty ? 
                                                         "0" : padding;
                }

                // The digit part of the format: "08" with %d gives D08, and a plain width gives
                // D0. For floats, a leading-zero width becomes that many zeros before the point.
                string CalculateZeroPadding()
                {
                    if (key.ToLower() == "%x")
                    {
                        return padding;
                    }

                    return padding.StartsWith("0") && padding != string.Empty ? isFloatFormat ? string.Empty.PadRight(int.Parse(padding),'0') : padding : "0";
                }

                string format;
                if (isFloatFormat)
                {
                    // Counts the characters between '.' and 'f'; for "%.2f" this is 1, and
                    // int.Parse("2") adds two zeros after the point.
                    var precisionLength = data.IndexOf('f', formatIdentifierIndex) - formatIdentifierIndex - 1;

                    key = key + "f";
                    keyLength = key.Length + precisionLength;

                    // For "%.2f" this yields {marker,0:0.00}, so 3.14159 prints 3.14.
                    format = FormatMap[key] +
                             string.Empty.PadRight(int.Parse(data.Substring(formatIdentifierIndex + 1, precisionLength)), '0') + "}";
                }
                else
                {
                    if (!FormatMap.ContainsKey(key))
                    {
                        HandleFormatPrefix();
                    }

                    format = FormatMap[key];
                }

                var paddingAfter = CalculatePadding();
                var paddingZeroAfter = CalculateZeroPadding();
                var formattedData = format.Replace(PaddingIdentifier, paddingAfter)
                                          .Replace(PaddingZeroIdentifier, paddingZeroAfter);
                // formatIdentifierIndex-1 is the '%', and keyLength spans it plus the type
                // characters.
                data = data.Remove(formatIdentifierIndex-1, keyLength);
                data = data.Insert(formatIdentifierIndex-1, formattedData);
            }
            
            // Tracing "Val %04d" with 5: data is now "Val {marker,0:D04}", which splits into two
            // parts around the marker.
            var dataArr = data.Split(new []{DataIdentifier}, StringSplitOptions.RemoveEmptyEntries).ToList();
            var difference = dataArr.Count - arguments.Length;
            // There is one more part than there are specifiers, so this fires when specifiers
            // outnumber arguments. For "%d %d %d" with one argument, elements 1 and 2 become
            // MissingArgument2 and MissingArgument3.
            if (difference > 1)
            {
                difference--;
                Array.Resize(ref arguments, arguments.Length + difference);
                for (var i = arguments.Length-difference; i < arguments.Length; i++)
                {
                    arguments[i] = $"{NoArgumentIndicator}{i+1}";
                }
            }

            // Surplus arguments get no item, as in C.
            for (int i = 0, count = dataArr.Count - 1; i < count; i++)
            {
                // Places index i between parts i and i+1, turning the example into "Val
                // {0,0:D04}", which prints "Val 0005".
                dataArr.Insert(2 * i + 1, i.ToString());
            }
            return FormatData(dataArr, arguments);
        }

        private string FormatData(List<string> dataArr, params object[] arguments)
        {
            var formatStr = string.Join(string.Empty, dataArr);
            return arguments != null ? string.Format(formatStr, arguments) : null;
        }
    }
}
