/*
 * Builds a WPF page that summarizes one client's open files and lets the user approve, then share,
 * a notification text for that client. Ciz works out the client, and an optional single file, from
 * the page parameters. It then renders a client selector, summary figures, the last approved text
 * with its share actions, an editable draft and one card per visible file. The approve button runs
 * MetniOnayla, which stores the text and flags hearings inside one transaction. The share actions
 * read only the stored approved text: EpostaGonder mails it and Belge lays it out for the A4
 * print.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using CY.Arayuz;
using CY.Belge;
using CY.Veri;

namespace HukukPusula;

/// <summary>
/// Avukatın elindeki durumu tek bakışta özetler ve — yalnızca buradan, onaylandıktan sonra — müvekkile bilgilendirme metni üretir.
///
/// Tasarım ilkesi: asistan müvekkile hiçbir şey kendiliğinden GÖNDERMEZ. Taslağı hazırlar, onaylanır, sonrasında WhatsApp açılır ya da
/// e-posta gönderilir.
/// </summary>
public static class DurumOzetiSayfasi
{
    public static object Ciz(Uygulama app, SayfaBaglami b)
    {
        // The client id is resolved in order: an explicit "muvekkil" parameter first, then "id"
        // when v is "muvekkil". With v "dosya" and id 42, file 42 is looked up, its muvekkil_id
        // becomes the client and the page focuses on that file alone.
        string v = Hkp.Metin(b.Al("v", null));
        long muvekkilId = b.AlTam("muvekkil");
        long? tekDosya = null;
        if (muvekkilId == 0 && v == "muvekkil") muvekkilId = b.AlTam("id");
        if (muvekkilId == 0 && v == "dosya")
        {
            var h = app.Bul("dosya", b.AlTam("id"));
            if (h != null) { muvekkilId = h.Tam("muvekkil_id"); tekDosya = h.Id; }
        }
        // A positive "dosya" parameter overrides any file focus taken from v/id.
        long dosya = b.AlTam("dosya");
        if (dosya > 0)
            tekDosya = dosya;

        Kayit muvekkil = muvekkilId != 0 ? app.Bul("muvekkil", muvekkilId) : null;
        // A focused file that belongs to another client drops the focus, so all of the client's
        // files are shown. If that file id is not found, the pattern fails and the focus is kept.
        if (muvekkil != null && tekDosya != null && app.Bul("dosya", tekDosya.Value) is { } f && f.Tam("muvekkil_id") != muvekkilId)
            tekDosya = null;

        // The selector lists at most 2000 clients, ordered by name.
        var liste = app.Listele("muvekkil", new Kosul(), "ad_soyad_unvan ASC", 2000);
        var ogeler = new OrderedDictionary<long, string>();
        foreach (var m in liste) ogeler[m.Id] = m.Metin("ad_soyad_unvan");
        var secim = Ui.Secim(null, HkpArayuz.Ogeler(ogeler), muvekkil != null ? muvekkilId.ToString(Inv) : null, "Müvekkil seçin…");
        secim.Width = 380;
        // Seçim değişince sayfa yeni müvekkille yenilenir.
        secim.Degisti += (_, __) =>
        {
            // Re-selecting the current client returns early, which avoids reloading the same page.
            // Clearing the parameters also drops v, id and dosya, so any single-file focus is
            // reset. Choosing 0 reloads into the empty "select a client" state.
            long secilen = Cevir.Tam(secim.SeciliDeger);
            if (secilen == muvekkilId) return;
            b.Parametreler.Clear();
            if (secilen != 0) b.Parametreler["muvekkil"] = secilen.ToString(Inv);
            b.Yenile();
        };

        var secimKat = Ui.Kart(HkpArayuz.Cubuk(secim));
        // With no resolved client, only the selector and a prompt are shown.
        if (muvekkil == null)
        {
            return Ui.Dikey(16, secimKat,
                Ui.Kart(Ui.Bos("Durum özeti hazırlamak için müvekkil seçin.", "mesaj")));
        }

        // Reloads with the same client and file focus. The approve and e-mail handlers call it so
        // that freshly stored values are shown.
        void Yenile()
        {
            b.Parametreler.Clear();
            b.Parametreler["muvekkil"] = muvekkilId.ToString(Inv);
            if (tekDosya != null) b.Parametreler["dosya"] = tekDosya.Value.ToString(Inv);
            b.Yenile();
        }

        // Files are filtered with DosyaGorebilir. MetniOnayla applies the same filter when it
        // flags hearings.
        var durum = Hkp.DurumVerisi(app, muvekkilId, tekDosya)
            .Where(x => Hkp.DosyaGorebilir(app, x.Dosya)).ToList();
        string taslak = Hkp.DurumMetni(app, muvekkil, durum);

        string onaylanmis = muvekkil.Metin("son_bilgilendirme_metni");
        decimal avans = Hkp.AvansBakiyesi(app, muvekkilId);
        // Uses 1000 when the setting is absent. The balance tile is red only when the balance is
        // strictly below the threshold: 750 against 1000 is red, while exactly 1000 is green.
        decimal avansEsigi = app.SektorAyarOndalik("avans_uyari_esigi", 1000m);

        var o = Ui.Dikey(16,
            secimKat,
            Ui.Izgara(new UIElement[]
            {
                Ui.Istatistik("Açık dosya", durum.Count.ToString(Inv), "arsiv", "mavi"),
                Ui.Istatistik("Masraf avansı bakiyesi", Tr.ParaBicim(avans), "cuzdan", avans < avansEsigi ? "kirmizi" : "yesil"),
                Ui.Istatistik("Vadesi gelmiş ücret", Tr.ParaBicim(Hkp.UcretAlacagi(app, muvekkilId)), "para", "turuncu"),
                Ui.Istatistik("Son bilgilendirme", !muvekkil.Bos("son_bilgilendirme") ? Tr.TarihSaatBicim(muvekkil["son_bilgilendirme"]) : "—", "mesaj", "mor")
            }, 4, 16, 200));

        // Share actions appear only once an approved text is stored, so nothing can be sent from
        // the unapproved draft.
        if (onaylanmis.Length > 0)
        {
            var aksiyonlar = new List<UIElement> { Ui.Buton("A4 yazdır", "ikincil", "yazdir", Yazdir) };
            // The WhatsApp button needs a phone number and the consent flag equal to 1. A phone
            // without consent shows a hint instead, and no phone shows nothing.
            if (!muvekkil.Bos("telefon") && muvekkil.Tam("whatsapp_bilgilendirme") == 1)
                aksiyonlar.Add(Ui.Buton("WhatsApp ile gönder", "basari", "whatsapp",
                    () => Ileti.Baglanti("https://wa.me/" + Tr.TelefonUluslararasi(muvekkil.Metin("telefon")) +
                        "?text=" + Uri.EscapeDataString(onaylanmis))));
            else if (!muvekkil.Bos("telefon"))
            {
                var ipucu = Ui.Ipucu("WhatsApp izni işaretli değil.");
                ipucu.VerticalAlignment = VerticalAlignment.Center;
                aksiyonlar.Add(ipucu);
            }
            // The e-mail button needs both an address and e-mail consent equal to 1. The page
            // reloads afterwards so the e-mail handler's effects are shown.
            if (!muvekkil.Bos("eposta") && muvekkil.Tam("eposta_bilgilendirme") == 1)
                aksiyonlar.Add(Ui.Buton("E-posta gönder (" + muvekkil.Metin("eposta") + ")", "ikincil", "posta",
                    () => { DurumOzetiSayfasi.EpostaGonder(app, muvekkilId); Yenile(); }));

            var metin = Ui.Yazi(onaylanmis, false, 12.5);
            // The MonoFont resource shows the text in a monospace font.
            metin.SetResourceReference(TextBlock.FontFamilyProperty, "MonoFont");
            var cerceve = new Border { Child = metin };
            cerceve.SetResourceReference(FrameworkElement.StyleProperty, "FlatCard");
            cerceve.Padding = new Thickness(14, 12, 14, 12);

            o.Children.Add(Ui.Kart(Ui.Dikey(12, cerceve, HkpArayuz.Dugmeler([.. aksiyonlar])),
                "Son onaylanan metin · " + Tr.TarihSaatBicim(muvekkil["son_bilgilendirme"])));
        }

        // The draft is regenerated from DurumMetni on every render, so unapproved edits are lost
        // on any reload.
        var metinGirdi = Ui.UzunMetin("Gönderilecek metin (düzenleyebilirsiniz)", taslak, null, false,
            "Reklam ve tanıtım içeriği eklemeyin; dosya sırrı niteliğindeki ayrıntıları yazmayın. Onaylanan metin işlem kaydına yazılır.");
        metinGirdi.Kutu.MinHeight = 260;

        // Re-reads the client so that a text approved after this render is printed. The draft is
        // used only if no approved text is stored.
        void Yazdir()
        {
            var guncel = app.Bul("muvekkil", muvekkilId) ?? muvekkil;
            string onayli = guncel.Metin("son_bilgilendirme_metni");
            DisaAktar.Pdf(app, DurumOzetiSayfasi.Belge(app, guncel, onayli.Length > 0 ? onayli : taslak),
                "Dosya durum raporu - " + guncel.Metin("ad_soyad_unvan") + " - " + Tr.Bugun());
        }

        var onayla = Ui.Buton("Metni onayla ve kaydet", "ana", "onay", () =>
        {
            // Reloads only on success. An empty text returns false and leaves the user's edits in
            // the box.
            if (DurumOzetiSayfasi.MetniOnayla(app, muvekkilId, tekDosya, metinGirdi.Deger)) Yenile();
        });
        onayla.HorizontalAlignment = HorizontalAlignment.Left;

        o.Children.Add(Ui.Kart(Ui.Dikey(12,
            metinGirdi,
            onayla), "Bilgilendirme metni"));

        // One card per visible file. dosyaId is copied to a local so each button's closure opens
        // its own file.
        foreach (var satir in durum)
        {
            var d = satir.Dosya;
            long dosyaId = d.Id;
            var satirlar = new List<KeyValuePair<string, object>>
            {
                new("Mahkeme / esas", (d.Metin("mahkeme_adi") + " " + d.Metin("esas_no")).Trim()),
                new("Aşama", d.Metin("tur") == "icra" && satir.Icra != null ? HkpArayuz.SecimRozeti(app, "icra_takip", "asama", satir.Icra["asama"]) : HkpArayuz.SecimRozeti(app, "dosya", "asama", d["asama"])),
                new("Son ara karar", satir.SonAraKarar != null
                    ? Tr.TarihBicim(satir.SonAraKarar["tarih_saat"]) + " — " + Tr.Kisalt(satir.SonAraKarar.Metin("ara_karar"), 200) : null),
                new("Sonraki duruşma", satir.Sonraki != null
                    ? Tr.TarihSaatBicim(satir.Sonraki["tarih_saat"]) + (!satir.Sonraki.Bos("yer_salon") ? " · " + satir.Sonraki.Metin("yer_salon") : string.Empty) : null),
                new("Onaylı özet", d.Metin("durum_ozeti").Trim().Length > 0
                    ? (object)(d.Metin("durum_ozeti") + " (" + Tr.TarihSaatBicim(d["ozet_onay_tarihi"]) + ")")
                    : Ui.Yazi("Yazılmamış — dosya kartından ekleyin", true, 12.5))
            };
            // The enforcement row adds the tracking number, the collected amount and the remaining
            // claim.
            if (satir.Icra != null)
                satirlar.Add(new("İcra", satir.Icra.Metin("takip_no") + " · tahsil " + Tr.ParaBicim(satir.Icra.Ondalik("tahsil_edilen")) + " · kalan " + Tr.ParaBicim(satir.Icra.Ondalik("kalan_alacak"))));
            var icerik = Ui.Dikey(10);
            // Files whose ozel_nitelikli flag is 1 get a warning above their details.
            if (d.Tam("ozel_nitelikli") == 1)
                icerik.Children.Add(Ui.Uyari("Özel nitelikli dosya: müvekkile yalnızca \"gelişme var, lütfen büroyu arayınız\" ifadesi gider.", "uyari"));
            icerik.Children.Add(Ui.TanimListesi(satirlar, 2));
            o.Children.Add(Ui.Kart(icerik, d.Metin("dosya_no") + " — " + d.Metin("konu"), Ui.Buton("Dosya", "hayalet", "arsiv",
                () => Gezgin.Ac("dosya", dosyaId))));
        }

        return new SayfaIcerigi(o, "Durum özeti — " + muvekkil.Metin("ad_soyad_unvan"))
        {
            Aksiyonlar =
            {
                Ui.Buton("Müvekkil kartı", "hayalet", "kullanici", () => Gezgin.Ac("muvekkil", muvekkilId)),
            }
        };
    }

    /// <summary>
    /// Ids are formatted with the invariant culture so that page parameters parse back to the same
    /// number.
    /// </summary>
    static readonly System.Globalization.CultureInfo Inv = System.Globalization.CultureInfo.InvariantCulture;

    /// <summary>
    /// Onaylanan metni müvekkil kaydına yazar, yaklaşan duruşmaları "müvekkil bilgilendirildi" olarak işaretler
    /// ve işlem kaydı düşer; hem Durum Özeti sayfası hem de dosya detayındaki hızlı işlem aynı yolu kullanır.
    /// </summary>
    public static bool MetniOnayla(Uygulama app, long muvekkilId, long? tekDosya, string metin)
    {
        // CRLF is normalized to LF before trimming, so the stored text splits cleanly on '\n'
        // later. Whitespace-only input is rejected.
        string temiz = (metin ?? string.Empty).Replace("\r\n", "\n").Trim();
        if (temiz.Length == 0) { app.Bildir("hata", "Gönderilecek metin boş olamaz."); return false; }
        // The client update, the hearing flags and the log entry are written together in one
        // transaction.
        app.Db.Islem(() =>
        {
            app.Db.Guncelle("muvekkil", new Kayit { ["son_bilgilendirme"] = Tr.Simdi(), ["son_bilgilendirme_metni"] = temiz }, muvekkilId);
            // The same DurumVerisi query and DosyaGorebilir filter the page used select the
            // hearings to flag, so a file the approved text never mentioned is not marked.
            foreach (var satir in Hkp.DurumVerisi(app, muvekkilId, tekDosya))
                if (satir.Sonraki != null && Hkp.DosyaGorebilir(app, satir.Dosya))
                    app.Db.Guncelle("durusma", new Kayit { ["muvekkil_bilgilendirildi"] = 1 }, satir.Sonraki.Id);
            // The log keeps the text shortened by Tr.Kisalt to 1500.
            app.KayitEkle("Bilgilendirme onayladı", "muvekkil", muvekkilId, Tr.Kisalt(temiz, 1500));
        });
        // After the transaction, the cache is cleared and the client change is announced, so other
        // open views can refresh.
        app.Motor.OnbellekTemizle();
        KayitIslemleri.Duyur("muvekkil", muvekkilId);
        app.Bildir("basari", "Durum özeti onaylandı ve kayda yazıldı. Aşağıdan WhatsApp, e-posta ya da A4 çıktı ile paylaşabilirsiniz.");
        return true;
    }

    /// <summary>
    /// Sends the stored approved text, never the on-screen draft. It does not change
    /// son_bilgilendirme.
    /// </summary>
    public static void EpostaGonder(Uygulama app, long muvekkilId)
    {
        var m = app.Bul("muvekkil", muvekkilId);
        string icerik = m?.Metin("son_bilgilendirme_metni") ?? string.Empty;
        // Stops with an error when the client is missing, no text is approved or there is no
        // address.
        if (m == null || icerik.Length == 0 || m.Bos("eposta"))
        { app.Bildir("hata", "Önce metni onaylayın; müvekkilin e-posta adresi kayıtlı olmalı."); return; }
        // The text goes through Tr.H before the <br> tags are inserted, so the added tags are not
        // processed by it. pre-line keeps the remaining line breaks.
        string govde = "<p style=\"white-space:pre-line\">" + Tr.H(icerik).Replace("\n", "<br>\n") + "</p>";
        // The subject uses the firma_adi setting; the ?? also covers a null return from Ayar.
        var sonuc = app.Posta.Gonder([m.Metin("eposta")],
            (app.Ayar("firma_adi", "Hukuk Bürosu") ?? "Hukuk Bürosu") + " — Dosya durum bilgilendirmesi",
            app.Posta.Sablon("Dosya durum bilgilendirmesi", govde), "muvekkil_bilgilendirme");
        // Both success and failure are logged, with the error text appended when one is given.
        app.KayitEkle("Bilgilendirme e-postası", "muvekkil", muvekkilId,
            (sonuc.Ok ? "Gönderildi: " : "Gönderilemedi: ") + m.Metin("eposta") + (!string.IsNullOrEmpty(sonuc.Hata) ? " — " + sonuc.Hata : string.Empty));
        // Gönderilemediyse e-posta ayarları hesabı kontrol etmenin uygun yeri.
        app.Bildir(sonuc.Ok ? "basari" : "uyari", sonuc.Ok
            ? "E-posta gönderildi: " + m.Metin("eposta")
            : !string.IsNullOrEmpty(sonuc.Hata) ? sonuc.Hata : "E-posta gönderilemedi; E-posta ayarlarını kontrol edin.");
    }

    /// <summary>
    /// Each '\n'-separated line of the text is passed to the box as a separate line under the
    /// client's salutation. A confidentiality note and two signature blocks follow.
    /// </summary>
    public static BelgeYazici Belge(Uygulama app, Kayit muvekkil, string metin)
    {
        var b = BelgeServisi.Yazici(app, "Dosya durum raporu", muvekkil.Metin("ad_soyad_unvan"), null, Saat.Bugun);
        b.Kutu("Sayın " + muvekkil.Metin("ad_soyad_unvan"), metin.Split('\n'));
        b.Not("Bu bilgilendirme avukat-müvekkil ilişkisi kapsamında ve yalnızca muhatabına yöneliktir; üçüncü kişilerle paylaşılmamalıdır.");
        b.Imzalar(new Imza("Avukat", "Av. " + app.Kimlik.KullaniciAdSoyad), new Imza("Tebellüğ eden"));
        return b;
    }
}
