/*
 * Pings an address up to four times and reports the round-trip time through callbacks. Each
 * attempt has a 1500 ms timeout and sends 64 random bytes. Ping.Send blocks, so the whole call
 * runs on the caller's thread before a callback fires. The first successful reply ends the loop,
 * and its time is logged and passed to callback. If no attempt succeeds, or an exception is
 * thrown, the result is -1.
 */
using System;
using System.Net.NetworkInformation;
using FenroZo.Code.Handlers;
using FenroZo.Code.DataTypes;

namespace FenroZo.Code.Helpers
{
    public static class Pinger
    {
        static Random Rand = new Random();

        /// <summary>
        /// Get current country/city ping and execute the callback when finished
        /// </summary>
        public static void GetPing(string address, Action<long> callback, Action fail = null)
        {
            var pos = Log.Add(LogType.Debug, "Pinger::GetPing( !~Green~{0} , !~Green~Func , !~Green~Func )... ", address);

            Ping pingSender = new Ping();
            // Time-to-live of 64 hops, with don't-fragment set.
            PingOptions options = new PingOptions(64, true);
            int timeout = 1500;

            byte[] buffer = new byte[64];
            Rand.NextBytes(buffer);

            long result = 0L;

            try
            {
                // i runs from 1 to 4, so there are four attempts. It is also the attempt number in
                // the log.
                for (int i = 1; i < 5; i++)
                {
                    PingReply reply = pingSender.Send(address, timeout, buffer, options);

                    if (reply.Status == IPStatus.Success) // got the ping, lets quit
                    {
                        pos.Append(LogType.Null, ConvertPingRoundTripTimeToCustomText(reply.RoundtripTime));
                        result = reply.RoundtripTime;
                        break;
                    }
                    else
                    {
                        Log.Add(LogType.Debug, "Unable to ping {0} - error code {1} (attempt #{2})", address, reply.Status, i);
                        // Overwritten if a later attempt succeeds.
                        result = -1L;
                    }
                }
            }
            catch (Exception ex)
            {
                pos.Append(LogType.Error, "Error when pinging! - {0}", ex.Message);
                result = -1L; // Not reachable
            }

            // A 0 ms reply is raised to 1, so callback never receives 0.
            if (result == 0L) result = 1L;

            pingSender.Dispose();

            // A failure goes to fail where the caller gives one.
            if (result == -1L && fail != null)
            {
                fail();
                return;
            }

            // Without a fail action, a failure reaches callback as -1.
            callback(result);
        }

        private static string ConvertPingRoundTripTimeToCustomText(long pingTime)
        {
            return pingTime == 0 ? "down" : String.Format(Configuration.Locale, "{0} ms", pingTime);
        }
    }
}
