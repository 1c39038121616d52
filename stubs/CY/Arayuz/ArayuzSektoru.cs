// Stands in for the missing CY platform: the sector base class and its brand and sample-screen records.
using CY.Veri;

namespace CY.Arayuz;

public abstract class ArayuzSektoru
{
    public abstract string GirisBasligi { get; }
    public abstract string FirmaEtiketi { get; }
    public abstract string FirmaOrnegi { get; }
    public abstract string DemoFirmaAdi { get; }
    public abstract Marka Marka { get; }
    public abstract void Davranislar(Davranis d);
    public virtual IEnumerable<EkranSenaryosu> EkranSenaryolari(Uygulama app) => [];
}

public sealed class Marka
{
    public string Ad { get; set; } = "";
    public string AsciiAd { get; set; } = "";
    public string UrunKodu { get; set; } = "";
    public string Sektor { get; set; } = "";
    public string Slogan { get; set; } = "";
    public string Renk { get; set; } = "";
    public string Ikon { get; set; } = "";
    public string Surum { get; set; } = "";
    public string[] GirisMaddeleri { get; set; } = [];
}

// hedef is "s:<sayfa>" or "v:<varlik>"; the window reads the three values.
public sealed class EkranSenaryosu(string kod, string hedef, object? parametreler)
{
    internal string Kod => kod;
    internal string Hedef => hedef;
    internal object? Parametreler => parametreler;
}
