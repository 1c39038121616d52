/*
 * Renders a law office's client-facing and internal documents onto a BelgeYazici: fee agreements,
 * receipts, deadline sheets, enforcement forms, client statements, an advance request letter, an
 * activity report and a data-protection notice. Each public method takes the writer, the record
 * the document is about and the Uygulama. It reads related rows and settings through the Uygulama
 * and then calls the writer's section methods (boxes, definition tables, tables, totals, notes,
 * signatures) in the order the sections appear. Most amounts are printed from stored fields. The
 * client statement and the activity report total their own rows. The private helpers only format
 * values, and the culture field is the only shared state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CY.Arayuz;
using CY.Belge;
using CY.Veri;

namespace HukukPusula;

public static class HkpBelgeler
{
    /// <summary>
    /// Builds a fee agreement. It loads the client and the optional case file, turns the fee type
    /// into one sentence, and collects the numbered articles. It then writes the two party boxes,
    /// the articles, the optional instalment table, the closing note and the signatures. The client
    /// id is read without an emptiness check, unlike the file id.
    /// </summary>
    public static void UcretSozlesmesi(BelgeYazici b, Kayit kayit, Uygulama app)
    {
        var muvekkil = app.Bul("muvekkil", kayit.Tam("muvekkil_id"));
        // The file link is optional. When dosya_id is empty, article 1 carries no file reference.
        var dosya = kayit.Bos("dosya_id") ? null : app.Bul("dosya", kayit.Tam("dosya_id"));
        var buro = app.Ayar("firma_adi", "") ?? "";
        // Chooses the fee wording from ucret_turu. Any other value, including an empty one, falls
        // to the plain fixed-fee text built from toplam_ucret. The "nispi" branch prints the
        // stored toplam_ucret next to the value and the rate and does not multiply them itself.
        var ucret = kayit.Metin("ucret_turu") switch
        {
            "nispi" => $"Dava değeri olan {P(kayit["dava_degeri"])} üzerinden %{Tr.SayiKisa(kayit["nispi_oran"], 2)} oranında, toplam {P(kayit["toplam_ucret"])}",
            "maktu_arti_basari" => $"Maktu {P(kayit["maktu_tutar"])} ve davanın lehe sonuçlanması hâlinde müvekkil lehine hükmedilen/tahsil edilen değerin %{Tr.SayiKisa(kayit["basari_primi_orani"], 2)}'i oranında başarı primi (tahmini toplam {P(kayit["toplam_ucret"])})",
            "saatlik" => $"Saati {P(kayit["saatlik_ucret"])} üzerinden çalışılan süre kadar (tahmini {Tr.SayiKisa(kayit["tahmini_saat"], 1)} saat, {P(kayit["toplam_ucret"])})",
            "aylik_danismanlik" => $"Aylık {P(kayit["aylik_ucret"])} sürekli danışmanlık ücreti",
            _ => $"Maktu {P(kayit["toplam_ucret"])}",
        };
        // Decides who receives the attorney fee awarded against the other side. The default text
        // matches "avukata" but leaves out the article reference.
        var karsiVekalet = kayit.Metin("karsi_vekalet_kime") switch
        {
            "muvekkile" => "müvekkile ait olacaktır",
            "yari_yariya" => "taraflar arasında yarı yarıya paylaşılacaktır",
            "avukata" => "avukata ait olacaktır (Av. K. 164/5)",
            _ => "avukata ait olacaktır",
        };
        // List order is article order, because numbering comes from the index. Article 1 appends
        // the file number, then ", court" and " docket" only when each field is filled. For
        // example, a file with a court but no docket number gives "(file, court)".
        var maddeler = new List<string>
        {
            $"Konu: Müvekkil, {(DoluVeyaVarsayilan(kayit.Metin("konu"), "aşağıda belirtilen iş"))}" +
                (dosya != null ? $" ({dosya.Metin("dosya_no")}{(dosya.Bos("mahkeme_adi") ? "" : ", " + dosya.Metin("mahkeme_adi"))}{(dosya.Bos("esas_no") ? "" : " " + dosya.Metin("esas_no"))})" : "") + " işinin takibi için avukatı vekil tayin etmiştir.",
            $"Ücret: {ucret}. Ücrete KDV {(kayit.Tam("kdv_dahil_mi") == 1 ? "dahildir" : "dahil değildir; yasal KDV ayrıca ödenir")}. Müvekkil tevkifat sorumlusu ise gelir vergisi stopajını keserek vergi dairesine yatırır.",
            "Ödeme: Ücret aşağıdaki taksit planına göre ödenir. Vadesinde ödenmeyen taksit için avukat, Avukatlık Kanunu hükümleri çerçevesinde haklarını saklı tutar.",
            "Yargılama giderleri: Harç, tebligat, bilirkişi, keşif ve yol giderleri ücrete dahil değildir; müvekkil tarafından masraf avansı olarak ödenir. Avukat avansın kullanımını hesap ekstresiyle bildirir.",
            $"Karşı taraf vekâlet ücreti: Mahkemece karşı taraf aleyhine hükmedilen vekâlet ücreti {karsiVekalet}.",
            $"Sınırlar: Kararlaştırılan ücret Avukatlık Asgari Ücret Tarifesinden az olamaz{(kayit.Ondalik("tarife_alt_sinir") > 0 ? $" (tarife ücreti: {P(kayit["tarife_alt_sinir"])})" : "")}; yüzde olarak kararlaştırılan ücret dava değerinin %25'ini aşamaz (Av. K. 164).",
            $"Süre: {(!kayit.Bos("baslangic_tarihi") ? Tr.TarihBicim(kayit["baslangic_tarihi"]) : Tr.TarihBicim(kayit["sozlesme_tarihi"]))}" +
                (kayit.Bos("bitis_tarihi") ? " tarihinden işin sonuçlanmasına kadar" : " – " + Tr.TarihBicim(kayit["bitis_tarihi"])) + " geçerlidir. Azil ve istifa hâlinde Av. K. 174 hükümleri uygulanır.",
            "Kişisel veriler: Avukat, müvekkile ait kişisel verileri 6698 sayılı KVKK ve meslek sırrı kuralları çerçevesinde yalnızca işin takibi amacıyla işler.",
        };
        // Special terms become one extra, final article only when the text has something other
        // than whitespace. The trimmed text is stored.
        if (kayit.Metin("ozel_sartlar").Trim().Length > 0)
        {
            maddeler.Add($"Özel şartlar: {kayit.Metin("ozel_sartlar").Trim()}");
        }

        // When both tax settings are empty, the joined and trimmed string is exactly "V.D.". The
        // next line tests for that value to drop the tax line.
        var vergiBilgisi = ((app.Ayar("firma_vergi_dairesi", "") ?? "") + " V.D. " + (app.Ayar("firma_vergi_no", "") ?? "")).Trim();
        // Each box drops empty lines with Where. The bold name line always stays, because the "**"
        // markers alone make it non-empty even when the client is missing.
        b.Kutular(new KutuIcerigi("Avukat", new[] { "**" + buro + "**", app.Ayar("firma_adres", "") ?? "", vergiBilgisi == "V.D." ? "" : vergiBilgisi }.Where(x => x.Length > 0).ToArray()),
                   new KutuIcerigi("Müvekkil", new[] { "**" + (muvekkil?.Metin("ad_soyad_unvan")) + "**", muvekkil != null && !muvekkil.Bos("tckn_vkn") ? "TCKN/VKN: " + muvekkil.Metin("tckn_vkn") : "", muvekkil?.Metin("adres") ?? "" }.Where(x => x.Length > 0).ToArray()));

        // Articles are numbered from 1 in list order and justified.
        for (int n = 0; n < maddeler.Count; n++)
        {
            b.Paragraf($"**Madde {n + 1} —** {maddeler[n]}", Hiza.IkiYana);
        }

        // Instalments come from the items stored under this agreement's table and id. The whole
        // plan section is written only when there is at least one.
        var kalemler = app.Kalemler("ucret_sozlesmesi", kayit.Id);
        if (kalemler.Count > 0)
        {
            b.Bolum("Taksit planı");
            // n is captured by the Select lambda and increments as TabloYaz enumerates the rows,
            // so rows get 1, 2, 3 in enumeration order. The total below prints the stored
            // taksit_toplami, not a sum of these rows.
            int n = 1;
            BelgeServisi.TabloYaz(b, new[] { "#", "Vade", "Açıklama", "Tutar" },
                kalemler.Select(t => new[] { (n++).ToString(Inv), Tr.TarihBicim(t["vade_tarihi"]), t.Metin("aciklama"), P(t["tutar"]) }), new[] { 0, 3 });
            b.Toplamlar(("Toplam", P(kayit["taksit_toplami"])));
        }

        // The closing note dates the agreement from sozlesme_tarihi. The start date in the
        // duration article falls back to that same field.
        b.Not($"İşbu sözleşme {Tr.TarihBicim(kayit["sozlesme_tarihi"])} tarihinde iki nüsha olarak düzenlenmiş ve taraflarca okunarak imzalanmıştır. (Şablon metindir; büronun kendi sözleşme koşullarıyla gözden geçirilmelidir.)");
        b.Imzalar(new Imza("Avukat", buro), new Imza("Müvekkil", muvekkil?.Metin("ad_soyad_unvan")));
    }

    /// <summary>
    /// Returns s untrimmed when it has any non-whitespace character, and otherwise the default. For
    /// example, "  " gives the default and " x " stays " x ".
    /// </summary>
    private static string DoluVeyaVarsayilan(string s, string varsayilan) => s.Trim().Length > 0 ? s : varsayilan;

    /// <summary>
    /// Writes a receipt for one money movement. The direction flag flips the wording and the
    /// signature roles, and the KDV/withholding lines appear only when a self-employment receipt is
    /// required.
    /// </summary>
    public static void TahsilatFisi(BelgeYazici b, Kayit kayit, Uygulama app)
    {
        // The client is optional here. A missing client leaves ad as an empty string rather than
        // null.
        var muvekkil = kayit.Bos("muvekkil_id") ? null : app.Bul("muvekkil", kayit.Tam("muvekkil_id"));
        var ad = muvekkil?.Metin("ad_soyad_unvan") ?? "";
        var net = kayit.Ondalik("net_tahsil");
        var smm = kayit.Tam("smm_gerekli") == 1;
        // Two types count as money leaving the office. Every other type is treated as money
        // received.
        var odemeMi = kayit.Metin("tur") is "muvekkile_aktarim" or "avans_iadesi"; // kasadan ÇIKAN para
        // The box title addresses either the payee or the client, and the sentence ends "paid" or
        // "collected" to match. An empty odeme_sekli prints as cash. A missing description passes
        // null as the third argument.
        b.Kutu($"{(odemeMi ? "Ödenen: " : "Sayın ")}{ad}",
            Tr.TarihBicim(kayit["tarih"]) + $" tarihinde **{Hkp.Etiket(Hkp.TahsilatTurleri, kayit.Metin("tur"))}** olarak **{P(net)}** (yalnız {Tr.Yaziyla(net)}) " +
            $"{(kayit.Metin("odeme_sekli") is ""
                ? "nakit"
                : app.Goster("tahsilat", "odeme_sekli", kayit["odeme_sekli"]))} yoluyla " +
            $"{(odemeMi ? "ödenmiştir" : "tahsil edilmiştir")}.",
            kayit.Bos("aciklama") ? null : $"Açıklama: {kayit.Metin("aciklama")}");

        // The document number row is always present. The file and enforcement rows are added only
        // when those links are filled. The table is written in one column.
        var rows = new List<(string, string)> { ("Belge no", kayit.Metin("tahsilat_no")) };
        if (!kayit.Bos("dosya_id")) { rows.Add(("Dosya", app.GorunumAdi("dosya", kayit.Tam("dosya_id")))); }
        if (!kayit.Bos("icra_takip_id")) { rows.Add(("İcra takibi", app.GorunumAdi("icra_takip", kayit.Tam("icra_takip_id")))); }
        b.TanimTablosu(rows, 1);

        // Gross comes first and net last. KDV and withholding sit between them only when
        // smm_gerekli is 1, with withholding shown after a minus sign. Every figure is a stored
        // field, so nothing is recomputed here.
        var ozet = new List<(string, string)> { ("Brüt tutar", P(kayit["brut_tutar"])) };
        if (smm)
        {
            ozet.Add(($"KDV (%{Tr.SayiKisa(kayit["kdv_orani"], 2)})", P(kayit["kdv_tutari"])));
            ozet.Add(($"Stopaj (%{Tr.SayiKisa(kayit["stopaj_orani"], 2)})", "− " + P(kayit["stopaj_tutari"])));
        }
        ozet.Add(("Net", P(kayit["net_tahsil"])));
        b.Toplamlar(ozet.ToArray());
        // With smm, the note shows the e-SMM number and date, or a bold "not yet issued" when
        // esmm_no is empty. Without smm, it says KDV and withholding do not apply.
        b.Not(smm ? "e-Serbest Meslek Makbuzu: " + (kayit.Bos("esmm_no") ? "**henüz düzenlenmedi**" : "**" + kayit.Metin("esmm_no") + "** (" + Tr.TarihBicim(kayit["esmm_tarihi"]) + ")") + ". Bu fiş bilgi amaçlıdır; vergi belgesi yerine geçmez."
            : "Bu tahsilat serbest meslek kazancı değildir; KDV ve stopaj uygulanmaz.");

        var buro = app.Ayar("firma_adi", "") ?? "";
        // For outgoing money the office signs as payer and the client as receiver. For incoming
        // money the client pays and the record's creating user signs as collector.
        b.Imzalar(new Imza("Ödeyen", odemeMi ? buro : ad), new Imza(odemeMi ? "Teslim alan" : "Tahsil eden", odemeMi ? ad : app.KullaniciAdi(kayit.TamVeyaNull("olusturan_id"))));
    }


    /// <summary>
    /// Prints a deadline calculation sheet: case and legal basis on the left, the start and
    /// computed dates on the right, numbered reasoning lines, an optional manual override note, the
    /// two-person check table and two signatures.
    /// </summary>
    public static void SureHesap(BelgeYazici b, Kayit kayit, Uygulama app)
    {
        var dosya = app.Bul("dosya", kayit.Tam("dosya_id"));
        // Without a linked definition, the basis row reads as a deadline set by the judge instead
        // of a law, article and amount.
        var tanim = kayit.Bos("sure_tanimi_id") ? null : app.Bul("sure_tanimi", kayit.Tam("sure_tanimi_id"));
        var olay = app.Goster("sure_takip", "baslangic_olayi", kayit["baslangic_olayi"]);

        // The effective last day is shown bold, through Hkp.TarihGunlu, only when gecerli_son_gun
        // is filled. The computed last day is always printed.
        b.IkiSutun(
            sol => sol.TanimTablosu(new[] {
                ("Dosya", dosya != null ? app.GorunumAdi("dosya", dosya) : ""),
                ("Mahkeme / esas", ((dosya?.Metin("mahkeme_adi") ?? "") + " " + (dosya?.Metin("esas_no") ?? "")).Trim()),
                ("Süre", kayit.Metin("sure_adi")),
                ("Dayanak", tanim != null ? Hkp.Etiket(Hkp.Kanunlar, tanim.Metin("kanun")) + " md. " + tanim.Metin("madde") + " — " + tanim.Tam("miktar") + " " + Hkp.EtiketVeyaBos(Hkp.SureBirimleri, tanim.Metin("birim")) : "Hâkim tarafından verilen süre") }, 1),
            sag => sag.TanimTablosu(new[] {
                ("Başlangıç", olay + ": " + Tr.TarihBicim(kayit["baslangic_tarihi"])),
                ("Hesaplanan son gün", Tr.TarihBicim(kayit["hesaplanan_son_gun"])),
                ("Geçerli son gün", kayit.Bos("gecerli_son_gun") ? "" : "**" + Hkp.TarihGunlu(kayit.Metin("gecerli_son_gun")) + "**"),
                ("Durum", Hkp.Etiket(Hkp.SureDurumlari, kayit.Metin("durum"))) }, 1));

        // The stored reasoning splits on newline, empty lines are dropped and the rest are
        // numbered from 1. For example, "a\n\nb" gives "1. a" and "2. b".
        var gerekce = kayit.Metin("hesap_gerekcesi").Split('\n').Where(a => a.Length > 0).ToList();
        b.Kutu("Hesap gerekçesi", gerekce.Select((a, i) => $"{i + 1}. {a}"));
        // A manual last day adds a note pairing that date with its stated reason.
        if (!kayit.Bos("manuel_son_gun"))
        {
            b.Not("Elle girilen son gün: " + Tr.TarihBicim(kayit["manuel_son_gun"]) + " — gerekçe: " + kayit.Metin("manuel_gerekce"));
        }

        // The approval row names the approver and the approval time only when kontrol_onayi is 1.
        // Otherwise it shows a bold pending marker.
        b.TanimTablosu(new[] {
            ("Sorumlu", app.KullaniciAdi(kayit.TamVeyaNull("sorumlu"))),
            ("Kontrol eden (dört göz)", app.KullaniciAdi(kayit.TamVeyaNull("kontrol_eden"))),
            ("Onay", kayit.Tam("kontrol_onayi") == 1 ? "Onaylandı — " + app.KullaniciAdi(kayit.TamVeyaNull("onaylayan")) + ", " + Tr.TarihSaatBicim(kayit["onay_tarihi"]) : "**ONAY BEKLİYOR**") }, 1);

        b.Not("Hesap HMK 92-93 (başlangıç günü sayılmaz, karşılık gelen gün, tatil kaydırma) ve adli tatil (HMK 102-104, CMK 331, İYUK 61) kurallarıyla program tarafından yapılmıştır; tebliğ tarihi ve tatil tablosu avukatça doğrulanmalıdır.");

        b.Imzalar(new Imza("Sorumlu", app.KullaniciAdi(kayit.TamVeyaNull("sorumlu"))), new Imza("Kontrol eden", app.KullaniciAdi(kayit.TamVeyaNull("kontrol_eden"))));
    }

    /// <summary>
    /// The enforcement figures are computed first with Hkp.IcraHesap from the record's items,
    /// today's date and the record id. The header table goes in two columns, and
    /// KapakHesabiSayfasi.DokumYaz then writes the breakdown from that result.
    /// </summary>
    public static void KapakHesabi(BelgeYazici b, Kayit kayit, Uygulama app)
    {
        var h = Hkp.IcraHesap(app, kayit, app.Kalemler("icra_takip", kayit.Id), Tr.Bugun(), kayit.Id);
        b.TanimTablosu(new[] { ("Takip no", kayit.Metin("takip_no")), ("İcra dairesi / esas", (kayit.Metin("icra_dairesi") + " " + kayit.Metin("esas_no")).Trim()),
            ("Alacaklı", app.GorunumAdi("muvekkil", kayit.Tam("muvekkil_id"))), ("Borçlu", kayit.Metin("borclu_ozet")),
            ("Takip türü", Hkp.EtiketVeyaBos(Hkp.TakipTurleri, kayit.Metin("takip_turu"))), ("Takip tarihi", Tr.TarihBicim(kayit["takip_tarihi"])) }, 2);
        KapakHesabiSayfasi.DokumYaz(b, app, kayit, h);
    }

    /// <summary>
    /// Builds an enforcement request form: creditor and attorney boxes, the proceeding details, the
    /// parties table, the claim items with totals, and the request note.
    /// </summary>
    public static void TakipTalebi(BelgeYazici b, Kayit kayit, Uygulama app)
    {
        var muvekkil = app.Bul("muvekkil", kayit.Tam("muvekkil_id"));
        // Parties linked to this proceeding come in id order. "borclu" and "kefil" get fixed
        // labels, and any other capacity uses the field's display value.
        var rows = app.Listele("taraf", new Kosul { ["icra_takip_id"] = kayit.Id }, "id ASC", null)
            .Select(t => new[] { t.Metin("sifat") == "borclu" ? "Borçlu" : t.Metin("sifat") == "kefil" ? "Kefil" : app.Goster("taraf", "sifat", t["sifat"]), t.Metin("ad_soyad_unvan"), t.Metin("tckn_vkn"), t.Metin("adres") }).ToList();
        // With no party rows, a single debtor row is built from the summary fields stored on the
        // proceeding itself.
        if (rows.Count == 0)
        {
            rows.Add(["Borçlu", kayit.Metin("borclu_ozet"), kayit.Metin("borclu_tckn_vkn"), kayit.Metin("borclu_adres")]);
        }

        // Contractual interest appends its annual rate to the interest label. That label is reused
        // in the request note.
        var faiz = Hkp.Etiket(Hkp.FaizTurleri, kayit.Metin("faiz_turu"));
        if (kayit.Metin("faiz_turu") == "sozlesmeli")
        {
            faiz += $" (yıllık %{Tr.SayiKisa(kayit["sozlesme_faiz_orani"], 2)})";
        }

        // Picks the newest valid power of attorney for this client by tarih descending, limited to
        // one. When there is none, the attorney box shows a bold warning line in its place.
        var vekaletname = app.Listele("vekaletname", new Kosul { ["muvekkil_id"] = kayit.Tam("muvekkil_id"), ["durum"] = "gecerli" }, "tarih DESC", 1).FirstOrDefault();
        // The "TCKN/VKN: " line is never empty, so it stays even without a client. The MERSIS line
        // appears only when mersis_no is filled.
        b.Kutular(
            new KutuIcerigi("Alacaklı", new[] { "**" + (muvekkil?.Metin("ad_soyad_unvan")) + "**", "TCKN/VKN: " + muvekkil?.Metin("tckn_vkn"), muvekkil != null && !muvekkil.Bos("mersis_no") ? "MERSİS: " + muvekkil.Metin("mersis_no") : "", muvekkil?.Metin("adres") ?? "" }.Where(x => x.Length > 0).ToArray()),
            new KutuIcerigi("Alacaklı vekili", new[] { app.Ayar("firma_adi", "") ?? "", app.Ayar("firma_adres", "") ?? "", vekaletname != null ? "Vekâletname: " + vekaletname.Metin("noter") + " " + Tr.TarihBicim(vekaletname["tarih"]) + " / " + vekaletname.Metin("yevmiye_no") : "**Geçerli vekâletname kaydı yok**" }.Where(x => x.Length > 0).ToArray()));

        b.TanimTablosu(new[] { ("İcra dairesi", kayit.Metin("icra_dairesi")), ("Takip türü", Hkp.EtiketVeyaBos(Hkp.TakipTurleri, kayit.Metin("takip_turu"))),
            ("Dayanak", (app.Goster("icra_takip", "dayanak", kayit["dayanak"]) + " " + kayit.Metin("dayanak_no")).Trim()),
            ("Vade", Tr.TarihBicim(kayit["vade_tarihi"])), ("Faiz", faiz), ("Takip tarihi", Tr.TarihBicim(kayit["takip_tarihi"])) }, 2);

        b.Bolum("Borçlu ve kefiller");
        BelgeServisi.TabloYaz(b, new[] { "Sıfat", "Ad / ünvan", "TCKN / VKN", "Adres" }, rows, Array.Empty<int>());
        b.Bolum("Alacak kalemleri");
        // Each claim item shows its type label, description, interest start date and amount. An
        // empty list gets a one-cell placeholder row.
        var kalemler = app.Kalemler("icra_takip", kayit.Id)
            .Select(k => new[] { Hkp.Etiket(Hkp.KalemTurleri, k.Metin("kalem_turu")), k.Metin("aciklama"), Tr.TarihBicim(k["faiz_baslangic"]), P(k["tutar"]) }).ToList();
        if (kalemler.Count == 0)
        {
            kalemler.Add(["Alacak kalemi yok."]);
        }

        BelgeServisi.TabloYaz(b, new[] { "Kalem", "Açıklama", "Faiz başlangıcı", "Tutar" }, kalemler, new[] { 3 });
        // Both totals are stored fields: the claim amount and the computed advance fee.
        b.Toplamlar(("Takip tutarı", P(kayit["takip_tutari"])), ("Peşin harç (hesaplanan)", P(kayit["pesin_harc"])));
        b.Not($"Talep: Yukarıdaki alacağın, takip tarihinden itibaren işleyecek {Tr.TrKucuk(faiz)}, masraf ve vekâlet ücretiyle birlikte tahsili için ödeme emri gönderilmesi. Bu form UYAP Avukat Portalı'na veri girişini kolaylaştırmak için hazırlanmıştır; program UYAP'a otomatik gönderim yapmaz.");
    }

    /// <summary>
    /// Passes any value through Cevir.Ondalik and formats it with the lira sign via Tr.ParaBicim.
    /// </summary>
    private static string P(object? x) => Tr.ParaBicim(Cevir.Ondalik(x), "₺");

    /// <summary>
    /// Removes plain spaces only, then cuts the text into groups of four joined by single spaces. A
    /// 26-character value gives (26+3)/4 = 7 groups, the last with 2 characters. An empty value
    /// gives an empty string.
    /// </summary>
    private static string IbanGruplu(string iban)
    {
        var temiz = iban.Replace(" ", "", StringComparison.Ordinal);
        return string.Join(" ", Enumerable.Range(0, (temiz.Length + 3) / 4).Select(n => temiz.Substring(n * 4, Math.Min(4, temiz.Length - n * 4))));
    }

    /// <summary>
    /// Here the record is the client, so id is the client id. It builds three sections: the expense
    /// advance account, the fee account and enforcement collections. It writes them under a summary
    /// box showing both running balances.
    /// </summary>
    public static void MuvekkilEkstresi(BelgeYazici b, Kayit kayit, Uygulama app)
    {
        var id = kayit.Id;
        var bugun = Tr.Bugun();

        // 1) Masraf avansı hesabı.
        var hareketler = new List<(string Tarih, string Belge, string Aciklama, decimal Tutar)>();
        // Advances received add their gross amount, and advance refunds subtract it.
        foreach (var t in app.Listele("tahsilat", new Kosul { ["muvekkil_id"] = id, ["tur"] = new[] { "masraf_avansi", "avans_iadesi" } }, "tarih ASC", null))
        {
            var giris = t.Metin("tur") == "masraf_avansi";
            hareketler.Add((t.Metin("tarih"), t.Metin("tahsilat_no"), giris ? "Masraf avansı alındı" : "Avans iadesi", giris ? t.Ondalik("brut_tutar") : -t.Ondalik("brut_tutar")));
        }

        // Expenses marked to be charged to the client subtract their amount, except those the
        // client paid directly.
        foreach (var m in app.Listele("masraf", new Kosul { ["muvekkil_id"] = id, ["muvekkile_yansit"] = 1, ["odeyen !="] = "muvekkil_dogrudan" }, "tarih ASC", null))
        {
            hareketler.Add((m.Metin("tarih"), m.Metin("masraf_no"), Hkp.Etiket(Hkp.MasrafTurleri, m.Metin("tur")) + " · " + app.GorunumAdi("dosya", m.Tam("dosya_id")) + (m.Bos("aciklama") ? "" : " — " + m.Metin("aciklama")), -m.Ondalik("tutar")));
        }

        var avansBakiye = 0m;
        var avansRows = new List<IReadOnlyList<string>>();
        // Entries sort by the raw date string with ordinal comparison. OrderBy is stable, so
        // same-day advances and refunds stay ahead of expenses. For example, an advance of 5000
        // then an expense of 1200 shows balances 5000 and 3800. Negative amounts move to the
        // expense column as positive figures.
        foreach (var h in hareketler.OrderBy(h => h.Tarih, StringComparer.Ordinal))
        {
            avansBakiye += h.Tutar;
            avansRows.Add([Tr.TarihBicim(h.Tarih), h.Belge, Tr.Kisalt(h.Aciklama, 90), h.Tutar > 0 ? P(h.Tutar) : "", h.Tutar < 0 ? P(-h.Tutar) : "", P(avansBakiye)]);
        }

        // 2) Ücret hesabı.
        var ucretHareketler = new List<(string Tarih, string Belge, string Aciklama, decimal Ucret, decimal Odenen)>();
        // Instalments of every fee agreement belonging to this client, in due-date order. Each one
        // raises the fee owed.
        foreach (var t in app.Db.Satirlar("SELECT t.vade_tarihi, t.tutar, t.aciklama, s.sozlesme_no FROM ucret_taksit t JOIN ucret_sozlesmesi s ON s.id = t.ucret_sozlesmesi_id WHERE s.muvekkil_id = ? ORDER BY t.vade_tarihi", id))
        {
            ucretHareketler.Add((t.Metin("vade_tarihi"), t.Metin("sozlesme_no"), "Ücret taksiti" + (t.Bos("aciklama") ? "" : " — " + t.Metin("aciklama")), t.Ondalik("tutar"), 0m));
        }

        // Billed, billable time entries are grouped by invoice date. Each date becomes one row
        // with the entry count, summed rounded hours and summed amount.
        foreach (var t in app.Db.Satirlar("SELECT fatura_tarihi, COUNT(*) AS n, SUM(yuvarlanmis_saat) AS saat, SUM(tutar) AS tutar FROM zaman_kaydi WHERE muvekkil_id = ? AND faturalandi = 1 AND faturalanabilir = 1 GROUP BY fatura_tarihi ORDER BY fatura_tarihi", id))
        {
            ucretHareketler.Add((t.Metin("fatura_tarihi"), "Zaman kaydı", "Faturalanan saatlik çalışma (" + Tr.SayiBicim(t.Ondalik("saat"), 2) + " saat, " + t.Tam("n") + " kayıt)", t.Ondalik("tutar"), 0m));
        }

        // Collections whose type is in Hkp.UcretTurleri count as paid. The e-SMM number is added
        // when present.
        foreach (var t in app.Listele("tahsilat", new Kosul { ["muvekkil_id"] = id, ["tur"] = Hkp.UcretTurleri }, "tarih ASC", null))
        {
            ucretHareketler.Add((t.Metin("tarih"), t.Metin("tahsilat_no"), Hkp.EtiketVeyaBos(Hkp.TahsilatTurleri, t.Metin("tur")) + " tahsilatı" + (t.Bos("esmm_no") ? "" : " · e-SMM " + t.Metin("esmm_no")), 0m, t.Ondalik("brut_tutar")));
        }

        var ucretBakiye = 0m;
        var ucretRows = new List<IReadOnlyList<string>>();
        // The balance grows by fee minus paid. A fee row dated after today, by a positive
        // Hkp.Kars, is marked not yet due.
        foreach (var h in ucretHareketler.OrderBy(h => h.Tarih, StringComparer.Ordinal))
        {
            ucretBakiye += h.Ucret - h.Odenen;
            ucretRows.Add([Tr.TarihBicim(h.Tarih) + (Hkp.Kars(h.Tarih, bugun) > 0 && h.Ucret > 0 ? " (vadesi gelmedi)" : ""), h.Belge, h.Aciklama, h.Ucret != 0 ? P(h.Ucret) : "", h.Odenen != 0 ? P(h.Odenen) : "", P(ucretBakiye)]);
        }

        // 3) İcra tahsilatları ve aktarımlar — avukatın tahsil ettiği para.
        var icraRows = app.Listele("tahsilat", new Kosul { ["muvekkil_id"] = id, ["tur"] = new[] { "icra_tahsilati", "muvekkile_aktarim", "karsi_vekalet_ucreti" } }, "tarih ASC", null)
            .Select(t => new[]
            {
                Tr.TarihBicim(t["tarih"]), t.Metin("tahsilat_no"),
                Hkp.EtiketVeyaBos(Hkp.TahsilatTurleri, t.Metin("tur")) + (t.Bos("icra_takip_id") ? "" : " · " + app.GorunumAdi("icra_takip", t.Tam("icra_takip_id"))),
                P(t["brut_tutar"]),
            }).ToList();

        // Joins the tax id and the tax office with " · ". When both are empty the line becomes
        // empty and the Where below drops it.
        var ust = ((!kayit.Bos("tckn_vkn") ? "TCKN/VKN: " + kayit.Metin("tckn_vkn") : "")
                  + (kayit.Bos("vergi_dairesi") ? "" : " · " + kayit.Metin("vergi_dairesi") + " V.D.")).Trim();
        // The third figure, the fee that is already due, comes from Hkp.UcretAlacagi and not from
        // the rows built above.
        b.Kutular(new KutuIcerigi("Müvekkil", new[] { "**" + kayit.Metin("ad_soyad_unvan") + "**", ust, kayit.Metin("adres") }.Where(x => x.Length > 0).ToArray()),
            new KutuIcerigi("Özet (" + Tr.TarihBicim(bugun) + ")",
                "Masraf avansı bakiyesi: **" + P(avansBakiye) + "**",
                "Ücret bakiyesi (tüm taksitler): **" + P(ucretBakiye) + "**",
                "Vadesi gelmiş ücret: **" + P(Hkp.UcretAlacagi(app, id)) + "**"));

        b.Bolum("Masraf avansı hesabı");
        // An empty table still gets one placeholder row.
        if (avansRows.Count == 0) { avansRows.Add(["Hareket yok."]); }
        BelgeServisi.TabloYaz(b, new[] { "Tarih", "Belge", "Açıklama", "Avans", "Masraf / iade", "Bakiye" }, avansRows, new[] { 3, 4, 5 });

        b.Bolum("Avukatlık ücreti hesabı (brüt)");
        if (ucretRows.Count == 0) { ucretRows.Add(["Ücret sözleşmesi ya da tahsilat yok."]); }
        BelgeServisi.TabloYaz(b, new[] { "Tarih / vade", "Belge", "Açıklama", "Ücret", "Ödenen", "Bakiye" }, ucretRows, new[] { 3, 4, 5 });

        // The enforcement section is written only when such collections exist.
        if (icraRows.Count > 0)
        {
            b.Bolum("İcra tahsilatları ve müvekkile aktarımlar");
            BelgeServisi.TabloYaz(b, new[] { "Tarih", "Belge", "Açıklama", "Tutar" }, icraRows, new[] { 3 });
        }

        b.Not("Bakiye pozitifse müvekkil lehine (kullanılmamış avans), negatifse büro lehinedir. Masraf makbuzlarının suretleri talep hâlinde verilir. Bu ekstre bilgi amaçlıdır.");
    }

    /// <summary>
    /// Writes a letter asking the client (this record) to top up the expense advance. It shows the
    /// current balance, a suggested amount, a due date seven days from today, the optional IBAN
    /// line and the latest expenses.
    /// </summary>
    public static void AvansTalep(BelgeYazici b, Kayit kayit, Uygulama app)
    {
        var id = kayit.Id;
        var bakiye = Hkp.AvansBakiyesi(app, id);

        var uyariEsigi = app.SektorAyarOndalik("avans_uyari_esigi", 1000m);
        // The suggestion is the larger of the configured amount and (threshold − balance), rounded
        // to the nearest hundred with halves away from zero. With a balance of −3250 and threshold
        // 1000: 4250/100 = 42.5, which gives 4300, and the larger value is 5000. With −7260: 8260
        // becomes 8300.
        var oneri = Math.Max(app.SektorAyarOndalik("avans_talep_tutari", 5000m),
            Math.Round((-bakiye + uyariEsigi) / 100m, 0, MidpointRounding.AwayFromZero) * 100m);
        // Uses the same expense filter as the statement, newest first and capped at 10.
        var son = app.Listele("masraf", new Kosul { ["muvekkil_id"] = id, ["muvekkile_yansit"] = 1, ["odeyen !="] = "muvekkil_dogrudan" }, "tarih DESC", 10);
        // Only open or pending files are named. Files flagged special-category show just their
        // number, without subject or docket.
        var dosyalar = app.Listele("dosya", new Kosul { ["muvekkil_id"] = id, ["durum"] = new[] { "acik", "beklemede" } }, "dosya_no ASC", null)
            .Select(d => d.Metin("dosya_no") + (d.Tam("ozel_nitelikli") == 1 ? "" : " (" + d.Metin("konu") + (d.Bos("esas_no") ? "" : ", " + d.Metin("esas_no")) + ")"))
            .ToList();
        // The payment sentence with the grouped IBAN is added only when the setting is non-empty.
        var iban = app.Ayar("firma_iban", "") ?? "";

        b.Kutu("Sayın " + kayit.Metin("ad_soyad_unvan"), k =>
        {
            k.Paragraf("Büromuzca takip edilen " + (dosyalar.Count > 0 ? string.Join(", ", dosyalar) : "dosyalarınız")
                + " için yapılan harç, tebligat, bilirkişi ve benzeri giderler sonucunda masraf avansı bakiyeniz **"
                + P(bakiye) + "** düzeyine düşmüştür.", Hiza.IkiYana);
            k.Paragraf("Dosyalarınızdaki işlemlerin aksamadan sürdürülebilmesi için **" + P(oneri) + "** (yalnız " + Tr.Yaziyla(oneri)
                + ") masraf avansının " + Tr.TarihBicim(Tr.TarihEkle(Tr.Bugun(), 7, "day")) + " tarihine kadar büromuza iletilmesini rica ederiz."
                + (iban.Length == 0 ? "" : " Ödemeyi **" + IbanGruplu(iban) + "** IBAN numaralı hesaba açıklamaya adınızı yazarak yapabilirsiniz."), Hiza.IkiYana);
            k.Paragraf("Masraf avansına KDV ve stopaj uygulanmaz; kullanılmayan kısım dosya sonunda iade edilir ya da mahsup edilir.", Hiza.IkiYana);
        });

        if (son.Count > 0)
        {
            b.Bolum("Son yapılan masraflar");
            BelgeServisi.TabloYaz(b, new[] { "Tarih", "Tür", "Dosya", "Tutar" },
                son.Select(m => new[] { Tr.TarihBicim(m["tarih"]), Hkp.Etiket(Hkp.MasrafTurleri, m.Metin("tur")), Tr.Kisalt(app.GorunumAdi("dosya", m.Tam("dosya_id")), 60), P(m["tutar"]) }), new[] { 3 });
        }

        b.Not("Bu yazı avukat-müvekkil ilişkisi kapsamında düzenlenmiştir. Ayrıntılı hesap ekstresi talep hâlinde gönderilir.");
        // The second signature block is intentionally left without a title.
        b.Imzalar(new Imza("Saygılarımızla", app.Ayar("firma_adi", "")), new Imza(""));
    }


    /// <summary>
    /// Lists time entries for this client under the access condition, totals hours and the billable
    /// amount, and prints gross, KDV, optional withholding and net from Hkp.MakbuzHesapla.
    /// </summary>
    public static void FaaliyetRaporu(BelgeYazici b, Kayit kayit, Uygulama app)
    {
        var id = kayit.Id;
        var bugun = Tr.Bugun();
        // Varsayılan: EN ESKİ faturalanmamış çalışmanın ayının 1'i → bugün; faturalanmamış yoksa son kayıtlar.
        var erisim = Hkp.ErisimKosulu(app, "dosya_id");
        // Finds the oldest billable entry that is not yet billed. That entry fixes where the
        // report starts.
        var enEski = app.Listele("zaman_kaydi", new Kosul { ["muvekkil_id"] = id, ["faturalanabilir"] = 1, ["faturalandi !="] = 1 }
            + erisim, "tarih ASC", 1).FirstOrDefault();
        var eskiTarih = enEski?.MetinVeyaNull("tarih") ?? bugun;
        // The first seven characters of the chosen date plus "-01" give day one of its month. A
        // date earlier than today starts from its own month, and otherwise the report starts at
        // today's month.
        var baslangic = (Hkp.Kars(eskiTarih, bugun) < 0 ? eskiTarih : bugun).Substring(0, 7) + "-01";
        // From that start, every unbilled entry is taken, billable or not, capped at 2000.
        var calismalar = app.Listele("zaman_kaydi", new Kosul { ["muvekkil_id"] = id, ["faturalandi !="] = 1, ["tarih >="] = baslangic } + erisim, "tarih ASC, id ASC", 2000);
        var baslik = "Henüz faturalanmamış çalışmalar (" + Tr.TarihBicim(baslangic) + " – " + Tr.TarihBicim(bugun) + ")";
        // With nothing unbilled, the report falls back to the 30 newest entries of any status.
        // They are reversed so the table still reads oldest first.
        if (calismalar.Count == 0)
        {
            calismalar = app.Listele("zaman_kaydi", new Kosul { ["muvekkil_id"] = id } + erisim, "tarih DESC, id DESC", 30);
            calismalar.Reverse();
            baslik = "Son çalışmalar (tümü faturalanmış)";
        }

        decimal toplamSaat = 0, faturalanacakSaat = 0, tutar = 0;
        // File labels are cached by id, so each file is looked up once. A missing file shows "—".
        // Special-category files hide their subject.
        var dosyaAdlari = new Dictionary<long, string>();
        var rows = new List<IReadOnlyList<string>>();
        foreach (var z in calismalar)
        {
            var dosyaID = z.Tam("dosya_id");
            if (!dosyaAdlari.TryGetValue(dosyaID, out var dosyaAd))
            {
                var d = app.Bul("dosya", dosyaID);
                dosyaAd = d == null ? "—" : d.Metin("dosya_no") + (d.Tam("ozel_nitelikli") == 1 ? "" : " · " + Tr.Kisalt(d.Metin("konu"), 40));
                dosyaAdlari[dosyaID] = dosyaAd;
            }
            var saat = z.Ondalik("yuvarlanmis_saat");
            var faturalanabilir = z.Tam("faturalanabilir") == 1;
            toplamSaat += saat;
            // All rows add to total hours. Only billable, unbilled rows add to billable hours and
            // to the amount, so in fallback mode the amount stays 0.
            if (faturalanabilir && z.Tam("faturalandi") != 1) { faturalanacakSaat += saat; tutar += z.Ondalik("tutar"); }
            rows.Add([Tr.TarihBicim(z["tarih"]), app.KullaniciAdi(z.TamVeyaNull("avukat")), dosyaAd, Hkp.EtiketVeyaBos(Hkp.ZamanIsTurleri, z.Metin("is_turu")) + " — " + z.Metin("aciklama"),
                Tr.SayiBicim(saat, 2), faturalanabilir ? P(z["saatlik_ucret"]) : "—", faturalanabilir ? P(z["tutar"]) : "Kapsam içi"]);
        }

        var kdv = app.SektorAyarOndalik("kdv_orani", 20m);
        // Withholding applies only when the client is marked as a withholding agent. Otherwise the
        // rate is 0 and its line is skipped.
        var stopaj = kayit.Tam("tevkifat_sorumlusu_mu") == 1 ? app.SektorAyarOndalik("stopaj_orani", 20m) : 0m;
        var makbuz = Hkp.MakbuzHesapla(tutar, kdv, stopaj);

        b.TanimTablosu(new[] { ("Müvekkil", kayit.Metin("ad_soyad_unvan")), ("Müvekkil no", kayit.Metin("muvekkil_no")), ("Kapsam", baslik),
            ("Düzenleme", Tr.TarihBicim(bugun)), ("Yuvarlama", "Süreler " + app.SektorAyarTam("yuvarlama_dk", 6) + " dakikalık birime yukarı yuvarlanmıştır.") }, 2);
        if (rows.Count == 0)
        {
            rows.Add(["Zaman kaydı yok."]);
        }
        BelgeServisi.TabloYaz(b, new[] { "Tarih", "Çalışan", "Dosya", "Yapılan iş", "Saat", "Saatlik ücret", "Tutar" }, rows, new[] { 4, 5, 6 });

        var satirlar = new List<(string, string)>
        {
            ("Toplam çalışma", Tr.SayiBicim(toplamSaat, 2) + " saat"),
            ("Faturalanacak çalışma", Tr.SayiBicim(faturalanacakSaat, 2) + " saat"),
            ("Ücret (brüt)", P(makbuz.Brut)),
            ("KDV (%" + Tr.SayiKisa(kdv, 2) + ")", P(makbuz.Kdv)),
        };
        if (stopaj > 0)
        {
            satirlar.Add(("Gelir vergisi stopajı (%" + Tr.SayiKisa(stopaj, 2) + ", GVK 94)", "− " + P(makbuz.Stopaj)));
        }
        satirlar.Add(("Ödenecek net tutar", P(makbuz.Net)));
        b.Toplamlar(satirlar.ToArray());
        b.Not("Bu döküm bilgi amaçlıdır; serbest meslek makbuzu ayrıca düzenlenir. \"Kapsam içi\" satırlar sözleşmedeki sabit ücret (ör. aylık danışmanlık) kapsamındadır ve ayrıca ücretlendirilmez.");
        b.Imzalar(new Imza(app.Ayar("firma_adi", "") ?? ""), new Imza("Müvekkil"));
    }

    /// <summary>
    /// Invariant culture, used for the instalment row numbers.
    /// </summary>
    private static readonly System.Globalization.CultureInfo Inv = System.Globalization.CultureInfo.InvariantCulture;

    /// <summary>
    /// Returns a filled square when selected and an empty square otherwise.
    /// </summary>
    internal static string Kutucuk(bool secili) => secili ? "■" : "□";

    /// <summary>
    /// Writes the data-protection notice with the office as controller, then a consent form whose
    /// check boxes and date come from the client record.
    /// </summary>
    public static void KvkkAydinlatma(BelgeYazici b, Kayit kayit, Uygulama app)
    {
        // Falls back to "Büromuz" when the office name setting is missing.
        var firma = app.Ayar("firma_adi", "Büromuz") ?? "Büromuz";
        var adres = (app.Ayar("firma_adres", "") ?? "").Trim();
        var eposta = (app.Ayar("firma_eposta", "") ?? "").Trim();
        var tel = (app.Ayar("firma_telefon", "") ?? "").Trim();
        // Joins address, phone and e-mail with " · ", dropping empty ones. The phone is formatted
        // only when present.
        var iletisim = string.Join(" · ", new[] { adres, tel.Length > 0 ? Tr.TelefonBicim(tel) : "", eposta }.Where(x => x.Length > 0));

        b.Kutu("Kişisel verilerin işlenmesine ilişkin aydınlatma metni", k =>
        {
            k.Paragraf("**Veri sorumlusu:** " + firma + (iletisim.Length > 0 ? " (" + iletisim + ")" : ""), Hiza.Sol);
            k.Paragraf("6698 sayılı Kişisel Verilerin Korunması Kanunu'nun 10. maddesi uyarınca, büromuzla kurduğunuz avukat-müvekkil ilişkisi kapsamında kişisel verilerinizin işlenmesine ilişkin sizi bilgilendiririz.", Hiza.IkiYana);
            k.Paragraf("**İşlenen veriler:** kimlik (ad soyad, T.C. kimlik / vergi no), iletişim (telefon, e-posta, adres), finans (IBAN, ücret ve masraf hareketleri), hukuki işlem (dosya, dava ve takip bilgileri, vekâletname) verileriniz; dosyanın niteliğine göre sağlık, ceza mahkûmiyeti ve güvenlik tedbirleri gibi **özel nitelikli** kişisel verileriniz.", Hiza.IkiYana);
            k.Paragraf("**İşleme amaçları:** avukatlık hizmetinin (danışmanlık, dava ve icra takibi) yürütülmesi, yargı mercileri ve icra dairelerindeki işlemlerin yapılması, ücret sözleşmesinin ifası, masraf ve tahsilatların hesaplanması, serbest meslek makbuzu ve vergi yükümlülüklerinin yerine getirilmesi, dosyanız hakkında tarafınıza bilgi verilmesi.", Hiza.IkiYana);
            k.Paragraf("**Hukuki sebepler:** sözleşmenin kurulması ve ifası, veri sorumlusunun hukuki yükümlülüğü ile bir hakkın tesisi, kullanılması veya korunması (KVKK md. 5/2-c, ç, e); özel nitelikli veriler için KVKK md. 6'daki şartlar ve gerektiğinde açık rızanız.", Hiza.IkiYana);
            k.Paragraf("**Aktarım:** verileriniz yalnızca işin gereği olarak mahkemeler, icra daireleri, savcılıklar, bilirkişiler, arabulucular, noterler ve kanunen yetkili kamu kurumlarıyla; mali yükümlülükler için mali müşavirimiz ve Gelir İdaresi ile paylaşılır. Avukatlık sır saklama yükümlülüğü saklıdır.", Hiza.IkiYana);
            k.Paragraf("**Toplama yöntemi ve saklama:** veriler sizden, vekâletname ve belgelerden, UYAP ve tebligat kayıtlarından elektronik ya da fiziki ortamda toplanır; dosyanın sona ermesinden sonra kanuni saklama ve zamanaşımı süreleri boyunca saklanıp ardından silinir, yok edilir ya da anonim hâle getirilir.", Hiza.IkiYana);
            k.Paragraf("**Haklarınız (KVKK md. 11):** verilerinizin işlenip işlenmediğini öğrenme, bilgi talep etme, amacına uygun kullanılıp kullanılmadığını öğrenme, aktarıldığı üçüncü kişileri bilme, eksik ya da yanlış işlenmişse düzeltilmesini, şartları oluşmuşsa silinmesini isteme, itiraz etme ve zararın giderilmesini talep etme. Başvurularınızı yukarıdaki iletişim bilgileriyle yazılı olarak iletebilirsiniz.", Hiza.IkiYana);
        });

        b.Kutu("Açık rıza ve iletişim izni beyanı", k =>
        {
            k.TanimTablosu(new[] { ("Müvekkil", kayit.Metin("ad_soyad_unvan")), ("T.C. / Vergi no", kayit.Metin("tckn_vkn")),
                ("Telefon", Tr.TelefonBicim(kayit.Metin("telefon"))), ("E-posta", kayit.Metin("eposta")) }, 2);
            // Each box is checked from the record: the notice box when a notice date exists, and
            // each consent box when its flag is 1.
            k.Paragraf(Kutucuk(!kayit.Bos("kvkk_aydinlatma_tarihi")) + "  Yukarıdaki aydınlatma metnini okudum ve bilgilendirildim.", Hiza.Sol);
            k.Paragraf(Kutucuk(kayit.Tam("acik_riza") == 1) + "  Dosyamın gerektirdiği ölçüde sağlık, ceza mahkûmiyeti gibi özel nitelikli kişisel verilerimin avukatlık hizmeti amacıyla işlenmesine açık rıza veriyorum.", Hiza.Sol);
            k.Paragraf(Kutucuk(kayit.Tam("whatsapp_bilgilendirme") == 1) + "  Dosyalarımın durumu hakkında WhatsApp üzerinden bilgilendirilmeyi kabul ediyorum (özel nitelikli dosyalarda yalnızca \"gelişme var, büroyu arayınız\" mesajı gönderilir).", Hiza.Sol);
            k.Paragraf(Kutucuk(kayit.Tam("eposta_bilgilendirme") == 1) + "  Dosya durum bilgilendirmelerinin e-posta adresime gönderilmesini kabul ediyorum.", Hiza.Sol);
            k.Not("Açık rızanızı ve iletişim izinlerinizi dilediğiniz zaman geri alabilirsiniz; geri alma geçmişteki işlemleri etkilemez. Bilgilendirme mesajları reklam ya da tanıtım içermez.");
            // Without a stored notice date, a blank date line is printed for filling in by hand.
            k.Paragraf(kayit.Bos("kvkk_aydinlatma_tarihi") ? "Tarih: ____ / ____ / ________" : "Kayıtlı aydınlatma tarihi: **" + Tr.TarihBicim(kayit["kvkk_aydinlatma_tarihi"]) + "**", Hiza.Sol);
        });

        b.Imzalar(new Imza("Müvekkil (ad soyad / kaşe)"), new Imza("Teslim alan", firma));
        b.Not("Bu metin bir şablondur; büronuzun KVKK uyum dokümanlarıyla karşılaştırarak kullanın. İmzalı formu tarayıp müvekkil kartına ekleyin ve aydınlatma tarihini kaydedin.");
    }
}
