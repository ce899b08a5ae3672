// Stand-in for the maker's framework, which cannot be had here: a timer that never overlaps itself.
namespace System.Timers
{
    /// <summary>
    /// A repeating timer whose handler never runs twice at once.
    /// </summary>
    public interface ISingleExecutionTimer
    {
        event ElapsedEventHandler Elapsed;

        void Start();

        void Stop();
    }

    /// <summary>
    /// Fires every interval (milliseconds). A tick that comes while the previous handler call is
    /// still running is skipped.
    /// </summary>
    public class SingleExecutionTimer : ISingleExecutionTimer
    {
        private readonly Timer _timer;
        private int _running;

        public event ElapsedEventHandler Elapsed;

        public SingleExecutionTimer(double interval)
        {
            _timer = new Timer(interval);
            _timer.Elapsed += (sender, e) =>
            {
                if (Threading.Interlocked.Exchange(ref _running, 1) == 1)
                {
                    return;
                }
                try
                {
                    Elapsed?.Invoke(this, e);
                }
                finally
                {
                    Threading.Interlocked.Exchange(ref _running, 0);
                }
            };
        }

        public void Start()
        {
            _timer.Start();
        }

        public void Stop()
        {
            _timer.Stop();
        }
    }
}
