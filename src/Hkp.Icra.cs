/*
 * Handles enforcement proceedings (icra_takip). The save hooks clean up the record, move its stage
 * forward, open an office file, a debtor party and an objection-period record, and then call
 * IcraYenile. IcraYenile runs IcraHesap and writes the resulting totals straight back onto the
 * card. IcraHesap builds the cover calculation from the claim items, the interest-rate periods,
 * and the expenses and collections dated up to the calculation date, applying each collection
 * across the Kovalar buckets while accruing interest between collections. The tariff helpers turn
 * the fee scales, which settings can override, into attorney fees; the expense hooks refresh the
 * affected cards, and CsvCoz splits pasted tabular text.
 */
using System.Text;
using CY.Veri;

namespace HukukPusula;

/// <summary>İcra: kapak hesabı, takip ve masraf kancaları, AAÜT tarifesi, kesinleşme adayları, CSV çözümü.</summary>
public static partial class Hkp
{
    // Aşamalar yalnız ileri gider; elle verilmiş daha ileri bir aşama korunur.
    static readonly string[] AsamaSirasi = ["acildi", "odeme_emri_gonderildi", "teblig_edildi", "itiraz_edildi", "kesinlesti", "haciz", "tahsil", "kapandi"];
    /// <summary>
    /// Payment buckets in allocation order. IcraHesap applies each collection in this order and
    /// builds the Odenen and Kalanlar dictionaries from it, so reordering changes which debt a
    /// payment settles first.
    /// </summary>
    static readonly string[] Kovalar = ["masraf", "vekalet", "faiz", "feri", "asil"];
    /// <summary>
    /// Start-event key shared by the objection-period record created in IcraKaydetSonra and the
    /// lookups in KesinlesmeAdaylari; both searches depend on the same value.
    /// </summary>
    const string ItirazOlayi = "odeme_emri_teblig";

    // ── Takip kancaları ─────────────────────────────────────────────────
    public static Kayit IcraKaydetOnce(Uygulama app, Kayit k, Kayit? eski, IEnumerable<Kayit>? kalemler)
    {
        // Defaults are filled before the file logic below because the new office file copies
        // takip_tarihi as its opening date.
        if (k.Bos("takip_tarihi")) k["takip_tarihi"] = Tr.Bugun();
        if (k.Bos("faiz_turu")) k["faiz_turu"] = "yasal";
        // Mükerrer denetimi (TopluIcraSayfasi.Coz) yalnız rakamlarla karşılaştırır.
        if (!k.Bos("borclu_tckn_vkn")) k["borclu_tckn_vkn"] = new string(k.Metin("borclu_tckn_vkn").Where(char.IsDigit).ToArray());

        // An empty or unknown stage has index -1 in AsamaSirasi, so any filled date field moves it
        // forward.
        var asama = k.Metin("asama");
        // Each filled date implies a minimum stage and the furthest one wins. For example, a
        // stored teblig_edildi with itiraz_tarihi and haciz_tarihi filled ends at haciz, while a
        // stored kesinlesti with only itiraz_tarihi filled stays kesinlesti.
        foreach (var (alan, hedef) in new[] { ("odeme_emri_teblig_tarihi", "teblig_edildi"), ("itiraz_tarihi", "itiraz_edildi"),
                     ("kesinlesme_tarihi", "kesinlesti"), ("haciz_tarihi", "haciz") })
            if (!k.Bos(alan) && Array.IndexOf(AsamaSirasi, hedef) > Array.IndexOf(AsamaSirasi, asama)) asama = hedef;
        // An empty stage with no date fields is left untouched rather than written back as empty.
        if (asama.Length > 0) k["asama"] = asama;

        // Only a proceeding without a file gets a new one; its id is stored on k, so the takip row
        // is written already linked.
        if (k.Bos("dosya_id"))
        {
            var muvekkil = app.Bul("muvekkil", k.Tam("muvekkil_id"));
            // The responsible lawyer falls back to the current user through Ben when the client
            // has none; a zero result is stored as null below.
            var sorumlu = muvekkil?.TamVeyaNull("sorumlu_avukat") ?? Ben(app);
            k["dosya_id"] = app.Kaydet("dosya", new Kayit
            {
                ["tur"] = "icra", ["muvekkil_id"] = k.TamVeyaNull("muvekkil_id"), ["konu"] = "İcra takibi — " + k.Metin("borclu_ozet"),
                ["karsi_taraf"] = k.MetinVeyaNull("borclu_ozet"), ["mahkeme_turu"] = "icra_dairesi", ["mahkeme_adi"] = k.MetinVeyaNull("icra_dairesi"),
                ["esas_no"] = k.MetinVeyaNull("esas_no"), ["acilis_tarihi"] = k.Metin("takip_tarihi"), ["durum"] = "acik",
                ["sorumlu_avukat"] = sorumlu == 0 ? null : sorumlu, ["adli_tatile_tabi"] = 0,
            }, null, null, KaydetSecenek.SessizSecenek);
        }
        return k;
    }

    public static void IcraKaydetSonra(Uygulama app, Kayit k, Kayit? eski)
    {
        // Normalised service date; it is empty when no service date is set, and then the new party
        // is marked as waiting.
        var teblig = Gun(k.Metin("odeme_emri_teblig_tarihi"));
        // The debtor party is created only while no party row exists for this proceeding, so later
        // edits to the debtor summary neither add nor update parties.
        if (app.Say("taraf", new Kosul { ["icra_takip_id"] = k.Id }) == 0)
        {
            // The digits-only cleanup in IcraKaydetOnce makes the length test below meaningful: 11
            // digits is taken as a natural person, and any other length, empty included, as a
            // legal entity.
            var no = k.Metin("borclu_tckn_vkn");
            app.Kaydet("taraf", new Kayit
            {
                ["icra_takip_id"] = k.Id, ["dosya_id"] = k.TamVeyaNull("dosya_id"), ["sifat"] = "borclu",
                ["ad_soyad_unvan"] = k.MetinVeyaNull("borclu_ozet"), ["tckn_vkn"] = DoluVeyaNull(no), ["adres"] = k.MetinVeyaNull("borclu_adres"),
                ["tur"] = no.Length == 11 ? "gercek_kisi" : "tuzel_kisi",
                ["tebligat_durumu"] = teblig.Length > 0 ? "teblig_edildi" : "bekliyor", ["tebligat_tarihi"] = DoluVeyaNull(teblig),
            }, null, null, KaydetSecenek.SessizSecenek);
        }

        // İİK 62 (kambiyoda İİK 168) itiraz süresi, ödeme emri tebliğinden başlar.
        if (teblig.Length > 0 && teblig != Gun(eski?.Metin("odeme_emri_teblig_tarihi")))
        {
            // Only one objection-period record is kept per proceeding. An existing one moves to
            // the new service date only while it is still waiting, so finished records keep their
            // original start.
            var mevcut = app.Listele("sure_takip", new Kosul { ["icra_takip_id"] = k.Id, ["baslangic_olayi"] = ItirazOlayi }, "id", 1).FirstOrDefault();
            if (mevcut == null)
            {
                // A takip_turu value beginning with kambiyo selects the kambiyo definition; every
                // other type uses the ordinary objection period.
                var kod = k.Metin("takip_turu").StartsWith("kambiyo", StringComparison.Ordinal) ? "IIK_KAMBIYO_ITIRAZ" : "IIK_ITIRAZ";
                // The description is trimmed of its dash and spaces, so an empty takip_no still
                // leaves a tidy label.
                app.Kaydet("sure_takip", new Kayit
                {
                    ["dosya_id"] = k.TamVeyaNull("dosya_id"), ["icra_takip_id"] = k.Id, ["sure_tanimi_id"] = SureTanimiKod(app, kod)?.Id,
                    ["baslangic_olayi"] = ItirazOlayi, ["baslangic_tarihi"] = teblig,
                    ["sorumlu"] = app.Bul("dosya", k.Tam("dosya_id"))?.TamVeyaNull("sorumlu_avukat"), ["durum"] = "bekliyor",
                    ["aciklama"] = ("Ödeme emrine itiraz süresi — " + k.Metin("takip_no")).TrimEnd(' ', '—'),
                }, null, null, KaydetSecenek.SessizSecenek);
            }
            else if (mevcut.Metin("durum") == "bekliyor")
                app.Kaydet("sure_takip", new Kayit { ["baslangic_tarihi"] = teblig }, mevcut.Id, null, KaydetSecenek.SessizSecenek);
        }
        // Totals are refreshed on every save, after the party and deadline records exist.
        IcraYenile(app, k.Id);
    }

    // Takibe bağlı kayıtlar ayrılır, büro dosyası kalır; hiçbir şey silmeyi engellemez.
    public static void IcraSilOnce(Uygulama app, Kayit takip)
    {
        // Linked rows are detached by direct UPDATE rather than deleted, and the office file
        // opened for the proceeding stays in place.
        foreach (var tablo in new[] { "sure_takip", "masraf", "taraf", "tahsilat" })
            app.Db.Sorgu($"UPDATE {tablo} SET icra_takip_id = NULL WHERE icra_takip_id = ?", takip.Id);
    }

    // Kart tutarlarını kancasız yazar (kancadan çağrılır; Kaydet kendini yeniden tetiklerdi).
    public static void IcraYenile(Uygulama app, long takipId, string? tarih = null)
    {
        // A missing proceeding, for example one already deleted, makes the refresh a silent no-op.
        var takip = app.Bul("icra_takip", takipId);
        if (takip == null) return;
        if (string.IsNullOrWhiteSpace(tarih))
        {
            // Bugünden sonraki tarihli hareketler de karta girsin diye en geç hareket tarihi alınır.
            var son = app.Db.DegerMetin("SELECT MAX(tarih) FROM (SELECT tarih FROM tahsilat WHERE icra_takip_id = ? UNION ALL SELECT tarih FROM masraf WHERE icra_takip_id = ?)", takipId, takipId);
            // Ordinal comparison orders the date strings, and an empty Gun result sorts below any
            // date, so a missing movement or filing date never beats today.
            tarih = new[] { Tr.Bugun(), Gun(son), Gun(takip.Metin("takip_tarihi")) }.Max(StringComparer.Ordinal);
        }
        // Passing the real id lets IcraHesap load expenses and collections; an id of zero would
        // compute from the claim items alone.
        var r = IcraHesap(app, takip, app.Kalemler("icra_takip", takipId), tarih!, takipId);
        // Only the summary columns are written; the stage and every other card field remain as
        // they were.
        app.Db.Guncelle("icra_takip", new Kayit
        {
            ["asil_alacak"] = r.Asil, ["takip_tutari"] = r.TakipTutari, ["vekalet_ucreti"] = r.Vekalet, ["toplam_masraf"] = r.ToplamMasraf,
            ["tahsil_edilen"] = r.TahsilEdilen, ["kalan_alacak"] = r.KalanAlacak, ["pesin_harc"] = r.PesinHarc, ["hesap_tarihi"] = r.HesapTarihi,
        }, takipId);
        app.Motor.OnbellekTemizle();
    }

    // ── Kapak hesabı ────────────────────────────────────────────────────
    public static IcraHesabi IcraHesap(Uygulama app, Kayit takip, IEnumerable<Kayit> kalemler, string tarih, long takipId)
    {
        // An empty calculation date falls back to today. A missing filing date falls back to the
        // calculation date, so post-filing interest then covers zero days.
        var hesapTarihi = Gun(tarih) is { Length: > 0 } h ? h : Tr.Bugun();
        var takipTarihi = Gun(takip.Metin("takip_tarihi")) is { Length: > 0 } tt ? tt : hesapTarihi;
        var liste = kalemler.ToList();
        // Local helper that sums tutar over the items matching the predicate.
        decimal Topla(Func<Kayit, bool> f) => liste.Where(f).Sum(x => x.Ondalik("tutar"));
        var asil = Topla(x => x.Metin("kalem_turu") == "asil_alacak");
        // Interest-bearing principal is every item flagged faiz_isleyecek_mi, whatever its kind,
        // so it can differ from asil.
        var asilFaizli = Topla(x => x.Tam("faiz_isleyecek_mi") == 1);
        var islemis = Topla(x => x.Metin("kalem_turu") == "islemis_faiz");
        // Anything that is neither principal nor accrued interest counts as ancillary, unknown
        // kinds included.
        var feri = Topla(x => x.Metin("kalem_turu") is not ("asil_alacak" or "islemis_faiz"));
        // Example: principal 100,000, accrued interest 5,000 and ancillaries 1,000 give a takip
        // tutarı of 106,000, the base for the nispi fee and the advance fee.
        var takipTutari = asil + islemis + feri;
        var uyarilar = new List<string>();
        // Problems are collected as warnings rather than thrown, so the calculation always
        // finishes.
        if (Kars(hesapTarihi, takipTarihi) < 0) uyarilar.Add("Hesap tarihi takip tarihinden önce; takip sonrası faiz işlemez.");
        if (asil <= 0) uyarilar.Add("Takipte asıl alacak kalemi yok.");

        // An empty faiz_turu is treated as yasal, the same default IcraKaydetOnce writes.
        var faizTuru = takip.Metin("faiz_turu") is { Length: > 0 } ft ? ft : "yasal";
        List<(string Baslangic, decimal Oran)> donemler;
        if (faizTuru == "sozlesmeli")
        {
            // Contract interest uses a single period starting at the earliest item start date or
            // the filing date, so its rate covers every day Parcala is asked about.
            var ilk = liste.Select(x => Gun(x.Metin("faiz_baslangic"))).Where(x => x.Length > 0).Append(takipTarihi).Min(StringComparer.Ordinal)!;
            donemler = [(ilk, takip.Ondalik("sozlesme_faiz_orani"))];
            if (takip.Ondalik("sozlesme_faiz_orani") <= 0) uyarilar.Add("Sözleşmeli faiz seçili ama sözleşme faiz oranı girilmemiş.");
        }
        else donemler = app.Listele("faiz_orani", new Kosul { ["faiz_turu"] = faizTuru }, "baslangic_tarihi")
            .Select(x => (Gun(x.Metin("baslangic_tarihi")), x.Ondalik("yillik_oran"))).ToList();

        // Basit faiz: anapara × oran × gün / 365, oran değişim tarihlerinde bölünür; parça başına yuvarlanır.
        var oransiz = false;
        // Splits the range bas–bit at every period start lying strictly inside it and computes
        // simple interest for each piece.
        List<FaizSatiri> Parcala(string bas, string bit, decimal anapara)
        {
            var satirlar = new List<FaizSatiri>();
            // A non-positive principal, or a range whose end is not after its start, yields no
            // rows.
            if (anapara <= 0 || Kars(bas, bit) >= 0) return satirlar;
            // Example: with periods starting at A and C and a range from B to D, where A<B<C<D,
            // the boundaries are B, C and D, giving two segments.
            var sinirlar = donemler.Select(d => d.Baslangic).Where(d => Kars(d, bas) > 0 && Kars(d, bit) < 0).Prepend(bas).Append(bit).ToList();
            for (var i = 0; i + 1 < sinirlar.Count; i++)
            {
                // The rate in force at a segment start is that of the last period beginning on or
                // before it; segments before the first period set oransiz and earn nothing.
                var gecerli = donemler.Where(d => Kars(d.Baslangic, sinirlar[i]) <= 0).ToList();
                if (gecerli.Count == 0) { oransiz = true; continue; }
                var oran = gecerli[^1].Oran;
                var gun = Tr.GunFarki(sinirlar[i], sinirlar[i + 1]);
                // Example: 100,000 at 24% for 30 days gives 100000 × 24 / 100 × 30 / 365 =
                // 1,972.60 after rounding.
                satirlar.Add(new FaizSatiri(sinirlar[i], sinirlar[i + 1], gun, anapara, oran, Yuvarla(anapara * oran / 100m * gun / 365m, 2)));
            }
            return satirlar;
        }

        // Takip öncesi faiz yalnız öneridir; borca eklenmez.
        var oncesi = liste.Where(x => x.Tam("faiz_isleyecek_mi") == 1 && Kars(Gun(x.Metin("faiz_baslangic")), takipTarihi) < 0)
            .Select(x =>
            {
                // Pre-filing interest for each flagged item runs from that item's own start date
                // up to the filing date.
                var s = Parcala(Gun(x.Metin("faiz_baslangic")), takipTarihi, x.Ondalik("tutar"));
                return new OncesiFaiz(x.Metin("aciklama"), x.Ondalik("tutar"), Gun(x.Metin("faiz_baslangic")), s.Sum(y => y.Faiz), s);
            }).ToList();

        // A positive manual fee overrides the tariff; otherwise IcraVekalet computes the fee,
        // capped by the principal.
        var vekaletElle = takip.Ondalik("vekalet_ucreti_elle");
        var (vekalet, vekaletAciklama) = vekaletElle > 0 ? (vekaletElle, "elle girilen tutar") : IcraVekalet(app, takipTutari, asil);

        // A proceeding without an id reads no expenses or collections, and only rows dated up to
        // the calculation date count.
        var masraflar = takipId == 0 ? [] : app.Listele("masraf", new Kosul { ["icra_takip_id"] = takipId, ["tarih <="] = hesapTarihi }, "tarih, id");
        // Only collections of type icra_tahsilati are applied here, so client transfers stored in
        // the same table stay out of the allocation.
        var tahsilatlar = takipId == 0 ? [] : app.Listele("tahsilat", new Kosul { ["icra_takip_id"] = takipId, ["tur"] = "icra_tahsilati", ["tarih <="] = hesapTarihi }, "tarih, id");
        var toplamMasraf = masraflar.Sum(m => m.Ondalik("tutar"));

        // TBK 100: her tahsilat önce masrafa, sonra vekâlet ücretine, faize, ferîlere ve en son asıl alacağa sayılır.
        var odenen = Kovalar.ToDictionary(x => x, _ => 0m, StringComparer.Ordinal);
        // Collects every post-filing interest segment; onceki marks where accrual last stopped.
        var segmentler = new List<FaizSatiri>();
        var mahsuplar = new List<Mahsup>();
        var onceki = takipTarihi;
        // Accrues interest from onceki to bit on the interest-bearing principal still unpaid, then
        // advances onceki. A date at or before onceki adds nothing and leaves onceki unchanged.
        decimal Tahakkuk(string bit)
        {
            // Math.Max keeps principal payments beyond the interest-bearing part from producing a
            // negative base.
            var s = Parcala(onceki, bit, Math.Max(0, asilFaizli - odenen["asil"]));
            segmentler.AddRange(s);
            if (Kars(bit, onceki) > 0) onceki = bit;
            return s.Sum(x => x.Faiz);
        }
        var islemisSonrasi = 0m;
        foreach (var t in tahsilatlar)
        {
            var p = Gun(t.Metin("tarih"));
            // Interest is accrued up to each payment date before allocating, so the faiz bucket
            // includes interest earned until that day.
            islemisSonrasi += Tahakkuk(p);
            // Debt per bucket as of this payment: expenses dated on or before it, the full fee,
            // interest accrued so far, the ancillaries and the principal.
            var borc = new Dictionary<string, decimal>(StringComparer.Ordinal)
            {
                ["masraf"] = masraflar.Where(m => Kars(Gun(m.Metin("tarih")), p) <= 0).Sum(m => m.Ondalik("tutar")),
                ["vekalet"] = vekalet, ["faiz"] = islemis + islemisSonrasi, ["feri"] = feri, ["asil"] = asil,
            };
            // Each collection is allocated on its gross amount.
            var kalan = t.Ondalik("brut_tutar");
            var dagilim = new OrderedDictionary<string, decimal>(StringComparer.Ordinal);
            foreach (var kova in Kovalar)
            {
                // Example: a 10,000 payment with open expenses of 1,000, fee 3,000 and interest
                // 2,000 puts those amounts in that order, and the remaining 4,000 goes to
                // ancillaries and then principal.
                var pay = Math.Min(kalan, Math.Max(0, borc[kova] - odenen[kova]));
                if (pay <= 0) continue;
                dagilim[kova] = pay; odenen[kova] += pay; kalan -= pay;
            }
            // Any surplus is reported as a warning and kept as the remainder in the Mahsup record.
            if (kalan > 0) uyarilar.Add($"{Tr.TarihBicim(p)} tahsilatı borcu aşıyor (fazla {Tr.ParaBicim(kalan)}).");
            mahsuplar.Add(new Mahsup(p, t.Ondalik("brut_tutar"), dagilim, kalan));
        }
        // A final accrual to the calculation date adds the interest earned after the last payment.
        var sonrasi = islemisSonrasi + Tahakkuk(hesapTarihi);
        if (oransiz) uyarilar.Add($"Bazı günler için {Etiket(FaizTurleri, faizTuru)} oranı tanımlı değil; o günlere faiz işletilmedi (Faiz oranları tablosunu güncelleyin).");

        // Totals use every expense up to the calculation date and the whole interest amount;
        // subtracting what each bucket received gives the remaining amounts.
        var borclar = new Dictionary<string, decimal>(StringComparer.Ordinal)
        { ["asil"] = asil, ["faiz"] = islemis + sonrasi, ["feri"] = feri, ["vekalet"] = vekalet, ["masraf"] = toplamMasraf };
        var kalanlar = Kovalar.ToDictionary(x => x, x => borclar[x] - odenen[x], StringComparer.Ordinal);
        // The sum of the remaining buckets is the base for the collection fee and the prison fee.
        var kalanAlacak = kalanlar.Values.Sum();
        var kademe = takip.Metin("harc_kademesi") is { Length: > 0 } hk ? hk : "haciz_oncesi";
        // The rate comes from a setting keyed by fee stage, with per-stage defaults; any stage
        // other than the two named ones uses the haciz_oncesi default.
        var tahsilOrani = app.SektorAyarOndalik("tahsil_harci_" + kademe, kademe switch { "haciz_sonrasi" => 9.10m, "satis_sonrasi" => 11.38m, _ => 4.55m });
        // Example: takip tutarı 106,000 at the default 0.5% gives an advance fee of 530.00.
        var pesin = Yuvarla(takipTutari * app.SektorAyarOndalik("pesin_harc_orani", 0.5m) / 100m, 2);
        var tahsilHarci = Yuvarla(kalanAlacak * tahsilOrani / 100m, 2);
        // The advance fee already paid is credited against the collection fee, and the result is
        // never below zero.
        var odenecek = Math.Max(0, tahsilHarci - pesin);
        var cezaevi = Yuvarla(kalanAlacak * app.SektorAyarOndalik("cezaevi_harci_orani", 2m) / 100m, 2);

        // BorcluToplam adds the unpaid collection fee and the prison fee to the remaining claim.
        return new IcraHesabi
        {
            TakipTarihi = takipTarihi, HesapTarihi = hesapTarihi, Asil = asil, AsilFaizli = asilFaizli, IslemisFaiz = islemis, Feri = feri,
            TakipTutari = takipTutari, FaizTuru = faizTuru, Donemler = donemler, Oncesi = oncesi, OncesiToplam = oncesi.Sum(o => o.Faiz),
            Segmentler = segmentler, TakipSonrasiFaiz = sonrasi, Vekalet = vekalet, VekaletAciklama = vekaletAciklama,
            Masraflar = masraflar, ToplamMasraf = toplamMasraf, TahsilEdilen = tahsilatlar.Sum(t => t.Ondalik("brut_tutar")),
            Mahsuplar = mahsuplar, Odenen = odenen, Kalanlar = kalanlar, KalanAlacak = kalanAlacak,
            PesinHarc = pesin, HarcKademesi = kademe, TahsilHarciOrani = tahsilOrani, TahsilHarci = tahsilHarci, OdenecekTahsilHarci = odenecek,
            CezaeviHarci = cezaevi, BorcluToplam = kalanAlacak + odenecek + cezaevi, Uyarilar = uyarilar,
        };
    }

    // ── AAÜT ────────────────────────────────────────────────────────────
    // Ayarla değiştirilebilir; varsayılanlar güncel AAÜT ile karşılaştırılmalı ("*" = kalan tüm tutar).
    const string AautDilimVarsayilan = "400000:16;400000:15;800000:14;1200000:11;1600000:8;2000000:5;2400000:3;2800000:2;*:1";
    /// <summary>
    /// Fixed fees per court type. The keys are also the setting suffixes AautMaktu reads, and an
    /// unknown key yields 0.
    /// </summary>
    static readonly Dictionary<string, decimal> AautMaktuVarsayilan = new(StringComparer.Ordinal)
    {
        ["sulh_hukuk"] = 18000, ["asliye_hukuk"] = 30000, ["asliye_ticaret"] = 30000, ["is"] = 30000, ["aile"] = 30000,
        ["tuketici"] = 15000, ["icra_dairesi"] = 6000, ["icra_mahkemesi"] = 6000, ["sulh_ceza"] = 18000, ["asliye_ceza"] = 30000,
        ["agir_ceza"] = 48000, ["idare"] = 18000, ["vergi"] = 18000,
    };

    /// <summary>
    /// Walks the tiers in order, taking from the amount each tier's width at that tier's rate; "*"
    /// takes the rest. Example with the defaults: 500,000 gives 400,000 at 16% = 64,000 plus
    /// 100,000 at 15% = 15,000, a total of 79,000.
    /// </summary>
    public static (decimal Ucret, List<AautDilim> Dilimler) AautNispi(Uygulama app, decimal tutar)
    {
        var dilimler = new List<AautDilim>();
        var kalan = tutar;
        // Tiers come from the aaut_nispi_dilimleri setting as width:rate pairs separated by ';',
        // parsed with the invariant culture.
        foreach (var parca in Cevir.Metin(app.SektorAyar("aaut_nispi_dilimleri", AautDilimVarsayilan)).Split(';', StringSplitOptions.RemoveEmptyEntries))
        {
            // Stops once the amount is used up, so a zero or negative amount gives no tiers and a
            // fee of 0.
            if (kalan <= 0) break;
            var (genislik, oran) = (parca.Split(':')[0].Trim(), decimal.Parse(parca.Split(':')[1], Inv));
            var pay = genislik == "*" ? kalan : Math.Min(kalan, decimal.Parse(genislik, Inv));
            dilimler.Add(new AautDilim(pay, oran, pay * oran / 100m));
            kalan -= pay;
        }
        // Tier fees are summed unrounded and rounded once at the end.
        return (Yuvarla(dilimler.Sum(d => d.Ucret), 2), dilimler);
    }

    /// <summary>
    /// A setting named aaut_maktu_ plus the court code overrides the table default.
    /// </summary>
    public static decimal AautMaktu(Uygulama app, string merci) =>
        app.SektorAyarOndalik("aaut_maktu_" + merci, AautMaktuVarsayilan.GetValueOrDefault(merci));

    // Nispi ücret icra dairesi maktu ücretinin altına inmez; asıl alacağı da aşamaz.
    public static (decimal Ucret, string Aciklama) IcraVekalet(Uygulama app, decimal takipTutari, decimal ustSinir)
    {
        // Example: takip tutarı 20,000 gives a nispi fee of 3,200, below the default maktu of
        // 6,000, so 6,000 applies; with ustSinir 5,000 it is then cut to 5,000.
        var nispi = AautNispi(app, takipTutari).Ucret;
        var maktu = AautMaktu(app, "icra_dairesi");
        var ucret = Math.Max(nispi, maktu);
        var aciklama = $"AAÜT 3. kısım nispi ücret (takip tutarı {Tr.ParaBicim(takipTutari)} üzerinden {Tr.ParaBicim(nispi)})";
        if (maktu > nispi) aciklama += $"; icra dairesi maktu alt sınırı {Tr.ParaBicim(maktu)} uygulandı";
        // The cap is applied last, so it can bring the fee below the maktu floor; a ustSinir of
        // zero means no cap.
        if (ustSinir > 0 && ucret > ustSinir) { ucret = ustSinir; aciklama += $"; asıl alacakla ({Tr.ParaBicim(ustSinir)}) sınırlandı"; }
        return (ucret, aciklama);
    }

    /// <summary>
    /// The result is the larger of the fixed and nispi fees; a zero or negative dispute value gives
    /// a nispi fee of 0.
    /// </summary>
    public static TarifeUcreti TarifeUcretiHesapla(Uygulama app, string mahkeme, decimal davaDegeri)
    {
        var maktu = AautMaktu(app, mahkeme);
        // Ceza mahkemelerinde nispi ücret uygulanmaz.
        var (nispi, dilimler) = davaDegeri > 0 && mahkeme is not ("sulh_ceza" or "asliye_ceza" or "agir_ceza") ? AautNispi(app, davaDegeri) : (0m, []);
        return new TarifeUcreti(maktu, nispi, dilimler, Math.Max(maktu, nispi));
    }

    // ── Müvekkile aktarım ve kesinleşme ─────────────────────────────────
    public static AktarimOnerisi MuvekkileAktarilacak(Uygulama app, Kayit takip, IcraHesabi r)
    {
        // Önce bu dosyaya ait sözleşme, yoksa dosyasız (portföy) sözleşme.
        var sozlesmeler = app.Listele("ucret_sozlesmesi", new Kosul { ["muvekkil_id"] = takip.Tam("muvekkil_id"), ["durum"] = "aktif" }, "id");
        // A file-specific contract is only possible when the proceeding has a dosya_id; otherwise
        // the first active contract without a file is used.
        var s = sozlesmeler.FirstOrDefault(x => !takip.Bos("dosya_id") && x.Tam("dosya_id") == takip.Tam("dosya_id"))
                ?? sozlesmeler.FirstOrDefault(x => x.Bos("dosya_id"));
        // Without a contract, the fee collected goes to the lawyer and no success premium applies.
        var kime = s?.MetinVeyaNull("karsi_vekalet_kime") ?? "avukata";
        // The lawyer's share is taken from the fee actually collected, not from the fee owed.
        var vekaletPayi = kime switch { "muvekkile" => 0m, "yari_yariya" => Yuvarla(r.Odenen["vekalet"] / 2, 2), _ => r.Odenen["vekalet"] };
        // Example: 50,000 collected, 5,000 of it fee and 1,000 expenses, at a 10% premium gives
        // (50,000 − 5,000 − 1,000) × 10% = 4,400.
        var prim = Yuvarla((r.TahsilEdilen - r.Odenen["vekalet"] - r.Odenen["masraf"]) * (s?.Ondalik("basari_primi_orani") ?? 0) / 100m, 2);
        // Transfers already made are read from tahsilat rows of type muvekkile_aktarim.
        var aktarilan = app.Topla("tahsilat", "brut_tutar", new Kosul { ["tur"] = "muvekkile_aktarim", ["icra_takip_id"] = takip.Id });
        // The amount still due to the client is collections minus the lawyer share, the premium
        // and earlier transfers, never below zero.
        return new AktarimOnerisi(vekaletPayi, prim, aktarilan, Math.Max(0, r.TahsilEdilen - vekaletPayi - prim - aktarilan), r.Odenen["masraf"], kime);
    }

    // İtirazsız geçen itiraz süresi: son gün geçtiyse ertesi gün kesinleşir.
    public static List<KesinlesmeAdayi> KesinlesmeAdaylari(Uygulama app)
    {
        var bugun = Tr.Bugun();
        var adaylar = new List<KesinlesmeAdayi>();
        // Only stages before objection or finality are scanned.
        foreach (var t in app.Listele("icra_takip", new Kosul { ["asama"] = new[] { "acildi", "odeme_emri_gonderildi", "teblig_edildi" } }, "id"))
        {
            // A candidate needs a service date and must have neither an objection date nor a
            // finality date.
            if (t.Bos("odeme_emri_teblig_tarihi") || !t.Bos("itiraz_tarihi") || !t.Bos("kesinlesme_tarihi")) continue;
            // The newest objection record's effective last day wins; without one, the last day is
            // computed directly as 5 days for kambiyo or 7 otherwise, with no judicial-recess
            // extension.
            var sure = app.Listele("sure_takip", new Kosul { ["icra_takip_id"] = t.Id, ["baslangic_olayi"] = ItirazOlayi }, "id DESC", 1).FirstOrDefault();
            var sonGun = sure?.MetinVeyaNull("gecerli_son_gun") ?? SureHesapla(app, Gun(t.Metin("odeme_emri_teblig_tarihi")),
                t.Metin("takip_turu").StartsWith("kambiyo", StringComparison.Ordinal) ? 5 : 7, "gun", false, 7, false).SonGun;
            // A proceeding is listed only once its last day is strictly before today; the
            // suggested finality date is the following day.
            if (Kars(sonGun, bugun) < 0) adaylar.Add(new KesinlesmeAdayi(t, sonGun, Tr.TarihEkle(sonGun, 1, "day")));
        }
        // Oldest last day first.
        return [.. adaylar.OrderBy(a => a.SonGun, StringComparer.Ordinal)];
    }

    // ── Masraf kancaları ────────────────────────────────────────────────
    public static Kayit MasrafKaydetOnce(Uygulama app, Kayit m)
    {
        // The proceeding is looked up only when the expense is linked to one.
        var takip = m.Bos("icra_takip_id") ? null : app.Bul("icra_takip", m.Tam("icra_takip_id"));
        // Gider bir takibe bağlıysa dosyası (ve müvekkili) o takipten gelir; taşınan gider eskisinde kalmaz.
        if (takip != null) m["dosya_id"] = takip.TamVeyaNull("dosya_id");
        // Avans hesabı, ekstre ve avans talebi masrafı müvekkile göre süzer.
        var muvekkil = app.Bul("dosya", m.Tam("dosya_id"))?.TamVeyaNull("muvekkil_id") ?? takip?.TamVeyaNull("muvekkil_id");
        if (muvekkil != null) m["muvekkil_id"] = muvekkil;
        // Undated expenses are dated today, which also puts them inside IcraHesap's date filter.
        if (m.Bos("tarih")) m["tarih"] = Tr.Bugun();
        return m;
    }

    public static void MasrafKaydetSonra(Uygulama app, Kayit m, Kayit? eski)
    {
        // Both the new and the previous proceeding are refreshed, so moving an expense updates
        // both cards; zero ids are skipped and Distinct avoids a double refresh.
        foreach (var id in new[] { m.Tam("icra_takip_id"), eski?.Tam("icra_takip_id") ?? 0 }.Where(x => x > 0).Distinct())
            IcraYenile(app, id);
    }

    // ── CSV ─────────────────────────────────────────────────────────────
    // Ayırıcı ilk dolu satırdan seçilir: sekme (Excel'den yapıştırma), sonra ";" (tutarlarda virgül olur), sonra ",".
    public static List<List<string>> CsvCoz(string? metin)
    {
        var satirlar = new List<List<string>>();
        // Null or empty input gives an empty list.
        if (string.IsNullOrEmpty(metin)) return satirlar;
        // A leading byte-order mark is removed so it does not end up in the first header cell.
        metin = metin.TrimStart('\uFEFF');
        var ilk = metin.Split('\n').FirstOrDefault(s => s.Trim().Length > 0) ?? "";
        // Delimiter detection reads the raw first non-blank line.
        var ayirici = ilk.Contains('\t') ? '\t' : ilk.Contains(';') ? ';' : ',';
        var satir = new List<string>();
        var hucre = new StringBuilder();
        // Inside quotes, delimiters and newlines are kept as text.
        var tirnak = false;
        void HucreBitir() { satir.Add(hucre.ToString()); hucre.Clear(); }
        // Rows whose cells are all blank are dropped, so blank lines never appear as rows.
        void SatirBitir() { HucreBitir(); if (satir.Any(h => h.Trim().Length > 0)) satirlar.Add(satir); satir = []; }
        for (var i = 0; i < metin.Length; i++)
        {
            var c = metin[i];
            if (tirnak)
            {
                // A doubled quote inside quotes becomes one literal quote, so "a""b" reads as a"b.
                if (c != '"') hucre.Append(c);
                else if (i + 1 < metin.Length && metin[i + 1] == '"') { hucre.Append('"'); i++; }
                else tirnak = false;
            }
            else if (c == '"') tirnak = true;
            else if (c == ayirici) HucreBitir();
            else if (c == '\n') SatirBitir();
            else if (c != '\r') hucre.Append(c);
        }
        // Flushes the last row when the text does not end with a newline.
        if (hucre.Length > 0 || satir.Count > 0) SatirBitir();
        return satirlar;
    }
}
