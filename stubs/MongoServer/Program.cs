// Starts the stand-in MongoDB server (StandInMongoServer) on 127.0.0.1, on the port given as the
// first argument (27017 when none), and keeps it running until the process stops.
using MongoServer;

using var server = new StandInMongoServer(args.Length > 0 ? int.Parse(args[0]) : 27017);
Console.WriteLine($"Stand-in MongoDB server listening on 127.0.0.1:{server.Port}");
await Task.Delay(Timeout.Infinite);
