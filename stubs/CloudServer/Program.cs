// Stand-in for the service's servers: starts the in-memory cloud server (see CloudServerApp).
// dotnet run --project stubs/CloudServer --urls http://127.0.0.1:5080
Welletec.Stubs.CloudServer.CloudServerApp.Build(args).Run();
