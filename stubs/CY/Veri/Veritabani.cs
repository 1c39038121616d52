// Stands in for the missing CY platform: SQL helpers on SQLite with positional ? parameters.
using System.Globalization;
using System.Text;
using Microsoft.Data.Sqlite;

namespace CY.Veri;

/// <summary>The type of app.Db.</summary>
public class Veritabani
{
    readonly SqliteConnection baglanti;
    int derinlik;

    internal Veritabani(string dosya)
    {
        baglanti = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = dosya, Pooling = false }.ToString());
        baglanti.Open();
    }

    SqliteCommand Komut(string sql, object?[] p)
    {
        var k = baglanti.CreateCommand();
        // The provider binds only named parameters, so each ? outside quoted text becomes $pN in order.
        var sb = new StringBuilder();
        char? tirnak = null;
        int n = 0;
        foreach (var c in sql)
        {
            if (tirnak != null) { if (c == tirnak) tirnak = null; sb.Append(c); }
            else if (c is '\'' or '"' or '`') { tirnak = c; sb.Append(c); }
            else if (c == '?') sb.Append("$p").Append(n++);
            else sb.Append(c);
        }
        k.CommandText = sb.ToString();
        for (var i = 0; i < n; i++) k.Parameters.AddWithValue("$p" + i, SqlDegeri(i < p.Length ? p[i] : null));
        return k;
    }

    internal static object SqlDegeri(object? d) => d switch
    {
        null => DBNull.Value,
        decimal m => (double)m,
        bool b => b ? 1L : 0L,
        int i => (long)i,
        DateTime t => t.ToString(t.TimeOfDay == TimeSpan.Zero ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
        string s => s,
        System.Collections.IEnumerable e => string.Join(",", e.Cast<object?>().Select(Cevir.Metin)),
        _ => d,
    };

    static object? Oku(SqliteDataReader r, int i) => r.IsDBNull(i) ? null : r.GetValue(i) switch
    {
        double d => Convert.ToDecimal(d),
        var v => v,
    };

    public List<Kayit> Satirlar(string sql, params object?[] p)
    {
        using var k = Komut(sql, p);
        using var r = k.ExecuteReader();
        var liste = new List<Kayit>();
        while (r.Read())
        {
            var s = new Kayit();
            for (var i = 0; i < r.FieldCount; i++) s[r.GetName(i)] = Oku(r, i);
            liste.Add(s);
        }
        return liste;
    }

    public Kayit? Satir(string sql, params object?[] p) => Satirlar(sql, p).FirstOrDefault();

    public object? Deger(string sql, params object?[] p)
    {
        using var k = Komut(sql, p);
        var v = k.ExecuteScalar();
        return v is null or DBNull ? null : v is double d ? Convert.ToDecimal(d) : v;
    }

    public long DegerTam(string sql, params object?[] p) => Cevir.Tam(Deger(sql, p));
    public string? DegerMetin(string sql, params object?[] p) => Deger(sql, p) is { } v ? Cevir.Metin(v) : null;
    public List<object?> Kolon(string sql, params object?[] p) => Satirlar(sql, p).Select(s => s.Values.FirstOrDefault()).ToList();
    public List<long> KolonTam(string sql, params object?[] p) => Kolon(sql, p).Select(Cevir.Tam).ToList();

    public int Sorgu(string sql, params object?[] p)
    {
        using var k = Komut(sql, p);
        return k.ExecuteNonQuery();
    }

    /// <summary>Runs the body in a transaction; nested calls become savepoints.</summary>
    public void Islem(Action govde)
    {
        var ad = "sp" + derinlik;
        Sorgu(derinlik == 0 ? "BEGIN" : "SAVEPOINT " + ad);
        derinlik++;
        try
        {
            govde();
            derinlik--;
            Sorgu(derinlik == 0 ? "COMMIT" : "RELEASE " + ad);
        }
        catch
        {
            derinlik--;
            Sorgu(derinlik == 0 ? "ROLLBACK" : "ROLLBACK TO " + ad);
            if (derinlik > 0) Sorgu("RELEASE " + ad);
            throw;
        }
    }

    /// <summary>Writes the given fields straight to the row, without the save hooks.</summary>
    public void Guncelle(string tablo, Kayit degerler, long id)
    {
        if (degerler.Count == 0) return;
        var p = degerler.Values.Append(id).ToArray();
        Sorgu($"UPDATE `{tablo}` SET {string.Join(", ", degerler.Keys.Select(a => $"`{a}` = ?"))} WHERE id = ?", p);
    }

    internal long Ekle(string tablo, Kayit degerler)
    {
        if (degerler.Count == 0) Sorgu($"INSERT INTO `{tablo}` DEFAULT VALUES");
        else Sorgu($"INSERT INTO `{tablo}` ({string.Join(", ", degerler.Keys.Select(a => $"`{a}`"))}) VALUES ({string.Join(", ", degerler.Keys.Select(_ => "?"))})",
            degerler.Values.ToArray());
        return DegerTam("SELECT last_insert_rowid()");
    }

    /// <summary>The dialect's "yyyy-MM" expression of a date column.</summary>
    public string AyIfadesi(string kolonSql) => $"substr({kolonSql}, 1, 7)";
}
