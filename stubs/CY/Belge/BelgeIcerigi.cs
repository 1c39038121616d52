// Stands in for the missing CY platform: document content, kept as blocks that render through MigraDocCore.
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Tables;

namespace CY.Belge;

public enum Hiza { Sol, IkiYana }

public record KutuIcerigi(string Baslik, params string[] Satirlar);

public record Imza(string Baslik, string? Ad = null);

public class BelgeIcerigi
{
    internal static readonly Color Gri = new(110, 110, 110), Cizgi = new(190, 190, 190), Zemin = new(242, 242, 242);

    // Each block writes itself into MigraDoc elements of a given width (pt), so boxes and columns
    // render their nested content with the same blocks. Arguments are read when the call is made:
    // lazy row projections (HkpBelgeler counts rows inside one) run exactly once.
    internal readonly List<Action<DocumentElements, double>> Bloklar = [];

    internal void Yaz(DocumentElements e, double genislik) => Bloklar.ForEach(b => b(e, genislik));

    public void Bolum(string baslik) => Bloklar.Add((e, _) =>
    {
        var p = Yazi(e, baslik, 11, true);
        p.Format.SpaceBefore = 10;
        p.Format.SpaceAfter = 4;
        // Also marks the heading that BelgeServisi.TabloYaz takes into the table after it.
        p.Format.KeepWithNext = true;
        p.Format.Borders.Bottom.Width = 0.5;
        p.Format.Borders.Bottom.Color = Cizgi;
    });

    public void Paragraf(string metin, Hiza hiza = Hiza.Sol) => Bloklar.Add((e, _) =>
        Yazi(e, metin).Format.Alignment = hiza == Hiza.IkiYana ? ParagraphAlignment.Justify : ParagraphAlignment.Left);

    public void Not(string metin) => Bloklar.Add((e, _) =>
    {
        var p = Yazi(e, metin, 8);
        p.Format.Font.Color = Gri;
        p.Format.SpaceBefore = 4;
    });

    public void Toplamlar(params IEnumerable<(string Etiket, string Deger)> satirlar)
    {
        var liste = satirlar.ToList();
        Bloklar.Add((e, g) =>
        {
            var t = Tablo(e, [g * 0.5, g * 0.2]);
            t.Rows.Alignment = RowAlignment.Right;
            for (int i = 0; i < liste.Count; i++)
            {
                var r = t.AddRow();
                Hucre(r.Cells[0], liste[i].Etiket, ParagraphAlignment.Right);
                Hucre(r.Cells[1], liste[i].Deger, ParagraphAlignment.Right);
                // The last line is the result (net, total), so it is set apart.
                if (i == liste.Count - 1) { r.Format.Font.Bold = true; r.Borders.Top.Width = 0.75; }
            }
        });
    }

    // Generic so that both (string, string) and (string, string?) rows fit without nullability warnings.
    public void TanimTablosu<T>(IEnumerable<(string Etiket, T Deger)> satirlar, int sutun) where T : class?
    {
        var liste = satirlar.ToList();
        Bloklar.Add((e, g) =>
        {
            var t = Tablo(e, [.. Enumerable.Range(0, sutun).SelectMany(_ => new[] { g / sutun * 0.38, g / sutun * 0.62 })]);
            for (int i = 0; i < liste.Count; i += sutun)
            {
                var r = t.AddRow();
                for (int j = 0; j < sutun && i + j < liste.Count; j++)
                {
                    Hucre(r.Cells[2 * j], liste[i + j].Etiket).Format.Font.Color = Gri;
                    Hucre(r.Cells[2 * j + 1], liste[i + j].Deger?.ToString() ?? "");
                }
            }
        });
    }

    public void Kutu(string baslik, string metin, string? altMetin = null) => Kutu(baslik, k =>
    {
        k.Paragraf(metin);
        if (altMetin != null) k.Not(altMetin);
    });

    public void Kutu(string baslik, IEnumerable<string> satirlar) => Kutular(new KutuIcerigi(baslik, [.. satirlar]));

    public void Kutu(string baslik, Action<BelgeIcerigi> icerik) => Yan([(baslik, Ic(icerik))], true);

    public void Kutular(params KutuIcerigi[] kutular) =>
        Yan([.. kutular.Select(k => ((string?)k.Baslik, Ic(i => Array.ForEach(k.Satirlar, s => i.Paragraf(s)))))], true);

    public void IkiSutun(Action<BelgeIcerigi> sol, Action<BelgeIcerigi> sag) => Yan([(null, Ic(sol)), (null, Ic(sag))], false);

    public void Imzalar(params Imza[] imzalar) => Bloklar.Add((e, g) =>
    {
        var t = Tablo(e, [.. imzalar.Select(_ => g / imzalar.Length)]);
        var r = t.AddRow();
        for (int i = 0; i < imzalar.Length; i++)
        {
            var c = r.Cells[i];
            c.Format.Alignment = ParagraphAlignment.Center;
            Yazi(c.Elements, imzalar[i].Baslik, 9.5, true).Format.SpaceBefore = 18;
            Yazi(c.Elements, imzalar[i].Ad ?? "");
            Yazi(c.Elements, "______________________________").Format.SpaceBefore = 28;
        }
    });

    private static BelgeIcerigi Ic(Action<BelgeIcerigi> icerik)
    {
        var i = new BelgeIcerigi();
        icerik(i);
        return i;
    }

    // Side-by-side parts (boxes or plain columns) in one table row, with a gap column between them.
    private void Yan(List<(string? Baslik, BelgeIcerigi Ic)> parcalar, bool cerceve) => Bloklar.Add((e, g) =>
    {
        const double ara = 10, dolgu = 6;
        var w = (g - ara * (parcalar.Count - 1)) / parcalar.Count;
        var t = Tablo(e, [.. Enumerable.Range(0, 2 * parcalar.Count - 1).Select(i => i % 2 == 0 ? w : ara)]);
        t.Format.SpaceBefore = 4;
        var r = t.AddRow();
        for (int i = 0; i < parcalar.Count; i++)
        {
            var c = r.Cells[2 * i];
            if (cerceve)
            {
                c.Borders.Width = 0.75;
                c.Borders.Color = Cizgi;
                c.Shading.Color = Zemin;
                t.Columns[2 * i].LeftPadding = t.Columns[2 * i].RightPadding = dolgu;
                r.TopPadding = r.BottomPadding = dolgu / 2;
            }
            if (parcalar[i].Baslik is { } b) Yazi(c.Elements, b, 10, true).Format.SpaceAfter = 3;
            parcalar[i].Ic.Yaz(c.Elements, w - (cerceve ? 2 * dolgu : 0));
        }
        Yazi(e, "").Format.SpaceAfter = 2;
    });

    internal static Table Tablo(DocumentElements e, double[] genislikler)
    {
        var t = e.AddTable();
        t.Format.SpaceBefore = 2;
        t.Format.SpaceAfter = 2;
        foreach (var w in genislikler) t.AddColumn(Unit.FromPoint(w));
        return t;
    }

    internal static Paragraph Hucre(Cell c, string metin, ParagraphAlignment hiza = ParagraphAlignment.Left)
    {
        var p = Yazi(c.Elements, metin);
        p.Format.Alignment = hiza;
        p.Format.SpaceAfter = 0;
        return p;
    }

    // "**...**" marks bold runs; the pieces between the markers alternate plain and bold.
    internal static Paragraph Yazi(DocumentElements e, string metin, double boyut = 9.5, bool kalin = false)
    {
        var p = e.AddParagraph();
        p.Format.Font.Size = boyut;
        p.Format.Font.Bold = kalin;
        p.Format.SpaceAfter = 3;
        var parcalar = metin.Split("**");
        for (int i = 0; i < parcalar.Length; i++)
        {
            if (parcalar[i].Length == 0) continue;
            if (i % 2 == 1) p.AddFormattedText(parcalar[i], TextFormat.Bold);
            else p.AddText(parcalar[i]);
        }
        return p;
    }
}
