// Stands in for the missing CY platform: the plain record list, record detail and record form of the window.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using CY.Veri;

namespace CY.Arayuz;

internal sealed partial class Pencere
{
    // A list row: the record id, its row colour and the shown values by field name (bound as Degerler[alan]).
    sealed record Satir(long Id, string? Renk, Dictionary<string, string> Degerler);

    // The first fields of the schema make the columns; "__bos" in a filter means an empty value.
    public void Liste(string varlik, object? suzgec) => Goster(() =>
    {
        var t = app.Sema.Tablo(varlik);
        var kosul = new Kosul();
        foreach (var (ad, deger) in Ozellikler(suzgec)) kosul[ad] = deger is "__bos" ? null : deger;
        var alanlar = t.Alanlar.Values.Take(6).ToList();
        var renkler = app.Davranis.SatirRenkleri.GetValueOrDefault(varlik, []);
        var g = new DataGrid
        {
            IsReadOnly = true, AutoGenerateColumns = false, HeadersVisibility = DataGridHeadersVisibility.Column,
            ColumnWidth = new DataGridLength(1, DataGridLengthUnitType.Star),
            ItemsSource = app.EkranListesi(varlik, kosul).Select(k => new Satir(k.Id, renkler.Select(f => f(k, app)).FirstOrDefault(r => r != null),
                alanlar.ToDictionary(a => a.Ad, a => app.Goster(varlik, a.Ad, k[a.Ad])))).ToList(),
        };
        foreach (var a in alanlar) g.Columns.Add(new DataGridTextColumn { Header = a.Etiket, Binding = new Binding("Degerler[" + a.Ad + "]") });
        g.LoadingRow += (_, e) => e.Row.Background = ((Satir)e.Row.Item).Renk is { } r ? Ui.Acik(Ui.Renk(r)) : null;
        g.MouseDoubleClick += (_, _) => { if (g.SelectedItem is Satir s) Ac(varlik, s.Id); };
        var icerik = new SayfaIcerigi(g, t.Etiket + (suzgec != null ? " (süzülmüş)" : ""));
        icerik.Aksiyonlar.Add(Ui.Buton("Yeni", "ana", null, () => YeniKayit(varlik, null)));
        return icerik;
    }, "");

    // The fields by their schema labels, then the sector's detail panels (which may refuse with Hata).
    public void Ac(string varlik, long id) => Goster(() =>
    {
        var t = app.Sema.Tablo(varlik);
        var k = app.Bul(varlik, id) ?? throw new Hata(t.Etiket + " kaydı bulunamadı (#" + id + ").");
        var govde = Ui.Dikey(12, Ui.Kart(Ui.TanimListesi(t.Alanlar.Values.Select(a =>
            new KeyValuePair<string, object?>(a.Etiket, app.Goster(varlik, a.Ad, k[a.Ad]))), 2)));
        foreach (var f in app.Davranis.DetayEkleri.GetValueOrDefault(varlik, []))
            if (f(k, app) is { } ek) govde.Children.Add(Eleman(ek));
        var icerik = new SayfaIcerigi(govde, t.Etiket + ": " + app.GorunumAdi(varlik, k));
        icerik.Aksiyonlar.Add(Ui.Buton("Düzenle", "ikincil", null, () => Duzenle(varlik, id)));
        return icerik;
    }, "");

    public void Duzenle(string varlik, long id) => Form(varlik, id, null);
    public long? YeniKayit(string varlik, object? varsayilanlar) => Form(varlik, null, varsayilanlar);

    // Every schema field, prefilled from the record, else the values passed, else the schema default.
    long? Form(string varlik, long? id, object? degerler)
    {
        var t = app.Sema.Tablo(varlik);
        var eski = id is long i ? app.Bul(varlik, i) : null;
        var verilen = Ozellikler(degerler).ToDictionary(p => p.Ad, p => p.Deger);
        var girdiler = t.Alanlar.Values.Select(a => (a, Girdi(a, eski != null ? eski[a.Ad] : verilen.TryGetValue(a.Ad, out var v) ? v : a.Varsayilan))).ToList();
        long? sonuc = null;
        if (!Diyalog(this, (eski == null ? "Yeni " : "") + t.Etiket, Ui.Form([.. girdiler.Select(g => (g.Item2.Eleman, g.a.Tur == "uzun_metin" ? 12 : 6))]), "Kaydet", () =>
        {
            var k = new Kayit();
            // A new record leaves empty fields out, so the save fills their defaults.
            foreach (var (a, (_, oku)) in girdiler) if (oku() is { } deger) k[a.Ad] = deger; else if (eski != null) k[a.Ad] = null;
            sonuc = app.Kaydet(varlik, k, id);
        })) return null;
        Yenile();
        return sonuc;
    }

    (UIElement Eleman, Func<object?> Oku) Girdi(Alan a, object? v)
    {
        switch (a.Tur)
        {
            case "secim" or "baglanti":
                var ogeler = a.Tur == "secim" ? a.Secenekler!.Select(s => new SecimOgesi(s.Key, s.Value))
                    : a.Hedef == "sistem_kullanici" ? app.Kullanicilar(true).Select(u => new SecimOgesi(Cevir.Metin(u.Key), u.Value))
                    : app.Listele(a.Hedef!, new Kosul()).Select(k => new SecimOgesi(Cevir.Metin(k.Id), app.GorunumAdi(a.Hedef!, k)));
                var secim = Ui.Secim(a.Etiket, ogeler, Cevir.Metin(v), "—");
                return (secim, () => a.Tur == "secim" ? secim.SeciliDeger : (object?)Cevir.TamVeyaNull(secim.SeciliDeger));
            case "tarih":
                var tarih = Ui.Tarih(a.Etiket, Cevir.Tarih(v));
                return (tarih, () => tarih.Deger?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            case "para" or "ondalik" or "tam":
                var sayi = Ui.Sayi(a.Etiket, v == null ? null : Cevir.Ondalik(v), a.Tur == "tam" ? 0 : 2);
                return (sayi, () => a.Tur == "tam" ? Cevir.TamVeyaNull(sayi.Deger) : (object?)sayi.Deger);
            case "bayrak":
                var kutu = new CheckBox { Content = a.Etiket, IsChecked = Cevir.Tam(v) == 1, Margin = new Thickness(0, 20, 0, 0) };
                return (kutu, () => kutu.IsChecked == true ? 1 : 0);
            default:
                // Text, long text, date-time and multi-choice (comma-separated keys) are typed as text.
                var metin = a.Tur == "uzun_metin" ? Ui.UzunMetin(a.Etiket, Cevir.Metin(v)) : Ui.Metin(a.Etiket, Cevir.Metin(v), zorunlu: a.Zorunlu);
                return (metin, () => metin.Deger.Length > 0 ? metin.Deger : null);
        }
    }

    // A modal window with the content, an OK and a cancel button; kabul throwing Hata keeps it open and shows why.
    internal static bool Diyalog(Window? sahip, string baslik, UIElement icerik, string tamam, Action kabul)
    {
        var w = new Window
        {
            Title = baslik, Owner = sahip, Width = 640, MaxHeight = 760, SizeToContent = SizeToContent.Height,
            WindowStartupLocation = sahip == null ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner,
        };
        var evet = Ui.Buton(tamam, "ana", null, () =>
        {
            try { kabul(); w.DialogResult = true; }
            catch (Hata h) { HataGoster(h); }
        });
        evet.IsDefault = true;
        var vazgec = Ui.Buton("Vazgeç", "hayalet", null, () => { });
        vazgec.IsCancel = true;
        var alt = Ui.Yatay(8, evet, vazgec);
        alt.HorizontalAlignment = HorizontalAlignment.Right;
        alt.Margin = new Thickness(0, 12, 0, 0);
        var d = new DockPanel { Margin = new Thickness(16) };
        DockPanel.SetDock(alt, Dock.Bottom);
        d.Children.Add(alt);
        d.Children.Add(new ScrollViewer { Content = icerik, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });
        w.Content = d;
        return w.ShowDialog() == true;
    }
}
