// Stands in for the missing CY platform: the sector's behaviour registrations and the page context.
using System.Globalization;

namespace CY.Veri;

/// <summary>The registry that ArayuzSektoru.Davranislar fills.</summary>
public class Davranis
{
    internal readonly Dictionary<string, List<(string Alan, Func<Kayit, Uygulama, object?> Hesap)>> Sanallar = [];
    internal readonly Dictionary<string, List<Func<Kayit, Uygulama, string?>>> SatirRenkleri = [];
    internal readonly Dictionary<string, List<Func<Kayit, Uygulama, object?>>> DetayEkleri = [];
    internal readonly Dictionary<string, List<Func<Kayit, Kayit?, Uygulama, List<Kayit>?, Kayit>>> KaydetOnceler = [];
    internal readonly Dictionary<string, List<Action<Kayit, Kayit?, Uygulama, List<Kayit>?>>> KaydetSonralar = [];
    internal readonly Dictionary<string, List<Action<Kayit, Uygulama>>> SilOnceler = [], SilSonralar = [];
    internal readonly Dictionary<string, List<Func<Uygulama, Kosul>>> ListeKosullari = [];
    internal readonly Dictionary<string, List<(string Alan, Func<Uygulama, object?> Deger)>> Varsayilanlar = [];
    internal readonly List<(int Sira, Func<Uygulama, object> Uret)> Panolar = [];
    internal readonly OrderedDictionary<string, Func<Uygulama, SayfaBaglami, object?>> Raporlar = new(), Sayfalar = new();
    internal readonly OrderedDictionary<string, Action<CY.Belge.BelgeYazici, Kayit, Uygulama>> Belgeler = new();
    internal readonly List<Action<Uygulama>> Baslangiclar = [], Demolar = [];
    internal readonly OrderedDictionary<string, Action<Uygulama>> Testler = new();

    static void Ekle<T>(Dictionary<string, List<T>> d, string varlik, T f)
    {
        if (!d.TryGetValue(varlik, out var l)) d[varlik] = l = [];
        l.Add(f);
    }

    public void Sanal(string varlik, string alan, Func<Kayit, Uygulama, object?> hesap) => Ekle(Sanallar, varlik, (alan, hesap));
    public void SatirRengi(string varlik, Func<Kayit, Uygulama, string?> renk) => Ekle(SatirRenkleri, varlik, renk);
    public void DetayEk(string varlik, Func<Kayit, Uygulama, object?> uret) => Ekle(DetayEkleri, varlik, uret);
    public void KaydetOnce(string varlik, Func<Kayit, Kayit?, Uygulama, List<Kayit>?, Kayit> f) => Ekle(KaydetOnceler, varlik, f);
    public void KaydetSonra(string varlik, Action<Kayit, Kayit?, Uygulama, List<Kayit>?> f) => Ekle(KaydetSonralar, varlik, f);
    public void SilOnce(string varlik, Action<Kayit, Uygulama> f) => Ekle(SilOnceler, varlik, f);
    public void SilSonra(string varlik, Action<Kayit, Uygulama> f) => Ekle(SilSonralar, varlik, f);
    public void ListeKosul(string varlik, Func<Uygulama, Kosul> f) => Ekle(ListeKosullari, varlik, f);
    public void Varsayilan(string varlik, string alan, Func<Uygulama, object?> f) => Ekle(Varsayilanlar, varlik, (alan, f));
    public void PanoOzel(int sira, Func<Uygulama, object> f) => Panolar.Add((sira, f));
    public void Rapor(string kod, Func<Uygulama, SayfaBaglami, object?> f) => Raporlar[kod] = f;
    public void Sayfa(string kod, Func<Uygulama, SayfaBaglami, object?> f) => Sayfalar[kod] = f;
    public void BelgeYaz(string kod, Action<CY.Belge.BelgeYazici, Kayit, Uygulama> f) => Belgeler[kod] = f;
    public void Baslangic(Action<Uygulama> f) => Baslangiclar.Add(f);
    public void Demo(Action<Uygulama> f) => Demolar.Add(f);
    public void Test(string ad, Action<Uygulama> govde) => Testler[ad] = govde;
}

/// <summary>The parameters of an open page.</summary>
public class SayfaBaglami
{
    readonly Action? yenile;
    internal SayfaBaglami(Dictionary<string, string> p, Action? yenile)
    {
        Parametreler = p;
        this.yenile = yenile;
    }

    public Dictionary<string, string> Parametreler { get; }
    public string? Al(string ad, string? varsayilan = null) =>
        Parametreler.TryGetValue(ad, out var v) && v.Length > 0 ? v : varsayilan;
    public long AlTam(string ad) => Cevir.Tam(Al(ad));
    /// <summary>Draws the page again with the current parameters.</summary>
    public void Yenile() => yenile?.Invoke();
}
