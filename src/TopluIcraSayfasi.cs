/*
 * Bulk tools for enforcement cases (icra takibi), drawn as three tabs on one page. Spreadsheet or
 * CSV rows are read into cell lists. Coz maps the cells to columns and checks them into preview
 * rows, and Aktar saves every row without errors in one database transaction. Between page
 * refreshes, the raw rows and the pasted text are kept in a Durum object tied to the page context.
 * The other two tabs act on existing cases: one marks cases as final (kesinleşme), and one changes
 * stage, records the service date of the payment order, or spreads an expense over the selected
 * cases.
 */
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using CY.Arayuz;
using CY.Belge;
using CY.Veri;
using Alan = CY.Veri.Alan;
using Gezgin = CY.Arayuz.Gezgin;
using Ui = CY.Arayuz.Ui;
using Tr = CY.Veri.Tr;

namespace HukukPusula;

public static class TopluIcraSayfasi
{
    /// <summary>
    /// Culture-independent formatting for ids, row numbers and counts, so the duplicate key and the
    /// displayed numbers do not depend on the user's locale.
    /// </summary>
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    // Toplu açılışın beklenen sütun sırası — Sablon ile aynı olmalı
    public static readonly (string Anahtar, string Baslik)[] Sutunlar =
    [
        ("muvekkil", "Alacaklı (müvekkil adı / no / VKN)"), ("borclu", "Borçlu adı ünvanı"),
        ("tckn_vkn", "Borçlu TCKN/VKN"), ("adres", "Borçlu adresi"),
        ("takip_turu", "Takip türü"), ("dayanak", "Dayanak"), ("dayanak_no", "Dayanak no"),
        ("vade", "Vade tarihi"), ("takip_tarihi", "Takip tarihi"),
        ("asil", "Asıl alacak"), ("islemis_faiz", "İşlemiş faiz"), ("faiz_turu", "Faiz türü"),
        ("icra_dairesi", "İcra dairesi"), ("portfoy", "Portföy kodu"),
    ];

    /// <summary>
    /// One parsed input row, as shown in the preview and consumed by Aktar. The row is importable
    /// only when Hatalar is empty. The typed fields hold the resolved or default values, and
    /// Degerler keeps the trimmed raw cell text.
    /// </summary>
    public sealed class OnizlemeSatiri
    {
        public int No { get; init; }
        /// <summary>
        /// Keyed by the Anahtar of each entry in Sutunlar. Coz fills every key, using an empty
        /// string for missing cells, so the indexers used elsewhere never miss.
        /// </summary>
        public Dictionary<string, string> Degerler { get; init; } = new(StringComparer.Ordinal);
        /// <summary>
        /// Human-readable validation messages. Aktar, the preview counts and the error report all
        /// pick rows by whether this list is empty.
        /// </summary>
        public List<string> Hatalar { get; init; } = [];
        /// <summary>
        /// Id of the creditor client matched by name, number or tax id. It is null when no client
        /// matched, which also adds an error.
        /// </summary>
        public long? MuvekkilId { get; init; }
        /// <summary>
        /// Debtor identity number with every non-digit removed, as validated and as stored.
        /// </summary>
        public string Tckn { get; init; } = string.Empty;
        /// <summary>
        /// These defaults match the fallbacks that Coz passes to Hkp.SecenekBul when a cell names
        /// no known option.
        /// </summary>
        public string TakipTuru { get; init; } = "ilamsiz_ornek7";
        public string Dayanak { get; init; } = "fatura";
        public string FaizTuru { get; init; } = "yasal";
        /// <summary>
        /// Set from the parsed date or today's date. On rows whose date failed to parse this holds
        /// null, but such rows always carry an error, so Aktar never reads them.
        /// </summary>
        public string TakipTarihi { get; init; } = null!;
        public string? Vade { get; init; }
        /// <summary>
        /// Zero when the cell did not parse. Such rows carry an error and are not imported.
        /// </summary>
        public decimal Asil { get; init; }
        public decimal Islemis { get; init; }
    }

    /// <summary>Ham hücreleri sütun adına eşler, doğrular. Müvekkilleri sorgular.</summary>
    public static List<OnizlemeSatiri> Coz(Uygulama app, IReadOnlyList<List<string>> kaynak)
    {
        // Works on a copy, so removing the header row does not change the caller's list.
        var satirlar = kaynak.ToList();
        // Başlık satırını atla: ilk satırda alacaklı / borçlu / müvekkil sözcükleri
        // geçiyorsa başlık sayılır, satır numaraları buna göre kaydırılır.
        var baslikSatiri = satirlar.Count > 0
            && Regex.IsMatch(Tr.TrKucuk(string.Join(" ", satirlar[0])),
                 "alacak|borçlu|borclu|müvekkil|muvekkil");
        // With a header row, data row i is spreadsheet row i + 2. Without one it is row i + 1. For
        // example, the first data row under a header is reported as row 2.
        if (baslikSatiri) satirlar.RemoveAt(0);
        var ilk = baslikSatiri ? 2 : 1;

        // Müvekkil ad / no / VKN → id
        var muvekkiller = new Dictionary<string, long>(StringComparer.Ordinal);
        // Builds the lookup from client to id, reading at most 10,000 clients. Each client is
        // indexed three times: by its lowercased trimmed name, by its lowercased client number,
        // and by its raw tax id. Empty keys are skipped. When two clients share a key, the one
        // listed later overwrites the earlier one.
        foreach (var m in app.Listele("muvekkil", new Kosul(), null, 10_000))
            foreach (var anahtar in new[] { Tr.TrKucuk(m.Metin("ad_soyad_unvan").Trim()), Tr.TrKucuk(m.Metin("muvekkil_no")), m.Metin("tckn_vkn") })
                if (anahtar.Length > 0) muvekkiller[anahtar] = m.Id;

        // Allowed values for the dayanak field of icra_takip. If the field or its options are
        // missing, the list is empty and every row falls back to "fatura".
        var dayanaklar = app.Varlik("icra_takip").Alan("dayanak")?.Secenekler ?? [];
        // Duplicate signatures already seen in this batch, so two identical rows in one file are
        // both checked against each other and not only against the database.
        var goruldu = new HashSet<string>(StringComparer.Ordinal);
        // Read once, so every row with an empty case-date cell gets the same date.
        var bugun = Tr.Bugun();
        var sonuc = new List<OnizlemeSatiri>(satirlar.Count);

        for (var i = 0; i < satirlar.Count; i++)
        {
            var c = satirlar[i];
            var v = new Dictionary<string, string>(StringComparer.Ordinal);
            // Missing trailing cells become empty strings, so every column key is always present
            // in Degerler, whatever the row length.
            for (var s = 0; s < Sutunlar.Length; s++)
                v[Sutunlar[s].Anahtar] = (s < c.Count ? c[s] : string.Empty).Trim();

            var hatalar = new List<string>();
            // The cell is lowercased with the same Tr.TrKucuk used to build the keys, so matching
            // ignores case. A tax id written with spaces or dashes matches only if it was stored
            // exactly that way.
            var muvekkilId = muvekkiller.TryGetValue(Tr.TrKucuk(v["muvekkil"]), out var mv) ? (long?)mv : null;
            if (muvekkilId is null) hatalar.Add($"Alacaklı müvekkil bulunamadı (\"{v["muvekkil"]}\")");
            if (v["borclu"].Length == 0) hatalar.Add("Borçlu adı boş");
            // For example, "123 456-7890" becomes "1234567890", which is 10 digits and is then
            // checked as a tax number (VKN).
            var tckn = Regex.Replace(v["tckn_vkn"], @"\D+", string.Empty);
            // Ten digits are checked as a VKN and eleven digits as a TCKN. Any other length,
            // including empty, is an error.
            if (!(tckn.Length == 10 ? Tr.VknGecerli(tckn) : tckn.Length == 11 && Tr.TcknGecerli(tckn, false)))
                hatalar.Add("Borçlu TCKN/VKN geçersiz");
            // An empty cell means today. Non-empty text that Alan.TarihCoz cannot parse gives null
            // and an error.
            var takipTarihi = v["takip_tarihi"].Length == 0 ? bugun : Alan.TarihCoz(v["takip_tarihi"]);
            if (takipTarihi is null) hatalar.Add("Takip tarihi geçersiz");
            // The due date is optional. It is an error only when text is present but unparseable,
            // or when Hkp.Kars(vade, takipTarihi) is positive.
            var vade = v["vade"].Length == 0 ? null : Alan.TarihCoz(v["vade"]);
            if (v["vade"].Length > 0 && vade is null) hatalar.Add("Vade tarihi geçersiz");
            else if (vade is not null && takipTarihi is not null && Hkp.Kars(vade, takipTarihi) > 0)
                hatalar.Add("Vade tarihi takip tarihinden sonra");
            // The check below fails both for null, meaning the cell did not parse, and for values
            // of zero or less.
            var asil = Tr.SayiCoz(v["asil"]);
            if (asil is not > 0) hatalar.Add("Asıl alacak 0'dan büyük olmalı");
            // An empty cell counts as 0. An unparseable cell becomes -1 so that one comparison
            // flags it, and the next line then clamps it back to 0. For example, "abc" gives null,
            // then -1, then an error, and Islemis is stored as 0.
            var islemis = (v["islemis_faiz"].Length == 0 ? 0m : Tr.SayiCoz(v["islemis_faiz"])) ?? -1m;
            if (islemis < 0) hatalar.Add("İşlemiş faiz geçersiz");
            islemis = islemis < 0 ? 0 : islemis;

            // Aynı alacaklı + aynı borçlu + aynı dayanak no → mükerrer
            var anahtarImza = $"{muvekkilId?.ToString(Inv)}|{tckn}|{Tr.TrKucuk(v["dayanak_no"])}";
            // The check runs only when client, identity number and reference number are all
            // present. If HashSet.Add returns false, the row repeats an earlier row of this batch
            // and the database count is skipped. Otherwise it asks whether the same three values
            // already exist in icra_takip. The in-batch key lowercases the reference number, while
            // the query passes it as typed.
            if (muvekkilId is not null && tckn.Length > 0 && v["dayanak_no"].Length > 0 &&
                (!goruldu.Add(anahtarImza) || app.Db.DegerTam(
                    "SELECT COUNT(*) FROM icra_takip WHERE muvekkil_id = ? AND borclu_tckn_vkn = ? AND dayanak_no = ?",
                    muvekkilId.Value, tckn, v["dayanak_no"]) > 0))
                hatalar.Add("Mükerrer: aynı alacaklı, borçlu ve dayanak no ile takip var");

            // Free-text type, basis and interest cells are resolved to option codes by
            // Hkp.SecenekBul. When nothing matches, it falls back to the given default code, so
            // these fields never add an error.
            sonuc.Add(new OnizlemeSatiri
            {
                No = i + ilk, Degerler = v, Hatalar = hatalar,
                MuvekkilId = muvekkilId, Tckn = tckn,
                TakipTuru = Hkp.SecenekBul(Hkp.TakipTurleri, v["takip_turu"], "ilamsiz_ornek7"),
                Dayanak = Hkp.SecenekBul(dayanaklar, v["dayanak"], "fatura"),
                FaizTuru = Hkp.SecenekBul(Hkp.FaizTurleri, v["faiz_turu"], "yasal"),
                TakipTarihi = takipTarihi!, Vade = vade, Asil = asil ?? 0, Islemis = islemis,
            });
        }
        return sonuc;
    }

    /// <summary>Geçerli satırları aktarır: asıl alacak faiz işleyecek kalem, işlemiş faiz
    /// ayrı kalem olarak her takibe eklenir.</summary>
    public static int Aktar(Uygulama app, IEnumerable<OnizlemeSatiri> satirlar)
    {
        // Rows with any error are left out silently. The caller reports how many were imported
        // from the returned count.
        var gecerli = satirlar.Where(s => s.Hatalar.Count == 0).ToList();
        var sayac = 0;
        // All inserts run inside one app.Db.Islem call, so a failure on any row leaves the
        // database without a partial batch, and the exception reaches the caller.
        app.Db.Islem(() =>
        {
            foreach (var s in gecerli)
            {
                // The principal line earns interest from the due date, or from the case date when
                // there is no due date. Its description is the raw basis cell, or "Asıl alacak"
                // when that is empty, followed by the reference number.
                var kalemler = new List<Kayit>
                {
                    new() { ["kalem_turu"] = "asil_alacak",
                        ["aciklama"] = $"{(s.Degerler["dayanak"].Length > 0 ? s.Degerler["dayanak"] : "Asıl alacak")} {s.Degerler["dayanak_no"]}".Trim(),
                        ["tutar"] = s.Asil, ["faiz_isleyecek_mi"] = 1,
                        ["faiz_baslangic"] = s.Vade ?? s.TakipTarihi },
                };
                // Interest earned before the case is added as a separate line that does not earn
                // interest itself, and only when it is above zero.
                if (s.Islemis > 0)
                    kalemler.Add(new Kayit { ["kalem_turu"] = "islemis_faiz", ["aciklama"] = "Takip öncesi işlemiş faiz",
                        ["tutar"] = s.Islemis, ["faiz_isleyecek_mi"] = 0 });

                // Optional text cells go through Hkp.DoluVeyaNull, and each new case starts at
                // stage "acildi". The line items are passed along so that they are saved with the
                // case.
                app.Kaydet("icra_takip", new Kayit
                {
                    ["muvekkil_id"] = s.MuvekkilId,
                    ["borclu_ozet"] = s.Degerler["borclu"],
                    ["borclu_tckn_vkn"] = s.Tckn,
                    ["borclu_adres"] = Hkp.DoluVeyaNull(s.Degerler["adres"]),
                    ["takip_turu"] = s.TakipTuru,
                    ["dayanak"] = s.Dayanak,
                    ["dayanak_no"] = Hkp.DoluVeyaNull(s.Degerler["dayanak_no"]),
                    ["vade_tarihi"] = s.Vade,
                    ["takip_tarihi"] = s.TakipTarihi,
                    ["faiz_turu"] = s.FaizTuru,
                    ["icra_dairesi"] = Hkp.DoluVeyaNull(s.Degerler["icra_dairesi"]),
                    ["portfoy_kodu"] = Hkp.DoluVeyaNull(s.Degerler["portfoy"]),
                    ["asama"] = "acildi",
                }, null, kalemler, KaydetSecenek.SessizSecenek);
                // Counted only after the save returns, so the count matches the cases created
                // inside the transaction.
                sayac++;
            }
        });
        // A single summary log entry is written for the whole batch, and only when something was
        // imported.
        if (sayac > 0) app.KayitEkle("ice", "icra_takip", null, $"{sayac} icra takibi toplu olarak açıldı");
        return sayac;
    }

    /// <summary>Excel ya da CSV dosyasını satır ve hücre listesine okur.</summary>
    public static List<List<string>> DosyaOku(string dosya)
    {
        // Only .xlsx and .xlsm go to the spreadsheet reader. Every other extension, including
        // .txt, is treated as delimited text.
        var uzanti = Path.GetExtension(dosya).ToLowerInvariant();
        if (uzanti is ".xlsx" or ".xlsm")
        {
            // The reader returns the header separately, so it is put back as the first row. Coz
            // can then detect and skip it the same way it does for CSV input.
            var (baslik, satirlar) = ExcelHizmeti.DosyaOku(dosya);
            List<List<string>> cikti = [[.. baslik]];
            cikti.AddRange(satirlar.Select(s => s.Select(h => h ?? string.Empty).ToList()));
            // Drops rows whose cells are all blank, which keeps trailing formatted but empty
            // spreadsheet rows out of the preview as error rows.
            return [.. cikti.Where(s => s.Any(h => h.Trim().Length > 0))];
        }
        // Text input goes through MetinCoz for encoding detection and is then split by Hkp.CsvCoz.
        var metin = MetinCoz(File.ReadAllBytes(dosya));
        return Hkp.CsvCoz(metin);
    }

    public static string MetinCoz(byte[] baytlar)
    {
        // The decoder is strict: invalid bytes throw instead of becoming replacement characters.
        // Files that are not valid UTF-8 are therefore decoded again with code page 1254, after
        // registering the code-pages provider that .NET needs for that encoding.
        try { return new UTF8Encoding(false, true).GetString(baytlar); }
        catch (DecoderFallbackException) { Encoding.RegisterProvider(CodePagesEncodingProvider.Instance); return Encoding.GetEncoding(1254).GetString(baytlar); }
    }

    // ------------------------------------------------------------------
    // Arayüz
    // ------------------------------------------------------------------

    private sealed class Durum
    {
        /// <summary>
        /// Raw rows waiting for preview, or null when there is no preview. The preview is
        /// recomputed from these rows on every refresh.
        /// </summary>
        public List<List<string>>? Satirlar;
        /// <summary>
        /// Pasted text, kept so the text box shows it again after a refresh. It is cleared after a
        /// file load or a successful import.
        /// </summary>
        public string Metin = string.Empty;
    }
    /// <summary>
    /// Ties the state to the page-context object without keeping it alive. The state lasts as long
    /// as refreshes reuse the same SayfaBaglami.
    /// </summary>
    private static readonly ConditionalWeakTable<SayfaBaglami, Durum> Durumlar = new();

    public static object Ciz(Uygulama app, SayfaBaglami b)
    {
        Hkp.KatalogHazirla(app);
        // Any missing or unknown tab parameter falls back to the import tab.
        var sekme = b.Al("sekme") is "islem" or "kesinlesme" ? b.Al("sekme") : "ice";
        // The write permission on icra_takip decides whether selection boxes, action buttons and
        // import actions appear.
        var yazabilir = app.Kimlik.Izin("icra_takip", "yaz");
        var durum = Durumlar.GetValue(b, _ => new Durum());
        var panel = Ui.Dikey(16);
        var sekmeSecici = Ui.Yatay(8);
        // Switching tabs clears all parameters, so filters from one tab do not carry into another.
        // Clicking the tab that is already active does nothing.
        foreach (var (anahtar, etiket) in new[] { ("ice", "Toplu takip girişi (Excel / CSV)"), ("islem", "Toplu aşama · tebliğ · masraf"), ("kesinlesme", "Kesinleşme kontrolü") })
            sekmeSecici.Children.Add(Ui.Buton(etiket, anahtar == sekme ? "ana" : "ikincil", null, () =>
                { if (sekme == anahtar) return; b.Parametreler.Clear(); b.Parametreler["sekme"] = anahtar; b.Yenile(); }));
        panel.Children.Add(sekmeSecici);

        var govde = new SayfaIcerigi(panel);
        // Each tab adds its own content and its own header action.
        switch (sekme)
        {
            case "kesinlesme": panel.Children.Add(Kesinlesme(app, b, yazabilir)); break;
            case "islem":
                foreach (var o in Islemler(app, b, yazabilir)) panel.Children.Add(o);
                govde.Aksiyonlar.Add(Ui.Buton("Portföy raporu", "hayalet", "grafik", () => Gezgin.Rapor("icra-portfoyu")));
                break;
            default:
                foreach (var o in IceAktarma(app, b, durum, yazabilir)) panel.Children.Add(o);
                govde.Aksiyonlar.Add(Ui.Buton("İcra takipleri", "hayalet", "cekic", () => Gezgin.Liste("icra_takip")));
                break;
        }
        return govde;
    }

    // ---------------- Toplu içe aktarma ----------------

    private static List<UIElement> IceAktarma(Uygulama app, SayfaBaglami b, Durum durum, bool yazabilir)
    {
        var cikti = new List<UIElement>
        {
            Ui.Uyari("Şablonu Excel'de doldurup kaydedin (Excel .xlsx ya da \"CSV (noktalı virgülle ayrılmış)\") ve dosyayı seçin ya da satırları aşağıya yapıştırın. Sütun sırası: " +
                     string.Join(" · ", Sutunlar.Select(s => s.Baslik)) +
                     ". Takip türü, dayanak ve faiz türü adla yazılabilir (ör. \"Kambiyo\", \"Bono\", \"Ticari avans\"). Her satır doğrulanır; " +
                     "hatalı satırlar aktarılmaz ve hata raporu olarak indirilebilir.", "bilgi"),
        };
        // A preview exists only after a file or pasted text has been parsed. Validation runs again
        // on every render, so duplicate and client checks reflect the current database.
        if (durum.Satirlar is { } satirlar)
        {
            var onizleme = Coz(app, satirlar);
            var gecerli = onizleme.Count(r => r.Hatalar.Count == 0);
            var hatali = onizleme.Count - gecerli;
            // Each array follows the order of the columns defined below. The last cell is null for
            // valid rows, which leaves the error column empty.
            var tabloSatirlari = onizleme.Select(r => new object?[]
            {
                r.No.ToString(Inv),
                r.Hatalar.Count > 0 ? Ui.Rozet("Hatalı", "kirmizi") : Ui.Rozet("Geçerli", "yesil"),
                r.Degerler["muvekkil"],
                HkpArayuz.IkiSatir(r.Degerler["borclu"], r.Tckn),
                HkpArayuz.IkiSatir(Hkp.EtiketVeyaBos(Hkp.TakipTurleri, r.TakipTuru),
                    $"{Hkp.EtiketVeyaBos(app.Varlik("icra_takip").Alan("dayanak")?.Secenekler ?? [], r.Dayanak)} {r.Degerler["dayanak_no"]}".Trim()),
                Tr.TarihBicim(r.TakipTarihi),
                HkpArayuz.IkiSatir(Tr.ParaBicim(r.Asil), r.Islemis > 0 ? "+ " + Tr.ParaBicim(r.Islemis) + " faiz" : null),
                r.Hatalar.Count > 0 ? HataYazisi(string.Join("; ", r.Hatalar)) : null,
            }).ToList();
            var tablo = Ui.Tablo(
            [
                new TabloSutunu("Satır", false, "Auto", 0, false),
                new TabloSutunu("Durum", false, "Auto", 0, false),
                new TabloSutunu("Alacaklı", false, "1.4*", 0, false),
                new TabloSutunu("Borçlu", false, "1.4*", 0, false),
                new TabloSutunu("Tür / dayanak", false, "1.4*", 0, false),
                new TabloSutunu("Takip tarihi", false, "Auto", 0, false),
                new TabloSutunu("Alacak", true, "Auto", 0, false),
                new TabloSutunu("Hata", false, "2*", 0, true),
            ], tabloSatirlari, null, null, "Okunabilen satır yok.", true, null, false);
            var dugmeler = new List<UIElement>();
            // The button appears only when at least one row is valid and the user may write.
            if (gecerli > 0 && yazabilir)
                dugmeler.Add(Ui.Buton($"Geçerli {gecerli} satırı aktar", "basari", "onay", () =>
                {
                    // Validation runs again at click time, so rows that have become duplicates or
                    // lost their client since the preview are not imported.
                    var yeniden = Coz(app, durum.Satirlar!);
                    // Refreshes the page so the preview shows the new errors that blocked the
                    // import.
                    if (yeniden.All(r => r.Hatalar.Count > 0)) { app.Bildir("uyari", "Aktarılacak geçerli satır yok."); b.Yenile(); return; }
                    var aktarilan = 0;
                    // When Aktar throws, HkpArayuz.Dene returns false and the handler stops here.
                    // The preview state is kept, so the user can retry.
                    if (!HkpArayuz.Dene(app, () => aktarilan = Aktar(app, yeniden))) return;
                    // Clearing both fields after a successful import keeps the same rows from
                    // being imported twice.
                    durum.Satirlar = null; durum.Metin = string.Empty;
                    app.Bildir("basari", $"{aktarilan} icra takibi, büro dosyaları ve borçlu tarafları oluşturuldu. UYAP'ta takip açıldıkça esas numaralarını girin.");
                    KayitIslemleri.Duyur("icra_takip"); Gezgin.Liste("icra_takip"); b.Yenile();
                }));
            // The report repeats the original columns in their input order and adds an error
            // column. The downloaded file can therefore be corrected and loaded again.
            if (hatali > 0)
                dugmeler.Add(Ui.Buton($"Hata raporunu indir ({hatali})", "hayalet", "indir", () =>
                {
                    var basliklar = Sutunlar.Select(s => s.Baslik).Append("Hata").ToList();
                    var hataSatirlari = Coz(app, durum.Satirlar!).Where(r => r.Hatalar.Count > 0)
                        .Select(r => (IReadOnlyList<object?>)Sutunlar.Select(s => (object?)r.Degerler[s.Anahtar]).Append(string.Join("; ", r.Hatalar)).ToList()).ToList();
                    DisaAktar.Tablo(app, $"toplu-takip-hatalar-{Tr.Bugun()}", "Hatalar", basliklar, hataSatirlari);
                }));
            // Only the preview is cleared. Pasted text stays in the box.
            dugmeler.Add(Ui.Buton("Önizlemeyi temizle", "hayalet", "kapat", () => { durum.Satirlar = null; b.Yenile(); }));
            cikti.Add(Ui.Kart(Ui.Dikey(12, tablo, HkpArayuz.Dugmeler([.. dugmeler])),
                $"Önizleme: {gecerli} geçerli, {hatali} hatalı satır"));
        }

        // The placeholder shows the column order of Sutunlar, separated by semicolons.
        var metin = Ui.UzunMetin("CSV içeriği", durum.Metin,
            "Alacaklı;Borçlu;TCKN/VKN;Adres;Takip türü;Dayanak;Dayanak no;Vade;Takip tarihi;Asıl alacak;İşlemiş faiz;Faiz türü;İcra dairesi;Portföy");
        metin.Kutu.MinHeight = 120;
        // The permission is checked inside the handler because this button is shown to every user.
        // The text is saved before parsing, so it survives the refresh.
        var oku = Ui.Buton("Önizle ve doğrula", "ana", "onay", () =>
        { if (!yazabilir) { app.Bildir("hata", "Bu işlem için yetkiniz yok. Yöneticinizle görüşün."); return; } durum.Metin = metin.Deger; durum.Satirlar = Hkp.CsvCoz(metin.Deger); b.Yenile(); });
        var dosyaSec = Ui.Buton("Dosya seç (.xlsx / .csv)", "ikincil", "yukle", () =>
        {
            if (!yazabilir) { app.Bildir("hata", "Bu işlem için yetkiniz yok. Yöneticinizle görüşün."); return; }
            // The filter allows .xlsx, .xlsm, .csv and .txt. Cancelling the dialog returns null
            // and does nothing.
            var dosya = Ileti.DosyaSec("Excel ya da CSV dosyası (*.xlsx;*.csv;*.txt)|*.xlsx;*.xlsm;*.csv;*.txt");
            if (dosya is null) return;
            // Only input/output, access and Hata errors are turned into a message. Any other
            // exception still propagates.
            try { durum.Satirlar = DosyaOku(dosya); durum.Metin = string.Empty; b.Yenile(); }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or Hata) { app.Bildir("hata", "Dosya okunamadı: " + ex.Message); }
        });
        // The template header comes from Sutunlar and is followed by two example rows whose
        // case-date cell is today's date.
        var sablon = Ui.Buton("Şablonu indir", "hayalet", "indir", () =>
        {
            var bugunTr = Tr.TarihBicim(Tr.Bugun());
            IReadOnlyList<object?>[] ornek = [
                ["Ege Finans Faktoring A.Ş.", "Örnek Borçlu Ltd. Şti.", "1234567890", "Atatürk Cad. No:1 Çankaya/Ankara", "İlamsız", "Fatura", "FTR-2026-001", "15.09.2026", bugunTr, "125.000,00", "3.450,00", "Ticari avans faizi", "Ankara 3. İcra Dairesi", "EGE-2026-Q4"],
                ["Ege Finans Faktoring A.Ş.", "Ali Veli", "10000000146", "Kızılay Mah. 5. Sok. No:3 Ankara", "Kambiyo", "Bono", "BN-778", "01.10.2026", bugunTr, "48.500,00", "0", "Yasal faiz", "Ankara 3. İcra Dairesi", "EGE-2026-Q4"],
            ];
            IReadOnlyList<IReadOnlyList<object?>> satirlar = ornek;
            DisaAktar.Tablo(app, "toplu-takip-sablonu", "Toplu takip", Sutunlar.Select(s => s.Baslik).ToList(), satirlar);
        });
        cikti.Add(Ui.Kart(Ui.Dikey(12, metin, HkpArayuz.Dugmeler(oku, dosyaSec, sablon)), "Takip listesi"));
        return cikti;
    }

    // ---------------- Kesinleşme ----------------

    private static UIElement Kesinlesme(Uygulama app, SayfaBaglami b, bool yazabilir)
    {
        // The candidate list is computed by Hkp.KesinlesmeAdaylari. Kesinlestir fetches it again
        // on submit.
        var adaylar = Hkp.KesinlesmeAdaylari(app);
        var secimler = new List<CheckBox>();
        var satirlar = adaylar.Select(a =>
        {
            var t = a.Takip;
            CheckBox? sec = null;
            if (yazabilir)
            {
                // Boxes start checked, so by default the apply button marks every listed case. The
                // case id is stored in Tag for reading back on submit.
                sec = new CheckBox { IsChecked = true, VerticalAlignment = VerticalAlignment.Center, ToolTip = "Seç", Tag = t.Id };
                secimler.Add(sec);
            }
            return new object?[]
            {
                sec,
                HkpArayuz.IkiSatir(t.Metin("takip_no"), Hkp.EtiketVeyaBos(Hkp.TakipTurleri, t.Metin("takip_turu"))),
                HkpArayuz.IkiSatir(t.Metin("borclu_ozet"), app.GorunumAdi("muvekkil", t.Tam("muvekkil_id"))),
                Tr.TarihBicim(t["odeme_emri_teblig_tarihi"]), Tr.TarihBicim(a.SonGun),
                HkpArayuz.Kalin(Tr.TarihBicim(a.Kesinlesme)), Tr.ParaBicim(t.Ondalik("kalan_alacak")),
            };
        }).ToList();
        // The row-click handler indexes adaylar by the table row index. This works because the
        // rows were built from adaylar in the same order.
        var tablo = Ui.Tablo(
        [
            new TabloSutunu(string.Empty, false, "46", 0, false),
            new TabloSutunu("Takip", false, "1.3*", 0, false),
            new TabloSutunu("Borçlu / alacaklı", false, "2*", 0, false),
            new TabloSutunu("Ödeme emri tebliği", false, "Auto", 0, false),
            new TabloSutunu("İtiraz son günü", false, "Auto", 0, false),
            new TabloSutunu("Kesinleşme", false, "Auto", 0, false),
            new TabloSutunu("Kalan alacak", true, "Auto", 0, false),
        ], satirlar, null, i => Gezgin.Ac("icra_takip", adaylar[i].Takip.Id), "Kesinleşme kontrolü bekleyen takip yok.", true, null, false);

        // Yalnız aday varsa göster.
        UIElement? uygula = yazabilir && adaylar.Count > 0 ? Ui.Buton("Seçilenleri kesinleşti işaretle", "basari", "onay", () =>
        {
            // Reads the checked boxes at click time, by the ids stored in their Tag.
            Kesinlestir(app, secimler.Where(c => c.IsChecked == true).Select(c => (long)c.Tag!).ToList());
            b.Yenile();
        }) : null;
        return Ui.Kart(Ui.Dikey(10, tablo, HkpArayuz.Not(
                "Listede: ödeme emri tebliğ edilmiş, itiraz tarihi girilmemiş ve itiraz süresi (İİK 62: 7 gün, İİK 168: 5 gün) geçmiş takipler. İşaretlemeden önce UYAP'ta itiraz olmadığını kontrol edin.")),
            $"Kesinleşmiş görünen takipler ({adaylar.Count})", uygula);
    }

    /// <summary>Seçilen takipleri kesinleşti aşamasına alır, kesinleşme tarihini yazar ve
    /// bekleyen ödeme emri itiraz sürelerini tamamlandı olarak kapatır.</summary>
    public static int Kesinlestir(Uygulama app, IReadOnlyCollection<long> secili)
    {
        // Returns before fetching candidates when nothing is selected, so no database work is
        // done.
        if (secili.Count == 0) { app.Bildir("uyari", "En az bir takip seçin."); return 0; }
        // Candidates are fetched again, keyed by case id. A selected case that is no longer
        // eligible is skipped without any message.
        var adaylar = Hkp.KesinlesmeAdaylari(app).ToDictionary(a => a.Takip.Id);
        var sayac = 0;
        var hatalar = new List<string>();
        foreach (var id in secili)
        {
            // Ids missing from the fresh candidate list are neither counted nor reported as
            // errors.
            if (!adaylar.TryGetValue(id, out var aday)) continue;
            try
            {
                // The finality date comes from the candidate record. Each case is saved on its
                // own, outside any transaction, so one failure does not undo the others. Hata
                // errors are collected per case.
                app.Kaydet("icra_takip", new Kayit { ["kesinlesme_tarihi"] = aday.Kesinlesme, ["asama"] = "kesinlesti" }, id, null, KaydetSecenek.SessizSecenek);
                // Closes only the pending deadlines that started from service of the payment
                // order. The existing description is kept with a note appended, and Trim removes
                // the leading space when the old description is empty.
                foreach (var s in app.Listele("sure_takip", new Kosul { ["icra_takip_id"] = id, ["baslangic_olayi"] = "odeme_emri_teblig", ["durum"] = "bekliyor" }))
                    app.Kaydet("sure_takip", new Kayit { ["durum"] = "tamamlandi", ["aciklama"] = $"{s.Metin("aciklama")} — süre itirazsız geçti, takip kesinleşti".Trim() }, s.Id, null, KaydetSecenek.SessizSecenek);
                sayac++;
            }
            catch (Hata ex) { hatalar.Add($"{app.GorunumAdi("icra_takip", id)}: {Hkp.HataMetni(ex)}"); }
        }
        // The success message is shown even when the count is zero, for example when every
        // selected case dropped out of the candidate list.
        app.Bildir("basari", $"{sayac} takip kesinleşti olarak işaretlendi. Haciz talebi için görev açmayı unutmayın.");
        // At most ten error messages are shown. The rest are dropped.
        foreach (var h in hatalar.Take(10)) app.Bildir("hata", h);
        if (sayac > 0) KayitIslemleri.Duyur("icra_takip");
        return sayac;
    }

    // ---------------- Toplu işlemler ----------------

    private static List<UIElement> Islemler(Uygulama app, SayfaBaglami b, bool yazabilir)
    {
        // A client value of 0 means no client filter. The portfolio and stage filters apply only
        // when they are non-empty.
        var muvekkil = b.AlTam("muvekkil");
        var portfoy = Hkp.Metin(b.Al("portfoy"));
        var asama = Hkp.Metin(b.Al("asama"));
        // Closed cases are always excluded, and the other conditions are added to the same query.
        var kosul = new Kosul { ["asama !="] = "kapandi" };
        if (muvekkil != 0) kosul["muvekkil_id"] = muvekkil;
        if (portfoy.Length > 0) kosul["portfoy_kodu"] = portfoy;
        // A stage value is used only when it is a known stage key. Anything else is ignored
        // instead of failing the query.
        if (asama.Length > 0 && Hkp.IcraAsamalari.ContainsKey(asama)) kosul["asama"] = asama;
        // At most 500 cases, newest case date first. Totals and bulk actions cover only these
        // loaded rows.
        var takipler = app.Listele("icra_takip", kosul, "takip_tarihi DESC", 500);

        var muvekkilAd = new OrderedDictionary<long, string>();
        // The client choices come from clients that actually appear in icra_takip, each shown by
        // its display name.
        foreach (var r in app.Db.Satirlar("SELECT DISTINCT muvekkil_id FROM icra_takip"))
            muvekkilAd[r.Tam("muvekkil_id")] = app.GorunumAdi("muvekkil", r.Tam("muvekkil_id"));
        var portfoyler = app.Db.Kolon("SELECT DISTINCT portfoy_kodu FROM icra_takip WHERE portfoy_kodu IS NOT NULL AND portfoy_kodu <> '' ORDER BY portfoy_kodu")
            .Select(Cevir.Metin).ToList();
        // Each selector is preselected with the active filter, or shows its "all" option when no
        // filter is set.
        var muvekkilSec = Ui.Secim(null, HkpArayuz.Ogeler(muvekkilAd), muvekkil != 0 ? muvekkil.ToString(Inv) : null, "Tüm alacaklılar");
        muvekkilSec.Width = 260;
        var portfoySec = Ui.Secim(null, portfoyler.Select(p => new SecimOgesi(p, p)), portfoy.Length > 0 ? portfoy : null, "Tüm portföyler");
        portfoySec.Width = 180;
        var asamaSec = Ui.Secim(null, HkpArayuz.Ogeler(Hkp.IcraAsamalari), asama.Length > 0 ? asama : null, "Tüm aşamalar");
        asamaSec.Width = 190;
        // Rebuilds the parameters from scratch, keeping the tab. A selector left on its "all"
        // option adds no parameter, and the refresh then reloads with the new filter.
        var suz = Ui.Buton("Süz", "ikincil", "filtre", () =>
        {
            b.Parametreler.Clear(); b.Parametreler["sekme"] = "islem";
            if (Cevir.Tam(muvekkilSec.SeciliDeger) is var m && m > 0) b.Parametreler["muvekkil"] = m.ToString(Inv);
            if (!string.IsNullOrEmpty(portfoySec.SeciliDeger)) b.Parametreler["portfoy"] = portfoySec.SeciliDeger!;
            if (!string.IsNullOrEmpty(asamaSec.SeciliDeger)) b.Parametreler["asama"] = asamaSec.SeciliDeger!;
            b.Yenile();
        });
        List<UIElement> cikti = [Ui.Kart(HkpArayuz.Cubuk(muvekkilSec, portfoySec, asamaSec, suz))];

        var secimler = new List<CheckBox>();
        // The total of remaining amounts over the loaded cases, shown in the summary row.
        var toplamKalan = takipler.Sum(t => t.Ondalik("kalan_alacak"));
        var satirlar = takipler.Select(t =>
        {
            CheckBox? sec = null;
            if (yazabilir)
            {
                sec = new CheckBox { VerticalAlignment = VerticalAlignment.Center, ToolTip = "Seç", Tag = t.Id };
                secimler.Add(sec);
            }
            return new object?[]
            {
                sec, HkpArayuz.IkiSatir(t.Metin("takip_no"), t.Metin("esas_no")),
                HkpArayuz.IkiSatir(t.Metin("borclu_ozet"),
                    app.GorunumAdi("muvekkil", t.Tam("muvekkil_id")) + (!t.Bos("portfoy_kodu") ? " · " + t.Metin("portfoy_kodu") : string.Empty)),
                HkpArayuz.SecimRozeti(app, "icra_takip", "asama", t["asama"]),
                Tr.TarihBicim(t["odeme_emri_teblig_tarihi"]),
                Tr.ParaBicim(t.Ondalik("takip_tutari")), Tr.ParaBicim(t.Ondalik("kalan_alacak")),
            };
        }).ToList();
        // The summary row is shown only when there are rows, with the case count under the case
        // column and the total under the remaining-amount column.
        object?[]? ozet = satirlar.Count > 0
            ? [null, takipler.Count.ToString() + " takip", null, null, null, null, Tr.ParaBicim(toplamKalan)]
            : null;
        // Row clicks open the case at the same index in takipler, which matches the order of
        // satirlar.
        var tablo = Ui.Tablo(
        [
            new TabloSutunu(string.Empty, false, "46", 0, false),
            new TabloSutunu("Takip", false, "1.2*", 0, false),
            new TabloSutunu("Borçlu / alacaklı", false, "2.2*", 0, false),
            new TabloSutunu("Aşama", false, "Auto", 0, false),
            new TabloSutunu("Ödeme emri tebliği", false, "Auto", 0, false),
            new TabloSutunu("Takip tutarı", true, "Auto", 0, false),
            new TabloSutunu("Kalan", true, "Auto", 0, false),
        ], satirlar, ozet, i => Gezgin.Ac("icra_takip", takipler[i].Id), "Süzgece uyan takip yok.", true, null, false);

        // With nothing selected, every case that is not closed is refreshed, not just the filtered
        // rows on screen. Each case is recalculated on its own by Hkp.IcraYenile.
        UIElement? faizYenile = yazabilir ? Ui.Buton("Tutarları bugüne göre yenile", "hayalet", "yenile", () =>
        {
            var hedef = Secilenler().ToList();
            if (hedef.Count == 0) hedef = app.Db.KolonTam("SELECT id FROM icra_takip WHERE asama <> 'kapandi'");
            foreach (var id in hedef) Hkp.IcraYenile(app, id);
            app.Bildir("basari", $"{hedef.Count} takibin faiz ve kalan alacağı bugüne göre yenilendi.");
            KayitIslemleri.Duyur("icra_takip"); b.Yenile();
        }, "Seçili yoksa tüm açık takipler") : null;
        cikti.Add(Ui.Kart(tablo, "Takipler", faizYenile));
        // Read-only users see only the filter bar and the list. The bulk-action forms below are
        // not created.
        if (!yazabilir) return cikti;

        // The stage selector starts empty. AsamaUygula rejects the empty value with an error
        // message.
        var yeniAsama = Ui.Secim("Yeni aşama", HkpArayuz.Ogeler(Hkp.IcraAsamalari), null, "Seçiniz…");
        var asamaUygula = Ui.Buton("Seçilenlere uygula", "ikincil", "onay", () =>
        { AsamaUygula(app, Secilenler(), yeniAsama.SeciliDeger ?? string.Empty); b.Yenile(); });

        var tebligTarihi = Ui.Tarih("Tebliğ tarihi");
        // The date is formatted by Hkp.TarihMetni. An empty date picker passes null, which
        // TebligIsle rejects.
        var tebligUygula = Ui.Buton("İşle ve itiraz sürelerini aç", "ikincil", "saat", () =>
        { TebligIsle(app, Secilenler(), tebligTarihi.Deger is { } tg ? Hkp.TarihMetni(tg) : null); b.Yenile(); });

        // The expense type defaults to "tebligat". If nothing is selected at submit time, the
        // handler passes "icra_masrafi".
        var masrafTur = Ui.Secim("Masraf türü", HkpArayuz.Ogeler(Hkp.MasrafTurleri), "tebligat");
        var masrafTutar = Ui.Para("Toplam tutar");
        var masrafTarih = Ui.Tarih("Tarih", Saat.Bugun);
        var dagitim = Ui.Secim("Dağıtım", [new SecimOgesi("esit", "Eşit"), new SecimOgesi("oransal", "Takip tutarıyla orantılı")], "esit");
        var masrafAciklama = Ui.Metin("Açıklama");
        var tumForm = Ui.Form(
            (masrafTur, AlanGenisligi.Yari), (masrafTutar, AlanGenisligi.Yari),
            (dagitim, AlanGenisligi.Yari), (masrafTarih, AlanGenisligi.Yari),
            (masrafAciklama, AlanGenisligi.Tam));
        // An empty amount becomes 0, which MasrafDagit rejects. An empty date becomes today, and
        // an empty distribution becomes "esit".
        var masrafUygula = Ui.Buton("Seçilenlere dağıt", "ikincil", "fis", () =>
        { MasrafDagit(app, Secilenler(), masrafTur.SeciliDeger ?? "icra_masrafi", masrafTutar.Deger ?? 0, masrafTarih.Deger is { } mt ? Hkp.TarihMetni(mt) : Tr.Bugun(), dagitim.SeciliDeger ?? "esit", masrafAciklama.Deger); b.Yenile(); });

        // Keeps the buttons at their natural width inside the stretched grid cells.
        foreach (var dugme in new[] { asamaUygula, tebligUygula, masrafUygula }) dugme.HorizontalAlignment = HorizontalAlignment.Left;
        cikti.Add(Ui.Kart(Ui.Izgara([
            Bolum("Aşama güncelle", Ui.Dikey(10, yeniAsama, asamaUygula)),
            Bolum("Ödeme emri tebliğ tarihi", Ui.Dikey(10, tebligTarihi, tebligUygula)),
            Bolum("Toplu masraf dağıt", Ui.Dikey(10, tumForm, masrafUygula)),
        ], 3, 14, 260), "Seçilen takiplere toplu işlem"));
        return cikti;

        // A local function, so each handler reads the checkboxes when it is clicked, not when the
        // page is drawn.
        IReadOnlyList<long> Secilenler() => secimler.Where(c => c.IsChecked == true).Select(c => (long)c.Tag!).ToList();
    }

    /// <summary>
    /// Wraps a titled block in a padded border.
    /// </summary>
    private static Border Bolum(string baslik, UIElement icerik)
    {
        var cerceve = new Border { Child = Ui.Dikey(10, Ui.UstBaslik(baslik), icerik), Padding = new Thickness(14, 12, 14, 14) };
        // A resource reference, not a fixed style, so the style follows any later change of the
        // FlatCard resource.
        cerceve.SetResourceReference(FrameworkElement.StyleProperty, "FlatCard");
        return cerceve;
    }

    /// <summary>Seçilen takiplerin aşamasını topluca değiştirir.</summary>
    public static int AsamaUygula(Uygulama app, IReadOnlyCollection<long> secili, string yeni)
    {
        // The id count is checked before the stage, so an empty selection reports that first.
        if (secili.Count == 0) { app.Bildir("uyari", "En az bir takip seçin."); return 0; }
        // Accepts only known stage keys. The label shown in the message comes from the same
        // dictionary.
        if (!Hkp.IcraAsamalari.ContainsKey(yeni)) { app.Bildir("hata", "Geçerli bir aşama seçin."); return 0; }
        var tamam = 0; var hatalar = new List<string>();
        foreach (var id in secili)
        {
            // Each case is saved on its own. A Hata on one case is recorded and the loop moves on,
            // so the others are still updated.
            try { app.Kaydet("icra_takip", new Kayit { ["asama"] = yeni }, id, null, KaydetSecenek.SessizSecenek); tamam++; }
            catch (Hata ex) { hatalar.Add($"{app.GorunumAdi("icra_takip", id)}: {Hkp.HataMetni(ex)}"); }
        }
        // The message shows the stage label and the number of cases that succeeded. Up to ten
        // failures follow it.
        app.Bildir("basari", $"{tamam} takibin aşaması \"{Hkp.IcraAsamalari[yeni]}\" yapıldı.");
        foreach (var h in hatalar.Take(10)) app.Bildir("hata", h);
        if (tamam > 0) KayitIslemleri.Duyur("icra_takip");
        return tamam;
    }

    public static int TebligIsle(Uygulama app, IReadOnlyCollection<long> secili, string? tarih)
    {
        if (secili.Count == 0) { app.Bildir("uyari", "En az bir takip seçin."); return 0; }
        // A null date is treated as an empty string, so both produce the "enter the date" message.
        var gun = Alan.TarihCoz(tarih ?? string.Empty);
        if (gun is null) { app.Bildir("hata", "Tebliğ tarihini girin."); return 0; }
        var tamam = 0; var hatalar = new List<string>();
        foreach (var id in secili)
        {
            // Only the service date field is written. Any deadline handling depends on what
            // app.Kaydet does with that field.
            try { app.Kaydet("icra_takip", new Kayit { ["odeme_emri_teblig_tarihi"] = gun }, id, null, KaydetSecenek.SessizSecenek); tamam++; }
            catch (Hata ex) { hatalar.Add($"{app.GorunumAdi("icra_takip", id)}: {Hkp.HataMetni(ex)}"); }
        }
        app.Bildir("basari", $"{tamam} takibe ödeme emri tebliğ tarihi ({Tr.TarihBicim(gun)}) işlendi; itiraz süreleri takibe alındı.");
        foreach (var h in hatalar.Take(10)) app.Bildir("hata", h);
        // Both the case list and the deadline list are announced as changed, because saving the
        // service date may affect deadlines.
        if (tamam > 0) { KayitIslemleri.Duyur("icra_takip"); KayitIslemleri.Duyur("sure_takip"); }
        return tamam;
    }

    public static int MasrafDagit(Uygulama app, IReadOnlyCollection<long> secili, string tur, decimal toplam, string tarih, string dagitim, string? aciklama)
    {
        if (secili.Count == 0) { app.Bildir("uyari", "En az bir takip seçin."); return 0; }
        if (toplam <= 0 || !Hkp.MasrafTurleri.ContainsKey(tur)) { app.Bildir("hata", "Masraf türü ve 0'dan büyük toplam tutar girin."); return 0; }
        // Ids whose case cannot be found are dropped, so the shares are spread only over cases
        // that exist.
        var takipler = secili.Select(id => app.Bul("icra_takip", id)).Where(t => t is not null).Select(t => t!).ToList();
        // Proportional mode weights each case by its case amount, with a floor of 0.01. A case
        // with zero or negative amount still gets a small share, and the total weight stays above
        // zero. Equal mode gives every case weight 1.
        var agirlik = dagitim == "oransal" ? takipler.Select(t => Math.Max(0.01m, t.Ondalik("takip_tutari"))).ToList() : takipler.Select(_ => 1m).ToList();
        var toplamAgirlik = agirlik.Sum();
        var dagitilan = 0m; var tamam = 0;
        // All expense records are written in one transaction. If Dene catches a failure, nothing
        // is saved and the method returns 0 without a success message.
        if (!HkpArayuz.Dene(app, () => app.Db.Islem(() =>
            {
                for (var i = 0; i < takipler.Count; i++)
                {
                    var t = takipler[i];
                    // Every share except the last is rounded to two places, and the last takes
                    // whatever is left, so the shares add up exactly to the total. For example,
                    // 100 split equally over three cases gives 33.33, 33.33 and 33.34.
                    var pay = i == takipler.Count - 1 ? Hkp.Yuvarla(toplam - dagitilan, 2) : Hkp.Yuvarla(toplam * agirlik[i] / toplamAgirlik, 2);
                    dagitilan += pay;
                    // Each share is paid from the office cash account, is billed on to the client,
                    // and is linked both to the case and to the case's file when it has one.
                    app.Kaydet("masraf", new Kayit
                    {
                        ["tarih"] = tarih, ["tur"] = tur, ["tutar"] = pay,
                        ["dosya_id"] = t.TamVeyaNull("dosya_id"), ["icra_takip_id"] = t.Id,
                        ["odeyen"] = "buro_kasasi", ["muvekkile_yansit"] = 1,
                        ["aciklama"] = $"Toplu masraf dağıtımı {aciklama}".Trim(),
                    }, null, null, KaydetSecenek.SessizSecenek);
                    tamam++;
                }
            }))) return 0;
        // The message uses the lowercased label of the expense type and names the distribution
        // mode used.
        app.Bildir("basari", $"{Tr.ParaBicim(toplam)} {Tr.TrKucuk(Hkp.MasrafTurleri[tur])} {tamam} takibe {(dagitim == "oransal" ? "takip tutarıyla orantılı" : "eşit")} dağıtıldı.");
        KayitIslemleri.Duyur("masraf"); KayitIslemleri.Duyur("icra_takip");
        return tamam;
    }

    private static TextBlock HataYazisi(string metin)
    {
        var yazi = Ui.Yazi(metin, false, 12, false, true);
        // A resource reference, so the danger colour follows the active theme.
        yazi.SetResourceReference(TextBlock.ForegroundProperty, "DangerBrush");
        return yazi;
    }
}
