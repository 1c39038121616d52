/*
 * Registers six behaviour tests with a Davranis runner. Each test receives an Uygulama, builds its
 * own client, file, enforcement and fee records through app.Kaydet, and checks the stored results
 * with app.Dogrula. The private helpers above Kaydet pick seeded users by role, open a client with
 * an open file, turn a Hata thrown by a business rule into true, and compare decimals within a
 * tolerance. Most records are saved with KaydetSecenek.SessizSecenek, while a few saves pass no
 * option. The tests need sample users with the roles avukat (at least two) and stajyer. The
 * four-eyes test changes the session user and restores the previous one in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CY.Arayuz;
using CY.Veri;

namespace HukukPusula
{
    /// <summary>
    /// Hukuk Pusula davranış testleri: süre, icra, tahsilat, ücret sözleşmesi ve zaman kaydı kuralları.
    /// </summary>
    public static class HkpTestler
    {
        /// <summary>Test veritabanına eklenen kullanıcılardan rolüne göre biri.</summary>
        private static Kayit Kullanici(Uygulama app, string rol, long atla = 0) =>
            app.Db.Satir("SELECT * FROM sistem_kullanici WHERE rol = ? AND id <> ? ORDER BY id LIMIT 1",
                rol, atla) ?? throw new Hata($"Testte {rol} rolünde kullanıcı bulunamadı (örnek veri yüklenmeli).");

        /// <summary>Test müvekkilini ve ona bağlı açık bir dosyayı sessizce kaydeder.</summary>
        private static long DosyaAc(Uygulama app, long sorumlu, long? yardimci = null, string tur = "hukuk")
        {
            // The client name gets the first 13 hex characters of a new Guid, so repeated runs
            // against the same database do not create clients with equal names.
            var muvId = app.Kaydet("muvekkil", new Kayit { ["ad_soyad_unvan"] = "Test Müvekkil " + Guid.NewGuid().ToString("N")[..13],
                ["tur"] = "gercek_kisi" }, null, null, KaydetSecenek.SessizSecenek);
            // The file is always opened with durum "acik" and adli_tatile_tabi set to 1, so
            // periods on it are extended by the judicial recess unless a test passes tabi false.
            return app.Kaydet("dosya", new Kayit
            {
                ["tur"] = tur, ["muvekkil_id"] = muvId, ["konu"] = "Test davası", ["durum"] = "acik",
                ["sorumlu_avukat"] = sorumlu, ["yardimci_avukat"] = yardimci, ["adli_tatile_tabi"] = 1
            }, null, null, KaydetSecenek.SessizSecenek);
        }

        /// <summary>İşlem kural gereği Hata fırlatırsa (engellendiyse) true döner.</summary>
        private static bool Engellendi(Action islem)
        {
            // Only Hata counts as blocked; any other exception type escapes and fails the test
            // instead of being read as a rule rejection.
            try { islem(); return false; }
            catch (Hata) { return true; }
        }

        /// <summary>
        /// The comparison is strict, so a difference exactly equal to the tolerance is not close:
        /// with the default 0.01, values 10.00 and 10.01 do not match.
        /// </summary>
        private static bool Yakin(decimal a, decimal b, decimal tolerans = 0.01M) => Math.Abs(a - b) < tolerans;

        /// <summary>
        /// Formats with at most two decimals and the invariant culture, so 2970.5 prints as
        /// "2970.5" whatever the machine's locale is.
        /// </summary>
        private static string S(decimal x) => x.ToString("0.##", Inv);

        /// <summary>
        /// Used by S above; as a static readonly field it is set before any method of this class
        /// runs.
        /// </summary>
        private static readonly System.Globalization.CultureInfo Inv = System.Globalization.CultureInfo.InvariantCulture;

        /// <summary>Süre hesabının son gününü döndürür.</summary>
        private static string Hesap(Uygulama app, string baslangic, int miktar, string birim, bool uzar = false,
            int uzatma = 7, bool tabi = true) =>
            Hkp.SureHesapla(app, baslangic, miktar, birim, uzar, uzatma, tabi).SonGun;

        /// <summary>Tahsilatı sessizce kaydedip kaydın son hâlini döndürür.</summary>
        private static Kayit TahsilatKaydet(Kayit v, Uygulama app)
        {
            // The save returns the new id; reading the row back returns the fields filled in
            // during the save, such as taxes, net amount and client.
            var id = app.Kaydet("tahsilat", v, null, null, KaydetSecenek.SessizSecenek);
            // The tax and installment tests read computed columns from this reloaded record, not
            // from the Kayit they passed in.
            return app.Bul("tahsilat", id);
        }

        // ----------------------------------------------------------------

        public static void Kaydet(Davranis d)
        {
            // Each assertion compares the SonGun string returned by SureHesapla with an expected
            // ISO day, so any change in date formatting fails the test.
            d.Test("Süre motoru: başlangıç günü, hafta sonu, resmî tatil, ay sonu, arife ve adli tatil", app =>
            {
                // The period catalogue and the holiday map are prepared before any calculation,
                // because the expected days rely on the public holiday and the recess being known.
                Hkp.KatalogHazirla(app);
                // The second argument is passed as true; the calculations below need the holiday
                // map to be built for the days being tested.
                Hkp.TatilHaritasi(app, true);

                // Başlangıç günü sayılmaz.
                app.Dogrula(Hesap(app, "2026-10-12", 7, "gun") == "2026-10-19",
                    "7 gün: 12.10 + 7 = 19.10 olmalı (başlangıç günü sayılmaz).");
                // Son gün hafta sonuna düşerse ilk iş gününe kayar.
                app.Dogrula(Hesap(app, "2026-10-03", 2, "hafta") == "2026-10-19",
                    "2 hafta 17.10 Cumartesi'ye düşer, Pazartesi 19.10'a kaymalı.");
                // 29 Ekim resmî tatil.
                app.Dogrula(Hesap(app, "2026-10-15", 2, "hafta") == "2026-10-30",
                    "29 Ekim resmî tatil; süre 30.10'da bitmeli.");
                // Ay sonu: 31 Ocak + 1 ay = 28 Şubat.
                app.Dogrula(Hesap(app, "2026-01-31", 1, "ay") == "2026-03-02",
                    "31 Ocak + 1 ay = 28 Şubat (Cumartesi) → 2 Mart Pazartesi olmalı.");
                // Adli tatile rastlayan süre tatil bitiminden itibaren uzar.
                app.Dogrula(Hesap(app, "2026-07-10", 2, "hafta", true, 7, true) == "2026-09-07",
                    "HMK: adli tatile rastlayan süre 31.08 + 7 = 07.09 olmalı.");
                // Same two-week period as the line above, but with an extension of 3 instead of 7,
                // so the end day moves 3 days past the recess instead of 7.
                app.Dogrula(Hesap(app, "2026-07-10", 2, "hafta", true, 3, true) == "2026-09-03",
                    "CMK: adli tatil uzatması 3 gün olmalı (03.09).");
                // Same input with tabi false: the end day is just the start plus two weeks,
                // because the recess extension is skipped.
                app.Dogrula(Hesap(app, "2026-07-10", 2, "hafta", true, 7, false) == "2026-07-24",
                    "Adli tatile tabi olmayan dosyada uzatma uygulanmamalı.");
                // Adli tatilden etkilenmeyen süre uzamaz.
                app.Dogrula(Hesap(app, "2026-07-20", 7, "gun", false) == "2026-07-27",
                    "Adli tatilden etkilenmeyen İİK süresi uzamamalı.");
                // Arife yarım günü süreyi kaydırmaz, yalnız uyarı verir.
                var arife = Hkp.SureHesapla(app, "2026-10-14", 2, "hafta", false, 7, true);
                // A two-week period that ends on the eve half day keeps that end day; the eve
                // shows only as a warning text containing "arife", checked with an ordinal match.
                app.Dogrula(arife.SonGun == "2026-10-28" && string.Join(" ", arife.Uyarilar).Contains("arife", StringComparison.Ordinal),
                    "Arife yarım günü süreyi kaydırmamalı ama uyarı vermeli.");
                // Adimlar holds the reasoning steps; the test expects the legal basis text to
                // appear among them.
                app.Dogrula(string.Join(" ", arife.Adimlar).Contains("HMK 92/1", StringComparison.Ordinal),
                    "Hesap gerekçesi adım adım yazılmalı.");
            });

            // Checks the approval rules on a period record: who may approve, and that changing its
            // start date resets the approval.
            d.Test("Dört göz: sorumlu kendi süresini onaylayamaz, stajyer onay veremez, değişiklik onayı düşürür", app =>
            {
                // Two different lawyers are needed; the second call skips the first one's id so
                // the sorumlu and kontrol_eden can differ.
                var av1 = Kullanici(app, "avukat");
                var av2 = Kullanici(app, "avukat", av1.Id);
                var stajyer = Kullanici(app, "stajyer");
                // av1 is the responsible lawyer of the file, which the approval checks below
                // depend on.
                var dosya = DosyaAc(app, av1.Id);
                // The period definition is looked up by code and the test stops with a Hata if the
                // catalogue has none.
                var tanim = Hkp.SureTanimiKod(app, "HMK_CEVAP") ?? throw new Hata("HMK_CEVAP süre tanımı yok.");

                // Aynı kişi hem sorumlu hem kontrol edemez.
                app.Dogrula(Engellendi(() => app.Kaydet("sure_takip", YeniSure(av1.Id))),
                    "Kontrol eden ile sorumlu aynı kişi olamamalı.");
                // Saved without the quiet option and with av2 as checker, so this save goes
                // through; the earlier attempt with av1 as both roles was expected to be blocked.
                var sid = app.Kaydet("sure_takip", YeniSure(av2.Id));
                // The valid end day and the period name are read back from the saved row; the name
                // must equal the definition's ad field.
                var sure = app.Bul("sure_takip", sid);
                app.Dogrula(sure.Metin("gecerli_son_gun") == "2026-10-19" && sure.Metin("sure_adi") == tanim.Metin("ad"),
                    "HMK cevap süresi 05.10 + 2 hafta = 19.10 olmalı, bulunan: " + sure.Metin("gecerli_son_gun"));

                // Changes the session user, so the save rules see a different current user on each
                // update.
                void GirisYap(Kayit kim) => Hkp.OturumAyarla(app, kim);
                // The current user is kept so that the finally block can restore it even when an
                // assertion or save throws.
                var onceki = app.Kimlik.Kullanici;
                try
                {
                    // A trainee trying to set kontrol_onayi must be blocked.
                    GirisYap(stajyer);
                    app.Dogrula(Engellendi(() => app.Kaydet("sure_takip",
                        new Kayit { ["kontrol_onayi"] = 1 }, sid)), "Stajyer süre onayı verememeli.");
                    // The file's responsible lawyer, though not the assigned checker, is also
                    // blocked from approving.
                    GirisYap(av1);
                    app.Dogrula(Engellendi(() => app.Kaydet("sure_takip",
                        new Kayit { ["kontrol_onayi"] = 1 }, sid)), "Sürenin sorumlusu kendi süresini onaylayamamalı.");
                    // Only the assigned checker av2 may approve; the update must not throw.
                    GirisYap(av2);
                    app.Dogrula(!Engellendi(() => app.Kaydet("sure_takip",
                        new Kayit { ["kontrol_onayi"] = 1 }, sid)), "Kontrol eden avukat onaylayabilmeli.");
                    // Reloaded so that the approver id and approval date filled in during the save
                    // can be checked.
                    sure = app.Bul("sure_takip", sid);
                    app.Dogrula(sure.Tam("kontrol_onayi") == 1 && sure.Tam("onaylayan") == av2.Id
                        && !sure.Bos("onay_tarihi"), "Onay tarihi ve onaylayan yazılmalı.");

                    // Dayanak değişiklikleri onayı düşürür.
                    app.Kaydet("sure_takip", new Kayit { ["baslangic_tarihi"] = "2026-10-06" }, sid);
                    // Moving the start date by one day is enough to clear kontrol_onayi back to 0.
                    app.Dogrula(app.Bul("sure_takip", sid).Tam("kontrol_onayi") == 0,
                        "Başlangıç tarihi değişince onay kalkmalı.");
                }
                finally { Hkp.OturumAyarla(app, onceki); }

                // A local function; it reads dosya, tanim and av1, which are already set at every
                // place it is called. Only the checker varies between calls.
                Kayit YeniSure(long kontrol) => new()
                {
                    ["dosya_id"] = dosya, ["sure_tanimi_id"] = tanim.Id, ["baslangic_olayi"] = "teblig",
                    ["baslangic_tarihi"] = "2026-10-05", ["sorumlu"] = av1.Id, ["durum"] = "bekliyor",
                    ["kontrol_eden"] = kontrol
                };
            });

            // Checks that saving incoming documents and a postponed hearing opens the follow-up
            // records on their own.
            d.Test("Evrak tebliği (e-tebligat +5 gün) ve ara karar süreleri kendiliğinden açılır; sonraki duruşma oluşur", app =>
            {
                var av = Kullanici(app, "avukat");
                var av2 = Kullanici(app, "avukat", av.Id);
                // av2 is the file's helper lawyer; the test expects the automatically opened
                // period to name this lawyer as checker.
                var dosya = DosyaAc(app, av.Id, av2.Id);

                // This save passes no quiet option, and the assertions below rely on the records
                // created during it.
                var evrak = app.Kaydet("evrak", new Kayit
                {
                    ["dosya_id"] = dosya, ["tur"] = "gerekceli_karar", ["yon"] = "gelen",
                    ["teblig_yolu"] = "uets_e_tebligat", ["ulasma_tarihi"] = "2026-09-28", ["sure_dogurur_mu"] = 1
                });
                // The notification day is computed from ulasma_tarihi: for electronic notification
                // the test expects arrival plus 5 days.
                var e = app.Bul("evrak", evrak);
                // Worked case: arrival plus 5 gives a Saturday, and the appeal period below counts
                // two weeks from that Saturday.
                app.Dogrula(e.Metin("teblig_tarihi") == "2026-10-03",
                    "e-Tebligatta tebliğ tarihi ulaşma + 5 gün olmalı, bulunan: " + e.Metin("teblig_tarihi"));

                // Tebliğ edilen gerekçeli karardan istinaf süresi kendiliğinden açılır.
                var istinaf = app.Listele("sure_takip", new Kosul { ["evrak_id"] = evrak }).FirstOrDefault();
                // The period record is found by its evrak_id link, so the lookup takes the first
                // matching row.
                app.Dogrula(istinaf != null, "Tebliğ edilen gerekçeli karardan süre kaydı açılmalı.");
                // If the definition is missing, -1 makes the comparison fail instead of throwing a
                // null reference.
                app.Dogrula(istinaf!.Tam("sure_tanimi_id") == (Hkp.SureTanimiKod(app, "HMK_ISTINAF")?.Id ?? -1),
                    "Gerekçeli kararda istinaf süresi seçilmeli.");
                // Two weeks from the notification day ends on a Saturday, so the valid end day
                // moves to the following Monday.
                app.Dogrula(istinaf.Metin("gecerli_son_gun") == "2026-10-19",
                    "İstinaf: 03.10 + 2 hafta = 17.10 Cumartesi → 19.10 olmalı, bulunan: " + istinaf.Metin("gecerli_son_gun"));
                // kontrol_eden must be the file's helper lawyer, and the new period must start
                // unapproved.
                app.Dogrula(istinaf.Tam("kontrol_eden") == av2.Id && istinaf.Tam("kontrol_onayi") == 0,
                    "Kontrol eden dosya ekibinden atanmalı ve onay beklemeli.");

                // Ertelenen duruşma: sonraki duruşma ve ara karar süresi açılır.
                var durusmaZamani = Tr.TarihEkle(Tr.Bugun(), 30) + " 10:00:00";
                // The hearing date lies in July, while the next hearing is set 30 days from today,
                // so the new hearing row can be found by its exact time string.
                var durusma = app.Kaydet("durusma", new Kayit
                {
                    ["dosya_id"] = dosya, ["tur"] = "durusma", ["tarih_saat"] = "2026-07-13 10:00:00",
                    ["katilacak"] = av.Id, ["sonuc"] = "ertelendi",
                    ["ara_karar"] = "Delil listesi için 2 hafta kesin süre",
                    ["ara_karar_suresi"] = 14, ["sonraki_durusma"] = durusmaZamani
                });
                // Exactly one hearing with the next hearing's time must exist, so the follow-up
                // hearing is not created twice.
                app.Dogrula(app.Say("durusma", new Kosul { ["dosya_id"] = dosya, ["tarih_saat"] = durusmaZamani }) == 1,
                    "Sonraki duruşma kaydı açılmalı.");
                // At least one preparation task is required, as other tasks of this type may exist
                // on the file.
                app.Dogrula(app.Say("gorev", new Kosul { ["dosya_id"] = dosya, ["tur"] = "durusma_hazirligi" }) >= 1,
                    "Yeni duruşma için hazırlık görevi açılmalı.");
                // Ara karar: 13.07 + 14 gün = 27.07 adli tatile rastlar → 07.09.
                var kesin = app.Listele("sure_takip", new Kosul { ["durusma_id"] = durusma }).FirstOrDefault();
                // The 14-day interim period ends inside the judicial recess and moves to 7 days
                // after the recess ends. MetinVeyaNull keeps the failure message safe when no
                // period was opened.
                app.Dogrula(kesin != null && kesin.Metin("gecerli_son_gun") == "2026-09-07",
                    "Ara karar süresi 13.07 + 14 gün adli tatile rastlar → 07.09 olmalı, bulunan: " + (kesin?.MetinVeyaNull("gecerli_son_gun") ?? "-"));
            });

            // Uses one 100,000 principal at a 36.5% contractual yearly rate, so interest is 100
            // per day and the expected amounts can be traced by hand.
            d.Test("İcra kapak hesabı: dönemsel faiz, TBK 100 mahsubu, harç ve AAÜT vekâlet ücreti", app =>
            {
                // The client is a legal entity responsible for withholding tax.
                var muvId = app.Kaydet("muvekkil", new Kayit
                {
                    ["ad_soyad_unvan"] = "İcra Test A.Ş.", ["tur"] = "tuzel_kisi", ["tevkifat_sorumlusu_mu"] = 1
                }, null, null, KaydetSecenek.SessizSecenek);
                // The vekalet_ucreti_elle field sets the fee by hand to 2,000, which the
                // offsetting check uses. The single principal line item is passed as the child
                // list.
                var takip = app.Kaydet("icra_takip", new Kayit
                {
                    ["muvekkil_id"] = muvId, ["borclu_ozet"] = "Test Borçlu", ["borclu_tckn_vkn"] = "10000000146",
                    ["takip_turu"] = "ilamsiz_ornek7", ["takip_tarihi"] = "2026-01-01",
                    ["faiz_turu"] = "sozlesmeli", ["sozlesme_faiz_orani"] = 36.5M,
                    ["vekalet_ucreti_elle"] = 2000, ["odeme_emri_teblig_tarihi"] = "2026-01-05", ["asama"] = "acildi"
                }, null,
                    new List<Kayit> { new Kayit { ["kalem_turu"] = "asil_alacak", ["aciklama"] = "Fatura", ["tutar"] = 100000, ["faiz_isleyecek_mi"] = 1 } },
                    KaydetSecenek.SessizSecenek);
                // The takip is reloaded to see the fields filled in during the save: the linked
                // file id, the stage and the derived period.
                var t = app.Bul("icra_takip", takip);
                // Saving the takip must open a file and exactly one debtor party.
                app.Dogrula(t.Tam("dosya_id") > 0 && app.Say("taraf", new Kosul { ["icra_takip_id"] = takip }) == 1,
                    "Takipte büro dosyası ve borçlu tarafı kendiliğinden açılmalı.");
                // Giving a payment order notification date moves the stage from acildi to
                // teblig_edildi.
                app.Dogrula(t.Metin("asama") == "teblig_edildi", "Ödeme emri tebliğ tarihi girilince aşama \"tebliğ edildi\" olmalı.");
                // The objection period is found by its icra_takip_id link.
                var takipSuresi = app.Listele("sure_takip", new Kosul { ["icra_takip_id"] = takip }).FirstOrDefault();
                // The 7-day objection period is counted from the payment order notification day.
                app.Dogrula(takipSuresi != null && takipSuresi.Metin("gecerli_son_gun") == "2026-01-12",
                    "İİK 62 itiraz süresi 05.01 + 7 gün = 12.01 olmalı.");

                // A 500 advance fee paid from office cash; it is the first thing the later payment
                // pays off.
                app.Kaydet("masraf", new Kayit { ["dosya_id"] = t.Tam("dosya_id"), ["icra_takip_id"] = takip, ["tarih"] = "2026-01-01", ["tur"] = "pesin_harc", ["tutar"] = 500, ["odeyen"] = "buro_kasasi" }, null, null, KaydetSecenek.SessizSecenek);
                // Payment of 5,000 made 10 days after the takip date, when 1,000 of interest (10
                // days at 100) has accrued.
                app.Kaydet("tahsilat", new Kayit { ["tarih"] = "2026-01-11", ["tur"] = "icra_tahsilati", ["icra_takip_id"] = takip, ["brut_tutar"] = 5000 }, null, null, KaydetSecenek.SessizSecenek);
                // The calculation runs as of the end of January, so interest is counted for 10
                // days before the payment and 20 days after it.
                var hesap = Hkp.IcraHesap(app, app.Bul("icra_takip", takip), app.Kalemler("icra_takip", takip), "2026-01-31", takip);
                // 11.01 tahsilatı: masraf → vekâlet → faiz sırasıyla mahsup edilir.
                app.Dogrula(Yakin(hesap.Odenen["masraf"], 500, 0.01M) && Yakin(hesap.Odenen["vekalet"], 2000, 0.01M) && Yakin(hesap.Odenen["faiz"], 1000, 0.01M),
                    "Kısmi tahsilat masraf → vekâlet → faiz sırasıyla mahsup edilmeli.");
                // 5,000 − 500 − 2,000 − 1,000 leaves 1,500 for the principal, so 100,000 − 1,500 =
                // 98,500 remains.
                app.Dogrula(Yakin(hesap.Kalanlar["asil"], 98500, 0.01M), "Asıl alacak 98.500 TL kalmalı, bulunan: " + S(hesap.Kalanlar["asil"]));
                // Total interest since the takip: the paid 1,000 plus 20 days on 98,500 at 36.5% a
                // year, which is 1,970, giving 2,970.
                app.Dogrula(Yakin(hesap.TakipSonrasiFaiz, 2970, 0.01M), "Takip sonrası faiz 2.970 TL olmalı, bulunan: " + S(hesap.TakipSonrasiFaiz));
                // Remaining debt is the 98,500 principal plus the 1,970 unpaid interest, so
                // 100,470.
                app.Dogrula(Yakin(hesap.KalanAlacak, 100470, 0.01M), "Kalan alacak 100.470 TL olmalı, bulunan: " + S(hesap.KalanAlacak));
                // Half a percent of the 100,000 principal is 500.
                app.Dogrula(Yakin(hesap.PesinHarc, 500, 0.01M), "Peşin harç binde 5 olmalı.");
                // AAÜT: nispi dilimler; icra vekâlet ücreti maktu ücretten düşük olamaz.
                app.Dogrula(Yakin(Hkp.AautNispi(app, 500000).Ucret, 79000, 0.01M), "AAÜT nispi: 400.000 × %16 + 100.000 × %15 = 79.000 olmalı.");
                // Both amounts given to IcraVekalet are 20,000. The resulting fee must equal the
                // fixed fee for the execution office, meaning the minimum was applied.
                app.Dogrula(Yakin(Hkp.IcraVekalet(app, 20000, 20000).Ucret, Hkp.AautMaktu(app, "icra_dairesi"), 0.01M),
                    "Küçük takipte vekâlet ücreti icra dairesi maktu ücretinden az olmamalı.");
                // Tahsilat takip kartındaki toplama yansır.
                app.Dogrula(Yakin(app.Bul("icra_takip", takip).Ondalik("tahsil_edilen"), 5000, 0.01M), "Tahsilat takip kartına yansımalı.");
            });

            // Checks how tax is computed on payments, the cost advance balance, and the reverse
            // net-to-gross conversion.
            d.Test("Tahsilat vergisi (KDV/stopaj), netten brüte ve masraf avansı cüzdanı", app =>
            {
                // Two clients: a legal entity that withholds tax and a private person who does
                // not.
                var sorumlu = app.Kaydet("muvekkil", new Kayit { ["ad_soyad_unvan"] = "Vergi Test A.Ş.", ["tur"] = "tuzel_kisi", ["tevkifat_sorumlusu_mu"] = 1 }, null, null, KaydetSecenek.SessizSecenek);
                // The private person's client is used for the 20% VAT and for the cost advance
                // below.
                var bireysel = app.Kaydet("muvekkil", new Kayit { ["ad_soyad_unvan"] = "Vergi Test Kişi", ["tur"] = "gercek_kisi", ["tevkifat_sorumlusu_mu"] = 0 }, null, null, KaydetSecenek.SessizSecenek);

                // Tevkifat sorumlusu müvekkilden vekâlet ücreti: %20 KDV + %20 stopaj.
                var t1 = TahsilatKaydet(new Kayit { ["tarih"] = Tr.Bugun(), ["tur"] = "vekalet_ucreti", ["muvekkil_id"] = sorumlu, ["brut_tutar"] = 10000 }, app);
                // Gross 10,000 + 20% VAT 2,000 − 20% withholding 2,000 = net 10,000, and a
                // self-employment receipt is required.
                app.Dogrula(t1.Tam("smm_gerekli") == 1 && Yakin(t1.Ondalik("kdv_tutari"), 2000, 0.01M)
                    && Yakin(t1.Ondalik("stopaj_tutari"), 2000, 0.01M) && Yakin(t1.Ondalik("net_tahsil"), 10000, 0.01M),
                    "Tevkifat sorumlusunda %20 KDV ve %20 stopaj: net 10.000 olmalı.");
                // Gerçek kişide stopaj yok.
                var t2 = TahsilatKaydet(new Kayit { ["tarih"] = Tr.Bugun(), ["tur"] = "vekalet_ucreti", ["muvekkil_id"] = bireysel, ["brut_tutar"] = 10000 }, app);
                // Without withholding the net is 10,000 + 2,000 VAT = 12,000.
                app.Dogrula(Yakin(t2.Ondalik("stopaj_tutari"), 0, 0.01M) && Yakin(t2.Ondalik("net_tahsil"), 12000, 0.01M),
                    "Gerçek kişide stopaj olmamalı, net 12.000 olmalı.");
                // Masraf avansı: KDV ve stopaj yok.
                var t3 = TahsilatKaydet(new Kayit { ["tarih"] = Tr.Bugun(), ["tur"] = "masraf_avansi", ["muvekkil_id"] = bireysel, ["brut_tutar"] = 5000, ["kdv_orani"] = 20 }, app);
                // A kdv_orani of 20 is given on purpose, yet a cost advance must still get no VAT,
                // so the net stays at 5,000.
                app.Dogrula(t3.Tam("smm_gerekli") == 0 && Yakin(t3.Ondalik("kdv_tutari"), 0, 0.01M) && Yakin(t3.Ondalik("net_tahsil"), 5000, 0.01M),
                    "Masraf avansına KDV/stopaj uygulanmamalı, e-SMM gerekmemeli.");

                // Masraf avans karşılığından düşer; müvekkilin cüzdanı 5.000 − 1.200 = 3.800 olur.
                var dosya = app.Kaydet("dosya", new Kayit { ["tur"] = "hukuk", ["muvekkil_id"] = bireysel, ["konu"] = "Avans testi", ["durum"] = "acik",
                    ["sorumlu_avukat"] = Kullanici(app, "avukat").Id }, null, null, KaydetSecenek.SessizSecenek);
                // A 1,200 expert fee paid from office cash and charged to the client comes out of
                // the client's 5,000 advance.
                app.Kaydet("masraf", new Kayit { ["dosya_id"] = dosya, ["tarih"] = Tr.Bugun(), ["tur"] = "bilirkisi", ["tutar"] = 1200, ["odeyen"] = "buro_kasasi", ["muvekkile_yansit"] = 1 }, null, null, KaydetSecenek.SessizSecenek);
                // Müvekkil doğrudan öderse cüzdandan düşülmez.
                app.Kaydet("masraf", new Kayit { ["dosya_id"] = dosya, ["tarih"] = Tr.Bugun(), ["tur"] = "pesin_harc", ["tutar"] = 300, ["odeyen"] = "muvekkil_dogrudan", ["muvekkile_yansit"] = 1 }, null, null, KaydetSecenek.SessizSecenek);
                // The 300 fee the client paid directly is not deducted, so the balance is 3,800
                // and not 3,500.
                app.Dogrula(Yakin(Hkp.AvansBakiyesi(app, bireysel), 3800, 0.01M),
                    "Avans bakiyesi 5.000 − 1.200 = 3.800 olmalı (müvekkilin doğrudan ödediği masraf düşülmez), bulunan: " + S(Hkp.AvansBakiyesi(app, bireysel)));
                // Netten brüte çevirme.
                app.Dogrula(Yakin(Hkp.NettenBrute(10000, 20, 20), 10000, 0.01M) && Yakin(Hkp.NettenBrute(12000, 20, 0), 10000, 0.01M),
                    "Netten brüte çevirme hatalı.");
            });

            // Checks the warnings on a fee contract and that paying an installment closes it, and
            // that deleting the payment opens it again.
            d.Test("Ücret sözleşmesi: %25 üst sınır ve AAÜT alt sınır uyarısı, taksit tahsilatla kapanır", app =>
            {
                // The client is a private person, so the 60,000 installment payment below carries
                // no withholding.
                var muvId = app.Kaydet("muvekkil", new Kayit { ["ad_soyad_unvan"] = "Ücret Test Kişi", ["tur"] = "gercek_kisi" }, null, null, KaydetSecenek.SessizSecenek);
                // Saved without the quiet option: 30% of a 200,000 case value is a 60,000 fee,
                // above the 50,000 that 25% would allow.
                var sid = app.Kaydet("ucret_sozlesmesi", new Kayit
                {
                    ["muvekkil_id"] = muvId, ["konu"] = "Alacak davası", ["sozlesme_tarihi"] = Tr.Bugun(),
                    ["ucret_turu"] = "nispi", ["mahkeme_turu"] = "asliye_hukuk", ["dava_degeri"] = 200000, ["nispi_oran"] = 30
                }, null, new List<Kayit> { new Kayit { ["vade_tarihi"] = Tr.Bugun(), ["tutar"] = 60000 } });
                // Reloaded to read toplam_ucret and uyari_notu, which are filled in during the
                // save.
                var s = app.Bul("ucret_sozlesmesi", sid);
                // The fee is kept at 60,000 and not cut; only a warning containing "%25" is
                // written.
                app.Dogrula(Yakin(s.Ondalik("toplam_ucret"), 60000, 0.01M) && s.Metin("uyari_notu").Contains("%25", StringComparison.Ordinal),
                    "Nispi %30 ücret %25 sınırını aşmalı ve uyarı yazılmalı.");

                // A fixed fee of 20,000 is used, which the test expects to be below the tariff
                // minimum for this court type.
                var dusuk = app.Kaydet("ucret_sozlesmesi", new Kayit
                {
                    ["muvekkil_id"] = muvId, ["konu"] = "Düşük ücret", ["sozlesme_tarihi"] = Tr.Bugun(),
                    ["ucret_turu"] = "maktu", ["mahkeme_turu"] = "asliye_hukuk", ["maktu_tutar"] = 20000
                });
                // Reloaded to read the tariff minimum and the warning text filled in during the
                // save.
                var dusukSozlesme = app.Bul("ucret_sozlesmesi", dusuk);
                // The stored tarife_alt_sinir must equal AautMaktu for the same court type.
                app.Dogrula(Yakin(dusukSozlesme.Ondalik("tarife_alt_sinir"), Hkp.AautMaktu(app, "asliye_hukuk"), 0.01M)
                    && dusukSozlesme.Metin("uyari_notu").Contains("AAÜT", StringComparison.Ordinal), "Tarifenin altındaki ücrette AAÜT uyarısı olmalı.");

                // Ücret alacağı: vadesi gelen taksit. Tahsilat taksiti kapatır ve müvekkili doldurur.
                var taksitId = app.Db.DegerTam("SELECT id FROM ucret_taksit WHERE ucret_sozlesmesi_id = ?", sid);
                // The installment is due today, so the full 60,000 counts as owed.
                app.Dogrula(Yakin(Hkp.UcretAlacagi(app, muvId), 60000, 0.01M), "Vadesi gelen taksit ücret alacağına yansımalı.");
                // Only the installment id is given, not the client.
                var t = TahsilatKaydet(new Kayit { ["tarih"] = Tr.Bugun(), ["tur"] = "vekalet_ucreti", ["ucret_taksit_id"] = taksitId, ["brut_tutar"] = 60000 }, app);
                // The client id is taken from the installment's contract.
                app.Dogrula(t.Tam("muvekkil_id") == muvId, "Taksitten müvekkil kendiliğinden dolmalı.");
                // Read with raw SQL, as the installment is a child row of the contract.
                var taksit = app.Db.Satir("SELECT odenen, odendi_mi FROM ucret_taksit WHERE id = ?", taksitId);
                // The 60,000 payment equals the installment amount, so it must be both fully paid
                // and marked odendi_mi.
                app.Dogrula(taksit.Tam("odendi_mi") == 1 && Yakin(taksit.Ondalik("odenen"), 60000, 0.01M), "Tahsilattan sonra taksit ödendi olmalı.");
                // Compared with < 0.01 so that a tiny rounding rest still counts as zero.
                app.Dogrula(Hkp.UcretAlacagi(app, muvId) < 0.01M, "Ödenen taksitten sonra ücret alacağı sıfırlanmalı.");
                // Tahsilat silinince taksit yeniden açılır.
                app.Sil("tahsilat", t.Id);
                // Deleting the payment must reset odendi_mi to 0.
                app.Dogrula(app.Db.DegerTam("SELECT odendi_mi FROM ucret_taksit WHERE id = ?", taksitId) == 0, "Tahsilat silinince taksit yeniden açık olmalı.");
            });

            // Checks time entries: rounding up of minutes, the hourly rate taken from a contract
            // or from settings, and bulk billing.
            d.Test("Zaman kaydı: 6 dk yuvarlama, sözleşmeden saatlik ücret, toplu faturalama ücret alacağına yansır", app =>
            {
                // One lawyer is enough here; the file is opened with no helper.
                var av = Kullanici(app, "avukat");
                // A fresh file with its own client, so the billing totals below are not mixed with
                // other tests' entries.
                var dosya = DosyaAc(app, av.Id);
                // The client id is taken from the file, as time entries are expected to fill it in
                // themselves.
                var muvId = app.Bul("dosya", dosya).Tam("muvekkil_id");

                // Süre, birim dakikaya göre yukarı yuvarlanır.
                app.Dogrula(Yakin(Hkp.YuvarlaSaat(50, 6), 0.9M, 0.001M) && Yakin(Hkp.YuvarlaSaat(61, 6), 1.1M, 0.001M)
                    && Yakin(Hkp.YuvarlaSaat(60, 15), 1.0M, 0.001M), "Yukarı yuvarlama hatalı (50 dk → 0,9; 61 dk → 1,1 saat olmalı).");

                // Saves a time entry dated today on the test file and returns the reloaded row, so
                // computed fields such as rounded hours, rate and amount can be read.
                Kayit ZamanEkle(int dk, int faturalanabilir = 1)
                {
                    // faturalanabilir defaults to 1; passing 0 marks work inside the agreed scope.
                    var id = app.Kaydet("zaman_kaydi", new Kayit
                    {
                        ["dosya_id"] = dosya, ["tarih"] = Tr.Bugun(), ["avukat"] = av.Id,
                        ["is_turu"] = "arastirma", ["sure_dakika"] = dk, ["aciklama"] = "Test çalışması",
                        ["faturalanabilir"] = faturalanabilir
                    }, null, null, KaydetSecenek.SessizSecenek);
                    // The reloaded row is returned, not the id, so callers can read the fields
                    // computed during the save.
                    return app.Bul("zaman_kaydi", id);
                }

                // Sözleşme yokken ayarlardaki varsayılan saatlik ücret; müvekkil dosyadan kendiliğinden dolar (30 dk → 0,5 saat).
                var z1 = ZamanEkle(30);
                // Reads the same setting the save would use, with 3,000 as the fallback, so the
                // check holds for any configured default.
                var varsayilan = app.SektorAyarOndalik("varsayilan_saatlik_ucret", 3000M);
                // 30 minutes is 0.5 hours, so the amount is half the default rate.
                app.Dogrula(z1.Tam("muvekkil_id") == muvId && Yakin(z1.Ondalik("saatlik_ucret"), varsayilan, 0.01M)
                    && Yakin(z1.Ondalik("tutar"), 0.5M * varsayilan, 0.01M), "Sözleşme yokken varsayılan saatlik ücret kullanılmalı ve müvekkil dosyadan dolmalı.");

                // Saatlik sözleşme: ücret sözleşmeden alınır.
                app.Kaydet("ucret_sozlesmesi", new Kayit
                {
                    ["muvekkil_id"] = muvId, ["dosya_id"] = dosya, ["konu"] = "Saatlik danışmanlık",
                    ["sozlesme_tarihi"] = Tr.Bugun(), ["ucret_turu"] = "saatlik", ["saatlik_ucret"] = 5000, ["tahmini_saat"] = 10
                }, null, null, KaydetSecenek.SessizSecenek);
                // 50 minutes in 6-minute units is 9 units, which is 54 minutes, so 0.9 hours at
                // 5,000 gives 4,500.
                var z2 = ZamanEkle(50);
                // The contract saved just before supplies the 5,000 rate; z1 was saved before it
                // and keeps the default rate.
                app.Dogrula(Yakin(z2.Ondalik("yuvarlanmis_saat"), 0.9M, 0.001M) && Yakin(z2.Ondalik("saatlik_ucret"), 5000, 0.01M)
                    && Yakin(z2.Ondalik("tutar"), 4500, 0.01M), "50 dk → 0,9 saat × 5.000 = 4.500 TL olmalı, bulunan: " + S(z2.Ondalik("tutar")));
                // Faturalanamaz (kapsam içi) çalışma 0 TL.
                var z3 = ZamanEkle(45, 0);
                // 45 minutes of non-billable work must give an amount of 0.
                app.Dogrula(Yakin(z3.Ondalik("tutar"), 0, 0.01M), "Faturalanabilir olmayan (kapsam içi) kayıtta tutar 0 olmalı.");

                // Toplu faturalama: yalnız faturalanabilir kayıtlar faturalanır; toplam = kayıtların toplamı.
                var ucretOnce = Hkp.UcretAlacagi(app, muvId);
                // The billing range runs from the start of the current month to today, which
                // covers the three entries dated today.
                var fatura = Hkp.ZamanFaturala(app, muvId, Tr.AyBasi(Saat.Simdi), Tr.Bugun());
                // z1 and z2 are billed, and z3 is left out, so the total is z1's amount plus
                // 4,500.
                app.Dogrula(fatura.Adet == 2 && Yakin(fatura.Tutar, z1.Ondalik("tutar") + 4500, 0.01M),
                    "Yalnızca faturalanabilir 2 kayıt faturalanmalı, bulunan: " + fatura.Adet);
                // The non-billable entry must keep faturalandi at 0.
                app.Dogrula(app.Bul("zaman_kaydi", z3.Id).Tam("faturalandi") == 0, "Kapsam içi kayıt faturalanmamalı.");
                // Faturalanan çalışma vadesi gelmiş ücret alacağına yansır.
                app.Dogrula(Yakin(Hkp.UcretAlacagi(app, muvId) - ucretOnce, fatura.Tutar, 0.01M),
                    "Faturalanan çalışma vadesi gelmiş ücret alacağına eklenmeli.");
                // Faturalanmış zaman kaydı değiştirilemez.
                app.Dogrula(Engellendi(() => app.Kaydet("zaman_kaydi", new Kayit { ["sure_dakika"] = 120 }, z2.Id, null, KaydetSecenek.SessizSecenek)),
                    "Faturalanmış zaman kaydının süresi değiştirilememeli.");
            });
        }
    }
}
