// Stands in for the missing CY platform: makes document writers and runs the registered documents (WPF-free).
using CY.Belge;
using CY.Veri;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Tables;

namespace CY.Arayuz;

public static class BelgeServisi
{
    public static BelgeYazici Yazici(Uygulama app, string baslik, string? altBaslik, string? ek, DateTime tarih, bool yatay = false) =>
        new(app, baslik, altBaslik, ek, tarih, yatay);

    public static void TabloYaz(BelgeIcerigi b, string[] basliklar, IEnumerable<IReadOnlyList<string>> satirlar, int[] sagSutunlar, IReadOnlyList<string>? toplam = null)
    {
        var liste = satirlar.ToList();
        var n = basliklar.Length;
        b.Bloklar.Add((e, g) =>
        {
            // Each column's natural width follows its longest text (about 5 pt a character at 8.5 pt).
            // Columns that fit their even share keep it, so numbers and dates do not wrap; the
            // long text columns share what is left.
            var dogal = Enumerable.Range(0, n).Select(i => liste.Append(toplam ?? []).Append(basliklar)
                .Where(s => s.Count == n).Max(s => s[i].Replace("**", "").Length) * 5.0 + 8).ToArray();
            var kisa = dogal.Where(d => d <= g / n).Sum();
            var uzun = dogal.Sum() - kisa;
            var t = BelgeIcerigi.Tablo(e, [.. dogal.Select(d => uzun == 0 ? d * g / kisa : d <= g / n ? d : d * (g - kisa) / uzun)]);
            t.Borders.Bottom.Width = 0.5;
            t.Borders.Bottom.Color = BelgeIcerigi.Cizgi;
            void Satir(IReadOnlyList<string> hucreler, Action<Row>? bicim = null)
            {
                var r = t.AddRow();
                r.TopPadding = r.BottomPadding = 1.5;
                bicim?.Invoke(r);
                for (int i = 0; i < hucreler.Count && i < n; i++)
                {
                    BelgeIcerigi.Hucre(r.Cells[i], hucreler[i], sagSutunlar.Contains(i) ? ParagraphAlignment.Right : ParagraphAlignment.Left).Format.Font.Size = 8.5;
                }
                // A short row (a "no records" message) spans the remaining columns.
                if (hucreler.Count > 0 && hucreler.Count < n) r.Cells[hucreler.Count - 1].MergeRight = n - hucreler.Count;
            }
            Satir(basliklar, r => { r.HeadingFormat = true; r.Format.Font.Bold = true; r.Shading.Color = BelgeIcerigi.Zemin; });
            liste.ForEach(s => Satir(s));
            if (toplam != null) Satir(toplam, r => r.Borders.Top.Width = 0.75);
        });
    }

    internal static string Uret(Uygulama app, string varlik, long id, string kod)
    {
        var kayit = app.Bul(varlik, id) ?? throw new Hata("Kayıt bulunamadı: " + varlik + " #" + id);
        // Documents are registered by code only, so the code spelled as words is the title.
        var baslik = char.ToUpper(kod[0], Tr.Kultur) + kod[1..].Replace('-', ' ');
        var ad = app.GorunumAdi(varlik, kayit);
        var b = Yazici(app, baslik, ad, null, Saat.Bugun);
        app.Davranis.Belgeler[kod](b, kayit, app);
        return DisaAktar.Yaz(app, b, baslik + " - " + Tr.Kisalt(ad, 60));
    }
}
