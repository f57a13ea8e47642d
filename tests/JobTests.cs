/*
 * Tests the running app from outside: each test starts App, sends touch commands and checks the
 * screen lines. Device prints each line as a view's id name followed by its text, image,
 * background and a disabled mark. Expected values come from the default data, whose buy and sale
 * rates show as 3.71 and 3.72.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Xunit;

public class JobTests
{
    [Fact]
    public void VersionsEqual_AdsLoadAndRotateInOrder()
    {
        using var app = new App();
        var clock = Stopwatch.StartNew();
        var shown = new List<(string Ad, double At)>();
        // Polls the screen every 100 ms for up to 40 seconds, recording each non-empty ad that
        // differs from the one before and the second it appeared; a bare "txtAds:" means no ad
        // yet.
        while (shown.Count < 5 && clock.Elapsed.TotalSeconds < 40)
        {
            var ad = app.Screen.Single(l => l.StartsWith("txtAds:"));
            if (ad != "txtAds:" && (shown.Count == 0 || shown[^1].Ad != ad)) shown.Add((ad, clock.Elapsed.TotalSeconds));
            Thread.Sleep(100);
        }
        // Expects five distinct ads in order a1 to a5, with the first appearing 4.5 to 7 seconds
        // after the clock started.
        Assert.Equal(new[] { "txtAds: a1", "txtAds: a2", "txtAds: a3", "txtAds: a4", "txtAds: a5" }, shown.Select(s => s.Ad));
        Assert.InRange(shown[0].At, 4.5, 7);
    }

    [Theory]
    [InlineData("positive", new[] { "browser: https://updates.example/app", "finished" })]
    [InlineData("negative", new[] { "finished" })]
    public void VersionsDiffer_UpdateDialogAndBothButtonsCloseTheApp(string button, string[] end)
    {
        using var app = new App(App.Data(versionID: 3));
        // The expected line follows AlertDialog.Create: the title, the message, then the positive
        // and negative button labels in brackets.
        app.Until("dialog: تحديث | يجب تحديث التطبيق | [تحديث] [خروج]");
        app.Send("wait 1", "press " + button);
        // Screen prints browser addresses before the finished mark, so the positive button ends
        // with both lines and the negative button with finished alone.
        Assert.Equal(end, app.Screen.TakeLast(end.Length));
    }

    [Fact]
    public void Resume_ShowsRatesStampsLastUpdateAndFillsTheConverter()
    {
        using var app = new App();
        var screen = app.Until("tSaleRate: 3.72");
        Assert.Contains("tBuyRate: 3.71", screen);
        // LastUpdate must show today's date followed by a space and more text.
        Assert.Contains(screen, l => l.StartsWith($"LastUpdate: {DateTime.Now:yyyy-MM-dd} "));
        Assert.Contains("Rate: 3.72", screen);
        // The converter opens on one dollar at the sale rate: 1 × 3.72 = 3.72.
        Assert.Contains("AmountTry: 3.72", screen);
        Assert.Contains("AmountUsd: 1", screen);
    }

    [Fact]
    public void Refresh_ReloadsRatesAndDisablesTheControlsFor20Seconds()
    {
        var controls = new[] { "updaterates", "updaterates2", "LastUpdate" };
        var apps = controls.Select(_ => new App()).ToList();
        try
        {
            foreach (var app in apps) app.Until("tSaleRate: 3.72");
            App.Write(App.Data(2, App.Rate(12, 3.79m, 3.8m)));
            for (int i = 0; i < apps.Count; i++)
            {
                apps[i].Send("tap " + controls[i]);
                var screen = apps[i].Until("tSaleRate: 3.8");
                Assert.Contains("tBuyRate: 3.79", screen);
                Assert.Contains("updaterates: (disabled)", screen);
                Assert.Contains("updaterates2: (disabled)", screen);
                Assert.Contains(screen, l => l.StartsWith("LastUpdate: ") && l.EndsWith(" (disabled)"));
            }
            // Waits 21 seconds, one second past the expected 20-second lock, and then checks that
            // nothing on any screen is still disabled.
            Thread.Sleep(21000);
            Assert.All(apps, app => Assert.DoesNotContain(app.Screen, l => l.EndsWith("(disabled)")));
        }
        finally
        {
            apps.ForEach(app => app.Dispose());
        }
    }

    [Fact]
    public void Converter_ConvertsDollarsAndTheOtherAmount()
    {
        using var app = new App();
        app.Until("Rate: 3.72");
        app.Send("type AmountUsd 100");
        // 100 dollars at 3.72 gives 372.00, shown with two decimals.
        Assert.Contains("AmountTry: 372.00", app.Screen);
        app.Send("type AmountTry 744");
        // Typing the other amount works the conversion backwards: 744 / 3.72 = 200.
        Assert.Contains("AmountUsd: 200", app.Screen);
    }

    [Fact]
    public void RateNudges_TapBy001_HoldBy01()
    {
        using var app = new App();
        app.Until("Rate: 3.72");
        // A tap moves the rate by 0.01 and a hold moves it by 0.1: 3.72 → 3.73 → 3.83 → 3.73 →
        // 3.72.
        app.Send("tap UpArrow");
        Assert.Contains("Rate: 3.73", app.Screen);
        app.Send("hold UpArrow");
        Assert.Contains("Rate: 3.83", app.Screen);
        app.Send("hold DownArrow");
        Assert.Contains("Rate: 3.73", app.Screen);
        app.Send("tap DownArrow");
        Assert.Contains("Rate: 3.72", app.Screen);
        // When the rate is not a number, the arrows leave its text as it is.
        app.Send("type Rate .", "tap UpArrow", "hold DownArrow");
        Assert.Contains("Rate: .", app.Screen);
    }

    [Fact]
    public void TappingBuyOrSaleRate_PutsItIntoTheConverter()
    {
        using var app = new App();
        app.Until("Rate: 3.72");
        app.Send("tap tBuyRate");
        Assert.Contains("Rate: 3.71", app.Screen);
        app.Send("tap tSaleRate");
        Assert.Contains("Rate: 3.72", app.Screen);
    }

    [Fact]
    public void Resume_ShowsTodaysHistoryWithArrowsAndAlternatingColours()
    {
        using var app = new App();
        // Each row prints its child views and then its own background, joined by " | ", so the
        // line ends with the row's alternating colour resource.
        var screen = app.Until("  3.72 | 11:00 | arrow | rowColor1");
        Assert.Contains($"date1: {App.Today:yyyy-MM-dd}", screen);
        Assert.Equal(new[] { "  3.75 | 09:00 | arrow | rowColor1", "  3.72 | 10:00 | arrow2 | rowColor2", "  3.72 | 11:00 | arrow | rowColor1" },
            screen.Where(l => l.StartsWith("  ")));
    }

    [Fact]
    public void PickedDay_ShowsItsHistory_FromDate1AndRefresh()
    {
        using var app = new App();
        app.Until("  3.72 | 11:00 | arrow | rowColor1");
        app.Send("tap date1");
        app.Until($"dialog: date picker {DateTime.Now:yyyy-MM-dd}");
        app.Send($"pick {App.Today.AddDays(-1):yyyy-MM-dd}");
        var screen = app.Until(App.Idle);
        Assert.Contains($"date1: {App.Today.AddDays(-1):yyyy-MM-dd}", screen);
        Assert.Equal(new[] { "  3.7 | 23:00 | arrow | rowColor1" }, screen.Where(l => l.StartsWith("  ")));

        app.Send("tap Refresh");
        app.Until($"dialog: date picker {DateTime.Now:yyyy-MM-dd}");
        app.Send($"pick {App.Today.AddDays(-2):yyyy-MM-dd}");
        screen = app.Until(App.Idle);
        Assert.Contains($"date1: {App.Today.AddDays(-2):yyyy-MM-dd}", screen);
        Assert.DoesNotContain(screen, l => l.StartsWith("  "));
    }
}
