// Stands in for the missing CY platform: only the target of a `using static`, so it stays empty.
namespace CY.Veri;

public static class Sorgu
{
}
