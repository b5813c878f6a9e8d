/*
 * Entry point that builds an Application and passes it the raw command-line arguments.
 */
namespace IISCrypto.Cli
{
    class Program
    {
        static void Main(string[] args)
        {
            Application application = new Application();

            application.Run(args);
        }
    }
}
