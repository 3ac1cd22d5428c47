// Stand-in for the device maker's definition files: writes a *.dev file in the layout that
// Form1.DeviceLoad reads (see shared/devfile-layout.md) from a short text description.
//
// Description: one record a line, fields separated by a tab or by two or more spaces; empty
// lines and lines starting with '#' are skipped. Strings are written as text and get their ids in
// the order they first appear.
//   header    <plain text before the sections>
//   function  <name> <option> ...        (no option: a function shown as a label only)
//   table     <name>                     (the entry lines after it are its groups)
//   entry     <shown text> <value>       ("value;comment" or a register name)
//   device    <name>                     (the pin lines after it are its pins)
//   device                               (no name: an entry 0 with no second word)
//   pin       <pin number> <function> ...
//   title     <column-pair title>
//   copy      <text>                     (the first is the copyright, "Ver.NNN" the version)
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace DevFileMaker
{
    public static class DevFile
    {
        const int Soffset = 0x100;
        const ushort Last = 0x8000;
        const ushort Fin = 15;

        static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: DevFileMaker <description> <file.dev>");
                return 2;
            }
            File.WriteAllBytes(args[1], Make(File.ReadAllText(args[0])));
            return 0;
        }

        public static byte[] Make(string description)
        {
            List<string> strings = new List<string>();
            // Words of the sections function (2) to copy (7), before encoding.
            List<ushort>[] sections = new List<ushort>[8];
            for (int m = 2; m < sections.Length; m++) sections[m] = new List<ushort>();
            string header = "";
            ushort devices = 0;

            foreach (string raw in description.Split('\n'))
            {
                string line = raw.Trim();
                if (line == "" || line[0] == '#') continue;
                string[] field = Regex.Split(line, "\t+| {2,}");
                if (field[0] == "header")
                {
                    header = line.Substring(field[0].Length).Trim();
                    continue;
                }
                List<ushort> words = new List<ushort>();
                for (int k = 1; k < field.Length; k++)
                {
                    int id = strings.IndexOf(field[k]);
                    if (id < 0)
                    {
                        id = strings.Count;
                        strings.Add(field[k]);
                    }
                    words.Add((ushort)(id + Soffset));
                }
                switch (field[0])
                {
                    case "function":
                    case "entry":
                    case "pin":
                        words[words.Count - 1] |= Last;
                        sections[field[0] == "function" ? 2 : field[0] == "pin" ? 4 : 5].AddRange(words);
                        break;
                    case "table":
                        if (sections[5].Count > 0) sections[5].Add(0);
                        sections[5].Add(words[0]);
                        break;
                    case "device":
                        if (words.Count == 0)
                        {
                            sections[3].Add(0);
                            break;
                        }
                        if (devices > 0) sections[4].Add(0);
                        sections[3].Add(words[0]);
                        sections[3].Add(devices++);
                        break;
                    case "title":
                        sections[6].Add(words[0]);
                        break;
                    case "copy":
                        sections[7].Add(words[0]);
                        break;
                    default:
                        throw new FormatException("Unknown record: " + line);
                }
            }
            if (devices > 0) sections[4].Add(0);

            MemoryStream file = new MemoryStream();
            ulong tcr = 17124345462592 / 17;
            ulong icr = 12830204934013 / 23;
            foreach (byte b in Encoding.ASCII.GetBytes(header))
            {
                Mix(ref tcr, ref icr, b);
                file.WriteByte(b);
            }

            WriteWord(file, 1);
            // The program's own placeholder key, flipped as the text section starts.
            byte[] key = new byte[12];
            for (int pos = 0; pos < key.Length; pos++) key[pos] ^= 0x80;
            int i = 0;
            foreach (string s in strings)
            {
                byte[] plain = Encoding.ASCII.GetBytes(s);
                file.WriteByte((byte)plain.Length);
                for (int n = 0; n < plain.Length; n++)
                {
                    byte b = (byte)(plain[n] ^ key[i++]);
                    Mix(ref tcr, ref icr, b);
                    file.WriteByte(b);
                    if (i >= key.Length)
                    {
                        i = 0;
                        for (int pos = 0; pos < key.Length; pos++)
                            key[pos] += (byte)(n - pos);
                    }
                }
            }
            file.WriteByte(0);

            ushort decoder = (ushort)((tcr & 0xfff) | 0x101);
            for (ushort mode = 2; mode < sections.Length; mode++)
            {
                if (sections[mode].Count == 0) continue;
                WriteWord(file, mode);
                foreach (ushort value in sections[mode])
                {
                    ushort word = (ushort)(value + decoder);
                    Mix(ref tcr, ref icr, word);
                    decoder = (ushort)(decoder << 1);
                    if (decoder > 0xfff) decoder = (ushort)((decoder & 0xffe) + 1);
                    if (decoder <= 0xf) decoder = (ushort)(decoder + 0x10);
                    WriteWord(file, word);
                }
            }
            WriteWord(file, Fin);
            for (int k = 0; k < 5; k++) file.WriteByte((byte)(icr >> (8 * k)));
            for (int k = 0; k < 5; k++) file.WriteByte((byte)(tcr >> (8 * k)));
            return file.ToArray();
        }

        // The checksum step of the layout: both 40-bit registers shift, and a bit carried out of
        // one enters the other.
        static void Mix(ref ulong h, ref ulong l, ushort c)
        {
            l = (l ^ c) << 1;
            h = h << 1;
            if ((l & 0xf0000000000) > 0) { h |= 1; l &= 0xffffffffff; }
            if ((h & 0xf0000000000) > 0) { l |= 1; h &= 0xffffffffff; }
        }

        static void WriteWord(Stream file, ushort word)
        {
            file.WriteByte((byte)word);
            file.WriteByte((byte)(word >> 8));
        }
    }
}
