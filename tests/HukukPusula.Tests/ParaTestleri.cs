/*
 * Creates a lawyer, a clerk and three time entries for today, two billable and one not. The
 * clerk's call returns null and marks nothing. The lawyer's call bills only the billable entries
 * and marks exactly those two.
 */
using CY.Veri;
using Xunit;

namespace HukukPusula.Tests;

// Zaman raporundaki "Faturalandı işaretle" işlemi.
public class ParaTestleri
{
    [Fact]
    public void AvukatAcikZamanKayitlariniFaturalarKatipFaturalayamaz()
    {
        var app = Ortak.YeniUygulama();
        var av = Ortak.Kullanici(app, "avukat");
        // A clerk is created on the spot with the katip role, and the returned row is used as the
        // session.
        var katip = app.Kimlik.KullaniciSatiri(app.KullaniciOlustur("Test Kâtip", "katip@test.local", "Test1234", "katip"));
        var s = KaydetSecenek.SessizSecenek;
        var muv = app.Kaydet("muvekkil", new Kayit { ["ad_soyad_unvan"] = "Fatura Test A.Ş.", ["tur"] = "tuzel_kisi" }, null, null, s);
        var dosya = app.Kaydet("dosya", new Kayit { ["tur"] = "ticaret", ["muvekkil_id"] = muv, ["konu"] = "Alacak", ["durum"] = "acik", ["sorumlu_avukat"] = av.Id }, null, null, s);
        long Zaman(int dk, int fat) => app.Kaydet("zaman_kaydi", new Kayit { ["dosya_id"] = dosya, ["tarih"] = Tr.Bugun(), ["avukat"] = av.Id,
            ["is_turu"] = "dilekce", ["sure_dakika"] = dk, ["saatlik_ucret"] = 2000, ["faturalanabilir"] = fat }, null, null, s);
        Zaman(30, 1);
        Zaman(90, 1);
        var kapsamIci = Zaman(60, 0);
        long Faturali() => app.Db.DegerTam("SELECT COUNT(*) FROM zaman_kaydi WHERE faturalandi = 1");

        // Refused for the clerk: no result, and the count of billed entries stays 0.
        Hkp.Olarak(app, katip, () => Assert.Null(HkpRaporlar.Faturala(app, muv, Tr.Bugun(), Tr.Bugun())));
        Assert.Equal(0, Faturali());

        FaturaSonucu? sonuc = null;
        Hkp.Olarak(app, av, () => sonuc = HkpRaporlar.Faturala(app, muv, Tr.Bugun(), Tr.Bugun()));
        // 0,5 + 1,5 saat × 2.000; kapsam içi kayıt faturalanmaz.
        Assert.Equal(2, sonuc!.Adet);
        Assert.Equal(4000m, sonuc.Tutar);
        Assert.Equal(2, Faturali());
        Assert.Equal(0, app.Bul("zaman_kaydi", kapsamIci)!.Tam("faturalandi"));
    }
}
