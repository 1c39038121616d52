/*
 * Fills a fresh application database with a linked set of demo law-office records: settings and
 * staff accounts, interest-rate slices, clients, powers of attorney, case files, parties,
 * hearings, documents, enforcement proceedings, costs, fee contracts, time entries, collections
 * and tasks. Yukle runs the steps in a fixed order. Later steps index the id dictionaries and user
 * id fields filled by earlier ones, and Tahsilatlar reads installment and time-entry rows back
 * from the database. Every date is an offset from one day captured at construction, so the demo
 * always looks current. After documents and proceedings are saved, their deadline rows are looked
 * up and approved through Onayla, and some are also marked complete.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CY.Veri;
namespace HukukPusula;

/// <summary>Demo veri yükleyici.</summary>
internal sealed class HkpDemoYukleyici
{
    /// <summary>
    /// Application object that every step saves through with Kaydet, and whose app.Db connection
    /// the raw SQL lookups in SureBul, TakipDosyasi, Hazirla and Tahsilatlar use.
    /// </summary>
    private readonly Uygulama app;
    /// <summary>
    /// Invariant culture for every number turned into text, so years, registry numbers and padded
    /// receipt numbers get plain digits whatever culture the machine uses.
    /// </summary>
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    /// <summary>
    /// Save option passed as the last argument of every app.Kaydet call in this class, including
    /// the approval inside Onayla.
    /// </summary>
    private readonly KaydetSecenek s = KaydetSecenek.SessizSecenek;
    /// <summary>
    /// Today's date text, taken once when the object is built; G, Isg and the helpers built on them
    /// count from it, so all records of one run share the same reference day.
    /// </summary>
    private readonly string bugun = Tr.Bugun();
    /// <summary>
    /// Start of the current month as text. ZamanKaydi marks earlier entries as already invoiced,
    /// and one installment payment in Tahsilatlar is never dated before it.
    /// </summary>
    private readonly string ayBasi = Tr.AyBasi(Saat.Simdi);
    /// <summary>
    /// buYil appears in docket numbers, portfolio codes, contract subjects and receipt numbers;
    /// gecenYil only in docket and decision numbers of older files. Both are set in the
    /// constructor.
    /// </summary>
    private readonly string buYil;
    private readonly string gecenYil;

    public HkpDemoYukleyici(Uygulama app)
    {
        this.app = app;
        // The year is read from Saat.Bugun, separately from the bugun text; year y gives buYil y
        // and gecenYil y − 1, both formatted with Inv.
        var y = Saat.Bugun.Year;
        buYil = y.ToString(Inv);
        gecenYil = (y - 1).ToString(Inv);
    }

    /// <summary>Bugünden n gün sonrası (yyyy-MM-dd).</summary>
    private string G(int n) => Tr.TarihEkle(bugun, n, "day");

    /// <summary>Hafta sonuna düşen tarihi pazartesiye öteler.</summary>
    private string Isg(int n)
    {
        // Raw date n days from today, before any weekend shift.
        var t = G(n);
        // Weekday number of that date; the check below treats 6 and 7 as the weekend.
        var g = Tr.IsoGun(Hkp.TarihNesne(t));
        // Numbers below 6 pass unchanged; otherwise 8 − g days are added, so 6 moves 2 days and 7
        // moves 1 day, both landing on the following Monday.
        return g < 6 ? t : Tr.TarihEkle(t, 8 - g, "day");
    }

    /// <summary>Gün offseti + saat → yyyy-MM-dd HH:mm:ss</summary>
    private string Gs(int n, string saat) => G(n) + " " + saat + ":00";
    /// <summary>
    /// Like Gs, but on the weekend-shifted date from Isg: Igs(9, "10:00") gives the Isg(9) date
    /// followed by " 10:00:00".
    /// </summary>
    private string Igs(int n, string saat) => Isg(n) + " " + saat + ":00";
    /// <summary>
    /// Map the short keys used throughout this class to ids returned by app.Kaydet, for clients,
    /// case files, enforcement proceedings and fee contracts. Muvekkiller, Dosyalar, IcraTakipleri
    /// and UcretSozlesmeleri fill them, and later steps index them directly, so a misspelled or
    /// not-yet-stored key throws KeyNotFoundException. Keys compare ordinally, so case matters.
    /// </summary>
    private readonly Dictionary<string, long> muv = new(StringComparer.Ordinal), dosya = new(StringComparer.Ordinal),
        takip = new(StringComparer.Ordinal), sozlesme = new(StringComparer.Ordinal);
    /// <summary>
    /// User ids set in Hazirla and used as responsible lawyers, assistants, hearing participants,
    /// time-entry authors and task assignees in the later steps, so Hazirla has to run first.
    /// </summary>
    private long yon, av1, av2, stj, ktp;

    /// <summary>Eksik alanları varsayılanlarla doldurur (öğe kendi değerini korur).</summary>
    private static Kayit Ek(Kayit v, Kayit varsayilan)
    {
        // Copies only keys absent from v, changing v in place and returning it. With defaults
        // durum acik and il Ankara, an entry that already holds durum kapandi keeps kapandi and
        // gains il Ankara.
        foreach (var (k, val) in varsayilan) if (!v.ContainsKey(k)) v[k] = val;
        return v;
    }

    /// <summary>Süreyi kontrol eden kullanıcı adına onaylar.</summary>
    private void Onayla(long? sureId)
    {
        // A null or zero id means there is nothing to approve, so no row is loaded; this lets
        // callers pass SureBul results without checking them.
        var sure = sureId.GetValueOrDefault() != 0 ? app.Bul("sure_takip", sureId.Value) : null;
        // Rows that are missing or have an empty kontrol_eden stay unapproved and the method
        // returns quietly.
        if (sure is null || sure.Bos("kontrol_eden")) return;
        // The update carries only kontrol_onayi = 1 for the existing row id. It is passed as a
        // callback to Hkp.Olarak together with the user row for the kontrol_eden id, so it is tied
        // to that user rather than to whoever runs the loader.
        Hkp.Olarak(app, app.Kimlik.KullaniciSatiri(sure.Tam("kontrol_eden")),
            () => app.Kaydet("sure_takip", new Kayit { ["kontrol_onayi"] = 1 }, sure.Id, null, s));
    }

    /// <summary>Verilen alana göre son eklenen süre kaydını bulur.</summary>
    private long? SureBul(string alan, long deger)
    {
        // The column name is concatenated into the SQL text, so a name containing any character
        // other than a letter, digit or underscore is refused with null and no query is run.
        if (!(alan ?? string.Empty).All(c => char.IsLetterOrDigit(c) || c == '_')) return null;
        // The value is bound as a parameter. Ordering by descending id returns the most recently
        // created matching deadline row when several share the same value.
        var id = app.Db.DegerTam("SELECT id FROM sure_takip WHERE `" + alan + "` = ? ORDER BY id DESC LIMIT 1", deger);
        // DegerTam's zero result becomes null, so callers can test with "is long" and Onayla skips
        // it.
        return id != 0 ? id : (long?)null;
    }

    /// <summary>İcra takibinin bağlı olduğu dosya_id'yi getirir.</summary>
    private long TakipDosyasi(string k) => app.Db.DegerTam("SELECT dosya_id FROM icra_takip WHERE id = ?", takip[k]);

    /// <summary>
    /// Order matters. Hazirla sets the user ids. Muvekkiller and Dosyalar fill the key maps used by
    /// nearly every later step. IcraTakipleri must come before Masraflar, Tahsilatlar and Gorevler,
    /// which resolve takip keys. UcretSozlesmeleri and ZamanKayitlari must come before Tahsilatlar,
    /// which queries their installment and time-entry rows.
    /// </summary>
    public void Yukle()
    {
        Hazirla();
        FaizOranlari();
        Muvekkiller();
        Vekaletnameler();
        Dosyalar();
        Taraflar();
        Durusmalar();
        Evraklar();
        IcraTakipleri();
        Masraflar();
        UcretSozlesmeleri();
        ZamanKayitlari();
        Tahsilatlar();
        Gorevler();
        // Called only after every record has been saved.
        app.BildirimleriAl();
    }

    /// <summary>
    /// Writes the office settings, prepares the catalog through Hkp.KatalogHazirla, then resolves
    /// the administrator and creates the staff accounts whose ids later steps use.
    /// </summary>
    private void Hazirla()
    {
        app.AyarYaz("firma_adi", "Arslan & Kaplan Hukuk Bürosu");
        app.AyarYaz("firma_adres", "Kızılay Mah. Ziya Gökalp Cad. No:28 Kat:4 Çankaya/Ankara");
        app.AyarYaz("firma_telefon", "03124185522");
        app.AyarYaz("firma_eposta", "buro@ornekhukukburosu.example");
        app.AyarYaz("firma_vergi_dairesi", "Kavaklıdere");
        // Tax number and IBAN come from Demo helpers instead of fixed text.
        app.AyarYaz("firma_vergi_no", Demo.Tckn());
        app.AyarYaz("firma_iban", Demo.Iban());
        app.AyarYaz("belge_alt_notu", "Avukat-müvekkil gizliliği kapsamındadır.");
        Hkp.KatalogHazirla(app);

        // The administrator is the lowest-id user with role yonetici already present in
        // sistem_kullanici; later steps use yon as a responsible lawyer, participant and
        // time-entry author.
        yon = app.Db.DegerTam("SELECT id FROM sistem_kullanici WHERE rol = 'yonetici' ORDER BY id LIMIT 1");
        // The four kept ids become the two lawyers, the trainee and the clerk referred to
        // throughout the later steps.
        av1 = app.KullaniciOlustur("Murat Kaplan", "avukat@demo.local", "Demo1234", "avukat", "05324185523");
        av2 = app.KullaniciOlustur("Elif Şahin", "avukat2@demo.local", "Demo1234", "avukat", "05354185524");
        stj = app.KullaniciOlustur("Can Yıldız", "stajyer@demo.local", "Demo1234", "stajyer");
        ktp = app.KullaniciOlustur("Zeynep Koç", "katip@demo.local", "Demo1234", "katip");
        // This account's id is not stored because no later step assigns anything to it.
        app.KullaniciOlustur("Hakan Aydın", "muhasebe@demo.local", "Demo1234", "muhasebe");
    }

    /// <summary>
    /// Seeds interest-rate slices with two rates per start date, one per interest type.
    /// </summary>
    private void FaizOranlari()
    {
        (string baslangic, decimal oran)[] dilim =
        {
            ("2024-01-01", 41.75m), ("2024-04-01", 51.75m),
            ("2025-01-01", 48.25m), ("2025-07-01", 45.25m), ("2026-01-01", 40.75m), ("2026-07-01", 38.25m),
        };
        // Six slices give twelve rows in faiz_orani.
        foreach (var (baslangic, oran) in dilim)
        {
            app.Kaydet("faiz_orani", new Kayit
            {
                ["faiz_turu"] = "ticari_avans", ["baslangic_tarihi"] = baslangic, ["yillik_oran"] = oran,
                ["kaynak"] = "Örnek oran (demo) — TCMB duyurusundan güncelleyin",
            }, null, null, s);
            // The reeskont rate is one point below the ticari_avans rate of the same slice, so
            // 41.75 gives 40.75.
            app.Kaydet("faiz_orani", new Kayit
            {
                ["faiz_turu"] = "reeskont", ["baslangic_tarihi"] = baslangic, ["yillik_oran"] = oran - 1m,
                ["kaynak"] = "Örnek oran (demo) — TCMB duyurusundan güncelleyin",
            }, null, null, s);
        }
    }

    /// <summary>
    /// Creates ten clients and stores each id in muv under its short key. The tuple holds key,
    /// name, type, withholding flag, responsible user, tags, and the WhatsApp and e-mail
    /// notification flags in that order.
    /// </summary>
    private void Muvekkiller()
    {
        // anahtar, ad, tur, tevkifat, sorumlu, etiketler, whatsapp, eposta
        (string k, string ad, string tur, int tev, long av, string[] et, int wp, int ep)[] liste =
        {
            ("ahmet",    "Ahmet Yılmaz",                       "gercek_kisi", 0, av2, new[] { "bireysel" },                       1, 1),
            ("ayse",     "Ayşe Demir",                         "gercek_kisi", 0, av1, new[] { "bireysel" },                       1, 0),
            ("mehmet",   "Mehmet Öztürk",                      "gercek_kisi", 0, yon, new[] { "bireysel" },                       1, 1),
            ("fatma",    "Fatma Çelik",                        "gercek_kisi", 0, av2, new[] { "bireysel" },                       0, 0),
            ("anadolu",  "Anadolu Yapı Malzemeleri A.Ş.",      "tuzel_kisi",  1, yon, new[] { "kurumsal", "danismanlik" },        1, 1),
            ("baskent",  "Başkent Gıda San. ve Tic. Ltd. Şti.", "tuzel_kisi", 1, av2, new[] { "kurumsal", "icra_portfoy" },       1, 1),
            ("ege",      "Ege Finans Faktoring A.Ş.",          "tuzel_kisi",  1, av1, new[] { "kurumsal", "banka", "icra_portfoy" }, 1, 1),
            ("yildiz",   "Yıldız Sitesi Toplu Yapı Yönetimi",   "tuzel_kisi",  0, av1, new[] { "kurumsal", "icra_portfoy" },       1, 1),
            ("huseyin",  "Hüseyin Kara",                        "gercek_kisi", 0, av1, new[] { "bireysel" },                       1, 0),
            ("selin",    "Selin Aksoy",                         "gercek_kisi", 0, av2, new[] { "bireysel" },                       1, 1),
        };
        // The responsible user in each tuple is yon, av1 or av2, so Hazirla must already have set
        // them.
        foreach (var (k, ad, tur, tev, av, et, wp, ep) in liste)
        {
            // Legal entities get a tax number, tax office, a domain-style e-mail and an IBAN;
            // natural persons get an identity number, a personal e-mail and no IBAN or tax office.
            var tuzel = tur == "tuzel_kisi";
            // Only the first space-separated word of the name feeds the e-mail address: the domain
            // for legal entities, Demo.Eposta for persons.
            var ilkAd = ad.Split(' ')[0];
            // The id returned here is what every later muv lookup gets. The registry number is
            // built only for legal entities other than the yildiz key: "0", a random 9-digit
            // number, "00001" and one digit, 16 characters in all. The KVKK date is null for the
            // fatma key and otherwise 60 to 300 days back. Explicit consent is 1 only for the
            // ahmet and mehmet keys.
            muv[k] = app.Kaydet("muvekkil", new Kayit
            {
                ["ad_soyad_unvan"] = ad, ["tur"] = tur,
                ["tckn_vkn"] = tuzel ? Demo.Vkn() : Demo.Tckn(),
                ["vergi_dairesi"] = tuzel ? Demo.Sec(new[] { "Kavaklıdere", "Ulus", "Maltepe", "Ostim" }) : null,
                ["mersis_no"] = tuzel && k != "yildiz" ? "0" + Demo.Sayi(100000000L, 999999999L).ToString(Inv) + "00001" + Demo.Sayi(1L, 9L).ToString(Inv) : null,
                ["telefon"] = Demo.Telefon(),
                ["eposta"] = tuzel ? $"hukuk@{Tr.KisaAdYap(ilkAd)}.com.tr" : Demo.Eposta(ilkAd),
                ["il"] = "Ankara", ["adres"] = Demo.Adres("Ankara"),
                ["iban"] = tuzel ? Demo.Iban() : null,
                ["tevkifat_sorumlusu_mu"] = tev,
                ["sorumlu_avukat"] = av,
                ["etiketler"] = et,
                ["kvkk_aydinlatma_tarihi"] = k == "fatma" ? null : G(-(int)Demo.Sayi(60, 300)),
                ["acik_riza"] = k is "ahmet" or "mehmet" ? 1 : 0,
                ["whatsapp_bilgilendirme"] = wp,
                ["eposta_bilgilendirme"] = ep,
            }, null, null, s);
        }
    }

    /// <summary>
    /// Saves eleven powers of attorney; one client key appears twice, with an older revoked
    /// instrument and a newer valid one. gun is the issue-date offset and bitisGun an optional
    /// expiry offset.
    /// </summary>
    private void Vekaletnameler()
    {
        (string k, string noter, int gun, string[] yetki, string durum, int? bitisGun)[] liste =
        {
            ("ahmet",    "Ankara 12. Noterliği",               -95, new[] { "sulh", "feragat", "kabul", "ibra", "ahzu_kabz", "baskasini_tevkil" }, "gecerli", null),
            ("ayse",     "Ankara 31. Noterliği",               -130, new[] { "ahzu_kabz", "sulh", "feragat", "kabul", "baskasini_tevkil" },         "gecerli", null),
            ("mehmet",   "Ankara 5. Noterliği",                -410, new[] { "ahzu_kabz", "sulh", "feragat", "kabul", "ibra", "baskasini_tevkil" }, "gecerli", null),
            ("fatma",    "Ankara 19. Noterliği",               -220, new[] { "sulh", "tahliye", "baskasini_tevkil" },                               "gecerli", null),
            ("anadolu",  "Ankara 2. Noterliği",                -330, new[] { "ahzu_kabz", "sulh", "feragat", "kabul", "ibra", "tahkim", "haciz", "ihtiyati_tedbir", "baskasini_tevkil" }, "gecerli", 20),
            ("baskent",  "Ankara 44. Noterliği",               -260, new[] { "ahzu_kabz", "haciz", "sulh", "feragat", "kabul", "baskasini_tevkil" }, "gecerli", null),
            ("ege",      "İstanbul Kadıköy 7. Noterliği",      -300, new[] { "ahzu_kabz", "haciz", "feragat", "ibra", "sulh", "baskasini_tevkil" }, "gecerli", 240),
            ("yildiz",   "Ankara 27. Noterliği",               -180, new[] { "ahzu_kabz", "haciz", "baskasini_tevkil" },                            "gecerli", null),
            ("huseyin",  "Ankara 8. Noterliği",                -700, new[] { "ahzu_kabz", "sulh" },                                                 "azil", null),
            ("huseyin",  "Ankara 8. Noterliği",                 -45, new[] { "ahzu_kabz", "sulh", "feragat", "kabul", "baskasini_tevkil" },         "gecerli", null),
            ("selin",    "Ankara 14. Noterliği",                -80, new[] { "ahzu_kabz", "sulh", "feragat", "kabul", "ibra" },                     "gecerli", null),
        };
        // Only muv is read here, so every key in the list must be one of the ten client keys
        // stored by Muvekkiller.
        foreach (var (k, noter, gun, yetki, durum, bitisGun) in liste)
        {
            // The type comes from the key: ege, yildiz and baskent give icra, anadolu gives
            // sirket, anything else genel_dava. sure_bitis stays null without bitisGun. A
            // revocation date 60 days back is set only when durum is azil.
            app.Kaydet("vekaletname", new Kayit
            {
                ["muvekkil_id"] = muv[k], ["noter"] = noter, ["tarih"] = G(gun), ["yevmiye_no"] = Demo.Sayi(10000, 39999).ToString(Inv),
                ["tur"] = k is "ege" or "yildiz" or "baskent" ? "icra" : k == "anadolu" ? "sirket" : "genel_dava",
                ["yetkiler"] = yetki, ["vekiller"] = "Av. Selin Arslan, Av. Murat Kaplan, Av. Elif Şahin",
                ["sure_bitis"] = bitisGun is int b ? G(b) : null, ["durum"] = durum,
                ["azil_istifa_tarihi"] = durum == "azil" ? G(-60) : null,
            }, null, null, s);
        }
    }

    /// <summary>
    /// Creates thirteen case files and keeps each id in dosya. Docket numbers are built from buYil
    /// or gecenYil so they follow the run year.
    /// </summary>
    private void Dosyalar()
    {
        // Local helper that applies the file defaults and stores the saved id; reusing a key would
        // replace the earlier id in dosya.
        void DosyaEkle(string anahtar, Kayit v)
        {
            // Defaults are open status, subject to judicial recess, and Ankara province. The
            // danismanlik and iseiade files override the recess flag with 0, and the closed or
            // pending files override durum with kapandi or beklemede.
            dosya[anahtar] = app.Kaydet("dosya", Ek(v, new Kayit
            { ["durum"] = "acik", ["adli_tatile_tabi"] = 1, ["il"] = "Ankara" }), null, null, s);
        }

        // Boşanma ve velayet
        DosyaEkle("bosanma", new Kayit
        {
            ["tur"] = "aile", ["muvekkil_id"] = muv["ahmet"], ["muvekkil_sifati"] = "davaci",
            ["konu"] = "Çekişmeli boşanma ve velayet", ["karsi_taraf"] = "Zehra Yılmaz",
            ["mahkeme_turu"] = "aile", ["mahkeme_adi"] = "Ankara 4. Aile Mahkemesi", ["esas_no"] = buYil + "/312 E.",
            ["acilis_tarihi"] = G(-95), ["asama"] = "tahkikat",
            ["sorumlu_avukat"] = av2, ["yardimci_avukat"] = av1, ["stajyer_id"] = stj, ["ozel_nitelikli"] = 1,
            ["durum_ozeti"] = "Tanık beyanları dinlendi; sosyal inceleme raporu bekleniyor. Bir sonraki duruşmada velayet konusunda ara karar beklenmektedir.",
        });
        // İşçilik alacağı
        DosyaEkle("iscilik", new Kayit
        {
            ["tur"] = "is", ["muvekkil_id"] = muv["ayse"], ["muvekkil_sifati"] = "davaci",
            ["konu"] = "İşçilik alacağı (kıdem, ihbar, fazla mesai)", ["karsi_taraf"] = "Öncü Metal San. A.Ş.",
            ["mahkeme_turu"] = "is", ["mahkeme_adi"] = "Ankara 12. İş Mahkemesi", ["esas_no"] = buYil + "/488 E.",
            ["dava_degeri"] = 285000, ["acilis_tarihi"] = G(-120), ["asama"] = "tahkikat",
            ["sorumlu_avukat"] = av1, ["stajyer_id"] = stj,
        });
        // Ceza — savunma tarafı
        DosyaEkle("ceza", new Kayit
        {
            ["tur"] = "ceza", ["muvekkil_id"] = muv["mehmet"], ["muvekkil_sifati"] = "sanik",
            ["konu"] = "Taksirle yaralama — savunma", ["karsi_taraf"] = "Kemal Arı (müşteki)",
            ["mahkeme_turu"] = "asliye_ceza", ["mahkeme_adi"] = "Ankara 23. Asliye Ceza Mahkemesi",
            ["esas_no"] = buYil + "/615 E.", ["acilis_tarihi"] = G(-70), ["asama"] = "sozlu_yargilama",
            ["sorumlu_avukat"] = yon, ["yardimci_avukat"] = av1, ["ozel_nitelikli"] = 1,
        });
        // Trafik — karar verildi, gerekçeli karar inceleniyor
        DosyaEkle("trafik", new Kayit
        {
            ["tur"] = "hukuk", ["muvekkil_id"] = muv["mehmet"], ["muvekkil_sifati"] = "davaci",
            ["konu"] = "Trafik kazası maddi ve manevi tazminat", ["karsi_taraf"] = "Güven Sigorta A.Ş.",
            ["mahkeme_turu"] = "asliye_hukuk", ["mahkeme_adi"] = "Ankara 7. Asliye Hukuk Mahkemesi",
            ["esas_no"] = gecenYil + "/1180 E.", ["karar_no"] = buYil + "/402 K.",
            ["dava_degeri"] = 420000, ["acilis_tarihi"] = G(-400), ["asama"] = "karar",
            ["sorumlu_avukat"] = av1, ["yardimci_avukat"] = av2, ["sonuc"] = "kismen",
            ["karar_tarihi"] = G(-35),
            ["durum_ozeti"] = "Davamız kısmen kabul edildi; maddi tazminatın 312.400 TL'si hüküm altına alındı. Gerekçeli karar tebliğ edildi, istinaf değerlendirmesi yapılıyor.",
        });
        // Kira bedelinin tespiti
        DosyaEkle("kira", new Kayit
        {
            ["tur"] = "hukuk", ["muvekkil_id"] = muv["fatma"], ["muvekkil_sifati"] = "davaci",
            ["konu"] = "Kira bedelinin tespiti", ["karsi_taraf"] = "Okan Tekin (kiracı)",
            ["mahkeme_turu"] = "sulh_hukuk", ["mahkeme_adi"] = "Ankara 15. Sulh Hukuk Mahkemesi",
            ["esas_no"] = buYil + "/905 E.", ["dava_degeri"] = 96000, ["acilis_tarihi"] = G(-150),
            ["asama"] = "on_inceleme", ["sorumlu_avukat"] = av2,
        });
        // Eser sözleşmesi
        DosyaEkle("eser", new Kayit
        {
            ["tur"] = "ticaret", ["muvekkil_id"] = muv["anadolu"], ["muvekkil_sifati"] = "davaci",
            ["konu"] = "Eser sözleşmesinden doğan alacak", ["karsi_taraf"] = "Boğaziçi Konut A.Ş.",
            ["mahkeme_turu"] = "asliye_ticaret", ["mahkeme_adi"] = "Ankara 3. Asliye Ticaret Mahkemesi",
            ["esas_no"] = buYil + "/221 E.", ["dava_degeri"] = 1850000, ["acilis_tarihi"] = G(-210),
            ["asama"] = "tahkikat", ["sorumlu_avukat"] = av1, ["yardimci_avukat"] = av2,
        });
        // Sürekli hukuki danışmanlık
        DosyaEkle("danismanlik", new Kayit
        {
            ["tur"] = "danismanlik", ["muvekkil_id"] = muv["anadolu"], ["muvekkil_sifati"] = "danisan",
            ["konu"] = "Sürekli hukuki danışmanlık " + buYil,
            ["mahkeme_turu"] = "diger", ["acilis_tarihi"] = G(-280), ["asama"] = "hazirlik",
            ["sorumlu_avukat"] = yon, ["adli_tatile_tabi"] = 0,
        });
        // İşe iade — davalı işveren
        DosyaEkle("iseiade", new Kayit
        {
            ["tur"] = "is", ["muvekkil_id"] = muv["baskent"], ["muvekkil_sifati"] = "davali",
            ["konu"] = "İşe iade (davalı işveren)", ["karsi_taraf"] = "Sinan Uçar",
            ["mahkeme_turu"] = "is", ["mahkeme_adi"] = "Ankara 9. İş Mahkemesi", ["esas_no"] = buYil + "/702 E.",
            ["acilis_tarihi"] = G(-6), ["asama"] = "dilekceler",
            ["sorumlu_avukat"] = av2, ["yardimci_avukat"] = av1, ["adli_tatile_tabi"] = 0,
        });
        // İdari dava — disiplin cezası iptali
        DosyaEkle("idari", new Kayit
        {
            ["tur"] = "idari", ["muvekkil_id"] = muv["huseyin"], ["muvekkil_sifati"] = "davaci",
            ["konu"] = "Disiplin cezasının iptali", ["karsi_taraf"] = "Ankara Valiliği",
            ["mahkeme_turu"] = "idare", ["mahkeme_adi"] = "Ankara 6. İdare Mahkemesi",
            ["acilis_tarihi"] = G(-42), ["asama"] = "hazirlik",
            ["sorumlu_avukat"] = av1, ["stajyer_id"] = stj,
        });
        // Tüketici — ayıplı mal bedel iadesi
        DosyaEkle("tuketici", new Kayit
        {
            ["tur"] = "tuketici", ["muvekkil_id"] = muv["selin"], ["muvekkil_sifati"] = "davaci",
            ["konu"] = "Ayıplı araç — bedel iadesi", ["karsi_taraf"] = "Başkent Otomotiv A.Ş.",
            ["mahkeme_turu"] = "tuketici", ["mahkeme_adi"] = "Ankara 2. Tüketici Mahkemesi",
            ["esas_no"] = buYil + "/377 E.", ["dava_degeri"] = 1150000, ["acilis_tarihi"] = G(-80),
            ["asama"] = "dilekceler", ["sorumlu_avukat"] = av2,
        });
        // Arabuluculuk — kapanmış
        DosyaEkle("arabuluculuk", new Kayit
        {
            ["tur"] = "arabuluculuk", ["muvekkil_id"] = muv["ayse"], ["muvekkil_sifati"] = "basvurucu",
            ["konu"] = "Zorunlu arabuluculuk — işçilik alacağı",
            ["mahkeme_turu"] = "arabulucu", ["mahkeme_adi"] = "Ankara Adliyesi Arabuluculuk Bürosu",
            ["esas_no"] = gecenYil + "/9821 Arb.", ["acilis_tarihi"] = G(-160),
            ["asama"] = "kapandi", ["durum"] = "kapandi", ["sonuc"] = "red",
            ["sorumlu_avukat"] = av1,
        });
        // Ortaklığın giderilmesi — beklemede
        DosyaEkle("ortaklik", new Kayit
        {
            ["tur"] = "hukuk", ["muvekkil_id"] = muv["huseyin"], ["muvekkil_sifati"] = "davaci",
            ["konu"] = "Ortaklığın giderilmesi (izale-i şuyu)", ["karsi_taraf"] = "Kara mirasçıları",
            ["mahkeme_turu"] = "sulh_hukuk", ["mahkeme_adi"] = "Ankara 3. Sulh Hukuk Mahkemesi",
            ["esas_no"] = gecenYil + "/1544 E.", ["acilis_tarihi"] = G(-260), ["asama"] = "tahkikat",
            ["durum"] = "beklemede", ["sorumlu_avukat"] = av1,
            ["aciklama"] = "Bilirkişi kıymet takdiri raporu bekleniyor.",
        });
        // Tahliye — lehe sonuçlanmış
        DosyaEkle("tahliye", new Kayit
        {
            ["tur"] = "hukuk", ["muvekkil_id"] = muv["fatma"], ["muvekkil_sifati"] = "davaci",
            ["konu"] = "Temerrüt nedeniyle tahliye", ["karsi_taraf"] = "Levent Arıkan",
            ["mahkeme_turu"] = "sulh_hukuk", ["mahkeme_adi"] = "Ankara 11. Sulh Hukuk Mahkemesi",
            ["esas_no"] = gecenYil + "/610 E.", ["karar_no"] = gecenYil + "/702 K.", ["dava_degeri"] = 72000,
            ["acilis_tarihi"] = G(-420), ["asama"] = "kapandi", ["durum"] = "kapandi", ["sonuc"] = "lehe",
            ["karar_tarihi"] = G(-150), ["kesinlesme_tarihi"] = G(-110),
            ["sorumlu_avukat"] = av2,
        });
    }

    /// <summary>
    /// Adds eleven parties to case files; the trafik and ceza files each get two. The last tuple
    /// element is the service-date offset, and null means no service date.
    /// </summary>
    private void Taraflar()
    {
        // (dosya_key, ad, sifat, tur, vekil, durum, tebliğ gün — null: tebliğ yok)
        (string k, string ad, string sifat, string tur, string vekil, string durum, int? tebligatGun)[] liste =
        {
            ("bosanma",  "Zehra Yılmaz",       "davali",  "gercek_kisi", "Av. Nurcan Er",    "teblig_edildi", -88),
            ("iscilik",  "Öncü Metal San. A.Ş.", "davali", "tuzel_kisi",  "Av. Bülent Sarı",   "teblig_edildi", -105),
            ("ceza",     "Kemal Arı",          "musteki", "gercek_kisi", null,               "teblig_edildi", -60),
            ("trafik",   "Güven Sigorta A.Ş.", "davali",  "tuzel_kisi",  "Av. Deniz Oral",    "teblig_edildi", -380),
            ("trafik",   "Recep Bozkurt",      "davali",  "gercek_kisi", null,               "bila",          null),
            ("kira",     "Okan Tekin",         "davali",  "gercek_kisi", null,               "e_tebligat",     -130),
            ("eser",     "Boğaziçi Konut A.Ş.", "davali",  "tuzel_kisi",  "Av. Hande Ateş",  "teblig_edildi", -195),
            ("iseiade",  "Sinan Uçar",          "davaci",  "gercek_kisi", "Av. Ozan Kılıç",  "teblig_edildi", -4),
            ("idari",    "Ankara Valiliği",     "davali",  "kamu_kurumu", null,               "bekliyor",      null),
            ("tuketici", "Başkent Otomotiv A.Ş.", "davali", "tuzel_kisi",  "Av. Melis Tan",   "teblig_edildi", -66),
            ("ceza",     "Dr. Aylin Kurt",      "bilirkisi", "gercek_kisi", null,              "bekliyor",      null),
        };
        // kamu_kurumu is stored as tuzel_kisi but still gets a tax number, because only
        // gercek_kisi selects an identity number. Personal phone is set only for natural persons,
        // representative phone only when a representative is named, and service date only when an
        // offset is given.
        foreach (var (k, ad, sifat, tur, vekil, durum, tg) in liste)
            app.Kaydet("taraf", new Kayit
            {
                ["dosya_id"] = dosya[k], ["ad_soyad_unvan"] = ad, ["sifat"] = sifat,
                ["tur"] = tur == "kamu_kurumu" ? "tuzel_kisi" : tur,
                ["tckn_vkn"] = tur == "gercek_kisi" ? Demo.Tckn() : Demo.Vkn(),
                ["adres"] = Demo.Adres(),
                ["telefon"] = tur == "gercek_kisi" ? Demo.Telefon() : null,
                ["vekili"] = vekil, ["vekil_telefon"] = vekil != null ? Demo.Telefon() : null,
                ["tebligat_durumu"] = durum,
                ["tebligat_tarihi"] = tg is int t ? G(t) : null,
            }, null, null, s);
    }

    /// <summary>
    /// Creates hearings and other calendar events. Past ones carry a result and often an interim
    /// decision; upcoming ones stay bekliyor.
    /// </summary>
    private void Durusmalar()
    {
        // No later step looks hearings up, so the saved id is discarded.
        void Durusma(Kayit v) => app.Kaydet("durusma", v, null, null, s);

        // Hearing on a weekday twelve days back, with its follow-up 35 days ahead also moved off
        // the weekend. The 14-day period matches the two weeks named in the interim decision text.
        Durusma(new Kayit
        {
            ["dosya_id"] = dosya["bosanma"], ["tur"] = "durusma", ["tarih_saat"] = Igs(-12, "10:30"),
            ["yer_salon"] = "Ankara Adliyesi B Blok 2. kat, salon 214", ["katilacak"] = av2,
            ["sonuc"] = "ertelendi",
            ["ara_karar"] = "Davacı tarafa ek tanık listesini sunmak üzere 2 haftalık kesin süre verildi; sosyal inceleme raporunun beklenmesine karar verildi.",
            ["ara_karar_suresi"] = 14,
            ["sonraki_durusma"] = Igs(35, "10:30"),
            ["muvekkil_bilgilendirildi"] = 1,
        });
        // The next hearing uses Gs, not Igs, so three days from today is kept as is even when it
        // falls on a weekend.
        Durusma(new Kayit
        {
            ["dosya_id"] = dosya["iscilik"], ["tur"] = "durusma", ["tarih_saat"] = Igs(-30, "11:15"),
            ["yer_salon"] = "Ankara Adliyesi C Blok, salon 31", ["katilacak"] = av1, ["yedek_katilimci"] = stj,
            ["sonuc"] = "ertelendi",
            ["ara_karar"] = "Hesap bilirkişisine dosyanın tevdiine, davacı tanıklarının bir sonraki celsede dinlenmesine.",
            ["sonraki_durusma"] = Gs(3, "11:15"), ["muvekkil_bilgilendirildi"] = 0,
        });
        // Tomorrow's criminal hearing, also dated with Gs and not shifted.
        Durusma(new Kayit
        {
            ["dosya_id"] = dosya["ceza"], ["tur"] = "durusma", ["tarih_saat"] = Gs(1, "09:40"),
            ["yer_salon"] = "Ankara Adliyesi A Blok, salon 102", ["katilacak"] = yon, ["yedek_katilimci"] = av1,
            ["sonuc"] = "bekliyor",
            ["hazirlik_notu"] = "Savunma beyanı ve sağlık kurulu raporuna itirazlar hazır; müvekkil 09:15'te adliyede.",
            ["muvekkil_bilgilendirildi"] = 1,
        });
        // Decision hearing 35 days back, matching the file's karar stage and its decision date
        // G(-35).
        Durusma(new Kayit
        {
            ["dosya_id"] = dosya["trafik"], ["tur"] = "durusma", ["tarih_saat"] = Igs(-35, "14:00"),
            ["yer_salon"] = "Ankara Adliyesi B Blok, salon 307", ["katilacak"] = av1,
            ["sonuc"] = "karar_cikti",
            ["ara_karar"] = "Davanın kısmen kabulüne karar verildi; gerekçeli karar tebliğ edilecek.",
            ["muvekkil_bilgilendirildi"] = 1,
        });
        // Offset 0 puts this hearing today at 10:15; the one below is today at 11:00. Both await a
        // result.
        Durusma(new Kayit
        {
            ["dosya_id"] = dosya["kira"], ["tur"] = "durusma", ["tarih_saat"] = Gs(0, "10:15"),
            ["yer_salon"] = "Ankara Adliyesi D Blok, salon 12", ["katilacak"] = av2,
            ["sonuc"] = "bekliyor", ["hazirlik_notu"] = "Emsal kira sözleşmeleri ve bilirkişi incelemesi talebi.",
        });
        // A preliminary-examination hearing stored with tur durusma; the salon text carries the
        // distinction.
        Durusma(new Kayit
        {
            ["dosya_id"] = dosya["tuketici"], ["tur"] = "durusma", ["tarih_saat"] = Gs(0, "11:00"),
            ["yer_salon"] = "Ankara Adliyesi D Blok, salon 5 (ön inceleme)", ["katilacak"] = av2, ["sonuc"] = "bekliyor",
        });
        // The eser file gets three events told apart by tur: a past expert inspection 45 days
        // back, a hearing 3 days back and a site visit 9 days ahead.
        Durusma(new Kayit
        {
            ["dosya_id"] = dosya["eser"], ["tur"] = "bilirkisi_incelemesi", ["tarih_saat"] = Igs(-45, "13:30"),
            ["yer_salon"] = "Çayyolu şantiyesi", ["katilacak"] = av1,
            ["sonuc"] = "yapildi", ["ara_karar"] = "Bilirkişi heyeti mahallinde inceleme yaptı; rapor için 30 gün süre verildi.",
        });
        // Three days back, yet still bekliyor, because no result has been entered.
        Durusma(new Kayit
        {
            ["dosya_id"] = dosya["eser"], ["tur"] = "durusma", ["tarih_saat"] = Igs(-3, "15:30"),
            ["yer_salon"] = "Ankara Adliyesi C Blok, salon 18", ["katilacak"] = av1, ["yedek_katilimci"] = av2,
            ["sonuc"] = "bekliyor",
        });
        // Site visit nine days ahead on a weekday, with a note that the advance has been paid.
        Durusma(new Kayit
        {
            ["dosya_id"] = dosya["eser"], ["tur"] = "kesif", ["tarih_saat"] = Igs(9, "10:00"),
            ["yer_salon"] = "Çayyolu şantiyesi, B parsel", ["katilacak"] = av2, ["sonuc"] = "bekliyor",
            ["hazirlik_notu"] = "Keşif avansı yatırıldı; teknik müşavir de katılacak.",
        });
        // Hearing 20 days ahead, moved to Monday if that day is on a weekend.
        Durusma(new Kayit
        {
            ["dosya_id"] = dosya["iseiade"], ["tur"] = "durusma", ["tarih_saat"] = Igs(20, "09:30"),
            ["yer_salon"] = "Ankara Adliyesi C Blok, salon 9", ["katilacak"] = av2, ["sonuc"] = "bekliyor",
        });
        // A client meeting stored in the same table, distinguished only by tur.
        Durusma(new Kayit
        {
            ["dosya_id"] = dosya["danismanlik"], ["tur"] = "muvekkil_gorusmesi", ["tarih_saat"] = Igs(2, "15:00"),
            ["yer_salon"] = "Büro toplantı salonu", ["katilacak"] = yon, ["sonuc"] = "bekliyor",
            ["hazirlik_notu"] = "Taşeron sözleşmeleri revizyonu ve KVKK envanteri.",
        });
        // Mediation meeting 150 days back, in line with the closed mediation file opened 160 days
        // back.
        Durusma(new Kayit
        {
            ["dosya_id"] = dosya["arabuluculuk"], ["tur"] = "arabuluculuk_toplantisi", ["tarih_saat"] = Igs(-150, "14:00"),
            ["yer_salon"] = "Arabuluculuk Bürosu oda 4", ["katilacak"] = av1,
            ["sonuc"] = "yapildi", ["ara_karar"] = "Taraflar anlaşamadı; son tutanak düzenlendi.",
        });
        // Postponed hearing on the pending file, consistent with that file's note about awaiting
        // an expert valuation.
        Durusma(new Kayit
        {
            ["dosya_id"] = dosya["ortaklik"], ["tur"] = "durusma", ["tarih_saat"] = Igs(-115, "10:00"),
            ["yer_salon"] = "Ankara Adliyesi D Blok, salon 22", ["katilacak"] = av1,
            ["sonuc"] = "ertelendi", ["ara_karar"] = "Kıymet takdiri için bilirkişi incelemesine karar verildi.",
        });
    }

    /// <summary>
    /// Saves documents for the case files. For several documents flagged sure_dogurur_mu, the
    /// newest deadline row with their evrak_id is then looked up and approved, and two are also set
    /// to tamamlandi. The step ends with a deadline row created directly.
    /// </summary>
    private void Evraklar()
    {
        // Defaults the direction to gelen; outgoing (giden) and internal (ic) documents set yon
        // themselves. The id is returned so deadline rows can be found by evrak_id.
        long Evrak(Kayit v) => app.Kaydet("evrak", Ek(v, new Kayit { ["yon"] = "gelen" }), null, null, s);

        // Boşanma: dilekçe → cevap → replik
        Evrak(new Kayit
        {
            ["dosya_id"] = dosya["bosanma"], ["tur"] = "dava_dilekcesi", ["yon"] = "giden",
            ["evrak_tarihi"] = G(-95), ["ozet"] = "Çekişmeli boşanma, velayet ve nafaka talepli dava dilekçesi.",
        });
        // Incoming response with a delivery date and the deadline flag; its id is kept for the
        // lookup after the reply below.
        var cevapBosanma = Evrak(new Kayit
        {
            ["dosya_id"] = dosya["bosanma"], ["tur"] = "cevap", ["evrak_tarihi"] = G(-24),
            ["teblig_yolu"] = "uets_e_tebligat", ["ulasma_tarihi"] = G(-25), ["sure_dogurur_mu"] = 1,
            ["ozet"] = "Davalı cevap dilekçesi; karşı dava ve tedbir nafakası talebi.",
        });
        // The outgoing reply is dated G(-8), the same day the response's deadline is marked
        // complete just below.
        Evrak(new Kayit
        {
            ["dosya_id"] = dosya["bosanma"], ["tur"] = "replik", ["yon"] = "giden",
            ["evrak_tarihi"] = G(-8), ["ozet"] = "Cevaba cevap dilekçemiz UYAP üzerinden sunuldu.",
        });
        // When no deadline row references the response, SureBul returns null and both approval and
        // completion are skipped.
        var s1 = SureBul("evrak_id", cevapBosanma);
        // Approval is written before the status change, then durum tamamlandi with completion date
        // G(-8).
        if (s1 is long _s1) { Onayla(_s1); app.Kaydet("sure_takip", new Kayit { ["durum"] = "tamamlandi", ["tamamlanma_tarihi"] = G(-8) }, _s1, null, s); }
        // Ceza: delil
        Evrak(new Kayit
        {
            ["dosya_id"] = dosya["ceza"], ["tur"] = "delil", ["evrak_tarihi"] = G(-50), ["gizli"] = 1,
            ["ozet"] = "Müvekkilin sağlık kurulu raporu (özel nitelikli kişisel veri).",
        });
        // Indictment served by post, with no deadline lookup afterwards.
        Evrak(new Kayit
        {
            ["dosya_id"] = dosya["ceza"], ["tur"] = "diger", ["evrak_tarihi"] = G(-68),
            ["teblig_yolu"] = "posta", ["teblig_tarihi"] = G(-66),
            ["ozet"] = "İddianame ve tensip zaptı.",
        });
        // Trafik: gerekçeli karar
        Evrak(new Kayit
        {
            ["dosya_id"] = dosya["trafik"], ["tur"] = "gerekceli_karar", ["evrak_tarihi"] = G(-7),
            ["teblig_yolu"] = "uets_e_tebligat", ["ulasma_tarihi"] = G(-6), ["sure_dogurur_mu"] = 1,
            ["ozet"] = "Kısmen kabul kararı: maddi tazminat 312.400 TL, manevi tazminat 40.000 TL.",
        });
        // Eser: bilirkişi raporu
        var eserRapor = Evrak(new Kayit
        {
            ["dosya_id"] = dosya["eser"], ["tur"] = "bilirkisi_raporu", ["evrak_tarihi"] = G(-10),
            ["teblig_yolu"] = "uets_e_tebligat", ["teblig_tarihi"] = G(-9), ["sure_dogurur_mu"] = 1,
            ["ozet"] = "Bilirkişi heyeti raporu: imalat bedeli 1.612.000 TL olarak hesaplandı.",
        });
        // The expert report's deadline is approved but left open. A null from SureBul reaches
        // Onayla, which then does nothing.
        Onayla(SureBul("evrak_id", eserRapor));
        // İşe iade: dava dilekçesi
        Evrak(new Kayit
        {
            ["dosya_id"] = dosya["iseiade"], ["tur"] = "dava_dilekcesi", ["evrak_tarihi"] = G(-5),
            ["teblig_yolu"] = "kep", ["teblig_tarihi"] = G(-4), ["sure_dogurur_mu"] = 1,
            ["ozet"] = "İşe iade dava dilekçesi ve arabuluculuk son tutanağı.",
        });
        // İdari: disiplin cezası işlemi
        var idariIslem = Evrak(new Kayit
        {
            ["dosya_id"] = dosya["idari"], ["tur"] = "idari_islem", ["evrak_tarihi"] = G(-41),
            ["teblig_yolu"] = "elden", ["teblig_tarihi"] = G(-40), ["sure_dogurur_mu"] = 1,
            ["ozet"] = "Kademe ilerlemesinin durdurulması disiplin cezası kararı.",
        });
        // Disciplinary decision served by hand 40 days back; its deadline is approved and left
        // open.
        Onayla(SureBul("evrak_id", idariIslem));
        // Tüketici: cevap dilekçesi (zamanaşımı/kullanıcı hatası savunması)
        var cevapTuketici = Evrak(new Kayit
        {
            ["dosya_id"] = dosya["tuketici"], ["tur"] = "cevap", ["evrak_tarihi"] = G(-14),
            ["teblig_yolu"] = "uets_e_tebligat", ["teblig_tarihi"] = G(-13), ["sure_dogurur_mu"] = 1,
            ["ozet"] = "Davalı bayi cevap dilekçesi; zamanaşımı ve kullanıcı hatası savunması.",
        });
        // The consumer-case response's deadline is approved only; its status is not changed.
        Onayla(SureBul("evrak_id", cevapTuketici));
        // İşçilik: hesap bilirkişisi raporu ve itiraz
        var iscRapor = Evrak(new Kayit
        {
            ["dosya_id"] = dosya["iscilik"], ["tur"] = "bilirkisi_raporu", ["evrak_tarihi"] = G(-17),
            ["teblig_yolu"] = "uets_e_tebligat", ["teblig_tarihi"] = G(-16), ["sure_dogurur_mu"] = 1,
            ["ozet"] = "Hesap bilirkişisi raporu: kıdem 142.300 TL, ihbar 38.900 TL, fazla mesai 61.200 TL.",
        });
        // The labour expert report's deadline is looked up, approved, and completed on G(-3), the
        // date of the objection filed just below.
        var s2 = SureBul("evrak_id", iscRapor);
        if (s2 is long _s2) { Onayla(_s2); app.Kaydet("sure_takip", new Kayit { ["durum"] = "tamamlandi", ["tamamlanma_tarihi"] = G(-3) }, _s2, null, s); }
        // The outgoing objection is dated G(-3) to match the completion date above.
        Evrak(new Kayit
        {
            ["dosya_id"] = dosya["iscilik"], ["tur"] = "beyan", ["yon"] = "giden", ["evrak_tarihi"] = G(-3),
            ["ozet"] = "Bilirkişi raporuna itiraz ve beyan dilekçesi.",
        });
        // Kira: emsal bilirkişi raporu yüklendi, henüz tebligat yok
        Evrak(new Kayit
        {
            ["dosya_id"] = dosya["kira"], ["tur"] = "bilirkisi_raporu", ["evrak_tarihi"] = G(-2),
            ["sure_dogurur_mu"] = 1,
            ["ozet"] = "Emsal kira bilirkişi raporu UYAP'a yüklendi; tebligat bekleniyor.",
        });
        // Eser: sözleşmeye bağlı evrak
        Evrak(new Kayit
        {
            ["dosya_id"] = dosya["eser"], ["tur"] = "sozlesme", ["yon"] = "ic", ["evrak_tarihi"] = G(-215),
            ["ozet"] = "Eser sözleşmesi ve hakediş tutanakları (12 adet).",
        });
        // Outgoing opinion on the advisory file, with no deadline lookup.
        Evrak(new Kayit
        {
            ["dosya_id"] = dosya["danismanlik"], ["tur"] = "diger", ["yon"] = "giden", ["evrak_tarihi"] = G(-20),
            ["ozet"] = "Taşeron sözleşmesi şablonu revizyonu (hukuki mütalaa).",
        });
        // Ortaklık: bilirkişi ücretinin yatırılması için hakim süresi
        var bilirkisiOnay = app.Kaydet("sure_takip", new Kayit
        {
            ["dosya_id"] = dosya["ortaklik"], ["baslangic_olayi"] = "ara_karar",
            ["baslangic_tarihi"] = Isg(-12), ["hakim_suresi"] = 7, ["hakim_suresi_birim"] = "gun",
            ["sorumlu"] = av1, ["aciklama"] = "Bilirkişi ücretinin yatırılması (HMK 324)", ["durum"] = "bekliyor",
        }, null, null, s);
        // A deadline row saved directly, not through a document: a 7-day judge-set period starting
        // on the weekday twelve days back. Its long id converts to long? for Onayla, which
        // approves it only if the stored row has a kontrol_eden value.
        Onayla(bilirkisiOnay);
    }

    /// <summary>
    /// Creates ten enforcement proceedings with their claim items and keeps each id in takip. Their
    /// pending deadline rows are then approved, and for the older files also completed.
    /// </summary>
    private void IcraTakipleri()
    {
        // Applies the defaults asama acildi and harc_kademesi haciz_oncesi. The items are
        // materialised with ToList and passed to app.Kaydet as its fourth argument, so they are
        // saved with the proceeding.
        void Icra(string anahtar, Kayit v, IEnumerable<Kayit> kalemler)
        {
            takip[anahtar] = app.Kaydet("icra_takip", Ek(v, new Kayit
            { ["asama"] = "acildi", ["harc_kademesi"] = "haciz_oncesi" }), null, kalemler.ToList(), s);
        }
        // Secondary item with faiz_isleyecek_mi 0, used for accrued interest, commission, cheque
        // compensation and protest costs.
        Kayit Kalem(string tur, string ac, decimal t) =>
            new() { ["kalem_turu"] = tur, ["aciklama"] = ac, ["tutar"] = t, ["faiz_isleyecek_mi"] = 0 };
        // Principal item with interest on. Every call passes the maturity date as faiz_baslangic,
        // so interest counts from maturity.
        static Kayit AsilAlacak(decimal t, string ac, string bas) =>
            new() { ["kalem_turu"] = "asil_alacak", ["aciklama"] = ac, ["tutar"] = t, ["faiz_isleyecek_mi"] = 1, ["faiz_baslangic"] = bas };

        // Portfolio codes for two groups of ege proceedings, built from the run year; the two
        // aidat files share a third code built the same way.
        var portfoy3 = "EGE-" + buYil + "-Q3";
        var portfoy4 = "EGE-" + buYil + "-Q4";

        // ---- Ege Finans portföyü ----
        Icra("demirtas", new Kayit
        {   // Demirtaş İnşaat — bono, Q3 portföyü, haciz yapıldı
            ["muvekkil_id"] = muv["ege"], ["borclu_ozet"] = "Demirtaş İnşaat Taah. Ltd. Şti.",
            ["borclu_tckn_vkn"] = Demo.Vkn(), ["borclu_adres"] = "Ostim OSB 1203. Cad. No:14 Yenimahalle/Ankara",
            ["icra_dairesi"] = "Ankara 3. İcra Dairesi", ["esas_no"] = buYil + "/4521 E.",
            ["takip_turu"] = "kambiyo_ornek10", ["dayanak"] = "bono", ["dayanak_no"] = "BN-2026-118",
            ["vade_tarihi"] = G(-75), ["takip_tarihi"] = G(-60),
            ["faiz_turu"] = "ticari_avans", ["odeme_emri_teblig_tarihi"] = G(-50),
            ["kesinlesme_tarihi"] = G(-44), ["haciz_tarihi"] = G(-20), ["portfoy_kodu"] = portfoy3,
        }, new[] { AsilAlacak(245000m, "Bono bedeli", G(-75)), Kalem("islemis_faiz", "Vadeden takibe işlemiş faiz", 4180.5m), Kalem("komisyon", "Binde 3 komisyon", 735m) });

        // Payment order served on the weekday twelve days back via Isg; there is no finality or
        // seizure date yet.
        Icra("kuzey", new Kayit
        {   // Kuzey Lojistik — fatura, Q3 portföyü
            ["muvekkil_id"] = muv["ege"], ["borclu_ozet"] = "Kuzey Lojistik A.Ş.",
            ["borclu_tckn_vkn"] = Demo.Vkn(), ["borclu_adres"] = "Sincan OSB Fatih Bulvarı No:9 Ankara",
            ["icra_dairesi"] = "Ankara 3. İcra Dairesi", ["esas_no"] = buYil + "/4790 E.",
            ["takip_turu"] = "ilamsiz_ornek7", ["dayanak"] = "fatura", ["dayanak_no"] = "EFT2026000412",
            ["vade_tarihi"] = G(-70), ["takip_tarihi"] = G(-40),
            ["faiz_turu"] = "ticari_avans", ["odeme_emri_teblig_tarihi"] = Isg(-12), ["portfoy_kodu"] = portfoy3,
        }, new[] { AsilAlacak(118500m, "Faktoring alacağı (temlik edilen fatura)", G(-70)), Kalem("islemis_faiz", "Takip öncesi faiz", 6200m) });

        // Contract interest at 52.8 with faiz_turu sozlesmeli, while most of the others use
        // ticari_avans.
        Icra("kurt", new Kayit
        {   // Ahmet Kurt — kredi kartı borcu, Q3 portföyü, sözleşmeli faiz
            ["muvekkil_id"] = muv["ege"], ["borclu_ozet"] = "Ahmet Kurt",
            ["borclu_tckn_vkn"] = Demo.Tckn(), ["borclu_adres"] = Demo.Adres("Ankara"),
            ["icra_dairesi"] = "Ankara Genel İcra Dairesi", ["esas_no"] = buYil + "/88123 E.",
            ["takip_turu"] = "ilamsiz_ornek7", ["dayanak"] = "kredi_karti", ["dayanak_no"] = "KK-55871",
            ["vade_tarihi"] = G(-90), ["takip_tarihi"] = G(-25),
            ["faiz_turu"] = "sozlesmeli", ["sozlesme_faiz_orani"] = 52.8m,
            ["odeme_emri_teblig_tarihi"] = G(-5), ["portfoy_kodu"] = portfoy3,
        }, new[] { AsilAlacak(36750m, "Kredi kartı borcu", G(-90)) });

        // Objection date three days after service. This file is in the first loop below, so its
        // pending deadlines are completed.
        Icra("yalcin", new Kayit
        {   // Serkan Yalçın — çek, itiraz edilmiş, Q4 portföyü
            ["muvekkil_id"] = muv["ege"], ["borclu_ozet"] = "Serkan Yalçın",
            ["borclu_tckn_vkn"] = Demo.Tckn(), ["borclu_adres"] = Demo.Adres("Ankara"),
            ["icra_dairesi"] = "Ankara 9. İcra Dairesi", ["esas_no"] = buYil + "/3310 E.",
            ["takip_turu"] = "kambiyo_ornek10", ["dayanak"] = "cek", ["dayanak_no"] = "Çek no 0045871",
            ["vade_tarihi"] = G(-40), ["takip_tarihi"] = G(-35),
            ["faiz_turu"] = "ticari_avans", ["odeme_emri_teblig_tarihi"] = G(-27),
            ["itiraz_tarihi"] = G(-24), ["portfoy_kodu"] = portfoy4,
        }, new[] { AsilAlacak(80000m, "Karşılıksız çek bedeli", G(-40)), Kalem("cek_tazminati", "%10 çek tazminatı", 8000m), Kalem("protesto_masrafi", "Karşılıksızdır şerhi masrafı", 412m) });

        // Overrides the default stage with odeme_emri_gonderildi and has no service date. It is in
        // neither deadline loop below.
        Icra("merkez", new Kayit
        {   // Merkez Tekstil — fatura, Q4 portföyü, ödeme emri gönderildi
            ["muvekkil_id"] = muv["ege"], ["borclu_ozet"] = "Merkez Tekstil San. ve Tic. A.Ş.",
            ["borclu_tckn_vkn"] = Demo.Vkn(), ["borclu_adres"] = "Saray OSB 3. Cad. No:21 Kahramankazan/Ankara",
            ["icra_dairesi"] = "Ankara 3. İcra Dairesi", ["esas_no"] = buYil + "/5102 E.",
            ["takip_turu"] = "ilamsiz_ornek7", ["dayanak"] = "fatura", ["dayanak_no"] = "EFT2026000877",
            ["vade_tarihi"] = G(-30), ["takip_tarihi"] = G(-15),
            ["faiz_turu"] = "ticari_avans", ["asama"] = "odeme_emri_gonderildi", ["portfoy_kodu"] = portfoy4,
        }, new[] { AsilAlacak(512000m, "Faktoring alacağı (3 fatura)", G(-30)) });

        // Oldest file of the group: maturity 120 days back and seizure 60 days back. Two
        // collections and a transfer in Tahsilatlar refer to it.
        Icra("bulut", new Kayit
        {   // Bulut Elektronik — fatura, Q4 portföyü, haciz yapıldı
            ["muvekkil_id"] = muv["ege"], ["borclu_ozet"] = "Bulut Elektronik Ltd. Şti.",
            ["borclu_tckn_vkn"] = Demo.Vkn(), ["borclu_adres"] = "İvedik OSB 1453. Sok. No:6 Ankara",
            ["icra_dairesi"] = "Ankara 3. İcra Dairesi", ["esas_no"] = buYil + "/2208 E.",
            ["takip_turu"] = "ilamsiz_ornek7", ["dayanak"] = "fatura", ["dayanak_no"] = "EFT2026000154",
            ["vade_tarihi"] = G(-120), ["takip_tarihi"] = G(-100),
            ["faiz_turu"] = "ticari_avans", ["odeme_emri_teblig_tarihi"] = G(-90),
            ["kesinlesme_tarihi"] = G(-82), ["haciz_tarihi"] = G(-60), ["portfoy_kodu"] = portfoy4,
        }, new[] { AsilAlacak(64300m, "Faktoring alacağı", G(-120)) });

        // The baskent proceeding has no portfolio code, unlike the ege and yildiz files.
        Icra("lezzet", new Kayit
        {   // Lezzet Market — cari hesap alacağı, kısmi tahsilat yapıldı
            ["muvekkil_id"] = muv["baskent"], ["borclu_ozet"] = "Lezzet Market Ltd. Şti.",
            ["borclu_tckn_vkn"] = Demo.Vkn(), ["borclu_adres"] = "Keçiören Kalaba Mah. No:41 Ankara",
            ["icra_dairesi"] = "Ankara 14. İcra Dairesi", ["esas_no"] = buYil + "/1877 E.",
            ["takip_turu"] = "ilamsiz_ornek7", ["dayanak"] = "fatura", ["dayanak_no"] = "BGD2026-0331",
            ["vade_tarihi"] = G(-80), ["takip_tarihi"] = G(-55),
            ["faiz_turu"] = "ticari_avans", ["odeme_emri_teblig_tarihi"] = G(-48), ["kesinlesme_tarihi"] = G(-40),
        }, new[] { AsilAlacak(42800m, "Cari hesap alacağı (gıda ürünleri)", G(-80)) });

        // Twelve days old, with service on a weekday via Isg; it is in the approve-only loop
        // below.
        Icra("bereket", new Kayit
        {   // Öz Bereket — karşılıksız çek
            ["muvekkil_id"] = muv["baskent"], ["borclu_ozet"] = "Öz Bereket Gıda Paz. Ltd. Şti.",
            ["borclu_tckn_vkn"] = Demo.Vkn(), ["borclu_adres"] = "Etimesgut Elvan Mah. No:7 Ankara",
            ["icra_dairesi"] = "Ankara 14. İcra Dairesi", ["esas_no"] = buYil + "/2295 E.",
            ["takip_turu"] = "kambiyo_ornek10", ["dayanak"] = "cek", ["dayanak_no"] = "Çek no 1187402",
            ["vade_tarihi"] = G(-16), ["takip_tarihi"] = G(-12),
            ["faiz_turu"] = "ticari_avans", ["odeme_emri_teblig_tarihi"] = Isg(-9),
        }, new[] { AsilAlacak(27500m, "Karşılıksız çek", G(-16)), Kalem("cek_tazminati", "%10 çek tazminatı", 2750m) });

        // ---- Yıldız Sitesi aidat portföyü ----
        Icra("aydin", new Kayit
        {   // Burak Aydın — aidat, kesinleşmiş
            ["muvekkil_id"] = muv["yildiz"], ["borclu_ozet"] = "Burak Aydın (B Blok D:12)",
            ["borclu_tckn_vkn"] = Demo.Tckn(), ["borclu_adres"] = "Yıldız Sitesi B Blok D:12 Çankaya/Ankara",
            ["icra_dairesi"] = "Ankara Genel İcra Dairesi", ["esas_no"] = buYil + "/90455 E.",
            ["takip_turu"] = "ilamsiz_ornek7", ["dayanak"] = "sozlesme", ["dayanak_no"] = "Aidat 2026/01-09",
            ["vade_tarihi"] = G(-35), ["takip_tarihi"] = G(-30),
            ["faiz_turu"] = "yasal", ["odeme_emri_teblig_tarihi"] = G(-22), ["kesinlesme_tarihi"] = G(-14),
            ["portfoy_kodu"] = "AIDAT-" + buYil,
        }, new[] { AsilAlacak(18600m, "Ödenmeyen aidat ve ortak gider payı", G(-35)) });

        // No docket number and no service date yet; like merkez, it is in neither deadline loop.
        Icra("sen", new Kayit
        {   // Gül Şen — aidat, esas numarası henüz yok
            ["muvekkil_id"] = muv["yildiz"], ["borclu_ozet"] = "Gül Şen (C Blok D:4)",
            ["borclu_tckn_vkn"] = Demo.Tckn(), ["borclu_adres"] = "Yıldız Sitesi C Blok D:4 Çankaya/Ankara",
            ["icra_dairesi"] = "Ankara Genel İcra Dairesi",
            ["takip_turu"] = "ilamsiz_ornek7", ["dayanak"] = "sozlesme", ["dayanak_no"] = "Aidat 2026/03-09",
            ["vade_tarihi"] = G(-12), ["takip_tarihi"] = G(-10),
            ["faiz_turu"] = "yasal", ["portfoy_kodu"] = "AIDAT-" + buYil,
        }, new[] { AsilAlacak(9450m, "Ödenmeyen aidat", G(-12)) });

        // ---- Eski takipler: bekleyen süreler onaylanıp tamamlanır ----
        foreach (var k in new[] { "demirtas", "bulut", "lezzet", "yalcin", "aydin" })
        {
            // Lists the pending deadline rows of each older proceeding; each row is approved and
            // then set to tamamlandi.
            var teblig = app.Listele("sure_takip", new Kosul { ["icra_takip_id"] = takip[k], ["durum"] = "bekliyor" }, null, null, 0);
            foreach (var r in teblig)
            {
                // The approval is written before the status change, the same order used in
                // Evraklar.
                Onayla(r.Id); app.Kaydet("sure_takip", new Kayit { ["durum"] = "tamamlandi" }, r.Id, null, s);
            }
        }
        // Süresi devam edenler yalnızca onaylanır
        foreach (var k in new[] { "kuzey", "kurt", "bereket" })
        {
            // Proceedings whose periods are still running: their pending rows are approved only
            // and stay bekliyor.
            var teblig = app.Listele("sure_takip", new Kosul { ["icra_takip_id"] = takip[k], ["durum"] = "bekliyor" }, null, null, 0);
            foreach (var r in teblig)
            {
                Onayla(r.Id);
            }
        }
    }

    /// <summary>
    /// Records costs for case files and enforcement proceedings, each flagged to be charged to the
    /// client.
    /// </summary>
    private void Masraflar()
    {
        // With icraK set, the case file id is read from the proceeding and icra_takip_id is
        // stored; otherwise d is looked up in dosya, so each call must supply one of the two. An
        // empty description is stored as null, and the payer defaults to buro_kasasi.
        void Masraf(string? d, int gun, string tur, decimal tutar, string ac = "", string? icraK = null, string odeyen = "buro_kasasi") =>
            app.Kaydet("masraf", new Kayit
            {
                ["dosya_id"] = icraK != null ? TakipDosyasi(icraK) : dosya[d], ["icra_takip_id"] = icraK != null ? takip[icraK] : null,
                ["tarih"] = G(gun), ["tur"] = tur, ["tutar"] = tutar, ["odeyen"] = odeyen,
                ["muvekkile_yansit"] = 1, ["aciklama"] = ac.Length > 0 ? ac : null,
            }, null, null, s);

        // Dava dosyaları
        Masraf("bosanma", -94, "basvurma_harci",  732.0m, "Başvurma + peşin harç");
        // Filing fee, service cost and expert fee follow the file's opening at G(-95), each a day
        // or more later.
        Masraf("bosanma", -93, "tebligat", 285.0m, "Dava dilekçesi tebliği");
        Masraf("bosanma", -30, "bilirkisi",   4000.0m, "Sosyal inceleme (pedagog) ücreti");
        Masraf("iscilik", -119, "basvurma_harci", 1950.40m, "Başvurma ve peşin harç");
        Masraf("iscilik", -118, "tebligat", 570.0m, "2 tebligat");
        // The expert advance 50 days back comes before the labour expert report served 16 days
        // back.
        Masraf("iscilik", -50, "bilirkisi",   6500.0m, "Hesap bilirkişisi avansı");
        Masraf("ceza", -60, "fotokopi", 350.0m, "Dosya suretleri");
        Masraf("trafik", -55, "karar_ilam_harci", 7150.0m, "Karar ve ilam harcı tamamlama");
        Masraf("trafik", -7, "posta", 180.0m);
        Masraf("kira", -149, "basvurma_harci", 615.40m);
        Masraf("kira", -148, "tebligat", 285.0m);
        // Paid directly by the client, not from the office cash box. The null passed for icraK
        // lets odeyen be given by position.
        Masraf("eser", -209, "pesin_harc", 31585.50m, "Peşin harç (dava değeri üzerinden)", null, "muvekkil_dogrudan");
        Masraf("eser", -80, "bilirkisi",  12000m, "Bilirkişi heyeti avansı");
        // Site-visit cost at G(-46), the day before the expert inspection hearing at Igs(-45).
        Masraf("eser", -46, "kesif",  7500m, "Keşif harcı ve yol gideri");
        Masraf("eser", -45, "yol_konaklama", 1250m, "Şantiye ulaşımı");
        Masraf("iseiade", -4, "vekalet_pulu", 136.0m);
        Masraf("idari", -38, "basvurma_harci", 1240.0m, "İdari dava harçları");
        // Expert advance for the consumer file.
        Masraf("tuketici", -60, "bilirkisi",   5000m, "Makine mühendisi bilirkişi avansı (tüketici davası harçtan muaf)");
        Masraf("tuketici", -78, "tebligat", 285.0m);
        // Service to three co-owners on the pending file, stored as one cost row.
        Masraf("ortaklik", -150, "tebligat", 855.0m, "Paydaşlara tebligat (3 adet)");

        // ---- İcra dosyaları ----
        foreach (var (k, gun, tutar) in new[] { ("demirtas", -60, 1225.0m), ("kuzey", -40, 623.50m), ("kurt", -25, 183.75m),
            ("yalcin", -35, 442.06m), ("merkez", -15, 2560.0m), ("bulut", -100, 321.50m), ("lezzet", -55, 214.0m),
            ("bereket", -12, 151.25m), ("aydin", -30, 93.0m), ("sen", -10, 47.25m) })
        {
            // Each proceeding gets its fee on its own takip day and a 285 service cost the next
            // day; the demirtas key, for example, gets −60 and −59.
            Masraf(null, gun, "pesin_harc", tutar, "Peşin harç ve başvurma harcı", k);
            Masraf(null, gun + 1, "tebligat", 285.0m, "Ödeme emri tebliği", k);
        }
        // Extra costs on two proceedings, each one day after its seizure date (−20 and −60).
        Masraf(null, -19, "icra_masrafi", 1500.0m, "Haciz ve muhafaza masrafı", "demirtas");
        Masraf(null, -59, "icra_masrafi", 950.0m, "Banka haczi müzekkereleri", "bulut");
    }

    /// <summary>
    /// Creates fee contracts with installment plans and stores each id in sozlesme; Tahsilatlar
    /// later reads the installments back by contract id. The plans add up to the contract terms:
    /// 25000 + 3 × 20000 = 85000 for the divorce fixed fee; 15% of 285000 = 42750 for the success
    /// fee; 20% of 420000 = 84000 = 30000 + 24000 + 30000 for the proportional fee.
    /// </summary>
    private void UcretSozlesmeleri()
    {
        // Turns (due date, amount, note) tuples into installment rows that app.Kaydet receives as
        // its fourth argument.
        static List<Kayit> TaksitPlani(params (string Vade, decimal Tutar, string Aciklama)[] plan) =>
            plan.Select(p => new Kayit { ["vade_tarihi"] = p.Vade, ["tutar"] = p.Tutar, ["aciklama"] = p.Aciklama }).ToList();

        // --- Ahmet Yılmaz: maktu, 4 taksit ---
        sozlesme["ahmet"] = app.Kaydet("ucret_sozlesmesi", new Kayit
        {
            ["muvekkil_id"] = muv["ahmet"], ["dosya_id"] = dosya["bosanma"], ["konu"] = "Çekişmeli boşanma ve velayet davası",
            ["sozlesme_tarihi"] = G(-96), ["ucret_turu"] = "maktu", ["mahkeme_turu"] = "aile",
            ["maktu_tutar"] = 85000, ["karsi_vekalet_kime"] = "avukata",
            ["baslangic_tarihi"] = G(-96), ["durum"] = "aktif",
        }, null, TaksitPlani((G(-90), 25000m, "Peşinat"), (G(-30), 20000m, "2. taksit"), (G(5), 20000m, "3. taksit"), (G(35), 20000m, "4. taksit")), s);

        // --- Ayşe Demir: maktu artı başarı primi (%15) ---
        sozlesme["ayse"] = app.Kaydet("ucret_sozlesmesi", new Kayit
        {
            ["muvekkil_id"] = muv["ayse"], ["dosya_id"] = dosya["iscilik"], ["konu"] = "İşçilik alacağı davası",
            ["sozlesme_tarihi"] = G(-125), ["ucret_turu"] = "maktu_arti_basari", ["mahkeme_turu"] = "is",
            ["dava_degeri"] = 285000, ["maktu_tutar"] = 25000, ["basari_primi_orani"] = 15,
            ["karsi_vekalet_kime"] = "avukata", ["durum"] = "aktif",
        }, null, TaksitPlani((G(-120), 25000m, "Maktu ücret"), (G(240), 42750m, "Başarı primi (tahmini, karar sonrası)")), s);

        // --- Mehmet Öztürk: nispi %20, peşinat + ara ödeme ---
        sozlesme["mehmet"] = app.Kaydet("ucret_sozlesmesi", new Kayit
        {
            ["muvekkil_id"] = muv["mehmet"], ["dosya_id"] = dosya["trafik"], ["konu"] = "Trafik kazası tazminat davası",
            ["sozlesme_tarihi"] = G(-405), ["ucret_turu"] = "nispi", ["mahkeme_turu"] = "asliye_hukuk",
            ["dava_degeri"] = 420000, ["nispi_oran"] = 20, ["karsi_vekalet_kime"] = "yari_yariya",
            ["durum"] = "aktif",
        }, null, TaksitPlani((G(-400), 30000m, "Peşinat"), (G(-200), 24000m, "Ara ödeme"), (G(-20), 30000m, "Karar sonrası")), s);

        // --- Anadolu Yapı: aylık danışmanlık, 12 ay ---
        var ilkAy = new DateTime(Saat.Bugun.Year, Saat.Bugun.Month, 1).AddMonths(-9);
        // The advisory contract starts on the first of the month nine months before the current
        // one; the same date is used as contract and start date.
        var danBas = Hkp.TarihMetni(ilkAy);
        // Collected first so the twelve generated tuples can go through the same TaksitPlani
        // helper as the literal plans.
        var taksitler = new List<(string Vade, decimal Tutar, string Aciklama)>();
        // Twelve monthly installments of 30000. Run in month M, they are due in M − 9 through M +
        // 2, so nine fall in earlier months.
        for (int i = 0; i < 12; i++)
        {
            // Each month is counted from ilkAy, so the loop crosses year boundaries correctly.
            var ay = ilkAy.AddMonths(i);
            // In the format string only yyyy and MM are specifiers; the 05 is copied literally, so
            // every installment is due on the fifth. The note uses the month name from Tr.AyAdi.
            taksitler.Add((ay.ToString("yyyy-MM-05", Inv), 30000m, Tr.AyAdi(ay.Month) + " danışmanlık ücreti"));
        }
        // End date is ilkAy plus twelve months minus one day, the last day of the twelfth month.
        sozlesme["anadolu"] = app.Kaydet("ucret_sozlesmesi", new Kayit
        {
            ["muvekkil_id"] = muv["anadolu"], ["dosya_id"] = dosya["danismanlik"], ["konu"] = "Sürekli hukuki danışmanlık",
            ["sozlesme_tarihi"] = danBas, ["ucret_turu"] = "aylik_danismanlik", ["aylik_ucret"] = 30000,
            ["baslangic_tarihi"] = danBas, ["bitis_tarihi"] = Hkp.TarihMetni(ilkAy.AddMonths(12).AddDays(-1)),
            ["karsi_vekalet_kime"] = "avukata", ["durum"] = "aktif",
            ["ozel_sartlar"] = "Dava takipleri bu sözleşme dışındadır; ayrı ücret sözleşmesine tabidir.",
        }, null, TaksitPlani(taksitler.ToArray()), s);

        // --- Selin Aksoy: tüketici davası, maktu ---
        sozlesme["selin"] = app.Kaydet("ucret_sozlesmesi", new Kayit
        {
            ["muvekkil_id"] = muv["selin"], ["dosya_id"] = dosya["tuketici"], ["konu"] = "Ayıplı araç bedel iadesi davası",
            ["sozlesme_tarihi"] = G(-82), ["ucret_turu"] = "maktu", ["mahkeme_turu"] = "tuketici",
            ["dava_degeri"] = 1150000, ["maktu_tutar"] = 60000, ["karsi_vekalet_kime"] = "avukata", ["durum"] = "aktif",
        }, null, TaksitPlani((G(-80), 30000m, "Peşinat"), (G(-10), 30000m, "2. taksit")), s);

        // --- Ege Finans: icra portföyü, yıllık sabit ücret + başarı primi ---
        sozlesme["ege"] = app.Kaydet("ucret_sozlesmesi", new Kayit
        {
            ["muvekkil_id"] = muv["ege"], ["konu"] = "İcra portföy takibi (" + buYil + ")",
            ["sozlesme_tarihi"] = G(-300), ["ucret_turu"] = "maktu_arti_basari", ["mahkeme_turu"] = "icra_dairesi",
            ["maktu_tutar"] = 15000, ["basari_primi_orani"] = 8, ["karsi_vekalet_kime"] = "avukata", ["durum"] = "aktif",
            ["ozel_sartlar"] = "Borçludan tahsil edilen tutarın %8'i başarı primi olarak her aktarımda mahsup edilir.",
        }, null, TaksitPlani((G(-295), 15000m, "Yıllık sabit ücret")), s);

        // --- Anadolu Yapı — eser sözleşmesi davası, saatlik ücret ---
        sozlesme["anadolu_eser"] = app.Kaydet("ucret_sozlesmesi", new Kayit
        {
            ["muvekkil_id"] = muv["anadolu"], ["dosya_id"] = dosya["eser"], ["konu"] = "Eser sözleşmesinden doğan alacak davası (saatlik ücret)",
            ["sozlesme_tarihi"] = G(-212), ["ucret_turu"] = "saatlik", ["mahkeme_turu"] = "asliye_ticaret",
            ["dava_degeri"] = 1850000, ["saatlik_ucret"] = 4000, ["tahmini_saat"] = 120,
            ["karsi_vekalet_kime"] = "avukata", ["baslangic_tarihi"] = G(-212), ["durum"] = "aktif",
            ["ozel_sartlar"] = "Çalışmalar 6 dakikalık birimlerle kaydedilir; her ay sonunda faaliyet raporuyla birlikte faturalanır. Stajyer çalışmaları saatlik 1.500 TL üzerinden hesaplanır.",
        }, null, null, s);
    }

    /// <summary>
    /// Saves time entries. Billable entries dated before the current month are stored as already
    /// invoiced on the last day of their month; later ones and non-billable ones are not.
    /// </summary>
    private void ZamanKayitlari()
    {
        // Eser davasında ayrıntılı zaman kaydı
        foreach (var (gun, kim, tur, dk, ac, ucret) in new[]
        {
            (-205, av1, "arastirma", 180, "Eser sözleşmesi, hakediş tutanakları ve yazışmaların incelenmesi", (decimal?)null),
            (-204, av1, "dilekce", 240, "Dava dilekçesi taslağı ve delil listesi", null),
            (-203, av2, "arastirma", 95, "Bakiye iş bedeli ve ayıplı ifa konusunda içtihat araştırması", null),
            (-200, av1, "toplanti", 60, "Müvekkilin teknik ekibiyle toplantı", null),
            (-150, av2, "dilekce", 150, "Cevaba cevap (replik) dilekçesi", null),
            (-120, av1, "yazisma", 35, "Karşı taraf vekiliyle sulh yazışması", null),
            (-80, stj, "arastirma", 120, "Bilirkişi heyetine sunulacak belge listesinin hazırlanması", 1500.0m),
            (-46, av1, "durusma", 210, "Mahallinde bilirkişi incelemesine katılım (Çayyolu şantiyesi)", null),
            (-45, av1, "yol", 50, "Şantiye ulaşımı", null),
            (-40, av2, "dilekce", 90, "Keşif sonrası beyan dilekçesi", null),
            (-10, av1, "arastirma", 140, "Bilirkişi heyeti raporunun incelenmesi", null),
            (-8, av2, "dilekce", 200, "Bilirkişi raporuna itiraz dilekçesi taslağı", null),
            (-6, av1, "telefon", 20, "Müvekkil genel müdürüyle rapor değerlendirmesi", null),
            (-3, av1, "durusma", 75, "Duruşmaya katılım", null),
            (-2, av2, "dilekce", 110, "İtiraz dilekçesinin son hâli ve UYAP'a sunulması", null),
        })
            ZamanKaydi(dosya["eser"], gun, kim, tur, dk, ac, ucret: ucret);
        // Danışmanlık dosyaları
        foreach (var (gun, kim, tur, dk, ac) in new[]
        {
            (-55, yon, "toplanti", 120, "Aylık hukuk toplantısı"),
            (-25, yon, "toplanti", 90, "Aylık hukuk toplantısı — taşeron sözleşmeleri"),
            (-20, yon, "dilekce", 160, "Taşeron sözleşmesi şablonu revizyonu"),
            (-14, av1, "yazisma", 45, "İş sağlığı ve güvenliği yükümlülükleri hakkında görüş yazısı"),
            (-9, yon, "telefon", 25, "İnsan kaynaklarıyla fesih süreci görüşmesi"),
            (-4, yon, "arastirma", 70, "KVKK veri envanteri kontrolü"),
        })
            ZamanKaydi(dosya["danismanlik"], gun, kim, tur, dk, ac, fat: 0);
        // These entries pass fat 0, so none is billable or marked invoiced.
        ZamanKaydi(dosya["bosanma"], -94, av2, "dilekce", 150, "Dava dilekçesi, tedbir nafakası ve velayet talepleri", fat: 0);
        ZamanKaydi(dosya["bosanma"], -24, av2, "arastirma", 70, "Davalı cevap dilekçesinin ve karşı dava taleplerinin incelenmesi", fat: 0);
        ZamanKaydi(dosya["bosanma"], -12, av2, "durusma", 120, "Duruşmaya katılım ve tanık dinletilmesi", fat: 0);
        ZamanKaydi(dosya["bosanma"], -9, av1, "dilekce", 95, "Cevaba cevap (replik) dilekçesi taslağı", fat: 0);
        // These entries keep the default fat 1 and get an invoice date if they fall before the
        // month start.
        ZamanKaydi(dosya["iseiade"], -6, av2, "arastirma", 85, "Fesih bildirimi ve savunma tutanaklarının incelenmesi");
        ZamanKaydi(dosya["iseiade"], -5, av2, "toplanti", 60, "İşverenin insan kaynakları yöneticisiyle görüşme");
        ZamanKaydi(dosya["iseiade"], -1, av1, "dilekce", 130, "Cevap dilekçesi taslağı");
        // Non-billable review of the reasoned decision.
        ZamanKaydi(dosya["trafik"], -5, av1, "arastirma", 120, "Gerekçeli kararın incelenmesi; istinaf sebepleri notu", fat: 0);
        // Time on the kuzey proceeding is booked to the case file read from icra_takip.
        ZamanKaydi(TakipDosyasi("kuzey"), -11, av1, "yazisma", 30, "Haciz talebi ve banka müzekkereleri", fat: 0);

        // Local function declared after its uses, which C# allows. fat defaults to 1; ucret is a
        // per-entry hourly rate, set here only for the trainee's 1500 row and null otherwise.
        void ZamanKaydi(long dosyaId, int gun, long kim, string tur, int dk, string ac, int fat = 1, decimal? ucret = null)
        {
            // Entry date as text, built from the same day offset as every other record.
            var gt = G(gun);
            // Invoiced only when billable and the date compares below the month start under
            // Hkp.Kars. On the 10th of a month, an entry 20 days back falls in the previous month
            // and is invoiced; one 3 days back is not.
            var f = fat == 1 && Hkp.Kars(gt, ayBasi) < 0;
            var d = Hkp.TarihNesne(gt);
            // The invoice date is the last day of the entry's own month from DateTime.DaysInMonth,
            // for example the 30th for a 30-day month; entries not invoiced get null.
            app.Kaydet("zaman_kaydi", new Kayit
            {
                ["dosya_id"] = dosyaId, ["tarih"] = gt, ["avukat"] = kim, ["is_turu"] = tur, ["sure_dakika"] = dk,
                ["aciklama"] = ac, ["saatlik_ucret"] = ucret, ["faturalanabilir"] = fat,
                ["faturalandi"] = f ? 1 : 0, ["fatura_tarihi"] = f ? Hkp.TarihMetni(new DateTime(d.Year, d.Month, DateTime.DaysInMonth(d.Year, d.Month))) : null,
            }, null, null, s);
        }
    }

    /// <summary>
    /// Records collections: expense advances, a refund, fee installments linked to ucret_taksit
    /// rows, advisory fees, hourly billing, a counter-fee, enforcement receipts and transfers to
    /// clients.
    /// </summary>
    private void Tahsilatlar()
    {
        // Default payment method havale_eft; enforcement receipts override it with icra_reddiyat.
        void Th(Kayit v) => app.Kaydet("tahsilat", Ek(v, new Kayit { ["odeme_sekli"] = "havale_eft" }), null, null, s);
        // Installment ids ordered by due date, so index 0 is the earliest; an index past the
        // list's end throws ArgumentOutOfRangeException.
        List<long> TaksitIdleri(string k) => app.Db.KolonTam("SELECT id FROM ucret_taksit WHERE ucret_sozlesmesi_id = ? ORDER BY vade_tarihi", sozlesme[k]);
        // Receipt number: a fixed prefix, the run year, and a random number left-padded to nine
        // digits, so 4821 becomes 000004821.
        string Esmm() => "GIB" + buYil + Demo.Sayi(1, 999999999L).ToString(Inv).PadLeft(9, '0');

        // Masraf avansları
        foreach (var (k, gun, tutar) in new[] { ("ahmet", -95, 8000m), ("ayse", -120, 12000m), ("mehmet", -120, 9000m),
            ("fatma", -151, 2000m), ("anadolu", -210, 25000m), ("baskent", -58, 4000m), ("ege", -105, 12000m),
            ("yildiz", -32, 2500m), ("huseyin", -155, 4000m), ("selin", -79, 3500m) })
            Th(new Kayit { ["tarih"] = G(gun), ["tur"] = "masraf_avansi", ["muvekkil_id"] = muv[k], ["brut_tutar"] = tutar, ["aciklama"] = "Masraf avansı" });
        // İade: Fatma → 400 TL kalan
        Th(new Kayit { ["tarih"] = G(-140), ["tur"] = "avans_iadesi", ["muvekkil_id"] = muv["fatma"], ["dosya_id"] = dosya["tahliye"], ["brut_tutar"] = 400, ["aciklama"] = "Tahliye dosyasından kalan avans iadesi" });
        // Vekalet ücretleri (taksitlere bağlı)
        var a = TaksitIdleri("ahmet");
        // The down payment is paid one day after its due date G(-90); the second installment, due
        // G(-30), is paid at G(-28).
        Th(new Kayit { ["tarih"] = G(-89), ["tur"] = "vekalet_ucreti", ["muvekkil_id"] = muv["ahmet"], ["dosya_id"] = dosya["bosanma"], ["ucret_taksit_id"] = a[0], ["brut_tutar"] = 25000, ["esmm_no"] = Esmm(), ["aciklama"] = "Peşinat" });
        Th(new Kayit { ["tarih"] = G(-28), ["tur"] = "vekalet_ucreti", ["muvekkil_id"] = muv["ahmet"], ["dosya_id"] = dosya["bosanma"], ["ucret_taksit_id"] = a[1], ["brut_tutar"] = 20000, ["esmm_no"] = Esmm() });
        // Only the first, fixed-fee installment is collected; the success-fee installment 240 days
        // ahead stays open.
        Th(new Kayit { ["tarih"] = G(-119), ["tur"] = "vekalet_ucreti", ["muvekkil_id"] = muv["ayse"], ["dosya_id"] = dosya["iscilik"], ["ucret_taksit_id"] = TaksitIdleri("ayse")[0], ["brut_tutar"] = 25000, ["esmm_no"] = Esmm() });
        var m = TaksitIdleri("mehmet");
        // The first two installments are paid a day and two days after their due dates G(-400) and
        // G(-200).
        Th(new Kayit { ["tarih"] = G(-399), ["tur"] = "vekalet_ucreti", ["muvekkil_id"] = muv["mehmet"], ["dosya_id"] = dosya["trafik"], ["ucret_taksit_id"] = m[0], ["brut_tutar"] = 30000, ["esmm_no"] = Esmm() });
        Th(new Kayit { ["tarih"] = G(-198), ["tur"] = "vekalet_ucreti", ["muvekkil_id"] = muv["mehmet"], ["dosya_id"] = dosya["trafik"], ["ucret_taksit_id"] = m[1], ["brut_tutar"] = 24000, ["esmm_no"] = Esmm() });
        // Son taksit: ay başından önceye düşmesin
        var _t3a = G(-3);
        // The third installment's payment is three days back, unless that is before the month
        // start. On the 2nd of a month three days back lies in the previous month, so ayBasi is
        // used instead.
        Th(new Kayit { ["tarih"] = Hkp.Kars(ayBasi, _t3a) > 0 ? ayBasi : _t3a, ["tur"] = "vekalet_ucreti", ["muvekkil_id"] = muv["mehmet"], ["dosya_id"] = dosya["trafik"], ["ucret_taksit_id"] = m[2], ["brut_tutar"] = 30000, ["esmm_no"] = Esmm(), ["aciklama"] = "Karar sonrası taksit" });
        // Anadolu danışmanlık: vadesi gelmiş taksitler (en çok 9)
        var d = TaksitIdleri("anadolu");
        // Walks the advisory installments in due-date order.
        for (int i = 0; i < d.Count; i++)
        {
            // Each due date is read back by installment id, and the payment is dated three days
            // after it.
            var vadedekisi = Tr.TarihEkle(app.Db.DegerMetin("SELECT vade_tarihi FROM ucret_taksit WHERE id = ?", d[i]) ?? string.Empty, 3, "day");
            // Stops at the first installment whose payment date is later than today, or after nine
            // payments, whichever comes first.
            if (Hkp.Kars(vadedekisi, bugun) > 0 || i >= 9) break;
            // Only the first eight payments (i < 8) get a receipt number; a ninth, when reached,
            // is stored without one.
            Th(new Kayit { ["tarih"] = vadedekisi, ["tur"] = "danismanlik_ucreti", ["muvekkil_id"] = muv["anadolu"], ["dosya_id"] = dosya["danismanlik"], ["ucret_taksit_id"] = d[i], ["brut_tutar"] = 30000, ["esmm_no"] = i < 8 ? Esmm() : null });
        }
        // First installment only, with no receipt number; the second stays open.
        Th(new Kayit { ["tarih"] = G(-78), ["tur"] = "vekalet_ucreti", ["muvekkil_id"] = muv["selin"], ["dosya_id"] = dosya["tuketici"], ["ucret_taksit_id"] = TaksitIdleri("selin")[0], ["brut_tutar"] = 30000 });
        // Linked to the contract's single installment but to no case file, since that contract has
        // none.
        Th(new Kayit { ["tarih"] = G(-294), ["tur"] = "vekalet_ucreti", ["muvekkil_id"] = muv["ege"], ["ucret_taksit_id"] = TaksitIdleri("ege")[0], ["brut_tutar"] = 15000, ["esmm_no"] = Esmm() });
        // ---- Eser davasında saatlik çalışma tahsilatları (son fatura dönemi hariç) ----
        var ayTahsil = app.Db.Satirlar(
            "SELECT fatura_tarihi, SUM(tutar) AS t FROM zaman_kaydi WHERE muvekkil_id = ? AND faturalandi = 1 AND faturalanabilir = 1 GROUP BY fatura_tarihi ORDER BY fatura_tarihi", muv["anadolu"]);
        // Monthly sums of invoiced billable time on the client's entries, grouped by invoice date;
        // every group except the latest is collected. With four invoice months three payments are
        // created; with none, Math.Max keeps the count at zero.
        foreach (var r in ayTahsil.Take(Math.Max(0, ayTahsil.Count - 1)))
        {
            // The invoice date written by ZamanKaydi, used for both the payment date and the month
            // name.
            var tarih = r.Metin("fatura_tarihi");
            // Paid six days after the invoice date. The summed amount is rounded to two decimals,
            // and the description names the invoice month.
            Th(new Kayit { ["tarih"] = Tr.TarihEkle(tarih, 6, "day"), ["tur"] = "vekalet_ucreti", ["muvekkil_id"] = muv["anadolu"], ["dosya_id"] = dosya["eser"], ["brut_tutar"] = Hkp.Yuvarla(r.Ondalik("t"), 2), ["esmm_no"] = Esmm(), ["aciklama"] = Tr.AyAdi(Hkp.TarihNesne(tarih).Month) + " ayı saatlik çalışma bedeli (faaliyet raporuna göre)" });
        }
        // ---- Karşı vekâlet ücreti (Fatma — tahliye davası lehe sonuçlandı) ----
        Th(new Kayit { ["tarih"] = G(-100), ["tur"] = "karsi_vekalet_ucreti", ["muvekkil_id"] = muv["fatma"], ["dosya_id"] = dosya["tahliye"], ["brut_tutar"] = 18000, ["aciklama"] = "Tahliye ilamındaki karşı vekâlet ücreti (icra yoluyla)", ["esmm_no"] = Esmm() });
        // İcra tahsilatları
        foreach (var (k, gun, tutar) in new[] { ("demirtas", -10, 40000m), ("bulut", -45, 30000m), ("bulut", -20, 20000m), ("lezzet", -35, 25000m), ("aydin", -6, 6000m) })
            Th(new Kayit { ["tarih"] = G(gun), ["tur"] = "icra_tahsilati", ["icra_takip_id"] = takip[k], ["brut_tutar"] = tutar, ["odeme_sekli"] = "icra_reddiyat", ["aciklama"] = "İcra dairesi reddiyatı" });
        // Bulut tahsilatı müvekkile aktarıldı
        Th(new Kayit { ["tarih"] = G(-40), ["tur"] = "muvekkile_aktarim", ["icra_takip_id"] = takip["bulut"], ["brut_tutar"] = 21500, ["aciklama"] = "Tahsilatın müvekkile aktarımı (prim ve vekâlet payı mahsup edildi)" });
        // Lezzet tahsilatı müvekkile aktarıldı
        Th(new Kayit { ["tarih"] = G(-30), ["tur"] = "muvekkile_aktarim", ["icra_takip_id"] = takip["lezzet"], ["brut_tutar"] = 18500 });
    }

    /// <summary>
    /// Creates ten tasks, all assigned by av1. The tuple holds title, file key, type, assignee, due
    /// time, priority and status.
    /// </summary>
    private void Gorevler()
    {
        // A null file key gives the kuzey proceeding's case file when the type is icra_islemi, and
        // no file otherwise, as for the portfolio report task.
        foreach (var (baslik, dosyaAnahtari, tur, kim, tarih, oncelik, durum) in new (string, string?, string, long, string, string, string)[]
        {
            ("Hesap bilirkişisi ek ücretini yatır (İş Mah.)", "iscilik", "harc_yatir", ktp, Gs(-1, "17:00"), "yuksek", "yapilacak"),
            ("UYAP'tan gerekçeli kararı indir, müvekkile özet hazırla", "trafik", "uyap_kontrol", stj, Gs(0, "16:00"), "normal", "devam"),
            ("İstinaf dilekçesi taslağı", "trafik", "dilekce_hazirla", av1, Igs(8, "18:00"), "yuksek", "yapilacak"),
            ("Kuzey Lojistik için haciz talebi", null, "icra_islemi", ktp, Igs(2, "12:00"), "normal", "yapilacak"),
            ("Ayşe Demir'i bilirkişi raporu hakkında bilgilendir", "iscilik", "muvekkil_ara", stj, Gs(-5, "15:00"), "normal", "tamamlandi"),
            ("Bilirkişi raporuna itiraz dilekçesi (eser sözleşmesi)", "eser", "dilekce_hazirla", av2, Igs(3, "17:00"), "acil", "devam"),
            ("İptal davası dilekçesi taslağı", "idari", "dilekce_hazirla", stj, Igs(12, "17:00"), "normal", "yapilacak"),
            ("Selin Aksoy'dan masraf avansı iste", "tuketici", "muvekkil_ara", ktp, Gs(0, "12:00"), "yuksek", "yapilacak"),
            ("Ege Finans Q3 portföy raporunu gönder", null, "diger", av1, Igs(5, "17:00"), "normal", "bekliyor"),
            ("Kira tespiti bilirkişi raporu tebligatını kontrol et", "kira", "tebligat_takibi", ktp, Igs(1, "11:00"), "normal", "yapilacak"),
        })
            app.Kaydet("gorev", new Kayit
            {
                ["baslik"] = baslik, ["dosya_id"] = dosyaAnahtari != null ? dosya[dosyaAnahtari] : (tur == "icra_islemi" ? TakipDosyasi("kuzey") : null), ["tur"] = tur,
                ["atanan"] = kim, ["atayan"] = av1, ["son_tarih"] = tarih, ["oncelik"] = oncelik,
                ["durum"] = durum, ["aciklama"] = null,
            }, null, null, s);
    }
}
