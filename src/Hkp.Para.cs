using CY.Veri;

namespace HukukPusula;

// Money (collections with VAT and withholding, fee agreements, time billing, advance wallet).
public static partial class Hkp
{
    // Fields of a billed time entry that may no longer change (the amount is already on an invoice).
    static readonly string[] FaturaKilitli = ["sure_dakika", "saatlik_ucret", "tutar", "faturalanabilir", "faturalandi", "tarih", "dosya_id", "muvekkil_id"];

    // Open = billable and not yet billed, as in HkpRaporlar.ZamanGrubu.
    const string AcikZaman = " WHERE muvekkil_id = ? AND faturalanabilir = 1 AND COALESCE(faturalandi, 0) <> 1 AND tarih >= ? AND tarih <= ?";

    public static Kayit TahsilatKaydetOnce(Uygulama app, Kayit k, Kayit? eski)
    {
        // Client and file come from the instalment's contract, else the enforcement case, else the file.
        var kaynak = !k.Bos("ucret_taksit_id") ? app.Db.Satir("SELECT s.muvekkil_id, s.dosya_id FROM ucret_taksit t JOIN ucret_sozlesmesi s ON s.id = t.ucret_sozlesmesi_id WHERE t.id = ?", k.Tam("ucret_taksit_id"))
            : !k.Bos("icra_takip_id") ? app.Db.Satir("SELECT muvekkil_id, dosya_id FROM icra_takip WHERE id = ?", k.Tam("icra_takip_id"))
            : !k.Bos("dosya_id") ? app.Db.Satir("SELECT muvekkil_id, id AS dosya_id FROM dosya WHERE id = ?", k.Tam("dosya_id")) : null;
        // A link moved on an update brings its own client and file.
        var bagDegisti = eski != null && new[] { "ucret_taksit_id", "icra_takip_id", "dosya_id" }.Any(a => k.Tam(a) != eski.Tam(a));
        foreach (var a in new[] { "muvekkil_id", "dosya_id" })
            if (kaynak != null && (k.Bos(a) || bagDegisti)) k[a] = kaynak[a];
        // An undated collection would fall out of the case's collected total.
        if (k.Bos("tarih")) k["tarih"] = Tr.Bugun();
        if (!k.Bos("esmm_no") && k.Bos("esmm_tarihi")) k["esmm_tarihi"] = k["tarih"];

        // Fees (and the opposing party's fee, paid to the lawyer) need an e-SMM; advances and
        // enforcement money carry no tax even when a rate was sent.
        var tur = k.Metin("tur");
        var ucret = UcretTurleri.Contains(tur);
        var smm = ucret || tur == "karsi_vekalet_ucreti";
        decimal kdv = 0, stopaj = 0;
        // The edit form sends the stored rates back: after a change of type or client they are
        // worked out again, unless the user changed the rate itself.
        var yeniden = eski != null && (tur != eski.Metin("tur") || k.Tam("muvekkil_id") != eski.Tam("muvekkil_id"));
        bool Secilmis(string a) => !k.Bos(a) && !(yeniden && k.Ondalik(a) == eski!.Ondalik(a));
        if (smm)
        {
            kdv = Secilmis("kdv_orani") ? k.Ondalik("kdv_orani") : app.SektorAyarOndalik("kdv_orani", 20m);
            // Withholding only when the client itself is a withholding agent.
            stopaj = Secilmis("stopaj_orani") ? k.Ondalik("stopaj_orani")
                : ucret && app.Db.DegerTam("SELECT tevkifat_sorumlusu_mu FROM muvekkil WHERE id = ?", k.Tam("muvekkil_id")) == 1
                    ? app.SektorAyarOndalik("stopaj_orani", 20m) : 0m;
        }
        var m = MakbuzHesapla(k.Ondalik("brut_tutar"), kdv, stopaj);
        k["smm_gerekli"] = smm ? 1 : 0;
        k["kdv_orani"] = kdv;
        k["stopaj_orani"] = stopaj;
        k["kdv_tutari"] = m.Kdv;
        k["stopaj_tutari"] = m.Stopaj;
        k["net_tahsil"] = m.Net;
        return k;
    }

    // Works from the database, so it serves insert, update (old links too) and delete alike.
    public static void TahsilatYansit(Uygulama app, Kayit k, Kayit? eski)
    {
        Kayit[] ikisi = eski == null ? [k] : [k, eski];
        foreach (var taksit in ikisi.Where(x => !x.Bos("ucret_taksit_id")).Select(x => x.Tam("ucret_taksit_id")).Distinct())
            if (app.Db.DegerTam("SELECT ucret_sozlesmesi_id FROM ucret_taksit WHERE id = ?", taksit) is > 0 and var s)
                SozlesmeTaksitleriYenile(app, s);
        foreach (var takip in ikisi.Where(x => !x.Bos("icra_takip_id")).Select(x => x.Tam("icra_takip_id")).Distinct())
            IcraYenile(app, takip);
    }

    public static Makbuz MakbuzHesapla(decimal brut, decimal kdvOrani, decimal stopajOrani)
    {
        var kdv = Yuvarla(brut * kdvOrani / 100m, 2);
        var stopaj = Yuvarla(brut * stopajOrani / 100m, 2);
        return new Makbuz(brut, kdv, stopaj, brut + kdv - stopaj);
    }

    public static decimal NettenBrute(decimal net, decimal kdvOrani, decimal stopajOrani)
    {
        var bolen = 1m + kdvOrani / 100m - stopajOrani / 100m;
        return bolen <= 0 ? 0m : Yuvarla(net / bolen, 2);
    }

    // Same sources as the client statement: advances − refunds − office-paid expenses charged to the client.
    public static decimal AvansBakiyesi(Uygulama app, long muvekkilId) => Yuvarla(Cevir.Ondalik(app.Db.Deger(
        "SELECT (SELECT COALESCE(SUM(CASE tur WHEN 'masraf_avansi' THEN brut_tutar ELSE -brut_tutar END), 0) FROM tahsilat WHERE muvekkil_id = ? AND tur IN ('masraf_avansi', 'avans_iadesi'))"
        + " - (SELECT COALESCE(SUM(tutar), 0) FROM masraf WHERE muvekkil_id = ? AND muvekkile_yansit = 1 AND COALESCE(odeyen, '') <> 'muvekkil_dogrudan')",
        muvekkilId, muvekkilId)), 2);

    // Due and unpaid instalments + billed time, less fee payments not tied to an instalment (those pay billed time).
    public static decimal UcretAlacagi(Uygulama app, long muvekkilId)
    {
        var bugun = Tr.Bugun();
        var taksit = Cevir.Ondalik(app.Db.Deger("SELECT COALESCE(SUM(MAX(0, t.tutar - COALESCE(t.odenen, 0))), 0) FROM ucret_taksit t"
            + " JOIN ucret_sozlesmesi s ON s.id = t.ucret_sozlesmesi_id WHERE s.muvekkil_id = ? AND t.vade_tarihi <= ?", muvekkilId, bugun));
        var zaman = app.Topla("zaman_kaydi", "tutar", new Kosul { ["muvekkil_id"] = muvekkilId, ["faturalanabilir"] = 1, ["faturalandi"] = 1, ["fatura_tarihi <="] = bugun });
        var odenen = app.Topla("tahsilat", "brut_tutar", new Kosul { ["muvekkil_id"] = muvekkilId, ["tur"] = UcretTurleri, ["ucret_taksit_id"] = null });
        return Math.Max(0m, Yuvarla(taksit + zaman - odenen, 2));
    }

    public static Kayit UcretSozlesmesiKaydetOnce(Uygulama app, Kayit k, Kayit? eski, IEnumerable<Kayit>? kalemler)
    {
        if (k.Bos("durum")) k["durum"] = "aktif";
        var deger = k.Ondalik("dava_degeri");
        var toplam = k.Metin("ucret_turu") switch
        {
            "maktu" => k.Ondalik("maktu_tutar"),
            "nispi" => deger * k.Ondalik("nispi_oran") / 100m,
            "maktu_arti_basari" => k.Ondalik("maktu_tutar") + deger * k.Ondalik("basari_primi_orani") / 100m,
            "saatlik" => k.Ondalik("saatlik_ucret") * k.Ondalik("tahmini_saat"),
            "aylik_danismanlik" => k.Ondalik("aylik_ucret") * AySayisi(k),
            _ => 0m,
        };
        toplam = Yuvarla(toplam, 2);
        var alt = k.Bos("mahkeme_turu") ? 0m : TarifeUcretiHesapla(app, k.Metin("mahkeme_turu"), deger).Ucret;
        // The contract is saved anyway; the note turns the row red. Thresholds as on the fee calculator page.
        var notlar = new List<string>();
        if (alt > 0 && toplam + 0.01m < alt)
            notlar.Add("Ücret AAÜT tarife ücretinin (" + Tr.ParaBicim(alt, "₺") + ") altında; tarifeden az ücret kararlaştırılamaz (Av. K. 164/4).");
        if (deger > 0 && toplam > deger * 0.25m + 0.01m)
            notlar.Add("Ücret dava değerinin %25'ini aşıyor (Av. K. 164/2).");
        k["toplam_ucret"] = toplam;
        k["tarife_alt_sinir"] = alt;
        k["uyari_notu"] = notlar.Count == 0 ? null : string.Join(" ", notlar);
        return k;
    }

    // Months covered from the start to the end date (a whole year when either is missing).
    static int AySayisi(Kayit k)
    {
        var bas = Cevir.Tarih(DoluVeyaNull(k["baslangic_tarihi"]) ?? k.Metin("sozlesme_tarihi"));
        var bit = Cevir.Tarih(k.Metin("bitis_tarihi"));
        if (bas is not { } b || bit is not { } e) return 12;
        e = e.AddDays(1);
        var ay = (e.Year - b.Year) * 12 + e.Month - b.Month + (e.Day > b.Day ? 1 : 0);
        return Math.Max(1, ay);
    }

    // Db writes only: runs from the contract's own KaydetSonra and from TahsilatYansit.
    public static void SozlesmeTaksitleriYenile(Uygulama app, long sozlesmeId)
    {
        app.Db.Sorgu("UPDATE ucret_taksit SET odenen = (SELECT COALESCE(SUM(brut_tutar), 0) FROM tahsilat WHERE ucret_taksit_id = ucret_taksit.id) WHERE ucret_sozlesmesi_id = ?", sozlesmeId);
        app.Db.Sorgu("UPDATE ucret_taksit SET odendi_mi = CASE WHEN tutar > 0 AND odenen + 0.01 >= tutar THEN 1 ELSE 0 END WHERE ucret_sozlesmesi_id = ?", sozlesmeId);
        app.Db.Sorgu("UPDATE ucret_sozlesmesi SET taksit_toplami = (SELECT COALESCE(SUM(tutar), 0) FROM ucret_taksit WHERE ucret_sozlesmesi_id = ?) WHERE id = ?", sozlesmeId, sozlesmeId);
        app.Motor.OnbellekTemizle();
    }

    public static Kayit ZamanKaydetOnce(Uygulama app, Kayit z, Kayit? eski)
    {
        if (eski != null && eski.Tam("faturalandi") == 1 && FaturaKilitli.Any(a => z[a] is string || eski[a] is string
                ? Cevir.Metin(z[a]) != Cevir.Metin(eski[a]) : Cevir.Ondalik(z[a]) != Cevir.Ondalik(eski[a])))
            throw new Hata("Faturalanmış zaman kaydı değiştirilemez.");
        if (!z.Bos("dosya_id")) z["muvekkil_id"] = app.Db.DegerTam("SELECT muvekkil_id FROM dosya WHERE id = ?", z.Tam("dosya_id"));
        if (z.Bos("avukat")) z["avukat"] = Ben(app);
        // An undated entry would never fall in a billing period.
        if (z.Bos("tarih")) z["tarih"] = Tr.Bugun();
        var fatura = z.Bos("faturalanabilir") ? 1L : z.Tam("faturalanabilir");
        z["faturalanabilir"] = fatura;
        z["faturalandi"] = fatura == 1 ? z.Tam("faturalandi") : 0L;
        if (z.Tam("faturalandi") == 1 && z.Bos("fatura_tarihi")) z["fatura_tarihi"] = Tr.Bugun();
        var saat = YuvarlaSaat(z.Tam("sure_dakika"), app.SektorAyarTam("yuvarlama_dk", 6));
        z["yuvarlanmis_saat"] = saat;
        // The rate is fixed on first save: an explicit one wins, then the client's active hourly
        // contract (this file first, then one without a file), then the setting.
        if (z.Bos("saatlik_ucret"))
            z["saatlik_ucret"] = app.Db.Deger("SELECT saatlik_ucret FROM ucret_sozlesmesi WHERE muvekkil_id = ? AND ucret_turu = 'saatlik' AND durum = 'aktif'"
                + " AND saatlik_ucret > 0 AND (dosya_id = ? OR dosya_id IS NULL) ORDER BY dosya_id IS NULL, id DESC LIMIT 1", z.Tam("muvekkil_id"), z.Tam("dosya_id"))
                ?? app.SektorAyarOndalik("varsayilan_saatlik_ucret", 3000m);
        z["tutar"] = fatura == 1 ? Yuvarla(saat * z.Ondalik("saatlik_ucret"), 2) : 0m;
        return z;
    }

    // Minutes rounded up to whole units, in hours.
    public static decimal YuvarlaSaat(long dakika, long birimDakika)
    {
        var birim = Math.Max(1, birimDakika);
        return Math.Ceiling((decimal)dakika / birim) * birim / 60m;
    }

    // Permission is checked by the caller (HkpRaporlar.Faturala); Db writes, so the billed-entry lock does not fire.
    public static FaturaSonucu ZamanFaturala(Uygulama app, long muvekkilId, string bas, string bit)
    {
        var sonuc = new FaturaSonucu(0, 0m, 0m);
        app.Db.Islem(() =>
        {
            var r = app.Db.Satir("SELECT COUNT(*) AS n, COALESCE(SUM(yuvarlanmis_saat), 0) AS saat, COALESCE(SUM(tutar), 0) AS tutar FROM zaman_kaydi" + AcikZaman,
                muvekkilId, bas, bit)!;
            app.Db.Sorgu("UPDATE zaman_kaydi SET faturalandi = 1, fatura_tarihi = ?" + AcikZaman, Tr.Bugun(), muvekkilId, bas, bit);
            sonuc = new FaturaSonucu((int)r.Tam("n"), r.Ondalik("saat"), r.Ondalik("tutar"));
        });
        app.Motor.OnbellekTemizle();
        return sonuc;
    }

    public static ZamanOzeti ZamanOzetiHesapla(Uygulama app, Kosul kosul)
    {
        var liste = app.Listele("zaman_kaydi", kosul + ErisimKosulu(app, "dosya_id"));
        var acik = liste.Where(z => z.Tam("faturalanabilir") == 1 && z.Tam("faturalandi") != 1).ToList();
        return new ZamanOzeti(liste.Sum(z => z.Ondalik("yuvarlanmis_saat")), acik.Sum(z => z.Ondalik("yuvarlanmis_saat")),
            acik.Sum(z => z.Ondalik("tutar")), liste.Count);
    }
}
