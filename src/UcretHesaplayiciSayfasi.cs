/*
 * Renders a fee calculator page from the parameters held in the page context. It draws two cards:
 * one for the tariff fee and contract-fee limits, and one for a self-employment receipt breakdown
 * of VAT and withholding. The parsed parameter values are the page's only state between renders.
 * Each card's button sends its live inputs through Gonder, which rewrites the parameters and calls
 * Yenile. The page is then drawn again, and all figures are recomputed from those new values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CY.Arayuz;
using CY.Veri;

namespace HukukPusula;

/// <summary>Ücret hesaplayıcı: AAÜT tarife ücreti, sözleşme sınırları ve serbest meslek makbuzu.</summary>
public static class UcretHesaplayiciSayfasi
{
    /// <summary>
    /// Fixed culture, so numbers written into parameters always use '.' as the decimal separator,
    /// whatever the interface culture is.
    /// </summary>
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// <summary>
    /// Zero or negative values become empty, and Gonder drops empty values, so such a field
    /// vanishes and reads back as 0 through the ?? 0m defaults. Example: 1500.456 gives "1500.46",
    /// and 0 gives "".
    /// </summary>
    private static string SayiParam(decimal x) => x > 0m ? x.ToString("0.##", Inv) : string.Empty;

    public static object Ciz(Uygulama app, SayfaBaglami b)
    {
        var mahkeme = Hkp.Metin(b.Al("mahkeme", "asliye_hukuk"));
        // An unknown court key falls back to the default, which keeps the MahkemeTurleri[mahkeme]
        // lookup in the first card from failing.
        if (!Hkp.MahkemeTurleri.ContainsKey(mahkeme))
        {
            mahkeme = "asliye_hukuk";
        }
        // A missing or unparseable number becomes 0, and the rest of the page treats 0 as "not
        // entered".
        var davaDegeri = Tr.SayiCoz(Hkp.Metin(b.Al("dava_degeri"))) ?? 0m;
        var sozlesmeUcreti = Tr.SayiCoz(Hkp.Metin(b.Al("sozlesme_ucreti"))) ?? 0m;
        var tutar = Tr.SayiCoz(Hkp.Metin(b.Al("tutar"))) ?? 0m;
        // Any value other than "net" is treated as gross.
        var yon = Hkp.Metin(b.Al("yon", "brut")) == "net" ? "net" : "brut";
        // The sector setting, default 20, is used only when the parameter is absent or
        // unparseable. Gonder always writes kdv, even "0", so after the first submit an explicit
        // 0% rate is kept.
        var kdv = Tr.SayiCoz(Hkp.Metin(b.Al("kdv"))) ?? app.SektorAyarOndalik("kdv_orani", 20m);
        // Withholding is on when the parameter is missing, and only the exact value "1" turns it
        // on.
        var stopajVar = Hkp.Metin(b.Al("stopaj", "1")) == "1";
        var stopajOrani = stopajVar ? app.SektorAyarOndalik("stopaj_orani", 20m) : 0m;

        // Gonder starts from the current values of both cards, so pressing one card's button keeps
        // the other card's inputs. The callback then overwrites only its own card's keys. Clearing
        // before copying makes sure removed fields do not linger.
        void Gonder(Action<Dictionary<string, string>> degistir)
        {
            var p = new Dictionary<string, string>(StringComparer.Ordinal)
            {
                ["mahkeme"] = mahkeme,
                ["dava_degeri"] = SayiParam(davaDegeri),
                ["sozlesme_ucreti"] = SayiParam(sozlesmeUcreti),
                ["tutar"] = SayiParam(tutar),
                ["yon"] = yon,
                ["kdv"] = kdv.ToString("0.##", Inv),
                ["stopaj"] = stopajVar ? "1" : "0",
            };
            degistir(p);
            b.Parametreler.Clear();
            foreach (var (k, v) in p)
            {
                if (!string.IsNullOrEmpty(v))
                {
                    b.Parametreler[k] = v;
                }
            }
            b.Yenile();
        }

        // ── 1. AAÜT tarife ücreti ───────────────────────────────────────────
        var mahkemeSec = Ui.Secim("Mahkeme / merci", HkpArayuz.Ogeler(Hkp.MahkemeTurleri), mahkeme);
        var davaGirdi = Ui.Para("Dava değeri", davaDegeri > 0 ? davaDegeri : null, false, "Maktu davalarda boş bırakın.");
        var sozlesmeGirdi = Ui.Para("Sözleşmedeki ücret (kontrol için)", sozlesmeUcreti > 0 ? sozlesmeUcreti : null, false);
        // Runs only when the button is clicked, so it reads the controls' live values rather than
        // the parsed ones.
        Action<Dictionary<string, string>> tarifeYaz = (Dictionary<string, string> p) =>
        {
            p["mahkeme"] = mahkemeSec.SeciliDeger ?? "asliye_hukuk";
            p["dava_degeri"] = SayiParam(davaGirdi.Deger ?? 0m);
            p["sozlesme_ucreti"] = SayiParam(sozlesmeGirdi.Deger ?? 0m);
        };
        var tarifeHesapla = Ui.Buton("Tarife ücretini hesapla", "ana", "hesap", () => Gonder(tarifeYaz));
        tarifeHesapla.HorizontalAlignment = HorizontalAlignment.Left;

        // Uses the last submitted values, not what is currently typed, so the figures update only
        // after the page is redrawn.
        var tarife = Hkp.TarifeUcretiHesapla(app, mahkeme, davaDegeri);
        var tarifeKarti = Ui.Dikey(14, Ui.Form((mahkemeSec, AlanGenisligi.Dort), (davaGirdi, AlanGenisligi.Dort), (sozlesmeGirdi, AlanGenisligi.Dort)), tarifeHesapla,
            Ui.Izgara([
                Ui.Istatistik("Maktu ücret (" + Hkp.MahkemeTurleri[mahkeme] + ")", Tr.ParaBicim(tarife.Maktu, "₺"), "terazi", "mavi", null),
                Ui.Istatistik("Nispi ücret", davaDegeri > 0 ? Tr.ParaBicim(tarife.Nispi, "₺") : "—", "yuzde", "mor",
                    davaDegeri > 0 ? "Dava değeri " + Tr.ParaBicim(davaDegeri, "₺") : "Dava değeri girilmedi"),
                Ui.Istatistik("Tarife ücreti (alt sınır)", Tr.ParaBicim(tarife.Ucret, "₺"), "para", "yesil", "Büyük olan alınır"),
                Ui.Istatistik("Av. K. 164 üst sınır (%25)", davaDegeri > 0 ? Tr.ParaBicim(davaDegeri * 0.25m, "₺") : "—", "kalkan", "turuncu", "Yüzdeli sözleşmeler için"),
            ], sutun: 4));
        // The bracket table appears only when the calculation returned brackets. With no claim
        // value there is no proportional part to break down.
        if (tarife.Dilimler.Count > 0)
        {
            tarifeKarti.Children.Add(Ui.Tablo(
                [new TabloSutunu("Dilim"), new TabloSutunu("Dilime düşen", true, "Auto"), new TabloSutunu("Oran", true, "Auto"), new TabloSutunu("Ücret", true, "Auto")],
                tarife.Dilimler.Select((d, i) => (IEnumerable<object>)new object[] { (i + 1) + ". dilim", Tr.ParaBicim(d.Tutar, "₺"), "%" + Tr.SayiKisa(d.Oran), Tr.ParaBicim(d.Ucret, "₺") }).ToList(),
                new object[] { "Nispi toplam", null!, null!, Tr.ParaBicim(tarife.Nispi, "₺") }));
        }
        if (sozlesmeUcreti > 0)
        {
            // The 0.01 tolerance stops rounding differences of under a kuruş from raising the
            // error. Example: with a tariff fee of 10000, a contract fee of 9999.995 is not
            // flagged.
            if (sozlesmeUcreti + 0.01m < tarife.Ucret)
            {
                tarifeKarti.Children.Add(Ui.Uyari("Sözleşme ücreti (" + Tr.ParaBicim(sozlesmeUcreti, "₺") + ") AAÜT tarife ücretinin altında. Avukatlık ücreti tarifede belirtilen miktardan az kararlaştırılamaz (Av. K. 164/4).", "hata"));
            }
            else if (davaDegeri > 0 && sozlesmeUcreti > davaDegeri * 0.25m + 0.01m)
            {
                tarifeKarti.Children.Add(Ui.Uyari("Sözleşme ücreti dava değerinin %25'ini aşıyor (Av. K. 164/2) — yüzdeli/başarıya bağlı sözleşmelerde üst sınırı aşmayın.", "uyari"));
            }
            else
            {
                tarifeKarti.Children.Add(Ui.Uyari("Sözleşme ücreti tarife alt sınırı ile %25 üst sınırı arasında.", "basari"));
            }
        }
        // The shortcut appears only for users allowed to write fee contracts.
        if (app.Kimlik.Izin("ucret_sozlesmesi", "yaz"))
        {
            // The fixed amount prefilled in the new contract is the entered contract fee, or the
            // tariff fee when no contract fee was entered. The claim value is passed as null when
            // it is 0.
            var maktu = sozlesmeUcreti > 0 ? sozlesmeUcreti : tarife.Ucret;
            var dd = davaDegeri > 0 ? (decimal?)davaDegeri : null;
            tarifeKarti.Children.Add(HkpArayuz.Dugmeler(
                Ui.Buton("Bu değerlerle ücret sözleşmesi aç", "ikincil", "duzenle", () => Gezgin.YeniKayit("ucret_sozlesmesi", new { mahkeme_turu = mahkeme, dava_degeri = dd, maktu_tutar = maktu, ucret_turu = "maktu" }))));
        }
        tarifeKarti.Children.Add(HkpArayuz.Not("Tarife değerleri Ayarlar › Program ayarları › AAÜT tablolarından okunur; her yıl Resmî Gazete'de yayımlanan tarifeyle güncelleyin. Ceza mahkemelerinde nispi ücret uygulanmaz."));

        // ── 2. Serbest meslek makbuzu: KDV + stopaj ─────────────────────────
        var makbuz = Hkp.MakbuzHesapla(yon == "net" ? Hkp.NettenBrute(tutar, kdv, stopajOrani) : tutar, kdv, stopajOrani);
        var tutarGirdi = Ui.Para("Tutar", tutar > 0 ? tutar : null);
        var yonSec = Ui.Secim("Girilen tutar", [new SecimOgesi("brut", "Brüt ücret (makbuzdaki ücret)"), new SecimOgesi("net", "Ele geçecek net (KDV dahil, stopaj düşülmüş)")], yon);
        var kdvGirdi = Ui.Sayi("KDV oranı", kdv, 2, "%");
        // The label always shows the sector rate, because stopajOrani is 0 whenever withholding is
        // off.
        var stopajSec = Ui.Secim("Müvekkil tevkifat sorumlusu", [new SecimOgesi("1", "Evet — %" + Tr.SayiKisa(app.SektorAyarOndalik("stopaj_orani", 20m)) + " stopaj"), new SecimOgesi("0", "Hayır (gerçek kişi)")], stopajVar ? "1" : "0");
        Action<Dictionary<string, string>> makbuzYaz = (Dictionary<string, string> p) =>
        {
            p["tutar"] = SayiParam(tutarGirdi.Deger ?? 0m);
            p["yon"] = yonSec.SeciliDeger ?? "brut";
            // Written even when empty or 0, so a cleared VAT field becomes an explicit 0% rather
            // than returning to the sector default.
            p["kdv"] = (kdvGirdi.Deger ?? 0m).ToString("0.##", Inv);
            p["stopaj"] = stopajSec.SeciliDeger ?? "1";
        };
        var makbuzHesapla = Ui.Buton("Makbuzu hesapla", "ana", "hesap", () => Gonder(makbuzYaz));
        makbuzHesapla.HorizontalAlignment = HorizontalAlignment.Left;

        var makbuzKarti = Ui.Dikey(14, Ui.Form((tutarGirdi, AlanGenisligi.Uc), (yonSec, AlanGenisligi.Uc), (kdvGirdi, AlanGenisligi.Uc), (stopajSec, AlanGenisligi.Uc)), makbuzHesapla);
        // The breakdown and the collection shortcut appear only once a positive amount has been
        // submitted.
        if (tutar > 0)
        {
            makbuzKarti.Children.Add(Ui.Tablo(
                [new TabloSutunu("Kalem", false, "3*"), new TabloSutunu("Tutar", true, "Auto")],
                new List<IEnumerable<object>>
                {
                    new object[] { "Brüt serbest meslek ücreti", Tr.ParaBicim(makbuz.Brut, "₺") },
                    new object[] { "KDV (%" + Tr.SayiKisa(kdv) + ")", "+ " + Tr.ParaBicim(makbuz.Kdv, "₺") },
                    new object[] { "Gelir vergisi stopajı (%" + Tr.SayiKisa(stopajOrani) + ")", "− " + Tr.ParaBicim(makbuz.Stopaj, "₺") },
                    new object[] { HkpArayuz.Kalin("Avukatın eline geçen (net tahsil)"), HkpArayuz.Kalin(Tr.ParaBicim(makbuz.Net, "₺")) },
                    new object[] { "Müvekkilin toplam ödemesi (brüt + KDV)", Tr.ParaBicim(makbuz.Brut + makbuz.Kdv, "₺") },
                    new object[] { "Müvekkilin vergi dairesine yatıracağı stopaj", Tr.ParaBicim(makbuz.Stopaj, "₺") },
                }));
            if (app.Kimlik.Izin("tahsilat", "yaz"))
            {
                // Copied into locals so the button's callback captures fixed values from this
                // render.
                var brutTutar = makbuz.Brut;
                var kdvOran = kdv;
                makbuzKarti.Children.Add(HkpArayuz.Dugmeler(
                    Ui.Buton("Tahsilat kaydı oluştur", "ikincil", "cuzdan", () => Gezgin.YeniKayit("tahsilat", new { tur = "vekalet_ucreti", brut_tutar = brutTutar, kdv_orani = kdvOran }))));
            }
        }
        makbuzKarti.Children.Add(HkpArayuz.Not("Netten brüte: brüt = net / (1 + KDV − stopaj). Makbuz GİB e-SMM portalında ya da entegratörde düzenlenir; numarasını tahsilat kaydına yazın. Masraf avansına KDV ve stopaj uygulanmaz."));
        // The page result is the two cards stacked, each with its own heading.
        return Ui.Dikey(16, Ui.Kart(tarifeKarti, "AAÜT tarife ücreti ve sözleşme sınırları"), Ui.Kart(makbuzKarti, "Serbest meslek makbuzu (KDV / stopaj)"));
    }
}
