/*
 * Hazirla first builds a client and an open file. It then adds only the records the chosen
 * document needs and returns the table, the id and the expected figure. It takes that figure from
 * the saved record or from the same Hkp calculation, not from a hard-coded number. The theory
 * points belge_klasoru at a new temporary folder, prints, and reads the single PDF there back with
 * PdfPig. The CSV test writes a small table and compares the raw lines.
 */
using CY.Arayuz;
using CY.Veri;
using UglyToad.PdfPig;
using Xunit;

namespace HukukPusula.Tests;

// Gezgin.Yazdir prints for Uygulama.Etkin, which any other class's new app replaces; so these run alone.
[CollectionDefinition(nameof(BelgeTestleri), DisableParallelization = true)]
[Collection(nameof(BelgeTestleri))]
// The nine registered documents print headless to PDF; tables export as CSV.
// Each prints from the table the schema names for it, under the schema's Turkish title.
public class BelgeTestleri
{
    /// <summary>
    /// Figures go through Tr.ParaBicim so they can be searched as text in the PDF in the same form
    /// the printout is expected to use.
    /// </summary>
    static string P(object? x) => Tr.ParaBicim(x);

    // Makes the record the document prints; returns its table, id and the key figure the PDF must hold.
    static (string Tablo, long Id, string Beklenen) Hazirla(Uygulama app, string belge)
    {
        // Every record is saved with SessizSecenek; the optional kalemler list carries line items,
        // which only the enforcement follow-up uses.
        long Yaz(string t, Kayit k, List<Kayit>? kalemler = null) => app.Kaydet(t, k, null, kalemler, KaydetSecenek.SessizSecenek);
        string Oku(string t, long id, string alan) => P(app.Bul(t, id)![alan]);
        var av = Ortak.Kullanici(app, "avukat").Id;
        var muv = Yaz("muvekkil", new Kayit { ["ad_soyad_unvan"] = "Belge Test A.Ş.", ["tur"] = "tuzel_kisi", ["kvkk_aydinlatma_tarihi"] = "2026-02-03" });
        var dosya = Yaz("dosya", new Kayit { ["tur"] = "hukuk", ["muvekkil_id"] = muv, ["konu"] = "Alacak", ["durum"] = "acik", ["sorumlu_avukat"] = av });
        // Each expense belongs to the same client and file and has muvekkile_yansit set, so it
        // counts against the client's advance.
        long Masraf(decimal tutar) => Yaz("masraf", new Kayit { ["muvekkil_id"] = muv, ["dosya_id"] = dosya, ["tur"] = "tebligat", ["tarih"] = Tr.Bugun(),
            ["tutar"] = tutar, ["odeyen"] = "buro_kasasi", ["muvekkile_yansit"] = 1 });
        // Each call opens a new follow-up whose single principal line of 10000 accrues interest,
        // so kapak-hesabi and takip-talebi start from the same debt.
        long Takip() => Yaz("icra_takip", new Kayit { ["muvekkil_id"] = muv, ["borclu_ozet"] = "Ali Veli", ["takip_turu"] = "ilamsiz_ornek7",
            ["takip_tarihi"] = "2026-01-05", ["faiz_turu"] = "yasal" },
            [new() { ["kalem_turu"] = "asil_alacak", ["aciklama"] = "Fatura", ["tutar"] = 10000, ["faiz_isleyecek_mi"] = 1, ["faiz_baslangic"] = "2025-11-05" }]);
        switch (belge)
        {
            // An advance of 5000 and an expense of 1234.50; the expected balance comes from
            // Hkp.AvansBakiyesi, so a change in how the balance is derived does not break the
            // test.
            case "muvekkil-ekstresi":
                Yaz("tahsilat", new Kayit { ["muvekkil_id"] = muv, ["tur"] = "masraf_avansi", ["tarih"] = Tr.Bugun(), ["brut_tutar"] = 5000 });
                Masraf(1234.50m);
                return ("muvekkil", muv, P(Hkp.AvansBakiyesi(app, muv)));
            case "avans-talep":
                Masraf(7300);
                // Balance −7.300 plus the 1.000 warning threshold, in hundreds: more than the 5.000 default request.
                return ("muvekkil", muv, P(8300));
            // A fixed fee of 60000; the figure is read back from toplam_ucret as saved, after any
            // rules run on save.
            case "ucret-sozlesmesi":
                var us = Yaz("ucret_sozlesmesi", new Kayit { ["muvekkil_id"] = muv, ["dosya_id"] = dosya, ["sozlesme_tarihi"] = Tr.Bugun(),
                    ["ucret_turu"] = "maktu", ["maktu_tutar"] = 60000, ["toplam_ucret"] = 60000 });
                return ("ucret_sozlesmesi", us, Oku("ucret_sozlesmesi", us, "toplam_ucret"));
            // Only the gross amount is given; net_tahsil is filled in on save, and the receipt
            // must show that derived value.
            case "tahsilat-fisi":
                var th = Yaz("tahsilat", new Kayit { ["muvekkil_id"] = muv, ["dosya_id"] = dosya, ["tur"] = "vekalet_ucreti", ["tarih"] = Tr.Bugun(),
                    ["brut_tutar"] = 10000, ["smm_gerekli"] = 1 });
                return ("tahsilat", th, Oku("tahsilat", th, "net_tahsil"));
            case "sure-hesap-belgesi":
                // The deadline is computed on save from the HMK_CEVAP definition; the document
                // must show hesaplanan_son_gun as a formatted date.
                var st = Yaz("sure_takip", new Kayit { ["dosya_id"] = dosya, ["sure_tanimi_id"] = Hkp.SureTanimiKod(app, "HMK_CEVAP")!.Id, ["baslangic_tarihi"] = "2026-10-05" });
                return ("sure_takip", st, Tr.TarihBicim(app.Bul("sure_takip", st)!["hesaplanan_son_gun"]));
            case "kapak-hesabi":
                var kt = Takip();
                var t = app.Bul("icra_takip", kt)!;
                // The remaining claim is recalculated as of today from the follow-up and its line
                // items, the same way the cover sheet gets it.
                return ("icra_takip", kt, P(Hkp.IcraHesap(app, t, app.Kalemler("icra_takip", kt), Tr.Bugun(), kt).KalanAlacak));
            case "takip-talebi":
                var tt = Takip();
                return ("icra_takip", tt, Oku("icra_takip", tt, "takip_tutari"));
            case "faaliyet-raporu":
                var z = Yaz("zaman_kaydi", new Kayit { ["dosya_id"] = dosya, ["tarih"] = Tr.Bugun(), ["avukat"] = av, ["is_turu"] = "dilekce",
                    ["sure_dakika"] = 90, ["saatlik_ucret"] = 2000, ["faturalanabilir"] = 1 });
                // The expected figure is the net of the time entry's tutar under kdv_orani, with
                // 20 used when the setting is absent, and 0 as the third argument.
                return ("muvekkil", muv, P(Hkp.MakbuzHesapla(app.Bul("zaman_kaydi", z)!.Ondalik("tutar"), app.SektorAyarOndalik("kdv_orani", 20m), 0).Net));
            case "kvkk-aydinlatma":
                return ("muvekkil", muv, Tr.TarihBicim("2026-02-03"));
        }
        // A document name without a case ends here, so each new InlineData needs a branch above.
        throw new ArgumentException(belge);
    }

    [Theory]
    [InlineData("muvekkil-ekstresi", "Müvekkil ekstresi"), InlineData("avans-talep", "Avans talep yazısı"), InlineData("ucret-sozlesmesi", "Ücret sözleşmesi"),
     InlineData("tahsilat-fisi", "Tahsilat fişi"), InlineData("sure-hesap-belgesi", "Süre hesap belgesi"), InlineData("kapak-hesabi", "Kapak hesabı"),
     InlineData("takip-talebi", "Takip talebi"), InlineData("faaliyet-raporu", "Faaliyet raporu"), InlineData("kvkk-aydinlatma", "KVKK aydınlatma metni")]
    public void BelgePdfOlarakAnaRakamiylaYazilir(string belge, string baslik)
    {
        var app = Ortak.YeniUygulama();
        // A fresh folder for each case lets Assert.Single below find only this print's PDF.
        var klasor = Directory.CreateTempSubdirectory("hkp-belge-").FullName;
        app.AyarYaz("belge_klasoru", klasor);
        var (tablo, id, beklenen) = Hazirla(app, belge);
        // This fails before printing if the schema does not register the document on the returned
        // table.
        Assert.Contains(belge, app.Sema.Tablo(tablo).Belgeler.Keys);

        Gezgin.Yazdir(tablo, id, belge);

        var dosya = Assert.Single(Directory.GetFiles(klasor, "*.pdf"));
        // The file name must begin with the Turkish title followed by " - "; what follows that
        // separator is not checked.
        Assert.StartsWith(baslik + " - ", Path.GetFileName(dosya));
        using var pdf = PdfDocument.Open(dosya);
        Assert.Equal(baslik, pdf.Information.Title);
        // Text from all pages is joined, so the figure may sit on any page.
        var metin = string.Join("\n", pdf.GetPages().Select(s => s.Text));
        // PdfPig's page text leaves out the spaces between words.
        Assert.Contains(baslik.Replace(" ", ""), metin);
        Assert.Contains(beklenen, metin);
    }

    [Fact]
    public void TabloCsvBaslikVeSatirlariYazar()
    {
        var app = Ortak.YeniUygulama();
        app.AyarYaz("belge_klasoru", Directory.CreateTempSubdirectory("hkp-csv-").FullName);

        // The first value holds a semicolon and the second a double quote, so the export's quoting
        // rules are exercised.
        var yol = DisaAktar.Tablo(app, "Liste", "Liste", ["Ad", "Tutar"], [["Ege; Finans", 1250.5m], ["Ali \"Veli\"", 3]]);

        // The separator is ";", so a field containing it is quoted, inner quotes are doubled, and
        // 1250.5m is written with a decimal comma as 1250,5.
        Assert.Equal(["Ad;Tutar", "\"Ege; Finans\";1250,5", "\"Ali \"\"Veli\"\"\";3"], File.ReadAllLines(yol));
    }
}
