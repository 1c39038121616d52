/*
 * Tests the bulk enforcement page. Its actions cover CSV import, recording service, finalisation
 * and splitting a cost across follow-ups, and one test writes the accrued interest from the cover
 * sheet. The Takip helper gives each follow-up a random debtor name, a fixed 36.5 contract rate
 * and, when no line items are passed, one 10000 principal that accrues from the follow-up date.
 * Each test works on a new app.
 */
using System.Text;
using CY.Veri;
using Xunit;

namespace HukukPusula.Tests;

// Toplu icra sayfasının işlemleri ve kapak hesabından işlemiş faiz yazımı.
public class IcraTestleri
{
    static long Muvekkil(Uygulama app, string ad = "Ege Finans A.Ş.") =>
        app.Kaydet("muvekkil", new Kayit { ["ad_soyad_unvan"] = ad, ["tur"] = "tuzel_kisi" }, null, null, KaydetSecenek.SessizSecenek);

    /// <summary>
    /// The six-character Guid suffix keeps debtor names apart when one client has several
    /// follow-ups.
    /// </summary>
    static long Takip(Uygulama app, long muv, string takipTarihi, string faizTuru = "yasal", params Kayit[] kalemler) =>
        app.Kaydet("icra_takip", new Kayit
        {
            ["muvekkil_id"] = muv, ["borclu_ozet"] = "Borçlu " + Guid.NewGuid().ToString("N")[..6], ["borclu_tckn_vkn"] = "10000000146",
            ["takip_turu"] = "ilamsiz_ornek7", ["takip_tarihi"] = takipTarihi, ["faiz_turu"] = faizTuru, ["sozlesme_faiz_orani"] = 36.5m,
        }, null, kalemler.Length > 0 ? [.. kalemler] : [Asil(10000, takipTarihi)], KaydetSecenek.SessizSecenek);

    static Kayit Asil(decimal tutar, string faizBaslangic) =>
        new() { ["kalem_turu"] = "asil_alacak", ["aciklama"] = "Fatura", ["tutar"] = tutar, ["faiz_isleyecek_mi"] = 1, ["faiz_baslangic"] = faizBaslangic };

    [Fact]
    public void CsvIceAktarimGecerliSatiriAcarHataliyiAdlandirir()
    {
        var app = Ortak.YeniUygulama();
        var muv = Muvekkil(app);
        var dosya = Path.Combine(Path.GetTempPath(), "hkp-icra-" + Guid.NewGuid().ToString("N") + ".csv");
        // The file is written with a UTF-8 BOM and CRLF line endings, and the first row quotes an
        // address that contains the separator.
        File.WriteAllText(dosya, "Alacaklı;Borçlu;TCKN/VKN;Adres;Takip türü;Dayanak;Dayanak no;Vade;Takip tarihi;Asıl alacak;İşlemiş faiz;Faiz türü;İcra dairesi;Portföy\r\n" +
            "Ege Finans A.Ş.;Ali Veli;10000000146;\"Kızılay; Ankara\";İlamsız;Fatura;F-1;01.12.2025;05.01.2026;125.000,00;1.250,50;Yasal faiz;Ankara 3. İcra Dairesi;P1\r\n" +
            "Ege Finans A.Ş.;Ayşe Kaya;12345678901;Ankara;Kambiyo;Bono;B-7;01.12.2025;05.01.2026;5.000,00;;Yasal faiz;Ankara 3. İcra Dairesi;P1\r\n",
            new UTF8Encoding(true));

        var onizleme = TopluIcraSayfasi.Coz(app, TopluIcraSayfasi.DosyaOku(dosya));
        Assert.Equal([2, 3], onizleme.Select(s => s.No));
        Assert.Empty(onizleme[0].Hatalar);
        Assert.Contains("Borçlu TCKN/VKN geçersiz", onizleme[1].Hatalar);

        // Only rows with no errors are imported, and the return value counts them.
        Assert.Equal(1, TopluIcraSayfasi.Aktar(app, onizleme));
        var takip = Assert.Single(app.Listele("icra_takip", new Kosul()));
        Assert.Equal("Ali Veli", takip.Metin("borclu_ozet"));
        Assert.Equal("Kızılay; Ankara", takip.Metin("borclu_adres"));
        // Principal plus accrued interest from the row: 125.000,00 + 1.250,50 = 126.250,50.
        Assert.Equal(126250.50m, takip.Ondalik("takip_tutari"));
        // The import also opens a file under the matching client and links the follow-up to it.
        Assert.Equal(muv, app.Bul("dosya", takip.Tam("dosya_id"))!.Tam("muvekkil_id"));
        var taraf = Assert.Single(app.Listele("taraf", new Kosul { ["icra_takip_id"] = takip.Id }));
        Assert.Equal("borclu", taraf.Metin("sifat"));
    }

    [Fact]
    public void TebligdenSonraSuresiGecenTakipKesinlestirilir()
    {
        var app = Ortak.YeniUygulama();
        var takip = Takip(app, Muvekkil(app), Tr.TarihEkle(Tr.Bugun(), -40, "day"));
        // Before service there is no deadline, so nothing is a candidate for finalisation.
        Assert.Empty(Hkp.KesinlesmeAdaylari(app));

        // Service is recorded 30 days ago; this moves the stage and opens a deadline that starts
        // from odeme_emri_teblig.
        Assert.Equal(1, TopluIcraSayfasi.TebligIsle(app, [takip], Tr.TarihEkle(Tr.Bugun(), -30, "day")));
        Assert.Equal("teblig_edildi", app.Bul("icra_takip", takip)!.Metin("asama"));
        var sure = Assert.Single(app.Listele("sure_takip", new Kosul { ["icra_takip_id"] = takip, ["baslangic_olayi"] = "odeme_emri_teblig" }));

        var aday = Assert.Single(Hkp.KesinlesmeAdaylari(app));
        Assert.Equal(takip, aday.Takip.Id);
        Assert.Equal(sure.Metin("gecerli_son_gun"), aday.SonGun);
        // The finalisation date is the day after the deadline's valid last day.
        Assert.Equal(Tr.TarihEkle(aday.SonGun, 1, "day"), aday.Kesinlesme);

        // Finalising sets the stage and date, closes the deadline and removes the follow-up from
        // the candidates.
        Assert.Equal(1, TopluIcraSayfasi.Kesinlestir(app, [takip]));
        var t = app.Bul("icra_takip", takip)!;
        Assert.Equal(("kesinlesti", aday.Kesinlesme), (t.Metin("asama"), t.Metin("kesinlesme_tarihi")));
        Assert.Equal("tamamlandi", app.Bul("sure_takip", sure.Id)!.Metin("durum"));
        Assert.Empty(Hkp.KesinlesmeAdaylari(app));
    }

    [Fact]
    public void MasrafDagitYuzLirayiUcTakibeKurusuSonaBirakarakBoler()
    {
        var app = Ortak.YeniUygulama();
        var muv = Muvekkil(app);
        List<long> takipler = [Takip(app, muv, "2026-01-05"), Takip(app, muv, "2026-01-06"), Takip(app, muv, "2026-01-07")];

        // Equal split: 100 / 3 = 33.333…, so the first two get 33.33 and the last gets 100 − 66.66
        // = 33.34.
        Assert.Equal(3, TopluIcraSayfasi.MasrafDagit(app, takipler, "tebligat", 100.00m, "2026-01-10", "esit", null));
        var paylar = takipler.Select(id => Assert.Single(app.Listele("masraf", new Kosul { ["icra_takip_id"] = id }))).ToList();
        Assert.Equal([33.33m, 33.33m, 33.34m], paylar.Select(m => m.Ondalik("tutar")));
        Assert.All(paylar, m => Assert.Equal(muv, m.Tam("muvekkil_id")));
        // The follow-up's total cost is updated from its expense line.
        Assert.Equal(33.34m, app.Bul("icra_takip", takipler[2])!.Ondalik("toplam_masraf"));
    }

    [Fact]
    public void IslemisFaizYazEskiKalemiDegistirir()
    {
        var app = Ortak.YeniUygulama();
        var takip = Takip(app, Muvekkil(app), "2026-01-31", "sozlesmeli", Asil(100000, "2026-01-01"),
            new Kayit { ["kalem_turu"] = "islemis_faiz", ["aciklama"] = "Eski", ["tutar"] = 500, ["faiz_isleyecek_mi"] = 0 });

        // 100.000 × %36,5 × 30 gün / 365 = 3.000
        KapakHesabiSayfasi.IslemisFaizYaz(app, app.Bul("icra_takip", takip)!, "2026-01-31");
        // The old 500 interest line is replaced rather than added to, so there are still two
        // lines.
        var kalemler = app.Kalemler("icra_takip", takip);
        Assert.Equal(2, kalemler.Count);
        Assert.Equal(3000m, Assert.Single(kalemler, k => k.Metin("kalem_turu") == "islemis_faiz").Ondalik("tutar"));
        // Principal plus the new interest: 100000 + 3000.
        Assert.Equal(103000m, app.Bul("icra_takip", takip)!.Ondalik("takip_tutari"));
    }
}
