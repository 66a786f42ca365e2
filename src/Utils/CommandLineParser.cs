/*
 * Turns an argument array into a name-to-value dictionary: a name is a token with one or two
 * leading dashes removed, and the next non-dash token is its value. A name followed by another
 * dash token or by the end of the array gets "true". For example, -ExcelAddin -Language 'fr-FR'
 * yields ExcelAddin=true and Language=fr-FR.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace UiPath.Integration.OfficeExtensions.Utils
{
    internal class CommandLineParser
    {
        /// <summary>
        /// Strips at most one leading and one trailing quote, single or double, each independently.
        /// </summary>
        private static readonly Regex QuoteRemover = new Regex(@"^['""]?(.*?)['""]?$", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// A token without leading dashes does not match, so Replace returns it unchanged.
        /// </summary>
        private static readonly Regex DashRemover = new Regex(@"^-{1,2}(.*?)?$", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        public Dictionary<string, string> Parse(string[] arguments)
        {
            var parsedParams = new Dictionary<string, string>();

            string paramName = null;
            foreach (var item in arguments)
            {
                var token = item;

                if (paramName != null)
                {
                    if (token.StartsWith("-"))
                    {
                        if (!parsedParams.ContainsKey(paramName))
                        {
                            parsedParams.Add(paramName, "true");
                        }

                        paramName = DashRemover.Replace(token, "$1");
                    }
                    else
                    {
                        // For a repeated name the first value is kept and later ones are dropped.
                        if (!parsedParams.ContainsKey(paramName))
                        {
                            token = QuoteRemover.Replace(token, "$1");
                            parsedParams.Add(paramName, token);
                        }

                        paramName = null;
                    }
                }
                else
                {
                    // A token with no pending name becomes a name even without dashes: in a b c, a
                    // takes b as its value and c becomes a flag.
                    paramName = DashRemover.Replace(item, "$1");
                }
            }

            if (paramName != null && !parsedParams.ContainsKey(paramName))
            {
                parsedParams.Add(paramName, "true");
            }

            return parsedParams;
        }
    }
}
