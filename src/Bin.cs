/*
 * Converts a binary string file into a text dump written beside it with an .xml extension, all
 * from the constructor. The file starts with a table of 32-bit offsets, and each offset points to
 * a zero-terminated byte string. ToXml seeks to each offset in turn and calls GetChar until
 * GetChar clears the shared Start flag. GetChar turns one or two bytes into text through Tbl.Index
 * or into a fixed tag.
 */
using System.IO;
using System;
using System.Collections.Generic;
namespace KB4
{
    class Bin
    {
        public bool Start;
        string BinName = "";
        BinaryReader reader;
        List<int> Offsets = new List<int>();
        Table Tbl = new Table();
        int NumString;
        uint Code;
        int LowByte;
        public Bin(string filename)
        {
            FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read);
            reader = new BinaryReader(fs);
            BinName = filename;
            // The first offset also marks where the header ends, so dividing it by four gives the
            // entry count; for example, a first offset of 40 gives 10 strings.
            NumString = reader.ReadInt32() / 4;
            reader.BaseStream.Seek(0, SeekOrigin.Begin);

            for (int i = 0; i < NumString; i++)
                Offsets.Add(reader.ReadInt32());

            // This runs while the reader is still open, because ToXml seeks within it; fs is
            // closed only afterwards.
            ToXml();
            fs.Close();
        }
        public void ToXml()
        {
            ToXml(Path.ChangeExtension(BinName, "xml"));
        }
        public void ToXml(string xmlName)
        {
            FileStream fout = new FileStream(xmlName, FileMode.Create, FileAccess.Write);
            StreamWriter str = new StreamWriter(fout);
            int resultCounter = 0;
            // d4 pads the count, so 12 prints as 0012.
            str.Write("TOTAL_STRING:{0,0:d4}\n******************************\n", NumString);
            foreach (int offset in Offsets)
            {
                long pos = offset;

                reader.BaseStream.Seek(pos, SeekOrigin.Begin);
                // This is reset for each string, and GetChar sets it to false when it reads the
                // 0x00 terminator.
                Start = true;

                str.WriteLine("[{0,0:d4}]", resultCounter);
                while (Start)
                {
                    string s = GetChar();
                    str.Write(s);
                }
                resultCounter++;
            }
            str.Flush();
            str.Close();
        }
        public string GetChar()
        {
            string ch = "iooio";
            Code = reader.ReadByte();
            if (Code == 0x00)
            {
                Start = false;
                return "\n----------------------------------------\n";
            }
            // Single-byte codes 0x01 to 0xC7 map to Index[0] through Index[198].
            if (Code < 0xC8)
                ch = Tbl.Index[Code - 1];
            if (0xEE < Code)
            {
                string x;
                switch (Code)
                {
                    case 0xEF:
                        x = "<EF/>";
                        break;
                    case 0xF0:
                        x = "<choice/>";
                        break;
                    case 0xF1:
                        x = "<F1/>";
                        break;
                    case 0xF2:
                        x = "<F2/>";
                        break;
                    case 0xF3:
                        x = "<F3/>";
                        break;
                    case 0xF4:
                        x = "<F4/>";
                        break;

                    case 0xF5:
                        // F5 takes one extra byte, which is printed in hex inside the tag.
                        x = string.Format("<F5{0,0:X2}/>", reader.ReadByte());
                        break;

                    case 0xF7:
                        x = "<F7/>";
                        break;
                    case 0xF8:
                        x = "<F8/>";
                        break;
                    case 0xFB:
                        x = "<FB/>";
                        break;
                    case 0xFC:
                        x = " ";
                        break;
                    case 0xFD:
                        x = "\t";
                        break;
                    case 0xFE:
                        x = "\n";
                        break;
                    case 0xFF:
                        x = "\n<nextpage/>\n";
                        break;

                    // Any other code from 0xEF up prints the code and blocks until Enter is
                    // pressed.
                    default:
                        x = "<unk>";
                        Console.WriteLine("{0,0:X2}", Code);
                        Console.ReadLine();
                        break;
                }
                return x;
            }
            // Lead bytes 0xC8 to 0xEE take a second byte.
            if (0xC7 < Code)
            {
                LowByte = reader.ReadByte();
                // For 0xC8 0x00, this gives 51200 - 51000 = 200, so index 199 follows straight on
                // from the single-byte range.
                uint val = Code * 256 + (byte)LowByte - 51000;

                try
                {
                    ch = Tbl.Index[val - 1];
                }
                catch (Exception)
                {
                    // A lookup that throws leaves both raw bytes as a hex tag.
                    ch = string.Format("<{0,0:X2}{1,0:X2}/>", Code, LowByte);
                }
            }
            return ch;
        }
    }
}
