/*
 * Converts a text dump of numbered entries into a binary file with the same name and a .bin
 * extension. The constructor opens the source as UTF-8 and runs ToBin at once. ToBin reads an
 * entry count from the first line. For each entry it checks the index line, gathers the text up to
 * a dashed separator and passes it to EncodeString. EncodeString turns tags, whitespace and
 * characters into bytes through Tbl.IndexRev, and ToBin writes an offset table followed by the
 * zero-terminated encoded strings.
 */
using System;
using System.Text;
using System.IO;
using System.Globalization;

namespace KB4
{
    class Xml
    {
        StreamReader reader;
        int NumString;
        string XmlName;
        string BinName;
        Table Tbl = new Table();
        public Xml(string xmlName)
        {
            XmlName = xmlName;
            // Tbl.Rev is called before ToBin runs, because EncodeString looks up every ordinary
            // character in Tbl.IndexRev.
            Tbl.Rev();
            FileStream fs = new FileStream(XmlName, FileMode.Open, FileAccess.Read);
            BinName = Path.ChangeExtension(xmlName,".bin");
            reader = new StreamReader(fs, Encoding.GetEncoding("utf-8"));
            ToBin();
            fs.Close();
        }

        public int ToBin()
        {
            BinaryWriter writer = new BinaryWriter(new FileStream(BinName, FileMode.Create, FileAccess.Write));
            byte[] pad = { 0x00 };
            // The entry count is the four characters at positions 13 to 16 of the first line; a
            // non-numeric value ends the process with exit code 1, and the second line is then
            // skipped unread.
            try {NumString = Int32.Parse(reader.ReadLine().Substring(13, 4));}
            catch(FormatException)
            {
                Console.WriteLine("Broken index string\n{0}",XmlName);
                Environment.Exit(1);
            }
            reader.ReadLine();
            Console.WriteLine(NumString);
            int offset = NumString * 4;
            // Strings are built in a separate memory stream so each offset can go into the table
            // as its entry is read, with all strings appended after the table at the end.
            MemoryStream ms_strings = new MemoryStream();
            BinaryWriter writer_strings = new BinaryWriter(ms_strings);
            for (int i = 0; i < NumString; i++)
            {
                // Each entry's offset counts from the file start: the table of NumString four-byte
                // ints comes first, so with 10 entries the first entry sits at 40.
                int pos = (int)writer_strings.BaseStream.Position + offset;
                try
                {
                    // Each entry starts with a line whose characters 1 to 4 must equal the running
                    // index, so entries must come in order 0, 1, 2 with none missing; a
                    // non-numeric field, end of file or mismatch exits.
                    if (Int32.Parse(reader.ReadLine().Substring(1, 4)) != i)
                    {
                        Console.WriteLine("Broken index string!!\n{0}\nIndex:{1}", XmlName, i);
                        Environment.Exit(1);
                    }
                }
                catch (FormatException)
                {
                    Console.WriteLine("Broken index string!!\n{0}\nIndex:{1}", XmlName, i);
                    Environment.Exit(1);
                }
                catch (NullReferenceException)
                {
                    Console.WriteLine("Broken index string!!\n{0}\nIndex:{1}", XmlName, i);
                    Environment.Exit(1);
                }
                string text = "";

                while (true)
                {
                    string line = reader.ReadLine();
                    if (line == null)
                    {
                        Console.WriteLine("Broken index string!!\n{0}\nIndex:{1}", XmlName, i);
                        Environment.Exit(1);
                    }
                    // A line longer than ten characters that starts with ten dashes ends the
                    // entry; the final newline added by the loop is dropped so only inner line
                    // breaks remain.
                    if (line.Length > 10 && line.Substring(0, 10) == "----------")
                    {
                        text = text.Substring(0, text.Length - 1);
                        break;
                    }
                    text = text + line + "\n";
                }

                writer.Write(pos);
                writer_strings.Write(EncodeString(text,text.Length));
                // Every encoded string is terminated by a single zero byte.
                writer_strings.Write(pad);
            }
            writer.Write(ms_strings.ToArray());
            writer.Flush();
            writer.Close();
            writer_strings.Close();
            return 0;
        }

        byte[] EncodeString(string decodedString,int lenString)
        {
            // Dashes are appended only so the lookahead checks below, which reach up to i + 12,
            // stay inside the array; the loop stops at lenString, so the padding is never encoded.
            decodedString = decodedString +"---------------------------------";
            char[] strs = decodedString.ToCharArray();
            MemoryStream ms = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(ms);
            for (int i = 0; i < lenString; i++)
            {
                // A tag of two hex digits such as <1A/> becomes the byte 0x1A; adding 4 plus the
                // loop's own increment skips all five characters.
                if (strs[i] == '<' && strs[i + 3] == '/' && strs[i + 4] == '>')
                {
                    writer.Write((byte)int.Parse(strs[i + 1].ToString() + strs[i + 2].ToString(), NumberStyles.HexNumber));
                    i = i + 4;
                    continue;
                }
                else if (strs[i] == '<' && strs[i + 5] == '/' && strs[i + 6] == '>')
                {
                    // Four hex digits, as in <1A2B/>, give the two bytes 0x1A then 0x2B.
                    writer.Write((byte)int.Parse(strs[i + 1].ToString() + strs[i + 2].ToString(), NumberStyles.HexNumber));
                    writer.Write((byte)int.Parse(strs[i + 3].ToString() + strs[i + 4].ToString(), NumberStyles.HexNumber));
                    i = i + 6;
                    continue;
                }
                else if (strs[i] == '<' && strs[i + 1] == 'c' && strs[i + 2] == 'h' && strs[i + 3] == 'o' && strs[i + 4] == 'i' && strs[i + 5] == 'c' && strs[i + 6] == 'e' && strs[i + 7] == '/' && strs[i + 8] == '>')
                {
                    writer.Write((byte)0xF0);
                    i = i + 8;
                    continue;
                }
                else if (strs[i] == '\n' && strs[i + 1] == '<' && strs[i + 2] == 'n' && strs[i + 3] == 'e' && strs[i + 4] == 'x' && strs[i + 5] == 't' && strs[i + 6] == 'p' && strs[i + 7] == 'a' && strs[i + 8] == 'g' && strs[i + 9] == 'e' && strs[i + 10] == '/' && strs[i + 11] == '>' && strs[i + 12] == '\n')
                {
                    // A page break counts only with newlines on both sides. It is checked before
                    // the plain newline case, so all thirteen characters become the single byte
                    // 0xFF.
                    writer.Write((byte)0xFF);
                    i = i + 12;
                    continue;
                }
                else if (strs[i] == ' ')
                {
                    writer.Write((byte)0xFC);
                    continue;
                }
                else if (strs[i] == '\t')
                {
                    writer.Write((byte)0xFD);
                    continue;
                }
                else if (strs[i] == '\n')
                {
                    writer.Write((byte)0xFE);
                    continue;
                }
                else
                {
                    int pos = -1;
                    try
                    {
                        // Other characters map to their Tbl.IndexRev value plus one, so index 0 is
                        // written as byte 1; any exception from the lookup exits.
                        pos = (ushort)Tbl.IndexRev[strs[i].ToString()] + 1;
                    }
                    catch (Exception)
                    {
                        Console.WriteLine("Undefined char table!!\n{0}", strs[i]);
                        Environment.Exit(1);
                    }
                    if (pos < 200)
                    {
                        writer.Write((byte)pos);
                    }
                    else
                    {
                        // Values of 200 or more are shifted by 51000 and written high byte first:
                        // index 199 gives 200, then 51200, written as 0xC8 0x00.
                        pos = pos + 51000;
                        writer.Write((byte)((pos / 256) & 0xFF));
                        writer.Write((byte)(pos & 0xFF));
                    }
                    continue;
                }
            }
            return ms.ToArray();
        }
    }
}
