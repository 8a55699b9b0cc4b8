// Stand-in (replacement) for the app's web service: the entry point of `dotnet run --project stubs/Server`.
ME.Server.ServerApp.Create(args).Run();
