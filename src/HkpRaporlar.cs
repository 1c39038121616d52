/*
 * Builds six law-office report pages: a deadline report, a weekly hearing agenda, files idle past
 * a configurable number of days, an enforcement portfolio summary, an e-SMM collection report and
 * a time report. It also provides a helper that marks time entries billed. Every page except
 * IslemsizDosyalar returns Yerel(yenile => ...), with its filter state held in an object or local
 * created outside that lambda (Aralik, AjandaDurumu, a captured long). Buttons change that state
 * and call yenile, and the rebuild runs fresh queries with the new values. TarihFiltresi supplies
 * the shared date-range bar and export button, and CsvSayi formats amounts for exports. The time
 * report's mark-billed link goes through Faturala, which checks permission again before calling
 * Hkp.ZamanFaturala.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using CY.Arayuz;
using CY.Belge;
using CY.Veri;
using static CY.Arayuz.Ui;
using static HukukPusula.HkpArayuz;

namespace HukukPusula
{
    /// <summary>
    /// Hukuk bürosu raporları (süre raporu, duruşma ajandası, 90+ gün işlemsiz
    /// dosyalar, icra portföyü, tahsilat / e-SMM, zaman raporu).
    /// </summary>
    public static class HkpRaporlar
    {
        /// <summary>
        /// Used wherever a number becomes text that must not depend on the user's culture, such as
        /// total-row counts and the id strings passed to the selection boxes.
        /// </summary>
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>
        /// Builds the date-range bar shared by the deadline, e-SMM and time reports. The Aralik
        /// instance is mutated in place, so the caller's captured range survives each yenile
        /// rebuild. Any ek elements go between the date fields and the buttons.
        /// </summary>
        static UIElement TarihFiltresi(Aralik a, Action yenile, Action disaAktar,
            params UIElement[] ek)
        {
            // The inputs start from the current range values, so after a refresh they show what
            // the report was built with.
            var basG = TarihGirdisi(null, a.Bas);
            var bitG = TarihGirdisi(null, a.Bit);
            var uygula = Buton("Uygula", "ikincil", "filtre", () =>
            {
                // TarihDegeri receives the current value as its second argument, so that value is
                // what the range keeps when the field cannot give one.
                a.Bas = TarihDegeri(basG, a.Bas);
                a.Bit = TarihDegeri(bitG, a.Bit);
                // When Hkp.Kars returns a negative value for (Bit, Bas), the two ends are swapped.
                // This keeps the inclusive >= / <= query conditions from ending up with an
                // impossible range.
                if (Hkp.Kars(a.Bit, a.Bas) < 0)
                {
                    var gecici = a.Bas;
                    a.Bas = a.Bit;
                    a.Bit = gecici;
                }
                // Refresh runs only after both ends are stored and ordered, so the rebuilt page
                // reads a consistent pair.
                yenile();
            }, null);
            var alanlar = new List<UIElement>
            {
                Yazi("Aralık"), basG, Yazi("–"), bitG
            };
            // Extra elements are inserted before Uygula and the export button, so those two always
            // stay at the end of the bar.
            alanlar.AddRange(ek);
            alanlar.Add(uygula);
            alanlar.Add(Buton("Dışa aktar (Excel / CSV)", "hayalet", "indir", disaAktar));
            return Kart(Cubuk(alanlar.ToArray()));
        }

        /// <summary>
        /// Formats an export amount after rounding it to two decimals with Hkp.Yuvarla. "0.##"
        /// drops trailing zeros and has no group separator, and tr-TR uses a comma as the decimal
        /// mark. So 1234.5 becomes "1234,5" and 3.00 becomes "3".
        /// </summary>
        static string CsvSayi(object x)
        {
            return Hkp.Yuvarla(Cevir.Ondalik(x), 2).ToString("0.##", CultureInfo.GetCultureInfo("tr-TR"));
        }

        // ===================================================================
        // SÜRE RAPORU
        // ===================================================================

        sealed class Aralik
        {
            /// <summary>
            /// Mutable holder for a start and end date string. It is created once per page outside
            /// the Yerel lambda, so filter changes persist across rebuilds.
            /// </summary>
            public Aralik(string bas, string bit) { Bas = bas; Bit = bit; }
            public string Bas { get; set; }
            public string Bit { get; set; }
        }

        /// <summary>
        /// Deadline report. It lists sure_takip rows whose effective last day falls in the range
        /// and is not blocked by Hkp.ErisimKosulu on dosya_id. It shows a per-responsible summary
        /// and a detail table.
        /// </summary>
        public static object SureRaporu(Uygulama app, SayfaBaglami b)
        {
            // The initial range uses offsets of -30 and +30 from Tr.Bugun() via Tr.TarihEkle.
            // Because it sits outside the lambda, later edits made in TarihFiltresi are not reset
            // by a refresh.
            var a = new Aralik(Tr.TarihEkle(Tr.Bugun(), -30), Tr.TarihEkle(Tr.Bugun(), 30));
            return Yerel(yenile =>
            {
                var kosul = new Kosul { ["gecerli_son_gun >="] = a.Bas, ["gecerli_son_gun <="] = a.Bit }
                    + Hkp.ErisimKosulu(app, "dosya_id");
                // At most 2000 rows are read, ordered by last day. Both the summary order and the
                // detail row indices depend on this ordering.
                var liste = app.Listele("sure_takip", kosul, "gecerli_son_gun ASC", 2000);

                // Read once per rebuild, so every row in one pass is compared against the same
                // day.
                string bugun = Tr.Bugun();

                // Sorumluya göre: dolacak, tamamlanan, kaçırılan, onay bekleyen.
                var ozet = new OrderedDictionary<long, int[]>();
                foreach (var s in liste)
                {
                    long sorumlu = s.Tam("sorumlu");
                    if (!ozet.TryGetValue(sorumlu, out var sayaclar))
                    {
                        // The array is stored in the dictionary before it is incremented, so the
                        // increments below update the stored counters directly.
                        ozet[sorumlu] = sayaclar = new int[4];
                    }
                    string durum = s.Metin("durum");
                    // A row lands in at most one of counters 0–2. A durum other than tamamlandi,
                    // kacirildi or bekliyor lands in none of them.
                    if (durum == "tamamlandi")
                    {
                        sayaclar[1]++;
                    }
                    else if (durum == "kacirildi"
                        || (durum == "bekliyor" && Hkp.Kars(s.Metin("gecerli_son_gun"), bugun) < 0))
                    {
                        sayaclar[2]++;
                    }
                    else if (durum == "bekliyor")
                    {
                        sayaclar[0]++;
                    }
                    // Counter 3 is checked separately from the branches above. A pending,
                    // unapproved row is therefore counted twice: for example, one overdue since
                    // yesterday adds 1 to both index 2 and index 3.
                    if (durum == "bekliyor" && s.Tam("kontrol_onayi") == 0)
                    {
                        sayaclar[3]++;
                    }
                }
                // Column totals are accumulated while the summary rows are built, so the Toplam
                // row always matches the displayed rows.
                var toplam = new int[4];
                var satirlar = new List<object[]>();
                foreach (var (sorumlu, sayaclar) in ozet)
                {
                    string ad = app.KullaniciAdi(sorumlu);
                    satirlar.Add(new object[]
                    {
                        ad.Length > 0 ? ad : "—",
                        Tr.SayiBicim(sayaclar[0], 0),
                        Tr.SayiBicim(sayaclar[1], 0),
                        sayaclar[2] > 0 ? Eksi(Tr.SayiBicim(sayaclar[2], 0)) : "0",
                        sayaclar[3] > 0 ? Ui.Rozet(sayaclar[3].ToString(Inv), "kirmizi") : "0"
                    });
                    for (int i = 0; i < 4; i++)
                    {
                        toplam[i] += sayaclar[i];
                    }
                }
                var ozetTablosu = Ui.Tablo(
                    new TabloSutunu[] { new TabloSutunu("Sorumlu", false, "2*", 0d, false), "Dolacak:sag",
                        "Tamamlanan:sag", "Kaçırılan / geçmiş:sag", "Onay bekleyen:sag" },
                    satirlar,
                    satirlar.Count > 0
                        ? (IEnumerable<object>)new object[] { "Toplam", toplam[0].ToString(Inv), toplam[1].ToString(Inv),
                            toplam[2].ToString(Inv), toplam[3].ToString(Inv) }
                        : null,
                    null,
                    "Aralıkta süre yok.",
                    false);

                var detayTablosu = Ui.Tablo(
                    new TabloSutunu[]
                    {
                        new TabloSutunu("Son gün", false, "Auto", 0d, false),
                        new TabloSutunu("Süre", false, "2*", 0d, false),
                        new TabloSutunu("Dosya", false, "2.4*", 0d, false),
                        new TabloSutunu("Sorumlu", false, "1.2*", 0d, false),
                        new TabloSutunu("Dört göz", false, "Auto", 0d, false)
                    },
                    liste.Select(s => new object[]
                    {
                        IkiSatir(Tr.TarihBicim(s["gecerli_son_gun"]), null, false,
                            KalanRozet(s.MetinVeyaNull("gecerli_son_gun"), s.Metin("durum"))),
                        s.Metin("sure_adi"),
                        Tr.Kisalt(app.GorunumAdi("dosya", s.Tam("dosya_id")), 60),
                        app.KullaniciAdi(s.TamVeyaNull("sorumlu")),
                        s.Tam("kontrol_onayi") == 1L ? Ui.Rozet("Onaylı", "yesil") : Ui.Rozet("Bekliyor", "kirmizi")
                    }).ToList(),
                    null,
                    indis =>
                    {
                        Gezgin.Ac("sure_takip", liste[indis].Id);
                    },
                    "Aralıkta süre yok.",
                    true);

                // Exports the same rows as the detail table, plus start date, checker and status
                // label. It uses plain strings instead of badges.
                var disaAktar = new Action(() =>
                {
                    var satirlar = liste.Select(s => (IReadOnlyList<object>)new object[]
                    {
                        Tr.TarihBicim(s["gecerli_son_gun"]), s.Metin("sure_adi"),
                        app.GorunumAdi("dosya", s.Tam("dosya_id")), Tr.TarihBicim(s["baslangic_tarihi"]),
                        app.KullaniciAdi(s.TamVeyaNull("sorumlu")), app.KullaniciAdi(s.TamVeyaNull("kontrol_eden")),
                        s.Tam("kontrol_onayi") == 1L ? "Evet" : "Hayır",
                        Hkp.Etiket(Hkp.SureDurumlari, s.Metin("durum"))
                    }).ToList();
                    // The file name carries today's date from Tr.Bugun() rather than the selected
                    // range.
                    DisaAktar.Tablo(app, "sure-raporu-" + Tr.Bugun(), "Süre raporu",
                        new string[] { "Son gün", "Süre", "Dosya", "Başlangıç", "Sorumlu", "Kontrol eden", "Onay",
                            "Durum" },
                        satirlar);
                });

                return Ui.Dikey(16,
                    TarihFiltresi(a, yenile, disaAktar),
                    Kart(ozetTablosu, "Sorumluya göre özet"),
                    Kart(detayTablosu, "Süreler (" + liste.Count + ")")
                );
            });
        }

        // ===================================================================
        // DURUŞMA AJANDASI
        // ===================================================================

        sealed class AjandaDurumu
        {
            /// <summary>
            /// The week start used by the agenda, initialised from Tr.HaftaBasi(). Getir always
            /// normalises it through Tr.HaftaBasi again, so it stays a week start.
            /// </summary>
            public string Hafta = Tr.HaftaBasi();
            /// <summary>
            /// Zero means no lawyer filter; any other value restricts hearings to that katilacak
            /// user.
            /// </summary>
            public long Avukat;
        }

        /// <summary>
        /// Returns the agenda days for the seven days starting at d.Hafta, each paired with its
        /// hearings in time order. It is used by both the screen and the printout.
        /// </summary>
        static List<(string Tarih, List<Kayit> Kayitlar)> AjandaGunleri(Uygulama app, AjandaDurumu d)
        {
            string bit = Tr.TarihEkle(d.Hafta, 6);
            // The time bounds cover the first day from 00:00:00 to the seventh day at 23:59:59,
            // inclusive. Hearings whose sonuc is iptal are excluded.
            var kosul = new Kosul
            {
                ["tarih_saat >="] = d.Hafta + " 00:00:00", ["tarih_saat <="] = bit + " 23:59:59",
                ["sonuc !="] = "iptal"
            } + Hkp.ErisimKosulu(app, "dosya_id");
            if (d.Avukat != 0)
            {
                kosul["katilacak"] = d.Avukat;
            }
            // At most 500 hearings are read. They are grouped by Hkp.Gun of the timestamp with
            // ordinal keys, so the lookup below matches only when Hkp.Gun and Tr.TarihEkle produce
            // the same date text.
            var gruplar = app.Listele("durusma", kosul, "tarih_saat ASC", 500)
                .GroupBy(x => Hkp.Gun(x.Metin("tarih_saat"))).ToDictionary(g => g.Key, g => g.ToList(),
                    StringComparer.Ordinal);
            var sonuc = new List<(string, List<Kayit>)>();
            for (int i = 0; i < 7; i++)
            {
                string tarih = Tr.TarihEkle(d.Hafta, i);
                // A day with no hearings gets an empty list rather than being skipped at this
                // point.
                var liste = gruplar.TryGetValue(tarih, out var x) ? x : new List<Kayit>();
                // Hafta sonu günleri yalnız kayıt varsa gösterilir.
                if (liste.Count > 0 || Tr.IsoGun(Hkp.TarihNesne(tarih)) < 6)
                {
                    sonuc.Add((tarih, liste));
                }
            }
            return sonuc;
        }

        /// <summary>
        /// Display labels for hearing results. AjandaSatiri falls back to the raw code for any
        /// value not listed here.
        /// </summary>
        static readonly Dictionary<string, string> AjandaSonuc = new Dictionary<string,
            string>(StringComparer.Ordinal)
        {
            { "bekliyor", "Bekliyor" }, { "yapildi", "Yapıldı" }, { "ertelendi", "Ertelendi" },
            { "karar_cikti", "Karar çıktı" }, { "dusuruldu", "Düşürüldü" }
        };

        /// <summary>
        /// Turns one hearing into the seven agenda cells: time, type, file, court/case number,
        /// room, attendee and result. Both the print headers and the screen table's indexing rely
        /// on this order.
        /// </summary>
        static string[] AjandaSatiri(Uygulama app, Kayit d)
        {
            // The file record may be missing; the null-conditional accesses below then yield empty
            // court and case text.
            var dosya = app.Bul("dosya", d.Tam("dosya_id"));
            return new string[]
            {
                Tr.AltMetin(d.Metin("tarih_saat"), 11, 5),
                Hkp.Etiket(Hkp.DurusmaTurleri, d.Metin("tur")),
                Tr.Kisalt(app.GorunumAdi("dosya", d.Tam("dosya_id")), 60),
                ((dosya?.Metin("mahkeme_adi") ?? string.Empty) + " "
                    + (dosya?.Metin("esas_no") ?? string.Empty)).Trim(),
                d.Metin("yer_salon"),
                app.KullaniciAdi(d.TamVeyaNull("katilacak"))
                    + (d.Bos("yedek_katilimci")
                        ? string.Empty : "\nYedek: " + app.KullaniciAdi(d.Tam("yedek_katilimci"))),
                AjandaSonuc.TryGetValue(d.Metin("sonuc"), out var s) ? s : d.Metin("sonuc")
            };
        }

        /// <summary>
        /// Weekly hearing agenda with week navigation, a lawyer filter and a printable PDF export.
        /// All filter state lives in the AjandaDurumu created here.
        /// </summary>
        public static object DurusmaAjandasi(Uygulama app, SayfaBaglami b)
        {
            var d = new AjandaDurumu();
            return Yerel(yenile =>
            {
                // The range caption is computed at render time and reused by the print action.
                // This keeps the PDF subtitle aligned with what the screen shows.
                string bit = Tr.TarihEkle(d.Hafta, 6);
                string aralik = Tr.TarihBicim(d.Hafta) + " – " + Tr.TarihBicim(bit);
                var gunler = AjandaGunleri(app, d);

                // Users not returned by Hkp.Avukatlar are added, so the filter can select anyone
                // who may be set as katilacak.
                var avukatlar = Hkp.Avukatlar(app);
                foreach (var (id, ad) in app.Kullanicilar(false))
                {
                    if (!avukatlar.ContainsKey(id))
                    {
                        avukatlar[id] = ad;
                    }
                }
                var haftaG = TarihGirdisi(null, d.Hafta);
                var avukatSec = Ui.Secim(null, HkpArayuz.Ogeler(avukatlar),
                    d.Avukat != 0 ? d.Avukat.ToString(Inv) : null, "Tüm avukatlar");
                avukatSec.Width = 220;

                // Every navigation path goes through here. It snaps the given date to its week
                // start, falling back to Saat.Bugun when Cevir.Tarih returns null. It also reads
                // the lawyer selection at that moment, so choosing a lawyer takes effect on the
                // next navigation of any kind.
                void Getir(string hafta)
                {
                    d.Hafta = Tr.HaftaBasi(Cevir.Tarih(hafta) ?? Saat.Bugun);
                    d.Avukat = Cevir.Tam(avukatSec.SeciliDeger);
                    yenile();
                }

                var tarihKart = Kart(Cubuk(new UIElement[]
                {
                    Ui.SimgeButon("geri", "Önceki hafta", () => Getir(Tr.TarihEkle(d.Hafta, -7))),
                    Yazi("Hafta"), haftaG,
                    Ui.SimgeButon("ileri", "Sonraki hafta", () => Getir(Tr.TarihEkle(d.Hafta, 7))),
                    avukatSec, Buton("Göster", "ikincil", "filtre", () => Getir(TarihDegeri(haftaG, d.Hafta))),
                    Buton("Kalem çıktısı", "hayalet", "yazdir", () =>
                    {
                        // The printout queries the days again through AjandaGunleri with the
                        // current state rather than reusing gunler, so it reflects the data at the
                        // moment of printing.
                        var belge = BelgeServisi.Yazici(app, "Haftalık duruşma ajandası",
                            aralik + (d.Avukat != 0 ? " · " + app.KullaniciAdi(d.Avukat) : string.Empty),
                            null, Saat.Bugun, true);
                        foreach (var (tarih, liste) in AjandaGunleri(app, d))
                        {
                            belge.Bolum(Tr.TarihUzun(tarih, true));
                            var satirlar = liste.Select(x => (IReadOnlyList<string>)AjandaSatiri(app, x)).ToList();
                            // An empty day still gets a section with a single "Kayıt yok." row, so
                            // the printed week shows every listed day.
                            if (satirlar.Count == 0)
                            {
                                satirlar.Add(new string[] { "Kayıt yok." });
                            }
                            BelgeServisi.TabloYaz(belge,
                                new string[] { "Saat", "Tür", "Dosya", "Mahkeme / esas", "Yer", "Katılacak", "Sonuç" },
                                satirlar, Array.Empty<int>(), null);
                        }
                        if (gunler.Count == 0)
                        {
                            belge.Paragraf("Bu hafta kayıt yok.");
                        }
                        // The PDF name carries the stored week start text.
                        DisaAktar.Pdf(app, belge, "Duruşma ajandası - " + d.Hafta);
                    })
                }));

                UIElement icerik;
                if (gunler.Count == 0)
                {
                    icerik = Ui.Bos("Bu hafta kayıt yok.", "takvim");
                }
                else
                {
                    var gun = Ui.Dikey(14);
                    foreach (var (tarih, kayitlar) in gunler)
                    {
                        // One table per listed day. Empty days render with "Kayıt yok." through
                        // the empty-text argument.
                        var tablo = Ui.Tablo(
                            new TabloSutunu[]
                            {
                                new TabloSutunu("Saat", false, "Auto", 0d, false),
                                new TabloSutunu("Tür", false, "Auto", 0d, false),
                                new TabloSutunu("Dosya", false, "2.4*", 0d, false),
                                new TabloSutunu("Mahkeme / esas", false, "2*", 0d, false),
                                new TabloSutunu("Yer", false, "1.6*", 0d, false),
                                new TabloSutunu("Katılacak", false, "1.3*", 0d, false),
                                new TabloSutunu("Sonuç", false, "Auto", 0d, false)
                            },
                            kayitlar.Select(x =>
                            {
                                string[] alanlar = AjandaSatiri(app, x);
                                // Cell 5 holds "attendee\nYedek: backup" when a backup exists.
                                // Splitting it yields two parts for IkiSatir, otherwise a single
                                // plain name.
                                string[] katilim = alanlar[5].Split('\n');
                                return new object[]
                                {
                                    Kalin(alanlar[0]), alanlar[1], alanlar[2], alanlar[3], alanlar[4],
                                    katilim.Length > 1 ? IkiSatir(katilim[0], katilim[1], false, null) : (object)katilim[0],
                                    SecimRozeti(app, "durusma", "sonuc", x["sonuc"])
                                };
                            }).ToList(),
                            null,
                            indis => Gezgin.Ac("durusma", kayitlar[indis].Id),
                            "Kayıt yok.",
                            true);
                        gun.Children.Add(Ui.Dikey(8, Ui.Baslik(Tr.TarihUzun(tarih, true), 3), tablo));
                    }
                    icerik = gun;
                }

                return Ui.Dikey(16, tarihKart, Kart(icerik, "Ajanda: " + aralik));
            });
        }

        // ===================================================================
        // 90+ GÜN İŞLEMSİZ DOSYALAR
        // ===================================================================

        public static object IslemsizDosyalar(Uygulama app, SayfaBaglami b)
        {
            // The idle threshold comes from the islemsiz_gun setting, with 90 as the default. For
            // example, with 120, files whose last action is before today minus 120 days are
            // listed.
            int gun = (int)app.SektorAyarTam("islemsiz_gun", 90L);
            string esik = Tr.TarihEkle(Tr.Bugun(), -gun);
            // Only files whose durum is acik or beklemede qualify, and the comparison with the
            // threshold date is strict. The access condition uses "id" because the rows are dosya
            // records themselves, while the other reports filter on dosya_id.
            var kosul = new Kosul { ["durum"] = new string[] { "acik", "beklemede" }, ["son_islem_tarihi <"] = esik }
                + Hkp.ErisimKosulu(app, "id");
            // Ordered oldest first and capped at 2000. This page is built once without Yerel, so
            // it has no refresh and reflects the moment it opened.
            var liste = app.Listele("dosya", kosul, "son_islem_tarihi ASC", 2000);

            var aciklama = Ui.Yazi("Son işlem tarihi " + Tr.TarihBicim(esik) + " öncesinde kalan (" + gun
                + " günü aşan) açık dosyalar. Sınır Ayarlar › Program ayarlarından değiştirilebilir.",
                false, 12.5, false, true);
            aciklama.VerticalAlignment = VerticalAlignment.Center;
            var ust = Cubuk(new UIElement[]
            {
                aciklama,
                Buton("Dışa aktar (Excel / CSV)", "hayalet", "indir", () =>
                {
                    // The export's idle-day column uses the stored islemsiz_gun field of each
                    // file, not a value computed from esik.
                    var satirlar = liste.Select(d => (IReadOnlyList<object>)new object[]
                    {
                        d.Metin("dosya_no"), app.GorunumAdi("muvekkil", d.Tam("muvekkil_id")),
                        Hkp.Etiket(Hkp.DosyaTurleri, d.Metin("tur")), d.Metin("mahkeme_adi"), d.Metin("esas_no"),
                        Tr.TarihBicim(d["son_islem_tarihi"]), d.Tam("islemsiz_gun"),
                        app.KullaniciAdi(d.TamVeyaNull("sorumlu_avukat"))
                    }).ToList();
                    DisaAktar.Tablo(app, "islemsiz-dosyalar-" + Tr.Bugun(), "İşlemsiz dosyalar",
                        new string[] { "Dosya", "Müvekkil", "Tür", "Mahkeme", "Esas no", "Son işlem", "İşlemsiz gün",
                            "Sorumlu" },
                        satirlar);
                })
            });
            var yigin = Ui.Dikey(16, Kart(ust));

            // Sorumluya göre gruplanır: listede sorumlu kolonu olmasa bile okunaklı.
            var gruplar = liste.GroupBy(d => d.Tam("sorumlu_avukat")).ToList();
            // With no matching files a single empty-state card is added, and the method returns
            // before any group tables are built.
            if (gruplar.Count == 0)
            {
                yigin.Children.Add(Kart(Ui.Bos("İşlemsiz dosya yok.", "onay")));
                return yigin;
            }
            foreach (var grup in gruplar)
            {
                // The group is materialised once so the table rows and the click index share the
                // same order.
                var dosyalar = grup.ToList();
                var tablo = Ui.Tablo(
                    new TabloSutunu[]
                    {
                        new TabloSutunu("Dosya", false, "Auto", 0d, false),
                        new TabloSutunu("Müvekkil", false, "1.6*", 0d, false),
                        new TabloSutunu("Konu", false, "2*", 0d, false),
                        new TabloSutunu("Mahkeme / esas", false, "2*", 0d, false),
                        new TabloSutunu("Son işlem", false, "Auto", 0d, false),
                        new TabloSutunu("Gün", true, "Auto", 0d, false)
                    },
                    dosyalar.Select(d => new object[]
                    {
                        d.Metin("dosya_no"), app.GorunumAdi("muvekkil", d.Tam("muvekkil_id")), d.Metin("konu"),
                        (d.Metin("mahkeme_adi") + " " + d.Metin("esas_no")).Trim(), Tr.TarihBicim(d["son_islem_tarihi"]),
                        Eksi(d.Tam("islemsiz_gun").ToString(Inv))
                    }).ToList(),
                    null,
                    indis => Gezgin.Ac("dosya", dosyalar[indis].Id),
                    "Kayıt bulunamadı.",
                    true);
                // An empty user name, such as for files without a responsible lawyer, shows as
                // "Sorumlusuz" with the file count.
                string ad = app.KullaniciAdi(grup.Key);
                yigin.Children.Add(Kart(tablo,
                    (ad.Length > 0 ? ad : "Sorumlusuz") + " (" + dosyalar.Count + ")"));
            }
            return yigin;
        }

        // ===================================================================
        // İCRA PORTFÖYÜ
        // ===================================================================

        public static object IcraPortfoyu(Uygulama app, SayfaBaglami b)
        {
            // Selected creditor id; 0 means all. As a captured local outside the Yerel lambda, it
            // keeps its value across rebuilds.
            long muvekkil = 0;
            return Yerel(yenile =>
            {
                // The same access filter as the other reports applies, then the chosen creditor.
                var kosul = Hkp.ErisimKosulu(app, "dosya_id");
                if (muvekkil != 0)
                {
                    kosul["muvekkil_id"] = muvekkil;
                }
                // Sorted by creditor and portfolio code, capped at 5000. The insertion-ordered
                // grouping below relies on this sort for its row order.
                var takipler = app.Listele("icra_takip", kosul, "muvekkil_id ASC, portfoy_kodu ASC", 5000);

                // Per creditor and portfolio aggregates, keyed by "creditorId|portfolioCode". For
                // example, creditor 42 with portfolio A1 becomes "42|A1".
                var gruplar = new OrderedDictionary<string, (long Muvekkil, string Ad, int
                    Adet, decimal Asil, decimal Takip, decimal Tahsil, decimal Kalan)>(StringComparer.Ordinal);
                var asamalar = new Dictionary<string, (int Adet, decimal Kalan)>(StringComparer.Ordinal);
                foreach (var t in takipler)
                {
                    string k = t.Tam("muvekkil_id") + "|" + t.Metin("portfoy_kodu");
                    // A value tuple cannot be changed in place, so the current totals are read, or
                    // zero-initialised with the creditor and code, and then written back as a new
                    // tuple.
                    var g = gruplar.TryGetValue(k, out var mevcut) ? mevcut
                        : (Muvekkil: t.Tam("muvekkil_id"), Ad: t.Metin("portfoy_kodu"), Adet: 0, Asil: 0M, Takip: 0M, Tahsil: 0M, Kalan: 0M);
                    gruplar[k] = (g.Muvekkil, g.Ad, g.Adet + 1, g.Asil + t.Ondalik("asil_alacak"),
                        g.Takip + t.Ondalik("takip_tutari"), g.Tahsil + t.Ondalik("tahsil_edilen"),
                        g.Kalan + t.Ondalik("kalan_alacak"));
                    // The stage breakdown is keyed by the raw asama code and sums count and
                    // remaining amount. Rows with an empty stage collect under the empty key.
                    var a = asamalar.TryGetValue(t.Metin("asama"), out var x) ? x : (0, 0M);
                    asamalar[t.Metin("asama")] = (a.Item1 + 1, a.Item2 + t.Ondalik("kalan_alacak"));
                }
                var grupListe = gruplar.Values.ToList();
                int adet = grupListe.Sum(g => g.Adet);
                decimal takipToplam = grupListe.Sum(g => g.Takip);
                decimal tahsil = grupListe.Sum(g => g.Tahsil), kalan = grupListe.Sum(g => g.Kalan);
                // The overall collection rate is collected ÷ (collected + remaining) × 100, not
                // based on the enforcement amount. For example, 25,000 collected and 75,000
                // remaining gives 25. It is 0 when both are zero.
                decimal tahsilOran = tahsil + kalan > 0M ? tahsil / (tahsil + kalan) * 100M : 0M;

                var muvekkilSecenek = new OrderedDictionary<long, string>();
                // Creditor options come from every distinct muvekkil_id in icra_takip, not from
                // the filtered takipler. Choosing one creditor therefore still leaves the others
                // selectable.
                foreach (var t in app.Db.Satirlar("SELECT DISTINCT muvekkil_id FROM icra_takip"))
                {
                    muvekkilSecenek[t.Tam("muvekkil_id")] = app.GorunumAdi("muvekkil", t.Tam("muvekkil_id"));
                }
                var secim = Ui.Secim(null, HkpArayuz.Ogeler(muvekkilSecenek),
                    muvekkil != 0 ? muvekkil.ToString(Inv) : null, "Tüm alacaklılar");
                secim.Width = 300;
                var cubuk = Cubuk(new UIElement[]
                {
                    secim,
                    Buton("Göster", "ikincil", "filtre", () =>
                    {
                        // A null or empty selection converts to the "all creditors" case only if
                        // Cevir.Tam returns 0 for it. The rebuild then re-runs the query with the
                        // new value.
                        muvekkil = Cevir.Tam(secim.SeciliDeger);
                        yenile();
                    }),
                    Buton("Portföy dışa aktar (Excel / CSV)", "hayalet", "indir", () =>
                    {
                        // Exports one row per enforcement case from the currently filtered
                        // takipler. Amounts go through CsvSayi so they use a comma decimal mark.
                        var satirlar = takipler.Select(t => (IReadOnlyList<object>)new object[]
                        {
                            t.Metin("takip_no"), app.GorunumAdi("muvekkil", t.Tam("muvekkil_id")),
                            t.Metin("portfoy_kodu"), t.Metin("borclu_ozet"), t.Metin("borclu_tckn_vkn"),
                            t.Metin("icra_dairesi"), t.Metin("esas_no"), Hkp.Etiket(Hkp.TakipTurleri,
                                t.Metin("takip_turu")),
                            Tr.TarihBicim(t["takip_tarihi"]), Hkp.Etiket(Hkp.IcraAsamalari, t.Metin("asama")),
                            CsvSayi(t["asil_alacak"]),
                            CsvSayi(t["takip_tutari"]), CsvSayi(t["tahsil_edilen"]), CsvSayi(t["kalan_alacak"]),
                            Tr.TarihBicim(t["hesap_tarihi"])
                        }).ToList();
                        DisaAktar.Tablo(app, "icra-portfoy-" + Tr.Bugun(), "İcra portföyü",
                            new string[] { "Takip no", "Alacaklı", "Portföy", "Borçlu", "Borçlu TCKN/VKN", "İcra dairesi", "Esas no", "Takip türü", "Takip tarihi", "Aşama", "Asıl alacak", "Takip tutarı", "Tahsil edilen", "Kalan alacak", "Hesap tarihi" },
                            satirlar);
                    })
                });

                var tablo = Ui.Tablo(new TabloSutunu[] { new TabloSutunu("Alacaklı", false, "2*", 0d, false),
                    new TabloSutunu("Portföy", false, "1.2*", 0d, false), "Takip:sag", "Asıl alacak:sag",
                    "Takip tutarı:sag", "Tahsil:sag", "Kalan:sag", "Tahsil oranı:sag" }, grupListe.Select(g =>
                    {
                        // The row-level rate uses the same collected ÷ (collected + remaining)
                        // formula as the header statistic, with the same zero guard.
                        decimal tahakkuk = g.Tahsil + g.Kalan;
                        return new object[]
                        {
                            app.GorunumAdi("muvekkil", g.Muvekkil), g.Ad.Length > 0 ? g.Ad : "—",
                            Tr.SayiBicim(g.Adet, 0), Tr.ParaBicim(g.Asil), Tr.ParaBicim(g.Takip), Tr.ParaBicim(g.Tahsil),
                            Tr.ParaBicim(g.Kalan),
                            "%" + Tr.SayiKisa(tahakkuk > 0M ? g.Tahsil / tahakkuk * 100M : 0M, 1)
                        };
                    }).ToList(),
                    null,
                    indis =>
                    {
                        var g = grupListe[indis];
                        // A group with an empty portfolio code opens the list filtered by creditor
                        // only, since filtering on an empty code would not match the same rows.
                        if (g.Ad.Length > 0)
                        {
                            Gezgin.Liste("icra_takip", new { muvekkil_id = g.Muvekkil, portfoy_kodu = g.Ad });
                        }
                        else
                        {
                            Gezgin.Liste("icra_takip", new { muvekkil_id = g.Muvekkil });
                        }
                    }, "İcra takibi yok.", true);

                // Stages are listed in Hkp.IcraAsamalari's order and only when present. Stage
                // codes missing from that map are left out of this table, though they still count
                // in the totals above. Colours fall back to "gri".
                var asamaSatirlari = Hkp.IcraAsamalari.Where(kv => asamalar.ContainsKey(kv.Key)).Select(kv =>
                    new object[]
                    {
                        Ui.Rozet(kv.Value, Hkp.IcraAsamaRenk.TryGetValue(kv.Key, out var k) ? k : "gri"),
                        Tr.SayiBicim(asamalar[kv.Key].Adet, 0), Tr.ParaBicim(asamalar[kv.Key].Kalan)
                    }).ToList();
                var asamaTablosu = Ui.Tablo(new TabloSutunu[] { new TabloSutunu("Aşama", false, "2*", 0d, false),
                    "Takip:sag", "Kalan alacak:sag" },
                    asamaSatirlari, null, null, "Kayıt yok.", true);

                return Ui.Dikey(16, Kart(cubuk),
                    Izgara(new UIElement[]
                    {
                        Istatistik("Takip", Tr.SayiBicim(adet, 0), "cekic", "mavi"),
                        Istatistik("Toplam takip tutarı", Tr.ParaBicim(takipToplam), "belge", "mor"),
                        Istatistik("Tahsil edilen", Tr.ParaBicim(tahsil), "cuzdan", "yesil", "%" + Tr.SayiKisa(tahsilOran, 1)),
                        Istatistik("Kalan alacak", Tr.ParaBicim(kalan), "hesap", "kirmizi")
                    }, 2, 16, 260),
                    Kart(tablo, "Alacaklı ve portföy bazında"),
                    Kart(asamaTablosu, "Aşama dağılımı"),
                    Not("Tutarlar her takibin son hesap tarihine göredir; masraf ya da tahsilat girildiğinde ve " +
                        "Toplu icra › Tutarları yenile ile bugüne göre güncellenir.")
                );
            });
        }

        // ===================================================================
        // TAHSİLAT / e-SMM
        // ===================================================================

        public static object TahsilatEsmm(Uygulama app, SayfaBaglami b)
        {
            // The default range runs from January 1 of the current year, built as a four-digit
            // year plus "-01-01", to Tr.Bugun().
            string yilBasi = Saat.Bugun.Year.ToString("0000", Inv) + "-01-01";
            var a = new Aralik(yilBasi, Tr.Bugun());
            return Yerel(yenile =>
            {
                // The month expression comes from app.Db.AyIfadesi so the grouping SQL matches the
                // database dialect. Its result is parsed below as year-month text.
                string ay = app.Db.AyIfadesi("`tarih`");
                // Only collections with smm_gerekli = 1 inside the inclusive range are summed per
                // month. COALESCE makes a month with only null amounts report 0 instead of null.
                var satirlar = app.Db.Satirlar(
                    "SELECT " + ay + " AS ay, COUNT(*) AS n, COALESCE(SUM(brut_tutar),0) AS brut, COALESCE(SUM(kdv_tutari),0) AS kdv," +
                    " COALESCE(SUM(stopaj_tutari),0) AS stopaj, COALESCE(SUM(net_tahsil),0) AS net FROM tahsilat" +
                    " WHERE smm_gerekli = 1 AND tarih >= ? AND tarih <= ? GROUP BY ay ORDER BY ay",
                    a.Bas, a.Bit);
                var aySatirlari = new List<object[]>();
                var grafikVeri = new List<(string Etiket, double Deger)>();
                long adet = 0;
                decimal brut = 0, kdv = 0, stopaj = 0, net = 0;
                foreach (var r in satirlar)
                {
                    // The month key is split on '-'. When there is no second part the month
                    // defaults to 1. Cevir.Tam parses the month text to a number.
                    string[] etiket = r.Metin("ay").Split('-');
                    string yil = etiket[0];
                    int ayNo = etiket.Length > 1 ? (int)Cevir.Tam(etiket[1]) : 1;
                    // The chart label is the first three characters of the month name plus the
                    // year without its first two digits when the year has at least four
                    // characters. So a 2024 month label ends in "24".
                    grafikVeri.Add((Tr.AltMetin(Tr.AyAdi(ayNo), 0, 3) + " " + (yil.Length >= 4 ? yil[2..] : yil),
                        (double)r.Ondalik("brut")));
                    aySatirlari.Add(new object[] { Tr.AyAdi(ayNo) + " " + yil, Tr.SayiBicim(r["n"], 0),
                        Tr.ParaBicim(r.Ondalik("brut")), Tr.ParaBicim(r.Ondalik("kdv")), Tr.ParaBicim(r.Ondalik("stopaj")),
                        Tr.ParaBicim(r.Ondalik("net")) });
                    // Grand totals are summed from the monthly rows, so the Toplam row equals the
                    // sum of the displayed months.
                    adet += r.Tam("n");
                    brut += r.Ondalik("brut");
                    kdv += r.Ondalik("kdv");
                    stopaj += r.Ondalik("stopaj");
                    net += r.Ondalik("net");
                }
                // Unlike the monthly table, this breakdown covers all collections in the range
                // regardless of smm_gerekli. Types are ordered by gross total, largest first.
                var turSatirlari = app.Db.Satirlar(
                    "SELECT tur, COUNT(*) AS n, COALESCE(SUM(brut_tutar),0) AS t FROM tahsilat WHERE tarih >= ? AND tarih <= ?" +
                    " GROUP BY tur ORDER BY t DESC", a.Bas, a.Bit).Select(r =>
                    new object[] { Hkp.Etiket(Hkp.TahsilatTurleri, r.Metin("tur")), Tr.SayiBicim(r["n"], 0), Tr.ParaBicim(r.Ondalik("t")) }).ToList();

                // e-SMM numarası girilmemiş serbest meslek tahsilatları.
                var eksikListe = app.Listele("tahsilat", new Kosul { ["smm_gerekli"] = 1, ["esmm_no"] = null },
                    "tarih ASC", 200);
                var eksikSatirlar = eksikListe.Select(t => new object[]
                    {
                        t.Metin("tahsilat_no"),
                        IkiSatir(Tr.TarihBicim(t["tarih"]), "(" + Math.Max(0, Tr.GunFarki(t["tarih"], Tr.Bugun())) + " gün)", false, null),
                        app.GorunumAdi("muvekkil", t.Tam("muvekkil_id")),
                        Tr.ParaBicim(t.Ondalik("brut_tutar")), Tr.ParaBicim(t.Ondalik("net_tahsil"))
                    }).ToList();
                var eksikTablo = Ui.Tablo(new TabloSutunu[]
                    {
                        new TabloSutunu("Belge", false, "Auto", 0d, false),
                        new TabloSutunu("Tarih", false, "Auto", 0d, false),
                        new TabloSutunu("Müvekkil", false, "2*", 0d, false),
                        "Brüt:sag", "Net:sag"
                    },
                    eksikSatirlar,
                    null,
                    indis => Gezgin.Duzenle("tahsilat", eksikListe[indis].Id),
                    "e-SMM numarası girilmemiş tahsilat yok.",
                    true);

                var disaAktar = new Action(() =>
                {
                    // The export reads up to 10,000 e-SMM collections in the range and looks up
                    // the client for each row. A row without muvekkil_id gets empty client, tax id
                    // and tax office columns.
                    var makbuzSatirlari = app.Listele("tahsilat", new Kosul { ["smm_gerekli"] = 1, ["tarih >="] = a.Bas,
                        ["tarih <="] = a.Bit }, "tarih ASC", 10000).Select(t =>
                    {
                        var m = t.Bos("muvekkil_id") ? null : app.Bul("muvekkil", t.Tam("muvekkil_id"));
                        return (IReadOnlyList<object>)new object[]
                        {
                            Tr.TarihBicim(t["tarih"]), t.Metin("tahsilat_no"),
                            m?.Metin("ad_soyad_unvan") ?? string.Empty, m?.Metin("tckn_vkn") ?? string.Empty,
                            m?.Metin("vergi_dairesi") ?? string.Empty,
                            Hkp.Etiket(Hkp.TahsilatTurleri, t.Metin("tur")), CsvSayi(t["brut_tutar"]),
                            CsvSayi(t["kdv_orani"]), CsvSayi(t["kdv_tutari"]), CsvSayi(t["stopaj_orani"]),
                            CsvSayi(t["stopaj_tutari"]), CsvSayi(t["net_tahsil"]), t.Metin("esmm_no"),
                            Tr.TarihBicim(t["esmm_tarihi"])
                        };
                    }).ToList();
                    // The file name embeds the range bounds, so exports of different periods do
                    // not share a name.
                    DisaAktar.Tablo(app, "tahsilat-esmm-" + a.Bas + "-" + a.Bit, "Tahsilat ve e-SMM",
                        new string[] { "Tarih", "Belge no", "Müvekkil", "TCKN/VKN", "Vergi dairesi", "Tür", "Brüt", "KDV %", "KDV",
                            "Stopaj %", "Stopaj", "Net tahsil", "e-SMM no", "e-SMM tarihi" },
                        makbuzSatirlari);
                });

                var yigin = Ui.Dikey(16, TarihFiltresi(a, yenile, disaAktar));
                // The chart is added only when at least one month has data. The tables below are
                // always added and show their own empty-state text.
                if (grafikVeri.Count > 0)
                {
                    yigin.Children.Add(Kart(Ui.CubukGrafik(grafikVeri, "para", 200, "ana"), "Aylık brüt serbest meslek kazancı"));
                }
                yigin.Children.Add(Kart(Ui.Tablo(new TabloSutunu[] { new TabloSutunu("Ay", false, "2*", 0d, false),
                        "Makbuz:sag", "Brüt:sag", "KDV:sag", "Stopaj:sag", "Net tahsil:sag" },
                        aySatirlari, aySatirlari.Count > 0
                            ? (IEnumerable<object>)new object[] { "Toplam", Tr.SayiBicim(adet, 0), Tr.ParaBicim(brut), Tr.ParaBicim(kdv), Tr.ParaBicim(stopaj), Tr.ParaBicim(net) }
                            : null, null, "Aralıkta e-SMM gerektiren tahsilat yok.", false), "e-SMM kapsamındaki tahsilatlar"));
                yigin.Children.Add(Kart(eksikTablo, "e-SMM kesilmemiş tahsilatlar (" + eksikSatirlar.Count + ")"));
                yigin.Children.Add(Kart(Ui.Tablo(new TabloSutunu[] { new TabloSutunu("Tür", false, "2*", 0d, false),
                    "Adet:sag", "Brüt:sag" }, turSatirlari, null, null, "Kayıt yok.", true), "Türe göre tüm tahsilatlar"));
                yigin.Children.Add(Not("e-Serbest Meslek Makbuzu GİB e-Arşiv portalında ya da özel entegratörde düzenlenir; program makbuz kesmez, numarasını takip eder. Dışa aktarılan dosya muhasebeciye aylık beyan için verilebilir."));
                return yigin;
            });
        }

        // ===================================================================
        // ZAMAN RAPORU
        // ===================================================================

        sealed class ZamanGrubu
        {
            /// <summary>
            /// Running totals for one group of time entries. Acik and AcikSaat cover only entries
            /// that are billable but not yet billed.
            /// </summary>
            public int Adet;
            public decimal Saat;
            public decimal FaturalanabilirSaat;
            public decimal Tutar;
            public decimal AcikSaat;
            public decimal Acik;

            /// <summary>
            /// Adds one entry. For example, 1.5 hours, billable, unbilled, with a tutar of 3000
            /// adds 1.5 to Saat, FaturalanabilirSaat and AcikSaat and 3000 to Tutar and Acik. A
            /// non-billable entry adds only to Adet, Saat and Tutar, so Tutar includes non-billable
            /// amounts.
            /// </summary>
            public void Ekle(Kayit z)
            {
                decimal saat = z.Ondalik("yuvarlanmis_saat");
                bool faturalanabilir = z.Tam("faturalanabilir") == 1L;
                bool acik = faturalanabilir && z.Tam("faturalandi") != 1L;
                Adet++;
                Saat += saat;
                FaturalanabilirSaat += faturalanabilir ? saat : 0M;
                Tutar += z.Ondalik("tutar");
                AcikSaat += acik ? saat : 0M;
                Acik += acik ? z.Ondalik("tutar") : 0M;
            }
        }

        public static object ZamanRaporu(Uygulama app, SayfaBaglami b)
        {
            // The default start is day 1 of the month two months back, and AddMonths handles the
            // year change. From any day in January this gives November 1 of the previous year, so
            // the range covers the current and two previous months.
            var a = new Aralik(Hkp.TarihMetni(new DateTime(Saat.Bugun.Year, Saat.Bugun.Month, 1).AddMonths(-2)),
                Tr.Bugun());
            return Yerel(yenile =>
            {
                // Reads up to 10,000 entries in the range that pass the access condition on
                // dosya_id, ordered by date. Groups therefore appear in order of their first
                // entry.
                var liste = app.Listele("zaman_kaydi", new Kosul { ["tarih >="] = a.Bas, ["tarih <="] = a.Bit }
                    + Hkp.ErisimKosulu(app, "dosya_id"), "tarih ASC", 10000);

                var avukat = new OrderedDictionary<long, ZamanGrubu>();
                var muvekkil = new OrderedDictionary<long, ZamanGrubu>();
                var isTuru = new Dictionary<string, decimal>(StringComparer.Ordinal);
                foreach (var z in liste)
                {
                    long avukatId = z.Tam("avukat");
                    if (!avukat.TryGetValue(avukatId, out var g))
                    {
                        // The group is stored before Ekle runs, so the stored instance is the one
                        // being updated.
                        avukat[avukatId] = g = new ZamanGrubu();
                    }
                    g.Ekle(z);
                    long muvekkilId = z.Tam("muvekkil_id");
                    if (!muvekkil.TryGetValue(muvekkilId, out var gm))
                    {
                        muvekkil[muvekkilId] = gm = new ZamanGrubu();
                    }
                    gm.Ekle(z);
                    // Hours per work type are summed under the raw is_turu code; labels are
                    // applied only when the chart is built.
                    isTuru[z.Metin("is_turu")] = (isTuru.TryGetValue(z.Metin("is_turu"), out var x) ? x : 0M)
                        + z.Ondalik("yuvarlanmis_saat");
                }
                // The grand total is summed from the per-lawyer groups. Each entry falls into
                // exactly one lawyer group, so this equals the total over all entries.
                var toplam = new ZamanGrubu();

                var avukatSatirlari = new List<object[]>();
                foreach (var (avukatId, g) in avukat)
                {
                    string ad = app.KullaniciAdi(avukatId);
                    avukatSatirlari.Add(new object[]
                    {
                        ad.Length > 0 ? ad : "—", Tr.SayiBicim(g.Adet, 0), Tr.SayiBicim(g.Saat, 2), Tr.SayiBicim(g.FaturalanabilirSaat, 2),
                        "%" + Tr.SayiKisa(g.Saat > 0M ? g.FaturalanabilirSaat / g.Saat * 100M : 0M, 0),
                        Tr.ParaBicim(g.Tutar), g.Acik > 0M
                            ? Kalin(Tr.ParaBicim(g.Acik)) : (object)Tr.ParaBicim(0)
                    });
                    toplam.Adet += g.Adet;
                    toplam.Saat += g.Saat;
                    toplam.FaturalanabilirSaat += g.FaturalanabilirSaat;
                    toplam.Tutar += g.Tutar;
                    toplam.AcikSaat += g.AcikSaat;
                    toplam.Acik += g.Acik;
                }
                // Checked once per rebuild. It only decides whether the mark-billed link is
                // offered, and Faturala checks the permission again itself.
                bool yazabilir = app.Kimlik.Izin("zaman_kaydi", "yaz");
                // Taken from the same insertion-ordered dictionary that produces the rows, so the
                // click index maps to the right client id.
                var muvekkilIdleri = muvekkil.Keys.ToList();
                var muvekkilSatirlari = muvekkil.Select(kv =>
                {
                    long mid = kv.Key;
                    var g = kv.Value;
                    var paket = Ui.Dikey(2,
                        Ui.Baglanti("Faaliyet raporu", () => Gezgin.Yazdir("muvekkil", mid, "faaliyet-raporu")));
                    // The link appears only when the user can write and this client has open
                    // billable amounts in the range.
                    if (yazabilir && g.Acik > 0M)
                    {
                        string ad = app.GorunumAdi("muvekkil", mid);
                        // The confirmation text is fixed at render time with the hours and amount
                        // shown on screen. It is not recomputed when clicked.
                        string soru = ad + " için " + Tr.TarihBicim(a.Bas) + " – " + Tr.TarihBicim(a.Bit)
                            + " arasındaki " + Tr.SayiBicim(g.AcikSaat, 2) + " saatlik (" + Tr.ParaBicim(g.Acik)
                            + ") kayıt faturalandı işaretlensin mi?";
                        paket.Children.Add(Ui.Baglanti("Faturalandı işaretle", () =>
                        {
                            // Declining leaves everything untouched. Confirming runs Faturala with
                            // the current range bounds and then rebuilds the page.
                            if (!Ileti.Sor(soru, "Faturalama", "Evet", "Hayır")) return;
                            Faturala(app, mid, a.Bas, a.Bit);
                            yenile();
                        }));
                    }
                    // Both links are left-aligned so they line up inside the narrow action column.
                    foreach (var eleman in paket.Children.OfType<FrameworkElement>())
                    {
                        eleman.HorizontalAlignment = HorizontalAlignment.Left;
                    }
                    return new object[]
                    {
                        app.GorunumAdi("muvekkil", mid), Tr.SayiBicim(g.Saat, 2), Tr.SayiBicim(g.FaturalanabilirSaat, 2),
                        Tr.ParaBicim(g.Tutar), Tr.SayiBicim(g.AcikSaat, 2), g.Acik > 0M
                            ? Kalin(Tr.ParaBicim(g.Acik)) : (object)Tr.ParaBicim(0), paket
                    };
                }).ToList();

                // Work types are sorted by hours, largest first, and rounded to two decimals
                // before conversion to double for the chart.
                var grafik = isTuru.OrderByDescending(kv => kv.Value).Select(kv => (Hkp.Etiket(Hkp.ZamanIsTurleri, kv.Key), (double)Hkp.Yuvarla(kv.Value, 2))).ToList();

                var yigin = Ui.Dikey(16,
                    TarihFiltresi(a, yenile, () =>
                    {
                        var satirlar = liste.Select(z => (IReadOnlyList<object>)new object[]
                        {
                            Tr.TarihBicim(z["tarih"]), app.KullaniciAdi(z.TamVeyaNull("avukat")),
                            app.GorunumAdi("muvekkil", z.Tam("muvekkil_id")),
                            app.GorunumAdi("dosya", z.Tam("dosya_id")), Hkp.Etiket(Hkp.ZamanIsTurleri, z.Metin("is_turu")),
                            z.Metin("aciklama"), z.Tam("sure_dakika"),
                            CsvSayi(z["yuvarlanmis_saat"]), CsvSayi(z["saatlik_ucret"]), CsvSayi(z["tutar"]),
                            z.Tam("faturalanabilir") == 1L ? "Evet" : "Hayır",
                            z.Tam("faturalandi") == 1L ? "Evet" : "Hayır"
                        }).ToList();
                        DisaAktar.Tablo(app, "zaman-kaydi-" + a.Bas + "-" + a.Bit, "Zaman kaydı",
                            new string[] { "Tarih", "Çalışan", "Müvekkil", "Dosya", "İş türü", "Yapılan iş", "Süre (dk)",
                                "Saat", "Saatlik ücret", "Tutar", "Faturalanabilir", "Faturalandı" },
                            satirlar);
                    }),
                    Izgara(new UIElement[]
                    {
                        Istatistik("Toplam çalışma", Tr.SayiBicim(toplam.Saat, 2) + " saat", "nabiz", "mavi", toplam.Adet + " kayıt"),
                        Istatistik("Faturalanabilir", Tr.SayiBicim(toplam.FaturalanabilirSaat, 2) + " saat", "para", "yesil",
                            Tr.ParaBicim(toplam.Tutar)),
                        Istatistik("Faturalanmamış", Tr.ParaBicim(toplam.Acik), "fis",
                            toplam.Acik > 0M ? "turuncu" : "gri", Tr.SayiBicim(toplam.AcikSaat, 2) + " saat")
                    }, 3, 16, 200),
                    Kart(Ui.Tablo(new TabloSutunu[] { new TabloSutunu("Çalışan", false, "2*", 0d, false), "Kayıt:sag",
                        "Toplam saat:sag", "Faturalanabilir saat:sag", "Oran:sag", "Tutar:sag", "Faturalanmamış:sag" },
                        avukatSatirlari,
                        avukatSatirlari.Count > 0
                            ? (IEnumerable<object>)new object[] { "Toplam", Tr.SayiBicim(toplam.Adet, 0),
                                Tr.SayiBicim(toplam.Saat, 2), Tr.SayiBicim(toplam.FaturalanabilirSaat, 2), null,
                                Tr.ParaBicim(toplam.Tutar), Tr.ParaBicim(toplam.Acik) }
                            : null, null, "Aralıkta zaman kaydı yok.", false), "Çalışana göre"),
                    Kart(Ui.Tablo(new TabloSutunu[] { new TabloSutunu("Müvekkil", false, "2*", 190d, false), "Toplam saat:sag",
                        "Faturalanabilir saat:sag", "Tutar:sag", "Faturalanmamış saat:sag", "Faturalanmamış tutar:sag",
                        new TabloSutunu(string.Empty, false, "Auto", 0d, false) }, muvekkilSatirlari,
                        null,
                        indis => Gezgin.Ac("muvekkil", muvekkilIdleri[indis]),
                        "Aralıkta zaman kaydı yok.", true), "Müvekkile göre")
                );
                // The work-type chart is appended only when at least one entry exists.
                if (grafik.Count > 0)
                {
                    yigin.Children.Add(Kart(Ui.CubukGrafik(grafik, "sayi", 200, "ana"), "İş türüne göre saat"));
                }
                // The note shows the yuvarlama_dk setting, with 6 as the default, so the rounding
                // unit behind yuvarlanmis_saat is visible to the reader.
                yigin.Children.Add(Not("Süreler ayardaki yuvarlama birimine (" + app.SektorAyarTam("yuvarlama_dk", 6L)
                    + " dk) yukarı yuvarlanmıştır. \"Faturalandı işaretle\", seçilen aralıktaki faturalanabilir ve "
                    + "henüz faturalanmamış kayıtları kapatır; ücret tahsilatı ve e-SMM ayrıca kaydedilir."));
                return yigin;
            });
        }

        /// <summary>
        /// Müvekkilin seçilen tarih aralığındaki zaman kayıtlarını faturalandı
        /// olarak işaretler. Tahsilat ve e-SMM ayrıca kaydedilir.
        /// </summary>
        public static FaturaSonucu Faturala(Uygulama app, long muvekkilId, string bas, string bit)
        {
            // The permission is checked here too, since the method is public and may be reached
            // without the UI check. Without permission the user is notified and null is returned,
            // so callers must allow for null.
            if (!app.Kimlik.Izin("zaman_kaydi", "yaz"))
            {
                app.Bildir("hata", "Bu işlem için yetkiniz yok. Yöneticinizle görüşün.");
                return null;
            }
            // A client id of 0 skips Hkp.ZamanFaturala and yields an empty result, which leads to
            // the warning below.
            var sonuc = muvekkilId != 0
                ? Hkp.ZamanFaturala(app, muvekkilId, bas, bit) : new FaturaSonucu(0, 0M, 0M);
            // A count above zero gives a success message with count, hours and amount. Zero gives
            // a warning that nothing was found to bill.
            app.Bildir(sonuc.Adet > 0 ? "basari" : "uyari", sonuc.Adet > 0
                ? app.GorunumAdi("muvekkil", muvekkilId) + ": " + sonuc.Adet + " zaman kaydı ("
                    + Tr.SayiBicim(sonuc.Saat, 2) + " saat, " + Tr.ParaBicim(sonuc.Tutar) + ") faturalandı olarak işaretlendi. "
                    + "Ücreti Tahsilat ekranından kaydedip e-SMM numarasını girin."
                : "Bu aralıkta faturalanacak zaman kaydı bulunamadı.");
            if (sonuc.Adet > 0)
            {
                // The announcement is made only when something changed, so an empty run triggers
                // no follow-up updates.
                KayitIslemleri.Duyur("zaman_kaydi", 0L);
            }
            return sonuc;
        }
    }
}
