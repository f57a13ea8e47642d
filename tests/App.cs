// Runs the app on the stand-in device, as the start does, against the stand-in web service started
// here on a loopback port with a data file of the tests' own.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using Android;
using GartaNix;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

sealed class App : IDisposable
{
    static readonly string data = Path.GetTempFileName(), serviceUrl;
    public static readonly DateTime Today = DateTime.Today;

    static App()
    {
        var service = RatesService.Create(new[] { "--urls", "http://127.0.0.1:0", "--data", data, "--Logging:LogLevel:Default=Warning" });
        service.StartAsync().Wait();
        serviceUrl = service.Urls.First();
    }

    readonly Device device;

    // The app asks the stand-in web service, or the one given.
    public App(string data = null, string service = null)
    {
        Write(data ?? Data());
        Environment.SetEnvironmentVariable("RATES_SERVICE_URL", service ?? serviceUrl);
        device = new Device(typeof(MainActivity).Assembly, TextWriter.Null);
    }

    // Rates from yesterday 23:00 to today 11:00, the newest buying at 3.71 and selling at 3.72, and more.
    public static string Data(int versionID = 2, params object[] more) => JsonSerializer.Serialize(new
    {
        versionID,
        updateLink = "https://updates.example/app",
        ads = new[] { "a1", "a2", "a3", "a4", "a5" },
        rates = new[] { Rate(-1, 3.69m, 3.7m), Rate(9, 3.74m, 3.75m), Rate(10, 3.71m, 3.72m), Rate(11, 3.71m, 3.72m) }.Concat(more),
    });

    public static object Rate(int hour, decimal buyRate, decimal saleRate) =>
        new { time = Today.AddHours(hour).ToString("s"), buyRate, saleRate };

    // Written whole at once, so that the service never reads half a file.
    public static void Write(string data)
    {
        File.WriteAllText(App.data + ".new", data);
        File.Move(App.data + ".new", App.data, true);
    }

    public void Send(params string[] commands)
    {
        foreach (var command in commands) Assert.Null(device.Send(command));
    }

    public string[] Screen => device.Send("screen").Split('\n');

    public string[] Until(string line) => Until(screen => screen.Contains(line));

    // The first screen that shows what is asked; the test fails when none does within ten seconds.
    public string[] Until(Func<string[], bool> shows)
    {
        var clock = Stopwatch.StartNew();
        for (var screen = Screen; ; screen = Screen)
        {
            if (shows(screen)) return screen;
            Assert.True(clock.Elapsed.TotalSeconds < 10, string.Join("\n", screen));
            Thread.Sleep(50);
        }
    }

    public static bool Idle(string[] screen) => !screen.Any(line => line.StartsWith("dialog:"));

    public void Dispose() => device.Close();
}
