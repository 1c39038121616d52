// Stands in for the missing CY platform: makes document writers and runs the registered documents (WPF-free).
using CY.Belge;
using CY.Veri;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Tables;
using PdfSharpCore.Drawing;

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
            // A column spans from its longest word to its longest text, measured in the 8.5 pt bold face
            // (wider than the plain one) plus the cell padding; an amount and its "₺" count as one word.
            // When the longest texts do not fit, every column keeps its longest word, so numbers, dates and
            // record numbers never wrap, and the text columns share the rest.
            var olcu = XGraphics.CreateMeasureContext(new XSize(g, g), XGraphicsUnit.Point, XPageDirection.Downwards);
            var yazi = new XFont(YaziTipi.Aile, 8.5, XFontStyle.Bold);
            double En(IEnumerable<string> parcalar) => parcalar.Max(p => olcu.MeasureString(p, yazi).Width) + 8;
            var hucreler = liste.Append(toplam ?? []).Append(basliklar).Where(s => s.Count == n).Select(s => s.Select(h => h.Replace("**", "")).ToList()).ToList();
            var uzun = Enumerable.Range(0, n).Select(i => En(hucreler.Select(s => s[i]))).ToArray();
            var kisa = Enumerable.Range(0, n).Select(i => En(hucreler.SelectMany(s => s[i].Replace(" ₺", "\u00a0₺").Split(' ')))).ToArray();
            var (su, sk) = (uzun.Sum(), kisa.Sum());
            // MigraDoc keeps a paragraph with a next paragraph only, so a section heading (Bolum) right before
            // the table moves into it as a heading row: heading rows stay with the first row and repeat on the next page.
            var bolum = e.Count > 0 && e.LastObject is Paragraph { Format.KeepWithNext: true } p ? p : null;
            if (bolum != null) e.RemoveObjectAt(e.Count - 1);
            var t = BelgeIcerigi.Tablo(e, [.. Enumerable.Range(0, n).Select(i => su <= g ? uzun[i] * g / su : sk >= g ? kisa[i] * g / sk
                : kisa[i] + (uzun[i] - kisa[i]) * (g - sk) / (su - sk))]);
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
            if (bolum != null) Satir([], r => { r.HeadingFormat = true; r.Cells[0].MergeRight = n - 1; r.Cells[0].Elements.Add(bolum.Clone()); });
            Satir(basliklar, r => { r.HeadingFormat = true; r.Format.Font.Bold = true; r.Shading.Color = BelgeIcerigi.Zemin; });
            liste.ForEach(s => Satir(s));
            if (toplam != null) Satir(toplam, r => r.Borders.Top.Width = 0.75);
        });
    }

    internal static string Uret(Uygulama app, string varlik, long id, string kod)
    {
        var kayit = app.Bul(varlik, id) ?? throw new Hata("Kayıt bulunamadı: " + varlik + " #" + id);
        var baslik = app.Sema.Baslik(kod);
        var ad = app.GorunumAdi(varlik, kayit);
        var b = Yazici(app, baslik, ad, null, Saat.Bugun);
        app.Davranis.Belgeler[kod](b, kayit, app);
        return DisaAktar.Yaz(app, b, baslik + " - " + Tr.Kisalt(ad, 60));
    }
}
