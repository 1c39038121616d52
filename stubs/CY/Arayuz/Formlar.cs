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
        // The role's write permission (roller in the schema) decides "Yeni", "Düzenle" and "Sil".
        if (app.Kimlik.Izin(varlik, "yaz")) icerik.Aksiyonlar.Add(Ui.Buton("Yeni", "ana", null, () => YeniKayit(varlik, null)));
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
        if (app.Kimlik.Izin(varlik, "yaz"))
            icerik.Aksiyonlar.AddRange([Ui.Buton("Düzenle", "ikincil", null, () => Duzenle(varlik, id)), Ui.Buton("Sil", "hayalet", null, () => Sil(varlik, id, app.GorunumAdi(varlik, k)))]);
        // Printing only reads the record: one button for each document the schema names for the table.
        foreach (var (kod, baslik) in t.Belgeler) icerik.Aksiyonlar.Add(Ui.Buton(baslik, "hayalet", "yazdir", () => Gezgin.Yazdir(varlik, id, kod)));
        return icerik;
    }, "");

    public void Duzenle(string varlik, long id) => Form(varlik, id, null);
    public long? YeniKayit(string varlik, object? varsayilanlar) => Form(varlik, null, varsayilanlar);

    // A Hata from the sector's delete hooks is shown by the platform's handler, and the record stays.
    void Sil(string varlik, long id, string ad)
    {
        if (!Sor(ad + " silinsin mi?", "Sil", "Sil", "Vazgeç")) return;
        app.Sil(varlik, id);
        app.Bildir("basari", ad + " silindi.");
        Liste(varlik, null);
    }

    // Every schema field, prefilled from the record, else the values passed, else the schema default.
    long? Form(string varlik, long? id, object? degerler)
    {
        var t = app.Sema.Tablo(varlik);
        var eski = id is long i ? app.Bul(varlik, i) : null;
        var verilen = Ozellikler(degerler).ToDictionary(p => p.Ad, p => p.Deger);
        var girdiler = t.Alanlar.Values.Select(a => (a, Girdi: Girdi(a, eski != null ? eski[a.Ad] : verilen.TryGetValue(a.Ad, out var v) ? v : a.Varsayilan))).ToList();
        var alanlar = Ui.Form([.. girdiler.Select(g => (g.Girdi.Eleman, g.a.Tur == "uzun_metin" ? AlanGenisligi.Tam : AlanGenisligi.Yari))]);
        var kalemler = t.KalemTablo == null ? null : id is long j ? app.Kalemler(varlik, j) : [];
        long? sonuc = null;
        if (!Diyalog(this, (eski == null ? "Yeni " : "") + t.Etiket, kalemler == null ? alanlar : Ui.Dikey(12, alanlar, KalemIzgarasi(t, kalemler)), "Kaydet", () =>
        {
            var k = new Kayit();
            // A new record leaves empty fields out, so the save fills their defaults.
            foreach (var (a, (_, oku)) in girdiler) if (oku() is { } deger) k[a.Ad] = deger; else if (eski != null) k[a.Ad] = null;
            sonuc = app.Kaydet(varlik, k, id, kalemler);
        })) return null;
        Yenile();
        return sonuc;
    }

    // The record's items in a plain grid (their fields less the link to the record); each opens in its own small form.
    UIElement KalemIzgarasi(Tablo t, List<Kayit> kalemler)
    {
        var kt = app.Sema.Tablo(t.KalemTablo!);
        var alanlar = kt.Alanlar.Values.Where(a => a.Ad != t.KalemBag).ToList();
        var g = new DataGrid { IsReadOnly = true, AutoGenerateColumns = false, HeadersVisibility = DataGridHeadersVisibility.Column, MinHeight = 60 };
        foreach (var a in alanlar) g.Columns.Add(new DataGridTextColumn { Header = a.Etiket, Binding = new Binding("[" + a.Ad + "]") });
        void Doldur() => g.ItemsSource = kalemler.Select(k => alanlar.ToDictionary(a => a.Ad, a => app.Goster(kt.Ad, a.Ad, k[a.Ad]))).ToList();
        void KalemAc(Kayit? kalem)
        {
            var girdiler = alanlar.Select(a => (a.Ad, Girdi: Girdi(a, kalem != null ? kalem[a.Ad] : a.Varsayilan))).ToList();
            if (!Diyalog(Window.GetWindow(g), kt.Etiket, Ui.Form([.. girdiler.Select(x => (x.Girdi.Eleman, AlanGenisligi.Yari))]), "Tamam", () =>
            {
                var degerler = girdiler.Select(x => (x.Ad, Deger: x.Girdi.Oku())).ToList();
                var k = kalem ?? new Kayit();
                foreach (var (ad, deger) in degerler) k[ad] = deger;
                if (kalem == null) kalemler.Add(k);
            })) return;
            Doldur();
        }
        g.MouseDoubleClick += (_, _) => { if (g.SelectedIndex >= 0) KalemAc(kalemler[g.SelectedIndex]); };
        Doldur();
        return Ui.Bolum(kt.Etiket, Ui.Dikey(6, g, Ui.Yatay(8, Ui.Buton("Kalem ekle", "ikincil", null, () => KalemAc(null)),
            Ui.Buton("Seçili kalemi sil", "hayalet", null, () => { if (g.SelectedIndex >= 0) { kalemler.RemoveAt(g.SelectedIndex); Doldur(); } }))));
    }

    (UIElement Eleman, Func<object?> Oku) Girdi(Alan a, object? v)
    {
        switch (a.Tur)
        {
            case "secim" or "baglanti":
                var ogeler = a.Tur == "secim" ? a.Secenekler!.Select(s => new SecimOgesi(s.Key, s.Value))
                    : a.Hedef == "sistem_kullanici" ? app.Kullanicilar(true).Select(u => new SecimOgesi(Cevir.Metin(u.Key), u.Value))
                    : app.EkranListesi(a.Hedef!, new Kosul()).Select(k => new SecimOgesi(Cevir.Metin(k.Id), app.GorunumAdi(a.Hedef!, k)));
                var secim = Ui.Secim(a.Etiket, ogeler, Cevir.Metin(v), "—");
                return (secim, () => a.Tur == "secim" ? secim.SeciliDeger : (object?)Cevir.TamVeyaNull(secim.SeciliDeger));
            case "tarih":
                var tarih = Ui.Tarih(a.Etiket, Cevir.Tarih(v));
                return (tarih, () => tarih.Deger?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            case "para" or "ondalik" or "tam":
                var sayi = Ui.Sayi(a.Etiket, v == null ? null : Cevir.Ondalik(v), a.Tur == "tam" ? 0 : 2);
                return (sayi, () => a.Tur == "tam" ? Cevir.TamVeyaNull(sayi.Deger) : (object?)sayi.Deger);
            case "tarih_saat":
                // Stored as "yyyy-MM-dd HH:mm:ss", the text the dashboard, the agenda and the hearings compare.
                var zaman = Ui.Metin(a.Etiket, Cevir.Metin(v), "gg.aa.yyyy ss:dd", a.Zorunlu);
                return (zaman, () => zaman.Deger.Trim().Length == 0 ? null : Cevir.Tarih(zaman.Deger)?.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)
                    ?? throw new Hata(a.Etiket + ": tarih ve saat okunamadı (örn. 15.12.2026 10:00)."));
            case "bayrak":
                var kutu = new CheckBox { Content = a.Etiket, IsChecked = Cevir.Tam(v) == 1, Margin = new Thickness(0, 20, 0, 0) };
                return (kutu, () => kutu.IsChecked == true ? 1 : 0);
            default:
                // Text, long text and multi-choice (comma-separated keys) are typed as text.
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
