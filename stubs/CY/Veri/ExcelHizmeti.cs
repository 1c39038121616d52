// Stands in for the missing CY platform: reads .xlsx sheets through MiniExcel.
using System.Globalization;
using MiniExcelLibs;

namespace CY.Veri;

public static class ExcelHizmeti
{
    static readonly CultureInfo TrKultur = CultureInfo.GetCultureInfo("tr-TR");

    /// <summary>First sheet: the first row as header, the rest as cells (empty cell = null).</summary>
    public static (List<string> Baslik, List<List<string?>> Satirlar) DosyaOku(string yol)
    {
        var satirlar = MiniExcel.Query(yol, useHeaderRow: false)
            .Select(s => ((IDictionary<string, object?>)s).Values.Select(Hucre).ToList()).ToList();
        if (satirlar.Count == 0) return ([], []);
        return ([.. satirlar[0].Select(h => h ?? "")], satirlar.Skip(1).ToList());
    }

    // Dates as ISO days and numbers in Turkish form, the way Alan.TarihCoz and Tr.SayiCoz read typed text.
    static string? Hucre(object? h) => h switch
    {
        null => null,
        DateTime t => t.TimeOfDay == TimeSpan.Zero ? t.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : t.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
        double d => d.ToString("0.##########", TrKultur),
        decimal m => m.ToString("0.##########", TrKultur),
        IFormattable f => f.ToString(null, TrKultur),
        _ => h.ToString(),
    };
}
