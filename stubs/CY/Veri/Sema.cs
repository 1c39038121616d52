// Stands in for the missing CY platform: the schema read from sema.json beside the program.
using System.IO;
using System.Globalization;
using System.Text.Json;

namespace CY.Veri;

/// <summary>Field metadata, and the date parsing helper of user input.</summary>
public class Alan
{
    internal string Ad { get; init; } = "";
    internal string Tur { get; init; } = "metin";
    internal string Etiket { get; init; } = "";
    internal string? Hedef { get; init; }
    internal bool Zorunlu { get; init; }
    internal bool Benzersiz { get; init; }
    internal object? Varsayilan { get; init; }

    public Dictionary<string, string>? Secenekler { get; init; }
    public IReadOnlyDictionary<string, string>? Renkler { get; init; }

    static readonly string[] Bicimler = ["dd.MM.yyyy", "d.M.yyyy", "yyyy-MM-dd", "dd/MM/yyyy", "d/M/yyyy", "dd-MM-yyyy", "ddMMyyyy",
        "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "dd.MM.yyyy HH:mm"];

    /// <summary>A date typed by the user as "yyyy-MM-dd", or null when it is not a date.</summary>
    public static string? TarihCoz(string metin) =>
        DateTime.TryParseExact((metin ?? "").Trim(), Bicimler, CultureInfo.InvariantCulture, DateTimeStyles.None, out var t)
            ? t.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : null;

    internal string SqlTuru => Tur is "tam" or "bayrak" or "baglanti" ? "INTEGER" : Tur is "para" or "ondalik" ? "NUMERIC" : "TEXT";
}

/// <summary>What app.Varlik(v) returns.</summary>
public class VarlikTanimi
{
    internal VarlikTanimi(Tablo? tablo) => Tablo = tablo;
    internal Tablo? Tablo { get; }
    public Alan? Alan(string alan) => Tablo != null && Tablo.Alanlar.TryGetValue(alan, out var a) ? a : null;
}

internal sealed class Tablo
{
    public string Ad = "", Etiket = "", Gorunum = "";
    public string? NumaraAlani, NumaraOnek, KalemTablo, KalemBag;
    public OrderedDictionary<string, Alan> Alanlar = new();
    // The documents printed from this table's records (code → title).
    public Dictionary<string, string> Belgeler = [];
}

internal sealed class Sema
{
    public OrderedDictionary<string, Tablo> Tablolar = new();
    public Dictionary<string, (HashSet<string> Oku, HashSet<string> Yaz)> Roller = [];
    // Titles of the documents, pages and reports, which the sector registers by code only.
    public Dictionary<string, string> Basliklar = [];

    public Tablo Tablo(string ad) => Tablolar.TryGetValue(ad, out var t) ? t : throw new Hata("Bilinmeyen tablo: " + ad);
    public string Baslik(string kod) => Basliklar.GetValueOrDefault(kod, kod);

    public static Sema Oku(string yol)
    {
        using var belge = JsonDocument.Parse(File.ReadAllText(yol));
        var sema = new Sema();
        foreach (var t in belge.RootElement.GetProperty("tablolar").EnumerateObject())
        {
            var tablo = new Tablo { Ad = t.Name, Etiket = Metin(t.Value, "etiket") ?? t.Name, Gorunum = Metin(t.Value, "gorunum") ?? "",
                Belgeler = Sozluk(t.Value, "belgeler") ?? [] };
            if (t.Value.TryGetProperty("numara", out var n)) { tablo.NumaraAlani = Metin(n, "alan"); tablo.NumaraOnek = Metin(n, "onek") ?? ""; }
            if (t.Value.TryGetProperty("kalemler", out var k)) { tablo.KalemTablo = Metin(k, "tablo"); tablo.KalemBag = Metin(k, "bag"); }
            foreach (var a in t.Value.GetProperty("alanlar").EnumerateObject())
                tablo.Alanlar[a.Name] = new Alan
                {
                    Ad = a.Name, Tur = Metin(a.Value, "tur") ?? "metin", Etiket = Metin(a.Value, "etiket") ?? a.Name,
                    Hedef = Metin(a.Value, "hedef"),
                    Zorunlu = a.Value.TryGetProperty("zorunlu", out var z) && z.ValueKind == JsonValueKind.True,
                    Benzersiz = a.Value.TryGetProperty("benzersiz", out var b) && b.ValueKind == JsonValueKind.True,
                    Varsayilan = a.Value.TryGetProperty("varsayilan", out var v) ? Deger(v) : null,
                    Secenekler = Sozluk(a.Value, "secenekler"),
                    Renkler = Sozluk(a.Value, "renkler"),
                };
            sema.Tablolar[t.Name] = tablo;
            foreach (var (kod, baslik) in tablo.Belgeler) sema.Basliklar[kod] = baslik;
        }
        foreach (var (kod, baslik) in new[] { "sayfalar", "raporlar" }.SelectMany(a => Sozluk(belge.RootElement, a) ?? [])) sema.Basliklar[kod] = baslik;
        if (belge.RootElement.TryGetProperty("roller", out var roller))
            foreach (var r in roller.EnumerateObject())
                sema.Roller[r.Name] = (Liste(r.Value, "oku"), Liste(r.Value, "yaz"));
        return sema;
    }

    static string? Metin(JsonElement e, string ad) => e.TryGetProperty(ad, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;
    static HashSet<string> Liste(JsonElement e, string ad) =>
        e.TryGetProperty(ad, out var v) ? v.EnumerateArray().Select(x => x.GetString() ?? "").ToHashSet() : [];
    static Dictionary<string, string>? Sozluk(JsonElement e, string ad) =>
        e.TryGetProperty(ad, out var v) ? v.EnumerateObject().ToDictionary(x => x.Name, x => x.Value.GetString() ?? "") : null;
    static object? Deger(JsonElement v) => v.ValueKind switch
    {
        JsonValueKind.Number => v.TryGetInt64(out var l) ? l : v.GetDecimal(),
        JsonValueKind.String => v.GetString(),
        JsonValueKind.True => 1L,
        JsonValueKind.False => 0L,
        _ => null,
    };
}
