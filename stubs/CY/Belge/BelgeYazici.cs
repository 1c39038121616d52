// Stands in for the missing CY platform: a document being written, its page frame and its PDF output.
using System.IO;
using CY.Veri;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.Rendering;
using PdfSharpCore.Fonts;

namespace CY.Belge;

public class BelgeYazici : BelgeIcerigi
{
    private readonly string baslik;
    private readonly string[] altSatirlar, ustSatirlar, dipSatirlar;
    private readonly DateTime tarih;
    private readonly bool yatay;

    // PdfSharpCore must be given its fonts; it refuses a resolver change after first use, hence once.
    static BelgeYazici() => GlobalFontSettings.FontResolver = new YaziTipi();

    internal BelgeYazici(Uygulama app, string baslik, string? altBaslik, string? ek, DateTime tarih, bool yatay)
    {
        string A(string k) => (app.Ayar(k, "") ?? "").Trim();
        this.baslik = baslik;
        this.tarih = tarih;
        this.yatay = yatay;
        altSatirlar = Dolu(altBaslik, ek);
        ustSatirlar = Dolu(A("firma_adi"), A("firma_adres"));
        var vergi = (A("firma_vergi_dairesi") + " V.D. " + A("firma_vergi_no")).Trim();
        dipSatirlar = Dolu(string.Join(" · ", Dolu(A("firma_adi"), vergi == "V.D." ? "" : vergi, A("firma_iban") is { Length: > 0 } i ? "IBAN " + i : "")), A("belge_alt_notu"));
    }

    private static string[] Dolu(params string?[] s) => [.. s.Where(x => !string.IsNullOrWhiteSpace(x)).Select(x => x!)];

    internal void Kaydet(string yol)
    {
        var d = new Document();
        d.Info.Title = baslik;
        d.Styles[StyleNames.Normal].Font.Name = YaziTipi.Aile;
        var s = d.AddSection();
        var ps = s.PageSetup;
        ps.PageFormat = PageFormat.A4;
        ps.Orientation = yatay ? Orientation.Landscape : Orientation.Portrait;
        ps.LeftMargin = ps.RightMargin = Unit.FromCentimeter(1.8);
        ps.TopMargin = Unit.FromCentimeter(2.6);
        ps.BottomMargin = Unit.FromCentimeter(2.2);
        ps.HeaderDistance = ps.FooterDistance = Unit.FromCentimeter(1);
        var genislik = (yatay ? 841.9 : 595.3) - 2 * Unit.FromCentimeter(1.8).Point;

        var ust = Tablo(s.Headers.Primary.Elements, [genislik * 0.75, genislik * 0.25]);
        var ur = ust.AddRow();
        ur.Borders.Bottom.Width = 0.5;
        ur.Borders.Bottom.Color = Cizgi;
        for (int i = 0; i < ustSatirlar.Length; i++) Yazi(ur.Cells[0].Elements, ustSatirlar[i], i == 0 ? 10 : 8, i == 0).Format.Font.Color = i == 0 ? Colors.Black : Gri;
        Hucre(ur.Cells[1], tarih.ToString("dd.MM.yyyy"), ParagraphAlignment.Right).Format.Font.Size = 9;

        // One paragraph with line breaks: separate footer paragraphs were drawn over each other.
        var dip = s.Footers.Primary.AddParagraph();
        dip.Format.Alignment = ParagraphAlignment.Center;
        dip.Format.Font.Size = 7.5;
        dip.Format.Font.Color = Gri;
        foreach (var satir in dipSatirlar)
        {
            dip.AddText(satir);
            dip.AddLineBreak();
        }
        dip.AddText("Sayfa ");
        dip.AddPageField();
        dip.AddText(" / ");
        dip.AddNumPagesField();

        Yazi(s.Elements, baslik, 16, true).Format.SpaceAfter = 2;
        foreach (var a in altSatirlar) Yazi(s.Elements, a, 10).Format.Font.Color = Gri;
        Yazi(s.Elements, "").Format.SpaceAfter = 4;
        Yaz(s.Elements, genislik);

        var r = new PdfDocumentRenderer(true) { Document = d };
        r.RenderDocument();
        r.PdfDocument.Save(yol);
    }
}

// Maps the one family the documents use to a TTF with Turkish glyphs from the usual system font
// folders (DejaVu or Liberation on Linux, Arial on Windows).
internal sealed class YaziTipi : IFontResolver
{
    internal const string Aile = "Belge";
    private static readonly (string Normal, string Kalin)[] Adaylar =
        [("DejaVuSans.ttf", "DejaVuSans-Bold.ttf"), ("LiberationSans-Regular.ttf", "LiberationSans-Bold.ttf"), ("arial.ttf", "arialbd.ttf")];
    private static readonly Lazy<(string Normal, string Kalin)> Dosyalar = new(Bul);

    public string DefaultFontName => Aile;

    public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic) => new(isBold ? "K" : "N");

    public byte[] GetFont(string faceName) => File.ReadAllBytes(faceName == "K" ? Dosyalar.Value.Kalin : Dosyalar.Value.Normal);

    private static (string, string) Bul()
    {
        var ev = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        string[] klasorler = [Environment.GetFolderPath(Environment.SpecialFolder.Fonts), "/usr/share/fonts", "/usr/local/share/fonts",
            Path.Combine(ev, ".fonts"), Path.Combine(ev, ".local", "share", "fonts")];
        var dosyalar = klasorler.Where(k => k.Length > 0 && Directory.Exists(k))
            .SelectMany(k => Directory.EnumerateFiles(k, "*.ttf", SearchOption.AllDirectories))
            .GroupBy(f => Path.GetFileName(f), StringComparer.OrdinalIgnoreCase).ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);
        foreach (var (n, k) in Adaylar)
        {
            if (dosyalar.TryGetValue(n, out var normal)) return (normal, dosyalar.GetValueOrDefault(k, normal));
        }
        throw new Hata("PDF için yazı tipi bulunamadı (DejaVu Sans, Liberation Sans ya da Arial kurulu olmalı).");
    }
}
