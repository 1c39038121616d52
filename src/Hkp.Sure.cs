/*
 * Computes legal deadlines and keeps deadline records (sure_takip) consistent with the documents,
 * hearings and files they depend on. KatalogHazirla seeds the deadline catalogue, holidays and
 * legal interest rates once per Uygulama, and TatilHaritasi caches the holiday table per Uygulama.
 * SureHesapla adds the period to the start date, moves a weekend or full-day holiday to the next
 * working day and applies the judicial-recess extension, recording each step as explanatory text.
 * SureKaydetOnce uses it to fill the computed and effective last days and enforces the two-lawyer
 * approval rule, while the document and hearing hooks create or update their linked deadline
 * records and preparation tasks.
 */
using System.Runtime.CompilerServices;
using CY.Veri;

namespace HukukPusula;

/// <summary>Süre kataloğu, tatil haritası, süre motoru, dört göz onayı, evrak tebliği ve duruşma kancaları.</summary>
public static partial class Hkp
{
    // Uygulama başına: katalog hazır mı ve tatil haritası; demo ve testler ayrı veritabanlarında çalışır.
    sealed class SureOnbellegi
    {
        /// <summary>
        /// Set only after seeding has run for this Uygulama.
        /// </summary>
        public bool Hazir;
        public Dictionary<string, (string Ad, bool YarimGun)>? Tatiller;
    }

    /// <summary>
    /// ConditionalWeakTable ties each cache to its Uygulama instance and lets it be collected
    /// together with it.
    /// </summary>
    static readonly ConditionalWeakTable<Uygulama, SureOnbellegi> sureOnbellekleri = new();

    /// <summary>
    /// Uzar is 1 when the period extends in judicial recess. Seeding and SureTanimiKod look rows up
    /// by Kod, so codes must stay unique.
    /// </summary>
    static readonly (string Kod, string Kanun, string Madde, string Ad, int Miktar, string Birim, int Uzar)[] SureKatalogu =
    [
        ("HMK_CEVAP", "hmk", "127", "Cevap dilekçesi süresi", 2, "hafta", 1),
        ("HMK_REPLIK", "hmk", "136", "Cevaba cevap (replik)", 2, "hafta", 1),
        ("HMK_BILIRKISI_ITIRAZ", "hmk", "281", "Bilirkişi raporuna itiraz", 2, "hafta", 1),
        ("HMK_ISTINAF", "hmk", "345", "İstinaf başvuru süresi", 2, "hafta", 1),
        ("IYUK_DAVA", "iyuk", "7", "İdari dava açma süresi", 60, "gun", 1),
        ("IIK_ITIRAZ", "iik", "62", "Ödeme emrine itiraz (ilamsız)", 7, "gun", 0),
        ("IIK_KAMBIYO_ITIRAZ", "iik", "168", "Kambiyo takibinde itiraz", 5, "gun", 0),
    ];

    // Resmî tatiller; arifeler yarım gün (süreyi kaydırmaz). Dinî bayramlar Diyanet takvimine göre.
    static readonly (string Tarih, string Ad, int Yarim)[] Tatiller = TatilListesi();

    /// <summary>
    /// Fixed-date holidays are repeated for every listed year; religious holidays are generated by
    /// Bayram from an eve date.
    /// </summary>
    static (string, string, int)[] TatilListesi()
    {
        var l = new List<(string, string, int)>();
        foreach (var y in new[] { "2025", "2026", "2027" })
        {
            l.Add((y + "-01-01", "Yılbaşı", 0));
            l.Add((y + "-04-23", "Ulusal Egemenlik ve Çocuk Bayramı", 0));
            l.Add((y + "-05-01", "Emek ve Dayanışma Günü", 0));
            l.Add((y + "-05-19", "Atatürk'ü Anma, Gençlik ve Spor Bayramı", 0));
            l.Add((y + "-07-15", "Demokrasi ve Millî Birlik Günü", 0));
            l.Add((y + "-08-30", "Zafer Bayramı", 0));
            // The last field marks a half day: it is shown as a warning but never shifts a
            // deadline.
            l.Add((y + "-10-28", "Cumhuriyet Bayramı arifesi", 1));
            l.Add((y + "-10-29", "Cumhuriyet Bayramı", 0));
        }
        // Adds the eve as a half day and then gun consecutive full days after it.
        void Bayram(string arife, string ad, int gun)
        {
            var t = DateTime.ParseExact(arife, "yyyy-MM-dd", Inv);
            l.Add((arife, ad + " arifesi", 1));
            for (var i = 1; i <= gun; i++) l.Add((TarihMetni(t.AddDays(i)), ad + " " + i + ". gün", 0));
        }
        Bayram("2025-03-29", "Ramazan Bayramı", 3); Bayram("2025-06-05", "Kurban Bayramı", 4);
        Bayram("2026-03-19", "Ramazan Bayramı", 3); Bayram("2026-05-26", "Kurban Bayramı", 4);
        Bayram("2027-03-08", "Ramazan Bayramı", 3); Bayram("2027-05-15", "Kurban Bayramı", 4);
        return l.ToArray();
    }

    /// <summary>
    /// GetOrCreateValue creates an empty cache the first time an Uygulama is seen.
    /// </summary>
    static SureOnbellegi SureOnbellek(Uygulama app) => sureOnbellekleri.GetOrCreateValue(app);

    // Eksik satırları ekler, kullanıcının düzelttiği satıra dokunmaz; oturum yokken de çalışır (sessiz kayıt).
    public static void KatalogHazirla(Uygulama app)
    {
        var o = SureOnbellek(app);
        // The flag lives in memory, so every new Uygulama checks the tables again once and then
        // skips.
        if (o.Hazir) return;
        var s = KaydetSecenek.SessizSecenek;
        app.Db.Islem(() =>
        {
            foreach (var t in SureKatalogu)
                if (app.Db.DegerTam("SELECT COUNT(*) FROM sure_tanimi WHERE kod = ?", t.Kod) == 0)
                    app.Kaydet("sure_tanimi", new Kayit
                    {
                        ["kod"] = t.Kod, ["kanun"] = t.Kanun, ["madde"] = t.Madde, ["ad"] = t.Ad, ["miktar"] = t.Miktar,
                        ["birim"] = t.Birim, ["aktif"] = 1, ["adli_tatilde_uzar"] = t.Uzar,
                    }, null, null, s);
            // Bir yıl ancak hiç satırı yoksa doldurulur: kullanıcının sildiği gün geri gelmez.
            foreach (var yil in Tatiller.GroupBy(t => t.Tarih[..4]))
                if (app.Db.DegerTam("SELECT COUNT(*) FROM tatil_gunu WHERE yil = ?", long.Parse(yil.Key, Inv)) == 0)
                    foreach (var t in yil)
                        app.Kaydet("tatil_gunu", new Kayit { ["tarih"] = t.Tarih, ["ad"] = t.Ad, ["yarim_gun"] = t.Yarim }, null, null, s);
            // Yasal faiz (3095 s. K. md. 1); ticari avans ve reeskont bantlarını kullanıcı girer.
            if (app.Db.DegerTam("SELECT COUNT(*) FROM faiz_orani WHERE faiz_turu = ?", "yasal") == 0)
                foreach (var (bas, oran) in new[] { ("2006-01-01", 9m), ("2024-06-01", 24m) })
                    app.Kaydet("faiz_orani", new Kayit
                    {
                        ["faiz_turu"] = "yasal", ["baslangic_tarihi"] = bas, ["yillik_oran"] = oran, ["kaynak"] = "3095 sayılı Kanun md. 1",
                    }, null, null, s);
        });
        // Hazir is set after seeding, then the holiday map is rebuilt so the seeded rows are
        // visible.
        o.Hazir = true;
        TatilHaritasi(app, true);
    }

    /// <summary>
    /// Built lazily from tatil_gunu. Rows whose date Gun cannot normalise are skipped, and for a
    /// repeated date the last row read wins.
    /// </summary>
    public static IReadOnlyDictionary<string, (string Ad, bool YarimGun)> TatilHaritasi(Uygulama app, bool yenile = false)
    {
        var o = SureOnbellek(app);
        if (o.Tatiller == null || yenile)
        {
            var h = new Dictionary<string, (string Ad, bool YarimGun)>();
            foreach (var r in app.Db.Satirlar("SELECT tarih, ad, yarim_gun FROM tatil_gunu"))
                if (Gun(r.Metin("tarih")) is { Length: > 0 } g) h[g] = (r.Metin("ad"), r.Tam("yarim_gun") != 0);
            o.Tatiller = h;
        }
        return o.Tatiller;
    }

    public static Kayit? SureTanimiKod(Uygulama app, string kod)
    {
        // The catalogue is ensured first so a known code resolves even in a fresh database; among
        // duplicates the lowest id wins.
        KatalogHazirla(app);
        return app.Listele("sure_tanimi", new Kosul { ["kod"] = kod }, "id ASC", 1).FirstOrDefault();
    }

    // Tam gün tatil ya da hafta sonu mu (arife yarım günü iş günü sayılır).
    static string? TatilNedeni(IReadOnlyDictionary<string, (string Ad, bool YarimGun)> tatil, DateTime t) =>
        t.DayOfWeek is DayOfWeek.Saturday or DayOfWeek.Sunday ? "hafta sonu"
        : tatil.TryGetValue(TarihMetni(t), out var g) && !g.YarimGun ? "resmî tatil (" + g.Ad + ")" : null;

    /// <summary>
    /// Formats a date with its weekday for the step text.
    /// </summary>
    static string Gunlu(DateTime t) => TarihGunlu(TarihMetni(t));

    public static SureSonucu SureHesapla(Uygulama app, string baslangic, int miktar, string birim, bool adliTatildeUzar, int uzatmaGun, bool dosyaTabi)
    {
        var tatil = TatilHaritasi(app);
        var adim = new List<string>();
        var uyari = new List<string>();
        var bas = TarihNesne(Gun(baslangic));
        adim.Add("Başlangıç: " + Gunlu(bas) + "; başlangıç günü sayılmaz (HMK 92/1).");
        // Weeks become multiples of 7 days; AddMonths and AddYears clamp to the last day of a
        // shorter month. Any unit other than these is counted in days.
        var son = birim switch { "hafta" => bas.AddDays(7 * miktar), "ay" => bas.AddMonths(miktar), "yil" => bas.AddYears(miktar), _ => bas.AddDays(miktar) };
        adim.Add(miktar + " " + Etiket(SureBirimleri, birim) + " eklenince " + Gunlu(son)
            + (birim is "hafta" or "ay" or "yil" ? " (HMK 92/2: karşılık gelen gün; ayda yoksa ayın son günü)." : "."));

        // Moves forward day by day while the day is a weekend or a full holiday; a Saturday end
        // lands on Monday, or later if Monday is a holiday.
        DateTime IsGunu(DateTime t)
        {
            var nedenler = new List<string>();
            for (string? n; (n = TatilNedeni(tatil, t)) != null; t = t.AddDays(1)) nedenler.Add(Gunlu(t) + " " + n);
            if (nedenler.Count > 0) adim.Add("HMK 93: " + string.Join(", ", nedenler) + "; son gün ilk iş gününe kayar: " + Gunlu(t) + ".");
            return t;
        }

        son = IsGunu(son);
        // The recess check runs after the working-day shift; last days in August, or from July 20
        // onward, count as falling in recess.
        if (son.Month == 8 || son.Month == 7 && son.Day >= 20)
        {
            if (adliTatildeUzar && dosyaTabi)
            {
                // Counts uzatmaGun days from the last day of August; the result is shifted again
                // if it is not a working day.
                son = new DateTime(son.Year, 8, 31).AddDays(uzatmaGun);
                adim.Add("HMK 104: son gün adli tatile (20.07–31.08) rastlıyor; tatilin bitiminden itibaren " + uzatmaGun + " gün uzar: " + Gunlu(son) + ".");
                son = IsGunu(son);
            }
            else adim.Add("Adli tatil: son gün tatile rastlıyor ama " + (adliTatildeUzar ? "dosya adli tatile tabi değil" : "bu süre adli tatilde uzamaz") + "; uzatma yok.");
        }
        var sonMetin = TarihMetni(son);
        // A half-day last day only adds a warning and is not moved.
        if (tatil.TryGetValue(sonMetin, out var a) && a.YarimGun)
            uyari.Add(Gunlu(son) + " " + a.Ad + ": yarım gün (arife); süre kaymaz, işlemi öğleden önce yapın.");
        // When the holiday map has no entry in the last day's year, a warning notes that holidays
        // were ignored.
        if (!tatil.Keys.Any(k => k.StartsWith(sonMetin[..4], StringComparison.Ordinal)))
            uyari.Add(sonMetin[..4] + " yılı için tatil tablosu boş; resmî tatiller hesaba katılmadı.");
        adim.AddRange(uyari.Select(u => "UYARI: " + u));
        adim.Add("SONUÇ: Son gün " + Gunlu(son));
        return new SureSonucu(sonMetin, adim, uyari);
    }

    public static SureSonucu TanimlaHesapla(Uygulama app, Kayit tanim, string baslangic, bool dosyaTabi)
    {
        var kanun = tanim.Metin("kanun");
        // Definitions under cmk extend 3 days in recess and all others 7; the basis line is
        // inserted first among the steps.
        var s = SureHesapla(app, baslangic, (int)tanim.Tam("miktar"), tanim.Metin("birim"), tanim.Tam("adli_tatilde_uzar") != 0, kanun == "cmk" ? 3 : 7, dosyaTabi);
        s.Adimlar.Insert(0, "Dayanak: " + Etiket(Kanunlar, kanun) + " md. " + tanim.Metin("madde") + " — " + tanim.Metin("ad") + ": "
            + tanim.Tam("miktar") + " " + Etiket(SureBirimleri, tanim.Metin("birim")));
        return s;
    }

    // Değişince onayın düştüğü ve hesabın yenilendiği dayanak alanları.
    static readonly string[] SureDayanaklari = ["baslangic_tarihi", "manuel_son_gun", "sure_tanimi_id", "hakim_suresi", "dosya_id", "hakim_suresi_birim", "baslangic_olayi"];

    public static Kayit SureKaydetOnce(Uygulama app, Kayit k, Kayit? eski)
    {
        // Without a file, the first linked proceeding, document or hearing that has one supplies
        // it.
        if (k.Bos("dosya_id"))
            foreach (var t in new[] { "icra_takip", "evrak", "durusma" })
                if (!k.Bos(t + "_id") && app.Db.DegerTam("SELECT dosya_id FROM " + t + " WHERE id = ?", k.Tam(t + "_id")) is var d and > 0)
                { k["dosya_id"] = d; break; }
        var dosya = k.Bos("dosya_id") ? null : app.Bul("dosya", k.Tam("dosya_id"));
        if (k.Bos("durum")) k["durum"] = "bekliyor";
        if (k.Bos("sorumlu"))
        {
            // The responsible lawyer defaults to the file's lawyer, then to the current user, and
            // is stored as null if both are zero.
            long s = dosya?.Tam("sorumlu_avukat") ?? 0;
            if (s == 0) s = Ben(app);
            k["sorumlu"] = s != 0 ? s : null;
        }
        long sorumlu = k.Tam("sorumlu");
        // The checker defaults through Kontrolcu; a checker equal to the responsible lawyer aborts
        // the save.
        if (k.Bos("kontrol_eden")) k["kontrol_eden"] = Kontrolcu(app, sorumlu, dosya);
        if (sorumlu != 0 && k.Tam("kontrol_eden") == sorumlu)
            throw new Hata("Kontrol eden avukat sürenin sorumlusu olamaz (dört göz).");

        // The approval checks run only when approval switches on in this save, not when an already
        // approved record is saved again.
        if (k.Tam("kontrol_onayi") == 1 && (eski == null || eski.Tam("kontrol_onayi") != 1))
        {
            if (!AvukatRolleri.Contains(app.Kimlik.Rol ?? "")) throw new Hata("Süre onayını yalnızca avukat verebilir.");
            // Both the current and the previous responsible lawyer are refused, so reassigning in
            // the same save does not let the old owner approve.
            if (Ben(app) == sorumlu || Ben(app) == eski?.Tam("sorumlu")) throw new Hata("Sürenin sorumlusu kendi süresini onaylayamaz.");
            k["onaylayan"] = Ben(app);
            k["onay_tarihi"] = Tr.Simdi();
        }
        // Dayanak değişince hesap yenilenir ve onay düşer (aynı kayıttaki onaydan önce gelir).
        static string Norm(Kayit r, string a) => a.EndsWith("_id") || a == "hakim_suresi" ? r.Tam(a).ToString(Inv)
            : a is "baslangic_tarihi" or "manuel_son_gun" ? Gun(r.Metin(a)) : r.Metin(a);
        // Values are normalised before comparison, so an id stored as text or a date with a time
        // part does not count as a change.
        bool degisti = eski != null && SureDayanaklari.Any(a => Norm(k, a) != Norm(eski, a));
        if (degisti) k["kontrol_onayi"] = 0;
        // Whenever approval is off, the approver and approval time are cleared with it.
        if (k.Tam("kontrol_onayi") == 0) { k["onaylayan"] = null; k["onay_tarihi"] = null; }

        // Recomputes for a new record, a changed basis or a missing computed day, provided there
        // is a start date.
        if ((eski == null || degisti || k.Bos("hesaplanan_son_gun")) && !k.Bos("baslangic_tarihi"))
        {
            // A deadline without a file is treated as subject to recess.
            bool tabi = dosya == null || dosya.Tam("adli_tatile_tabi") != 0;
            var tanim = k.Bos("sure_tanimi_id") ? null : app.Bul("sure_tanimi", k.Tam("sure_tanimi_id"));
            SureSonucu? r = null;
            // A catalogue definition takes precedence over a judge-set period; with neither, the
            // earlier computed day is kept.
            if (tanim != null)
            {
                r = TanimlaHesapla(app, tanim, k.Metin("baslangic_tarihi"), tabi);
                k["sure_adi"] = tanim.Metin("ad");
            }
            else if (k.Tam("hakim_suresi") > 0)
            {
                var birim = DoluVeyaNull(k["hakim_suresi_birim"]) ?? "gun";
                // A judge-set period always extends in recess, by 3 days when the file type is
                // ceza and 7 otherwise.
                r = SureHesapla(app, k.Metin("baslangic_tarihi"), (int)k.Tam("hakim_suresi"), birim, true, dosya?.Metin("tur") == "ceza" ? 3 : 7, tabi);
                k["sure_adi"] = DoluVeyaNull(k["aciklama"]) ?? "Hâkim süresi: " + k.Tam("hakim_suresi") + " " + Etiket(SureBirimleri, birim);
            }
            if (r != null)
            {
                k["hesaplanan_son_gun"] = r.SonGun;
                k["hesap_gerekcesi"] = string.Join("\n", r.Adimlar);
            }
        }
        // A manual last day overrides the computed one.
        k["gecerli_son_gun"] = DoluVeyaNull(k["manuel_son_gun"]) ?? DoluVeyaNull(k["hesaplanan_son_gun"]);
        // The completion date is stamped on first completion, kept on later saves, and cleared if
        // the status leaves tamamlandi.
        k["tamamlanma_tarihi"] = k.Metin("durum") == "tamamlandi" ? DoluVeyaNull(k["tamamlanma_tarihi"]) ?? Tr.Bugun() : null;
        return k;
    }

    // Varsayılan ikinci avukat: dosyanın yardımcısı, sonra dosyanın sorumlusu, sonra ilk başka avukat.
    public static long? Kontrolcu(Uygulama app, long sorumlu, Kayit? dosya)
    {
        // Avukatlar supplies the lawyer list; its key order decides the last-resort pick below.
        var avukatlar = Avukatlar(app);
        long y = dosya?.Tam("yardimci_avukat") ?? 0, s = dosya?.Tam("sorumlu_avukat") ?? 0;
        // The assistant is used only if still listed as a lawyer; the file's responsible lawyer is
        // returned without that check.
        if (y != 0 && y != sorumlu && avukatlar.ContainsKey(y)) return y;
        if (s != 0 && s != sorumlu) return s;
        foreach (var id in avukatlar.Keys) if (id != sorumlu) return id;
        // Null when no other lawyer exists.
        return null;
    }

    // Eşikler SureRengi ile aynı: en çok 1 gün kırmızı, 2-7 gün sarı.
    public static (string Metin, string Renk)? KalanBilgisi(string? sonGun, string durum)
    {
        if (string.IsNullOrWhiteSpace(sonGun)) return null;
        if (durum == "tamamlandi") return ("Tamamlandı", "yesil");
        if (durum == "kacirildi") return ("Kaçırıldı", "kirmizi");
        if (durum != "bekliyor") return (Etiket(SureDurumlari, durum), "gri");
        // n counts days from today to the last day: 3 shows "3 gün kaldı" in yellow, 10 in blue,
        // and −2 "2 gün geçti" in red.
        var n = Tr.GunFarki(Tr.Bugun(), sonGun);
        return n < 0 ? (-n + " gün geçti", "kirmizi") : n == 0 ? ("Bugün son gün", "kirmizi") : n == 1 ? ("Yarın son gün", "kirmizi")
            : (n + " gün kaldı", n <= 7 ? "sari" : "mavi");
    }

    public static OrderedDictionary<long, string> DosyaSecenekleri(Uygulama app, bool kapaliDahil)
    {
        // Starts from the user's access condition; closed files are excluded unless kapaliDahil is
        // set.
        var kosul = ErisimKosulu(app, "id");
        if (!kapaliDahil) kosul["durum"] = new[] { "acik", "beklemede" };
        var r = new OrderedDictionary<long, string>();
        // Newest files first, at most 1000.
        foreach (var d in app.Listele("dosya", kosul, "acilis_tarihi DESC", 1000)) r[d.Id] = app.GorunumAdi("dosya", d);
        return r;
    }

    public static Kayit EvrakKaydetOnce(Uygulama app, Kayit e, Kayit? eski)
    {
        var ulasma = Gun(e.Metin("ulasma_tarihi"));
        if (ulasma.Length > 0)
        {
            // e-Tebligat: ulaştığı günden sonraki 5. gün tebliğ sayılır; girilen tebliğ tarihi ancak ulaşma/yol değişince ezilir
            // (elden/postaya düzeltilen evrakta eski +5 gün kalırsa süre geç biter).
            bool degisti = eski != null && (Gun(eski.Metin("ulasma_tarihi")) != ulasma || eski.Metin("teblig_yolu") != e.Metin("teblig_yolu"));
            // Example: an electronic notice reached on the 10th of a month gets a service date of
            // the 15th, while a postal one reached the same day keeps the 10th.
            if (e.Metin("teblig_yolu") is "uets_e_tebligat" or "kep" && (e.Bos("teblig_tarihi") || degisti))
                e["teblig_tarihi"] = TarihMetni(TarihNesne(ulasma).AddDays(5));
            else if (e.Bos("teblig_tarihi") || degisti) e["teblig_tarihi"] = ulasma;
        }
        // A definition is inferred only when none is chosen; unknown document types leave it
        // empty, so no deadline record is opened later.
        if (e.Tam("sure_dogurur_mu") == 1 && e.Bos("sure_tanimi_id"))
        {
            var kod = e.Metin("tur") switch
            {
                "gerekceli_karar" => "HMK_ISTINAF", "dava_dilekcesi" => "HMK_CEVAP", "cevap" => "HMK_REPLIK",
                "bilirkisi_raporu" => "HMK_BILIRKISI_ITIRAZ", "idari_islem" => "IYUK_DAVA", _ => null,
            };
            if (kod != null) e["sure_tanimi_id"] = SureTanimiKod(app, kod)?.Id;
        }
        return e;
    }

    // Tebliğ edilen, süre doğuran evrak kendi süre kaydını açar; kontrol eden SureKaydetOnce'ta atanır.
    public static void EvrakKaydetSonra(Uygulama app, Kayit e)
    {
        // A record is opened only for a served, deadline-creating document with a definition.
        if (e.Tam("sure_dogurur_mu") != 1 || e.Bos("teblig_tarihi") || e.Bos("sure_tanimi_id")) return;
        var mevcut = app.Listele("sure_takip", new Kosul { ["evrak_id"] = e.Id }, "id ASC", 1).FirstOrDefault();
        // One record per document. A waiting record follows later changes to the service date or
        // definition; finished records are left alone.
        if (mevcut == null)
            app.Kaydet("sure_takip", new Kayit
            {
                ["dosya_id"] = e["dosya_id"], ["evrak_id"] = e.Id, ["sure_tanimi_id"] = e.Tam("sure_tanimi_id"), ["baslangic_olayi"] = "teblig",
                ["baslangic_tarihi"] = Gun(e.Metin("teblig_tarihi")), ["durum"] = "bekliyor", ["aciklama"] = DoluVeyaNull(Tr.Kisalt(e.Metin("ozet"), 200)),
            }, null, null, KaydetSecenek.SessizSecenek);
        else if (mevcut.Metin("durum") == "bekliyor" && (Gun(mevcut.Metin("baslangic_tarihi")) != Gun(e.Metin("teblig_tarihi")) || mevcut.Tam("sure_tanimi_id") != e.Tam("sure_tanimi_id")))
            app.Kaydet("sure_takip", new Kayit { ["baslangic_tarihi"] = Gun(e.Metin("teblig_tarihi")), ["sure_tanimi_id"] = e.Tam("sure_tanimi_id") },
                mevcut.Id, null, KaydetSecenek.SessizSecenek);
    }

    public static Kayit DurusmaKaydetOnce(Uygulama app, Kayit k, Kayit? eski)
    {
        if (k.Bos("sonuc")) k["sonuc"] = "bekliyor";
        // Moving the hearing time resets the client-informed flag.
        if (eski != null && eski.Metin("tarih_saat") != k.Metin("tarih_saat")) k["muvekkil_bilgilendirildi"] = 0;
        // Çakışma yalnızca uyarılır, kaydı engellemez.
        if (k.Metin("sonuc") == "bekliyor" && !k.Bos("katilacak") && app.Db.DegerTam(
                "SELECT COUNT(*) FROM durusma WHERE katilacak = ? AND sonuc = 'bekliyor' AND id <> ? AND substr(tarih_saat, 1, 10) = ?",
                k.Tam("katilacak"), k.Id, Gun(k.Metin("tarih_saat"))) > 0)
            app.Bildir("uyari", app.KullaniciAdi(k.Tam("katilacak")) + " için " + Tr.TarihBicim(Gun(k.Metin("tarih_saat"))) + " gününde başka bir duruşma var (çakışma).");
        return k;
    }

    public static void DurusmaKaydetSonra(Uygulama app, Kayit k, Kayit? eski)
    {
        var s = KaydetSecenek.SessizSecenek;
        var dosya = k.Bos("dosya_id") ? null : app.Bul("dosya", k.Tam("dosya_id"));
        var sonraki = k.Metin("sonraki_durusma");
        // The next hearing is created once per file and exact date-time; that save runs these
        // hooks again, so it gets its own preparation task.
        if (sonraki.Length > 0 && app.Say("durusma", new Kosul { ["dosya_id"] = k["dosya_id"], ["tarih_saat"] = sonraki }) == 0)
            app.Kaydet("durusma", new Kayit
            {
                ["dosya_id"] = k["dosya_id"], ["tur"] = "durusma", ["tarih_saat"] = sonraki, ["yer_salon"] = k["yer_salon"],
                ["katilacak"] = k["katilacak"], ["yedek_katilimci"] = k["yedek_katilimci"], ["sonuc"] = "bekliyor", ["muvekkil_bilgilendirildi"] = 0,
            }, null, null, s);

        // Bekleyen ileri tarihli duruşmaya (sonraki duruşma da bu kancadan geçer) önceki iş günü 17:00'de hazırlık görevi.
        var gun = Gun(k.Metin("tarih_saat"));
        // Tasks are made only for pending hearings today or later, and only when the hearing is
        // new or its time changed.
        if (k.Metin("sonuc") == "bekliyor" && gun.Length > 0 && string.CompareOrdinal(gun, Tr.Bugun()) >= 0
            && (eski == null || eski.Metin("tarih_saat") != k.Metin("tarih_saat")))
        {
            var tatil = TatilHaritasi(app);
            // Steps back from the day before the hearing past weekends and full holidays, so a
            // Monday hearing gets a Friday task.
            var t = TarihNesne(gun).AddDays(-1);
            while (TatilNedeni(tatil, t) != null) t = t.AddDays(-1);
            var sonTarih = TarihMetni(t) + " 17:00:00";
            // Deduplicated by file, task type and due time.
            if (app.Say("gorev", new Kosul { ["dosya_id"] = k["dosya_id"], ["tur"] = "durusma_hazirligi", ["son_tarih"] = sonTarih }) == 0)
            {
                // The assignee is the attending lawyer, else the file's lawyer; the assigner falls
                // back to the assignee when there is no current user.
                var atanan = k.TamVeyaNull("katilacak") ?? dosya?.TamVeyaNull("sorumlu_avukat");
                app.Kaydet("gorev", new Kayit
                {
                    ["baslik"] = "Duruşma hazırlığı — " + Tr.TarihSaatBicim(k["tarih_saat"]), ["dosya_id"] = k["dosya_id"], ["tur"] = "durusma_hazirligi",
                    ["atanan"] = atanan, ["atayan"] = Ben(app) != 0 ? Ben(app) : atanan, ["son_tarih"] = sonTarih, ["oncelik"] = "normal", ["durum"] = "yapilacak",
                }, null, null, s);
            }
        }

        // Ara kararda verilen kesin süre, duruşmaya bağlı süre kaydı olur.
        if (k.Tam("ara_karar_suresi") <= 0) return;
        // One deadline record per hearing; it is updated only when the period or the hearing day
        // changes.
        var mevcut = app.Listele("sure_takip", new Kosul { ["durusma_id"] = k.Id }, "id ASC", 1).FirstOrDefault();
        if (mevcut == null)
            app.Kaydet("sure_takip", new Kayit
            {
                ["dosya_id"] = k["dosya_id"], ["durusma_id"] = k.Id, ["baslangic_olayi"] = "ara_karar", ["baslangic_tarihi"] = gun,
                ["hakim_suresi"] = k.Tam("ara_karar_suresi"), ["hakim_suresi_birim"] = "gun",
                ["sorumlu"] = dosya?.TamVeyaNull("sorumlu_avukat") ?? k.TamVeyaNull("katilacak"),
                ["aciklama"] = DoluVeyaNull(Tr.Kisalt(k.Metin("ara_karar"), 200)), ["durum"] = "bekliyor",
            }, null, null, s);
        else if (mevcut.Tam("hakim_suresi") != k.Tam("ara_karar_suresi") || Gun(mevcut.Metin("baslangic_tarihi")) != gun)
            app.Kaydet("sure_takip", new Kayit { ["hakim_suresi"] = k.Tam("ara_karar_suresi"), ["baslangic_tarihi"] = gun }, mevcut.Id, null, s);
    }

    // Dosyanın son işlem tarihi yalnız ileri gider; kancaları yeniden çalıştırmamak için doğrudan yazılır.
    public static void SonIslem(Uygulama app, long dosyaId, string? tarih)
    {
        var g = Gun(tarih);
        if (dosyaId <= 0 || g.Length == 0) return;
        // The UPDATE compares the normalised date text and treats an empty or null stored value as
        // missing, so an earlier date leaves the field unchanged.
        app.Db.Sorgu("UPDATE dosya SET son_islem_tarihi = ? WHERE id = ? AND (son_islem_tarihi IS NULL OR son_islem_tarihi = '' OR son_islem_tarihi < ?)", g, dosyaId, g);
        app.Motor.OnbellekTemizle();
    }
}
