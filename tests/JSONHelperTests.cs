/*
 * Tests for the JSONHelper functions, each called with plain string arguments as the host passes
 * them. Each test compares the returned JSON text exactly, so member order, spacing and number
 * formatting all count. The first group checks one ordinary call per function. The second group
 * covers argument checks, parse-error messages, type conversion, and when SetProperty adds a
 * missing member or array slot rather than throwing. Person is a const string, so every test
 * starts from the same input.
 */
using System;
using IBM.RPA.MetaBot.JSON;
using IBM.RPA.MetaBot.JSON.Internal;
using Xunit;

namespace JSONHelperTests
{
    public class JSONHelperTests
    {
        private const string Person = "{\"name\":\"Ann\",\"address\":{\"city\":\"Paris\"},\"tags\":[\"a\",\"b\"]}";

        // One test a function, called as the host calls it.

        [Fact]
        public void GetPropertyReturnsTheValueAtThePath()
        {
            Assert.Equal("Paris", JSONHelper.GetProperty(Person, ".address.city"));
            // The path also works without a leading dot, and an object value comes back as compact
            // JSON text rather than a quoted string.
            Assert.Equal("{\"city\":\"Paris\"}", JSONHelper.GetProperty(Person, "address"));
        }

        [Fact]
        public void SetPropertyWritesTheValueAtThePath()
        {
            Assert.Equal("{\"name\":\"Ann\",\"address\":{\"city\":\"Lyon\"},\"tags\":[\"a\",\"b\"]}",
                JSONHelper.SetProperty(Person, ".address.city", "string", "Lyon"));
        }

        [Fact]
        public void SetDateTimePropertyStoresTheValueAsUtcIso8601()
        {
            // The source value carries a +01:00 offset, so 10:09:49.114 local becomes 09:09:49.114
            // with a Z suffix after conversion to UTC.
            Assert.Equal("{\"when\":\"2017-01-25T09:09:49.114Z\"}",
                JSONHelper.SetDateTimeProperty("{\"when\":null}", ".when", "2017-01-25 10:09:49.114 +01:00",
                    "yyyy-MM-dd HH:mm:ss.fff zzz"));
        }

        [Fact]
        public void DeletePropertyRemovesAMemberOrAnElement()
        {
            Assert.Equal("{\"name\":\"Ann\",\"tags\":[\"a\",\"b\"]}", JSONHelper.DeleteProperty(Person, ".address"));
            // Deleting an array element closes the gap, so "b" moves from index 1 to index 0.
            Assert.Equal("{\"name\":\"Ann\",\"address\":{\"city\":\"Paris\"},\"tags\":[\"b\"]}",
                JSONHelper.DeleteProperty(Person, ".tags[0]"));
            // A path that resolves to nothing is not an error here: the input comes back
            // unchanged.
            Assert.Equal("{\"name\":\"Ann\"}", JSONHelper.DeleteProperty("{\"name\":\"Ann\"}", ".missing"));
        }

        [Fact]
        public void GetListLengthCountsTopLevelItems()
        {
            // Only the outer array is counted, so the nested [1,2] counts as one item and the
            // total is 2, returned as text.
            Assert.Equal("2", JSONHelper.GetListLength("[[1,2],3]"));
        }

        // The rules and error paths that the functions rest on.

        [Fact]
        public void NullArgumentThrowsNamingIt()
        {
            // ParamName must match the helper's own parameter name, so renaming those parameters
            // breaks these asserts.
            Assert.Equal("json", Assert.Throws<ArgumentNullException>(() => JSONHelper.GetListLength(null)).ParamName);
            Assert.Equal("propertyType",
                Assert.Throws<ArgumentNullException>(() => JSONHelper.SetProperty("{}", ".a", null, "x")).ParamName);
            Assert.Equal("sourceFormat",
                Assert.Throws<ArgumentNullException>(() => JSONHelper.SetDateTimeProperty("{}", ".a", "x", null)).ParamName);
        }

        [Fact]
        public void UnparsableJsonGivesLineAndPosition()
        {
            // xUnit's Assert.Throws matches the exact type, so this expects a plain Exception, not
            // a subclass.
            var e = Assert.Throws<Exception>(() => JSONHelper.GetProperty("{\n\"a\": }", ".a"));
            Assert.Equal("Failed to parse JSON string. Error is in line 2 at position 5.", e.Message);
        }

        [Fact]
        public void PropertyTypesConvertTheValue()
        {
            Assert.Equal("{\"a\":\"42\"}", JSONHelper.SetProperty("{}", "a", "string", "42"));
            // Both the type name and the boolean text are matched regardless of case.
            Assert.Equal("{\"a\":true}", JSONHelper.SetProperty("{}", "a", "Boolean", "TRUE"));
            Assert.Equal("{\"a\":-42}", JSONHelper.SetProperty("{}", "a", "number", "-42"));
            // The group separator is dropped, but the trailing zero of 1,234.50 is kept in the
            // output.
            Assert.Equal("{\"a\":1234.50}", JSONHelper.SetProperty("{}", "a", "number", "1,234.50"));
            Assert.Equal("{\"a\":[1,{\"b\":2}]}", JSONHelper.SetProperty("{}", "a", "array", "[1,{\"b\":2}]"));
            Assert.Equal("{\"a\":{\"b\":[2]}}", JSONHelper.SetProperty("{}", "a", "object", "{\"b\":[2]}"));
        }

        [Fact]
        public void InvalidValueOrTypeIsRefused()
        {
            Assert.Equal("The 'yes' is not valid for a property of type 'boolean'. It must be one of 'false' or 'true'.",
                Assert.Throws<Exception>(() => JSONHelper.SetProperty("{}", "a", "boolean", "yes")).Message);
            // Exponent notation is refused even though JSON itself allows it.
            Assert.Equal("The '1e5' is not valid for a property of type 'number'.",
                Assert.Throws<Exception>(() => JSONHelper.SetProperty("{}", "a", "number", "1e5")).Message);
            Assert.Equal("The 'date' is not valid. It must be one of 'array', 'boolean', 'number', 'object' or 'string'.",
                Assert.Throws<Exception>(() => JSONHelper.SetProperty("{}", "a", "date", "x")).Message);
        }

        [Fact]
        public void SetPropertyAddsAMissingObjectMember()
        {
            Assert.Equal("{\"address\":{\"city\":\"Paris\",\"zip\":\"75001\"}}",
                JSONHelper.SetProperty("{\"address\":{\"city\":\"Paris\"}}", ".address.zip", "string", "75001"));
            Assert.Equal("{\"address\":{\"city\":\"Paris\",\"zip\":\"75001\"}}",
                JSONHelper.SetProperty("{\"address\":{\"city\":\"Paris\"}}", ".address['zip']", "string", "75001"));
        }

        [Fact]
        public void SetPropertyAddsAMemberToTheRootWithALeadingDot()
        {
            Assert.Equal("{\"name\":\"Ann\",\"age\":42}", JSONHelper.SetProperty("{\"name\":\"Ann\"}", ".age", "number", "42"));
            // The leading dot adds a member only when the root is an object; an array root cannot
            // resolve it.
            Assert.Throws<JSONPathNotFoundException>(() => JSONHelper.SetProperty("[1]", ".age", "number", "42"));
        }

        [Fact]
        public void SetPropertyPadsAnArrayUpToANewIndex()
        {
            // Writing index 3 into a one-element array fills indices 1 and 2 with null.
            Assert.Equal("{\"tags\":[\"a\",null,null,\"d\"]}",
                JSONHelper.SetProperty("{\"tags\":[\"a\"]}", ".tags[3]", "string", "d"));
        }

        [Fact]
        public void SetPropertyWithAMissingParentThrows()
        {
            var e = Assert.Throws<JSONPathNotFoundException>(
                () => JSONHelper.SetProperty("{}", ".address.city", "string", "Paris"));
            // Only the last path step may be created; here the parent "address" is also missing,
            // so the call throws.
            Assert.Equal("The '.address.city' cannot be resolved.", e.Message);
        }

        [Fact]
        public void GetPropertyOfAnUnresolvedPathIsNull()
        {
            // GetProperty reports an unresolved path as null instead of throwing, unlike
            // SetProperty.
            Assert.Null(JSONHelper.GetProperty(Person, ".address.zip"));
        }

        [Fact]
        public void SetDateTimePropertyRefusesAValueOutOfFormat()
        {
            // The value must match the given format exactly; a different layout throws
            // FormatException.
            Assert.Throws<FormatException>(
                () => JSONHelper.SetDateTimeProperty("{}", "when", "25/01/2017", "yyyy-MM-dd"));
        }
    }
}
