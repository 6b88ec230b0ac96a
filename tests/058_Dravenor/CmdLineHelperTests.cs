/*
 * Checks the Arguments command-line parser. Lookups ignore case, and a name that was never given
 * returns null. It accepts "/name:value", "-name=value", "-name value" and "--name", and a switch
 * with no value reads as "true".
 */
using Dravenor.Utilities.Utils.CmdLineHelper;
using Xunit;

namespace Tests.Dravenor058
{
    public class CmdLineHelperTests
    {
        [Fact]
        public void ReadsEverySwitchForm()
        {
            var args = new Arguments(new[]
            {
                @"C:\Agent\VUEMUIAgent.exe", "/sessionguid:1234", "-ProcessName=note pad", "-ProcessID", "42",
                "--Debug", "-Path:C:\\Temp\\a.log", "-Reconnect"
            });

            Assert.Equal("1234", args["SessionGuid"]);
            Assert.Equal("note pad", args["processname"]);
            Assert.Equal("42", args["ProcessID"]);
            Assert.Equal("true", args["Debug"]);
            Assert.Equal("C:\\Temp\\a.log", args["Path"]);
            Assert.Equal("true", args["Reconnect"]);
            Assert.Null(args["Help"]);
        }

        [Fact]
        public void StrayValueIsIgnored()
        {
            // "stray" comes before any switch and is dropped. "extra" becomes the value of -S, and
            // "other" then has no switch to attach to.
            var args = new Arguments(new[] { "stray", "-Help", "-S", "extra", "other" });

            Assert.Null(args["stray"]);
            Assert.Equal("true", args["Help"]);
            Assert.Equal("extra", args["S"]);
            Assert.Null(args["other"]);
        }
    }
}
