/*
 * Saves a client and a file through the default Kaydet and reads back what saving adds:
 * son_islem_tarihi copied from acilis_tarihi, a dosya_no that is filled in, and the client's
 * acik_dosya count of 1. Passing an array in Kosul matches any of the listed values.
 */
using CY.Veri;
using Xunit;

namespace HukukPusula.Tests;

public class KayitTestleri
{
    [Fact]
    public void DosyaKaydiKancadanGecerVeGeriOkunur()
    {
        var app = Ortak.YeniUygulama();
        var muvId = app.Kaydet("muvekkil", new Kayit { ["ad_soyad_unvan"] = "Ayşe Yılmaz", ["tur"] = "gercek_kisi" });
        var dosyaId = app.Kaydet("dosya", new Kayit
        {
            ["tur"] = "hukuk", ["muvekkil_id"] = muvId, ["konu"] = "Alacak davası", ["durum"] = "acik",
            ["acilis_tarihi"] = "2026-03-02",
        });

        var dosya = app.Bul("dosya", dosyaId)!;
        Assert.Equal("2026-03-02", dosya.Metin("son_islem_tarihi"));
        Assert.False(dosya.Bos("dosya_no"));
        var liste = app.Listele("dosya", new Kosul { ["muvekkil_id"] = muvId, ["durum"] = new[] { "acik", "beklemede" } });
        Assert.Equal(dosyaId, Assert.Single(liste).Id);
        Assert.Equal(1, app.Bul("muvekkil", muvId)!.Tam("acik_dosya"));
    }
}
