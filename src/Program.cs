using System;

namespace TALLENEX.Applications.StruWalker.Controls
{
    /// <summary>
    /// The start: reads a model with the importer that FORMAT names.
    /// </summary>
    static class Program
    {
        const string Usage = "usage: StruWalker.exe FORMAT INPUT...";

        [STAThread]
        static int Main(string[] args)
        {
            Console.Error.WriteLine(Usage);
            return 2;
        }
    }
}
