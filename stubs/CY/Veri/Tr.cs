// Stands in for the missing CY platform: Turkish formatting, dates, loose conversions and sample-data generators.
using System.Globalization;
using System.Net;
using System.Text;

namespace CY.Veri;

/// <summary>Turkish formatting and date helpers; dates are "yyyy-MM-dd" text.</summary>
public static class Tr
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    internal static readonly CultureInfo Kultur = CultureInfo.GetCultureInfo("tr-TR");
    static readonly string[] Aylar = ["Ocak", "Şubat", "Mart", "Nisan", "Mayıs", "Haziran", "Temmuz", "Ağustos", "Eylül", "Ekim", "Kasım", "Aralık"];
    static readonly string[] Gunler = ["Pazar", "Pazartesi", "Salı", "Çarşamba", "Perşembe", "Cuma", "Cumartesi"];

    public static string Bugun() => Saat.Bugun.ToString("yyyy-MM-dd", Inv);
    public static string Simdi() => Saat.Simdi.ToString("yyyy-MM-dd HH:mm:ss", Inv);

    /// <summary>Adds days (the only unit src passes); a date-time keeps its time.</summary>
    public static string TarihEkle(string tarih, int miktar, string birim = "day") =>
        (Cevir.Tarih(tarih) ?? Saat.Bugun).AddDays(miktar).ToString(tarih.Length > 10 ? "yyyy-MM-dd HH:mm:ss" : "yyyy-MM-dd", Inv);

    /// <summary>Whole days from bas to bit (bit − bas); 0 when either is not a date.</summary>
    public static int GunFarki(object? bas, object? bit) =>
        Cevir.Tarih(Cevir.Metin(bas)) is { } a && Cevir.Tarih(Cevir.Metin(bit)) is { } b ? (int)(b.Date - a.Date).TotalDays : 0;

    public static string HaftaBasi(DateTime? tarih = null)
    {
        var t = (tarih ?? Saat.Bugun).Date;
        return t.AddDays(1 - IsoGun(t)).ToString("yyyy-MM-dd", Inv);
    }

    public static string AyBasi(DateTime tarih) => new DateTime(tarih.Year, tarih.Month, 1).ToString("yyyy-MM-dd", Inv);
    public static string AyAdi(int ay) => ay is >= 1 and <= 12 ? Aylar[ay - 1] : "";
    public static int IsoGun(DateTime tarih) => tarih.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)tarih.DayOfWeek;

    public static string TarihBicim(object? tarih) => Cevir.Tarih(Cevir.Metin(tarih))?.ToString("dd.MM.yyyy", Inv) ?? "";
    public static string TarihSaatBicim(object? tarih) => Cevir.Tarih(Cevir.Metin(tarih))?.ToString("dd.MM.yyyy HH:mm", Inv) ?? "";

    /// <summary>"14 Aralık 2026", with the weekday when asked ("14 Aralık 2026 Pazartesi").</summary>
    public static string TarihUzun(string tarih, bool gunAdi) =>
        Cevir.Tarih(tarih) is { } t ? $"{t.Day} {Aylar[t.Month - 1]} {t.Year}" + (gunAdi ? " " + Gunler[(int)t.DayOfWeek] : "") : "";

    public static string ParaBicim(object? deger, string? sembol = null) =>
        Cevir.Ondalik(deger).ToString("N2", Kultur) + (sembol != null ? " " + sembol : "");

    public static string SayiBicim(object? deger, int basamak) => Cevir.Ondalik(deger).ToString("N" + basamak, Kultur);

    /// <summary>A number with at most the given decimals and no trailing zeros.</summary>
    public static string SayiKisa(object? deger, int basamak = 2) =>
        Math.Round(Cevir.Ondalik(deger), basamak, MidpointRounding.AwayFromZero).ToString("#,0." + new string('#', basamak), Kultur);

    /// <summary>Parses "1.234,56", "1234,56" or "1234.56" (with or without ₺, TL, %).</summary>
    public static decimal? SayiCoz(string metin)
    {
        var m = (metin ?? "").Replace("₺", "").Replace("TL", "").Replace("%", "").Replace(" ", "").Replace("\u00a0", "").Trim();
        if (m.Length == 0) return null;
        if (m.Contains(',')) m = m.Replace(".", "").Replace(',', '.');
        else if (System.Text.RegularExpressions.Regex.IsMatch(m, @"^-?\d{1,3}(\.\d{3})+$")) m = m.Replace(".", "");
        return decimal.TryParse(m, NumberStyles.Number, Inv, out var v) ? v : null;
    }

    static readonly string[] Birler = ["", "bir", "iki", "üç", "dört", "beş", "altı", "yedi", "sekiz", "dokuz"];
    static readonly string[] Onlar = ["", "on", "yirmi", "otuz", "kırk", "elli", "altmış", "yetmiş", "seksen", "doksan"];
    static readonly string[] Binler = ["", "bin", "milyon", "milyar", "trilyon"];

    /// <summary>An amount in words: "bin iki yüz otuz dört Türk lirası elli kuruş".</summary>
    public static string Yaziyla(decimal tutar)
    {
        tutar = Math.Round(Math.Abs(tutar), 2, MidpointRounding.AwayFromZero);
        var lira = (long)Math.Floor(tutar);
        var kurus = (int)((tutar - lira) * 100);
        var metin = (lira == 0 ? "sıfır" : Sayi(lira)) + " Türk lirası";
        return kurus > 0 ? metin + " " + Sayi(kurus) + " kuruş" : metin;

        static string Sayi(long n)
        {
            var parcalar = new List<string>();
            for (var i = 0; n > 0; i++, n /= 1000)
            {
                var u = (int)(n % 1000);
                if (u == 0) continue;
                // Turkish says "bin", not "bir bin"; empty parts (a zero digit) are left out.
                string[] s = i == 1 && u == 1 ? [] : [u / 100 > 1 ? Birler[u / 100] : "", u / 100 > 0 ? "yüz" : "", Onlar[u / 10 % 10], Birler[u % 10]];
                parcalar.Insert(0, string.Join(" ", s.Append(Binler[i]).Where(x => x.Length > 0)));
            }
            return string.Join(" ", parcalar);
        }
    }

    public static string Kisalt(string metin, int uzunluk) =>
        string.IsNullOrEmpty(metin) || metin.Length <= uzunluk ? metin ?? "" : metin[..Math.Max(0, uzunluk - 1)] + "…";

    public static string AltMetin(string metin, int bas, int uzunluk)
    {
        metin ??= "";
        if (bas >= metin.Length || bas < 0) return "";
        return metin.Substring(bas, Math.Min(uzunluk, metin.Length - bas));
    }

    public static string TrKucuk(string metin) => (metin ?? "").ToLower(Kultur);
    public static string H(string metin) => WebUtility.HtmlEncode(metin ?? "");

    /// <summary>A lower-case ASCII slug of letters and digits ("Öz Yıldız A.Ş." → "ozyildizas").</summary>
    public static string KisaAdYap(string metin)
    {
        var sb = new StringBuilder();
        foreach (var c in TrKucuk(metin))
        {
            var a = c switch { 'ç' => 'c', 'ğ' => 'g', 'ı' => 'i', 'ö' => 'o', 'ş' => 's', 'ü' => 'u', 'â' => 'a', 'î' => 'i', 'û' => 'u', _ => c };
            if (a is >= 'a' and <= 'z' or >= '0' and <= '9') sb.Append(a);
        }
        return sb.ToString();
    }

    static string Rakamlar(string tel) => new((tel ?? "").Where(char.IsDigit).ToArray());

    /// <summary>"0532 123 45 67" for a Turkish number; anything else is left as it is.</summary>
    public static string TelefonBicim(string tel)
    {
        var r = Rakamlar(tel);
        if (r.StartsWith("90") && r.Length == 12) r = "0" + r[2..];
        if (r.Length == 10) r = "0" + r;
        return r.Length == 11 ? $"{r[..4]} {r[4..7]} {r[7..9]} {r[9..]}" : tel ?? "";
    }

    /// <summary>The number with the country code and no symbols ("905321234567").</summary>
    public static string TelefonUluslararasi(string tel)
    {
        var r = Rakamlar(tel);
        return r.StartsWith("90") && r.Length == 12 ? r : r.StartsWith('0') ? "9" + r : r.Length == 10 ? "90" + r : r;
    }

    /// <summary>The tax number's check digit.</summary>
    public static bool VknGecerli(string vkn)
    {
        var r = (vkn ?? "").Trim();
        if (r.Length != 10 || !r.All(char.IsDigit)) return false;
        var toplam = 0;
        for (var i = 0; i < 9; i++)
        {
            var t = (r[i] - '0' + 9 - i) % 10;
            var v = t == 0 ? 0 : t * (int)Math.Pow(2, 9 - i) % 9;
            toplam += t != 0 && v == 0 ? 9 : v;
        }
        return (10 - toplam % 10) % 10 == r[9] - '0';
    }

    /// <summary>The identity number's two check digits; an empty number counts as valid only when asked.</summary>
    public static bool TcknGecerli(string tckn, bool bosGecerli)
    {
        var r = (tckn ?? "").Trim();
        if (r.Length == 0) return bosGecerli;
        if (r.Length != 11 || !r.All(char.IsDigit) || r[0] == '0') return false;
        var d = r.Select(c => c - '0').ToArray();
        var tek = d[0] + d[2] + d[4] + d[6] + d[8];
        var cift = d[1] + d[3] + d[5] + d[7];
        return ((tek * 7 - cift) % 10 + 10) % 10 == d[9] && d.Take(10).Sum() % 10 == d[10];
    }
}

/// <summary>Loose conversions of stored values.</summary>
public static class Cevir
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    public static string Metin(object? x) => x switch
    {
        null or DBNull => "",
        string s => s,
        decimal m => m.ToString(Inv),
        double d => d.ToString(Inv),
        DateTime t => t.ToString(t.TimeOfDay == TimeSpan.Zero ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm:ss", Inv),
        bool b => b ? "1" : "0",
        IFormattable f => f.ToString(null, Inv),
        System.Collections.IEnumerable e => string.Join(",", e.Cast<object?>().Select(Metin)),
        _ => x.ToString() ?? "",
    };

    public static decimal Ondalik(object? x) => x switch
    {
        null or DBNull => 0m,
        decimal m => m,
        long or int or short or byte => Convert.ToDecimal(x),
        double or float => Convert.ToDecimal(x),
        bool b => b ? 1 : 0,
        _ => Tr.SayiCoz(Metin(x)) ?? 0m,
    };

    public static long Tam(object? x) => TamVeyaNull(x) ?? 0;

    public static long? TamVeyaNull(object? x) => x switch
    {
        null or DBNull => null,
        long l => l,
        int or short or byte => Convert.ToInt64(x),
        decimal or double or float => (long)Math.Truncate(Convert.ToDecimal(x)),
        bool b => b ? 1 : 0,
        _ => long.TryParse(Metin(x).Trim(), NumberStyles.Integer, Inv, out var l) ? l
            : Tr.SayiCoz(Metin(x)) is { } m ? (long)Math.Truncate(m) : null,
    };

    static readonly string[] Bicimler = ["yyyy-MM-dd", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-ddTHH:mm:ss", "dd.MM.yyyy", "dd.MM.yyyy HH:mm"];

    public static DateTime? Tarih(object? x) => x switch
    {
        DateTime t => t,
        _ => DateTime.TryParseExact(Metin(x).Trim(), Bicimler, Inv, DateTimeStyles.None, out var t) ? t : null,
    };
}

/// <summary>The clock.</summary>
public static class Saat
{
    public static DateTime Bugun => DateTime.Today;
    public static DateTime Simdi => DateTime.Now;
}

/// <summary>Generators of sample data with valid check digits.</summary>
public static class Demo
{
    static readonly string[] Iller = ["Ankara", "İstanbul", "İzmir", "Bursa", "Antalya", "Konya", "Eskişehir"];
    static readonly string[] Sokaklar = ["Atatürk Cad.", "Cumhuriyet Mah. Gül Sok.", "İnönü Bulvarı", "Kızılırmak Cad.", "Bahçelievler 7. Cad.", "Yeşilyurt Sok."];

    public static long Sayi(long min, long max) => Random.Shared.NextInt64(min, max + 1);
    public static T Sec<T>(IReadOnlyList<T> secenekler) => secenekler[Random.Shared.Next(secenekler.Count)];

    public static string Tckn()
    {
        var d = new int[11];
        d[0] = (int)Sayi(1, 9);
        for (var i = 1; i < 9; i++) d[i] = (int)Sayi(0, 9);
        d[9] = (((d[0] + d[2] + d[4] + d[6] + d[8]) * 7 - (d[1] + d[3] + d[5] + d[7])) % 10 + 10) % 10;
        d[10] = d.Take(10).Sum() % 10;
        return string.Concat(d);
    }

    public static string Vkn()
    {
        while (true)
        {
            var ilk = string.Concat(Enumerable.Range(0, 9).Select(_ => Sayi(0, 9)));
            for (var son = 0; son < 10; son++)
                if (Tr.VknGecerli(ilk + son)) return ilk + son;
        }
    }

    /// <summary>A Turkish IBAN whose check number holds (ISO 7064 mod 97).</summary>
    public static string Iban()
    {
        var bban = "000" + Sayi(10, 99) + "0" + string.Concat(Enumerable.Range(0, 16).Select(_ => Sayi(0, 9)));
        // "TR" is 29 27 in the check number's letter code.
        var kalan = System.Numerics.BigInteger.Parse(bban + "292700") % 97;
        return "TR" + (98 - (int)kalan).ToString("00", CultureInfo.InvariantCulture) + bban;
    }

    public static string Telefon() => "05" + Sec(["32", "33", "35", "42", "44", "05", "06"]) + Sayi(1000000, 9999999);
    public static string Eposta(string ad) => Tr.KisaAdYap(ad) + Sayi(1, 99) + "@ornek.example";
    public static string Adres(string? il = null) => $"{Sec(Sokaklar)} No:{Sayi(1, 120)} D:{Sayi(1, 20)} {il ?? Sec(Iller)}";
}
