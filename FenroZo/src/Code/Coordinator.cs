/*
 * Publishes app-wide loading and shut-down signals through static events, with a shared Loading
 * flag that the trigger methods set before raising their event. Each trigger logs, then calls its
 * subscribers synchronously on the caller's thread, and skips the call when no one has subscribed.
 */
using FenroZo.Code.Handlers;
using FenroZo.Code.DataTypes;

namespace FenroZo.Code
{
    public static class Coordinator
    {
        // Bool variables
        public static bool Loading = false;

        // Events
        public delegate void LNone();

        public static event LNone EOnShutDown;
        public static event LNone EOnShowLoading;
        public static event LNone EOnLoadingDone;

        public static void TriggerLoading()
        {
            Log.Add(LogType.EventFyi, "Coordinator::TriggerLoading()");
            // Set before the event fires, so handlers that read Loading already see the new state.
            Loading = true;

            if (EOnShowLoading != null)
            {
                Log.Add(LogType.EventCall2, "Coordinator::EOnShowLoading()");
                EOnShowLoading();
            }
        }
        public static void TriggerLoaded()
        {
            Log.Add(LogType.EventFyi, "Coordinator::TriggerLoaded()");
            Loading = false;

            if (EOnLoadingDone != null)
            {
                Log.Add(LogType.EventCall2, "Coordinator::EOnShowLoading()");
                EOnLoadingDone();
            }
        }

        /// <summary>
        /// Handlers run to completion before the 100 ms sleep, which then holds up the caller's
        /// return.
        /// </summary>
        public static void TriggerShutDown()
        {
            Log.Add(LogType.EventFyi, "Coordinator::TriggerShutDown()");

            if (EOnShutDown != null)
            {
                Log.Add(LogType.EventCall2, "Coordinator::EOnShowLoading()");
                EOnShutDown();
            }

            // On final app shut-down, hold briefly.
            System.Threading.Thread.Sleep(100);
        }
    }
};
