// Stands in for the missing CY platform: plain WPF element factories for the sector's screens.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using CY.Veri;

namespace CY.Arayuz;

public static class Ui
{
    // --- Text ---

    public static TextBlock Yazi(string metin, bool soluk = false, double boyut = 13, bool kalin = false, bool sar = false)
        => new()
        {
            Text = metin, FontSize = boyut, Opacity = soluk ? 0.65 : 1,
            FontWeight = kalin ? FontWeights.SemiBold : FontWeights.Normal,
            TextWrapping = sar ? TextWrapping.Wrap : TextWrapping.NoWrap,
        };

    public static TextBlock Ipucu(string metin) => Yazi(metin, soluk: true, boyut: 12);

    public static UIElement Baslik(string metin, int seviye) => Yazi(metin, false, seviye <= 1 ? 20 : seviye == 2 ? 17 : 15, true, true);

    public static UIElement UstBaslik(string metin) => Yazi(metin, true, 12, true);

    public static UIElement Uyari(string metin, string tur)
    {
        var r = Renk(tur);
        return new Border
        {
            Child = Yazi(metin, sar: true), Padding = new Thickness(12, 8, 12, 8),
            Background = Acik(r), BorderBrush = new SolidColorBrush(r), BorderThickness = new Thickness(4, 0, 0, 0),
        };
    }

    // The icon names have no glyphs in the stand-in; the text carries the meaning.
    public static UIElement Bos(string mesaj, string ikon, UIElement? aksiyon = null)
    {
        var p = Dikey(10, Yazi(mesaj, true, 14, false, true), aksiyon!);
        p.HorizontalAlignment = HorizontalAlignment.Center;
        p.Margin = new Thickness(0, 24, 0, 24);
        return p;
    }

    // --- Buttons and links ---

    public static Button Buton(string metin, string stil, string? ikon, Action tikla, string? ipucu = null)
    {
        var b = new Button
        {
            Content = metin, ToolTip = ipucu, Padding = new Thickness(12, 5, 12, 5),
            FontWeight = stil == "ana" ? FontWeights.SemiBold : FontWeights.Normal,
        };
        b.Click += (_, _) => tikla();
        return b;
    }

    public static UIElement SimgeButon(string ikon, string ipucu, Action tikla) => Buton(ipucu, "hayalet", ikon, tikla, ipucu);

    public static UIElement Baglanti(string metin, Action tikla)
    {
        var h = new Hyperlink(new Run(metin));
        h.Click += (_, _) => tikla();
        return new TextBlock(h);
    }

    // --- Badges and stat tiles ---

    // dolu: a solid badge for what needs the user's own action.
    public static FrameworkElement Rozet(string metin, string renk, bool dolu = false)
    {
        var r = Renk(renk);
        var t = Yazi(metin, boyut: 11.5, kalin: true);
        t.Foreground = dolu ? Brushes.White : new SolidColorBrush(r);
        return new Border
        {
            Child = t, CornerRadius = new CornerRadius(8), Padding = new Thickness(7, 1, 7, 2),
            Background = dolu ? new SolidColorBrush(r) : Acik(r), HorizontalAlignment = HorizontalAlignment.Left,
        };
    }

    public static UIElement Istatistik(string etiket, string deger, string ikon, string renk, string? alt = null, Action? tikla = null)
    {
        var d = Yazi(deger, boyut: 20, kalin: true);
        d.Foreground = new SolidColorBrush(Renk(renk));
        var kutu = Kutu(Dikey(2, Yazi(etiket, true, 12), d, alt == null ? null! : Yazi(alt, true, 11.5, false, true)));
        if (tikla != null) { kutu.Cursor = Cursors.Hand; kutu.MouseLeftButtonUp += (_, _) => tikla(); }
        return kutu;
    }

    // --- Layout ---

    public static UIElement Kart(UIElement icerik, string? baslik = null, UIElement? sag = null)
    {
        if (baslik == null && sag == null) return Kutu(icerik);
        var ust = new DockPanel { LastChildFill = true };
        if (sag != null) { DockPanel.SetDock(sag, Dock.Right); ust.Children.Add(sag); }
        ust.Children.Add(Yazi(baslik ?? "", boyut: 15, kalin: true));
        return Kutu(Dikey(12, ust, icerik));
    }

    public static UIElement Bolum(string baslik, UIElement icerik) => Dikey(8, UstBaslik(baslik), icerik);

    public static StackPanel Dikey(double bosluk, params UIElement[] ogeler) => Yigin(Orientation.Vertical, bosluk, ogeler);

    public static StackPanel Yatay(double bosluk, params UIElement[] ogeler) => Yigin(Orientation.Horizontal, bosluk, ogeler);

    public static UIElement Izgara(UIElement[] ogeler, int sutun = 2, double bosluk = 10, double minGenislik = 0)
    {
        var g = new Grid();
        for (var i = 0; i < sutun; i++) g.ColumnDefinitions.Add(new ColumnDefinition { MinWidth = minGenislik });
        var n = 0;
        foreach (var o in ogeler.Where(o => o != null))
        {
            if (n % sutun == 0) g.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            Yerlestir(g, o, n / sutun, n % sutun);
            if (o is FrameworkElement fe) fe.Margin = new Thickness(0, 0, bosluk, bosluk);
            n++;
        }
        return g;
    }

    // Fields flow left to right over 12 columns and wrap when a row is full.
    public static UIElement Form(params (UIElement Alan, AlanGenisligi Genislik)[] alanlar)
    {
        var g = new Grid();
        for (var i = 0; i < 12; i++) g.ColumnDefinitions.Add(new ColumnDefinition());
        int satir = -1, sutun = 12;
        foreach (var (alan, alanGenisligi) in alanlar)
        {
            var genislik = (int)alanGenisligi;
            if (sutun + genislik > 12) { g.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); satir++; sutun = 0; }
            Yerlestir(g, alan, satir, sutun);
            Grid.SetColumnSpan(alan, genislik);
            if (alan is FrameworkElement fe) fe.Margin = new Thickness(0, 0, 10, 10);
            sutun += genislik;
        }
        return g;
    }

    // --- Tables, definition lists, charts ---

    // sirala, anahtar and sayfala are accepted for the platform's signature; the plain table does not use them.
    public static UIElement Tablo(IEnumerable<TabloSutunu> sutunlar, IEnumerable<IEnumerable<object?>> satirlar,
        IEnumerable<object?>? toplam = null, Action<int>? satirTikla = null, string? bosMesaj = null,
        bool sirala = false, object? anahtar = null, bool sayfala = false)
    {
        var s = sutunlar.ToList();
        var g = new Grid();
        foreach (var c in s)
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = Uzunluk(c.Genislik), MinWidth = c.MinGenislik });
        void Satir(IEnumerable<object?> hucreler, bool kalin, Action? tikla)
        {
            var r = g.RowDefinitions.Count;
            g.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var i = 0;
            foreach (var h in hucreler.Take(s.Count))
            {
                var icerik = h as UIElement ?? Yazi(Cevir.Metin(h), kalin: kalin, sar: s[i].Sar);
                if (s[i].Sag && icerik is FrameworkElement fe) fe.HorizontalAlignment = HorizontalAlignment.Right;
                // The transparent background makes the whole cell clickable; buttons inside keep their own click.
                var hucre = new Border
                {
                    Child = icerik, Padding = new Thickness(6, 5, 6, 5), Background = Brushes.Transparent,
                    BorderBrush = Brushes.Gainsboro, BorderThickness = new Thickness(0, 0, 0, 1),
                };
                if (tikla != null) { hucre.Cursor = Cursors.Hand; hucre.MouseLeftButtonUp += (_, _) => tikla(); }
                Yerlestir(g, hucre, r, i++);
            }
        }
        Satir(s.Select(c => (object?)c.Baslik), true, null);
        var n = 0;
        foreach (var satir in satirlar)
        {
            var sira = n++;
            Satir(satir, false, satirTikla == null ? null : () => satirTikla(sira));
        }
        if (n == 0 && bosMesaj != null)
        {
            var bos = Yazi(bosMesaj, soluk: true);
            bos.Margin = new Thickness(6, 8, 6, 8);
            g.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            Yerlestir(g, bos, 1, 0);
            Grid.SetColumnSpan(bos, s.Count);
        }
        if (toplam != null) Satir(toplam, true, null);
        return g;
    }

    public static UIElement TanimListesi(IEnumerable<KeyValuePair<string, object?>> satirlar, int sutun)
    {
        var g = new Grid();
        for (var i = 0; i < sutun; i++)
        {
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            g.ColumnDefinitions.Add(new ColumnDefinition());
        }
        var n = 0;
        foreach (var (etiket, deger) in satirlar)
        {
            if (n % sutun == 0) g.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var e = Yazi(etiket, soluk: true);
            e.Margin = new Thickness(0, 0, 12, 6);
            var d = deger as FrameworkElement ?? Yazi(Cevir.Metin(deger), sar: true);
            d.Margin = new Thickness(0, 0, 20, 6);
            Yerlestir(g, e, n / sutun, n % sutun * 2);
            Yerlestir(g, d, n / sutun, n % sutun * 2 + 1);
            n++;
        }
        return g;
    }

    // Vertical bars scaled to the largest value; bicim "para" formats amounts, anything else plain numbers.
    public static UIElement CubukGrafik(IEnumerable<(string Etiket, double Deger)> veri, string bicim, double yukseklik, string renk)
    {
        var v = veri.ToList();
        var enCok = v.Count == 0 ? 0 : v.Max(x => x.Deger);
        var g = new Grid();
        var firca = new SolidColorBrush(Renk(renk));
        for (var i = 0; i < v.Count; i++)
        {
            g.ColumnDefinitions.Add(new ColumnDefinition());
            var (etiket, deger) = v[i];
            var cubuk = new Border { Background = firca, Margin = new Thickness(4, 2, 4, 2),
                Height = enCok > 0 ? Math.Max(0, deger) / enCok * yukseklik : 0 };
            var ust = Yazi(bicim == "para" ? Tr.ParaBicim((decimal)deger) : Tr.SayiKisa((decimal)deger), boyut: 11);
            var alt = Yazi(etiket, true, 11);
            foreach (var t in new[] { ust, alt }) t.HorizontalAlignment = HorizontalAlignment.Center;
            var sutun = Dikey(0, ust, cubuk, alt);
            sutun.VerticalAlignment = VerticalAlignment.Bottom;
            Yerlestir(g, sutun, 0, i);
        }
        return g;
    }

    // --- Inputs ---

    public static SecimAlani Secim(string? etiket, IEnumerable<SecimOgesi> ogeler, string? secili = null, string? bosMetin = null, bool aranabilir = true)
        => new(etiket, ogeler, secili, bosMetin, aranabilir);

    public static TarihAlani Tarih(string? etiket, DateTime? deger = null) => new(etiket, deger);

    // yerTutucu and the bounds are accepted for the platform's signature; a plain text box does not use them.
    public static SayiAlani Sayi(string etiket, decimal? deger = null, int basamak = 0, string? birim = null, bool zorunlu = false,
        string? ipucu = null, string? yerTutucu = null, decimal? min = null, decimal? max = null)
        => new(etiket, deger, basamak, birim, zorunlu, ipucu);

    public static SayiAlani Para(string etiket, decimal? deger = null, bool zorunlu = false, string? ipucu = null)
        => new(etiket, deger, 2, "₺", zorunlu, ipucu);

    public static MetinAlani Metin(string etiket, string? deger = null, string? placeholder = null, bool zorunlu = false)
        => new(etiket, deger, placeholder, zorunlu, false);

    public static MetinAlani UzunMetin(string etiket, string? deger = null, string? placeholder = null, bool zorunlu = false, string? ipucu = null)
        => new(etiket, deger, ipucu ?? placeholder, zorunlu, true);

    // --- Shared by the factories and the input types ---

    internal static void Etiketle(StackPanel p, string? etiket, Control kontrol)
    {
        if (etiket != null) p.Children.Add(new TextBlock { Text = etiket, FontSize = 12, Opacity = 0.75, Margin = new Thickness(0, 0, 0, 3) });
        p.Children.Add(kontrol);
    }

    private static Border Kutu(UIElement icerik)
    {
        var b = new Border { Child = icerik, Padding = new Thickness(16, 14, 16, 14) };
        b.SetResourceReference(FrameworkElement.StyleProperty, "FlatCard");
        return b;
    }

    private static void Yerlestir(Grid g, UIElement o, int satir, int sutun)
    {
        Grid.SetRow(o, satir);
        Grid.SetColumn(o, sutun);
        g.Children.Add(o);
    }

    private static GridLength Uzunluk(string s)
        => s == "Auto" ? GridLength.Auto
        : s.EndsWith('*') ? new GridLength(s.Length == 1 ? 1 : double.Parse(s[..^1], System.Globalization.CultureInfo.InvariantCulture), GridUnitType.Star)
        : new GridLength(double.Parse(s, System.Globalization.CultureInfo.InvariantCulture));

    private static StackPanel Yigin(Orientation yon, double bosluk, UIElement[] ogeler)
    {
        var p = new AraliPanel { Orientation = yon, Bosluk = bosluk };
        foreach (var o in ogeler) if (o != null) p.Children.Add(o);
        return p;
    }

    // Spaces children as they are added, also those the caller adds later; a margin the caller set is kept.
    private sealed class AraliPanel : StackPanel
    {
        internal double Bosluk;

        protected override void OnVisualChildrenChanged(DependencyObject eklenen, DependencyObject silinen)
        {
            base.OnVisualChildrenChanged(eklenen, silinen);
            if (eklenen is FrameworkElement fe && Children.Count > 1 && fe.Margin == default)
                fe.Margin = Orientation == Orientation.Vertical ? new Thickness(0, Bosluk, 0, 0) : new Thickness(Bosluk, 0, 0, 0);
        }
    }

    // Colour names of the sector code (badges, tiles) and message kinds (Uyari, Bildir).
    internal static Color Renk(string ad) => (Color)ColorConverter.ConvertFromString(ad switch
    {
        "kirmizi" or "hata" => "#c0392b",
        "yesil" or "basari" => "#1e8449",
        "sari" or "uyari" => "#b7950b",
        "turuncu" => "#d35400",
        "mavi" or "bilgi" or "ana" => "#2e6db4",
        "mor" => "#7d3c98",
        _ => "#707b7c",
    });

    internal static SolidColorBrush Acik(Color r) => new(Color.FromArgb(36, r.R, r.G, r.B));
}
