/*
 * Checks List's lookup over parallel key and value arrays, where the slot of the last key serves
 * as the default. Swap picks a value and Call runs a delegate, and each returns true only when a
 * key other than the last one matches.
 */
using System;
using Xunit;

namespace MidaVia.Tests
{
    public class ListTests
    {
        private static readonly string[] Keys = { "a", "b", "default" };

        [Fact]
        public void SwapReturnsTheMatchOrTheLastSlot()
        {
            string[] values = { "A", "B", "Z" };

            Assert.True(List.Swap("b", Keys, values, out var found));
            Assert.Equal("B", found);

            // No match, and a match of the last slot alone, both give its entry and false.
            Assert.False(List.Swap("x", Keys, values, out var fallback));
            Assert.Equal("Z", fallback);
            Assert.False(List.Swap("default", Keys, values, out fallback));
            Assert.Equal("Z", fallback);
        }

        [Fact]
        public void CallRunsTheMatchedOrTheDefaultAction()
        {
            var ran = string.Empty;
            // "a" runs the first action. "x" matches nothing, so the default action runs, and the
            // log reads "adefault".
            List.Subroutine[] subroutines = { () => ran += "a", () => ran += "b", () => ran += "default" };

            Assert.True(List.Call("a", Keys, subroutines));
            Assert.False(List.Call("x", Keys, subroutines));
            Assert.Equal("adefault", ran);

            object passed = null;
            List.Subfunction[] subfunctions = { args => false, args => { passed = args; return false; }, args => false };

            // Call returns true for the match even though the Subfunction returned false, so its
            // result comes from the key and not from the delegate. The 42 reaches the delegate as
            // a boxed object.
            Assert.True(List.Call("b", Keys, subfunctions, 42));
            Assert.Equal(42, passed);

            object sender = null;
            EventArgs received = null;
            EventHandler[] handlers = { (s, e) => { }, (s, e) => { }, (s, e) => { sender = s; received = e; } };

            // The default handler receives the sender and the EventArgs exactly as passed.
            Assert.False(List.Call("x", Keys, handlers, "button", EventArgs.Empty));
            Assert.Equal("button", sender);
            Assert.Same(EventArgs.Empty, received);
        }
    }
}
