/*
 * Configures a law-office sector on top of ArayuzSektoru: fixed labels and a brand, then
 * Davranislar registers every table-level hook on the Davranis object d. The hooks are virtual
 * columns, row colours, before and after save or delete hooks, detail extras and list filters,
 * followed by dashboards, reports, pages, documents, setup, demo data and tests. Several colour
 * rules read virtual columns defined just before them, such as masraf_bakiyesi and acik_dosya for
 * clients and kalan_gun for deadlines. DosyaOnce, BagliDenetle and SureRengi are private bodies
 * used by those hooks. EkranSenaryolari builds sample screens from whatever rows the database
 * currently holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CY.Veri;
using CY.Arayuz;
using CY.Belge;

namespace HukukPusula
{
    /// <summary>
    /// HukukPusula sektör yapılandırması: avukatlık büroları için davranışlar, panolar,
    /// raporlar, özel sayfalar ve belgeler.
    /// </summary>
    public sealed class HukukPusulaSektoru : ArayuzSektoru
    {
        public override string GirisBasligi => "Dava, icra ve kesin süreler tek ekranda; hiçbir süre gözden kaçmasın.";
        public override string FirmaEtiketi => "Büro";
        public override string FirmaOrnegi => "Örn. Arslan & Kaplan Hukuk Bürosu";
        public override string DemoFirmaAdi => "Arslan & Kaplan Hukuk Bürosu";

        /// <summary>Marka.</summary>
        public override Marka Marka { get; } = new Marka
        {
            Ad = "HukukPusula",
            AsciiAd = "HukukPusula",
            UrunKodu = "HP",
            Sektor = "Avukatlık ve Hukuk Büroları",
            Slogan = "Dava, icra, kesin süre ve büro finansı tek yerde",
            // Avukatlığın geleneksel renk dili: yargı mavisi.
            Renk = "#1e3a6e",
            Ikon = "terazi",
            Surum = "1.0.0",
            GirisMaddeleri = new[]
            {
                "saat|Gerekçeli kesin süre hesabı: tatil, arife ve adli tatil kuralları",
                "kalkan|Dört göz onayı: ikinci avukat onaylamadan süre kesinleşmez",
                "terazi|Duruşma takvimi, çakışma uyarısı ve otomatik sonraki duruşma",
                "cekic|İcra kapak hesabı: dönemsel faiz, harç, AAÜT ve TBK 100 mahsubu",
                "cuzdan|Masraf avansı, ücret sözleşmesi, KDV/stopaj ve e-SMM hazırlığı",
            },
        };

        /// <summary>
        /// Save hooks receive the record, the previous record eski, the app and kalemler. DosyaOnce
        /// treats a null eski as a new record, and TahsilatYansit is also called with null after a
        /// delete.
        /// </summary>
        public override void Davranislar(Davranis d)
        {
            // --- Müvekkil ---
            d.Sanal("muvekkil", "masraf_bakiyesi",
                (k, app) => Hkp.AvansBakiyesi(app, k.Id));
            d.Sanal("muvekkil", "ucret_alacagi",
                (k, app) => Hkp.UcretAlacagi(app, k.Id));
            // Only files in state acik or beklemede are counted. A client with two acik files and
            // one kapandi file gets 2.
            d.Sanal("muvekkil", "acik_dosya", (k, app) =>
                app.Db.DegerTam("SELECT COUNT(*) FROM dosya WHERE muvekkil_id = ? AND durum IN ('acik','beklemede')",
                    k.Id));
            // Yellow needs both conditions: a balance below avans_uyari_esigi (default 1000) and
            // at least one open file. A balance of 600 with one open file is sari; 600 with none
            // gets no colour, and exactly 1000 gets no colour because the test is strict.
            d.SatirRengi("muvekkil", (k, app) =>
                k.Ondalik("masraf_bakiyesi") < app.SektorAyarOndalik("avans_uyari_esigi", 1000m) && k.Tam("acik_dosya") > 0 ? "sari" : null);
            d.DetayEk("muvekkil", (k, app) => HkpArayuz.MuvekkilOzeti(k, app));

            // --- Dosya: son işlem ve satır rengi ---
            d.Sanal("dosya", "islemsiz_gun", (k, app) =>
                k.Bos("son_islem_tarihi") ? 0 :
                Math.Max(0, Tr.GunFarki(k["son_islem_tarihi"], Tr.Bugun())));
            // Returns the earliest pending hearing from today on. SQL MIN over no matching rows
            // yields NULL, so files without an upcoming hearing get an empty value.
            d.Sanal("dosya", "sonraki_durusma", (k, app) =>
                app.Db.DegerMetin("SELECT MIN(tarih_saat) FROM durusma WHERE dosya_id = ? AND sonuc = 'bekliyor' AND tarih_saat >= ?",
                    k.Id, Tr.Bugun()));
            // Grey for kapandi or arsiv is checked first, so closed files are never yellow.
            // islemsiz_gun is clamped at 0 and is 0 when no last-action date exists; 100 idle days
            // against the default 90 gives sari, while exactly 90 gives nothing.
            d.SatirRengi("dosya", (k, app) =>
                k.Metin("durum") == "kapandi" || k.Metin("durum") == "arsiv" ? (string?)"gri" :
                k.Tam("islemsiz_gun") > app.SektorAyarTam("islemsiz_gun", 90) ? "sari" : null);
            // DosyaOnce fills the last-action date, stamps summary approval and closes the stage.
            d.KaydetOnce("dosya", (k, eski, app, kalemler) => DosyaOnce(k, eski, app));
            d.DetayEk("dosya", (k, app) => HkpArayuz.DosyaOzeti(k, app));
            // Dosya listesi erişim koşuluyla süzülür.
            d.ListeKosul("dosya", app => Hkp.ErisimKosulu(app, "id"));

            // --- Taraf / şahıs / muhatap ---
            // Tebligat: bila dönen tebligat kırmızı.
            d.SatirRengi("taraf", (k, app) =>
                k.Metin("tebligat_durumu") == "bila" ? "kirmizi" : null);
            // When a party is linked to an enforcement case but has no file, the file id is copied
            // from that icra_takip row. The party then falls under the dosya_id access filter
            // registered below. An existing dosya_id is never overwritten.
            d.KaydetOnce("taraf", (t, eski, app, kalemler) =>
            {
                if (!t.Bos("icra_takip_id") && t.Bos("dosya_id"))
                    t["dosya_id"] = Cevir.TamVeyaNull(app.Db.Deger("SELECT dosya_id FROM icra_takip WHERE id = ?", t.Tam("icra_takip_id")));
                return t;
            });
            // BagliDenetle only runs the linked-record check and returns null, so it adds no
            // detail content.
            d.DetayEk("taraf", (k, app) => BagliDenetle(k, app));
            d.ListeKosul("taraf", app => Hkp.ErisimKosulu(app, "dosya_id"));

            // --- Duruşma / oturum ---
            d.SatirRengi("durusma", (k, app) =>
                k.Metin("sonuc") == "bekliyor" && Hkp.Kars(k.Metin("tarih_saat"), Tr.Simdi()) < 0 ? "kirmizi" :
                k.Metin("sonuc") == "bekliyor" && Hkp.Gun(k.Metin("tarih_saat")) == Tr.Bugun() ? "sari" : null);
            d.KaydetOnce("durusma", (k, eski, app, kalemler) => Hkp.DurusmaKaydetOnce(app, k, eski));
            d.KaydetSonra("durusma", (k, eski, app, kalemler) => Hkp.DurusmaKaydetSonra(app, k, eski));
            // Deadline rows that point at a deleted hearing are detached rather than removed,
            // keeping the deadline while clearing durusma_id.
            d.SilOnce("durusma", (k, app) => app.Db.Sorgu("UPDATE sure_takip SET durusma_id = NULL WHERE durusma_id = ?", k.Id));
            d.DetayEk("durusma", (k, app) => BagliDenetle(k, app));
            d.ListeKosul("durusma", app => Hkp.ErisimKosulu(app, "dosya_id"));

            // --- Süre takibi ---
            d.Sanal("sure_takip", "kalan_gun", (k, app) =>
                k.Bos("gecerli_son_gun") ? null : (object)Tr.GunFarki(Tr.Bugun(), k["gecerli_son_gun"]));
            // kalan_gun counts days from today to gecerli_son_gun and is null when no date is set;
            // SureRengi turns it into a colour.
            d.SatirRengi("sure_takip", (k, app) => SureRengi(k));
            d.KaydetOnce("sure_takip", (k, eski, app, kalemler) => Hkp.SureKaydetOnce(app, k, eski));
            // The linked-record check runs before the summary is built, so a failing check
            // prevents the summary.
            d.DetayEk("sure_takip", (k, app) => { Hkp.BagliKayitDenetle(app, k); return HkpArayuz.SureOzeti(k, app); });
            d.ListeKosul("sure_takip", app => Hkp.ErisimKosulu(app, "dosya_id"));

            // --- Tatil günleri: her kayıttan sonra harita önbelleği ---
            d.KaydetOnce("tatil_gunu", (k, eski, app, kalemler) =>
            {
                // The year is the first four characters of Hkp.Gun's text for the date, which
                // relies on that text being year-first. It stays null when tarih is empty.
                k["yil"] = k.Bos("tarih") ? (long?)null : Cevir.Tam(Hkp.Gun(k.Metin("tarih")).Substring(0, 4));
                return k;
            });
            // The holiday map is rebuilt with the flag true after both save and delete, so edits
            // and removals both reach it.
            d.KaydetSonra("tatil_gunu", (k, eski, app, kalemler) => Hkp.TatilHaritasi(app, true));
            d.SilSonra("tatil_gunu", (k, app) => Hkp.TatilHaritasi(app, true));

            // --- Evrak ---
            d.SatirRengi("evrak", (k, app) =>
                k.Tam("sure_dogurur_mu") != 0 && k.Bos("teblig_tarihi") ? "sari" : null);
            d.KaydetOnce("evrak", (e, eski, app, kalemler) => Hkp.EvrakKaydetOnce(app, e, eski));
            d.KaydetSonra("evrak", (e, eski, app, kalemler) => Hkp.EvrakKaydetSonra(app, e));
            // Like the hearing delete hook, this unlinks deadlines from the document instead of
            // deleting them.
            d.SilOnce("evrak", (e, app) => app.Db.Sorgu("UPDATE sure_takip SET evrak_id = NULL WHERE evrak_id = ?", e.Id));
            d.DetayEk("evrak", (k, app) =>
            {
                // After the linked-record check, a gizli document throws for anyone who is neither
                // an administrator nor an avukat. The hook adds no detail content because it
                // returns null.
                Hkp.BagliKayitDenetle(app, k);
                if (k.Tam("gizli") != 0 && !app.Kimlik.Yonetici && app.Kimlik.Rol != "avukat")
                    throw new Hata("Bu evrak gizli olarak işaretlenmiş; yalnızca avukatlar görüntüleyebilir.");
                return null;
            });
            // Dosyadaki gizlilik süzgeci: gizli evrak yalnızca görebilen rollere (avukat/yönetici) döner.
            d.ListeKosul("evrak", app =>
            {
                // Starts from the file access condition; the gizli = 0 restriction below is added
                // only for logged-in users who are neither administrators nor avukat.
                var k = Hkp.ErisimKosulu(app, "dosya_id");
                if (app.Kimlik.Girisli && !app.Kimlik.Yonetici && app.Kimlik.Rol != "avukat") k["gizli"] = 0;
                return k;
            });

            // --- Vekaletname ---
            d.SatirRengi("vekaletname", (k, app) => k.Metin("durum") != "gecerli" ? "gri" : null);
            d.KaydetOnce("vekaletname", (v, eski, app, kalemler) =>
            {
                // A gecerli power of attorney whose sure_bitis is before today, with Kars below
                // zero read as "earlier", is switched to suresi_doldu. This only happens when the
                // row is saved.
                if (v.Metin("durum") == "gecerli" && !v.Bos("sure_bitis") &&
                    Hkp.Kars(v.Metin("sure_bitis"), Tr.Bugun()) < 0)
                    v["durum"] = "suresi_doldu";
                return v;
            });

            // --- İcra takibi ---
            d.SatirRengi("icra_takip", (k, app) =>
                k.Metin("asama") == "itiraz_edildi" ? "kirmizi" :
                k.Metin("asama") == "tahsil" || k.Metin("asama") == "kapandi" ? (string?)"gri" : null);
            d.KaydetOnce("icra_takip", (k, eski, app, kalemler) => Hkp.IcraKaydetOnce(app, k, eski, kalemler));
            d.KaydetSonra("icra_takip", (k, eski, app, kalemler) => Hkp.IcraKaydetSonra(app, k, eski));
            // Cleanup before deleting an enforcement case is left to Hkp.IcraSilOnce.
            d.SilOnce("icra_takip", (t, app) => Hkp.IcraSilOnce(app, t));
            d.DetayEk("icra_takip", (k, app) => HkpArayuz.IcraOzeti(k, app));
            d.ListeKosul("icra_takip", app => Hkp.ErisimKosulu(app, "dosya_id"));

            // --- Ücret sözleşmesi ---
            d.SatirRengi("ucret_sozlesmesi", (k, app) =>
                k.Bos("uyari_notu") ? (k.Metin("durum") != "aktif" ? "gri" : null) : "kirmizi");
            d.KaydetOnce("ucret_sozlesmesi", (k, eski, app, kalemler) => Hkp.UcretSozlesmesiKaydetOnce(app, k, eski, kalemler));
            // Installments are regenerated from the saved contract's id after every save.
            d.KaydetSonra("ucret_sozlesmesi", (k, eski, app, kalemler) => Hkp.SozlesmeTaksitleriYenile(app, k.Id));
            // Before a contract is deleted, payments tied to any of its installments lose that
            // link, so the payment rows remain.
            d.SilOnce("ucret_sozlesmesi", (k, app) => app.Db.Sorgu(
                "UPDATE tahsilat SET ucret_taksit_id = NULL WHERE ucret_taksit_id IN (SELECT id FROM ucret_taksit WHERE ucret_sozlesmesi_id = ?)", k.Id));
            d.DetayEk("ucret_sozlesmesi", (k, app) => HkpArayuz.SozlesmeOzeti(k, app));

            // --- Masraf: silinince icra toplamı yenilenir ---
            d.KaydetOnce("masraf", (m, eski, app, kalemler) => Hkp.MasrafKaydetOnce(app, m));
            d.KaydetSonra("masraf", (m, eski, app, kalemler) => Hkp.MasrafKaydetSonra(app, m, eski));
            d.SilSonra("masraf", (m, app) =>
            {
                // Totals of the linked enforcement case are recalculated after a cost is deleted,
                // passing null as the third argument. Costs without a case are skipped.
                if (!m.Bos("icra_takip_id")) Hkp.IcraYenile(app, m.Tam("icra_takip_id"), null);
            });

            // --- Tahsilat: KDV/stopaj ve ilgili kayıtların yansıması ---
            d.Varsayilan("tahsilat", "kdv_orani", app => app.SektorAyar("kdv_orani", 20));
            // A payment that needs an SMM but has no esmm_no is red, and this check comes before
            // the yellow for client transfers and advance refunds.
            d.SatirRengi("tahsilat", (k, app) =>
                k.Tam("smm_gerekli") != 0 && k.Bos("esmm_no") ? "kirmizi" :
                k.Metin("tur") == "muvekkile_aktarim" || k.Metin("tur") == "avans_iadesi" ? (string?)"sari" : null);
            d.KaydetOnce("tahsilat", (k, eski, app, kalemler) => Hkp.TahsilatKaydetOnce(app, k, eski));
            // TahsilatYansit receives the old record after a save and null after a delete, so one
            // routine handles both.
            d.KaydetSonra("tahsilat", (k, eski, app, kalemler) => Hkp.TahsilatYansit(app, k, eski));
            d.SilSonra("tahsilat", (k, app) => Hkp.TahsilatYansit(app, k, null));

            // --- Görev ---
            d.SatirRengi("gorev", (k, app) =>
                k.Metin("durum") == "tamamlandi" || k.Metin("durum") == "iptal" ? (string?)"gri" :
                Hkp.Kars(k.Metin("son_tarih"), Tr.Simdi()) < 0 ? "kirmizi" :
                Hkp.Gun(k.Metin("son_tarih")) == Tr.Bugun() ? "sari" : null);
            d.KaydetOnce("gorev", (g, eski, app, kalemler) =>
            {
                // A completed task keeps an existing completion time or gets the current time. Any
                // other status clears it, so reopening a task drops the timestamp.
                g["tamamlanma"] = g.Metin("durum") == "tamamlandi" ? (Hkp.DoluVeyaNull(g["tamamlanma"]) ?? Tr.Simdi()) : null;
                return g;
            });
            d.KaydetSonra("gorev", (g, eski, app, kalemler) =>
            {
                // A completed task on a file moves the file's last action to the completion time,
                // which resets islemsiz_gun.
                if (g.Metin("durum") == "tamamlandi" && !g.Bos("dosya_id")) Hkp.SonIslem(app, g.Tam("dosya_id"), g.Metin("tamamlanma"));
            });
            d.ListeKosul("gorev", app =>
            {
                // Interns and clerks are further limited to tasks they were assigned or created.
                var k = Hkp.ErisimKosulu(app, "dosya_id");
                if (app.Kimlik.Rol == "stajyer" || app.Kimlik.Rol == "katip")
                {
                    // The id is written with the invariant culture so the number appears plainly
                    // inside the raw SQL fragment.
                    var benimId = Hkp.Ben(app).ToString(System.Globalization.CultureInfo.InvariantCulture);
                    k.Add("(`atanan` = " + benimId + " OR `atayan` = " + benimId + ")");
                }
                return k;
            });

            // --- Zaman kaydı ---
            d.SatirRengi("zaman_kaydi", (k, app) =>
                k.Tam("faturalanabilir") == 0 ? "gri" : k.Tam("faturalandi") == 0 ? "sari" : null);
            d.KaydetOnce("zaman_kaydi", (z, eski, app, kalemler) => Hkp.ZamanKaydetOnce(app, z, eski));
            // Every saved time entry pushes its date as the file's last action.
            d.KaydetSonra("zaman_kaydi", (z, eski, app, kalemler) => Hkp.SonIslem(app, z.Tam("dosya_id"), z.Metin("tarih")));
            d.DetayEk("zaman_kaydi", (k, app) => BagliDenetle(k, app));
            d.ListeKosul("zaman_kaydi", app =>
            {
                // Interns only see entries whose avukat matches the ':kullanici' token, while
                // other roles keep the plain file access condition.
                var k = Hkp.ErisimKosulu(app, "dosya_id");
                if (app.Kimlik.Rol == "stajyer") k["avukat"] = ":kullanici";
                return k;
            });

            // --- Panolar: duruşmalar, süreler, finans ---
            d.PanoOzel(6, app => HkpArayuz.PanoDurusmalar(app));
            d.PanoOzel(7, app => HkpArayuz.PanoSureler(app));
            d.PanoOzel(8, app => HkpArayuz.PanoFinans(app));

            // --- Raporlar ---
            d.Rapor("sure-raporu", HkpRaporlar.SureRaporu);
            d.Rapor("durusma-ajandasi", HkpRaporlar.DurusmaAjandasi);
            d.Rapor("icra-portfoyu", HkpRaporlar.IcraPortfoyu);
            d.Rapor("tahsilat-esmm", HkpRaporlar.TahsilatEsmm);
            d.Rapor("zaman-raporu", HkpRaporlar.ZamanRaporu);
            d.Rapor("islemsiz-dosyalar", HkpRaporlar.IslemsizDosyalar);

            // --- Özel sayfalar ---
            d.Sayfa("sure-hesaplayici", SureHesaplayiciSayfasi.Ciz);
            // The key kapak-hesabi is used both here for a page and below for a document, through
            // different registration methods.
            d.Sayfa("kapak-hesabi", KapakHesabiSayfasi.Ciz);
            d.Sayfa("toplu-icra", TopluIcraSayfasi.Ciz);
            d.Sayfa("ucret-hesaplayici", UcretHesaplayiciSayfasi.Ciz);
            d.Sayfa("durum-ozeti", DurumOzetiSayfasi.Ciz);

            // --- Belgeler ---
            d.BelgeYaz("muvekkil-ekstresi", HkpBelgeler.MuvekkilEkstresi);
            d.BelgeYaz("avans-talep", HkpBelgeler.AvansTalep);
            d.BelgeYaz("ucret-sozlesmesi", HkpBelgeler.UcretSozlesmesi);
            d.BelgeYaz("tahsilat-fisi", HkpBelgeler.TahsilatFisi);
            d.BelgeYaz("sure-hesap-belgesi", HkpBelgeler.SureHesap);
            d.BelgeYaz("kapak-hesabi", HkpBelgeler.KapakHesabi);
            d.BelgeYaz("takip-talebi", HkpBelgeler.TakipTalebi);
            d.BelgeYaz("faaliyet-raporu", HkpBelgeler.FaaliyetRaporu);
            d.BelgeYaz("kvkk-aydinlatma", HkpBelgeler.KvkkAydinlatma);

            // --- Kurulum, demo, testler ---
            d.Baslangic(Hkp.KatalogHazirla);
            d.Demo(HkpDemo.Yukle);
            // The test registry receives the same Davranis object, so tests are registered
            // alongside the hooks.
            HkpTestler.Kaydet(d);
        }

        /// <summary>
        /// Dosya kaydı öncesi: son işlem tarihi, değişen durum özetinin onay damgası
        /// ve kapanan dosyada aşamanın kapatılması.
        /// </summary>
        private static Kayit DosyaOnce(Kayit d, Kayit eski, Uygulama app)
        {
            // A missing last-action date falls back to the opening date, then to today, so idle
            // days start counting from when the file was opened.
            if (d.Bos("son_islem_tarihi"))
                d["son_islem_tarihi"] = Hkp.DoluVeyaNull(d["acilis_tarihi"]) ?? Tr.Bugun();
            // The approval stamp is set only for a new record or a changed, non-blank summary. An
            // unchanged or blank summary keeps the previous stamp.
            if (d.Metin("durum_ozeti").Trim().Length > 0 &&
                (eski == null || eski.Metin("durum_ozeti") != d.Metin("durum_ozeti")))
            {
                d["ozet_onay_tarihi"] = Tr.Simdi();
                d["ozet_onaylayan"] = app.Kimlik.KullaniciId;
            }
            // The stage is set to kapandi only when an existing file moves into kapandi; a file
            // created already closed keeps its stage.
            if (d.Metin("durum") == "kapandi" && d.Metin("asama") != "kapandi" &&
                eski != null && eski.Metin("durum") != "kapandi")
                d["asama"] = "kapandi";
            return d;
        }

        private static object BagliDenetle(Kayit k, Uygulama app)
        {
            Hkp.BagliKayitDenetle(app, k);
            return null;
        }

        /// <summary>
        /// Süre rengi: kaçırılan süre kırmızı, bekliyor dışındaki durumlar gri.
        /// Bekleyen süre, kontrol onayı yoksa ya da en çok 1 gün kaldıysa kırmızı;
        /// en çok 7 gün kaldıysa sarı.
        /// </summary>
        private static string SureRengi(Kayit k)
        {
            // Checks run in this order: kacirildi is red and every other non-bekliyor state is
            // grey. A pending deadline without kontrol_onayi is red no matter how far away it is.
            // Otherwise 1 or fewer days left, including overdue, is red, and up to 7 is yellow. An
            // approved deadline with 5 days left is yellow, and one with no date gets no colour.
            string durum = k.Metin("durum");
            if (durum == "kacirildi") return "kirmizi";
            if (durum != "bekliyor") return "gri";
            long? kalanGun = k.TamVeyaNull("kalan_gun");
            if (k.Tam("kontrol_onayi") == 0 || (kalanGun != null && kalanGun <= 1)) return "kirmizi";
            return kalanGun != null && kalanGun <= 7 ? "sari" : null;
        }

        /// <summary>Sektöre özel örnek ekranlar.</summary>
        public override System.Collections.Generic.IEnumerable<EkranSenaryosu> EkranSenaryolari(Uygulama app)
        {
            // Süre hesaplayıcısı dolu sonuçla: istinaf süresi, tebliğ üç gün önce.
            var istinaf = Hkp.SureTanimiKod(app, "HMK_ISTINAF");
            // Because this is an iterator, these queries run only as the caller enumerates. The
            // first open hukuk file by id is used, and 0 is passed when none exists.
            var hukukDosyasi = app.Listele("dosya", new Kosul { ["durum"] = "acik", ["tur"] = "hukuk" }, "id ASC", 1)
                .FirstOrDefault();
            // The scenario appears only if a deadline definition with code HMK_ISTINAF exists, and
            // it uses a start date three days before today.
            if (istinaf != null)
                yield return new EkranSenaryosu("sayfa-sure-hesaplayici-sonuc", "s:sure-hesaplayici",
                    new { tanim = istinaf.Id, bas = Hkp.TarihMetni(Saat.Bugun.AddDays(-3)),
                        dosya = hukukDosyasi?.Id ?? 0L });
            // Kapak hesabı: en çok tahsilatı olan takip.
            var takip = app.Db.DegerTam("SELECT icra_takip_id FROM tahsilat WHERE tur = 'icra_tahsilati' AND icra_takip_id IS NOT NULL GROUP BY icra_takip_id ORDER BY COUNT(*) DESC, icra_takip_id LIMIT 1");
            // 0 means no enforcement collection exists; ties in collection count go to the lower
            // takip id.
            if (takip != 0)
                yield return new EkranSenaryosu("sayfa-kapak-hesabi-takip", "s:kapak-hesabi", new { takip });
            // Durum özeti: en çok açık dosyası olan müvekkil.
            var muv = app.Db.DegerTam("SELECT muvekkil_id FROM dosya WHERE durum IN ('acik','beklemede') AND COALESCE(ozel_nitelikli, 0) = 0 AND tur <> 'icra' GROUP BY muvekkil_id ORDER BY COUNT(*) DESC, muvekkil_id LIMIT 1");
            // Special-category files and icra files are excluded from the count, and ties go to
            // the lower client id.
            if (muv != 0)
                yield return new EkranSenaryosu("sayfa-durum-ozeti-muvekkil", "s:durum-ozeti", new { muvekkil = muv });
            // Fixed inputs, so this scenario and both bulk-enforcement tabs are always produced.
            yield return new EkranSenaryosu("sayfa-ucret-hesaplayici-hesap", "s:ucret-hesaplayici",
                new { mahkeme = "asliye_hukuk", dava_degeri = "750000", tutar = "120000", yon = "net" });
            yield return new EkranSenaryosu("sayfa-toplu-icra-kesinlesme", "s:toplu-icra", new { sekme = "kesinlesme" });
            yield return new EkranSenaryosu("sayfa-toplu-icra-islem", "s:toplu-icra", new { sekme = "islem" });
            // Kontrol onayı bekleyen bir süre kaydı.
            var bekleyen = app.Listele("sure_takip", new Kosul { ["durum"] = "bekliyor", ["kontrol_onayi"] = 0 }, "gecerli_son_gun ASC", 1).FirstOrDefault();
            // Chooses the unapproved pending deadline with the earliest effective end date, if one
            // exists.
            if (bekleyen != null)
                yield return new EkranSenaryosu("liste-sure-onay-bekleyen", "v:sure_takip", bekleyen.Id);
        }
    }
}
