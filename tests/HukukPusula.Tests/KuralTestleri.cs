using CY.Veri;
using Xunit;

namespace HukukPusula.Tests;

// Rule branches that neither the other test files nor the sector's own tests (HkpTestler) reach.
public class KuralTestleri
{
    readonly Uygulama app = Ortak.YeniUygulama();   // xunit makes a new instance per test

    long Yaz(string t, Kayit k, long? id = null, List<Kayit>? kalem = null) => app.Kaydet(t, k, id, kalem, KaydetSecenek.SessizSecenek);
    Kayit B(string t, long id) => app.Bul(t, id)!;
    long Muv(int tevkifat = 0) => Yaz("muvekkil", new Kayit { ["ad_soyad_unvan"] = "K" + Guid.NewGuid().ToString("N")[..8], ["tur"] = "tuzel_kisi", ["tevkifat_sorumlusu_mu"] = tevkifat });
    long Dosya(string tur = "hukuk", int tabi = 1, long muv = 0, int ozel = 0) => Yaz("dosya", new Kayit { ["tur"] = tur, ["muvekkil_id"] = muv > 0 ? muv : Muv(),
        ["konu"] = "Kural", ["durum"] = "acik", ["sorumlu_avukat"] = Ortak.Kullanici(app, "avukat").Id, ["adli_tatile_tabi"] = tabi, ["ozel_nitelikli"] = ozel, ["acilis_tarihi"] = "2026-01-05" });
    static Kayit Asil(decimal tutar) => new() { ["kalem_turu"] = "asil_alacak", ["aciklama"] = "Fatura", ["tutar"] = tutar, ["faiz_isleyecek_mi"] = 1 };
    string Son(string bas) => Hkp.SureHesapla(app, bas, 7, "gun", false, 7, true).SonGun;

    [Fact]
    public void SureTatilTablosuTabiOlmayanDosyaCezaElleGunVeTebligYolu()
    {
        Assert.Contains(Hkp.SureHesapla(app, "2030-03-01", 7, "gun", false, 7, true).Uyarilar, u => u.Contains("2030 yılı için tatil tablosu boş"));
        // A holiday saved or deleted later counts at once (the hooks refresh the cached map).
        var tatil = Yaz("tatil_gunu", new Kayit { ["tarih"] = "2026-10-19", ["ad"] = "Test", ["yarim_gun"] = 0 });
        Assert.Equal(("2026-10-20", 2026L), (Son("2026-10-12"), B("tatil_gunu", tatil).Tam("yil")));
        app.Sil("tatil_gunu", tatil);
        Assert.Equal("2026-10-19", Son("2026-10-12"));

        // File not subject to the recess: no extension. A manual day wins; completion is stamped, then cleared.
        var s = Yaz("sure_takip", new Kayit { ["dosya_id"] = Dosya(tabi: 0), ["sure_tanimi_id"] = Hkp.SureTanimiKod(app, "HMK_CEVAP")!.Id, ["baslangic_tarihi"] = "2026-07-10" });
        Assert.Equal("2026-07-24", B("sure_takip", s).Metin("gecerli_son_gun"));
        Yaz("sure_takip", new Kayit { ["manuel_son_gun"] = "2026-07-22", ["durum"] = "tamamlandi" }, s);
        Assert.Equal(("2026-07-22", Tr.Bugun()), (B("sure_takip", s).Metin("gecerli_son_gun"), B("sure_takip", s).Metin("tamamlanma_tarihi")));
        Yaz("sure_takip", new Kayit { ["durum"] = "bekliyor" }, s);
        Assert.True(B("sure_takip", s).Bos("tamamlanma_tarihi"));

        // Judge's period on a criminal file: 27.07 is in the recess → 31.08 + 3 (CMK).
        var c = Yaz("sure_takip", new Kayit { ["dosya_id"] = Dosya("ceza"), ["hakim_suresi"] = 14, ["baslangic_tarihi"] = "2026-07-13" });
        Assert.Equal("2026-09-03", B("sure_takip", c).Metin("gecerli_son_gun"));

        // e-Tebligat corrected to hand delivery: served on arrival, and the deadline follows.
        var ev = Yaz("evrak", new Kayit { ["dosya_id"] = Dosya(), ["tur"] = "gerekceli_karar", ["yon"] = "gelen", ["teblig_yolu"] = "uets_e_tebligat",
            ["ulasma_tarihi"] = "2026-09-28", ["sure_dogurur_mu"] = 1 });
        Yaz("evrak", new Kayit { ["teblig_yolu"] = "elden" }, ev);
        var sure = Assert.Single(app.Listele("sure_takip", new Kosul { ["evrak_id"] = ev }));
        Assert.Equal(("2026-09-28", "2026-10-12"), (B("evrak", ev).Metin("teblig_tarihi"), sure.Metin("gecerli_son_gun")));
    }

    [Fact]
    public void IcraOranDegisimiKambiyoAktarimVeSilmeYansimalari()
    {
        // Statutory rate 9 %, from 01.06.2024 24 %: 10.000 × 9 % × 31/365 + 10.000 × 24 % × 30/365.
        var h = Hkp.IcraHesap(app, new Kayit { ["takip_tarihi"] = "2024-05-01", ["faiz_turu"] = "yasal" }, [Asil(10000)], "2024-07-01", 0);
        Assert.Equal([76.44m, 197.26m], h.Segmentler.Select(x => x.Faiz));

        // Bill case: İİK 168, 5 days; a later stage set by hand stays; a new service date moves the deadline.
        var muv = Muv();
        var kt = Yaz("icra_takip", new Kayit { ["muvekkil_id"] = muv, ["borclu_ozet"] = "Senet Borçlusu", ["takip_turu"] = "kambiyo_ornek10", ["takip_tarihi"] = "2026-01-02",
            ["asama"] = "haciz", ["odeme_emri_teblig_tarihi"] = "2026-01-07", ["vekalet_ucreti_elle"] = 2000 }, null, [Asil(10000)]);
        Kayit T() => B("icra_takip", kt);
        Kayit Itiraz() => Assert.Single(app.Listele("sure_takip", new Kosul { ["icra_takip_id"] = kt }));
        Assert.Equal(("haciz", "IIK_KAMBIYO_ITIRAZ", "2026-01-12"), (T().Metin("asama"), B("sure_tanimi", Itiraz().Tam("sure_tanimi_id")).Metin("kod"), Itiraz().Metin("gecerli_son_gun")));
        Yaz("icra_takip", new Kayit { ["odeme_emri_teblig_tarihi"] = "2026-01-14" }, kt);
        Assert.Equal("2026-01-19", Itiraz().Metin("gecerli_son_gun"));

        // To the client: half the fee to the lawyer, 10 % bonus on 5.000 − 2.000 − 500, less 1.000 already sent.
        Yaz("ucret_sozlesmesi", new Kayit { ["muvekkil_id"] = muv, ["sozlesme_tarihi"] = "2026-01-02", ["ucret_turu"] = "maktu", ["maktu_tutar"] = 10000,
            ["karsi_vekalet_kime"] = "yari_yariya", ["basari_primi_orani"] = 10 });
        var masraf = Yaz("masraf", new Kayit { ["icra_takip_id"] = kt, ["tur"] = "tebligat", ["tarih"] = "2026-01-03", ["tutar"] = 500, ["odeyen"] = "buro_kasasi" });
        long Tahsilat(string tur, decimal tutar) => Yaz("tahsilat", new Kayit { ["icra_takip_id"] = kt, ["tur"] = tur, ["tarih"] = "2026-01-20", ["brut_tutar"] = tutar });
        var (th, aktarim) = (Tahsilat("icra_tahsilati", 5000), Tahsilat("muvekkile_aktarim", 1000));
        var o = Hkp.MuvekkileAktarilacak(app, T(), Hkp.IcraHesap(app, T(), app.Kalemler("icra_takip", kt), "2026-01-31", kt));
        Assert.Equal((1000m, 250m, 1000m, 2750m), (o.VekaletPayi, o.Prim, o.Aktarilan, o.Oneri));

        // Deleting a collection or expense reverses the card; deleting the case unlinks its rows, keeps the file.
        app.Sil("tahsilat", th);
        app.Sil("masraf", masraf);
        Assert.Equal((0m, 0m), (T().Ondalik("tahsil_edilen"), T().Ondalik("toplam_masraf")));
        var (sure, dosya) = (Itiraz().Id, T().Tam("dosya_id"));
        app.Sil("icra_takip", kt);
        Assert.True(B("sure_takip", sure).Bos("icra_takip_id") && B("tahsilat", aktarim).Bos("icra_takip_id") && app.Bul("dosya", dosya) != null);
        Assert.Equal(0, app.Say("taraf", new Kosul { ["icra_takip_id"] = kt }));
    }

    [Fact]
    public void ParaKarsiVekaletAvansIadesiVadesiGelmeyenTaksitVeSonIslem()
    {
        var muv = Muv(tevkifat: 1);
        var dosya = Dosya(muv: muv);
        Kayit Tahsilat(string tur, decimal tutar) => B("tahsilat", Yaz("tahsilat", new Kayit { ["tarih"] = Tr.Bugun(), ["tur"] = tur, ["dosya_id"] = dosya, ["brut_tutar"] = tutar }));
        // Opposing party's fee: VAT but no withholding, even for a withholding agent; client taken from the file.
        var kv = Tahsilat("karsi_vekalet_ucreti", 10000);
        Assert.Equal((1L, 2000m, 0m, 12000m, muv), (kv.Tam("smm_gerekli"), kv.Ondalik("kdv_tutari"), kv.Ondalik("stopaj_tutari"), kv.Ondalik("net_tahsil"), kv.Tam("muvekkil_id")));
        Tahsilat("masraf_avansi", 5000);
        Tahsilat("avans_iadesi", 1000);
        Assert.Equal(4000m, Hkp.AvansBakiyesi(app, muv));

        // Only the instalment due by today counts; a fee payment not tied to an instalment lowers it.
        Yaz("ucret_sozlesmesi", new Kayit { ["muvekkil_id"] = muv, ["sozlesme_tarihi"] = Tr.Bugun(), ["ucret_turu"] = "maktu", ["maktu_tutar"] = 30000 }, null,
            [new() { ["vade_tarihi"] = Tr.Bugun(), ["tutar"] = 10000 }, new() { ["vade_tarihi"] = Tr.TarihEkle(Tr.Bugun(), 30, "day"), ["tutar"] = 20000 }]);
        Tahsilat("vekalet_ucreti", 4000);
        Assert.Equal(6000m, Hkp.UcretAlacagi(app, muv));

        // The file's last action only moves forward.
        void Zaman(string tarih) => Yaz("zaman_kaydi", new Kayit { ["dosya_id"] = dosya, ["tarih"] = tarih, ["is_turu"] = "dilekce", ["sure_dakika"] = 60 });
        Zaman("2026-03-01");
        Zaman("2026-02-01");
        Assert.Equal("2026-03-01", B("dosya", dosya).Metin("son_islem_tarihi"));
    }

    [Fact]
    public void ParaDuzenlemeFormuOranBagTarihVeMasrafTasimasi()
    {
        // The edit form sends every stored field back, with the changed ones.
        long Duzenle(string t, long id, Kayit degisen) { var k = B(t, id); foreach (var (a, v) in degisen) k[a] = v; return Yaz(t, k, id); }
        var (ozel, tevkifatli) = (Muv(), Muv(tevkifat: 1));
        // An advance retyped as a fee gets VAT; undated, it is dated today and its e-SMM date follows.
        var avans = Yaz("tahsilat", new Kayit { ["tur"] = "masraf_avansi", ["dosya_id"] = Dosya(muv: ozel), ["brut_tutar"] = 3000, ["esmm_no"] = "GIB1" });
        Duzenle("tahsilat", avans, new Kayit { ["tur"] = "vekalet_ucreti" });
        Assert.Equal((600m, Tr.Bugun(), Tr.Bugun()), (B("tahsilat", avans).Ondalik("kdv_tutari"), B("tahsilat", avans).Metin("tarih"), B("tahsilat", avans).Metin("esmm_tarihi")));
        // A fee moved to a withholding agent's file takes that client and its withholding.
        var ucret = Yaz("tahsilat", new Kayit { ["tarih"] = Tr.Bugun(), ["tur"] = "vekalet_ucreti", ["dosya_id"] = Dosya(muv: ozel), ["brut_tutar"] = 10000 });
        Duzenle("tahsilat", ucret, new Kayit { ["dosya_id"] = Dosya(muv: tevkifatli) });
        var u = B("tahsilat", ucret);
        Assert.Equal((tevkifatli, 2000m, 10000m), (u.Tam("muvekkil_id"), u.Ondalik("stopaj_tutari"), u.Ondalik("net_tahsil")));

        // An undated collection counts in the case's total; an expense moved to another client's case follows it.
        long Takip(long muv) => Yaz("icra_takip", new Kayit { ["muvekkil_id"] = muv, ["borclu_ozet"] = "Borçlu" }, null, [Asil(10000)]);
        var (k1, k2) = (Takip(ozel), Takip(tevkifatli));
        Yaz("tahsilat", new Kayit { ["icra_takip_id"] = k1, ["tur"] = "icra_tahsilati", ["brut_tutar"] = 1000 });
        Assert.Equal(1000m, B("icra_takip", k1).Ondalik("tahsil_edilen"));
        var masraf = Yaz("masraf", new Kayit { ["icra_takip_id"] = k1, ["tur"] = "tebligat", ["tutar"] = 250 });
        Duzenle("masraf", masraf, new Kayit { ["icra_takip_id"] = k2 });
        Assert.Equal((0m, -250m), (Hkp.AvansBakiyesi(app, ozel), Hkp.AvansBakiyesi(app, tevkifatli)));
        // A zero tens digit leaves no double space in the amount in words.
        Assert.Equal("bin iki yüz beş Türk lirası yetmiş beş kuruş", Tr.Yaziyla(1205.75m));
    }

    [Fact]
    public void ErisimGizliEvrakTakipBagiVekaletnameGorevVeDosyaKancalari()
    {
        var av = Ortak.Kullanici(app, "avukat");
        var stajyer = Ortak.Kullanici(app, "stajyer");
        var katip = app.Kimlik.KullaniciSatiri(app.KullaniciOlustur("Test Kâtip", "katip@test.local", "Test1234", "katip"));
        var muv = Muv();
        var dosya = Dosya(muv: muv);
        // A confidential document opens for a lawyer; an intern or clerk is refused and does not see it listed.
        var gizli = Yaz("evrak", new Kayit { ["dosya_id"] = dosya, ["tur"] = "delil", ["yon"] = "gelen", ["gizli"] = 1 });
        void Ac() { foreach (var f in app.Davranis.DetayEkleri["evrak"]) f(B("evrak", gizli), app); }
        Hkp.Olarak(app, av, Ac);
        foreach (var kim in new[] { stajyer, katip })
            Hkp.Olarak(app, kim, () => { Assert.Throws<Hata>(Ac); Assert.Empty(app.EkranListesi("evrak", new Kosul())); });

        // A row tied only to an enforcement case follows that case's private file.
        var takip = Yaz("icra_takip", new Kayit { ["muvekkil_id"] = muv, ["borclu_ozet"] = "Borçlu", ["dosya_id"] = Dosya(muv: muv, ozel: 1) }, null, [Asil(1000)]);
        Hkp.Olarak(app, stajyer, () => Assert.Throws<Hata>(() => Hkp.BagliKayitDenetle(app, new Kayit { ["icra_takip_id"] = takip })));

        // Power of attorney: invalid once its end date passes, and marked expired when saved again.
        var vek = Yaz("vekaletname", new Kayit { ["muvekkil_id"] = muv, ["durum"] = "gecerli", ["sure_bitis"] = Tr.TarihEkle(Tr.Bugun(), 1, "day") });
        Assert.True(Hkp.GecerliVekaletname(app, muv));
        app.Db.Guncelle("vekaletname", new Kayit { ["sure_bitis"] = Tr.TarihEkle(Tr.Bugun(), -1, "day") }, vek);
        Assert.False(Hkp.GecerliVekaletname(app, muv));
        Yaz("vekaletname", new Kayit { ["noter"] = "Ankara 5. Noterliği" }, vek);
        Assert.Equal("suresi_doldu", B("vekaletname", vek).Metin("durum"));

        // A completed task is stamped and moves the file's last action; reopening clears the stamp.
        var g = Yaz("gorev", new Kayit { ["baslik"] = "Harç", ["dosya_id"] = dosya, ["atanan"] = av.Id, ["durum"] = "tamamlandi" });
        Assert.Equal((Tr.Bugun(), Tr.Bugun()), (Hkp.Gun(B("gorev", g).Metin("tamamlanma")), B("dosya", dosya).Metin("son_islem_tarihi")));
        Yaz("gorev", new Kayit { ["durum"] = "devam" }, g);
        Assert.True(B("gorev", g).Bos("tamamlanma"));

        // A changed summary records its approver (a later unrelated save keeps it); closing a file closes its stage.
        Hkp.Olarak(app, av, () => Yaz("dosya", new Kayit { ["durum_ozeti"] = "Bilirkişi raporu bekleniyor." }, dosya));
        Yaz("dosya", new Kayit { ["durum"] = "kapandi" }, dosya);
        var d = B("dosya", dosya);
        Assert.Equal((av.Id, false, "kapandi"), (d.Tam("ozet_onaylayan"), d.Bos("ozet_onay_tarihi"), d.Metin("asama")));
    }
}
