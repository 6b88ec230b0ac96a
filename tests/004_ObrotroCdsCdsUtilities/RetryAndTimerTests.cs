/*
 * Checks the doubling retry timeouts: their cap, reset, behaviour near int.MaxValue and
 * constructor argument checks. Also checks that a Win32TimerFactory timer fires once, then
 * periodically, then not at all.
 */
using System;
using System.Threading;
using Obrotro.Cds.CdsUtilities;
using Xunit;

namespace Tests.ObrotroCdsCdsUtilities
{
    public class RetryAndTimerTests
    {
        [Fact]
        public void RetryIntervalsDoubleUpToTheMaximumAndResetStartsAgain()
        {
            IRetryAlgorithm retry = new SimpleBinaryExponentialRetryAlgorithm(300, 300, 1000);
            // 300 doubles to 600, then 1200 is cut to the cap of 1000, which then repeats.
            Assert.Equal(new[] { 300, 600, 1000, 1000 }, new[] { retry.NextRetryTimeout(null), retry.NextRetryTimeout(null), retry.NextRetryTimeout(null), retry.NextRetryTimeout(null) });
            retry.Reset();
            Assert.Equal(300, retry.NextRetryTimeout(null));
        }

        [Fact]
        public void UnlimitedRetryStopsAtInt32MaxValueWithoutOverflow()
        {
            // The first value is 1,073,741,824, and doubling it gives 2,147,483,648, one past
            // int.MaxValue. Unchecked int arithmetic would wrap that negative, so the positive
            // checks and the final int.MaxValue show the value is held at the top; -1 as the third
            // argument sets no cap of its own.
            var retry = new SimpleBinaryExponentialRetryAlgorithm(int.MaxValue / 2 + 1, int.MaxValue, -1);
            for (int i = 0; i < 4; i++)
            {
                Assert.True(retry.NextRetryTimeout(null) > 0);
            }
            Assert.Equal(int.MaxValue, retry.NextRetryTimeout(null));
        }

        [Fact]
        public void RetryBoundsAreChecked()
        {
            // Each of these is rejected: a zero first argument, a first argument above the second,
            // and a second argument above the third.
            Assert.Throws<ArgumentOutOfRangeException>(() => new SimpleBinaryExponentialRetryAlgorithm(0, 10, 100));
            Assert.Throws<ArgumentOutOfRangeException>(() => new SimpleBinaryExponentialRetryAlgorithm(20, 10, 100));
            Assert.Throws<ArgumentOutOfRangeException>(() => new SimpleBinaryExponentialRetryAlgorithm(10, 200, 100));
        }

        [Fact]
        public void TimerFiresAndStopsWhenChangedToNever()
        {
            ITimerFactory factory = new Win32TimerFactory();
            var fired = new ManualResetEventSlim();
            // A due time of 10 ms with period Never gives a single callback.
            using (ITimer timer = factory.CreateTimer(_ => fired.Set(), null, TimeSpan.FromMilliseconds(10), ITimer.Never))
            {
                Assert.True(fired.Wait(5000));
                fired.Reset();
                timer.Change(50, 50);
                Assert.True(fired.Wait(5000));
                // Stops the timer. The 100 ms sleep lets a callback already under way finish
                // before the event is reset, so only a callback after the stop could set it again.
                timer.Change(ITimer.Never, ITimer.Never);
                Thread.Sleep(100);
                fired.Reset();
                Assert.False(fired.Wait(300));
            }
        }
    }
}
