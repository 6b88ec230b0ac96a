using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Obrotro.GroupPolicy.Utilities
{
    /// <summary>
    /// Represents a value
    /// </summary>
    public class FAType
    {
        /// <summary>
        /// Holds the expression text. Only code in this assembly can set it, and every builder in
        /// Expr composes its output by splicing this text into a new string.
        /// </summary>
        public string Value { get; internal set; }

        public override string ToString()
        {
            return Value;
        }
    }

    /// <summary>
    /// Represents a Policy Framework Boolean expression
    /// </summary>
    public class FABoolean : FAType
    {
        /// <summary>
        /// The parameterless internal constructor is what If&lt;T&gt; finds through reflection.
        /// Without it If returns null for this type.
        /// </summary>
        internal FABoolean() { }
        internal FABoolean(string value)
        {
            Value = value;
        }

        public static implicit operator FABoolean(bool b)
        {
            // The engine takes lower-case literals, so true becomes the text "true".
            return new FABoolean(b ? "true" : "false");
        }
    }
    
    /// <summary>
    /// Represents a Policy Framework Integer expression
    /// </summary>
    public class FAInteger : FAType
    {
        /// <summary>
        /// Needed by If&lt;T&gt;, which builds its result through this non-public parameterless
        /// constructor.
        /// </summary>
        internal FAInteger() { }
        internal FAInteger(String value) 
        { 
            Value = value;
        }

        public static implicit operator FAInteger(int i)
        {
            return Expr.LiteralInteger(i);
        }
        /// <summary>
        /// Lets a registry value be used where an integer is expected. The conversion happens in
        /// the engine, not here.
        /// </summary>
        public static implicit operator FAInteger(FAByteArray array)
        {
            return Expr.ByteArrayToInt(array);
        }
    }
    
    /// <summary>
    /// Represents a Policy Framework ByteArray expression
    /// </summary>
    public class FAByteArray : FAType
    {
        /// <summary>
        /// Needed by If&lt;T&gt;, which builds its result through this non-public parameterless
        /// constructor.
        /// </summary>
        internal FAByteArray() { }
        internal FAByteArray(string value)
        {
            Value = value;
        }
        
        /// <summary>
        /// Produces a bracketed Base64 literal. For example, new byte[] { 1 } becomes "[AQ==]".
        /// </summary>
        public static implicit operator FAByteArray(Byte[] array) {
            return Expr.LiteralByteArray(array);
        }

        /// <summary>
        /// A fresh instance is built on each access because Value can be set from inside the
        /// assembly. "[]" is the same text LiteralByteArray gives for a zero-length array.
        /// </summary>
        public static FAByteArray Empty { 
            get { return new FAByteArray("[]"); }
        }
    }
    
    /// <summary>
    /// Represents a Policy Framework String expression
    /// </summary>
    public class FAString : FAType
    {
        /// <summary>
        /// Needed by If&lt;T&gt;, which builds its result through this non-public parameterless
        /// constructor.
        /// </summary>
        internal FAString() { }
        internal FAString(string value)
        {
            Value = value;
        }

        /// <summary>
        /// The string is wrapped in quotes with no escaping, so a quote inside the string ends up
        /// unbalanced in the expression.
        /// </summary>
        public static implicit operator FAString(string str)
        {
            return Expr.LiteralString(str);
        }

        public static implicit operator FAString(FAByteArray array)
        {
            return Expr.ByteArrayToString(array);
        }
    }

    /// <summary>
    /// Represents a Policy Framework Expression
    /// </summary>
    public static class Expr
    {
        /// <summary>
        /// Evaluates whether a string matches a wildcard pattern
        /// </summary>
        public static FABoolean WildcardMatch(FAString pattern, FAString str)
        {
            return new FABoolean("Obrotro.Policy.Templates:WildcardMatch( " +
                pattern + ", " + str +
                " )");
        }

        /// <summary>
        /// Evaluates weather a string is contained in a multistring
        /// </summary>
        /// <param name="multistring">ByteArray, for example from registry</param>
        /// <param name="pattern">Wildcard pattern to find in the multi string</param>
        /// <param name="caseSensitive">Whether the check should be case-sensitive on not</param>
        /// <returns>True if one of the strings in the ByteArray matches the pattern, otherwise false.</returns>
        public static FABoolean IsStringInMultistring(FAByteArray multistring, FAString pattern, FABoolean caseSensitive)
        {
            return new FABoolean("Obrotro.Policy.Templates:IsStringInMultiString( " +
                                 multistring + ", " + pattern + ", " +
                                 caseSensitive +
                                 " )");
        }

        /// <summary>
        /// Evaluates whether an IP address is in a given range
        /// </summary>
        public static FABoolean IsIpInRange(FAString ip, FAByteArray start, FAByteArray end)
        {
            return new FABoolean("Obrotro.Policy.Templates:IsIpInRange( " +
                                 ip + ", " +
                                 start + ", " + end +
                                 " )");
        }

        /// <summary>
        /// Evaluates membership of the organizational unit given by a Dn
        /// </summary>
        public static FABoolean CheckOUMembership(FAString dn)
        {
            return new FABoolean("Obrotro.Policy.Templates:CheckOUMembership( " +
                                 dn +
                                 " )");
        }

        /// <summary>
        /// Returns whether the current user is the member of a certain Sid
        /// </summary>
        public static FABoolean CheckSidMembership(FAByteArray sid)
        {
            return new FABoolean("Obrotro.Policy.Templates:CheckSidMembership( " +
                                 sid +
                                 " )");
        }

        /// <summary>
        /// Returns the session ID
        /// </summary>
        public static FAInteger CurrentSession()
        {
            return new FAInteger("Obrotro.Policy.Templates:CurrentSession()");
        }

        public static FAInteger CseVersion()
        {
            return new FAInteger("Obrotro.Policy.Templates:CseVersion()");
        }

        /// <summary>
        /// The name is spliced in unquoted as a "$" variable. It must already be a valid identifier
        /// for the engine.
        /// </summary>
        public static FABoolean RegistryValueExists(string name)
        {
            return new FABoolean("$" + name + ".isValid");
        }

        public static FAByteArray RegistryValue(string name)
        {
            return new FAByteArray("$" + name + ".value");
        }

        /// <summary>
        /// Converts an Int Expression to a String Expression
        /// </summary>
        public static FAString IntToString(FAInteger integer)
        {
            return new FAString("FullArmor.GroupPolicyFramework.FunctionTypes:IntToString(" + integer + ")");
        }

        /// <summary>
        /// Converts an Int Expression to a ByteArray Expression.
        /// </summary>
        public static FAByteArray IntToByteArray(FAInteger integer)
        {
            return new FAByteArray("FullArmor.GroupPolicyFramework.FunctionTypes:IntToByteArray(" + integer + ")");
        }

        /// <summary>
        /// Converts a ByteArray Expression to a String Expression.
        /// </summary>
        public static FAString ByteArrayToString(FAByteArray byteArray)
        {
            return new FAString("FullArmor.GroupPolicyFramework.FunctionTypes:ByteArrayToString(" + byteArray + ")");
        }

        /// <summary>
        /// Converts a ByteArray Expression to an Int Expression.
        /// </summary>
        public static FAInteger ByteArrayToInt(FAByteArray byteArray)
        {
            return new FAInteger("FullArmor.GroupPolicyFramework.FunctionTypes:ByteArrayToInt(" + byteArray + ")");
        }

        /// <summary>
        /// Converts a String Expression to a ByteArray Expression.
        /// </summary>
        public static FAByteArray StringToByteArray(FAString s)
        {
            return new FAByteArray("FullArmor.GroupPolicyFramework.FunctionTypes:StringToByteArray(" + s + ")");
        }

        /// <summary>
        /// Converts a Boolean Expression to a ByteArray Expression.
        /// </summary>
        public static FAByteArray BoolToByteArray(FABoolean b)
        {
            // The engine has no direct boolean-to-bytes conversion, so this picks a one-byte
            // literal: [AQ==] for true and [AA==] for false.
            return If<FAByteArray>(b, new byte[] { 1 }, new byte[] { 0 });
        }

        /// <summary>
        /// Returns the number of elements in a string. Not the length in bytes.
        /// </summary>
        public static FAInteger Length(FAString s)
        {
            return new FAInteger("FullArmor.GroupPolicyFramework.FunctionTypes:Length(" + s + ")");
        }

        /// <summary>
        /// Computes a bitwise AND operation on two Int expressions.
        /// </summary>
        public static FAInteger BitAnd(FAInteger left, FAInteger right)
        {
            return new FAInteger("FullArmor.GroupPolicyFramework.FunctionTypes:BitAnd(" + left + ", " + right + ")");
        }

        /// <summary>
        /// Evaluates a condition, and returns one of the two expressions based on the result of that condition.
        /// </summary>
        public static T If<T>(FABoolean condition, T thenResult, T elseResult)
            where T : FAType
        {
            // The result is created through the type's non-public parameterless constructor. Each
            // FAType subclass declares one, and a type without one yields null here.
            var result = (T)typeof(T).GetConstructor(
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic,
                null, Type.EmptyTypes, null)?.Invoke(null);

            // When no constructor was found, the error is traced and null is returned, so the
            // caller gets null and not an exception.
            if(result != null)
            {
                result.Value = "FullArmor.GroupPolicyFramework.FunctionTypes:If(" + condition +
                               ", " + thenResult + ", " + elseResult + ")";
            }
            else
                Log.Tracer.TraceError(typeof (T).Name ?? "");
            

            return result;
        }

        /// <summary>
        /// Evaluates whether two string expressions are equal.
        /// </summary>
        public static FABoolean Equal(FAString lhs, FAString rhs)
        {
            return new FABoolean("Equal( " + lhs + ", " + rhs + " )");
        }

        /// <summary>
        /// Evaluates whether two int expressions are equal.
        /// </summary>
        public static FABoolean Equal(FAInteger lhs, FAInteger rhs)
        {
            return new FABoolean("Equal( " + lhs + ", " + rhs + " )");
        }

        /// <summary>
        /// Evaluates whether two int expressions are not equal.
        /// </summary>
        public static FABoolean NotEqual(FAInteger lhs, FAInteger rhs)
        {
            // Built as Not(Equal(...)) because there is no NotEqual function in the emitted text.
            return Not(Equal(lhs,rhs));
        }

        /// <summary>
        /// Evaluates whether one int expression is greater than the other. It is the opposite of less or equal.
        /// </summary>
        public static FABoolean GreaterThan(FAInteger lhs, FAInteger rhs)
        {
            // Only GreaterThan is emitted. A less-than check is written as GreaterThan with the
            // operands swapped, or as Not of it.
            return new FABoolean("GreaterThan( " + lhs + ", " + rhs + " )");
        }

        /// <summary>
        /// Universal operator. Evaluates whether all expressions are true.
        /// </summary>
        public static FABoolean And(IEnumerable<FABoolean> operands)
        {
            return And(operands.ToArray());
        }

        /// <summary>
        /// Universal operator. Evaluates whether all expressions are true.
        /// </summary>
        public static FABoolean And(params FABoolean[] operands)
        {
            switch (operands.Length)
            {
                // An empty And counts as satisfied, so it yields the literal "true".
                case 0:
                    return true;
                // A single operand is returned unwrapped, so the engine never sees a one-argument
                // And.
                case 1:
                    return operands[0];
                default:
                    return new FABoolean("And( " + String.Join( ", ", operands.Select(o => o.Value).ToArray() ) +  " )");
            }  
        }

        /// <summary>
        /// Universal operator. Evaluates whether one expression is true.
        /// </summary>
        public static FABoolean Or(IEnumerable<FABoolean> operands)
        {
            return Or(operands.ToArray());
        }

        /// <summary>
        /// Universal operator. Evaluates whether one expression is true.
        /// </summary>
        public static FABoolean Or(params FABoolean[] operands)
        {
            switch (operands.Length)
            {
                // An empty Or also yields "true", not "false". A condition list that is empty
                // therefore never blocks.
                case 0:
                    return true;
                case 1:
                    return operands[0];
                default:
                    return new FABoolean("Or( " + string.Join(", ", operands.Select(o => o.Value).ToArray()) + " )");
            }
        }

        /// <summary>
        /// Universal operator. Inverts an expression.
        /// </summary>
        public static FABoolean Not(FABoolean expression)
        {
            return new FABoolean("Not( " + expression + " )");
        }

        /// <summary>
        /// Concatenate multiple String expressions into one.
        /// </summary>
        public static FAString Concat(params FAString[] operands)
        {
            // Joined with the engine's "+" operator. With zero operands the result is an empty
            // expression, not a quoted empty string.
            return new FAString(String.Join(" + ", operands.Select(o => o.Value).ToArray()));
        }

        /// <summary>
        /// A quoted literal string value.
        /// </summary>
        public static FAString LiteralString(string str)
        {
            return new FAString("\"" + str + "\"");
        }

        /// <summary>
        /// A reference to a string variable.
        /// </summary>
        public static FAString StringVar(string name)
        {
            return new FAString(name);
        }

        /// <summary>
        /// A literal integer value.
        /// </summary>
        public static FAInteger LiteralInteger(int integer)
        {
            // The invariant culture keeps a negative number as "-5" whatever the machine's locale
            // is.
            return new FAInteger(integer.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// A reference to an integer variable.
        /// </summary>
        public static FAInteger IntegerVar(string name)
        {
            return new FAInteger(name);
        }

        /// <summary>
        /// A literal ByteArray.
        /// </summary>
        public static FAByteArray LiteralByteArray(Byte[] array)
        {
            return new FAByteArray("[" + Convert.ToBase64String(array) + "]");
        }

        /// <summary>
        /// A reference to a ByteArray variable.
        /// </summary>
        public static FAByteArray ByteArrayVar(string name)
        {
            return new FAByteArray(name);
        }

        /// <summary>
        /// A reference to a Boolean variable.
        /// </summary>
        public static FABoolean BoolVar(string name)
        {
            return new FABoolean(name);
        }

    }

    /// <summary>
    /// Represents a user identity. This type is very lightly validated as the point is to have freedom
    /// of expression.
    /// </summary>
    public sealed class UserIdentity
    {
        public String Name { get; set; }
        public String DisplayName { get; set; }
    }
}
