/*
 * Checks that each data server exception carries its own error code, and that its HResult is the
 * failure value built from that code. It also checks that the error list of an
 * XmlValidationException is a read-only view of the caller's list. Finally it checks how DsList
 * answers through the untyped IDsCollection interface, for lists of references and of values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GenTool_CsDataServerDalvirenBase;
using GenTool_CsDataServerDalvirenBase.Impl;
using Meta.Impl;
using Xunit;

namespace Tests
{
    // Jobs 15 and 16: error codes and the COM-style list.
    public class ErrorAndListTests
    {
        [Fact]
        public void EachExceptionCarriesItsOwnFailureCode()
        {
            var exceptions = new DataServerException[]
            {
                new DataServerException("d"), new MetaClassException("m"),
                new CurrentOperationAbortedException(false), new XmlValidationException(),
            };
            foreach (var e in exceptions)
            {
                // Code 0x0201 gives 0x80040201, which is negative as an int because the severity
                // bit is set.
                Assert.Equal(Hresult.Create(e.ErrorCode), e.HResult);
                Assert.True(e.HResult < 0);
            }
            // Four exceptions give four distinct codes and four distinct HResults.
            Assert.Equal(4, exceptions.Select(e => e.ErrorCode).Distinct().Count());
            Assert.Equal(4, exceptions.Select(e => e.HResult).Distinct().Count());
            // The constructor with an inner exception keeps the same code.
            Assert.Equal(new MetaClassException("x", new Exception()).HResult, exceptions[1].HResult);
        }

        [Fact]
        public void ValidationErrorsAreAReadOnlyLiveView()
        {
            var errors = new List<string> { "a" };
            var view = new XmlValidationException(errors).ValidationErrors;
            // The view shows entries added to the source list after it was taken.
            errors.Add("b");
            Assert.Equal(new[] { "a", "b" }, view);
            // Adding through the view is refused.
            Assert.Throws<NotSupportedException>(() => view.Add("c"));
            Assert.Empty(new XmlValidationException().ValidationErrors);
        }

        [Fact]
        public void ListServesThroughIDsCollection()
        {
            IDsCollection list = new DsList<string> { "a", null, "c" };
            Assert.Equal(new object[] { "a", null, "c" }, list.Cast<object>());
            Assert.Equal(3, list.Count);
            Assert.Equal("c", list[2]);
            Assert.Equal(2, list.IndexOf("c"));
            // Null is found at its position in a list of references.
            Assert.Equal(1, list.IndexOf(null));
            Assert.Equal(-1, list.IndexOf("x"));
            // An argument of another type raises a cast error; it does not return -1.
            Assert.Throws<InvalidCastException>(() => list.IndexOf(5));

            var copy = new object[4];
            list.CopyTo(copy, 1);
            // Copying starts at index 1, so index 0 keeps its null.
            Assert.Equal(new object[] { null, "a", null, "c" }, copy);
        }

        [Fact]
        public void ListOfValuesFindsNoNull()
        {
            IDsCollection list = new DsList<int> { 4, 0 };
            // A list of values holds no null, so null gives -1, and 0 is still found as a value at
            // index 1.
            Assert.Equal(-1, list.IndexOf(null));
            Assert.Equal(1, list.IndexOf(0));
            Assert.Equal(4, list[0]);
        }
    }
}
