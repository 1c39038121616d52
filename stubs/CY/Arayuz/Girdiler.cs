// Stands in for the missing CY platform: the input elements Ui returns and the plain data they take.
using System.Windows;
using System.Windows.Controls;
using CY.Veri;

namespace CY.Arayuz;

// Every input is its label stacked over its control, so a form just lays the inputs out.
public sealed class SecimAlani : StackPanel
{
    private readonly ComboBox kutu;

    internal SecimAlani(string? etiket, IEnumerable<SecimOgesi> ogeler, string? secili, string? bosMetin, bool aranabilir)
    {
        kutu = new ComboBox { IsTextSearchEnabled = aranabilir };
        // The empty item carries no value, so choosing it gives a null SeciliDeger.
        if (bosMetin != null) kutu.Items.Add(new SecimOgesi("", bosMetin));
        foreach (var o in ogeler) kutu.Items.Add(o);
        kutu.SelectedItem = kutu.Items.Cast<SecimOgesi>().FirstOrDefault(o => o.Deger == (secili ?? ""));
        kutu.SelectionChanged += (_, _) => Degisti?.Invoke(this, EventArgs.Empty);
        Ui.Etiketle(this, etiket, kutu);
    }

    public string? SeciliDeger => kutu.SelectedItem is SecimOgesi { Deger.Length: > 0 } o ? o.Deger : null;
    public event EventHandler? Degisti;
}

public sealed class TarihAlani : StackPanel
{
    private readonly DatePicker kutu;

    internal TarihAlani(string? etiket, DateTime? deger)
    {
        kutu = new DatePicker { SelectedDate = deger };
        Ui.Etiketle(this, etiket, kutu);
    }

    public DateTime? Deger => kutu.SelectedDate;
}

public sealed class SayiAlani : StackPanel
{
    private readonly TextBox kutu;

    internal SayiAlani(string etiket, decimal? deger, int basamak, string? birim, bool zorunlu, string? ipucu)
    {
        kutu = new TextBox { Text = deger is { } d ? Tr.SayiBicim(d, basamak) : "", ToolTip = ipucu };
        Ui.Etiketle(this, etiket + (birim != null ? " (" + birim + ")" : "") + (zorunlu ? " *" : ""), kutu);
    }

    public decimal? Deger => Tr.SayiCoz(kutu.Text);
}

public sealed class MetinAlani : StackPanel
{
    internal MetinAlani(string etiket, string? deger, string? ipucu, bool zorunlu, bool uzun)
    {
        Kutu = new TextBox { Text = deger ?? "", ToolTip = ipucu };
        if (uzun) { Kutu.AcceptsReturn = true; Kutu.TextWrapping = TextWrapping.Wrap; Kutu.MinHeight = 80; }
        Ui.Etiketle(this, etiket + (zorunlu ? " *" : ""), Kutu);
    }

    public string Deger => Kutu.Text;
    public TextBox Kutu { get; }
}

// genislik is a grid length: "Auto", "46", "*" or "2*".
public sealed class TabloSutunu(string baslik, bool sag = false, string genislik = "*", double minGenislik = 0, bool sar = false)
{
    internal string Baslik => baslik;
    internal bool Sag => sag;
    internal string Genislik => genislik;
    internal double MinGenislik => minGenislik;
    internal bool Sar => sar;

    // "Başlık:sag" is a right-aligned column.
    public static implicit operator TabloSutunu(string tanim)
        => tanim.EndsWith(":sag") ? new(tanim[..^4], true) : new(tanim);
}

public sealed class SecimOgesi(string deger, string etiket)
{
    internal string Deger => deger;
    // The combo box shows an item through ToString.
    public override string ToString() => etiket;
}

// A column span out of 12.
public enum AlanGenisligi { Uc = 3, Dort = 4, Yari = 6, Tam = 12 }

public sealed class SayfaIcerigi(UIElement icerik, string? baslik = null)
{
    internal UIElement Icerik => icerik;
    internal string? Baslik => baslik;
    public List<UIElement> Aksiyonlar { get; } = [];
}
