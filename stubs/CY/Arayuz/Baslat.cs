// Stands in for the missing CY platform: the program entry that opens the database, signs in and shows the window.
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CY.Veri;

namespace CY.Arayuz;

public static class Baslat
{
    public static int Calistir(ArayuzSektoru sektor, string[] args)
    {
        var dosya = args.Length > 0 ? args[0] : Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            sektor.Marka.AsciiAd, sektor.Marka.AsciiAd.ToLowerInvariant() + ".db");
        var app = Uygulama.Ac(dosya, sektor);
        // The dialogs before the main window must not end the program when they close.
        var wpf = new Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };
        Kaynaklar(wpf.Resources);
        // The sector throws Hata from button handlers too; the platform shows it and carries on.
        wpf.DispatcherUnhandledException += (_, e) => { if (e.Exception is Hata h) { Pencere.HataGoster(h); e.Handled = true; } };
        if (!GirisYap(app)) return 1;
        var pencere = new Pencere(app);
        Gezgin.Pencere = pencere;
        // The sign-in dialog, made first, would otherwise stay the main window.
        wpf.MainWindow = pencere;
        wpf.ShutdownMode = ShutdownMode.OnMainWindowClose;
        return wpf.Run(pencere);
    }

    // The resources the sector's screens look up by name.
    static void Kaynaklar(ResourceDictionary r)
    {
        var kart = new Style(typeof(Border));
        kart.Setters.Add(new Setter(Border.BackgroundProperty, Brushes.White));
        kart.Setters.Add(new Setter(Border.BorderBrushProperty, Brushes.Gainsboro));
        kart.Setters.Add(new Setter(Border.BorderThicknessProperty, new Thickness(1)));
        kart.Setters.Add(new Setter(Border.CornerRadiusProperty, new CornerRadius(6)));
        r["FlatCard"] = kart;
        r["DangerBrush"] = new SolidColorBrush(Ui.Renk("hata"));
        r["WarnBrush"] = new SolidColorBrush(Ui.Renk("uyari"));
        r["TextBrush"] = new SolidColorBrush(Color.FromRgb(0x22, 0x22, 0x22));
        r["MonoFont"] = new FontFamily("Consolas");
    }

    // A plain list of the users; a new database first gets its administrator.
    static bool GirisYap(Uygulama app)
    {
        if (app.Kullanicilar(false).Count == 0 && !KullaniciFormu(null, app, "yonetici")) return false;
        var liste = new ListBox { MinHeight = 160 };
        foreach (var (id, adSoyad) in app.Kullanicilar(false)) liste.Items.Add(new SecimOgesi(Cevir.Metin(id), adSoyad));
        liste.SelectedIndex = 0;
        return Pencere.Diyalog(null, app.Sektor.Marka.Ad + " — Giriş", Ui.Dikey(10, Ui.Yazi(app.Sektor.GirisBasligi, sar: true), liste), "Giriş",
            () => app.Kimlik.Kullanici = app.Kimlik.KullaniciSatiri(Cevir.Tam(((SecimOgesi)liste.SelectedItem).Deger)));
    }

    // A new user with a role from the schema's roller; the first administrator's form asks for the office's name instead.
    internal static bool KullaniciFormu(Window? sahip, Uygulama app, string? rol)
    {
        var ad = Ui.Metin("Ad soyad", zorunlu: true);
        var eposta = Ui.Metin("E-posta");
        var sifre = new PasswordBox();
        var sifreAlani = new StackPanel();
        Ui.Etiketle(sifreAlani, "Şifre", sifre);
        var rolSec = Ui.Secim("Rol", app.Sema.Roller.Keys.Select(r => new SecimOgesi(r, r)), null, "—");
        var firma = Ui.Metin(app.Sektor.FirmaEtiketi);
        UIElement[] alanlar = rol == null ? [ad, eposta, sifreAlani, rolSec]
            : [Ui.Ipucu("Yeni veritabanı: önce büronun yöneticisini oluşturun."), ad, eposta, sifreAlani, firma, Ui.Ipucu(app.Sektor.FirmaOrnegi)];
        return Pencere.Diyalog(sahip, rol == null ? "Yeni kullanıcı" : "İlk yönetici", Ui.Dikey(10, alanlar), "Oluştur", () =>
        {
            var r = rol ?? rolSec.SeciliDeger;
            if (ad.Deger.Trim().Length == 0 || r == null) throw new Hata(r == null ? "Rol seçilmelidir." : "Ad soyad girilmelidir.");
            app.KullaniciOlustur(ad.Deger.Trim(), eposta.Deger.Trim(), sifre.Password, r);
            if (rol != null && firma.Deger.Trim() is { Length: > 0 } f) app.AyarYaz("firma_adi", f);
        });
    }
}
