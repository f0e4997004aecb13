using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using IBM.RPA.MetaBot.JSON.Internal;

namespace IBM.RPA.MetaBot.JSON
{
    /** 
     * A class that provides API functions for working with JSON string.
     */
    public class JSONHelper
    {
        /**
         * Deletes a property at the specified path.
         * 
         * The 'propertyPath' is a string containing the access path that defines the value you want to resolve. The
         * path can begin with '.' or ']' characters, according to the following rules:
         * 
         * 1. Start with a '.' character for an object property - '.address'
         * 2. Start with a '[' character for an array index - '[1]'
         * 3. Start with a double quote for quoted syntax support - '."property.with.period"'
         * 4. Start with a single quote for quoted syntax support - ".'property.with.period'"
         * 
         * Examples:
         * 
         * - '.address.city'
         * - '.address["city"]'
         * - '.address['city']'
         * - '.address.'city''
         * - '.address."city"'
         * - '."address"."city"'
         * - '['
         * - '[2]'
         * - '[2].address'
         * - '[2].address['city']'
         * - ."address"."city"
         * 
         * Note that if quotes are used, then the property access must take the form '."property"'. The following is invalid:
         * 
         * '"address"."city"'
         * 
         * @param json The JSON from which to get the value
         * @param propertyPath The path to retrieve
         * @return The JSON string representing the modified JSON
         * @since IBM RPA for Finance Productivity 7.1
         */
        public static String DeleteProperty(String json, String propertyPath)
        {
            // Both arguments are checked before parsing, so a null input raises
            // ArgumentNullException naming the argument rather than a parse error.
            GeneralUtils.CheckNotNull(json, "json");
            GeneralUtils.CheckNotNull(propertyPath, "propertyPath");
            var jsonToken = JSONValueHelper.ToJToken(json);
            var token = jsonToken.SelectToken(propertyPath);
            // A path that does not resolve leaves the JSON unchanged, and the root has no parent,
            // so deleting the whole document is also a no-op.
            if (token != null && token.Parent != null)
            {
                // An object member's value sits inside a JProperty; removing only the value would
                // leave a property with no value, so the whole name/value pair is removed.
                if (token.Parent is JProperty)
                {
                    token.Parent.Remove();
                }
                else
                {
                    // An array element is removed directly, which shifts the later elements down
                    // by one index.
                    token.Remove();
                }
            }
            // Output is always compact, single-line JSON whether or not anything was deleted.
            return jsonToken.ToString(Formatting.None);
        }

        /**
         * Gets the length of the JSON list
         * 
         * Use this function to get the count of the items containted in a JSON list.
         * 
         * @param json The JSON from which to get the value
         * @return The length of the JSON list as a string
         * @since IBM RPA for Finance Productivity 7.1
         */
        public static String GetListLength(String json)
        {
            GeneralUtils.CheckNotNull(json, "json");

            // Parsing as "array" makes non-array input fail with a parse error; the count is items
            // at the top level only, so [[1,2],3] gives "2".
            return ((JArray) JSONValueHelper.ToJToken("array", json)).Count.ToString();
        }

        /**
         * Gets a value from the specified JSON at the specified path.
         * 
         * The 'propertyPath' is a string containing the access path that defines the value you want to resolve. The
         * path can begin with '.' or ']' characters, according to the following rules:
         * 
         * 1. Start with a '.' character for an object property - '.address'
         * 2. Start with a '[' character for an array index - '[1]'
         * 3. Start with a double quote for quoted syntax support - '."property.with.period"'
         * 4. Start with a single quote for quoted syntax support - ".'property.with.period'"
         * 
         * Examples:
         * 
         * - '.address.city'
         * - '.address["city"]'
         * - '.address['city']'
         * - '.address.'city''
         * - '.address."city"'
         * - '."address"."city"'
         * - '['
         * - '[2]'
         * - '[2].address'
         * - '[2].address['city']'
         * - ."address"."city"
         * 
         * Note that if quotes are used, then the property access must take the form '."property"'. The following is invalid:
         * 
         * '"address"."city"'
         * 
         * @param json The JSON from which to get the value
         * @param propertyPath The path to retrieve
         * @return The value as a string representation, or null if the path does not resolve
         * @since IBM RPA for Finance Productivity 7.1
         */
        public static String GetProperty(String json, String propertyPath)
        {
            GeneralUtils.CheckNotNull(json, "json");
            GeneralUtils.CheckNotNull(propertyPath, "propertyPath");

            // An unresolved path yields null from SelectToken, which ToString turns into a null
            // result instead of an error.
            return JSONValueHelper.ToString(
            JSONValueHelper.ToJToken(json).SelectToken(propertyPath)
            );
        }

        /**
         * Sets date format property to a value in the provided JSON at the specified path. If the path cannot be resolved,
         * the value is added to the JSON at the specified path.
         *
         * Supported formats for property: ISO-8601 (example: 2017-01-25T10:09:49.114Z)
         * Supported formats for value: any valid .NET custom date and time format string is supported.
         *
         * The 'propertyPath' is a string containing the access path that defines the value you want to resolve. The path can
         * begin with '.' or ']' characters, according to the following rules:
         * 
         * 1. Start with a '.' character for an object property - '.address'
         * 2. Start with a '[' character for an array index - '[1]'
         * 3. Start with a double quote for quoted syntax support - '."property.with.period"'
         * 4. Start with a single quote for quoted syntax support - ".'property.with.period'"
         *
         * Examples:
         * 
         * - '.address.city'
         * - '.address["city"]'
         * - '.address['city']'
         * - '.address.'city''
         * - '.address."city"'
         * - '."address"."city"'
         * - '['
         * - '[2]'
         * - '[2].address'
         * - '[2].address['city']'
         * - ."address"."city"
         * 
         * Note that if quotes are used, then the property access must take the form '."property"'. The following is invalid:
         * 
         * '"address"."city"'
         *
         * @param json The original JSON
         * @param propertyPath Path to the property to set
         * @param value The property value in provided format
         * @param sourceFormat The format of the input value
         * @return The JSON string representing the modified JSON
         */
        public static String SetDateTimeProperty(String json, String propertyPath, String value, String sourceFormat)
        {
            GeneralUtils.CheckNotNull(sourceFormat, "sourceFormat");

            // A null value skips conversion and reaches SetProperty as null, which stores a JSON
            // null at the path.
            if (value != null)
            {
                // A null provider means the current culture is used for month names and
                // separators; a value that does not match the format throws FormatException.
                var parsedValue = DateTime.ParseExact(value, sourceFormat, null); // Format cannot be null or empty
                // An unspecified kind is treated as local time, so 2017-01-25 10:09:49 in UTC+1
                // becomes 09:09:49Z.
                var utcValue = parsedValue.ToUniversalTime();
                // Always millisecond precision with a literal Z suffix, for example
                // 2017-01-25T09:09:49.114Z, stored as a plain string.
                value = utcValue.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
            }
            return SetProperty(json, propertyPath, "string", value);
        }

        /** 
         * Sets a property at the specified path in the provided JSON to a value. If the path cannot be resolved, the value is
         * added to the JSON at the specified path.
         * 
         * The 'propertyPath' is a string containing the access path that defines the value you want to resolve. The
         * path can begin with '.' or ']' characters, according to the following rules:
         * 
         * 1. Start with a '.' character for an object property - '.address'
         * 2. Start with a '[' character for an array index - '[1]'
         * 3. Start with a double quote for quoted syntax support - '."property.with.period"'
         * 4. Start with a single quote for quoted syntax support - ".'property.with.period'"
         * 
         * Examples:
         * 
         * - '.address.city'
         * - '.address["city"]'
         * - '.address['city']'
         * - '.address.'city''
         * - '.address."city"'
         * - '."address"."city"'
         * - '['
         * - '[2]'
         * - '[2].address'
         * - '[2].address['city']'
         * - ."address"."city"
         * 
         * Note that if quotes are used, then the property access must take the form '."property"'. The following is invalid:
         * 
         * '"address"."city"'
         * 
         * @param json The JSON from which to get the value
         * @param propertyPath The path to retrieve
         * @return The JSON string representing the modified JSON
         * @since IBM RPA for Finance Productivity 7.1
         */
        public static String SetProperty(String json, String propertyPath, String propertyType, String value)
        {
            GeneralUtils.CheckNotNull(json, "json");
            GeneralUtils.CheckNotNull(propertyPath, "propertyPath");
            GeneralUtils.CheckNotNull(propertyType, "propertyType");

            var jsonToken = JSONValueHelper.ToJToken(json);

            // EvaluatePath throws JSONPathNotFoundException if the parent of a missing target
            // cannot be found, so only the last path segment can be created.
            var path = JSONPathHelper.EvaluatePath(jsonToken, propertyPath);

            // Exactly one branch applies: an existing token is replaced, a missing object member
            // is added, otherwise a missing array slot is filled.
            if (path.resolvedToken != null)
            {
                // Replace keeps the token's position, so an array element keeps its index and a
                // property keeps its name.
                path.resolvedToken.Replace(JSONValueHelper.ToJToken(propertyType, value));
            }
            else if (path.resolvedTokenProperty != null)
            {
                ((JObject) path.parentToken).Add(path.resolvedTokenProperty, JSONValueHelper.ToJToken(propertyType, value));
            }
            else
            {
                var jArray = (JArray) path.parentToken;
                // Pads the array with JSON nulls up to the index, so setting [5] on a two-item
                // array adds nulls at 2, 3 and 4 and writes the value at 5.
                for(var i = jArray.Count; i <= path.resolvedTokenIndex; i++)
                {
                    jArray.Add(null);
                }
                
                // The index is assigned after padding, so it is always in range here.
                jArray[path.resolvedTokenIndex] = JSONValueHelper.ToJToken(propertyType, value);
            }

            return jsonToken.ToString(Formatting.None);
        }
    }
}
