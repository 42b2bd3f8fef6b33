using System;
using System.IO;
using System.Threading.Tasks;
using Autofac;
using ObvoDex.HikLibrary.Wpf;

// ObvoDex.HikLibrary.Wpf: log in through HikAccountService, download recorded footage by time with
// RemoteBackPlayModule, move the camera by PTZ, log out. Live video to an ImageSource needs a WPF
// window, so the PTZ handle comes from 002's raw live view on the same login.
// Usage: HikWpfExample [address] [port] [user] [password] [channel] [yyyy-MM-ddTHH:mm]
var address = args.Length > 0 ? args[0] : "127.0.0.1";
var port = args.Length > 1 ? int.Parse(args[1]) : 8000;
var user = args.Length > 2 ? args[2] : "admin";
var password = args.Length > 3 ? args[3] : "hik12345";
var channel = args.Length > 4 ? int.Parse(args[4]) : 1;
var from = args.Length > 5 ? DateTime.Parse(args[5]) : new DateTime(2026, 6, 1, 10, 0, 0);

var builder = new ContainerBuilder();
builder.TryAddHikService();
var container = builder.Build();
var account = container.Resolve<IHikAccountService>();

var login = await account.TryLoginAsync(address, port, user, password);
if (!login.Success)
{
    Console.WriteLine($"login failed: {login.Message}");
    return 1;
}
var loginId = (int)login.Data;
Console.WriteLine($"logged in: id {loginId}");

var playback = container.Resolve<IRemoteBackPlayModule>();
var file = Path.Combine(Path.GetTempPath(), $"hik-wpf-{channel}-{from:yyyyMMddHHmm}.mp4");
var download = await playback.DownloadFileByTimeAsync(loginId, (uint)channel, file, from, from.AddMinutes(1));
if (!download.Success)
{
    Console.WriteLine($"download failed: {download.Message}");
    return 1;
}
for (var position = 0; position < 100; await Task.Delay(200))
{
    position = (int)(await playback.GetDownloadPosAsync((int)download.Data)).Data;
    Console.WriteLine($"download {position}%");
}
await playback.StopDownloadFileAsync((int)download.Data);
Console.WriteLine($"{file}: {new FileInfo(file).Length} bytes");

var live = new ObvoDex.HikLibrary.Sdk.RealPlayModule(new ObvoDex.HikLibrary.Sdk.ErrorService());
await live.Start_RealPlay_V40(loginId, channel);
var ptz = container.Resolve<IPTZControlModule>();
Console.WriteLine($"PTZ pan left: {ptz.PTZControlWithSpeed(live.PlayHandle, 23, 0, 4).Success}");
await Task.Delay(500);
Console.WriteLine($"PTZ stop: {ptz.PTZControlWithSpeed(live.PlayHandle, 23, 1, 4).Success}");
await live.ClosePreviewAsync();

var logout = await account.TryLoginOutAsync(loginId);
Console.WriteLine($"logged out: {logout.Success}");
return 0;
