/*
 * Tests for the monitor common helpers: the static Default and Current Unity containers,
 * millisecond tick conversion of dates, and the check that decides when a timed value is due for
 * update.
 */
using System;
using Microsoft.Practices.Unity;
using Obrotro.Monitor.Common;
using Obrotro.Monitor.Common.Extensions;
using Xunit;

namespace Tests.ObrotroMonitorCommon
{
    public class CommonTests
    {
        public interface IThing { }
        public class Thing : IThing { }
        public interface IOther { }
        public class Other : IOther { }

        [Fact]
        public void CurrentSeesDefaultRegistrationsButNotTheOtherWay()
        {
            // Both containers are static, so registrations last across tests. Current resolves
            // what Default registers, but what Current registers is not seen by Default.
            UnityDependencies.Default.RegisterType<IThing, Thing>();
            UnityDependencies.Current.RegisterType<IOther, Other>();
            Assert.IsType<Thing>(UnityDependencies.Current.Resolve<IThing>());
            Assert.True(UnityDependencies.Current.IsRegistered<IOther>());
            Assert.False(UnityDependencies.Default.IsRegistered<IOther>());
        }

        [Fact]
        public void JsonDatesCountMillisecondsFromLocalEpoch()
        {
            // The date has unspecified kind, so ToLocalTime treats it as UTC midnight; 1500 ms
            // after that epoch, expressed in local time, converts to 1500.
            var epoch = new DateTime(1970, 1, 1).ToLocalTime();
            Assert.Equal(1500L, epoch.AddMilliseconds(1500).ToJavaScriptTicks());
            Assert.Equal("null", ((DateTime?)null).ToJsonString());
        }

        [Fact]
        public void ValueIsUpdatedWhenMissingOrFarEnoughApart()
        {
            var now = DateTime.Now;
            var second = TimeSpan.FromSeconds(1);
            // Null always updates. A value exactly one second before now is far enough apart, so
            // the bound is inclusive; a value 999 ms after now is not.
            Assert.True(DateHelper.ShouldValueBeUpdated(null, now, second));
            Assert.True(DateHelper.ShouldValueBeUpdated(now.AddSeconds(-1), now, second));
            Assert.False(DateHelper.ShouldValueBeUpdated(now.AddMilliseconds(999), now, second));
        }
    }
}
