/*
 * Runs the sector's registered behaviour tests by their Turkish names. Each name is looked up in
 * app.Davranis.Testler, and the test it finds is run against a new app, so no state carries
 * between cases.
 */
using Xunit;

namespace HukukPusula.Tests;

/// <summary>The sector's own registered behaviour tests, each on a fresh app.</summary>
public class DavranisTestleri
{
    [Theory]
    [InlineData("Süre motoru: başlangıç günü, hafta sonu, resmî tatil, ay sonu, arife ve adli tatil")]
    [InlineData("Dört göz: sorumlu kendi süresini onaylayamaz, stajyer onay veremez, değişiklik onayı düşürür")]
    [InlineData("Evrak tebliği (e-tebligat +5 gün) ve ara karar süreleri kendiliğinden açılır; sonraki duruşma oluşur")]
    [InlineData("İcra kapak hesabı: dönemsel faiz, TBK 100 mahsubu, harç ve AAÜT vekâlet ücreti")]
    [InlineData("Tahsilat vergisi (KDV/stopaj), netten brüte ve masraf avansı cüzdanı")]
    [InlineData("Ücret sözleşmesi: %25 üst sınır ve AAÜT alt sınır uyarısı, taksit tahsilatla kapanır")]
    [InlineData("Zaman kaydı: 6 dk yuvarlama, sözleşmeden saatlik ücret, toplu faturalama ücret alacağına yansır")]
    public void SektorTesti(string ad)
    {
        var app = Ortak.YeniUygulama();
        // The InlineData text must match the registered key exactly, including its Turkish
        // characters and punctuation.
        app.Davranis.Testler[ad](app);
    }
}
