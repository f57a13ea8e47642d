/*
 * Checks the app's edge rules through the screen lines: the converter's handling of edited, empty,
 * zero and non-numeric fields, failed or malformed loads, short ad lists, a failed update link,
 * and date strings under another culture.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using GartaNix;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Xunit;

public class RuleTests
{
    [Fact]
    public void Converter_RateChangeRecomputesTheSideNotBeingEdited()
    {
        using var app = new App();
        app.Until("Rate: 3.72");
        // With dollars last edited, the new buy rate recomputes only the other side: 100 × 3.71 =
        // 371.00.
        app.Send("type AmountUsd 100", "tap tBuyRate");
        var screen = app.Screen;
        Assert.Contains("AmountUsd: 100", screen);
        Assert.Contains("AmountTry: 371.00", screen);

        // Now AmountTry is being edited, so the dollars follow: 742 / 3.72 ≈ 199.4624, shown as
        // 199.46.
        app.Send("type AmountTry 742", "tap tSaleRate");
        screen = app.Screen;
        Assert.Contains("AmountTry: 742", screen);
        Assert.Contains("AmountUsd: 199.46", screen);
    }

    [Fact]
    public void Converter_EmptiedFieldBecomesOne()
    {
        using var app = new App();
        app.Until("Rate: 3.72");
        // A type command with no text empties the field, and the app sets it back to 1. For
        // AmountTry, 1 / 3.72 ≈ 0.2688 shows as 0.27.
        app.Send("type AmountUsd");
        Assert.Contains("AmountUsd: 1", app.Screen);
        Assert.Contains("AmountTry: 3.72", app.Screen);
        app.Send("type AmountTry");
        Assert.Contains("AmountTry: 1", app.Screen);
        Assert.Contains("AmountUsd: 0.27", app.Screen);
        app.Send("type Rate");
        Assert.Contains("Rate: 1", app.Screen);
        Assert.Contains("AmountUsd: 1", app.Screen);
    }

    [Fact]
    public void Converter_ZeroOrNonNumberLeavesTheOtherAmount()
    {
        using var app = new App();
        app.Until("Rate: 3.72");
        // A zero rate, a rate that is not a number and a dollar amount that is not a number all
        // leave the other field at its last value.
        app.Send("type AmountTry 744", "type Rate 0");
        Assert.Contains("AmountUsd: 200", app.Screen);
        app.Send("type Rate abc");
        Assert.Contains("AmountUsd: 200", app.Screen);
        app.Send("type AmountUsd x");
        Assert.Contains("AmountTry: 744", app.Screen);
    }

    [Fact]
    public void Refresh_Offline_ShowsTheNoInternetToast()
    {
        using var app = new App();
        app.Until("tSaleRate: 3.72");
        App.Write(App.Data(2, App.Rate(12, 3.79m, 3.8m)));
        // Newer rates are written first, so the 3.72 still on screen shows that the offline tap
        // loaded nothing.
        app.Send("offline", "tap updaterates");
        var screen = app.Until("toast: لا يوجد انترنت");
        Assert.Contains("tSaleRate: 3.72", screen);
    }

    [Fact]
    public void PickedDay_FailedLoad_PutsTheOldDateBackWithAToast()
    {
        using var app = new App();
        app.Until("  3.72 | 11:00 | arrow | rowColor1");
        // Data whose time can't be read makes the load fail; date1 must return to today and no
        // dialog may stay open.
        App.Write(App.Data(2, new { time = "never" }));
        app.Send("tap date1", $"pick {App.Today.AddDays(-1):yyyy-MM-dd}");
        var screen = app.Until("toast: خطأ في تحميل البيانات");
        Assert.Contains($"date1: {App.Today:yyyy-MM-dd}", screen);
        Assert.DoesNotContain(screen, l => l.StartsWith("dialog:"));
    }

    [Fact]
    public async Task PickedDay_MalformedRow_EmptiesTheListWithAToast()
    {
        var rows = "[{\"rate\":3.72,\"lastRate\":3.71,\"rateTime\":\"2026-03-05T11:00:00\"}]";
        await using var service = WebApplication.Create(new[] { "--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default=Warning" });
        // The handler reads rows at each request, so reassigning rows later changes what the next
        // load receives.
        service.MapGet("/ERA/{date}", () => Results.Text(rows, "application/json"));
        await service.StartAsync();
        using var app = new App(service: service.Urls.First());
        app.Until("  3.72 | 11:00 | arrow | rowColor1");
        // A row without lastRate and rateTime must fail to load and leave the list empty.
        rows = "[{\"rate\":3.72}]";
        app.Send("tap date1", $"pick {App.Today.AddDays(-1):yyyy-MM-dd}");
        var screen = app.Until("toast: خطأ في تحميل البيانات");
        Assert.Contains($"date1: {App.Today:yyyy-MM-dd}", screen);
        Assert.DoesNotContain(screen, l => l.StartsWith("  "));
    }

    [Fact]
    public void Ads_FewerThanFive_NoRotationAndNoCrash()
    {
        // Dropping a4 and a5 leaves three ads; two seconds later the ad line must still be empty
        // and the app still running.
        using var app = new App(App.Data().Replace(",\"a4\",\"a5\"", ""));
        app.Until("tSaleRate: 3.72");
        app.Send("wait 2");
        Assert.Contains("txtAds:", app.Screen);
    }

    [Fact]
    public void UpdateDialog_FailedLinkLoad_UpdateButtonClosesTheAppWithoutABrowser()
    {
        using var app = new App(App.Data(versionID: 3).Replace("\"https://updates.example/app\"", "0"));
        app.Until("dialog: تحديث | يجب تحديث التطبيق | [تحديث] [خروج]");
        app.Send("wait 1", "press positive");
        var screen = app.Screen;
        Assert.Equal("finished", screen.Last());
        Assert.DoesNotContain(screen, l => l.StartsWith("browser:"));
    }

    [Fact]
    public void DateStrings_StayGregorianWithWesternDigits_UnderArSa()
    {
        var culture = CultureInfo.CurrentCulture;
        // ar-SA uses the Um Al Qura calendar by default in .NET, so culture-dependent formatting
        // would not give Gregorian dates. The old culture is restored in finally.
        CultureInfo.CurrentCulture = new CultureInfo("ar-SA");
        try
        {
            var date = new DateTime(2026, 3, 5, 14, 7, 0);
            Assert.Equal("2026-03-05", MainActivity.GetEnDateString(date));
            Assert.Equal("2026-03-05 14:07", MainActivity.GetEnDateStringT(date));
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }
}
