/*
 * Builds the WPF pieces for the practice screens: small layout helpers (button rows, toolbars,
 * two-line cells, numbered step lists, a result card, a self-rebuilding border) and, on top of
 * them, summary sections for client, case, deadline, enforcement and fee-contract records plus
 * three dashboard panels. Each summary reads named fields from a Kayit and uses the Uygulama to
 * query related records. It stacks warnings, a grid of statistic cards and a button row
 * vertically, adding a button only when the current identity holds the matching permission or
 * role. Click handlers capture record ids in locals and hand navigation or printing to Gezgin. The
 * class keeps no fields; helpers that receive caller elements change their margin or alignment in
 * place before adding them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CY.Arayuz;
using CY.Belge;
using CY.Veri;

namespace HukukPusula
{
    /// <summary>
    /// Field-less static class, so every helper can be called again whenever a view is rebuilt
    /// without any setup or call order.
    /// </summary>
    public static class HkpArayuz
    {
        public static UIElement KalanRozet(string sonGun, string durum = "bekliyor")
        {
            // When Hkp.KalanBilgisi yields no value the method returns null rather than an
            // element, and IkiSatir's ek, SonucKutusu's rozet and Dugmeler all skip null, so
            // callers can pass the result straight through.
            var b = Hkp.KalanBilgisi(sonGun, durum);
            return b == null ? null : Ui.Rozet(b.Value.Metin, b.Value.Renk);
        }

        public static WrapPanel Dugmeler(params UIElement[] ogeler)
        {
            // Null entries are skipped so callers can pass conditional elements inline, and each
            // FrameworkElement's own margin is replaced by 8 on the right and bottom, which spaces
            // items along a row and between wrapped rows.
            var p = new WrapPanel { Orientation = Orientation.Horizontal };
            foreach (var o in ogeler)
            {
                if (o == null) continue;
                if (o is FrameworkElement fe) fe.Margin = new Thickness(0, 0, 8, 8);
                p.Children.Add(o);
            }
            return p;
        }

        // Yatay araç çubuğu: yazılar ortaya, diğer öğeler alta hizalanır
        public static WrapPanel Cubuk(params UIElement[] ogeler)
        {
            // Same null skipping as Dugmeler, but with 4 above and below and 10 on the right; when
            // items differ in height, text blocks sit in the vertical middle of the row while
            // every other control sits on its bottom edge.
            var p = new WrapPanel { Orientation = Orientation.Horizontal };
            foreach (var o in ogeler)
            {
                if (o == null) continue;
                if (o is FrameworkElement fe)
                {
                    fe.Margin = new Thickness(0, 4, 10, 4);
                    fe.VerticalAlignment = fe is TextBlock ? VerticalAlignment.Center : VerticalAlignment.Bottom;
                }
                p.Children.Add(o);
            }
            return p;
        }

        public static TextBlock Kalin(string metin)
        {
            return Ui.Yazi(metin, kalin: true);
        }

        // Kırmızı, kalın yazı (eksi değerler)
        public static TextBlock Eksi(string metin)
        {
            var t = Ui.Yazi(metin, kalin: true);
            // A resource reference instead of a fixed brush, so the text follows DangerBrush if
            // that resource is replaced while the element is shown.
            t.SetResourceReference(TextBlock.ForegroundProperty, "DangerBrush");
            return t;
        }

        // Bölüm içinde satır kaydırmalı yardımcı not (Ui.Ipucu ile aynı stil)
        public static TextBlock Not(string metin)
        {
            var t = Ui.Ipucu(metin);
            // Wrapping is switched on here so long notes inside a section break into lines instead
            // of widening the section.
            t.TextWrapping = TextWrapping.Wrap;
            return t;
        }

        // Tablo/panoda: üst yazı + soluk alt satır + isteğe bağlı ek öğe
        public static StackPanel IkiSatir(string ust, string alt, bool kalin = false, UIElement ek = null)
        {
            var p = new StackPanel();
            p.Children.Add(Ui.Yazi(ust, kalin: kalin));
            // The faint second line is added only when alt has visible text, so null or whitespace
            // gives a one-line panel, which is how PanoDurusmalar and PanoSureler use it when they
            // pass only an extra element.
            if (!string.IsNullOrWhiteSpace(alt))
            {
                var t = Ui.Yazi(alt, soluk: true, boyut: 11.5);
                // The ellipsis keeps long secondary text, such as a case display name, on one line
                // instead of making the row taller.
                t.TextTrimming = TextTrimming.CharacterEllipsis;
                p.Children.Add(t);
            }
            // The type test also filters null, which makes ek optional; a UIElement that is not a
            // FrameworkElement is not added.
            if (ek is FrameworkElement fe)
            {
                fe.Margin = new Thickness(0, 3, 0, 0);
                fe.HorizontalAlignment = HorizontalAlignment.Left;
                p.Children.Add(fe);
            }
            return p;
        }

        // Üst öğe (rozet) ve altında yazı
        public static StackPanel UstOge(UIElement ust, string alt, bool soluk = false)
        {
            var p = new StackPanel();
            // ust is optional in the same way, while the text line below is always added under it.
            if (ust is FrameworkElement fe)
            {
                fe.HorizontalAlignment = HorizontalAlignment.Left;
                p.Children.Add(fe);
            }
            var t = Ui.Yazi(alt, soluk: soluk, boyut: 12);
            t.Margin = new Thickness(0, 3, 0, 0);
            p.Children.Add(t);
            return p;
        }

        public static UIElement SecimRozeti(Uygulama app, string v, string alan, object deger)
        {
            // al may be null, which is why the colour lookup below uses ?. before touching
            // Renkler.
            var al = app.Varlik(v).Alan(alan);
            var anahtar = Cevir.Metin(deger);
            // An empty key returns a dash straight away, so empty values never reach the colour
            // lookup or app.Goster.
            if (anahtar.Length == 0) return Ui.Yazi("—", true, 13, false, true);
            // The colour class comes from the field's Renkler map by the text key, and a field
            // with no map or a key not in the map falls back to "gri"; the badge text itself comes
            // from app.Goster, not from the raw key.
            var sinif = al?.Renkler != null && al.Renkler.TryGetValue(anahtar, out var r) ? r : "gri";
            return Ui.Rozet(app.Goster(v, alan, deger), sinif);
        }

        // Numaralı adım listesi; UYARI ve SONUÇ satırları vurgulanır
        public static UIElement Adimlar(IEnumerable<string> adimlar)
        {
            var s = Ui.Dikey(5);
            var n = 0;
            // Blank and whitespace-only steps are filtered before counting, so numbering stays
            // consecutive: for "a", "", "b" the labels are "1." and "2.".
            foreach (var adim in adimlar.Where(x => x.Trim().Length > 0))
            {
                n++;
                var izgara = new Grid();
                // A fixed 24-unit column holds the number and the star column takes the remaining
                // width, so long step text wraps beside the number instead of under it.
                izgara.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(24) });
                izgara.ColumnDefinitions.Add(new ColumnDefinition());
                var sira = Ui.Yazi(n + ".", soluk: true, boyut: 12.5, kalin: false);
                izgara.Children.Add(sira);
                var metin = Ui.Yazi(adim, false, 12.5, false, true);
                // Ordinal comparison matches only the exact uppercase prefixes; both kinds become
                // semi-bold, and only UYARI also takes WarnBrush.
                if (adim.StartsWith("UYARI", StringComparison.Ordinal) ||
                    adim.StartsWith("SONUÇ", StringComparison.Ordinal))
                {
                    metin.FontWeight = FontWeights.SemiBold;
                    if (adim.StartsWith("UYARI", StringComparison.Ordinal))
                        metin.SetResourceReference(TextBlock.ForegroundProperty, "WarnBrush");
                }
                // Without this the text would sit in column 0, on top of the step number.
                Grid.SetColumn(metin, 1);
                izgara.Children.Add(metin);
                s.Children.Add(izgara);
            }
            return s;
        }

        // Büyük değerli sonuç kutusu: solda etiket/değer/rozet, sağda ek öğe
        public static Border SonucKutusu(string etiket, string deger, UIElement rozet, UIElement sag)
        {
            var izgara = new Grid();
            // Left column 1.2 star, a fixed 16-unit gap, right column 1 star: with 316 units
            // inside the padding, 300 are shared, giving the left about 164 and the right about
            // 136.
            izgara.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.2, GridUnitType.Star) });
            izgara.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(16) });
            izgara.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var sol = new StackPanel();
            sol.Children.Add(Ui.Yazi(etiket, true, 12, false, true));
            var degerG = new TextBlock
            {
                Text = deger,
                FontSize = 19,
                FontWeight = FontWeights.SemiBold,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 2, 0, 4)
            };
            degerG.SetResourceReference(TextBlock.ForegroundProperty, "TextBrush");
            sol.Children.Add(degerG);
            // The badge is optional because KalanRozet can return null, and left alignment stops
            // it stretching across the column.
            if (rozet is FrameworkElement rfe)
            {
                rfe.HorizontalAlignment = HorizontalAlignment.Left;
                sol.Children.Add(rfe);
            }
            izgara.Children.Add(sol);

            // sag is optional; the 16-unit gap column never gets content and only separates the
            // two sides.
            if (sag != null)
            {
                Grid.SetColumn(sag, 2);
                izgara.Children.Add(sag);
            }

            var kutu = new Border { Child = izgara, Padding = new Thickness(14, 12, 14, 12) };
            // The card look comes from the FlatCard style resource, the same one DosyaOzeti uses
            // for its summary box.
            kutu.SetResourceReference(FrameworkElement.StyleProperty, "FlatCard");
            return kutu;
        }

        // İşlemi çalıştırır; Hata olursa kullanıcıya bildirir
        public static bool Dene(Uygulama app, Action islem)
        {
            // Only exceptions of type Hata are caught and reported through app.Bildir with the
            // text from Hkp.HataMetni, then false is returned; any other exception reaches the
            // caller. true means islem finished without throwing.
            try
            {
                islem();
                return true;
            }
            catch (Hata h)
            {
                app.Bildir("hata", Hkp.HataMetni(h));
                return false;
            }
        }

        // Kendi içeriğini yeniden üretebilen yerel kutu
        public static Border Yerel(Func<Action, UIElement> uret)
        {
            var kap = new Border();
            Action yenile = null;
            // The lambda refers to itself through yenile, so yenile is declared null first and then
            // assigned. Whatever uret builds can call the action it receives to replace the
            // border's child with a fresh result. Only the Border is returned, so callers keep a
            // stable element while its content is rebuilt.
            yenile = () => { kap.Child = uret(yenile); };
            // The first call runs immediately, so the border already holds content when it is
            // returned.
            yenile();
            return kap;
        }

        // Tarih seçim kutusu; boş metin boş tarih olur
        public static TarihAlani TarihGirdisi(string etiket, string tarih, double genislik = 150)
        {
            // Null or empty text gives a null date; any other text is converted by Cevir.Tarih.
            DateTime? deger = string.IsNullOrEmpty(tarih) ? null : Cevir.Tarih(tarih);
            var alan = Ui.Tarih(etiket, deger);
            // Width defaults to 150 units unless the caller passes another value.
            alan.Width = genislik;
            return alan;
        }

        public static string TarihDegeri(TarihAlani g, string varsayilan = "")
        {
            // Reverse of TarihGirdisi: when no DateTime is chosen it returns varsayilan, empty by
            // default, and otherwise the text from Hkp.TarihMetni.
            return g.Deger is DateTime d ? Hkp.TarihMetni(d) : varsayilan;
        }

        // Sabit sözlük → seçim öğeleri
        public static IEnumerable<SecimOgesi> Ogeler(IEnumerable<KeyValuePair<string, string>> s)
        {
            // Select is lazy, so the items are created only when the returned sequence is
            // enumerated, and again on each enumeration.
            return s.Select(kv => new SecimOgesi(kv.Key, kv.Value));
        }

        public static IEnumerable<SecimOgesi> Ogeler(IEnumerable<KeyValuePair<long, string>> s)
        {
            // Invariant culture makes the key text independent of the current culture, so the same
            // number always gives the same key.
            return s.Select(kv => new SecimOgesi(kv.Key.ToString(CultureInfo.InvariantCulture), kv.Value));
        }

        // --- Kayıt özetleri ---

        public static UIElement MuvekkilOzeti(Kayit k, Uygulama app)
        {
            // The id is copied into a local that every click lambda below captures.
            var id = k.Id;
            // The threshold comes from the avans_uyari_esigi setting with 1000 as fallback; a
            // balance of 800 against 1000 makes the balance card red and its note "Eşik altında",
            // while 1000 or more makes it green.
            var esik = app.SektorAyarOndalik("avans_uyari_esigi", 1000m);
            var avans = k.Ondalik("masraf_bakiyesi");

            var dikey = Ui.Dikey(10);
            // When the information-notice date is empty, a warning is shown with a link that
            // prints the notice and consent form for this client.
            if (k.Bos("kvkk_aydinlatma_tarihi"))
            {
                var satir = Ui.Dikey(6, Ui.Uyari("KVKK aydınlatma tarihi girilmemiş. Müvekkile aydınlatma metni verilip tarihi kaydedilmelidir.", "uyari"),
                    Ui.Baglanti("Aydınlatma metni ve açık rıza formunu yazdır",
                        () => Gezgin.Yazdir("muvekkil", id, "kvkk-aydinlatma")));
                dikey.Children.Add(satir);
            }
            // Hkp.GecerliVekaletname is consulted only when acik_dosya is positive, so clients
            // with no open file never get this error.
            if (k.Tam("acik_dosya") > 0 && !Hkp.GecerliVekaletname(app, id))
            {
                dikey.Children.Add(Ui.Uyari(
                    "Açık dosyası olan bu müvekkil için geçerli vekâletname kaydı yok.", "hata"));
            }
            var vadesi = k.Ondalik("ucret_alacagi");
            // The balance card's colour and note use the same threshold test, and the fee
            // receivable card is orange only when a positive amount is due.
            dikey.Children.Add(Ui.Izgara(new UIElement[]
            {
                Ui.Istatistik("Açık dosya", Tr.SayiBicim(k["acik_dosya"], 0), "arsiv", "mavi", null,
                    () => Gezgin.Liste("dosya", new { muvekkil_id = id })),
                Ui.Istatistik("Masraf avansı bakiyesi", Tr.ParaBicim(avans), "cuzdan", avans < esik ? "kirmizi" : "yesil",
                    avans < esik ? $"Eşik altında ({Tr.ParaBicim(esik)})" : $"Eşik: {Tr.ParaBicim(esik)}"),
                Ui.Istatistik("Vadesi gelmiş ücret", Tr.ParaBicim(vadesi), "para", vadesi > 0 ? "turuncu" : "gri"),
                Ui.Istatistik("Son bilgilendirme", k.Bos("son_bilgilendirme") ? "—" : Tr.TarihBicim(k["son_bilgilendirme"]),
                    "mesaj", "mor")
            }, 2, 10, 0));

            // The statement and advance-request printouts are always offered; the buttons added
            // after them depend on permissions.
            var dugmeler = new List<UIElement>
            {
                Ui.Buton("Hesap ekstresi", "ikincil", "belge",
                    () => Gezgin.Yazdir("muvekkil", id, "muvekkil-ekstresi")),
                Ui.Buton("Avans talep yazısı", "hayalet", "posta",
                    () => Gezgin.Yazdir("muvekkil", id, "avans-talep"))
            };
            // Recording an advance payment opens a new tahsilat prefilled with this client and the
            // masraf_avansi type, and needs write permission on tahsilat.
            if (app.Kimlik.Izin("tahsilat", "yaz"))
                dugmeler.Add(Ui.Buton("Avans tahsil et", "hayalet", "cuzdan",
                    () => Gezgin.YeniKayit("tahsilat", new { muvekkil_id = id, tur = "masraf_avansi" })));
            // The time summary needs read permission on zaman_kaydi and one of the avukat or
            // muhasebe roles; when the summary counts no entries, neither the report button nor
            // the note appears.
            if (app.Kimlik.Izin("zaman_kaydi", "oku") &&
                app.Kimlik.RolIzinli(new[] { "avukat", "muhasebe" }))
            {
                var ozet = Hkp.ZamanOzetiHesapla(app, new Kosul { ["muvekkil_id"] = id });
                if (ozet.Adet > 0)
                {
                    dugmeler.Add(Ui.Buton("Faaliyet raporu", "hayalet", "nabiz",
                        () => Gezgin.Yazdir("muvekkil", id, "faaliyet-raporu")));
                    dikey.Children.Add(Not(
                        $"Zaman kaydı: toplam {Tr.SayiBicim(ozet.Saat, 2)} saat · faturalanmamış " +
                        $"{Tr.SayiBicim(ozet.AcikSaat, 2)} saat ({Tr.ParaBicim(ozet.AcikTutar)})"));
                }
            }
            // The button row is added last so it sits below any time-summary note.
            dikey.Children.Add(Dugmeler(dugmeler.ToArray()));
            return Ui.Bolum("Müvekkil özeti", dikey);
        }

        public static UIElement DosyaOzeti(Kayit k, Uygulama app)
        {
            // Access is checked before anything is built; the Hata thrown here becomes a
            // notification when the caller runs this inside Dene.
            if (!Hkp.DosyaGorebilir(app, k))
                throw new Hata("Bu dosya özel nitelikli veri içeriyor ya da size atanmamış; görüntüleme yetkiniz yok.");

            var id = k.Id;
            var dikey = Ui.Dikey(10);
            // Every render of a file flagged ozel_nitelikli writes a "Görüntüledi" entry through
            // app.KayitEkle, so each rebuild of this section logs another view.
            if (k.Tam("ozel_nitelikli") == 1)
            {
                app.KayitEkle("Görüntüledi", "dosya", id, $"Özel nitelikli dosya görüntülendi: {k.Metin("dosya_no")}");
                dikey.Children.Add(Ui.Uyari(
                    "Özel nitelikli dosya (KVKK md. 6): yalnızca sorumlu avukat, ekip ve yönetici görebilir; " +
                    "her görüntüleme işlem kaydına yazılır. Müvekkil mesajları genel ifadeyle gönderilir.", "uyari"));
            }
            // One condition serves both the nearest-deadline query and the pending count below.
            var bekleyen = new Kosul { ["dosya_id"] = id, ["durum"] = "bekliyor" };
            // Without read permission on sure_takip, sure stays null, which makes the deadline
            // card orange and leaves it without an "En yakın" note.
            Kayit sure = app.Kimlik.Izin("sure_takip", "oku")
                ? app.Listele("sure_takip", bekleyen, "gecerli_son_gun ASC", 1).FirstOrDefault() : null;
            // The deadline card turns red when Tr.GunFarki from today to the nearest deadline is
            // at most 7. The idle card is red only when islemsiz_gun is above the islemsiz_gun
            // setting (fallback 90), so 91 is red and 90 is grey.
            dikey.Children.Add(Ui.Izgara(new UIElement[]
            {
                Ui.Istatistik("Sonraki duruşma", k.Bos("sonraki_durusma") ? "—" : Tr.TarihSaatBicim(k["sonraki_durusma"]),
                    "terazi", "mavi"),
                Ui.Istatistik("Bekleyen kesin süre", Tr.SayiBicim(app.Say("sure_takip", bekleyen), 0), "saat",
                    sure != null && Tr.GunFarki(Tr.Bugun(), sure["gecerli_son_gun"]) <= 7 ? "kirmizi" : "turuncu",
                    sure != null ? "En yakın: " + Tr.TarihBicim(sure["gecerli_son_gun"]) : null,
                    () => Gezgin.Liste("sure_takip", new { dosya_id = id, durum = "bekliyor" })),
                Ui.Istatistik("Dosya masrafı", Tr.ParaBicim(app.Topla("masraf", "tutar", new Kosul { ["dosya_id"] = id })),
                    "fis", "mor"),
                Ui.Istatistik("İşlemsiz", Tr.SayiBicim(k.Tam("islemsiz_gun"), 0) + " gün",
                    "uyari", k.Tam("islemsiz_gun") > app.SektorAyarTam("islemsiz_gun", 90) ? "kirmizi" : "gri",
                    k.Bos("son_islem_tarihi") ? null : "Son işlem: " + Tr.TarihBicim(k["son_islem_tarihi"]))
            }, 2, 10, 0));
            // The client summary box appears only when durum_ozeti has non-whitespace text, and
            // its approver line only when ozet_onay_tarihi is set.
            if (k.Metin("durum_ozeti").Trim().Length > 0)
            {
                var bilgi = Ui.Dikey(4, Ui.Yazi("Müvekkile gidecek özet", false, 12.5, true, true));
                if (!k.Bos("ozet_onay_tarihi"))
                    bilgi.Children.Add(Ui.Ipucu(app.KullaniciAdi(k.TamVeyaNull("ozet_onaylayan")) + " · " +
                        Tr.TarihSaatBicim(k["ozet_onay_tarihi"])));
                bilgi.Children.Add(Ui.Yazi(k.Metin("durum_ozeti"), false, 12.5, false, true));
                var kutu = new Border { Child = bilgi, Padding = new Thickness(12, 10, 12, 10) };
                kutu.SetResourceReference(FrameworkElement.StyleProperty, "FlatCard");
                dikey.Children.Add(kutu);
            }
            // Every button here depends on a permission or on an enforcement record, so the row is
            // added only when the list is not empty.
            var dugmeler = new List<UIElement>();
            if (app.Kimlik.Izin("durusma", "yaz"))
                dugmeler.Add(Ui.Buton("Duruşma ekle", "ikincil", "terazi", () => Gezgin.YeniKayit("durusma", new { dosya_id = id })));
            if (app.Kimlik.Izin("evrak", "yaz"))
                dugmeler.Add(Ui.Buton("Evrak / tebligat ekle", "ikincil", "belge", () => Gezgin.YeniKayit("evrak", new { dosya_id = id })));
            if (app.Kimlik.Izin("masraf", "yaz"))
                dugmeler.Add(Ui.Buton("Masraf ekle", "hayalet", "fis", () => Gezgin.YeniKayit("masraf", new { dosya_id = id })));
            if (app.Kimlik.Izin("zaman_kaydi", "yaz"))
                dugmeler.Add(Ui.Buton("Zaman kaydı ekle", "hayalet", "nabiz", () => Gezgin.YeniKayit("zaman_kaydi", new { dosya_id = id })));
            // At most three enforcement records, in id order, each get a cover-calculation button;
            // takipId is copied inside the loop so each lambda opens its own record.
            foreach (var takip in app.Listele("icra_takip", new Kosul { ["dosya_id"] = id }, "id ASC", 3))
            {
                var takipId = takip.Id;
                dugmeler.Add(Ui.Buton("Kapak hesabı " + takip.Metin("takip_no"), "hayalet", "hesap",
                    () => Gezgin.Sayfa("kapak-hesabi", new { takip = takipId })));
            }
            if (dugmeler.Count > 0) dikey.Children.Add(Dugmeler(dugmeler.ToArray()));
            return Ui.Bolum("Dosya özeti", dikey);
        }

        // --- Süre / icra / ücret özetleri ---

        public static UIElement SureOzeti(Kayit k, Uygulama app)
        {
            var id = k.Id;
            // An approved deadline shows the approver and approval time; otherwise a red pending
            // badge is shown with the assigned checker's name.
            UIElement durum = k.Tam("kontrol_onayi") == 1
                ? UstOge(Ui.Rozet("Dört göz onaylı", "yesil"),
                    app.KullaniciAdi(k.TamVeyaNull("onaylayan")) + " · " + Tr.TarihSaatBicim(k["onay_tarihi"]), true)
                : UstOge(Ui.Rozet("Onay bekliyor", "kirmizi"), "Kontrol eden: " + app.KullaniciAdi(k.TamVeyaNull("kontrol_eden")), true);
            // The result card shows the effective last day or a dash, with the remaining-days
            // badge computed from the record's own durum.
            var dikey = Ui.Dikey(10,
                SonucKutusu("Son gün", !k.Bos("gecerli_son_gun") ? Hkp.TarihGunlu(k.Metin("gecerli_son_gun")) : "—",
                    KalanRozet(k.MetinVeyaNull("gecerli_son_gun"), k.Metin("durum")), durum));
            // The error appears only when both dates are present and Hkp.Kars returns a positive
            // value, meaning the manual date is the later one; the stored reason is appended.
            if (!k.Bos("manuel_son_gun") && !k.Bos("hesaplanan_son_gun") &&
                Hkp.Kars(k.Metin("manuel_son_gun"), k.Metin("hesaplanan_son_gun")) > 0)
                dikey.Children.Add(Ui.Uyari("Elle girilen son gün hesaplanandan (" + Tr.TarihBicim(k["hesaplanan_son_gun"])
                    + ") sonra. Gerekçe: " + k.Metin("manuel_gerekce"), "hata"));
            // The calculation reason is split on newlines into steps; empty lines are dropped here
            // and whitespace-only lines later in Adimlar.
            var adim = k.Metin("hesap_gerekcesi").Split('\n').Where(a => a.Length > 0).ToList();
            if (adim.Count > 0) dikey.Children.Add(Adimlar(adim));
            var dugmeler = new List<UIElement>();
            var ben = Hkp.Ben(app);
            // Approve and complete actions are offered only for pending deadlines and only to the
            // avukat, stajyer or katip roles.
            if (k.Metin("durum") == "bekliyor" && app.Kimlik.RolIzinli(new[] { "avukat", "stajyer", "katip" }))
            {
                // Approval also needs an unapproved record, a role listed in Hkp.AvukatRolleri and
                // a current user from Hkp.Ben who is not the sorumlu, so the responsible person
                // does not get the approve button on their own deadline.
                if (k.Tam("kontrol_onayi") != 1 && app.Kimlik.Rol != null &&
                    Hkp.AvukatRolleri.Contains(app.Kimlik.Rol) && ben != k.Tam("sorumlu"))
                    dugmeler.Add(Ui.Buton("Hesabı kontrol ettim, onaylıyorum", "basari", "onay",
                        () => SureHesaplayiciSayfasi.TopluIslemYap(app, "onayla", new[] { id }, true)));
                if (app.Kimlik.Izin("sure_takip", "yaz"))
                    dugmeler.Add(Ui.Buton("İşlem yapıldı (tamamlandı)", "ikincil", "tik",
                        () => SureHesaplayiciSayfasi.TopluIslemYap(app, "tamamla", new[] { id }, true)));
            }
            // The printout is available in every state and to every role.
            dugmeler.Add(Ui.Buton("Süre hesap belgesi", "hayalet", "yazdir", () => Gezgin.Yazdir("sure_takip", id, "sure-hesap-belgesi")));
            dikey.Children.Add(Dugmeler(dugmeler.ToArray()));
            return Ui.Bolum("Hesap ve onay", dikey);
        }

        public static UIElement IcraOzeti(Kayit k, Uygulama app)
        {
            var id = k.Id;
            // The collection rate divides tahsil_edilen by collected plus remaining, not by
            // takip_tutari: 2,500 collected and 7,500 remaining gives 25, and a zero total gives 0
            // instead of dividing by zero.
            var takipToplami = k.Ondalik("tahsil_edilen") + k.Ondalik("kalan_alacak");
            var tahsilOrani = takipToplami > 0 ? k.Ondalik("tahsil_edilen") / takipToplami * 100m : 0m;
            var dikey = Ui.Dikey(10);
            // The full candidate list from Hkp.KesinlesmeAdaylari is scanned, and only candidates
            // whose Takip id equals this record add a warning.
            foreach (var aday in Hkp.KesinlesmeAdaylari(app))
                if (aday.Takip.Id == id)
                    dikey.Children.Add(Ui.Uyari("İtiraz süresi " + Tr.TarihBicim(aday.SonGun) + " tarihinde doldu ve itiraz kaydı yok: takip "
                        + Tr.TarihBicim(aday.Kesinlesme) + " itibarıyla kesinleşmiş görünüyor. Toplu icra › Kesinleşme kontrolünden işaretleyebilirsiniz.", "uyari"));
            dikey.Children.Add(Ui.Izgara(new UIElement[]
            {
                Ui.Istatistik("Takip tutarı", Tr.ParaBicim(k.Ondalik("takip_tutari")), "belge", "mavi", "Asıl: " + Tr.ParaBicim(k.Ondalik("asil_alacak"))),
                Ui.Istatistik("Tahsil edilen", Tr.ParaBicim(k.Ondalik("tahsil_edilen")), "cuzdan", "yesil", "%" + Tr.SayiKisa(tahsilOrani, 1) + " tahsil oranı"),
                Ui.Istatistik("Kalan alacak", Tr.ParaBicim(k.Ondalik("kalan_alacak")), "hesap", "kirmizi",
                    k.Bos("hesap_tarihi") ? null : Tr.TarihBicim(k["hesap_tarihi"]) + " itibarıyla"),
                Ui.Istatistik("Vekâlet ücreti", Tr.ParaBicim(k.Ondalik("vekalet_ucreti")), "terazi", "mor",
                    "Masraf: " + Tr.ParaBicim(k.Ondalik("toplam_masraf")))
            }, 2, 10, 0));
            // The cover calculation button is always present, so the button row is never empty.
            var dugmeler = new List<UIElement> { Ui.Buton("Kapak hesabı", "ikincil", "hesap", () => Gezgin.Sayfa("kapak-hesabi", new { takip = id })) };
            // dosya_id and muvekkil_id may be null; they are read once into locals and passed as
            // prefill values to the new tahsilat and masraf records.
            var dosyaId = k.TamVeyaNull("dosya_id");
            var muvekkilId = k.TamVeyaNull("muvekkil_id");
            if (app.Kimlik.Izin("tahsilat", "yaz"))
                dugmeler.Add(Ui.Buton("İcra tahsilatı ekle", "hayalet", "cuzdan", () => Gezgin.YeniKayit("tahsilat",
                    new { icra_takip_id = id, dosya_id = dosyaId, muvekkil_id = muvekkilId,
                          tur = "icra_tahsilati", odeme_sekli = "icra_reddiyat" })));
            if (app.Kimlik.Izin("masraf", "yaz"))
                dugmeler.Add(Ui.Buton("Masraf ekle", "hayalet", "fis", () => Gezgin.YeniKayit("masraf",
                    new { icra_takip_id = id, dosya_id = dosyaId, tur = "icra_masrafi" })));
            dikey.Children.Add(Dugmeler(dugmeler.ToArray()));
            return Ui.Bolum("Takip özeti", dikey);
        }

        public static UIElement SozlesmeOzeti(Kayit k, Uygulama app)
        {
            var kalemler = app.Kalemler("ucret_sozlesmesi", k.Id);
            // Paid total is the sum of odenen over every installment, settled or not.
            var tahsil = kalemler.Sum(t => t.Ondalik("odenen"));
            var bugun = Tr.Bugun();
            // Overdue means odendi_mi is 0 and Hkp.Kars of the due date against today is negative;
            // the card then sums tutar minus odenen per row, so 1,000 with 400 paid adds 600.
            var gecmis = kalemler.Where(t => t.Tam("odendi_mi") == 0 && Hkp.Kars(t.Metin("vade_tarihi"), bugun) < 0).ToList();
            var dikey = Ui.Dikey(10);
            if (!k.Bos("uyari_notu")) dikey.Children.Add(Ui.Uyari(k.Metin("uyari_notu"), "hata"));
            dikey.Children.Add(Ui.Izgara(new UIElement[]
            {
                Ui.Istatistik("Sözleşme ücreti", Tr.ParaBicim(k.Ondalik("toplam_ucret")), "para", "mavi",
                    k.Ondalik("tarife_alt_sinir") != 0 ? "AAÜT: " + Tr.ParaBicim(k.Ondalik("tarife_alt_sinir")) : null),
                Ui.Istatistik("Taksit toplamı", Tr.ParaBicim(k.Ondalik("taksit_toplami")), "takvim", "mor", kalemler.Count + " taksit"),
                Ui.Istatistik("Ödenen", Tr.ParaBicim(tahsil), "cuzdan", "yesil"),
                Ui.Istatistik("Vadesi geçen", gecmis.Count + " taksit", "uyari", gecmis.Count > 0 ? "kirmizi" : "gri",
                    Tr.ParaBicim(gecmis.Sum(t => t.Ondalik("tutar") - t.Ondalik("odenen"))))
            }, 2, 10, 0));
            if (k.Metin("ucret_turu") == "saatlik" && app.Kimlik.Izin("zaman_kaydi", "oku"))
            {
                // Time entries are filtered by this client, and also by this file when the
                // contract has one, which adds "(bu dosya)" to the text.
                var sk = new Kosul { ["muvekkil_id"] = k.Tam("muvekkil_id") };
                if (!k.Bos("dosya_id")) sk["dosya_id"] = k.Tam("dosya_id");
                var ozet = Hkp.ZamanOzetiHesapla(app, sk);
                var tahmin = k.Ondalik("tahmini_saat");
                // The share of the estimate is shown only when tahmini_saat is positive; 30 hours
                // logged against 24 estimated shows 125 and switches the notice from "bilgi" to
                // "uyari".
                dikey.Children.Add(Ui.Uyari(
                    "Zaman kayıtları" + (k.Bos("dosya_id") ? string.Empty : " (bu dosya)") + ": " + Tr.SayiBicim(ozet.Saat, 2)
                    + " saat" + (tahmin > 0 ? " / tahmini " + Tr.SayiBicim(tahmin, 1) + " saat (%" + Tr.SayiKisa(ozet.Saat / tahmin * 100m, 0) + ")" : string.Empty)
                    + " · faturalanmamış " + Tr.SayiBicim(ozet.AcikSaat, 2) + " saat = " + Tr.ParaBicim(ozet.AcikTutar) + ".",
                    tahmin > 0 && ozet.Saat > tahmin ? "uyari" : "bilgi"));
            }
            if (app.Kimlik.Izin("tahsilat", "yaz"))
            {
                // The next installment is the first unpaid one in the order app.Kalemler returns
                // them.
                var siradaki = kalemler.FirstOrDefault(t => t.Tam("odendi_mi") == 0);
                if (siradaki != null)
                {
                    var muvekkilId = k.TamVeyaNull("muvekkil_id");
                    var dosyaId = k.TamVeyaNull("dosya_id");
                    var taksitId = siradaki.Id;
                    // The prefilled amount is the unpaid remainder rounded to 2 decimals by
                    // Hkp.Yuvarla: tutar 1,500 with 500 paid prefills 1,000.
                    var kalan = Hkp.Yuvarla(siradaki.Ondalik("tutar") - siradaki.Ondalik("odenen"), 2);
                    dikey.Children.Add(Dugmeler(Ui.Buton(
                        "Sıradaki taksiti tahsil et (" + Tr.TarihBicim(siradaki["vade_tarihi"]) + ")",
                        "ikincil", "cuzdan", () => Gezgin.YeniKayit("tahsilat",
                            new { ucret_taksit_id = taksitId, muvekkil_id = muvekkilId, dosya_id = dosyaId,
                                  tur = "vekalet_ucreti", brut_tutar = kalan }))));
                }
            }
            return Ui.Bolum("Ücret özeti", dikey);
        }

        // --- Giriş panosu ---

        public static UIElement PanoDurusmalar(Uygulama app)
        {
            // Runs before the row lambdas, which read Hkp.DurusmaTurleri for the type label.
            Hkp.KatalogHazirla(app);
            var bugun = Tr.Bugun();
            // The window runs from today up to but not including today plus 2 days, keeps only
            // pending hearings, and is combined with the access condition from Hkp.ErisimKosulu on
            // dosya_id.
            var sartlar = new Kosul { ["tarih_saat >="] = bugun, ["tarih_saat <"] = Tr.TarihEkle(bugun, 2, "day"), ["sonuc"] = "bekliyor" } + Hkp.ErisimKosulu(app, "dosya_id");
            var liste = app.Listele("durusma", sartlar, "tarih_saat ASC", 20);
            var satirlar = liste.Select(d =>
            {
                // The window holds only today and the next day, so any row not dated today is
                // labelled "Yarın".
                var bugunMu = Hkp.Gun(d.Metin("tarih_saat")) == bugun;
                var dosya = app.Bul("dosya", d.Tam("dosya_id"));
                var vakit = Ui.Yatay(6,
                    Ui.Rozet(bugunMu ? "Bugün" : "Yarın", bugunMu ? "turuncu" : "mavi"),
                    Kalin(Tr.AltMetin(d.Metin("tarih_saat"), 11, 5)));
                // Court name, file number and room are joined and then trimmed, so a missing case
                // or missing parts leave no spaces at the ends.
                var yer = ((dosya?.Metin("mahkeme_adi") ?? string.Empty) + " " + (dosya?.Metin("esas_no") ?? string.Empty) +
                    (d.Bos("yer_salon") ? string.Empty : " · " + d.Metin("yer_salon"))).Trim();
                var dosyaG = IkiSatir(Hkp.Etiket(Hkp.DurusmaTurleri, d.Metin("tur")) + " · "
                    + Tr.Kisalt(app.GorunumAdi("dosya", d.Tam("dosya_id")), 60), yer);
                UIElement katilim;
                // When the client has not been informed, a yellow badge sits under the attendee's
                // name; otherwise only the name is shown.
                if (d.Tam("muvekkil_bilgilendirildi") != 1)
                {
                    var ek = Ui.Rozet("Müvekkil bilgilendirilmedi", "sari");
                    katilim = IkiSatir(app.KullaniciAdi(d.TamVeyaNull("katilacak")), null, ek: ek);
                }
                else
                {
                    katilim = Ui.Yazi(app.KullaniciAdi(d.TamVeyaNull("katilacak")));
                }
                return new object[] { vakit, dosyaG, katilim };
            }).ToList();
            // The click handler indexes liste, which matches satirlar because both come from the
            // same list in the same order.
            var tablo = Ui.Tablo(new[] { new TabloSutunu("Saat", false, "Auto"), new TabloSutunu("Duruşma / dosya", false, "3*"), new TabloSutunu("Katılacak", false, "1.3*") },
                satirlar, null, i => Gezgin.Ac("durusma", liste[i].Id), "Bugün ve yarın duruşma ya da keşif yok.");
            var dugme = Ui.Buton("Haftalık ajanda", "hayalet", "takvim", () => Gezgin.Rapor("durusma-ajandasi"));
            dugme.HorizontalAlignment = HorizontalAlignment.Left;
            return Ui.Dikey(10, tablo, dugme);
        }

        public static UIElement PanoSureler(Uygulama app)
        {
            var bugun = Tr.Bugun();
            // Pending deadlines from 30 days ago to 14 days ahead, both ends included, so recently
            // missed deadlines still show; at most 12 are listed.
            var sartlar = new Kosul { ["durum"] = "bekliyor",
                                      ["gecerli_son_gun >="] = Tr.TarihEkle(bugun, -30, "day"),
                                      ["gecerli_son_gun <="] = Tr.TarihEkle(bugun, 14, "day") } + Hkp.ErisimKosulu(app, "dosya_id");
            var liste = app.Listele("sure_takip", sartlar, "gecerli_son_gun ASC", 12);
            var satirlar = liste.Select(s => new object[]
            {
                IkiSatir(Tr.TarihBicim(s["gecerli_son_gun"]), null, ek: KalanRozet(s.MetinVeyaNull("gecerli_son_gun"), "bekliyor")),
                IkiSatir(s.Metin("sure_adi"), Tr.Kisalt(app.GorunumAdi("dosya", s.Tam("dosya_id")), 70)),
                IkiSatir(app.KullaniciAdi(s.TamVeyaNull("sorumlu")), null,
                    ek: s.Tam("kontrol_onayi") == 1 ? Ui.Rozet("Onaylı", "yesil") : Ui.Rozet("Onay bekliyor", "kirmizi"))
            }).ToList();
            var tablo = Ui.Tablo(new[] { new TabloSutunu("Son gün", false, "Auto"), new TabloSutunu("Süre / dosya", false, "3*"), new TabloSutunu("Sorumlu", false, "1.3*") },
                satirlar, null, i => Gezgin.Ac("sure_takip", liste[i].Id), "Önümüzdeki 14 günde dolan kesin süre yok.");
            var dugme = Ui.Buton("Süre hesaplayıcı", "hayalet", "saat", () => Gezgin.Sayfa("sure-hesaplayici", null));
            dugme.HorizontalAlignment = HorizontalAlignment.Left;
            return Ui.Dikey(10, tablo, dugme);
        }

        public static UIElement PanoFinans(Uygulama app)
        {
            var esik = app.SektorAyarOndalik("avans_uyari_esigi", 1000m);
            var altta = new List<(Kayit Muvekkil, decimal Bakiye)>();
            // Up to 500 clients in name order are checked one at a time; a client is skipped when
            // no file in "acik" or "beklemede" status counts, before its balance is computed.
            foreach (var mv in app.Listele("muvekkil", new Kosul(), "ad_soyad_unvan ASC", 500))
            {
                if (app.Db.DegerTam("SELECT COUNT(*) FROM dosya WHERE muvekkil_id = ? AND durum IN ('acik','beklemede')", mv.Id) == 0)
                    continue;
                var b = Hkp.AvansBakiyesi(app, mv.Id);
                // Clients below the threshold stay in name order, since the list is filled in
                // query order.
                if (b < esik) altta.Add((mv, b));
            }
            // A single query returns the count and unpaid total of installments due before today;
            // COALESCE treats a null odenen as 0 and makes the sum 0 when nothing matches.
            var vadesi = app.Db.Satir("SELECT COUNT(*) AS n, COALESCE(SUM(tutar - COALESCE(odenen,0)),0) AS t FROM ucret_taksit WHERE odendi_mi = 0 AND vade_tarihi < ?", Tr.Bugun());
            // Counts collections that require an SMM but have no esmm_no recorded.
            var esmm = app.Say("tahsilat", new Kosul { ["smm_gerekli"] = 1, ["esmm_no"] = null });
            // Only the first 8 clients below the threshold are shown, and ilk is also what the row
            // click indexes, keeping each click on its own client.
            var ilk = altta.Take(8).ToList();
            var satirlar = ilk.Select(s => new object[]
            {
                s.Muvekkil.Metin("ad_soyad_unvan"),
                s.Bakiye < 0 ? Eksi(Tr.ParaBicim(s.Bakiye)) : Ui.Yazi(Tr.ParaBicim(s.Bakiye)),
                Ui.Baglanti("Talep yazısı", () => Gezgin.Yazdir("muvekkil", s.Muvekkil.Id, "avans-talep"))
            }).ToList();
            var tablo = Ui.Tablo(new[] { new TabloSutunu("Müvekkil", false, "2*"), new TabloSutunu("Bakiye", true, "Auto"), new TabloSutunu("", false, "Auto") },
                satirlar, null, i => Gezgin.Ac("muvekkil", ilk[i].Muvekkil.Id), "Avans bakiyesi eşiğin altında müvekkil yok.");
            var baslik = Ui.Baslik("Avans bakiyesi eşik altında (" + Tr.ParaBicim(esik) + ")", 3);
            return Ui.Dikey(12,
                Ui.Izgara(new UIElement[]
                {
                    Ui.Istatistik("Vadesi geçmiş ücret taksiti", Tr.SayiBicim(vadesi?["n"], 0) + " adet", "takvim", "turuncu",
                        Tr.ParaBicim(vadesi?["t"] ?? 0), () => Gezgin.Rapor("tahsilat-esmm")),
                    Ui.Istatistik("e-SMM kesilmemiş tahsilat", Tr.SayiBicim(esmm, 0), "fis", esmm > 0 ? "kirmizi" : "yesil",
                        null, () => Gezgin.Liste("tahsilat", new { smm_gerekli = "1", esmm_no = "__bos" }))
                }, 2, 12, 0),
                baslik,
                tablo);
        }
    }
}
