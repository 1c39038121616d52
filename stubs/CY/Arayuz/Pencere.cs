// Stands in for the missing CY platform: the plain main window (menu, dashboard, pages, reports, messages).
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CY.Veri;

namespace CY.Arayuz;

// One view at a time; each view is kept as the function that draws it, so Yenile and Duyur draw it again.
internal sealed partial class Pencere : Window, IPencere
{
    readonly Uygulama app;
    readonly ContentControl govde = new();
    readonly TextBlock durum = new() { Margin = new Thickness(12, 4, 12, 4), TextWrapping = TextWrapping.Wrap };
    Action? ciz;

    internal Pencere(Uygulama app)
    {
        this.app = app;
        Title = app.Sektor.Marka.Ad + " — " + app.Kimlik.KullaniciAdSoyad;
        Width = 1280;
        Height = 800;
        app.Bildirildi += (tur, metin) => { durum.Text = metin; durum.Foreground = new SolidColorBrush(Ui.Renk(tur)); };

        var menu = Ui.Dikey(4);
        menu.Margin = new Thickness(12);
        void Ekle(string metin, Action tikla) => menu.Children.Add(Ui.Baglanti(metin, tikla));
        void Grup(string metin)
        {
            var b = (FrameworkElement)Ui.UstBaslik(metin);
            b.Margin = new Thickness(0, 14, 0, 2);
            menu.Children.Add(b);
        }
        Ekle("Ana sayfa", Pano);
        Grup("Sayfalar");
        foreach (var kod in app.Davranis.Sayfalar.Keys) Ekle(Ad(kod), () => Sayfa(kod, null));
        Grup("Raporlar");
        foreach (var kod in app.Davranis.Raporlar.Keys) Ekle(Ad(kod), () => Rapor(kod));
        Grup("Kayıtlar");
        foreach (var t in app.Sema.Tablolar.Values) Ekle(t.Etiket, () => Liste(t.Ad, null));
        Grup("Diğer");
        Ekle("Örnek verileri yükle", DemoYukle);
        Ekle("Senaryolar", Senaryolar);
        Ekle("Testler", Testler);
        if (app.Kimlik.Yonetici) { Ekle("Kullanıcılar", Kullanicilar); Ekle("Ayarlar", Ayarlar); }

        var kok = new DockPanel();
        var alt = new Border { Child = durum, BorderBrush = Brushes.Gainsboro, BorderThickness = new Thickness(0, 1, 0, 0) };
        var sol = new ScrollViewer { Content = menu, Width = 230, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        DockPanel.SetDock(alt, Dock.Bottom);
        DockPanel.SetDock(sol, Dock.Left);
        kok.Children.Add(alt);
        kok.Children.Add(sol);
        kok.Children.Add(govde);
        Content = kok;
        Pano();
    }

    internal static void HataGoster(Exception h) => MessageBox.Show(h.Message, "Uyarı", MessageBoxButton.OK, MessageBoxImage.Warning);

    // A view that throws Hata is not opened: the current one stays and the reason is shown.
    void Goster(Func<object?> uret, string baslik)
    {
        object? o;
        try { o = uret(); }
        catch (Hata h) { HataGoster(h); return; }
        var s = o as SayfaIcerigi;
        var icerik = s?.Icerik ?? Eleman(o);
        var ust = new DockPanel { Margin = new Thickness(0, 0, 0, 12) };
        if (s is { Aksiyonlar.Count: > 0 })
        {
            var a = Ui.Yatay(8, [.. s.Aksiyonlar]);
            DockPanel.SetDock(a, Dock.Right);
            ust.Children.Add(a);
        }
        ust.Children.Add(Ui.Baslik(s?.Baslik ?? baslik, 1));
        var d = new DockPanel { Margin = new Thickness(20, 16, 20, 16) };
        DockPanel.SetDock(ust, Dock.Top);
        d.Children.Add(ust);
        // A record list scrolls itself; everything else scrolls as a whole.
        d.Children.Add(icerik is DataGrid ? icerik : new ScrollViewer { Content = icerik, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });
        govde.Content = d;
        ciz = () => Goster(uret, baslik);
    }

    static UIElement Eleman(object? o) => o as UIElement ?? (o as SayfaIcerigi)?.Icerik ?? Ui.Yazi(Cevir.Metin(o), sar: true);

    // Anonymous objects carry the values the code passes (filters, prefills, page parameters).
    static IEnumerable<(string Ad, object? Deger)> Ozellikler(object? o) =>
        o == null ? [] : o.GetType().GetProperties().Select(p => (p.Name, p.GetValue(o)));

    // Pages and reports are registered by code only; the schema gives their titles.
    string Ad(string kod) => app.Sema.Baslik(kod);

    void Pano() => Goster(() => new SayfaIcerigi(Ui.Dikey(12, [.. app.Davranis.Panolar.OrderBy(p => p.Sira).Select(p => Eleman(p.Uret(app)))]), "Ana sayfa"), "");

    void SayfaAc(Func<Uygulama, SayfaBaglami, object?> f, string kod, object? parametreler)
    {
        var b = new SayfaBaglami(Ozellikler(parametreler).ToDictionary(p => p.Ad, p => Cevir.Metin(p.Deger)), Yenile);
        Goster(() => f(app, b), Ad(kod));
    }

    public void Sayfa(string kod, object? parametreler) => SayfaAc(app.Davranis.Sayfalar[kod], kod, parametreler);
    public void Rapor(string kod) => SayfaAc(app.Davranis.Raporlar[kod], kod, null);
    public void Yenile() => ciz?.Invoke();
    public void Duyur(string varlik, long id) => Yenile();

    void DemoYukle()
    {
        // Sample data goes only into a database with no numbered (user-entered) records.
        if (app.Sema.Tablolar.Values.Any(t => t.NumaraAlani != null && app.Say(t.Ad, new Kosul()) > 0))
        {
            app.Bildir("uyari", "Örnek veriler yalnızca boş bir veritabanına yüklenir.");
            return;
        }
        foreach (var demo in app.Davranis.Demolar) demo(app);
        app.Bildir("basari", "Örnek veriler yüklendi.");
        Pano();
    }

    // "s:page" opens the page with the values; "v:table" opens the record (an id) or the filtered list.
    void Senaryolar() => Goster(() => new SayfaIcerigi(Ui.Dikey(6, [.. app.Sektor.EkranSenaryolari(app).Select(s => Ui.Baglanti(s.Kod, () =>
    {
        var hedef = s.Hedef[2..];
        if (s.Hedef.StartsWith("s:")) Sayfa(hedef, s.Parametreler);
        else if (s.Parametreler is long id) Ac(hedef, id);
        else Liste(hedef, s.Parametreler);
    }))]), "Senaryolar"), "");

    // The sector's own tests run on temporary databases (see Uygulama.TestleriCalistir); once, not on each redraw.
    void Testler()
    {
        var sonuclar = app.TestleriCalistir();
        Goster(() => new SayfaIcerigi(Ui.Tablo([new TabloSutunu("Test", sar: true), new TabloSutunu("Sonuç", sar: true)],
            sonuclar.Select(s => new object?[] { s.Ad, s.Hata ?? "geçti" })), "Testler"), "");
    }

    void Kullanicilar() => Goster(() =>
    {
        var icerik = new SayfaIcerigi(Ui.Tablo(["Ad soyad", "E-posta", "Rol"], app.Kullanicilar(true).Keys.Select(id => app.Kimlik.KullaniciSatiri(id)!)
            .Select(u => new object?[] { u.Metin("ad_soyad"), u.Metin("eposta"), u.Metin("rol") })), "Kullanıcılar");
        icerik.Aksiyonlar.Add(Ui.Buton("Yeni kullanıcı", "ana", null, () => { if (Baslat.KullaniciFormu(this, app, null)) Yenile(); }));
        return icerik;
    }, "");

    // Each stored setting as key and value, and one new key; the keys the program reads are listed in the README.
    void Ayarlar() => Goster(() =>
    {
        var ayarlar = app.Db.Satirlar("SELECT anahtar, deger FROM ayar ORDER BY anahtar").Select(s => (Anahtar: s.Metin("anahtar"), Girdi: Ui.Metin(s.Metin("anahtar"), s.Metin("deger")))).ToList();
        var (yeni, deger) = (Ui.Metin("Yeni ayar (anahtar)"), Ui.Metin("Değeri"));
        var icerik = new SayfaIcerigi(Ui.Form([.. ayarlar.Select(a => ((UIElement)a.Girdi, AlanGenisligi.Yari)), (yeni, AlanGenisligi.Yari), (deger, AlanGenisligi.Yari)]), "Ayarlar");
        icerik.Aksiyonlar.Add(Ui.Buton("Kaydet", "ana", null, () =>
        {
            foreach (var (anahtar, girdi) in ayarlar) app.AyarYaz(anahtar, girdi.Deger);
            if (yeni.Deger.Trim() is { Length: > 0 } a) app.AyarYaz(a, deger.Deger);
            app.Bildir("basari", "Ayarlar kaydedildi.");
            Yenile();
        }));
        return icerik;
    }, "");

    public bool Sor(string soru, string baslik, string evet, string hayir) =>
        MessageBox.Show(this, soru + "\n\n[Evet] " + evet + "    [Hayır] " + hayir, baslik, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;

    public void Baglanti(string url) => Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });

    public string? DosyaSec(string filtre)
    {
        var d = new Microsoft.Win32.OpenFileDialog { Filter = filtre };
        return d.ShowDialog(this) == true ? d.FileName : null;
    }

    public void DosyaAc(string yol) => Baglanti(yol);
}
