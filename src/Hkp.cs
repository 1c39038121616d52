/*
 * Holds the shared helpers used across the sector pages. The ordered label tables are built by S,
 * so their insertion order can serve as display order. Lookups go through EtiketBul, and
 * SecenekBul does the reverse, turning free text into a table key. Dates are parsed once through
 * Coz and written as invariant yyyy-MM-dd. The session helpers read app.Kimlik. Olarak swaps its
 * current user for the length of one action and always puts it back.
 */
using System.Globalization;
using CY.Veri;

namespace HukukPusula;

/// <summary>Sektörün ortak yardımcıları: etiket tabloları, metin/tarih biçimleri ve oturum.</summary>
public static partial class Hkp
{
    /// <summary>
    /// Invariant culture keeps the date text produced by TarihMetni the same whatever the machine
    /// culture is.
    /// </summary>
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    // Sıralı sözlük: raporlar etiket tablosunun sırasını kullanır (HkpRaporlar aşama sırası).
    static IReadOnlyDictionary<string, string> S(params (string Anahtar, string Etiket)[] x)
    {
        // Insertion order is kept and keys are compared ordinally. A repeated key overwrites the
        // earlier label instead of throwing.
        var d = new OrderedDictionary<string, string>(StringComparer.Ordinal);
        foreach (var (a, e) in x) d[a] = e;
        // Every table is returned as IReadOnlyDictionary, so EtiketBul takes its direct lookup
        // path for them.
        return d;
    }

    // ── Etiket tabloları ────────────────────────────────────────────────
    public static readonly IReadOnlyDictionary<string, string> TakipTurleri = S(
        ("ilamsiz_ornek7", "İlamsız takip (Örnek 7)"), ("kambiyo_ornek10", "Kambiyo senetlerine özgü takip (Örnek 10)"),
        ("ilamli_ornek4_5", "İlamlı takip (Örnek 4-5)"), ("kira_ornek13", "Kira alacağı ve tahliye (Örnek 13)"));
    public static readonly IReadOnlyDictionary<string, string> FaizTurleri = S(
        ("yasal", "Yasal faiz"), ("ticari_avans", "Ticari avans faizi"), ("reeskont", "Reeskont faizi"), ("sozlesmeli", "Sözleşmeli faiz"));
    public static readonly IReadOnlyDictionary<string, string> IcraAsamalari = S(
        ("acildi", "Açıldı"), ("odeme_emri_gonderildi", "Ödeme emri gönderildi"), ("teblig_edildi", "Tebliğ edildi"),
        ("itiraz_edildi", "İtiraz edildi"), ("kesinlesti", "Kesinleşti"), ("haciz", "Haciz"), ("tahsil", "Tahsil edildi"), ("kapandi", "Kapandı"));
    /// <summary>
    /// The keys mirror IcraAsamalari one for one, so a stage added there needs a colour here too.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, string> IcraAsamaRenk = S(
        ("acildi", "mavi"), ("odeme_emri_gonderildi", "mavi"), ("teblig_edildi", "turuncu"), ("itiraz_edildi", "kirmizi"),
        ("kesinlesti", "mor"), ("haciz", "turuncu"), ("tahsil", "yesil"), ("kapandi", "gri"));
    public static readonly IReadOnlyDictionary<string, string> HarcKademeleri = S(
        ("haciz_oncesi", "Hacizden önce"), ("haciz_sonrasi", "Hacizden sonra, satıştan önce"), ("satis_sonrasi", "Satıştan sonra"));
    public static readonly IReadOnlyDictionary<string, string> KovaAdlari = S(
        ("masraf", "Masraf"), ("vekalet", "Vekâlet ücreti"), ("faiz", "Faiz"), ("feri", "Ferî"), ("asil", "Asıl alacak"));
    public static readonly IReadOnlyDictionary<string, string> KalemTurleri = S(
        ("asil_alacak", "Asıl alacak"), ("islemis_faiz", "İşlemiş faiz"), ("komisyon", "Komisyon"),
        ("cek_tazminati", "Çek tazminatı"), ("protesto_masrafi", "Protesto masrafı"), ("diger", "Diğer ferî alacak"));
    public static readonly IReadOnlyDictionary<string, string> TahsilatTurleri = S(
        ("vekalet_ucreti", "Vekâlet ücreti"), ("danismanlik_ucreti", "Danışmanlık ücreti"), ("masraf_avansi", "Masraf avansı"),
        ("avans_iadesi", "Avans iadesi"), ("icra_tahsilati", "İcra tahsilatı"), ("muvekkile_aktarim", "Müvekkile aktarım"),
        ("karsi_vekalet_ucreti", "Karşı vekâlet ücreti"));
    // Müvekkilin ücret hesabını kapatan tahsilat türleri; Kosul'da IN listesi olarak kullanılır.
    public static readonly string[] UcretTurleri = ["vekalet_ucreti", "danismanlik_ucreti"];
    public static readonly IReadOnlyDictionary<string, string> MasrafTurleri = S(
        ("tebligat", "Tebligat"), ("icra_masrafi", "İcra masrafı"), ("pesin_harc", "Peşin harç"), ("basvurma_harci", "Başvurma harcı"),
        ("karar_ilam_harci", "Karar ve ilam harcı"), ("bilirkisi", "Bilirkişi ücreti"), ("kesif", "Keşif"), ("posta", "Posta"),
        ("fotokopi", "Fotokopi / suret"), ("yol_konaklama", "Yol ve konaklama"), ("vekalet_pulu", "Vekâlet pulu"), ("diger", "Diğer"));
    public static readonly IReadOnlyDictionary<string, string> ZamanIsTurleri = S(
        ("arastirma", "Araştırma"), ("dilekce", "Dilekçe"), ("toplanti", "Toplantı"), ("yazisma", "Yazışma"),
        ("durusma", "Duruşma"), ("yol", "Yol"), ("telefon", "Telefon"), ("diger", "Diğer"));
    // Küçük harf: sayının ardından gelir ("2 hafta").
    public static readonly IReadOnlyDictionary<string, string> SureBirimleri = S(("gun", "gün"), ("hafta", "hafta"), ("ay", "ay"), ("yil", "yıl"));
    public static readonly IReadOnlyDictionary<string, string> SureDurumlari = S(
        ("bekliyor", "Bekliyor"), ("tamamlandi", "Tamamlandı"), ("kacirildi", "Kaçırıldı"), ("iptal", "İptal"));
    public static readonly IReadOnlyDictionary<string, string> BaslangicOlaylari = S(
        ("teblig", "Tebliğ"), ("ara_karar", "Ara karar"), ("odeme_emri_teblig", "Ödeme emri tebliği"),
        ("tefhim", "Tefhim"), ("karar", "Karar tarihi"), ("ogrenme", "Öğrenme"));
    // Kısaltma: "{etiket} md. {madde}" olarak yazılır.
    public static readonly IReadOnlyDictionary<string, string> Kanunlar = S(
        ("hmk", "HMK"), ("iik", "İİK"), ("cmk", "CMK"), ("iyuk", "İYUK"), ("tbk", "TBK"), ("ttk", "TTK"), ("diger", "Diğer"));
    public static readonly IReadOnlyDictionary<string, string> DurusmaTurleri = S(
        ("durusma", "Duruşma"), ("kesif", "Keşif"), ("bilirkisi_incelemesi", "Bilirkişi incelemesi"),
        ("muvekkil_gorusmesi", "Müvekkil görüşmesi"), ("arabuluculuk_toplantisi", "Arabuluculuk toplantısı"));
    public static readonly IReadOnlyDictionary<string, string> DosyaTurleri = S(
        ("hukuk", "Hukuk"), ("aile", "Aile"), ("is", "İş"), ("ticaret", "Ticaret"), ("tuketici", "Tüketici"), ("idari", "İdari"),
        ("ceza", "Ceza"), ("icra", "İcra"), ("danismanlik", "Danışmanlık"), ("arabuluculuk", "Arabuluculuk"));
    public static readonly IReadOnlyDictionary<string, string> MahkemeTurleri = S(
        ("asliye_hukuk", "Asliye hukuk mahkemesi"), ("sulh_hukuk", "Sulh hukuk mahkemesi"), ("asliye_ticaret", "Asliye ticaret mahkemesi"),
        ("is", "İş mahkemesi"), ("aile", "Aile mahkemesi"), ("tuketici", "Tüketici mahkemesi"), ("asliye_ceza", "Asliye ceza mahkemesi"),
        ("agir_ceza", "Ağır ceza mahkemesi"), ("sulh_ceza", "Sulh ceza hâkimliği"), ("idare", "İdare mahkemesi"), ("vergi", "Vergi mahkemesi"),
        ("icra_dairesi", "İcra dairesi"), ("icra_mahkemesi", "İcra mahkemesi"), ("arabulucu", "Arabulucu"), ("diger", "Diğer"));
    // HashSet: Kimlik.Rol null olabilir, Contains(null) false döner.
    public static readonly IReadOnlySet<string> AvukatRolleri = new HashSet<string> { "avukat", "yonetici" };

    // ── Metin ───────────────────────────────────────────────────────────
    public static string Metin(object? deger) => deger == null ? "" : Cevir.Metin(deger).Trim();

    /// <summary>
    /// Whitespace-only or null input gives null, for example "  " → null, and any other text comes
    /// back trimmed.
    /// </summary>
    public static string? DoluVeyaNull(object? deger) => Metin(deger) is { Length: > 0 } s ? s : null;

    /// <summary>
    /// The dictionary path uses TryGetValue. Any other sequence is scanned with ==. On a miss
    /// FirstOrDefault yields a default pair whose Value is null, so both paths return null when
    /// nothing is found.
    /// </summary>
    static string? EtiketBul(IEnumerable<KeyValuePair<string, string>> sozluk, string anahtar) =>
        sozluk is IReadOnlyDictionary<string, string> d ? (d.TryGetValue(anahtar, out var e) ? e : null)
            : sozluk.FirstOrDefault(kv => kv.Key == anahtar).Value;

    /// <summary>
    /// An unknown key is shown as itself, so Etiket(Kanunlar, "xyz") gives "xyz". A null or empty
    /// key gives "".
    /// </summary>
    public static string Etiket(IEnumerable<KeyValuePair<string, string>> sozluk, string? anahtar) =>
        string.IsNullOrEmpty(anahtar) ? "" : EtiketBul(sozluk, anahtar) ?? anahtar;

    /// <summary>
    /// Unlike Etiket, an unknown key gives "" rather than the raw key.
    /// </summary>
    public static string EtiketVeyaBos(IEnumerable<KeyValuePair<string, string>> sozluk, string? anahtar) =>
        string.IsNullOrEmpty(anahtar) ? "" : EtiketBul(sozluk, anahtar) ?? "";

    // Tablodan gelen "Kambiyo", "Ticari avans" gibi adları seçenek anahtarına çevirir; bulunamazsa varsayılan.
    public static string SecenekBul(IEnumerable<KeyValuePair<string, string>> secenekler, string? girdi, string varsayilan)
    {
        // The input is lowered with Tr.TrKucuk and trimmed before anything is compared. Null and
        // blank input return the default straight away.
        var g = Tr.TrKucuk(girdi ?? "").Trim();
        if (g.Length == 0) return varsayilan;
        // The folded form lets typed text match a key directly, for example "ticari avans" →
        // "ticari_avans".
        var anahtar = Katla(g);
        // Labels are lowered once up front, and a null label counts as "". Each fallback below
        // relies on FirstOrDefault returning a default tuple whose Key is null, so ?? moves on to
        // the next rule. For example, "kambiyo" matches no key and no whole label, but the third
        // rule finds the label that starts with "kambiyo senetlerine", giving "kambiyo_ornek10".
        var aday = secenekler.Select(kv => (kv.Key, E: Tr.TrKucuk(kv.Value ?? "").Trim())).ToList();
        // Sıra: anahtar → tam etiket → etiket başı → anahtar başı → etiket içi; ilk isabet kazanır.
        return aday.FirstOrDefault(s => s.Key == g || s.Key == anahtar).Key
            ?? aday.FirstOrDefault(s => s.E == g).Key
            ?? aday.FirstOrDefault(s => s.E.StartsWith(g, StringComparison.Ordinal)).Key
            ?? aday.FirstOrDefault(s => s.Key.StartsWith(anahtar, StringComparison.Ordinal)).Key
            ?? aday.FirstOrDefault(s => s.E.Contains(g, StringComparison.Ordinal)).Key
            ?? varsayilan;
    }

    /// <summary>
    /// Only lowercase Turkish letters are mapped, so the input must already be lowered, as g is.
    /// For example, "ödeme emri" → "odeme_emri".
    /// </summary>
    static string Katla(string s) => new(s.Select(c => c switch
    { 'ı' => 'i', 'ş' => 's', 'ğ' => 'g', 'ü' => 'u', 'ö' => 'o', 'ç' => 'c', ' ' => '_', _ => c }).ToArray());

    /// <summary>
    /// Validation errors are joined with spaces from their messages. A DogrulamaHatasi with an
    /// empty Hatalar, and every other exception, gives ex.Message.
    /// </summary>
    public static string HataMetni(Exception ex) =>
        ex is DogrulamaHatasi d && d.Hatalar.Count > 0 ? string.Join(" ", d.Hatalar.Values) : ex.Message;

    /// <summary>
    /// Midpoints round away from zero: 2.345 at 2 digits → 2.35, and -2.345 → -2.35, where the
    /// default banker's rounding would give 2.34.
    /// </summary>
    public static decimal Yuvarla(decimal x, int basamak) => Math.Round(x, basamak, MidpointRounding.AwayFromZero);

    // ── Tarih ───────────────────────────────────────────────────────────
    static DateTime? Coz(string? s) => Cevir.Tarih(s);

    // Tarih kısmı, yyyy-MM-dd; çözülemeyen metnin ilk 10 karakteri.
    public static string Gun(string? tarihSaat) =>
        string.IsNullOrWhiteSpace(tarihSaat) ? "" : Coz(tarihSaat) is { } t ? TarihMetni(t) : Tr.AltMetin(tarihSaat.Trim(), 0, 10);

    // Boş taraf 0: son tarihi olmayan görev kırmızıya dönmesin.
    public static int Kars(string? a, string? b)
    {
        // If either side is blank the result is 0, whatever the other side holds.
        if (string.IsNullOrWhiteSpace(a) || string.IsNullOrWhiteSpace(b)) return 0;
        // When both sides parse, the dates are compared. Otherwise the trimmed strings are
        // compared ordinally and reduced to -1, 0 or 1.
        return Coz(a) is { } x && Coz(b) is { } y ? x.CompareTo(y) : Math.Sign(string.CompareOrdinal(a.Trim(), b.Trim()));
    }

    /// <summary>
    /// Every stored and parameter date goes through here, which is what keeps them in yyyy-MM-dd
    /// form.
    /// </summary>
    public static string TarihMetni(DateTime t) => t.ToString("yyyy-MM-dd", Inv);

    /// <summary>
    /// Throws Hata with the raw text when the text cannot be parsed, instead of returning a default
    /// date.
    /// </summary>
    public static DateTime TarihNesne(string tarih) => Coz(tarih) ?? throw new Hata("Geçersiz tarih: " + tarih);

    /// <summary>
    /// The order follows the DayOfWeek values, with Sunday = 0, so the array can be indexed with
    /// the cast enum.
    /// </summary>
    static readonly string[] GunAdlari = ["Pazar", "Pazartesi", "Salı", "Çarşamba", "Perşembe", "Cuma", "Cumartesi"];

    /// <summary>
    /// Text that cannot be parsed still gets Tr.TarihBicim formatting but no day name.
    /// </summary>
    public static string TarihGunlu(string? tarih) =>
        string.IsNullOrWhiteSpace(tarih) ? "" : Tr.TarihBicim(tarih) + (Coz(tarih) is { } t ? " " + GunAdlari[(int)t.DayOfWeek] : "");

    // ── Oturum ──────────────────────────────────────────────────────────
    public static long Ben(Uygulama app) => app.Kimlik.KullaniciId;

    /// <summary>
    /// Users come in the order Kullanicilar returns them. A user with no row or no rol is looked up
    /// as "", which is not in AvukatRolleri, so that user is left out.
    /// </summary>
    public static OrderedDictionary<long, string> Avukatlar(Uygulama app)
    {
        var s = new OrderedDictionary<long, string>();
        foreach (var (id, ad) in app.Kullanicilar(false))
            if (AvukatRolleri.Contains(app.Kimlik.KullaniciSatiri(id)?.Metin("rol") ?? "")) s[id] = ad;
        return s;
    }

    /// <summary>
    /// Replaces the session user with no checks. Pass null to clear it.
    /// </summary>
    public static void OturumAyarla(Uygulama app, Kayit? kullanici) => app.Kimlik.Kullanici = kullanici;

    /// <summary>
    /// With a null user the action runs under the current session unchanged. Otherwise the previous
    /// user is restored in finally, even when the action throws, so nested calls unwind in order.
    /// </summary>
    public static void Olarak(Uygulama app, Kayit? kullanici, Action islem)
    {
        if (kullanici == null) { islem(); return; }
        var onceki = app.Kimlik.Kullanici;
        OturumAyarla(app, kullanici);
        try { islem(); }
        finally { OturumAyarla(app, onceki); }
    }
}
