// Stands in for the missing CY platform: records, conditions and the errors the sector throws.
using System.Collections;
using System.Globalization;
using System.Text;

namespace CY.Veri;

/// <summary>A record row; a missing field reads as null instead of throwing.</summary>
public class Kayit : Dictionary<string, object?>
{
    public Kayit() : base(StringComparer.Ordinal) { }
    internal Kayit(IDictionary<string, object?> kaynak) : base(kaynak, StringComparer.Ordinal) { }

    public new object? this[string alan]
    {
        get => TryGetValue(alan, out var v) ? v : null;
        set => base[alan] = value;
    }

    public long Id => Tam("id");
    public string Metin(string alan) => Cevir.Metin(this[alan]);
    public string? MetinVeyaNull(string alan) => Bos(alan) ? null : Metin(alan);
    public long Tam(string alan) => Cevir.Tam(this[alan]);
    public long? TamVeyaNull(string alan) => Cevir.TamVeyaNull(this[alan]);
    public decimal Ondalik(string alan) => Cevir.Ondalik(this[alan]);
    public bool Bos(string alan) => Metin(alan).Length == 0;
}

/// <summary>A WHERE clause built from "alan", "alan op" keys and raw fragments, ANDed together.</summary>
public class Kosul
{
    readonly List<(string Anahtar, object? Deger)> sartlar = [];
    readonly List<string> hamlar = [];

    public object? this[string anahtar]
    {
        set
        {
            var i = sartlar.FindIndex(s => s.Anahtar == anahtar);
            if (i >= 0) sartlar[i] = (anahtar, value); else sartlar.Add((anahtar, value));
        }
    }

    public void Add(string hamSql) => hamlar.Add(hamSql);

    public static Kosul operator +(Kosul a, Kosul b)
    {
        var k = new Kosul();
        k.sartlar.AddRange(a.sartlar); k.sartlar.AddRange(b.sartlar);
        k.hamlar.AddRange(a.hamlar); k.hamlar.AddRange(b.hamlar);
        return k;
    }

    static readonly string[] Islecler = ["!=", "<>", ">=", "<=", ">", "<", "=", "LIKE"];

    /// <summary>The SQL text (empty when there is no condition) with its positional parameters.</summary>
    internal string Sql(List<object?> p, long kullanici)
    {
        var parcalar = new List<string>();
        foreach (var (anahtar, deger0) in sartlar)
        {
            var bol = anahtar.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            var alan = "`" + bol[0] + "`";
            var op = bol.Length > 1 ? bol[1].Trim().ToUpperInvariant() : "=";
            if (!Islecler.Contains(op)) throw new ArgumentException("Bilinmeyen koşul: " + anahtar);
            var deger = deger0 is ":kullanici" ? kullanici : deger0;
            var degil = op is "!=" or "<>";
            if (deger is null or DBNull)
                parcalar.Add(alan + (degil ? " IS NOT NULL" : " IS NULL"));
            else if (deger is IEnumerable liste and not string)
            {
                var ogeler = liste.Cast<object?>().ToList();
                if (ogeler.Count == 0) { parcalar.Add(degil ? "1=1" : "1=0"); continue; }
                p.AddRange(ogeler);
                parcalar.Add(alan + (degil ? " NOT IN (" : " IN (") + string.Join(",", ogeler.Select(_ => "?")) + ")");
            }
            else
            {
                p.Add(deger);
                // SQL's != drops NULL rows; a "not equal" condition keeps them, as a reader expects.
                parcalar.Add(degil ? $"({alan} IS NULL OR {alan} <> ?)" : $"{alan} {op} ?");
            }
        }
        foreach (var h in hamlar) parcalar.Add("(" + h + ")");
        return string.Join(" AND ", parcalar);
    }
}

/// <summary>Save options.</summary>
public class KaydetSecenek
{
    internal bool Sessiz { get; init; }
    /// <summary>Saves without notifying the user.</summary>
    public static KaydetSecenek SessizSecenek { get; } = new() { Sessiz = true };
}

/// <summary>A rule violation shown to the user.</summary>
public class Hata(string mesaj) : Exception(mesaj);

/// <summary>Field-level validation errors.</summary>
public class DogrulamaHatasi(IReadOnlyDictionary<string, string> hatalar)
    : Hata(string.Join(" ", hatalar.Values))
{
    public IReadOnlyDictionary<string, string> Hatalar { get; } = hatalar;
}
