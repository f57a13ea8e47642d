// Stand-in for the app's rates web service, bound to the address given with --urls. It answers from
// a JSON data file (--data, stubs/RatesService/rates.json unless another is named), read anew on each
// request: {"versionID": n, "updateLink": "...", "ads": ["..."], "rates": [{"time", "buyRate", "saleRate"}]}.
using System.Globalization;
using System.Text.Json.Nodes;

public static class RatesService
{
    record Record(DateTime Time, decimal BuyRate, decimal SaleRate);

    public static WebApplication Create(string[] args)
    {
        var app = WebApplication.CreateBuilder(args).Build();
        var file = app.Configuration["data"] ?? "stubs/RatesService/rates.json";
        JsonNode Data() => JsonNode.Parse(File.ReadAllText(file));
        List<Record> Records() => Data()["rates"].AsArray()
            .Select(r => new Record((DateTime)r["time"], (decimal)r["buyRate"], (decimal)r["saleRate"]))
            .OrderBy(r => r.Time).ToList();

        app.MapGet("/VI", () => new[] { new { versionID = (int)Data()["versionID"] } });
        app.MapGet("/LU", () => new[] { new { updateLink = (string)Data()["updateLink"] } });
        app.MapGet("/Ads", () => Data()["ads"].AsArray().Select(ad => new { adstxt = (string)ad }));
        app.MapGet("/er", () => Records().TakeLast(1).Select(r => new { buyRate = r.BuyRate, saleRate = r.SaleRate }));
        app.MapGet("/ERA/{date}", (string date) =>
        {
            if (!DateTime.TryParseExact(date, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var day))
                return Results.BadRequest();
            var records = Records();
            return Results.Ok(records
                .Select((r, i) => new { rate = r.SaleRate, lastRate = records[Math.Max(i - 1, 0)].SaleRate, rateTime = r.Time })
                .Where(r => r.rateTime.Date == day));
        });
        return app;
    }

    static void Main(string[] args) => Create(args).Run();
}
