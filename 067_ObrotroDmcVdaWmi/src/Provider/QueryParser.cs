/*
 * Parses simple WQL select statements into a ParseResult. Parse walks the query one character at a
 * time, splits on spaces and runs a small state machine: words before SELECT are skipped, words up
 * to FROM form the field list, words up to WHERE form the class name, and everything after WHERE
 * is the condition text. The condition text goes to WhereCondition, whose token tree reports any
 * session ID and whether results must be filtered; ParseResult.Evaluate later applies that filter
 * to each spawned IWbemClassObject.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Globalization;

namespace Obrotro.Dmc.Vda.Wmi.Provider
{
    class QueryParser
    {
        public const string SELECT = "select";
        public const string FROM = "from";
        public const string WHERE = "where";
        public const string SESSIONID = "SessionID";

        private string _query = null;

        public QueryParser()
        {
        }

         /// <summary>
         /// Static entry point; a query that cannot be parsed surfaces as a QueryParseException.
         /// </summary>
         public static ParseResult ParseWMQ(string query)
        {
            QueryParser parser = new QueryParser();
            ParseResult result = (ParseResult)parser.Parse(query);
            if (result == null)
            {
                throw new QueryParseException("Can't parse WQL query");
            }
            return result;
        }

        public ParseResult Parse(string query)
        {
            ParseResult result = new ParseResult();

            _query = query;
            
            // doesn't support all typeas of queries - only "basic selects".
            if (_query == null || _query.Length == 0)
            { 
                throw new QueryParseException("Can't parse WQL query");
            }

            // The added space makes sure the last word is handled, because a fragment is only
            // processed when a space is reached.
            query += " ";
            
            string fragment = string.Empty;
            StringBuilder fieldList = new StringBuilder();
            StringBuilder classList = new StringBuilder();
            StringBuilder whereBuilder = new StringBuilder();

            int cur = 0, end = query.Length;
            int savedPosition = 0;
            
            while (cur < end)
            {
                if (IsDevider(query[cur]))
                {
                    // savedPosition is 0 before SELECT, 1 in the fields, 2 in the classes and 3 in
                    // the where clause; keywords match ignoring case under the current culture.
                    switch (savedPosition)
                    {
                        case 0:
                            if (fragment.Equals(SELECT, StringComparison.CurrentCultureIgnoreCase))
                                savedPosition = 1;
                            break;
                        
                        // Field words are joined with no separator, so the commas in the query
                        // decide the split: "select a, b from X" gathers "a,b", which ParseFields
                        // splits into a and b.
                        case 1:
                            if (fragment.Equals(FROM, StringComparison.CurrentCultureIgnoreCase))
                                savedPosition = 2;
                            else
                                fieldList.Append(fragment);
                            break;
                        
                        // Words after FROM are joined without spaces into the class name; an empty
                        // fragment from repeated spaces adds nothing.
                        case 2:
                            if (fragment.Equals(WHERE, StringComparison.CurrentCultureIgnoreCase))
                                savedPosition = 3;
                            else
                                classList.Append(fragment);
                            break;
                        
                        case 3:
                            // Where words are joined back with a space after each one.
                            whereBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0} ", fragment);
                            break;
                    }

                    fragment = string.Empty;
                }
                else
                {
                    fragment += query[cur].ToString();
                }

                cur++;
            } // tokenLoop
            
            // Both parts are required: "select from X" fails for lack of fields, and "select * X"
            // fails for lack of a class because FROM never appears.
            if (classList == null || classList.Length == 0)
            {
                throw new QueryParseException("Can't parse WMI classes");
            }

            if (fieldList == null || fieldList.Length == 0)
            {
                throw new QueryParseException("Can't parse fields");
            }

            result.ManagementClass = classList.ToString();
            result.Fields.AddRange(ParseFields(fieldList.ToString()));
            
            // Without a where clause, SessionID stays null and NeedToEvaluate stays false.
            if (whereBuilder != null && whereBuilder.Length > 0)
            {
                // if where section exists then we need to process it
                result.Where = ParseWhere(whereBuilder.ToString());
                if (result.Where == null)
                {
                    throw new QueryParseException("Can't parse where section of WMI query");
                }
                // check if SessionID was included in the query        
                result.SessionID = result.Where.FindSessiondID();
                // check if 'where' condition must be evaluated
                result.NeedToEvaluate = result.Where.NeedToEvaluate();
            }

            return result;
        }

        /// <summary>
        /// Splits the gathered field text on commas; an empty token gives an empty list.
        /// </summary>
        static List<String> ParseFields(string token)
        {
            List<string> result = new List<string>();
            if (token != null && token.Length > 0)
                result.AddRange(token.Split(','));
            return result;
        }

        static WhereCondition ParseWhere(string token)
        {
            return new WhereCondition(token);
        }

        /// <summary>
        /// Only the plain space separates words; tabs and newlines stay inside them.
        /// </summary>
        static bool IsDevider(char a)
        {
            return (a == ' ');
        }
    }

    /// <summary>
    /// Outcome of Parse: the class name, field names, optional where condition, the session ID it
    /// names, and whether each result object still has to be tested.
    /// </summary>
    class ParseResult  
    {
        private readonly List<String> _fields = new List<string>();
        private string _managementClass = null;
        private WhereCondition _where = null;
        private string _sessionID = null;
        private bool _needToEvaluate = false;

        #region Construction

        public ParseResult()
        {
        }
        #endregion

        #region Public interface
        /// <summary>
        /// Returns true without looking at the object when no filtering is needed; otherwise a null
        /// object throws, and a non-null one is tested against the where condition.
        /// </summary>
        public bool Evaluate(IWbemClassObject managementObject)
        {
            if (_needToEvaluate == false || _where == null)
                return true;

            if (managementObject == null)
            {
                throw new QueryParseException("Can't evaluate where condition");
            }
            return (_where == null ? true : _where.Evaluate(managementObject));
        }

        #endregion
        #region Properties
        public string ManagementClass { get { return _managementClass; } set { _managementClass = value; } }
        public List<String> Fields { get { return _fields; } }
        public WhereCondition Where { get { return _where; } set { _where = value; } }
        public string SessionID { get { return _sessionID; } set { _sessionID = value; } }
        public bool NeedToEvaluate { get { return _needToEvaluate; } set { _needToEvaluate = value; } }

        #endregion
    }

    /// <summary>
    /// Holds the where clause as a token tree rooted in a WhereConditionToken; a null or empty
    /// clause is rejected with a QueryParseException during construction.
    /// </summary>
    class WhereCondition
    {
        private WhereConditionToken _root = null;
        public WhereCondition(string token)
        {
            Parse(token);
        }

        public void Parse(string line)
        {
            if (line == null || line.Length == 0)
                throw new QueryParseException("Condition string is not defined");

            _root = new WhereConditionToken(line);
        }

        /// <summary>
        /// Collects all of the object's property names with GetNames and passes them to the token
        /// tree along with the object; a null object is passed with null names.
        /// </summary>
        public bool Evaluate(IWbemClassObject managementObject)
        {
            bool result = true;
            if (_root != null)
            {
                String[] propertyNames = null;
                if (managementObject != null)
                {
                    // get all names from the object
                    object o = null;
                    managementObject.GetNames(null, 0, ref o, out propertyNames);
                }
                result = _root.Evaluate(managementObject, propertyNames);
            }
            return result;
        }

        public override string ToString()
        {
            if (_root == null)
                return String.Empty;
            return _root.ToString();
        }

        public string FindSessiondID()
        {
            if (_root == null)
                return null;
            return _root.FindSessiondID();
        }

        /// <summary>
        /// With no root, no session ID is reported and no filtering is required.
        /// </summary>
        public bool NeedToEvaluate()
        {
            return (_root == null ? false : _root.NeedToEvaluate());
        }
    }
}
