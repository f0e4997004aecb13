/*
 * Resolves JSON paths and converts between JSON tokens and plain strings. EvaluatePath first looks
 * a path up with SelectToken. When nothing is there, it splits off the last segment and returns
 * the parent token together with the property name or array index to create, packed in a JSONPath.
 * JSONValueHelper parses whole JSON text, builds a token from a type name and a string value, and
 * turns a token back into a string. It shares one culture-independent NumberFormatInfo and one
 * load-settings object, both set up in its static constructor. JSONPathNotFoundException reports a
 * path whose parent cannot be found or whose last segment fits no rule.
 */
using System;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IBM.RPA.MetaBot.JSON.Internal
{
    public class GeneralUtils
    {
        /// <summary>
        /// Throws ArgumentNullException carrying the given parameter name when value is null, and
        /// does nothing otherwise.
        /// </summary>
        public static void CheckNotNull(object value, String name)
        {
            if (value == null) {
                throw new ArgumentNullException(name);
            }
        }
    }

    /// <summary>
    /// Holds the result of a path evaluation in one of three shapes, set by the constructor used:
    /// an existing token, a parent plus a property name to add, or a parent plus an index to fill.
    /// Fields the chosen constructor does not set keep their defaults, so callers tell the shapes
    /// apart by testing resolvedToken, then resolvedTokenProperty, for null.
    /// </summary>
    public class JSONPath
    {
        public readonly JToken parentToken;

        public readonly JToken resolvedToken;

        public readonly String resolvedTokenProperty;

        public readonly int resolvedTokenIndex;

        public JSONPath(JToken resolvedToken) 
        {
            this.resolvedToken = resolvedToken;
        }

        public JSONPath(JToken parentToken, String resolvedTokenProperty)
        {
            this.parentToken = parentToken;
            this.resolvedTokenProperty = resolvedTokenProperty;
        }

        public JSONPath(JToken parentToken, int resolvedTokenIndex)
        {
            this.parentToken = parentToken;
            this.resolvedTokenIndex = resolvedTokenIndex;
        }
    }

    [Serializable]
    public class JSONPathNotFoundException : Exception
    {
        public JSONPathNotFoundException(String message) : base(message)
        {
        }
    }

    public class JSONPathHelper
    {
        public static JSONPath EvaluatePath(JToken json, String propertyPath)
        {
            if (propertyPath == null || propertyPath.Length == 0)
            {
                // The null literal picks the string overload, so an empty path yields the root as
                // parent with no resolved token, no property name and index 0.
                return new JSONPath(json, null);
            }

            var jsonToken = json.SelectToken(propertyPath);
            if (jsonToken == null)
            {
                int end;
                string parentPath;
                JToken parentToken;
                string indexString;
                int index;

                if (propertyPath.EndsWith("]"))
                {

                    // Example: '.address['city']' gives end 8, parent path '.address' and bracket
                    // text 'city' in quotes. '.items[5]' against a three-element array gives
                    // parent items and index 5, past its end.
                    end = propertyPath.LastIndexOf('[');
                    if (end > -1)
                    {
                        parentPath = propertyPath.Substring(0, end);
                        parentToken = json.SelectToken(parentPath);
                        if (parentToken == null)
                        {
                            throw new JSONPathNotFoundException("The '" + propertyPath +
                                                                "' cannot be resolved.");
                        }

                        // Takes the text between the last '[' and the final ']', dropping both
                        // brackets.
                        indexString = propertyPath.Substring(end + 1, propertyPath.Length - end - 2);
                        // A number inside brackets only counts as an index when the parent is an
                        // array.
                        if (parentToken.Type == JTokenType.Array && Int32.TryParse(indexString, out index))
                        {
                            return new JSONPath(parentToken, index);
                        }
                        else if (parentToken.Type == JTokenType.Object && indexString.Length > 2
                                 && ((indexString.StartsWith("\"") && indexString.EndsWith("\""))
                                     || (indexString.StartsWith("'") && indexString.EndsWith("'"))))
                        {

                            // Requiring length above 2 rejects an empty quoted key such as '' with
                            // nothing inside; the surrounding quotes are stripped from the
                            // returned name.
                            return new JSONPath(parentToken, indexString.Substring(1, indexString.Length - 2));
                        }
                        else
                        {
                            throw new JSONPathNotFoundException("The '" + propertyPath +
                                                                "' cannot be resolved.");
                        }

                    }
                    else
                    {
                        throw new JSONPathNotFoundException("The '" + propertyPath +
                                                            "' cannot be resolved.");
                    }
                }
                else
                {
                    end = propertyPath.LastIndexOf('.');
                    // A trailing dot with no name gives nothing to add; a leading dot has the root
                    // as its parent.
                    if (end == propertyPath.Length - 1)
                    {
                        throw new JSONPathNotFoundException("The '" + propertyPath + "' cannot be resolved.");
                    }
                    else if (end == -1)
                    {
                        return new JSONPath(json, propertyPath);
                    }
                    else
                    {
                        parentPath = propertyPath.Substring(0, end);
                        parentToken = json.SelectToken(parentPath);
                        // Only an object can take a new named property, so a missing parent or an
                        // array or value parent is rejected. Example: '.address.zip' gives end 8,
                        // parent '.address' and name 'zip'.
                        if (parentToken == null || parentToken.Type != JTokenType.Object)
                        {
                            throw new JSONPathNotFoundException("The '" + propertyPath + "' cannot be resolved.");
                        }

                        return new JSONPath(parentToken, propertyPath.Substring(end + 1));
                    }
                }
            }
            return new JSONPath(jsonToken);
        }
    }

    public class JSONValueHelper
    {
        /// <summary>
        /// Made with the NumberFormatInfo constructor, which is culture-independent, so decimals
        /// parse and print with '.' as separator whatever the machine culture.
        /// </summary>
        private readonly static NumberFormatInfo NF;

        private readonly static JsonLoadSettings JSON_LOAD_SETTINGS;

        static JSONValueHelper()
        {
            NF = new NumberFormatInfo();
            JSON_LOAD_SETTINGS = new JsonLoadSettings();
            // Comments in the input are skipped rather than kept as comment tokens, and no line
            // info is stored on the tokens.
            JSON_LOAD_SETTINGS.CommentHandling = CommentHandling.Ignore;
            JSON_LOAD_SETTINGS.LineInfoHandling = LineInfoHandling.Ignore;
        }

        public static JToken ToJToken(String json)
        {
            var reader = new JsonTextReader(new StringReader(json));
            // Leaves date-like strings as strings instead of turning them into DateTime values, so
            // they come back out unchanged.
            reader.DateParseHandling = DateParseHandling.None;
            try
            {
                return JToken.Load(reader, JSON_LOAD_SETTINGS);
            }
            catch (JsonReaderException e)
            {
                // Replaces the reader exception with a plain Exception that carries only the line
                // and position.
                throw new Exception("Failed to parse JSON string. Error is in line " + e.LineNumber + " at position " + e.LinePosition + ".");
            }
        }

        /// <summary>
        /// Builds a token of the named type from a string. The type name is matched
        /// case-insensitively, and a null value gives null whatever the type.
        /// </summary>
        public static JToken ToJToken(String propertyType, String value)
        {
            if (value == null)
            {
                return null;
            }
            else if ("string".Equals(propertyType, StringComparison.InvariantCultureIgnoreCase))
            {
                return value;
            }
            else if ("boolean".Equals(propertyType, StringComparison.InvariantCultureIgnoreCase))
            {
                // Only 'true' or 'false' in any letter case is accepted; '1' or 'yes' throws.
                if("true".Equals(value, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
                else if ("false".Equals(value, StringComparison.InvariantCultureIgnoreCase))
                {
                    return false;
                }
                else
                {
                    throw new Exception("The '" + value + "' is not valid for a property of type 'boolean'. It must be one of 'false' or 'true'.");
                }
            }
            else if ("number".Equals(propertyType, StringComparison.InvariantCultureIgnoreCase))
            {
                var longValue = 0L;
                // Whole numbers become long first. Anything Int64 rejects, such as '3.5' or
                // '9223372036854775808', falls through to decimal. NumberStyles.Number allows a
                // sign, a '.' point and ',' group separators, so '1,000.5' gives 1000.5. It allows
                // no exponent, so '1e5' throws.
                if(Int64.TryParse(value, out longValue))
                {
                    return longValue;
                }
                
                var decimalValue = 0m;
                if (Decimal.TryParse(value, NumberStyles.Number, NF, out decimalValue))
                {
                    return decimalValue;
                }
                
                throw new Exception("The '" + value + "' is not valid for a property of type 'number'.");
            }
            else if ("array".Equals(propertyType, StringComparison.InvariantCultureIgnoreCase))
            {
                var reader = new JsonTextReader(new StringReader(value));
                reader.DateParseHandling = DateParseHandling.None;
                try
                {
                    // JArray.Load expects the text to hold an array; the object branch below does
                    // the same with JObject.Load.
                    return JArray.Load(reader, JSON_LOAD_SETTINGS);
                }
                catch (JsonReaderException e)
                {
                    throw new Exception("Failed to parse JSON string. Error is in line " + e.LineNumber + " at position " + e.LinePosition + ".");
                }
            }
            else if ("object".Equals(propertyType, StringComparison.InvariantCultureIgnoreCase))
            {
                var reader = new JsonTextReader(new StringReader(value));
                reader.DateParseHandling = DateParseHandling.None;
                try
                {
                    return JObject.Load(reader, JSON_LOAD_SETTINGS);
                }
                catch (JsonReaderException e)
                {
                    throw new Exception("Failed to parse JSON string. Error is in line " + e.LineNumber + " at position " + e.LinePosition + ".");
                }
            }
            throw new Exception("The '" + propertyType + "' is not valid. It must be one of 'array', 'boolean', 'number', 'object' or 'string'.");
        }

        /// <summary>
        /// Maps a token to a plain string. Null, JSON null, undefined, comments and every type
        /// without its own case, such as dates, give null.
        /// </summary>
        public static String ToString(JToken jToken)
        {
            if (jToken == null)
                return null;

            switch (jToken.Type)
            {
                case JTokenType.None:
                    return null;
                case JTokenType.Object:
                    // Objects and arrays come back as compact JSON with no whitespace.
                    return jToken.ToString(Formatting.None);
                case JTokenType.Array:
                    return jToken.ToString(Formatting.None);
                case JTokenType.Comment:
                    return null;
                case JTokenType.Integer:
                    return ((long) jToken).ToString();
                case JTokenType.Float:
                    // Floats are converted to decimal and printed with NF, so the separator is '.'
                    // regardless of culture.
                    return ((decimal) jToken).ToString(NF);
                case JTokenType.String:
                    return (String) jToken;
                case JTokenType.Boolean:
                    // Boolean.ToString gives 'True' or 'False', capitalised, unlike the JSON
                    // literals.
                    return ((Boolean) jToken).ToString();
                case JTokenType.Null:
                    return null;
                case JTokenType.Undefined:
                    return null;
                case JTokenType.Uri:
                   return ((Uri)jToken).ToString();
                default:
                    return null;
            }
        }
    }
}
