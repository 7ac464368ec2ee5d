using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Welletec.Cloud.Abstractions;
using Welletec.Cloud.Abstractions.Metrics;
using Xunit;

namespace Welletec.Cloud.Tests
{
    public class MetricsContractsTests
    {
        [Fact]
        public void ToTimestamp_GivesMicrosecondsSinceUnixEpoch()
        {
            var time = new DateTime(2020, 1, 1, 0, 0, 1, DateTimeKind.Utc).AddTicks(5);

            Assert.Equal(1577836801000000L, MetricTimeUtils.ToTimestamp(time));
        }

        [Fact]
        public void OperationResults_GroupSpecificOutcomesUnderFailure()
        {
            Assert.True(MetricsEventOperationResult.Success.IsSuccess);
            Assert.False(MetricsEventOperationResult.ServiceTimeoutError.IsSuccess);
            Assert.Equal("ServiceTimeoutError", MetricsEventOperationResult.ServiceTimeoutError.Name);
            Assert.Equal("Failure", MetricsEventOperationResult.ServiceTimeoutError.Result);
        }

        [Fact]
        public void Reports_SurviveTheirJsonRoundTrip()
        {
            var sessionId = Guid.NewGuid();
            var written = new SessionTerminatedReport(sessionId, DateTime.UtcNow.AddHours(-1), DateTime.UtcNow, "User manually quit", "1.2.3");

            var read = JsonConvert.DeserializeObject<SessionTerminatedReport>(JsonConvert.SerializeObject(written));

            Assert.Equal(sessionId, read.SessionId);
            Assert.Equal(written.SessionStartTime, read.SessionStartTime);
            Assert.Equal("User manually quit", read.SessionEndReason);

            var crash = JsonConvert.DeserializeObject<CrashReport>(JsonConvert.SerializeObject(new CrashReport(new InvalidOperationException("boom"), "Dispatcher", sessionId, "Default", 2, "1.2.3")));
            Assert.Equal("boom", crash.ExceptionMessage);
            Assert.Equal(typeof(InvalidOperationException).FullName, crash.ExceptionType);
            Assert.Equal(2, crash.RenderingTier);
        }

        [Fact]
        public async Task MessageNotifier_RunsUntilStoppedAndExecutesOnDemand()
        {
            var calls = new ConcurrentQueue<string>();
            var firstTick = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            using var notifier = new MessageNotifier<string>(TimeSpan.Zero, TimeSpan.FromMinutes(10), s =>
            {
                calls.Enqueue(s);
                firstTick.TrySetResult(true);
                return Task.CompletedTask;
            }, "timer");

            notifier.Start();
            await firstTick.Task.WaitAsync(TimeSpan.FromSeconds(5));
            notifier.Start();
            notifier.Stop();
            notifier.ExecuteNow("now");

            Assert.Equal(new[] { "timer", "now" }, calls.ToArray());
        }

        [Fact]
        public async Task MessageQueue_HandlesMessagesInOrder()
        {
            var handled = new ConcurrentQueue<int>();
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            var queue = new MessageQueue<int>(TimeSpan.Zero, TimeSpan.FromMilliseconds(50), i =>
            {
                handled.Enqueue(i);
                if (i == 3)
                    done.TrySetResult(true);
                return Task.CompletedTask;
            });

            queue.Add(1);
            queue.Add(2);
            queue.Add(3);
            await done.Task.WaitAsync(TimeSpan.FromSeconds(5));

            Assert.Equal(new[] { 1, 2, 3 }, handled.ToArray());
        }
    }
}
