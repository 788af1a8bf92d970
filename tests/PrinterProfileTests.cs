/*
 * Tests that a printer profile reports a statistic size of 14 and survives a second Dispose. They
 * also check that both ProcessingException types build their message from a native message pointer
 * plus an optional suffix, or keep a given inner exception.
 */
using System;
using quarorio.Diagnostics;
using QUARORIO.PrinterProfile;
using Xunit;

namespace Tests
{
    public class PrinterProfileTests
    {
        [Fact]
        public void ConstructsAndDisposesAPrinterProfile()
        {
            PrinterProfileMixed profile = new PrinterProfileMixed();
            Assert.Equal(14, profile.GetStatisticSize());
            profile.Dispose();
            // Record.Exception returns null when the lambda throws nothing, so the second Dispose
            // must not throw.
            Assert.Null(Record.Exception(() => profile.Dispose()));
        }

        [Fact]
        public unsafe void ProcessingExceptionsCarryTheNativeMessage()
        {
            Exception inner = new InvalidOperationException();
            // Pinning keeps the char pointer valid, so every exception reading it is built inside
            // this block.
            fixed (char* message = "native failure")
            {
                UnmanagedException native = new UnmanagedException { Message = message };
                Assert.Equal("native failure", new ProcessingException(&native).Message);
                // The suffix is appended right after the native text, so it carries its own
                // leading space.
                Assert.Equal("native failure while saving", new ProcessingException(&native, " while saving").Message);
                Assert.Equal("native failure", new MXEngineMXProfileMixed.ProcessingException(&native).Message);
                Assert.Equal("native failure at load", new MXEngineMXProfileMixed.ProcessingException(&native, " at load").Message);
            }
            Assert.Same(inner, new ProcessingException("failed", inner).InnerException);
            Assert.Same(inner, new MXEngineMXProfileMixed.ProcessingException("failed", inner).InnerException);
        }
    }
}
