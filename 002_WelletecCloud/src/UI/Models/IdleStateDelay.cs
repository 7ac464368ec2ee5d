/*
 * Computes the wait between sync attempts while idle. The wait grows with consecutive empty sync
 * cycles and is capped at the configured maximum. Increase and Reset change the counter
 * atomically, and each read of Current recalculates the delay and stores it for HasReset.
 */
using System;
using System.Threading;

namespace Welletec.Cloud.UI.Models
{
    public class IdleStateDelay
    {
        private readonly AppSettings _appSettings; 
        private readonly uint _initialDelay;
        private long _emptySyncCycles;
        private uint _currentDelay;

        public IdleStateDelay(AppSettings settings)
        {
            _appSettings = settings;
            _initialDelay = Convert.ToUInt32(settings.SyncIdleTime.TotalSeconds);
        }

        /// <summary>
        /// True when the last delay read through Current was raised above the initial value and the
        /// counter has since been reset, until Current is read again.
        /// </summary>
        public bool HasReset => _currentDelay > _initialDelay && _emptySyncCycles == 0;

        public uint Current => _currentDelay = CalculateDelay();

        public uint Initial => _initialDelay;

        public void Reset()
        {
            Interlocked.Exchange(ref _emptySyncCycles, 0);
        }

        public void Increase()
        {
            Interlocked.Increment(ref _emptySyncCycles);
        }

        private uint CalculateDelay()
        {
            if (_emptySyncCycles == 0L)
            {
                return Initial;
            }

            var x = _emptySyncCycles * _emptySyncCycles;
            var xx = _emptySyncCycles * _emptySyncCycles * _emptySyncCycles;

            // With an initial 60 s and 10 empty cycles: 60 + 30.456 - 4.49565 + 7.87714 = 93.84,
            // which Convert.ToUInt32 rounds to 94.
            var resultDouble = _initialDelay + 3.0456 * _emptySyncCycles - 0.0449565 * x + 0.00787714 * xx;
            if (resultDouble > _appSettings.MaxSyncIdleTime.TotalSeconds)
            {
                resultDouble = _appSettings.MaxSyncIdleTime.TotalSeconds;
            }

            return Convert.ToUInt32(resultDouble);
        }
    }
}
