// Stand-in for an Ethernet CAN gateway device: entry point.
using System;
using System.Threading;

namespace GatewayStandIn
{
    /// <summary>
    /// Starts the discovery responder and the TCP frame server of one simulated gateway.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Runs until the process is killed.
        /// </summary>
        /// <param name="args">Command line, see <see cref="Options"/>.</param>
        /// <returns>2 on a bad command line.</returns>
        public static int Main(string[] args)
        {
            Options options;
            try
            {
                options = Options.Parse(args);
            }
            catch (Exception ex) when (ex is ArgumentException || ex is FormatException || ex is OverflowException)
            {
                Console.Error.WriteLine("GatewayStandIn: " + ex.Message);
                return 2;
            }

            Gateway gateway = new Gateway(options);
            new Thread(new Discovery(options).Run) { IsBackground = true }.Start();
            new FrameServer(options, gateway).Run();
            return 0;
        }

        /// <summary>
        /// Writes one line to stdout and flushes it.
        /// </summary>
        /// <param name="line">The line.</param>
        public static void Print(string line)
        {
            lock (Console.Out)
            {
                Console.Out.WriteLine(line);
                Console.Out.Flush();
            }
        }
    }
}
