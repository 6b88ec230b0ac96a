using System;

namespace Dravenor.Utilities.Utils
{
    /// <summary>
    /// Reads one environment variable, or expands the variables in a text.
    /// </summary>
    public class EnvironmentReader
    {
        private readonly string _value;
        private readonly EnvironmentVariableTarget _target;

        /// <param name="value">The variable's name, or the text to expand.</param>
        /// <param name="target">Where the variable is read from.</param>
        public EnvironmentReader(string value, EnvironmentVariableTarget target = EnvironmentVariableTarget.Process)
        {
            _value = value;
            _target = target;
        }

        public string GetVariableValue()
        {
            return Environment.GetEnvironmentVariable(_value, _target);
        }

        public string GetExpandedEnvironmentVariables()
        {
            return Environment.ExpandEnvironmentVariables(_value);
        }
    }
}
