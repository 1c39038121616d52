// Stands in for the missing CY platform: the session user and role permissions, e-mail, the engine cache.
using System.IO;
using System.Globalization;
using System.Net;
using System.Net.Mail;

namespace CY.Veri;

/// <summary>The signed-in user (app.Kimlik).</summary>
public class Kimlik
{
    readonly Uygulama app;
    internal Kimlik(Uygulama app) => this.app = app;

    /// <summary>The session user's row; null when no one is signed in (system context).</summary>
    public Kayit? Kullanici { get; set; }
    public string? Rol => Kullanici?.MetinVeyaNull("rol");
    public bool Yonetici => Rol == "yonetici";
    public bool Girisli => Kullanici != null;
    public long KullaniciId => Kullanici?.Id ?? 0;
    public string KullaniciAdSoyad => Kullanici?.Metin("ad_soyad") ?? "";

    public Kayit? KullaniciSatiri(long id) => app.Db.Satir("SELECT * FROM sistem_kullanici WHERE id = ?", id);

    /// <summary>Whether the role may "oku" (read) or "yaz" (write) the table; the system context may do all.</summary>
    public bool Izin(string varlik, string islem)
    {
        if (!Girisli) return true;
        if (Rol == null || !app.Sema.Roller.TryGetValue(Rol, out var r)) return false;
        var izinli = islem == "yaz" ? r.Yaz : r.Oku;
        return izinli.Contains("*") || izinli.Contains(varlik);
    }

    public bool RolIzinli(params string[] roller) => Rol != null && roller.Contains(Rol);
}

/// <summary>The outcome of an e-mail.</summary>
public class PostaSonucu
{
    public bool Ok { get; init; }
    public string? Hata { get; init; }
}

/// <summary>E-mail through the SMTP server named in the settings (app.Posta).</summary>
public class PostaServisi
{
    readonly Uygulama app;
    internal PostaServisi(Uygulama app) => this.app = app;

    public PostaSonucu Gonder(IEnumerable<string> alicilar, string konu, string htmlGovde, string kategori)
    {
        var sunucu = app.Ayar("smtp_sunucu", null);
        var gonderen = app.Ayar("smtp_gonderen", null) ?? app.Ayar("firma_eposta", null);
        if (string.IsNullOrWhiteSpace(sunucu) || string.IsNullOrWhiteSpace(gonderen))
            return new PostaSonucu { Hata = "E-posta ayarları eksik: SMTP sunucusu ve gönderen adresi ayarlardan girilmeli." };
        try
        {
            using var ileti = new MailMessage { From = new MailAddress(gonderen), Subject = konu, Body = htmlGovde, IsBodyHtml = true };
            foreach (var a in alicilar.Where(a => !string.IsNullOrWhiteSpace(a))) ileti.To.Add(a);
            if (ileti.To.Count == 0) return new PostaSonucu { Hata = "Alıcı e-posta adresi yok." };
            ileti.Headers.Add("X-Kategori", kategori);
            using var smtp = new SmtpClient(sunucu, (int)app.SektorAyarTam("smtp_port", 25))
            {
                EnableSsl = app.Ayar("smtp_ssl", "0") == "1",
                Timeout = 30_000,
            };
            if (app.Ayar("smtp_kullanici", null) is { Length: > 0 } kullanici)
                smtp.Credentials = new NetworkCredential(kullanici, app.Ayar("smtp_sifre", ""));
            smtp.Send(ileti);
            return new PostaSonucu { Ok = true };
        }
        catch (Exception ex) when (ex is SmtpException or FormatException or InvalidOperationException or IOException)
        {
            return new PostaSonucu { Hata = ex.Message };
        }
    }

    /// <summary>Wraps the body in a plain HTML page with the title and the firm's name.</summary>
    public string Sablon(string baslik, string htmlGovde) =>
        $"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>{Tr.H(baslik)}</title></head><body>" +
        $"<h2>{Tr.H(baslik)}</h2>{htmlGovde}<hr><p>{Tr.H(app.Ayar("firma_adi", "") ?? "")}</p></body></html>";
}

/// <summary>The platform engine (app.Motor).</summary>
public class Motor
{
    /// <summary>Records are always read from the database here, so there is no cache to clear.</summary>
    public void OnbellekTemizle() { }
}
