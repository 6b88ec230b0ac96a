using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Dravenor.Utilities.Utils.CmdLineHelper
{
    /// <summary>
    /// Command line parser. Accepts "-name", "--name" or "/name" switches, with the value given
    /// after ":" or "=" or as the next argument, e.g. -ProcessName:notepad, /name=value, -name value.
    /// A switch without a value is set to "true". Names are case-insensitive.
    /// </summary>
    public class Arguments
    {
        // prefix, name, then the value after the first ":" or "=" (a value may itself hold ":", e.g. a path)
        private static readonly Regex Switch = new Regex(@"^(?:-{1,2}|/)([^:=]+)(?:[:=](.*))?$", RegexOptions.Compiled | RegexOptions.Singleline);

        private readonly Dictionary<string, string> _parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Parses the arguments passed in
        /// </summary>
        /// <param name="args">the command line arguments</param>
        public Arguments(string[] args)
        {
            string parameter = null;

            foreach (string arg in args ?? new string[0])
            {
                Match match = Switch.Match(arg);
                if (!match.Success)
                {
                    // A value belongs to the switch before it; a value with no switch is ignored.
                    if (parameter != null)
                    {
                        Add(parameter, Unquote(arg));
                        parameter = null;
                    }
                    continue;
                }

                // A switch still waiting for its value is a flag.
                if (parameter != null)
                {
                    Add(parameter, "true");
                    parameter = null;
                }

                if (match.Groups[2].Success)
                {
                    Add(match.Groups[1].Value, Unquote(match.Groups[2].Value));
                }
                else
                {
                    parameter = match.Groups[1].Value;
                }
            }

            if (parameter != null)
            {
                Add(parameter, "true");
            }
        }

        /// <summary>
        /// Gets the value of a switch, or null when it was not given
        /// </summary>
        /// <param name="param">the switch name</param>
        public string this[string param]
        {
            get
            {
                string value;
                return _parameters.TryGetValue(param, out value) ? value : null;
            }
        }

        // The first occurrence of a switch wins.
        private void Add(string parameter, string value)
        {
            if (!_parameters.ContainsKey(parameter))
            {
                _parameters.Add(parameter, value);
            }
        }

        private static string Unquote(string value)
        {
            return value.Trim('"', '\'');
        }
    }
}
