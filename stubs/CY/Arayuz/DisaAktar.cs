// Stands in for the missing CY platform: writes PDFs and CSV tables into the documents folder (WPF-free).
using System.Globalization;
using System.IO;
using System.Text;
using CY.Belge;
using CY.Veri;

namespace CY.Arayuz;

public static class DisaAktar
{
    // The window (when there is one) opens what is written; headless the file is only written.
    public static string Pdf(Uygulama app, BelgeYazici belge, string dosyaAdi) => Ac(Yaz(app, belge, dosyaAdi));

    public static string Tablo(Uygulama app, string dosyaAdi, string baslik, IEnumerable<string> basliklar, IEnumerable<IReadOnlyList<object?>> satirlar)
    {
        var tr = CultureInfo.GetCultureInfo("tr-TR");
        static string Alan(string s) => s.IndexOfAny([';', '"', '\n', '\r']) >= 0 ? "\"" + s.Replace("\"", "\"\"") + "\"" : s;
        var yol = Yol(app, dosyaAdi, ".csv");
        // Excel in Turkish locales splits on ';' and needs the BOM to read UTF-8.
        File.WriteAllLines(yol, [string.Join(";", basliklar.Select(Alan)), .. satirlar.Select(s => string.Join(";", s.Select(h => Alan(Convert.ToString(h, tr) ?? ""))))],
            new UTF8Encoding(true));
        return Ac(yol);
    }

    internal static string Yaz(Uygulama app, BelgeYazici belge, string dosyaAdi)
    {
        var yol = Yol(app, dosyaAdi, ".pdf");
        belge.Kaydet(yol);
        return yol;
    }

    private static string Ac(string yol)
    {
        Gezgin.Pencere?.DosyaAc(yol);
        return yol;
    }

    private static string Yol(Uygulama app, string dosyaAdi, string uzanti)
    {
        var klasor = app.Ayar("belge_klasoru", null) is { Length: > 0 } k ? k
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "HukukPusula");
        Directory.CreateDirectory(klasor);
        // Names carry record numbers and dates ("2024/15"); characters no file system accepts become '-'.
        var ad = string.Concat(dosyaAdi.Select(c => Path.GetInvalidFileNameChars().Contains(c) || "\\/:*?\"<>|".Contains(c) ? '-' : c));
        return Path.Combine(klasor, ad + uzanti);
    }
}
