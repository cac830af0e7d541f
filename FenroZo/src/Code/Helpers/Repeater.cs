using System;

namespace FenroZo.Code.Helpers {

    public static class Repeater {

        public class Action {
            public Func<bool> Function { get; set; }
        }

        /// <summary>
        /// The loop stops as soon as Act returns true. Act runs at most MaxTimes times, and a
        /// MaxTimes of 0 or less never runs it.
        /// </summary>
        public static void Do(Func<bool> Act, int MaxTimes = 3) {
            int Current = 0;

            while (Current++ < MaxTimes) {
                if (Act())
                    break;
            }
        }

        public static void DoEvent(Func<bool> Act, int MaxTimes = 3) {
            int Current = 0;

            while (Current++ < MaxTimes) {
                if (Act())
                    break;
            }
        }

    }

}
