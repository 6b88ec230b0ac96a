using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Obrotro.Dmc.Vda.Wmi.Provider
{
    /// <summary>
    /// This class implements parse of WQL "Where" condition
    /// </summary>
    class WhereConditionToken
    {
        #region Private fields
        //user object for condition
        private object _left;
        //operation
        private object _operation;
        //right part of condition
        private object _right;
        //list of possible delimeters
        private readonly char[] _delimeters = new char[] { ' ', '+', '-', '/', '*', '=', '\'', '\"', '&', '|', '(', ')' , '>' , '<' };
        //list of possible delimeters for operation
        private readonly char[] _operation_delimeters = new char[] { '+', '-', '/', '*', '=', '&', '|', '>', '<' };
        #endregion

        #region Public interface
        /// <summary>
        /// Default constructor
        /// </summary>
        public WhereConditionToken()
        {
        }

        //This is special constructor that takes condition in the form of string
        //and parses it in to the tokens.
        //"param" - is the where condition
        public WhereConditionToken(string token)
        {
            // Parsing happens in the constructor, so a malformed condition throws
            // QueryParseException while the token is being built.
            Parse(token);
        }

        public WhereConditionToken(object left, object operation, object right)
        {
            _left = left;
            _operation = operation;
            _right = right;
        }

        //Parse where condition passed as string
        //"line" - is the where condition
        //Every token is divided with <space>, +, -, *, /.
        //Example: "A = B OR C = D" . Tokens: "A", ' ', "=", ' ', "B", ' ', "OR", ' ', "C", ' ', "=", ' ', "D" 
        public void Parse(string line)
        {
            // A null or empty condition is rejected up front, so the trailing-space trick below
            // always has something to close.
            if (line == null || line.Length == 0)
            {
                throw new QueryParseException("Token string is not defined");
            }

            //Add end of condition symbol <space> to process last token in "while" loop
            line += " ";

            StringBuilder sb = new StringBuilder();
            bool bStringDeclaration = false;
            char cStringStart = (char)0;
            for (int i = 0, cnt = line.Length; i < cnt; i++)
            {
                // Inside a quoted string only the matching quote ends the token, so delimiters
                // such as spaces or '=' inside 'a = b' stay part of the constant.
                if ((bStringDeclaration ? line[i] == cStringStart : IsDelimeter(line, i)) || (i == cnt - 1))
                {
                    // The closing quote is kept on the token so IsStringConstant can later tell a
                    // quoted constant from a property name.
                    if (line[i] == '\'' || line[i]== '\"')
                    {
                        cStringStart = line[i];
                        if (bStringDeclaration)
                        {
                            sb.Append(line[i]);
                            if (i < cnt - 1)
                            {
                                // Skips past the closing quote so it is not appended again as the
                                // start of the next token.
                                i++;
                            }
                        }
                        // Each quote toggles string mode; an unmatched quote leaves the rest of
                        // the line inside the string until the final position forces the token
                        // out.
                        bStringDeclaration = !bStringDeclaration;
                    }

                    string newToken = sb.ToString().Trim();
                    if (newToken.Length != 0)
                    {
                        WhereConditionToken t = AcceptToken(newToken);
                        // A non-null result would hand the rest of the line to that token; AcceptToken
                        // keeps the whole chain in this condition and returns null.
                        if (t != null && i < cnt - 1)
                        {
                            t.Parse(line.Substring(i));
                            return;
                        }
                    }

                    // A bracketed group is collected whole, including nested brackets, and parsed
                    // as its own token. For "(A = 1) AND B" the inner text "A = 1" becomes a child
                    // condition.
                    if (i < cnt && line[i] == '(')
                    {
                        int brackets = 1;
                        StringBuilder sbCond = new StringBuilder();
                        // The loop stops at the matching ')', leaving i on that bracket; reaching
                        // the end first means the brackets are unbalanced.
                        while (brackets > 0 && i < cnt - 1)
                        {
                            i++;
                            if (line[i] == '(')
                            {
                                brackets++;
                            }
                            else if (line[i] == ')')
                            {
                                brackets--;
                            }
                            if (brackets > 0)
                            {
                                sbCond.Append(line[i]);
                            }
                        }

                        if (brackets > 0)
                        {
                            throw new QueryParseException("Can't parse the condition");
                        }
                        else
                        {
                            if (sbCond.Length == 0)
                            {
                                // Empty brackets "()" have nothing to evaluate and are rejected.
                                throw new QueryParseException("Condition is malformed");
                            }
                            WhereConditionToken t = AcceptToken(new WhereConditionToken(sbCond.ToString()));
                            if (t != null && i < cnt - 1)
                            {
                                t.Parse(line.Substring(i));
                                return;
                            }
                            else
                            {
                                // Steps past the closing bracket so it is not appended to the next
                                // token.
                                i++;
                            }
                        }
                    }
                    // The finished token has been consumed; start collecting the next one.
                    sb.Length = 0;
                }
                if (i < cnt)
                {
                    sb.Append(line[i]);
                }
            }
        }

        //Accept token and insert it in condition
        //"line" - is the token
        WhereConditionToken AcceptToken(object token)
        {
            // Tokens fill left, operation and right in that order. A fourth token means the
            // current triple is complete, so it is folded into a new left-hand child and chaining
            // continues to the right. The comparison after AND or OR is collected in a right child,
            // so "A = 1 AND B = 2 OR C = 3" becomes (((A = 1) AND (B = 2)) OR (C = 3)).
            WhereConditionToken rightToken = null;
            if (_left == null)
            {
                _left = token;
            }
            else if (_operation == null)
            {
                AcceptOperation(token);
            }
            else if (_right == null)
            {
                _right = token;
            }
            else if (_right is WhereConditionToken && ((WhereConditionToken)_right)._operation != null && ((WhereConditionToken)_right)._right == null)
            {
                // The comparison after AND or OR is still being collected in the right child.
                ((WhereConditionToken)_right).AcceptToken(token);
            }
            else if (_right is string && IsJoin(_operation) && !(token is string && IsJoin(new WhereOperation((string)token))))
            {
                // A bare operand after AND or OR followed by a comparison operator starts a
                // comparison: "B" in "(A = 1) AND B = 2" becomes the left side of a right child,
                // and this token its operation. A further AND or OR folds as below.
                _right = new WhereConditionToken(_right, null, null);
                ((WhereConditionToken)_right).AcceptOperation(token);
            }
            else
            {
                // Folding the existing triple into the left child makes a chain like "a AND b OR
                // c" group from the left, with no operator precedence.
                _left = new WhereConditionToken(_left, _operation, _right);
                AcceptOperation(token);
                _right = null;
            }
            return rightToken;
        }

        static bool IsJoin(object operation)
        {
            var whereOperation = operation as WhereOperation;
            return whereOperation != null && (whereOperation.OperationType == WhereOperationType.And || whereOperation.OperationType == WhereOperationType.Or);
        }

        //Accept token and insert it in condition
        //"line" - is the operation
        void AcceptOperation(object token)
        {
            string operation = token as string;
            if (operation != null)
            {
                _operation = new WhereOperation(operation);
            }
            else if (token is WhereOperation)
            {
                // The cast is explicit because _operation is stored as object.
                _operation = (WhereOperation)token;
            }
            else
            {
                throw new QueryParseException("Can't parse operation");
            }
        }

        //Check if symbol is a part of operation
        /// "a" - is the symbol
        bool InOperationDelimeter(char a)
        {
            foreach (char i in _operation_delimeters)
            {
                if (a == i)
                {
                    return true;
                }
            }
            return false;
        }

        //Check if symbol is delimeter
        //"line" - is the token
        //"i" - is position in line
        bool IsDelimeter(string line, int i)
        {
            foreach (char c in _delimeters)
            {
                if (line[i] == c)
                {
                    //Operation sign symbols
                    if (i > 0
                        && InOperationDelimeter(line[i])
                        && InOperationDelimeter(line[i - 1]))
                    {
                        // Look behind to find double operation symbols:  "<=" , ">=",  "<>"
                        return false;
                    }
                    return true;
                }
            }

            //Look behind. If previous symbol is delimeter then mark it as a delimeter.
            //For instance ")( A )" - there is no space between brackets and
            //the object A. We can find two tokens: ")" and " A " without this check
            if (i > 0)
            {
                // A character following a non-space delimiter starts a new token. This separates
                // ")" from "A" in ")(A )" and "=" from "1" in "A=1".
                foreach (char c in _delimeters)
                {
                    if (line[i - 1] == c && line[i - 1] != ' ')
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Evaluate WHERE conditions.
        /// </summary>
        /// <param name="managementObject">
        /// The management object.
        /// </param>
        /// <param name="properties">
        /// The properties. Can be NULL
        /// </param>
        /// <returns>
        /// True or false
        /// </returns>
        public bool Evaluate(IWbemClassObject managementObject, string[] properties)
        {
            // A condition needs both operands; a lone token such as "A" cannot be evaluated.
            if (_left == null || _right == null)
            {
                throw new QueryParseException("Where condition is melformed");
            }
            var whereOperation = _operation as WhereOperation;
            if (whereOperation == null)
            {
                throw new QueryParseException("Operation is not defined");
            }
            // Each side is resolved to a number, bool, string constant, property value or nested
            // result before the operation runs.
            object destObj = PrepareObject(managementObject, properties, _right);

            object sourceObj = PrepareObject(managementObject, properties, _left);


            object result = whereOperation.Evaluate(sourceObj, destObj);
            // A comparison that leaves the result unset, for example a string compared with '>',
            // gives null and is reported as malformed.
            if (result == null || (!(result is bool)))
            {
                throw new QueryParseException("Where condition is melformed");
            }
            return (bool)result;
        }

        private static object PrepareObject(IWbemClassObject managementObject, string[] properties, object dataObject)
        {
            object data;
            var wctoken = dataObject as WhereConditionToken;
            if (wctoken != null)
            {
                data = wctoken.Evaluate(managementObject, properties);
            }
            else if (IsPossibleDoubleValue(dataObject))
            {
                data = GetDoubleValue(dataObject);
            }
            else if (IsPossibleIntValue(dataObject))
            {
                data = GetInt32Value(dataObject);
            }
            else if (IsPossibleBoolValue(dataObject))
            {
                data = GetBoolValue(dataObject);
            }
            else if (IsStringConstant(dataObject))
            {
                data = GetStringConstantValue(dataObject);
            }
            else
            {
                string propertyName;
                // Only names listed in properties are read from the WMI object; any other bare
                // word is compared as its literal text.
                if (IsObjectCallDeclaration(properties, dataObject, out propertyName))
                {
                    object valObj = null;
                    CIMTYPE pType = CIMTYPE.OBJECT;
                    int pFlavor = 0;
                    // The value is read from the native object by property name; the type and
                    // flavor come back through ref but are not used.
                    managementObject.Get(propertyName, 0, ref valObj, ref pType, ref pFlavor);
                    data = valObj;
                }
                else
                {
                    data = dataObject;
                }
            }
            return data;
        }

        private static bool IsObjectCallDeclaration(string[] properties, object data, out string propertyName)
        {
            propertyName = null;
            bool result = false;

            var tempPropertyName = data as string;
            // Property names match case-insensitively using the current culture.
            if (tempPropertyName != null
                && (!IsStringConstant(data))
                && properties != null && properties.Length > 0
                && properties.Where(item => item.Equals(tempPropertyName, StringComparison.CurrentCultureIgnoreCase)).FirstOrDefault() != null)
            {
                // Quick check if this is a property otherwise default to the using the value passed in (could be a constant)
                // Possibly in the future we could have an actual constant impl but we don't at run time we can't differentiate between a 
                // constant string and a String value we can later call get on.
                propertyName = tempPropertyName;
                result = true;
            }

            return result;
        }

        private static bool IsStringConstant(object data)
        {
            bool result = false;
            string tempData = data as string;
            if (tempData != null)
            {
                // A string counts as a constant only when the same quote type opens and closes it,
                // as in 'abc' or "abc".
                result = (tempData.StartsWith("\'", StringComparison.OrdinalIgnoreCase) && tempData.EndsWith("\'", StringComparison.OrdinalIgnoreCase)) ||
                    (tempData.StartsWith("\"", StringComparison.OrdinalIgnoreCase) && tempData.EndsWith("\"", StringComparison.OrdinalIgnoreCase));
            }
            return result;
        }

        private static string GetStringConstantValue(object data)
        {
            string result = (string)data;
            if (result.StartsWith("\'", StringComparison.OrdinalIgnoreCase))
            {
                // Trim removes every leading and trailing quote of that kind, so ''x'' becomes x.
                result = result.Trim('\'');
            }
            else if (result.StartsWith("\"", StringComparison.OrdinalIgnoreCase))
            {
                result = result.Trim('\"');
            }
            return result;
        }

        private static bool IsPossibleIntValue(object obj)
        {
            bool result = false;
            if ((obj is int) || (obj is Int16))
            {
                result = true;
            }
            else
            {
                var temp = obj as string;
                if (!string.IsNullOrEmpty(temp))
                {
                    result = true;
                    for (int i = 0; i < temp.Length; i++)
                    {
                        // char.IsNumber also accepts non-ASCII digits and numeric symbols, which
                        // Convert.ToInt32 may not parse.
                        if (!char.IsNumber(temp, i))
                        {
                            result = false;
                            break;
                        }
                    }
                }
            }
            return result;
        }

        private static int GetInt32Value(object data)
        {
            int result = 0;
            if ((data is int) || (data is Int16))
            {
                // Unboxing a boxed short straight to int throws InvalidCastException; only a boxed
                // int gets through this cast.
                result = (int)data;
            }
            else if (data is string)
            {
                result = Convert.ToInt32(data, CultureInfo.InvariantCulture);
            }
            return result;
        }

        private static bool IsPossibleDoubleValue(object data)
        {
            bool result = false;
            // This is likely just a double on the Other provider.
            if ((data is float) || (data is double))
            {
                result = true;
            }
            else
            {
                // CIM all integers, double, double are sent as strings
                var temp = data as string;
                if (temp != null && temp.Length > 0)
                {
                    result = true;
                    // The invariant decimal separator is '.', so "1.5" is taken as a double. A
                    // string of dots only also passes this check, and the conversion then throws.
                    char separator = CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator.ToCharArray()[0];
                    for (int i = 0; i < temp.Length; i++)
                    {
                        if (!char.IsNumber(temp, i) && temp[i] != separator)
                        {
                            result = false;
                            break;
                        }
                    }
                }
            }
            return result;
        }

        private static double GetDoubleValue(object data)
        {
            double result = 0;
            if ((data is float) || (data is double))
            {
                // Unboxing a boxed float straight to double throws InvalidCastException; only a
                // boxed double gets through this cast.
                result = (double)data;
            }
            else if (data is string)
            {
                result = Convert.ToDouble(data, CultureInfo.InvariantCulture);
            }
            return result;
        }

        /// <summary>
        /// The is possible bool value.
        /// </summary>
        /// <param name="data">
        /// The data.
        /// </param>
        /// <returns>
        /// The is possible bool value.
        /// </returns>
        public static bool IsPossibleBoolValue(object data)
        {
            bool result = false;
            if (data is bool)
            {
                result = true;
            }
            else
            {
                var temp = data as string;
                if (temp != null)
                {
                    if (temp.Equals("true", StringComparison.CurrentCultureIgnoreCase) || temp.Equals("false", StringComparison.CurrentCultureIgnoreCase))
                    {
                        result = true;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// The get bool value.
        /// </summary>
        /// <param name="data">
        /// The data.
        /// </param>
        /// <returns>
        /// The get bool value.
        /// </returns>
        /// <exception cref="QueryParseException">
        /// Exception
        /// </exception>
        static bool GetBoolValue(object data)
        {
            bool result = false;
            if (data is bool)
            {
                result = (bool)data;
            }
            else
            {
                var temp = data as string;
                if (temp != null)
                {
                    if (temp.Equals("true", StringComparison.CurrentCultureIgnoreCase))
                    {
                        result = true;
                    }
                    else if (temp.Equals("false", StringComparison.CurrentCultureIgnoreCase))
                    {
                        result = false;
                    }
                    else
                    {
                        // Unreachable through PrepareObject, which calls this only after
                        // IsPossibleBoolValue accepted the value.
                        throw new QueryParseException("Not a boolean");
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Convert condition to string
        /// </summary>
        /// <returns>
        /// Condition
        /// </returns>
        public override string ToString()
        {
            string left = string.Empty;
            if (_left != null)
            {
                // Nested conditions are wrapped in brackets so the printed form keeps the grouping
                // built by the parser.
                left = (_left is WhereConditionToken) ? string.Format(CultureInfo.InvariantCulture, "({0})", _left) : _left.ToString();
            }
            string right = string.Empty;
            if (_right != null)
            {
                right = (_right is WhereConditionToken) ? string.Format(CultureInfo.InvariantCulture, "({0})", _right) : _right.ToString();
            }
            return string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}", left, _operation, right).Trim();
        }

        /// <summary>
        /// Find optimization: "SessionID = 0" or "0 = SessionID"
        /// </summary>
        /// <returns>
        /// Value
        /// </returns>
        public string FindSessiondID()
        {
            // Only a top-level "SessionID = value" in either order is recognised. Inside AND or OR
            // the sides are nested tokens rather than strings, so this returns null.
            string result = null;

            if (_left != null && _right != null)
            {
                if (IsSessionIDOptimization(_left, _operation))
                {
                    if (_right != null && (_right is string))
                    {
                        // Both quoted and unquoted values are accepted; quotes are removed if
                        // present.
                        result = GetStringConstantValue(_right);
                    }
                }
                else if (IsSessionIDOptimization(_right, _operation))
                {
                    if (_left != null && (_left is string))
                    {
                        result = GetStringConstantValue(_left);
                    }
                }
            }

            return result;
        }

        private static bool IsSessionIDOptimization(object obj, object operation)
        {
            // The cast assumes _operation is a WhereOperation, which the parser always stores.
            return (string.Equals(obj as string, "SessionID", StringComparison.CurrentCultureIgnoreCase) &&
                                operation != null && ((WhereOperation)operation).OperationType == WhereOperationType.Equal);
        }

        /// <summary>
        /// The need to evaluate.
        /// </summary>
        /// <returns>
        /// The need to evaluate.
        /// </returns>
        public bool NeedToEvaluate()
        {
            // A plain SessionID equality needs no per-object evaluation because the session filter
            // already covers it. A nested left side must always be evaluated.
            return _left != null && (!IsSessionIDOptimization(_left, _operation) || (_left is WhereConditionToken));
        }
        #endregion
    }
}
