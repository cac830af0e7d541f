/*
 * Hands out increasing integer IDs from one static counter, starting at 1.
 */
namespace FenroZo.Code.Helpers
{
    public static class JobID
    {
        static int LastID = 1;
        
        public static int Get()
        {
            return LastID++;
        }
    }
}
