/*
 * Shows the deadline calculator page and the four-eyes approval queue. The form's values live in
 * b's parameters: the calculate button rewrites them and re-renders. A call made with v=evrak
 * pre-fills the file, definition and service date from that document. When a start date and either
 * a catalog definition or a free period are present, the last day is computed through Hkp and
 * shown with its warnings and steps. Users with write permission can then open a sure_takip record
 * as bekliyor. That record appears in the pending list below, where lawyers other than its owner
 * can tick it and approve it through TopluIslemYap.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using CY.Arayuz;
using CY.Veri;

namespace HukukPusula;

/// <summary>Süre Hesaplayıcı — sürenin asıl kaynağı; hesap → onay → panoda çıkan süre.</summary>
public static class SureHesaplayiciSayfasi
{
    /// <summary>
    /// Used to write ids and amounts into page parameters and selection values.
    /// </summary>
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// <summary>Dört göz onayı ve toplu tamamlama.</summary>
    public static int TopluIslemYap(Uygulama app, string islem, IReadOnlyCollection<long> secili, bool yenile = true)
    {
        // The role is read once for the whole batch, not once per record.
        bool avukatMi = Hkp.AvukatRolleri.Contains(app.Kimlik.Rol);
        var tamam = 0;
        var hatalar = new List<string>();
        foreach (var id in secili)
        {
            // Declared outside try so the catch can name the record when it is available.
            Kayit? r = null;
            try
            {
                r = app.Bul("sure_takip", id);
                // An id that no longer exists is skipped silently. It counts neither as done nor
                // as an error.
                if (r == null) continue;
                // Any islem value other than "onayla" marks the record as tamamlandi.
                if (islem == "onayla")
                {
                    // Throwing sends this record to the catch, and the loop goes on with the next
                    // id.
                    if (!avukatMi) throw new Hata("Süre onayını yalnızca avukat verebilir.");
                    // Only kontrol_onayi is written, so durum stays bekliyor.
                    app.Kaydet("sure_takip", new Kayit { ["kontrol_onayi"] = 1 }, id);
                }
                else
                {
                    if (!app.Kimlik.Izin("sure_takip", "yaz")) throw new Hata("Süre kaydını güncelleme yetkiniz yok.");
                    app.Kaydet("sure_takip", new Kayit { ["durum"] = "tamamlandi" }, id);
                }
                tamam++;
            }
            catch (Hata ex) { hatalar.Add((r?.MetinVeyaNull("sure_adi") ?? "#" + id.ToString(Inv)) + ": " + Hkp.HataMetni(ex)); }
        }

        // One summary covers the whole batch, for example 3 approvals → "3 süre dört göz kuralıyla
        // onaylandı."
        if (tamam > 0) app.Bildir("basari", tamam + " süre " + (islem == "onayla" ? "dört göz kuralıyla onaylandı." : "tamamlandı olarak işaretlendi."));
        foreach (var h in hatalar) app.Bildir("hata", h);
        // With nothing selected, tamam is 0, so this warning is the only message shown.
        if (secili.Count == 0) app.Bildir("uyari", "En az bir süre seçin.");
        // Passes 0 rather than a single record id, because the batch can change several records.
        if (tamam > 0) KayitIslemleri.Duyur("sure_takip", 0);
        // The bulk button in Ciz passes false and calls b.Yenile itself.
        if (yenile) Gezgin.Yenile();
        return tamam;
    }

    public static object? Ciz(Uygulama app, SayfaBaglami b)
    {
        // Passed as the last argument of the free-period number input.
        const int ustSinirGun = 3650;
        Hkp.KatalogHazirla(app);
        var benim = Hkp.Ben(app);
        bool avukatMi = Hkp.AvukatRolleri.Contains(app.Kimlik.Rol);
        // "dosya" and "evrak" change how the id parameter is read below.
        var mod = Hkp.Metin(b.Al("v"));
        long dosyaSecili = b.AlTam("dosya");
        long tanimSecili = b.AlTam("tanim");
        // Normalised through Alan.TarihCoz. It stays empty when the parameter is missing or cannot
        // be parsed, and an empty value blocks the calculation.
        var basDeger = Alan.TarihCoz(Hkp.Metin(b.Al("bas"))) ?? string.Empty;
        var olayParam = b.Al("olay");
        // Only known start events are kept. Anything else falls back to teblig.
        var olayDeger = olayParam is { Length: > 0 } && Hkp.BaslangicOlaylari.ContainsKey(olayParam) ? olayParam : "teblig";
        // A negative amount is clamped to 0, which the code below treats as having no free period.
        long miktarDeger = Math.Max(0, b.AlTam("miktar"));
        var birimDeger = Hkp.Metin(b.Al("birim", "gun"));
        // Kept so that the calculate button can put v=evrak back after clearing the parameters.
        long evrakId = 0;

        // Evraktan çağrıldıysa dosya / tanım / tebliğ tarihi önden dolu gelir ve son gün hemen hesaplanıp gösterilir.
        if (dosyaSecili == 0 && mod == "dosya") dosyaSecili = b.AlTam("id");
        // Document values fill only fields the parameters left empty, so a user's later changes
        // take priority on re-render.
        if (mod == "evrak")
        {
            var er = app.Bul("evrak", b.AlTam("id"));
            if (er != null)
            {
                evrakId = er.Id;
                if (dosyaSecili == 0) dosyaSecili = er.Tam("dosya_id");
                if (tanimSecili == 0) tanimSecili = er.Tam("sure_tanimi_id");
                if (basDeger.Length == 0) basDeger = er.Metin("teblig_tarihi");
            }
        }

        // An unknown unit falls back to days.
        if (!Hkp.SureBirimleri.ContainsKey(birimDeger)) birimDeger = "gun";

        Kayit? dosya = dosyaSecili != 0 ? app.Bul("dosya", dosyaSecili) : null;
        if (dosya != null && !Hkp.DosyaGorebilir(app, dosya)) { dosya = null; dosyaSecili = 0; }      // yetkisi yok; seçenekte de görünmez
        Kayit? tanim = tanimSecili != 0 ? app.Bul("sure_tanimi", tanimSecili) : null;

        var dosyaSecenek = Hkp.DosyaSecenekleri(app, false);
        // Makes sure the chosen file can still be selected when DosyaSecenekleri leaves it out.
        if (dosya != null && !dosyaSecenek.ContainsKey(dosyaSecili)) dosyaSecenek[dosyaSecili] = app.GorunumAdi("dosya", dosya);

        var tanimSecenek = new OrderedDictionary<long, string>();
        // Only active definitions are listed, sorted by law and then by name. For a row with kanun
        // "hmk", madde "345", ad "İstinaf", miktar 2 and birim "hafta", the label reads "HMK 345 ·
        // İstinaf (2 hafta)".
        foreach (var t in app.Listele("sure_tanimi", new Kosul { ["aktif"] = 1 }, "kanun ASC, ad ASC"))
            tanimSecenek[t.Id] = Hkp.Etiket(Hkp.Kanunlar, t.Metin("kanun")) + " " + t.Metin("madde") + " · " + t.Metin("ad") + " (" + t.Tam("miktar") + " " + Hkp.Etiket(Hkp.SureBirimleri, t.Metin("birim")) + ")";

        var dosyaSec = Ui.Secim("Dosya", HkpArayuz.Ogeler(dosyaSecenek), dosyaSecili != 0 ? dosyaSecili.ToString(Inv) : null, "Dosya seçin (kayıt için gerekli)…");
        var tanimSec = Ui.Secim("Süre tanımı (katalog)", HkpArayuz.Ogeler(tanimSecenek), tanim?.Id.ToString(Inv), "Katalog dışı / hâkimin verdiği süre…");
        var olaySec = Ui.Secim("Başlangıç olayı", HkpArayuz.Ogeler(Hkp.BaslangicOlaylari), olayDeger);
        var basGirdi = Ui.Tarih("Başlangıç (tebliğ / tefhim) tarihi", basDeger.Length > 0 ? Cevir.Tarih(basDeger) : null);
        // An amount of 0 is shown as an empty field.
        var miktarGirdi = Ui.Sayi("Serbest süre", miktarDeger > 0 ? miktarDeger : null, 0, null, false, "Katalogdan seçilmediyse kullanılır.", null, 0, ustSinirGun);
        var birimSec = Ui.Secim("Birim", HkpArayuz.Ogeler(Hkp.SureBirimleri), birimDeger, null);
        var btnHesap = Ui.Buton("Son günü hesapla", "ana", "hesap", () =>
        {
            // Clearing first drops stale values such as v=dosya and id. Only what the controls now
            // hold is written back.
            b.Parametreler.Clear();
            var dosyaId = Cevir.Tam(dosyaSec.SeciliDeger);
            if (dosyaId > 0) b.Parametreler["dosya"] = dosyaId.ToString(Inv);
            var tanimId = Cevir.Tam(tanimSec.SeciliDeger);
            if (tanimId > 0) b.Parametreler["tanim"] = tanimId.ToString(Inv);
            b.Parametreler["olay"] = olaySec.SeciliDeger ?? "teblig";
            if (basGirdi.Deger is { } bas) b.Parametreler["bas"] = Hkp.TarihMetni(bas);
            // Fractions are cut off, not rounded: 10.7 → 10.
            if (miktarGirdi.Deger is { } miktarDegeri && miktarDegeri > 0m) b.Parametreler["miktar"] = ((long)miktarDegeri).ToString(Inv);
            b.Parametreler["birim"] = birimSec.SeciliDeger ?? "gun";
            if (evrakId != 0) { b.Parametreler["v"] = "evrak"; b.Parametreler["id"] = evrakId.ToString(Inv); }
            // Re-renders this page, which runs Ciz again with the new parameters.
            b.Yenile();
        });
        btnHesap.HorizontalAlignment = HorizontalAlignment.Left;

        var kurallar = Ui.Uyari(
            "Hesap kuralları: başlangıç günü sayılmaz (HMK 92/1); hafta ve ay sürelerinde başlangıç gününe karşılık gelen gün esas alınır, o gün ayda yoksa ayın son günü (HMK 92/2); son gün hafta sonu ya da resmî tatilse sonraki iş günü (HMK 93); arife yarım günü süreyi kaydırmaz. Adli tatile (20 Temmuz – 31 Ağustos) rastlayan süreler bitiminden itibaren 1 hafta (CMK'da 3 gün) uzar (HMK 104). Sonuç bir yardımcı hesaptır; dört göz onayı ve evrak kontrolü avukatın sorumluluğundadır.",
            "bilgi");
        var formKutusu = Ui.Kart(Ui.Dikey(14, Ui.Form(
            (dosyaSec, AlanGenisligi.Tam), (tanimSec, AlanGenisligi.Tam), (olaySec, AlanGenisligi.Uc), (basGirdi, AlanGenisligi.Uc), (miktarGirdi, AlanGenisligi.Uc), (birimSec, AlanGenisligi.Uc)), btnHesap));
        var govde = Ui.Dikey(16, kurallar, formKutusu);

        // A catalog definition takes priority over the free period. Without a start date no result
        // is shown.
        if (basDeger.Length > 0 && (tanim != null || miktarDeger > 0))
        {
            // With no file selected, the period is treated as subject to the judicial recess.
            bool adliTabi = dosya == null || dosya.Tam("adli_tatile_tabi") != 0;
            // For the free period, the 3 or 7 argument follows the rule text above: 3 for files of
            // type ceza, 7 otherwise.
            var s = tanim != null
                ? Hkp.TanimlaHesapla(app, tanim, basDeger, adliTabi)
                : Hkp.SureHesapla(app, basDeger, (int)miktarDeger, birimDeger, true, dosya != null && dosya.Metin("tur") == "ceza" ? 3 : 7, adliTabi);
            string gerekceBaslik = tanim != null ? tanim.Metin("ad") + " — " + Hkp.EtiketVeyaBos(Hkp.Kanunlar, tanim.Metin("kanun")) + " " + tanim.Metin("madde") : "Serbest süre: " + miktarDeger + " " + Hkp.Etiket(Hkp.SureBirimleri, birimDeger);
            // A negative value means the last day has already passed, which triggers the error at
            // the end of this block.
            int kalan = Tr.GunFarki(Tr.Bugun(), s.SonGun);
            var dosyaSatiri = dosya != null
                ? (UIElement)HkpArayuz.IkiSatir(app.GorunumAdi("dosya", dosya), "Adli tatile tabi: " + (dosya.Tam("adli_tatile_tabi") != 0 ? "Evet" : "Hayır"))
                : Ui.Yazi("Seçilmedi (adli tatile tabi kabul edildi)", true, 12.5, false, true);
            var yigin = Ui.Dikey(2, Ui.Yazi("Dosya", true, 12, false, true), dosyaSatiri);
            var girdiKutusu = Ui.Dikey(12, HkpArayuz.SonucKutusu(gerekceBaslik, Hkp.TarihGunlu(s.SonGun), HkpArayuz.KalanRozet(s.SonGun, "bekliyor"), yigin));
            foreach (var u in s.Uyarilar) girdiKutusu.Children.Add(Ui.Uyari(u, "uyari"));
            girdiKutusu.Children.Add(Ui.Baslik("Hesap gerekçesi", 3));
            girdiKutusu.Children.Add(HkpArayuz.Adimlar(s.Adimlar));
            if (kalan < 0) girdiKutusu.Children.Add(Ui.Uyari("Hesaplanan son gün geçmiş görünüyor (" + Math.Abs(kalan) + " gün önce).", "hata"));

            // With a file but no write permission, neither the form nor a hint is shown.
            if (dosya != null && app.Kimlik.Izin("sure_takip", "yaz"))
            {
                // The default owner is the file's responsible lawyer, or the current user when the
                // file has none.
                long sorumluBaslangic = dosya.Bos("sorumlu_avukat") ? benim : dosya.Tam("sorumlu_avukat");
                long? kontrolBaslangic = Hkp.Kontrolcu(app, sorumluBaslangic, dosya);
                var sorumluSec = Ui.Secim("Sorumlu", HkpArayuz.Ogeler(app.Kullanicilar(false)), sorumluBaslangic != 0 ? sorumluBaslangic.ToString(Inv) : null, "Seçiniz…");
                var kontrolSec = Ui.Secim("Kontrol eden avukat (dört göz)", HkpArayuz.Ogeler(Hkp.Avukatlar(app)), kontrolBaslangic?.ToString(Inv), "Seçiniz…");
                var aciklama = Ui.Metin("Açıklama", null, "ör. Bilirkişi raporu 3. sayfa itirazı", false);
                var btnKaydet = Ui.Buton("Süre kaydını aç", "basari", "kaydet", () =>
                {
                    // hakim_suresi is stored only for a free period, but the unit is stored in
                    // every case.
                    var kayit = new Kayit
                    {
                        ["dosya_id"] = dosyaSecili != 0 ? dosyaSecili : null,
                        ["sure_tanimi_id"] = tanim?.Id,
                        ["baslangic_olayi"] = olayDeger,
                        ["baslangic_tarihi"] = basDeger,
                        ["hakim_suresi"] = tanim == null && miktarDeger > 0 ? miktarDeger : null,
                        ["hakim_suresi_birim"] = birimDeger,
                    };
                    // A missing or non-positive selection is stored as null.
                    kayit["sorumlu"] = Cevir.Tam(sorumluSec.SeciliDeger) is var sorumluId and > 0 ? sorumluId : null;
                    kayit["kontrol_eden"] = Cevir.Tam(kontrolSec.SeciliDeger) is var kontrolId and > 0 ? kontrolId : null;
                    kayit["evrak_id"] = evrakId != 0 ? evrakId : null;
                    kayit["aciklama"] = string.IsNullOrWhiteSpace(aciklama.Deger) ? null : aciklama.Deger.Trim();
                    // The record has no kontrol_onayi, so it joins the pending list below until it
                    // is approved.
                    kayit["durum"] = "bekliyor";
                    try
                    {
                        long yeniId = app.Kaydet("sure_takip", kayit);
                        app.Bildir("basari", "Süre kaydı açıldı. Kontrol eden avukat onaylayana kadar panoda kırmızı görünür.");
                        KayitIslemleri.Duyur("sure_takip", yeniId);
                        Gezgin.Ac("sure_takip", yeniId);
                    }
                    catch (DogrulamaHatasi ex) { app.Bildir("hata", "Süre kaydedilemedi: " + string.Join(" ", ex.Hatalar.Values)); }
                    catch (Hata ex) { app.Bildir("hata", "Süre kaydedilemedi: " + ex.Message); }
                });
                btnKaydet.HorizontalAlignment = HorizontalAlignment.Left;

                var kayitKutusu = new Border
                {
                    Child = Ui.Dikey(12, Ui.UstBaslik("Süre kaydı oluştur"), Ui.Form((sorumluSec, AlanGenisligi.Dort), (kontrolSec, AlanGenisligi.Dort), (aciklama, AlanGenisligi.Dort)), btnKaydet),
                    Padding = new Thickness(14, 12, 14, 14),
                };
                // Takes its look from the FlatCard style resource, not from Ui.Kart.
                kayitKutusu.SetResourceReference(FrameworkElement.StyleProperty, "FlatCard");
                girdiKutusu.Children.Add(kayitKutusu);
            }
            else if (dosya == null) { girdiKutusu.Children.Add(Ui.Uyari("Süreyi kaydetmek için yukarıdan dosya seçin.", "bilgi")); }
            govde.Children.Add(Ui.Kart(girdiKutusu, "Sonuç"));
        }

        // Lists unapproved bekliyor records the user is allowed to see, with the earliest
        // effective last day first.
        var bekleyen = app.Listele("sure_takip", new Kosul { ["durum"] = "bekliyor", ["kontrol_onayi"] = 0 } + Hkp.ErisimKosulu(app, "dosya_id"), "gecerli_son_gun ASC", 200);
        var secimler = new List<CheckBox>();
        var bekleyenRows = new List<object?[]>();
        foreach (var r in bekleyen)
        {
            bool benKontrol = r.Tam("kontrol_eden") == benim;
            // A checkbox appears only for lawyers who are not the record's owner. Other rows get a
            // null first cell, so nobody can approve their own deadline here.
            bool onayVer = avukatMi && r.Tam("sorumlu") != benim;
            CheckBox? sec = null;
            if (onayVer)
            {
                // Kontrol eden olarak atanmış avukatta varsayılan seçili gelir.
                sec = new CheckBox { IsChecked = benKontrol, VerticalAlignment = VerticalAlignment.Center, ToolTip = "Seç", Tag = r.Id };
                secimler.Add(sec);
            }
            // The cells line up with the six columns declared below.
            bekleyenRows.Add([sec,
                HkpArayuz.IkiSatir(Tr.TarihBicim(r["gecerli_son_gun"]), null, false, HkpArayuz.KalanRozet(r.MetinVeyaNull("gecerli_son_gun"), "bekliyor")),
                HkpArayuz.IkiSatir(r.Metin("sure_adi"), Tr.Kisalt(app.GorunumAdi("dosya", r.Tam("dosya_id")), 70)),
                Tr.TarihBicim(r["baslangic_tarihi"]), app.KullaniciAdi(r.TamVeyaNull("sorumlu")),
                benKontrol
                    ? HkpArayuz.IkiSatir(app.KullaniciAdi(r.TamVeyaNull("kontrol_eden")), null, false, Ui.Rozet("Sizin onayınız", "kirmizi", true))
                    : (object?)app.KullaniciAdi(r.TamVeyaNull("kontrol_eden"))]);
        }
        // A row click opens bekleyen[i], since rows were added one per record in the same order.
        var tablo = Ui.Tablo(
            [new TabloSutunu(string.Empty, false, "46"), new TabloSutunu("Son gün"), new TabloSutunu("Süre / dosya", false, "3*"), new TabloSutunu("Başlangıç"), new TabloSutunu("Sorumlu", false, "1.2*"), new TabloSutunu("Kontrol eden", false, "1.4*")],
            bekleyenRows, null, i => Gezgin.Ac("sure_takip", bekleyen[i].Id), "Onay bekleyen süre yok.");
        // The bulk button is created only for lawyers when at least one row exists.
        Button? btnToplu = avukatMi && bekleyenRows.Count > 0 ? Ui.Buton("Seçilenleri onayla", "basari", "onay", () =>
        {
            // Only ticked boxes count. Boxes are unticked by default unless the user is the
            // assigned checker.
            var secilenler = secimler.Where(c => c.IsChecked == true).Select(c => (long)c.Tag!).ToList();
            // Passes false so the page is not refreshed twice, and calls b.Yenile itself.
            TopluIslemYap(app, "onayla", secilenler, false);
            b.Yenile();
        }) : null;
        // The guidance note is shown only to users who can approve.
        var bekleyenKart = avukatMi && bekleyenRows.Count > 0
            ? Ui.Dikey(10, tablo, HkpArayuz.Not("Onaylamadan önce her sürenin gerekçesini açıp tebliğ tarihini evrakla karşılaştırın. Sürenin sorumlusu kendi süresini onaylayamaz."))
            : (UIElement)tablo;
        // The card title shows the number of rows listed.
        govde.Children.Add(Ui.Kart(bekleyenKart, "Onay bekleyen süreler — dört göz (" + bekleyenRows.Count + ")", btnToplu));

        // The page actions open the deadline catalog and holiday table lists.
        return new SayfaIcerigi(govde)
        {
            Aksiyonlar =
            {
                Ui.Buton("Süre kataloğu", "hayalet", "kitap", () => Gezgin.Liste("sure_tanimi")),
                Ui.Buton("Tatil tablosu", "hayalet", "gunes", () => Gezgin.Liste("tatil_gunu")),
            },
        };
    }
}
