/*
 * Checks that GetControlMessageDataFormatted ends a line with "Class::Method]" taken from the
 * message's captured StackTrace, followed by the message text. A constructor appears as .ctor, and
 * a lambda appears under the test method that holds it.
 */
using System;
using System.Diagnostics;
using Wtf.Net.Imp.Native.Logger.Message;
using Xunit;

namespace WtfBox.Net.Tests.WtfNet
{
    public class ControlMessageTests
    {
        private class Constructed
        {
            internal readonly string Line;

            internal Constructed()
            {
                // The StackTrace is captured inside the constructor, so the constructor is the
                // frame the line is tagged with.
                Line = new ControlMessage { Message = "made", MessageStackTrace = new StackTrace(true) }.GetControlMessageDataFormatted();
            }
        }

        [Fact]
        public void LinesAreTaggedWithTheCallingMethodIncludingConstructorsAndLambdas()
        {
            Assert.EndsWith("Constructed::.ctor] made", new Constructed().Line);

            // The tag names the enclosing test method, not a generated lambda name.
            Func<string> lambda = () => new ControlMessage { Message = "inside", MessageStackTrace = new StackTrace(true) }.GetControlMessageDataFormatted();
            Assert.EndsWith("ControlMessageTests::LinesAreTaggedWithTheCallingMethodIncludingConstructorsAndLambdas] inside", lambda());
        }
    }
}
