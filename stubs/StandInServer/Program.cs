// Stand-in for the servers the CydeRel service talks to: the update service (a SignalR hub at
// /QuaneNixExecutionServiceHub on 127.0.0.1:8096) and the forecourt controller device (FDC) that
// the PSS controllers reach over TCP on 127.0.0.1:8097. It only accepts the connections and writes
// a line for each connection and disconnection: no update logic, no pump protocol.
using Microsoft.AspNetCore.SignalR;
using System.Net;
using System.Net.Sockets;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.ClearProviders();
builder.Services.AddSignalR();
builder.WebHost.UseUrls("http://127.0.0.1:8096");
var app = builder.Build();
app.MapHub<UpdateServiceHub>("/QuaneNixExecutionServiceHub");

var fdcListener = new TcpListener(IPAddress.Loopback, 8097);
fdcListener.Start();
_ = Task.Run(async () =>
{
    while (true)
    {
        var client = await fdcListener.AcceptTcpClientAsync();
        _ = Task.Run(async () =>
        {
            var remote = client.Client.RemoteEndPoint;
            Console.WriteLine($"FDC: connection from {remote}");
            var buffer = new byte[1024];
            try
            {
                while (await client.GetStream().ReadAsync(buffer) > 0)
                {
                }
            }
            catch (IOException)
            {
            }
            client.Dispose();
            Console.WriteLine($"FDC: disconnection of {remote}");
        });
    }
});

Console.WriteLine("Stand-in server: update service hub on http://127.0.0.1:8096/QuaneNixExecutionServiceHub, FDC on 127.0.0.1:8097");
app.Run();

class UpdateServiceHub : Hub
{
    public override Task OnConnectedAsync()
    {
        Console.WriteLine($"Update service: connection {Context.ConnectionId}");
        return base.OnConnectedAsync();
    }

    public override Task OnDisconnectedAsync(Exception exception)
    {
        Console.WriteLine($"Update service: disconnection {Context.ConnectionId}");
        return base.OnDisconnectedAsync(exception);
    }
}
