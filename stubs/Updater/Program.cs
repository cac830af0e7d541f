// Stand-in for the provider's updater, which would fetch and install a new build of the
// client. It does nothing and exits at once.
namespace Updater
{
    class Program
    {
        static void Main(string[] args)
        {
        }
    }
}
