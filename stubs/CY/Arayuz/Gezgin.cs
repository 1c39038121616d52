// Stands in for the missing CY platform: navigation and dialogs, handed on to the window when there is one.
using CY.Veri;

namespace CY.Arayuz;

// WPF-free so that tests on Linux can call Gezgin, KayitIslemleri and Ileti with no window at all.
internal interface IPencere
{
    void Ac(string varlik, long id);
    void Duzenle(string varlik, long id);
    void Liste(string varlik, object? suzgec);
    void Rapor(string kod);
    void Sayfa(string kod, object? parametreler);
    long? YeniKayit(string varlik, object? varsayilanlar);
    void Yenile();
    void Duyur(string varlik, long id);
    bool Sor(string soru, string baslik, string evet, string hayir);
    void Baglanti(string url);
    string? DosyaSec(string filtre);
    void DosyaAc(string yol);
}

public static class Gezgin
{
    internal static IPencere? Pencere { get; set; }

    public static void Ac(string varlik, long id) => Pencere?.Ac(varlik, id);
    public static void Duzenle(string varlik, long id) => Pencere?.Duzenle(varlik, id);
    public static void Liste(string varlik, object? suzgec = null) => Pencere?.Liste(varlik, suzgec);
    public static void Rapor(string kod) => Pencere?.Rapor(kod);
    public static void Sayfa(string kod, object? parametreler) => Pencere?.Sayfa(kod, parametreler);
    public static long? YeniKayit(string varlik, object? varsayilanlar) => Pencere?.YeniKayit(varlik, varsayilanlar);
    public static void Yenile() => Pencere?.Yenile();

    // The document is written even headless; only opening it needs the window.
    public static void Yazdir(string varlik, long id, string belgeKodu)
    {
        var yol = BelgeServisi.Uret(Uygulama.Etkin!, varlik, id, belgeKodu);
        Pencere?.DosyaAc(yol);
    }
}

public static class KayitIslemleri
{
    public static void Duyur(string varlik, long id = 0) => Gezgin.Pencere?.Duyur(varlik, id);
}

public static class Ileti
{
    public static bool Sor(string soru, string baslik, string evet = "Evet", string hayir = "Hayır")
        => Gezgin.Pencere?.Sor(soru, baslik, evet, hayir) ?? false;
    public static void Baglanti(string url) => Gezgin.Pencere?.Baglanti(url);
    public static string? DosyaSec(string filtre) => Gezgin.Pencere?.DosyaSec(filtre);
}
