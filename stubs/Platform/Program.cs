// Stand-in for the outside servers: dotnet run --project stubs/Platform -- --urls http://127.0.0.1:PORT data.json
using Microsoft.Extensions.Hosting;

Platform.PlatformStub.Start(args).WaitForShutdown();
