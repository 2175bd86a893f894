// Starts the replacement servers: mono Stubs.dll feedback-server PORT FOLDER | update-server PORT FOLDER | wms-server PORT FOLDER
//   | model-server PORT MODEL_FOLDER | address-server PORT ADDRESS_FILE
using System;
using System.Threading;

namespace Stubs.Servers
{
    public static class ServerProgram
    {
        public static int Main(string[] args)
        {
            int port;
            if (args.Length != 3 || !int.TryParse(args[1], out port))
            {
                Console.Error.WriteLine("usage: mono Stubs.dll feedback-server|update-server|wms-server|model-server|address-server PORT FOLDER|FILE");
                return 2;
            }
            SmallHttpServer server;
            switch (args[0])
            {
                case "feedback-server": server = new FeedbackServer(port, args[2]); break;
                case "update-server": server = new UpdateServer(port, args[2]); break;
                case "wms-server": server = new WmsServer(port, args[2]); break;
                case "model-server": server = new ModelServer(port, args[2]); break;
                case "address-server": server = new AddressServer(port, args[2]); break;
                default: Console.Error.WriteLine("unknown server " + args[0]); return 2;
            }
            server.Start();
            Console.WriteLine("{0} listening on http://127.0.0.1:{1}/ (folder {2})", args[0], server.Port, args[2]);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
