/*
 * Builds the kapak hesabı page for one icra takip. It works out which takip to show from the page
 * parameters, runs Hkp.IcraHesap once for the chosen date, and shows summary cards, a detailed
 * döküm and, when money has been collected, a suggested transfer to the müvekkil. Dokum draws the
 * döküm on screen and DokumYaz writes it to the PDF; both build their rows from the shared helpers
 * OzetSatirlari, HarcSatirlari, DipNot and MahsupMetni, so changing a helper changes both outputs.
 * Changing the takip or the date rewrites b.Parametreler and calls b.Yenile, which rebuilds the
 * whole page instead of editing it. IslemisFaizYaz recalculates the interest and replaces the
 * takip's islemis_faiz kalem.
 */
using System.Windows;
using System.Windows.Controls;
using CY.Veri;
using CY.Arayuz;
using static CY.Arayuz.Ileti;
using static CY.Arayuz.Ui;

namespace HukukPusula;

/// <summary>Kapak hesabı (icracı avukatlığı): takip talebindeki alacak kalemleri + takipten bugüne kadar tüm ödemeler, mahsup sırası, hesap/faiz işleme haliyle ödenecek tutar ile müvekkile aktarılacak pay.</summary>
public static class KapakHesabiSayfasi
{
  /// <summary>
  /// Returns only the bar plus a message when no takip is found or the user may not view its dosya.
  /// Otherwise it returns a SayfaIcerigi with Yazdır and Takip kartı actions.
  /// </summary>
  public static object Ciz(CY.Veri.Uygulama app, CY.Veri.SayfaBaglami b)
  {
    // The takip id is resolved in this order: an explicit "takip" parameter, then "id" when the
    // page was opened from an icra_takip record, then the lowest-id takip of the dosya when opened
    // from a dosya. If none of these gives an id, takipId stays 0 and takip is null.
    var anaSayfa = Hkp.Metin(b.Al("v"));
    var takipId = b.AlTam("takip");
    if (takipId == 0 && anaSayfa == "icra_takip") takipId = b.AlTam("id");
    if (takipId == 0 && anaSayfa == "dosya") takipId = app.Db.DegerTam("SELECT id FROM icra_takip WHERE dosya_id = ? ORDER BY id LIMIT 1", b.AlTam("id"));
    // A missing or unparseable "tarih" parameter falls back to today.
    var tarih = Alan.TarihCoz(Hkp.Metin(b.Al("tarih"))) ?? Tr.Bugun();
    var takip = takipId != 0 ? app.Bul("icra_takip", takipId) : null;

    // Takip seçici (üstten, parametreli)
    var ogeler = new OrderedDictionary<long, string>();
    // Fills the selector with up to 1000 takips that are not closed, newest takip date first.
    foreach (var x in app.Listele("icra_takip", new Kosul { ["asama !="] = "kapandi" }, "takip_tarihi DESC", 1000))
      ogeler[x.Id] = x.Metin("takip_no") + " — " + x.Metin("borclu_ozet") + " (" + app.GorunumAdi("muvekkil", x.Tam("muvekkil_id")) + ")";
    // Adds the current takip when the filter or the limit left it out, such as a closed takip, so
    // the selector can still show it as selected.
    if (takip != null && !ogeler.ContainsKey(takipId)) ogeler[takipId] = takip.Metin("takip_no") + " — " + takip.Metin("borclu_ozet");
    var takipSec = Ui.Secim(null, HkpArayuz.Ogeler(ogeler), takip != null ? takipId.ToString(Inv) : null, "İcra takibi seçin…", false);
    takipSec.Width = 420;
    var tarihGirdi = HkpArayuz.TarihGirdisi(null, tarih, 150);
    // Clears every parameter, including "v" and "id", before it refreshes. After the reload the
    // takip is found only through "takip". With id 0 that parameter is not set, so the page opens
    // in its empty state.
    void Yukle(long id, string t)
    {
      b.Parametreler.Clear();
      if (id != 0) b.Parametreler["takip"] = id.ToString(Inv);
      b.Parametreler["tarih"] = t;
      b.Yenile();
    }
    // Reloads only when the selection differs from the takip already shown. A date change alone
    // does not reload from here.
    takipSec.Degisti += (_, _) => { var s = Cevir.Tam(takipSec.SeciliDeger); if (s != takipId) Yukle(s, HkpArayuz.TarihDegeri(tarihGirdi, tarih)); };
    // Hesapla reloads even when the takip is unchanged, so a date edited in tarihGirdi takes
    // effect.
    var cubuk = Kart(HkpArayuz.Cubuk(takipSec, Yazi("Hesap tarihi", true, 13), tarihGirdi, Buton("Hesapla", "ikincil", "hesap", () => Yukle(Cevir.Tam(takipSec.SeciliDeger), HkpArayuz.TarihDegeri(tarihGirdi, tarih)))));

    if (takip == null)
      return Dikey(16, cubuk,
        Kart(Bos("Kapak hesabı için bir icra takibi seçin.", "hesap", Buton("İcra takipleri", "ikincil", "cekic", () => Gezgin.Liste("icra_takip")))));
    // The view permission is checked only when the takip has a dosya_id. A takip with no dosya is
    // shown without this check.
    if (!takip.Bos("dosya_id") && !Hkp.DosyaGorebilir(app, app.Bul("dosya", takip.Tam("dosya_id"))))
      return Dikey(16, cubuk, Uyari("Bu takibin dosyasını görüntüleme yetkiniz yok.", "hata"));

    // This single result r feeds the cards, the döküm and the transfer section. The buttons below
    // keep the tarih of this render.
    var r = Hkp.IcraHesap(app, takip, app.Kalemler("icra_takip", takipId), tarih, takipId);
    var liste = Dikey(16, cubuk);
    foreach (var uy in r.Uyarilar) liste.Children.Add(Uyari(uy, "uyari"));

    // Özet kartları
    liste.Children.Add(Izgara(new UIElement[] {
      Istatistik("Takip tutarı", Tr.ParaBicim(r.TakipTutari), "belge", "mavi", "Asıl: " + Tr.ParaBicim(r.Asil)),
      Istatistik("Takip sonrası faiz", Tr.ParaBicim(r.TakipSonrasiFaiz), "yuzde", "turuncu", Hkp.Etiket(Hkp.FaizTurleri, r.FaizTuru)),
      Istatistik("Tahsil edilen", Tr.ParaBicim(r.TahsilEdilen), "cuzdan", "yesil", r.Mahsuplar.Count + " tahsilat"),
      Istatistik("Kalan alacak", Tr.ParaBicim(r.KalanAlacak), "hesap", "kirmizi", Tr.TarihBicim(r.HesapTarihi) + " itibarıyla") }, 4, 16, 200));

    var kapak = Dikey(14,
      TanimListesi(BilgiCiftleri(app, takip, r).Select(c => new KeyValuePair<string, object?>(c.Etiket, c.Deger)), 2));
    foreach (var el in Dokum(app, takip, r)) kapak.Children.Add(el);
    // Both write buttons appear only for users with write permission on icra_takip.
    if (app.Kimlik.Izin("icra_takip", "yaz"))
    {
      var dugmeler = new List<UIElement> { Buton("Bu hesabı takip kartına işle", "ana", "kaydet", () =>
      {
        // Writes the calculation first, then logs it, notifies the user, announces the change and
        // refreshes. The refresh comes last so the page shows the stored state.
        Hkp.IcraYenile(app, takipId, tarih);
        app.KayitEkle("guncelle", "icra_takip", takipId, "Kapak hesabı " + Tr.TarihBicim(tarih) + " itibarıyla takibe işlendi");
        app.Bildir("basari", "Kapak hesabı " + Tr.TarihBicim(tarih) + " itibarıyla takip kartına işlendi.");
        KayitIslemleri.Duyur("icra_takip", takipId);
        b.Yenile();
      }) };
      // The interest button appears only when a positive pre-takip interest was calculated. Its
      // label and question depend on whether the takip already has an işlemiş faiz kalem, in which
      // case it is replaced, or not, in which case one is added.
      if (r.OncesiToplam > 0)
      {
        var soru = r.IslemisFaiz > 0 ? "Takip talebindeki işlemiş faiz kalemi (" + Tr.ParaBicim(r.IslemisFaiz) + ") hesaplanan tutarla (" + Tr.ParaBicim(r.OncesiToplam) + ") değiştirilsin mi?"
          : "Hesaplanan takip öncesi faiz, işlemiş faiz kalemi olarak takibe eklensin mi?";
        dugmeler.Add(Buton((r.IslemisFaiz > 0 ? "İşlemiş faizi hesaplananla güncelle (" : "Takip öncesi faizi kalem olarak ekle (") + Tr.ParaBicim(r.OncesiToplam) + ")", "ikincil", "ekle",
          () => { if (Sor(soru, "İşlemiş faiz")) { IslemisFaizYaz(app, takip, tarih); KayitIslemleri.Duyur("icra_takip", takipId); b.Yenile(); } }));
      }
      kapak.Children.Add(HkpArayuz.Dugmeler(dugmeler.ToArray()));
    }
    liste.Children.Add(Kart(kapak, "Alacak ve faiz dökümü"));

    // Tahsilat varsa müvekkile aktarım önerisi
    if (r.TahsilEdilen > 0)
    {
      // The transfer section is built only when something has been collected.
      var a = Hkp.MuvekkileAktarilacak(app, takip, r);
      // Any Kime value other than the two listed is shown as "avukata ait".
      var alinan = a.Kime switch { "muvekkile" => "müvekkile ait", "yari_yariya" => "yarı yarıya", _ => "avukata ait" };
      var aktarimKart = Dikey(10,
        TanimListesi(new[] {
          new KeyValuePair<string, object?>("Tahsil edilen", Tr.ParaBicim(r.TahsilEdilen)),
          new KeyValuePair<string, object?>("Vekâlet ücreti payı (" + alinan + ")", "− " + Tr.ParaBicim(a.VekaletPayi)),
          new KeyValuePair<string, object?>("Başarı primi (sözleşmeden)", "− " + Tr.ParaBicim(a.Prim)),
          new KeyValuePair<string, object?>("Daha önce aktarılan", "− " + Tr.ParaBicim(a.Aktarilan)),
          new KeyValuePair<string, object?>("Müvekkile aktarılacak (öneri)", HkpArayuz.Kalin(Tr.ParaBicim(a.Oneri))) }, 2),
        HkpArayuz.Not("Tahsilattan masraf payına düşen " + Tr.ParaBicim(a.MasrafPayi) + ", masraflar müvekkil avansından karşılandıysa müvekkilin avans hesabına alacak yazılmalıdır."));
      // The button needs a positive suggested amount and write permission on tahsilat.
      if (a.Oneri > 0 && app.Kimlik.Izin("tahsilat", "yaz"))
      {
        var dosyaId = takip.TamVeyaNull("dosya_id"); var muvekkilId = takip.TamVeyaNull("muvekkil_id");
        aktarimKart.Children.Add(HkpArayuz.Dugmeler(Buton("Müvekkile aktarım kaydı oluştur", "ikincil", "gonder", () =>
        {
          // Opens a prefilled new tahsilat form and refreshes the page only when YeniKayit returns
          // a record.
          if (Gezgin.YeniKayit("tahsilat", new { tur = "muvekkile_aktarim", icra_takip_id = takipId, dosya_id = dosyaId, muvekkil_id = muvekkilId, brut_tutar = a.Oneri, odeme_sekli = "havale_eft" }) != null) b.Yenile();
        })));
      }
      liste.Children.Add(Kart(aktarimKart, "Müvekkile aktarım"));
    }
    return new CY.Arayuz.SayfaIcerigi(liste, "Kapak hesabı — " + takip.Metin("takip_no"))
    {
      Aksiyonlar =
      {
        Buton("Yazdır", "hayalet", "yazdir", () =>
        {
          // Reloads the takip at click time and recalculates, so the PDF reflects changes made
          // since this render. It falls back to the captured record if the lookup returns null.
          // The date is still the render's tarih.
          var t = app.Bul("icra_takip", takipId) ?? takip;
          var hesap = Hkp.IcraHesap(app, t, app.Kalemler("icra_takip", takipId), tarih, takipId);
          // Uses the calculation date as the document date, or today if tarih does not convert.
          var y = BelgeServisi.Yazici(app, "İcra kapak hesabı", t.Metin("takip_no") + " · " + t.Metin("borclu_ozet"), null, Cevir.Tarih(tarih) ?? Saat.Bugun);
          y.TanimTablosu(BilgiCiftleri(app, t, hesap).Select(c => (c.Etiket, c.Deger)), 2);
          DokumYaz(y, app, t, hesap);
          DisaAktar.Pdf(app, y, "Kapak hesabı - " + t.Metin("takip_no") + " - " + tarih);
        }),
        Buton("Takip kartı", "hayalet", "cekic", () => Gezgin.Ac("icra_takip", takipId))
      }
    };
  }

  /// <summary>
  /// The invariant culture keeps ids in parameters and day counts free of culture-specific
  /// formatting.
  /// </summary>
  private static readonly System.Globalization.CultureInfo Inv = System.Globalization.CultureInfo.InvariantCulture;

  /// <summary>
  /// The screen's TanimListesi and the PDF's TanimTablosu share these label/value pairs. The
  /// dairesi and esas parts are trimmed so a missing part leaves no stray space. The TCKN/VKN in
  /// parentheses appears only when the field is filled.
  /// </summary>
  public static List<(string Etiket, string? Deger)> BilgiCiftleri(CY.Veri.Uygulama app, CY.Veri.Kayit t, IcraHesabi r) =>
    new()
    {
      ("Takip no", t.Metin("takip_no")), ("İcra dairesi / esas", (t.Metin("icra_dairesi") + " " + t.Metin("esas_no")).Trim()),
      ("Alacaklı", app.GorunumAdi("muvekkil", t.Tam("muvekkil_id"))),
      ("Borçlu", t.Metin("borclu_ozet") + (t.Bos("borclu_tckn_vkn") ? "" : " (" + t.Metin("borclu_tckn_vkn") + ")")),
      ("Takip türü", Hkp.Etiket(Hkp.TakipTurleri, t.Metin("takip_turu"))), ("Takip / hesap tarihi", Tr.TarihBicim(r.TakipTarihi) + " / " + Tr.TarihBicim(r.HesapTarihi))
    };

  /// <summary>Hesaplanan takip öncesi faizi, varsa eski işlemiş faiz kaleminin yerine kalem olarak takibe yazar.</summary>
  public static void IslemisFaizYaz(CY.Veri.Uygulama app, CY.Veri.Kayit takip, string tarih)
  {
    // Checks the permission again here because the method is public and can be called without the
    // button that guards it.
    if (!app.Kimlik.Izin("icra_takip", "yaz")) { app.Bildir("hata", "Bu işlem için yetkiniz yok. Yöneticinizle görüşün."); return; }
    var r = Hkp.IcraHesap(app, takip, app.Kalemler("icra_takip", takip.Id), tarih, takip.Id);
    // Writes nothing when there is no pre-takip interest. This happens when no asıl kalem has an
    // interest start date before the takip date.
    if (r.OncesiToplam <= 0) { app.Bildir("uyari", "Takip öncesi faiz hesaplanacak kalem yok (asıl alacak kaleminde faiz başlangıcı takip tarihinden önce olmalı)."); return; }
    // Drops every existing islemis_faiz kalem, so running this again replaces the kalem instead of
    // adding another. For example, kalems asıl 10,000 and islemis_faiz 500 with OncesiToplam 620
    // are saved as asıl 10,000 and islemis_faiz 620.
    var kalemler = app.Kalemler("icra_takip", takip.Id).Where(k => k.Metin("kalem_turu") != "islemis_faiz").ToList();
    // The new kalem is marked faiz_isleyecek_mi = 0, so the interest kalem itself is flagged as
    // not bearing interest.
    kalemler.Add(new CY.Veri.Kayit { ["kalem_turu"] = "islemis_faiz", ["aciklama"] = "Hesaplanan takip öncesi faiz (" + Hkp.Etiket(Hkp.FaizTurleri, r.FaizTuru) + ")",
      ["tutar"] = r.OncesiToplam, ["faiz_isleyecek_mi"] = 0 });
    HkpArayuz.Dene(app, () =>
    {
      // Saves an empty main Kayit together with the full kalem list under the takip's id. The
      // success notice is reached only after Kaydet returns, and both run inside HkpArayuz.Dene.
      app.Kaydet("icra_takip", new CY.Veri.Kayit(), takip.Id, kalemler);
      app.Bildir("basari", "İşlemiş faiz kalemi " + Tr.ParaBicim(r.OncesiToplam) + " olarak takibe yazıldı" + (r.IslemisFaiz > 0 ? " (önceki: " + Tr.ParaBicim(r.IslemisFaiz) + ")." : "."));
    });
  }

  private static string P(decimal x) => Tr.ParaBicim(x);
  /// <summary>
  /// Produces five rows read from Odenen and Kalanlar under the keys asil, faiz, feri, vekalet and
  /// masraf. The faiz row adds pre-takip and post-takip interest into a single debt figure. Both
  /// outputs total these rows for their Toplam line.
  /// </summary>
  private static List<(string Taraf, decimal Karsilik, decimal Odenen, decimal Kalan)> OzetSatirlari(IcraHesabi r) => new()
  {
    ("Asıl alacak", r.Asil, r.Odenen["asil"], r.Kalanlar["asil"]),
    ("İşlemiş + takip sonrası faiz", r.IslemisFaiz + r.TakipSonrasiFaiz, r.Odenen["faiz"], r.Kalanlar["faiz"]),
    ("Ferî alacaklar (çek tazminatı, komisyon, protesto…)", r.Feri, r.Odenen["feri"], r.Kalanlar["feri"]),
    ("Vekâlet ücreti", r.Vekalet, r.Odenen["vekalet"], r.Kalanlar["vekalet"]),
    ("Masraf ve harçlar", r.ToplamMasraf, r.Odenen["masraf"], r.Kalanlar["masraf"])
  };
  /// <summary>
  /// The total row must stay last: Dokum takes the final element as the table footer. The rate
  /// labels read the settings with 0.5 and 2 as the second argument.
  /// </summary>
  private static List<(string Etiket, string Deger)> HarcSatirlari(CY.Veri.Uygulama app, IcraHesabi r) => new()
  {
    ("Peşin harç (takip tutarı × %" + Tr.SayiKisa(app.SektorAyarOndalik("pesin_harc_orani", 0.5m), 3) + ")", P(r.PesinHarc)),
    ("Tahsil harcı (" + Hkp.Etiket(Hkp.HarcKademeleri, r.HarcKademesi) + ", %" + Tr.SayiKisa(r.TahsilHarciOrani, 2) + ")", P(r.TahsilHarci)),
    ("Ödenecek tahsil harcı (peşin harç mahsuplu)", P(r.OdenecekTahsilHarci)),
    ("Cezaevi harcı (%" + Tr.SayiKisa(app.SektorAyarOndalik("cezaevi_harci_orani", 2m), 2) + ")", P(r.CezaeviHarci)),
    ("Tam ödemede borçludan istenecek toplam", P(r.BorcluToplam))
  };
  /// <summary>
  /// The note states the interest formula used. For example, 10,000 at 24 % for 30 days gives
  /// 10,000 × 0.24 × 30 / 365 = 197.26.
  /// </summary>
  private static string DipNot(IcraHesabi r) => "Vekâlet ücreti: " + r.VekaletAciklama +
    ". Faiz: anapara × yıllık oran × gün / 365, oran değişim tarihlerinde dönemlere bölünerek hesaplanmıştır. Harç oranları program ayarlarından gelir; " +
    "güncel Harçlar Kanunu tarifesiyle karşılaştırın. Bu döküm bilgi amaçlıdır; icra dairesinin dosya hesabı esastır.";
  /// <summary>
  /// Joins each bucket's label and amount with " · ", giving one line per tahsilat that shows where
  /// the payment went.
  /// </summary>
  private static string MahsupMetni(Mahsup m) => string.Join(" · ", m.Dagilim.Select(d => Hkp.Etiket(Hkp.KovaAdlari, d.Key) + ": " + P(d.Value)));

  /// <summary>Ekran dökümü; PDF tarafı aynı satırları <see cref="DokumYaz"/> ile alır.</summary>
  public static List<UIElement> Dokum(CY.Veri.Uygulama app, CY.Veri.Kayit t, IcraHesabi r)
  {
    var liste = new List<UIElement>();
    // Each section is a level-3 heading stacked above its content.
    void BolumEkle(string baslik, UIElement icerik) => liste.Add(Dikey(8, Baslik(baslik, 3), icerik));
    // Reads the kalems from storage again instead of from r, so the table lists the stored kalems.
    var kalemler = app.Kalemler("icra_takip", t.Id);
    // Ends with the takip tutarı as a footer row and shows "Alacak kalemi yok." when the takip has
    // no kalems.
    BolumEkle("Takip talebindeki alacak kalemleri", Tablo(
      new[] { new TabloSutunu("Kalem", false, "1.3*"), new TabloSutunu("Açıklama", false, "2*"), new TabloSutunu("Faiz başlangıcı"), new TabloSutunu("Faiz işler"), new TabloSutunu("Tutar", true) },
      kalemler.Select(k => new object[] { Hkp.Etiket(Hkp.KalemTurleri, k.Metin("kalem_turu")), k.Metin("aciklama"), Tr.TarihBicim(k["faiz_baslangic"]), k.Tam("faiz_isleyecek_mi") == 1 ? "Evet" : "Hayır", P(k.Ondalik("tutar")) }).ToList(),
      new object[] { "Takip tutarı", null!, null!, null!, P(r.TakipTutari) }, null, "Alacak kalemi yok."));
    // Shown only when pre-takip interest was calculated. Every period runs from the kalem's start
    // date to the takip date.
    if (r.Oncesi.Count > 0)
      BolumEkle("Takip öncesi faiz (öneri)", Tablo(
        new[] { new TabloSutunu("Kalem", false, "2*"), new TabloSutunu("Dönem", false, "1.6*"), new TabloSutunu("Anapara", true), new TabloSutunu("Faiz", true) },
        r.Oncesi.Select(o => new object[] { o.Aciklama, Tr.TarihBicim(o.Bas) + " – " + Tr.TarihBicim(r.TakipTarihi), P(o.Tutar), P(o.Faiz) }).ToList(),
        new object[] { "Toplam (takip talebindeki işlemiş faiz: " + P(r.IslemisFaiz) + ")", null!, null!, P(r.OncesiToplam) }));
    BolumEkle("Takip sonrası faiz (" + Hkp.Etiket(Hkp.FaizTurleri, r.FaizTuru) + ")", Tablo(
      new[] { new TabloSutunu("Dönem", false, "2*"), new TabloSutunu("Gün", true), new TabloSutunu("İşleyen anapara", true), new TabloSutunu("Yıllık oran", true), new TabloSutunu("Faiz", true) },
      r.Segmentler.Select(s => new object[] { Tr.TarihBicim(s.Bas) + " – " + Tr.TarihBicim(s.Bit), s.Gun.ToString(Inv), P(s.Anapara), "%" + Tr.SayiKisa(s.Oran, 2), P(s.Faiz) }).ToList(),
      new object[] { "Takip sonrası faiz", null!, null!, null!, P(r.TakipSonrasiFaiz) }, null, "Faiz işleyen dönem yok."));
    // When a payment leaves an excess, the row shows the excess on a second line.
    if (r.Mahsuplar.Count > 0) BolumEkle("Kısmi tahsilatların mahsubu (TBK 100)", Tablo(
      new[] { new TabloSutunu("Tarih"), new TabloSutunu("Tahsilat", true), new TabloSutunu("Mahsup", false, "4*", 0, true) },
      r.Mahsuplar.Select(m => new object[] { Tr.TarihBicim(m.Tarih), P(m.Tutar), m.Fazla > 0 ? HkpArayuz.IkiSatir(MahsupMetni(m), null, false, HkpArayuz.Eksi("Fazla: " + P(m.Fazla))) : Yazi(MahsupMetni(m), false, 12.5, false, true) }).ToList()));
    var ozet = OzetSatirlari(r);
    BolumEkle("Kapak hesabı — " + Tr.TarihBicim(r.HesapTarihi) + " itibarıyla", Tablo(
      new[] { new TabloSutunu("Kalem", false, "3*"), new TabloSutunu("Borç", true), new TabloSutunu("Tahsil edilen", true), new TabloSutunu("Kalan", true) },
      ozet.Select(o => new object[] { o.Taraf, P(o.Karsilik), P(o.Odenen), P(o.Kalan) }).ToList(),
      new object[] { "Toplam", P(ozet.Sum(o => o.Karsilik)), P(ozet.Sum(o => o.Odenen)), P(ozet.Sum(o => o.Kalan)) }));
    var harc = HarcSatirlari(app, r);
    // All harç rows but the last go in the body, and the final total row becomes the footer.
    liste.Add(Tablo(new[] { new TabloSutunu("Harç ve toplam", false, "3*"), new TabloSutunu("Tutar", true) },
      harc.Take(harc.Count - 1).Select(h => new object[] { h.Etiket, h.Deger }).ToList(), new object[] { harc[^1].Etiket, harc[^1].Deger }));
    liste.Add(HkpArayuz.Not(DipNot(r)));
    return liste;
  }

  /// <summary>Yazıcıya aynı hesap dökümü (ekrandaki tablolarla birebir).</summary>
  public static void DokumYaz(CY.Belge.BelgeIcerigi b, CY.Veri.Uygulama app, CY.Veri.Kayit t, IcraHesabi r)
  {
    // Writes the same sections as Dokum to the document. In each call below, the column-index
    // array matches the columns Dokum flags with true.
    var kalemler = app.Kalemler("icra_takip", t.Id);
    b.Bolum("Takip talebindeki alacak kalemleri");
    var kalemSatirlari = kalemler.Select(k => new[] { Hkp.Etiket(Hkp.KalemTurleri, k.Metin("kalem_turu")), k.Metin("aciklama"), Tr.TarihBicim(k["faiz_baslangic"]), k.Tam("faiz_isleyecek_mi") == 1 ? "Evet" : "Hayır", P(k.Ondalik("tutar")) }).ToList();
    // The printed table gets a placeholder row in place of Dokum's empty-table text.
    if (kalemSatirlari.Count == 0) kalemSatirlari.Add(new[] { "Alacak kalemi yok.", "", "", "", "" });
    BelgeServisi.TabloYaz(b, new[] { "Kalem", "Açıklama", "Faiz başlangıcı", "Faiz işler", "Tutar" }, kalemSatirlari,
      new[] { 4 }, new[] { "**Takip tutarı**", "", "", "", "**" + P(r.TakipTutari) + "**" });
    if (r.Oncesi.Count > 0)
    {
      b.Bolum("Takip öncesi faiz (öneri)");
      BelgeServisi.TabloYaz(b, new[] { "Kalem", "Dönem", "Anapara", "Faiz" }, r.Oncesi.Select(o => new[] { o.Aciklama, Tr.TarihBicim(o.Bas) + " – " + Tr.TarihBicim(r.TakipTarihi), P(o.Tutar), P(o.Faiz) }), new[] { 2, 3 },
        new[] { "**Toplam (takip talebindeki işlemiş faiz: " + P(r.IslemisFaiz) + ")**", "", "", "**" + P(r.OncesiToplam) + "**" });
    }
    b.Bolum("Takip sonrası faiz (" + Hkp.Etiket(Hkp.FaizTurleri, r.FaizTuru) + ")");
    var faizSatirlari = r.Segmentler.Select(s => new[] { Tr.TarihBicim(s.Bas) + " – " + Tr.TarihBicim(s.Bit), s.Gun.ToString(Inv), P(s.Anapara), "%" + Tr.SayiKisa(s.Oran, 2), P(s.Faiz) }).ToList();
    // Same placeholder approach as for the kalem table when no interest period exists.
    if (faizSatirlari.Count == 0) faizSatirlari.Add(new[] { "Faiz işleyen dönem yok.", "", "", "", "" });
    BelgeServisi.TabloYaz(b, new[] { "Dönem", "Gün", "İşleyen anapara", "Yıllık oran", "Faiz" }, faizSatirlari, new[] { 1, 2, 3, 4 }, new[] { "**Takip sonrası faiz**", "", "", "", "**" + P(r.TakipSonrasiFaiz) + "**" });
    if (r.Mahsuplar.Count > 0)
    {
      b.Bolum("Kısmi tahsilatların mahsubu (TBK 100)");
      BelgeServisi.TabloYaz(b, new[] { "Tarih", "Tahsilat", "Mahsup" },
        r.Mahsuplar.Select(m => new[] { Tr.TarihBicim(m.Tarih), P(m.Tutar), MahsupMetni(m) + (m.Fazla > 0 ? " · **Fazla: " + P(m.Fazla) + "**" : "") }), new[] { 1 });
    }
    var ozet = OzetSatirlari(r);
    b.Bolum("Kapak hesabı — " + Tr.TarihBicim(r.HesapTarihi) + " itibarıyla");
    BelgeServisi.TabloYaz(b, new[] { "Kalem", "Borç", "Tahsil edilen", "Kalan" },
      ozet.Select(o => new[] { o.Taraf, P(o.Karsilik), P(o.Odenen), P(o.Kalan) }), new[] { 1, 2, 3 },
      new[] { "**Toplam**", "**" + P(ozet.Sum(o => o.Karsilik)) + "**", "**" + P(ozet.Sum(o => o.Odenen)) + "**", "**" + P(ozet.Sum(o => o.Kalan)) + "**" });
    // Passes all harç rows, including the final total, as one block instead of separating the
    // footer as Dokum does.
    b.Toplamlar(HarcSatirlari(app, r));
    b.Not(DipNot(r));
  }
}
