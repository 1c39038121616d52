using System.Diagnostics;
using CY.Veri;
using Xunit;

namespace HukukPusula.Tests;

/// <summary>The sample office loads into a new database and the screen scenarios find their data.</summary>
public class DemoTestleri
{
    [Fact]
    public void OrnekBuroYuklenir()
    {
        var app = Ortak.YeniUygulama();
        var saat = Stopwatch.StartNew();
        foreach (var demo in app.Davranis.Demolar) demo(app);
        // About a second here; a hook doing costly work per row would show as a slow load.
        Assert.True(saat.Elapsed.TotalSeconds < 30, "Örnek veri " + saat.Elapsed.TotalSeconds + " sn sürdü.");

        foreach (var tablo in new[] { "faiz_orani", "muvekkil", "vekaletname", "dosya", "taraf", "durusma", "evrak", "sure_takip",
            "icra_takip", "icra_kalem", "masraf", "ucret_sozlesmesi", "ucret_taksit", "zaman_kaydi", "tahsilat", "gorev" })
            Assert.True(app.Say(tablo, new Kosul()) > 0, tablo + " boş.");

        // Every pending deadline has a computed last day on a working day (not a weekend or a full holiday).
        var bekleyen = app.Listele("sure_takip", new Kosul { ["durum"] = "bekliyor" });
        var tatil = Hkp.TatilHaritasi(app);
        Assert.NotEmpty(bekleyen);
        foreach (var s in bekleyen)
        {
            var son = Cevir.Tarih(s.Metin("gecerli_son_gun"));
            Assert.True(son != null && s["kalan_gun"] != null, s.Metin("sure_adi") + ": son gün yok.");
            Assert.True(Tr.IsoGun(son.Value) < 6 && !(tatil.TryGetValue(Hkp.TarihMetni(son.Value), out var g) && !g.YarimGun),
                s.Metin("sure_adi") + ": son gün iş günü değil (" + s.Metin("gecerli_son_gun") + ").");
        }

        // The stored remaining claim is the case's own calculation as of today.
        foreach (var t in app.Listele("icra_takip", new Kosul()))
        {
            Assert.False(t.Bos("kalan_alacak"), t.Metin("borclu_ozet") + ": kalan alacak yok.");
            var h = Hkp.IcraHesap(app, t, app.Kalemler("icra_takip", t.Id), Tr.Bugun(), t.Id);
            Assert.Equal(h.KalanAlacak, t.Ondalik("kalan_alacak"));
        }

        // A warning exactly where the total breaks the AAÜT floor or the 25% ceiling.
        var sozlesmeler = app.Listele("ucret_sozlesmesi", new Kosul());
        foreach (var s in sozlesmeler)
        {
            var alt = s.Bos("mahkeme_turu") ? 0m : Hkp.TarifeUcretiHesapla(app, s.Metin("mahkeme_turu"), s.Ondalik("dava_degeri")).Ucret;
            var asar = alt > 0 && s.Ondalik("toplam_ucret") + 0.01m < alt || s.Ondalik("dava_degeri") > 0 && s.Ondalik("toplam_ucret") > s.Ondalik("dava_degeri") * 0.25m + 0.01m;
            Assert.True(asar != s.Bos("uyari_notu"), s.Metin("konu") + ": uyarı " + (asar ? "eksik." : "fazla."));
            // Each sample instalment plan adds up to the computed total the limits are checked on.
            if (s.Ondalik("taksit_toplami") > 0) Assert.Equal(s.Ondalik("taksit_toplami"), s.Ondalik("toplam_ucret"));
        }
        Assert.Contains(sozlesmeler, s => !s.Bos("uyari_notu"));

        // The sector yields seven scenarios; the four that look for data are dropped when it is missing.
        Assert.Equal(7, app.Sektor.EkranSenaryolari(app).Count());
    }
}
