/*
 * Entry point: creates a Cli, initializes it, then runs it with the command-line arguments.
 */
namespace Renrimex.RAMDisk.App
{
    static class Program
    {
        static void Main( string[] args )
        {
            var cli = new Cli();
            cli.Initialize();
            cli.Run( args );
        }
    }
}
