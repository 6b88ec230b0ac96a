/*
 * Maps a WQL operator token to a WhereOperationType and applies that operator to two operands.
 * Parse accepts AND and OR in any letter case and the seven symbol operators only as exact text;
 * anything else throws QueryParseException. WhereConditionToken builds one of these for each
 * operator token and later passes Evaluate operands it has already converted to numbers, bools,
 * strings or values read from the WMI object. Evaluate picks the comparison by operand type and
 * returns a boxed bool, or throws when the operator does not fit that type. ToString turns the
 * type back into its token text.
 */
using System;
using System.Globalization;

namespace Obrotro.Dmc.Vda.Wmi.Provider
{
    /// <summary>
    /// The where operation.
    /// </summary>
    public class WhereOperation
    {
        #region Constants

        /// <summary>
        /// The and.
        /// </summary>
        public const string And = "AND";

        /// <summary>
        /// The or.
        /// </summary>
        public const string Or = "OR";

        /// <summary>
        /// The not.
        /// </summary>
        public const string Not = "!";

        /// <summary>
        /// The equal.
        /// </summary>
        public const string Equal = "=";

        /// <summary>
        /// The not equal.
        /// </summary>
        public const string NotEqual = "<>";

        /// <summary>
        /// The more.
        /// </summary>
        public const string More = ">";

        /// <summary>
        /// The less.
        /// </summary>
        public const string Less = "<";

        /// <summary>
        /// The more equal.
        /// </summary>
        public const string MoreEqual = ">=";

        /// <summary>
        /// The less equal.
        /// </summary>
        public const string LessEqual = "<=";

        #endregion

        #region Private fields and constructor

        // operation type such as =, LIKE etc
        private WhereOperationType _type;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="operation">
        /// The operation.
        /// </param>
        public WhereOperation(string operation)
        {
            // An unknown token throws here, so a new instance holds one of the nine known types.
            // The OperationType setter can still change it afterwards.
            Parse(operation);
        }
        #endregion

        #region Public methods

        /// <summary>
        /// //Parse operation passed as string
        /// </summary>
        /// <param name="line">
        /// The line.
        /// </param>
        public void Parse(string line)
        {
            // _type is reset before matching, so if Parse is called again on an existing instance
            // and throws, the type is left as Unknown rather than keeping the earlier operator.
            _type = WhereOperationType.Unknown;
            // AND and OR compare case-insensitively under the current culture, so "and" and "Or"
            // both match. The symbols compare exactly, so "<>" must arrive as one two-character
            // token.
            if (line.Equals(And, StringComparison.CurrentCultureIgnoreCase))
            {
                _type = WhereOperationType.And;
            }
            else if (line.Equals(Or, StringComparison.CurrentCultureIgnoreCase))
            {
                _type = WhereOperationType.Or;
            }
            else if (line.Equals(Not))
            {
                _type = WhereOperationType.Not;
            }
            else if (line.Equals(Equal))
            {
                _type = WhereOperationType.Equal;
            }
            else if (line.Equals(NotEqual))
            {
                _type = WhereOperationType.NotEqual;
            }
            else if (line.Equals(More))
            {
                _type = WhereOperationType.More;
            }
            else if (line.Equals(Less))
            {
                _type = WhereOperationType.Less;
            }
            else if (line.Equals(MoreEqual))
            {
                _type = WhereOperationType.MoreEqual;
            }
            else if (line.Equals(LessEqual))
            {
                _type = WhereOperationType.LessEqual;
            }
            else
            {
                throw new QueryParseException(string.Format(CultureInfo.InvariantCulture, "Unknown operation {0}", line));
            }
        }

        /// <summary>
        /// Evaluate operation
        /// </summary>
        /// <param name="leftParameter">
        /// The left Parameter.
        /// </param>
        /// <param name="rightParameter">
        /// The right Parameter.
        /// </param>
        /// <returns>
        /// Evaluate value
        /// </returns>
        /// <exception cref="QueryParseException">
        /// Exception
        /// </exception>
        public object Evaluate(object leftParameter, object rightParameter)
        {
            object result = null;
            // A null operand, for example a WMI property that has no value, is rejected before any
            // type test runs.
            if (leftParameter == null || rightParameter == null)
            {
                throw new QueryParseException("Operand can't be null");
            }

            bool needNotify = false;
            // This branch is entered when either side is an int. The other side goes through
            // Convert.ToInt32, so a bool counts as 1 or 0 and a digit string is parsed, while a
            // non-numeric string throws FormatException.
            if (leftParameter is int || rightParameter is int)
            {
                // Compare ints
                int left = Convert.ToInt32(leftParameter, CultureInfo.InvariantCulture);
                int right = Convert.ToInt32(rightParameter, CultureInfo.InvariantCulture);

                if (_type == WhereOperationType.More)
                {
                    result = left > right;
                }
                else if (_type == WhereOperationType.MoreEqual)
                {
                    result = left >= right;
                }
                else if (_type == WhereOperationType.Less)
                {
                    result = left < right;
                }
                else if (_type == WhereOperationType.LessEqual)
                {
                    result = left <= right;
                }
                else if (_type == WhereOperationType.Equal)
                {
                    result = left == right;
                }
                else if (_type == WhereOperationType.NotEqual)
                {
                    result = left != right;
                }
                else
                {
                    needNotify = true;
                }
            }

            // This is a separate if, not an else, so with one int and one double operand it runs
            // after the int block and its result replaces the int result. For example, 5 = 5.4
            // first gives true, because Convert.ToInt32 rounds 5.4 to 5, and then false here, so
            // false is returned.
            if (leftParameter is double || rightParameter is double)
            {
                // Compare doubles
                double left = Convert.ToDouble(leftParameter, CultureInfo.InvariantCulture);
                double right = Convert.ToDouble(rightParameter, CultureInfo.InvariantCulture);

                if (_type == WhereOperationType.More)
                {
                    result = left > right;
                }
                else if (_type == WhereOperationType.MoreEqual)
                {
                    result = left >= right;
                }
                else if (_type == WhereOperationType.Less)
                {
                    result = left < right;
                }
                else if (_type == WhereOperationType.LessEqual)
                {
                    result = left <= right;
                }
                else if (_type == WhereOperationType.Equal)
                {
                    result = left == right;
                }
                else if (_type == WhereOperationType.NotEqual)
                {
                    result = left != right;
                }
                else
                {
                    needNotify = true;
                }
            }
            else if (leftParameter is bool || rightParameter is bool)
            {
                // Compare bool
                bool left = Convert.ToBoolean(leftParameter, CultureInfo.InvariantCulture);
                bool right = Convert.ToBoolean(rightParameter, CultureInfo.InvariantCulture);

                if (_type == WhereOperationType.Equal)
                {
                    result = left == right;
                }
                else if (_type == WhereOperationType.NotEqual)
                {
                    result = left != right;
                }
                else if (_type == WhereOperationType.And)
                {
                    // AND and OR are handled only in this branch. That branch is reached only when
                    // neither operand is a double, and in practice it is fed the bool results of
                    // child conditions. Both sides were evaluated before this call, so && and ||
                    // here skip no work. A string operand goes through Convert.ToBoolean, which
                    // accepts "true" or "false" in any case and throws FormatException otherwise.
                    result = left && right;
                }
                else if (_type == WhereOperationType.Or)
                {
                    result = left || right;
                }
                else
                {
                    needNotify = true;
                }
            }

            // This runs only when no numeric or bool block produced a result, so a string operand
            // never replaces an earlier result. It is case-sensitive and ordinal.
            if (result == null && (leftParameter is string || rightParameter is string))
            {
                // Compare strings - equal only
                string left = Convert.ToString(leftParameter, CultureInfo.InvariantCulture);
                string right = Convert.ToString(rightParameter, CultureInfo.InvariantCulture);

                if (_type == WhereOperationType.Equal)
                {
                    result = left == right;
                }
                else if (_type == WhereOperationType.NotEqual)
                {
                    result = left != right;
                }
                else
                {
                    needNotify = true;
                }
            }

            // The flag stays set even if a later branch produced a result. For example, an int on
            // one side and a bool on the other with AND is flagged by the int branch and then
            // computed by the bool branch, but it still throws here.
            if (needNotify)
            {
                throw new QueryParseException(string.Format(CultureInfo.InvariantCulture, "Operation {0} is not supported", _type));
            }

            // When neither operand is an int, double, bool or string, for instance two long
            // values, no branch runs and null is returned. WhereConditionToken.Evaluate then
            // rejects any result that is not a bool as a malformed condition.
            return result;
        }

        /// <summary>
        /// Convert operation to String
        /// </summary>
        /// <returns>
        /// The to string.
        /// </returns>
        public override string ToString()
        {
            // Unknown, or any value set through OperationType outside the nine cases, gives an
            // empty string. Each known type returns the constant Parse matched, so AND and OR come
            // back upper-case whatever case the query used.
            string result = string.Empty;
            if (_type == WhereOperationType.And)
            {
                result = And;
            }
            else if (_type == WhereOperationType.Or)
            {
                result = Or;
            }
            else if (_type == WhereOperationType.Not)
            {
                result = Not;
            }
            else if (_type == WhereOperationType.Equal)
            {
                result = Equal;
            }
            else if (_type == WhereOperationType.NotEqual)
            {
                result = NotEqual;
            }
            else if (_type == WhereOperationType.More)
            {
                result = More;
            }
            else if (_type == WhereOperationType.Less)
            {
                result = Less;
            }
            else if (_type == WhereOperationType.MoreEqual)
            {
                result = MoreEqual;
            }
            else if (_type == WhereOperationType.LessEqual)
            {
                result = LessEqual;
            }
            return result;
        }
        #endregion

        #region Public properties
        /// <summary>
        /// Get operation type
        /// </summary>
        public WhereOperationType OperationType
        {
            get { return _type; }
            // Setting the type here skips Parse, so any enum value, Unknown included, can be
            // stored.
            set { _type = value; }
        }
        #endregion
    }
}
