/*
 * Starts the program by handing a new HukukPusulaSektoru and the arguments to Baslat.Calistir,
 * whose result becomes the exit code.
 */
using System;
using CY.Arayuz;
using CY.Veri;

namespace HukukPusula;

public static class Giris
{
    /// <summary>
    /// Runs the main thread in a single-threaded COM apartment.
    /// </summary>
    [STAThread]
    public static int Main(string[] args)
        => Baslat.Calistir(new HukukPusulaSektoru(), args);
}
