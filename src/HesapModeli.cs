/*
 * Holds a calculation result as plain data with no logic of its own. IcraHesabi carries decimal
 * amounts, string dates, keyed breakdowns and warnings, each set once through init accessors. The
 * records below carry allocations, transfer figures, candidates, status rows and a deadline
 * result. Nothing here checks that totals agree.
 */
using CY.Veri;

namespace HukukPusula;

public sealed class IcraHesabi
{
    /// <summary>Takip evrakındaki tarih (dd.MM.yyyy).</summary>
    public string TakipTarihi { get; init; } = "";
    /// <summary>
    /// Stored as text like TakipTarihi, so no parsing or validation happens here.
    /// </summary>
    public string HesapTarihi { get; init; } = "";

    public decimal Asil { get; init; }
    public decimal AsilFaizli { get; init; }
    public decimal IslemisFaiz { get; init; }
    public decimal Feri { get; init; }
    public decimal TakipTutari { get; init; }
    public decimal OncesiToplam { get; init; }
    public decimal TakipSonrasiFaiz { get; init; }
    public decimal Vekalet { get; init; }
    public string VekaletAciklama { get; init; } = "";
    /// <summary>
    /// Collection expressions default every list to empty, never null.
    /// </summary>
    public List<Kayit> Masraflar { get; init; } = [];
    public decimal ToplamMasraf { get; init; }
    public decimal TahsilEdilen { get; init; }
    public List<Mahsup> Mahsuplar { get; init; } = [];
    public decimal PesinHarc { get; init; }
    public decimal TahsilHarciOrani { get; init; }
    public decimal TahsilHarci { get; init; }
    public decimal OdenecekTahsilHarci { get; init; }
    public decimal CezaeviHarci { get; init; }
    public decimal BorcluToplam { get; init; }
    public decimal KalanAlacak { get; init; }

    /// <summary>
    /// Applies only when an initializer omits this property.
    /// </summary>
    public string FaizTuru { get; init; } = "yasal";
    /// <summary>
    /// The ordinal comparer matches keys character by character, so "Faiz" and "faiz" are distinct;
    /// Kalanlar behaves the same way.
    /// </summary>
    public Dictionary<string, decimal> Odenen { get; init; } = new(StringComparer.Ordinal);
    public List<(string Baslangic, decimal Oran)> Donemler { get; init; } = [];
    public List<OncesiFaiz> Oncesi { get; init; } = [];
    public List<FaizSatiri> Segmentler { get; init; } = [];
    public Dictionary<string, decimal> Kalanlar { get; init; } = new(StringComparer.Ordinal);

    public string HarcKademesi { get; init; } = "haciz_oncesi";

    public List<string> Uyarilar { get; init; } = [];
}

/// <summary>
/// Dagilim keeps entries in insertion order.
/// </summary>
public sealed record Mahsup(
    string Tarih,
    decimal Tutar,
    System.Collections.Generic.OrderedDictionary<string, decimal> Dagilim,
    decimal Fazla);

public sealed record AktarimOnerisi(
    decimal VekaletPayi,
    decimal Prim,
    decimal Aktarilan,
    decimal Oneri,
    decimal MasrafPayi,
    string Kime);
public sealed record KesinlesmeAdayi(Kayit Takip, string SonGun, string Kesinlesme);
/// <summary>
/// Any of the four may be null.
/// </summary>
public sealed record DurumSatiri(Kayit? Dosya, Kayit? SonAraKarar, Kayit? Sonraki, Kayit? Icra);

public sealed record SureSonucu(
    string SonGun,
    List<string> Adimlar,
    List<string> Uyarilar);
