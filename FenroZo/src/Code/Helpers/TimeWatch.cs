/*
 * Wraps a Stopwatch that starts on construction unless auto_start is false.
 */
using System.Diagnostics;

namespace FenroZo.Code.Helpers {

    public class TimeWatch {

        protected Stopwatch Stopwatch { get; set; }

        public TimeWatch(bool auto_start = true) {
            if (auto_start)
                Stopwatch = Stopwatch.StartNew();
            else
                Stopwatch = new Stopwatch();
        }

        /// <summary>
        /// Resetting first makes each Start measure from zero.
        /// </summary>
        public void Start() {
            Stopwatch.Reset();
            Stopwatch.Start();
        }

        /// <summary>
        /// Returns the same Stopwatch, so a later Start changes what the caller holds.
        /// </summary>
        public Stopwatch Stop() {
            Stopwatch.Stop();
            return Stopwatch;
        }

    }

}
