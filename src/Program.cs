/*
 * Reads a mode switch and a file name from the command line, then runs the bin-to-text or xml
 * conversion through a constructor call. It prints usage text when fewer than two arguments are
 * given.
 */
using System;

namespace KB4
{
    class Program
    {
        static void Main(string[] args)
        {
            string filename = "";
            if (args.Length < 2)
            {
                Console.WriteLine("Error!!\nbin to xml : KB4.exe -bin [filename].bin\nxml to bin : KB4.exe -xml [filename].xml\n");
                return;
            }
            string option = args[0];
            filename = args[1];
            // Any option other than -bin or -xml does nothing and prints nothing.
            if (option == "-bin")
            {
                new Bin(filename);
                Console.WriteLine("Done!");
            }
            if (option == "-xml")
            {
                new Xml(filename);
                Console.WriteLine("Done!");
            }
        }
    }
}
