using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using ObvoDex.HikLibrary;
using ObvoDex.HikLibrary.Sdk;

// ObvoDex.HikLibrary.Sdk: log in on the device SDK, fan a live view out to a listener, then
// download one minute of recorded footage by time.
// Usage: HikSdkExample [address] [port] [user] [password] [channel] [yyyy-MM-ddTHH:mm]
var address = args.Length > 0 ? args[0] : "127.0.0.1";
var port = args.Length > 1 ? int.Parse(args[1]) : 8000;
var user = args.Length > 2 ? args[2] : "admin";
var password = args.Length > 3 ? args[3] : "hik12345";
var channel = args.Length > 4 ? int.Parse(args[4]) : 1;
var from = args.Length > 5 ? DateTime.Parse(args[5]) : new DateTime(2026, 6, 1, 10, 0, 0);

CHCNetSDK.NET_DVR_Init();
var info = new CHCNetSDK.NET_DVR_DEVICEINFO_V30();
var loginId = CHCNetSDK.NET_DVR_Login_V30(address, port, user, password, ref info);
var errors = new ErrorService();
if (loginId < 0)
{
    Console.WriteLine($"login failed: {errors.GetError().Message}");
    return 1;
}
Console.WriteLine($"logged in: id {loginId}, {info.byChanNum} analog and {info.byIPChanNum} IP channels");

var frames = 0;
var live = new RealPlayModule(errors);
var started = await live.Start_RealPlay_V40(loginId, channel, frame =>
{
    if (Interlocked.Increment(ref frames) <= 5)
    {
        Console.WriteLine($"frame {frame.Value.FrameNum}: type {frame.Value.DataType}, {frame.Value.DataSize} bytes");
    }
});
Console.WriteLine(started.Success ? $"live view: handle {started.Data}" : $"live view failed: {started.Message}");
await Task.Delay(1000);
await live.ClosePreviewAsync();
Console.WriteLine($"live view closed after {frames} frames");

var download = new HikDownloadModule();
var file = Path.Combine(Path.GetTempPath(), $"hik-{channel}-{from:yyyyMMddHHmm}.mp4");
var started2 = await download.DownloadFileByTimeAsync(loginId, (uint)channel, file, from, from.AddMinutes(1));
if (!started2.Success)
{
    Console.WriteLine($"download failed: {started2.Message}");
    return 1;
}
for (var position = 0; position < 100; await Task.Delay(200))
{
    position = (int)download.GetDownloadPos((int)started2.Data).Data;
    Console.WriteLine($"download {position}%");
}
await download.StopDownloadFileAsync((int)started2.Data);
Console.WriteLine($"{file}: {new FileInfo(file).Length} bytes");
CHCNetSDK.NET_DVR_Logout(loginId);
return 0;
