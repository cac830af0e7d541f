/*
 * Queues Act on the thread pool without waiting; the callback state is ignored.
 */
using System.Threading;

namespace FenroZo.Code.Helpers {

    public static class Threaded {

        public static void Add(System.Action Act) {
            ThreadPool.QueueUserWorkItem(new WaitCallback(StatusObject => Act()));
        }
    }

}
