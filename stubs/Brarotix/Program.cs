// Stand-in of the Brarotix API server (not the real one): entry point for `dotnet run`.
Brarotix.BrarotixServer.Create(args).Run();
