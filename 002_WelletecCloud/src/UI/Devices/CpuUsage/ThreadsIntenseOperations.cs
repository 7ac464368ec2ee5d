/*
 * Keeps one shared registry of intense operations, each an IntenseCpuTime with start and end
 * times, and sums how many milliseconds of them overlap a time window. Ids come from a counter
 * that is incremented under a lock, so each start gets a new id. Finished entries stay in the
 * dictionary and still count toward any window they overlap. TotalProcessorTime sums from
 * DateTime.MinValue to now, and HashCpuTimeStamp uses that as its Used value.
 */
using Welletec.Cloud.Abstractions;

namespace Welletec.Cloud.UI.Devices.CpuUsage;

public class ThreadsIntenseOperations
{
    public static ThreadsIntenseOperations Instance { get; } = new();

    private static int _counter;
    private readonly object _locker = new();
    private readonly Dictionary<int, IntenseCpuTime> _operations = new();

    public int StartIntenseOperation()
    {
        lock (_locker)
        {
            _counter++;
            _operations.Add(_counter, new IntenseCpuTime());
            return _counter;
        }
    }

    public TimeSpan FinishIntenseOperation(int id)
    {
        lock (_locker)
        {
            // An unknown id returns TimeSpan.Zero instead of throwing.
            if (_operations.TryGetValue(id, out var intenseCpuTime))
            {
                return intenseCpuTime.End().Elapsed;
            }
        }
        return TimeSpan.Zero;
    }

    public double TotalProcessorTime
    {
        get
        {
            return Instance.GetIntenseMilliseconds(DateTime.MinValue, DateTime.UtcNow);
        }
    }

    public double GetIntenseMilliseconds(DateTime cpuUsageMeasurementStartTime, DateTime cpuUsageMeasurementEndTime)
    {
        var result = 0.0;
        IntenseCpuTime[] intenseCpuTimes;
        lock (_locker)
        {
            // Copies the entries under the lock so the summing below does not hold it.
            intenseCpuTimes = this._operations.Select(a => a.Value).ToArray();
        }
        foreach (var intenseCpuTime in intenseCpuTimes)
        {
            // end time is somewhere in the past
            if (intenseCpuTime.EndTimeTime > DateTime.MinValue && intenseCpuTime.EndTimeTime < cpuUsageMeasurementStartTime)
            {
                // Skips operations that finished before the window began.
                continue;
            }

            // start time is most recent from the measurement start time and the intense operation start time
            var startTime = cpuUsageMeasurementStartTime;
            if (intenseCpuTime.StartTime > startTime)
            {
                startTime = intenseCpuTime.StartTime;
            }

            // end time is most old from the measurement endtime and the intense operation end time
            var endTime = cpuUsageMeasurementEndTime;
            // An end time of DateTime.MinValue means the operation is still running, so it is
            // clipped at the window end.
            if (intenseCpuTime.EndTimeTime > DateTime.MinValue && intenseCpuTime.EndTimeTime < endTime)
            {
                endTime = intenseCpuTime.EndTimeTime;
            }

            // Example: a window from 10:00:00 to 10:00:05 and an operation started at 10:00:02
            // that is still running add 3000 ms. Concurrent operations add up, so the total can
            // exceed the window length.
            var time = (endTime - startTime).TotalMilliseconds;
            result += time;
        }
        return result;
    }

    public long ConvertIntToUlong(int number)
    {
        // Shifts the int range up: int.MinValue becomes 0, and int.MaxValue becomes 4294967295.
        return number + 2147483648L;
    }
}
