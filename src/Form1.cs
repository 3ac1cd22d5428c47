/*
 * Loads a binary device definition file, lists its devices, and shows each pin's selectable
 * functions in an editable grid, which can be saved as C register assignments or rebuilt from such
 * a C file. DeviceLoad fills the shared lists Sarray, func, device, pinfunc, tbl, tblid and title.
 * dataGridSet, GetFunc, FindColTop, GetTblId, DgItemSet and the save handler all index into those
 * lists through string ids offset by Soffset. A definition must be loaded (Family button, or the
 * path in a C file's header) before a device can be chosen, and choosing one rebuilds the grid.
 * Saving walks the grid's label cells; loading reloads the definition, rebuilds the grid, then
 * applies each register line through DgItemSet. Window placement, folders and interface strings
 * persist in pinfig.ini, read in the constructor and rewritten when the application exits.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace Pinfig
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Fills Lang with the default interface and status strings, then lets pinfig.ini override
        /// placement, folders, status timing, help page and those strings before the button texts
        /// are taken from Lang.
        /// </summary>
        public Form1()
        {
            // Subscribed first, so pinfig.ini is rewritten on exit even though the settings below
            // may be absent.
            Application.ApplicationExit += new System.EventHandler(this.Application_ApplicationExit);
            InitializeComponent();
            // Without this handler the grid sorts pin names as plain text; NaturalSort compares
            // digit runs by value.
            this.dataGridView1.SortCompare += new DataGridViewSortCompareEventHandler(dataGridView1_SortCompare);

            // The order is fixed because other code reads Lang by index: 5 rejected file, 6
            // version mismatch, 7 missing device line, 8 bad name, 9 bad value, 10 unopenable
            // definition, 11 unsupported device, 12 Help. Replacement lines from the ini file fill
            // these positions in the same order.
            Lang.Add("Family");
            Lang.Add("Save(*.c)");
            Lang.Add("Load(*.c)");
            Lang.Add("Exit");
            Lang.Add("Device");
            Lang.Add("Ileagal definition file !");
            Lang.Add("File version is mismatch !");
            Lang.Add("There is not a line to specify a device.");
            Lang.Add("An unjust register name was detected.  Line no. = ");
            Lang.Add("An unjust register value was detected.  Line no. = ");
            Lang.Add("Can not open the definition file.");
            Lang.Add("This device is not suported.");
            Lang.Add("Help");
            this.Text += " (ver." + Ver + ")";

            int n = 0;
            // The relative name resolves against the working directory, the same place the exit
            // handler writes to.
            if (File.Exists("pinfig.ini"))
            {
                using (TextReader tr = File.OpenText("pinfig.ini"))
                {
                    // The designer gives the dialogs default file names; clearing them keeps those
                    // names out of the first dialog shown.
                    saveFileDialog1.FileName = "";
                    openFileDialog1.FileName = "";
                    openFileDialog2.FileName = "";
                    string s;
                    while((s=tr.ReadLine())!=null)
                    {
                        // Keyed settings need a space after the key; a line without one skips
                        // them, but is still tested for the string-block header below.
                        int space = s.IndexOf(' ');
                        if (space > 0)
                        {
                            // IndexOf(...) == 0 is a prefix test. For "Position 100 200": space is
                            // 8 and n is 12, so Top parses "100 " and Left parses " 200".
                            // short.Parse accepts the surrounding blanks.
                            if (s.IndexOf(IniPos) == 0)
                            {
                                n = s.IndexOf(' ',space+1);
                                Top = short.Parse(s.Substring(space+1,n-space));
                                Left = short.Parse(s.Substring(n));
                            }
                            else if (s.IndexOf(IniForm) == 0)
                            {
                                n = s.IndexOf(' ', space + 1);
                                Width = short.Parse(s.Substring(space + 1, n - space));
                                Height = short.Parse(s.Substring(n));
                            }
                            else if (s.IndexOf(IniDev) == 0)
                            {
                                // The stored folder keeps its trailing separator, as saved by
                                // Device_button_MouseUp.
                                CurrentDir = s.Substring(space + 1);
                            }
                            else if (s.IndexOf(IniWrite) == 0)
                            {
                                SaveDir = s.Substring(space + 1);
                                saveFileDialog1.InitialDirectory = SaveDir;
                            }
                            else if (s.IndexOf(IniCopy) == 0)
                            {
                                // Parses everything after the key, blanks included. For "Copy 2"
                                // CopyTime is 2, which DeviceLoad turns into a 10000 ms status
                                // display.
                                CopyTime = short.Parse(s.Substring(IniCopy.Length));
                            }
                            else if (s.IndexOf(IniHelp) == 0)
                            {
                                HelpPage = s.Substring(space + 1);
                            }
                        }

                        // Tested on every line. The header text contains a space, but it matches
                        // none of the keyed prefixes above.
                        if (s.IndexOf(IniLang) == 0)
                        {
                            // Each following line replaces the next Lang entry until end of file,
                            // all entries are filled, or a line of 200 or more characters appears.
                            // The read comes before the count test, so once every entry is filled
                            // one more line is consumed; the exit handler writes this block last.
                            for (n = 0; (s = tr.ReadLine()) != null && n < Lang.Count && s.Length < 200; n++)
                            {
                                Lang[n] = s;
                            }
                        }
                    }
                }
            }
            // The first five entries go to the controls in Lang order; Help uses entry 12.
            n=0;
            Device_button.Text = Lang[n++];
            Write_button.Text = Lang[n++];
            Read_button.Text = Lang[n++];
            Exit_button.Text = Lang[n++];
            label1.Text = Lang[n++];
            Help_button.Text = Lang[12];
        }

        /// <summary>
        /// Writes pinfig.ini in the format the constructor parses. Only Position, Form, Device,
        /// Write and the string block are written, so Copy and HelpPage lines in the file do not
        /// survive the rewrite.
        /// </summary>
        private void Application_ApplicationExit(object sender, EventArgs e)
        {
            using (TextWriter tw = File.CreateText("pinfig.ini"))
            {
                // Written as plain integers; the constructor reads them back with short.Parse.
                tw.WriteLine("Position {0:D} {1:D}", Top, Left);
                tw.WriteLine("Form {0:D} {1:D}", Width, Height);
                tw.WriteLine("Device " + CurrentDir);
                tw.WriteLine("Write " + SaveDir);
                // The constructor adds thirteen entries, so the string block is written in any run
                // that got past construction.
                if (Lang.Count > 0)
                {
                    tw.WriteLine(IniLang);
                    foreach (string s in Lang)
                    {
                        tw.WriteLine(s);
                    }
                }
            }
            // Detaches the handler so the file is not written a second time.
            Application.ApplicationExit -= new System.EventHandler(this.Application_ApplicationExit);
        }
        /// <summary>
        /// Compares strings left to right. When both sides are at a digit, the whole digit runs are
        /// compared as numbers; other characters compare by code. "P2" versus "P10": 'P' ties, then
        /// 2 &lt; 10 gives -1. null and "" sort first. When values tie, as in "P02" versus "P2",
        /// the remaining length decides, and the longer string sorts later.
        /// </summary>
        int NaturalSort(string x, string y)
        {
            // c1 and c2 are not reset between digit runs. This does not change the result, because
            // reaching a later run means every earlier run compared equal.
            int c1 = 0;
            int c2 = 0;
            int i = 0;
            int j = 0;

            if (x == y) return 0;
            if (x == null) return -1;
            if (y == null) return 1;
            if (x == "") return -1;
            if (y == "") return 1;

            while (i < x.Length && j < y.Length)
            {
                // Only when both sides sit on a digit; a digit against a letter falls to the code
                // comparison, so digits sort before letters.
                if (x[i] >= '0' && x[i] <= '9' && y[j] >= '0' && y[j] <= '9')
                {
                    do
                    {
                        c1 = c1 * 10 + x[i++] - '0';
                    } while (i < x.Length && x[i] >= '0' && x[i] <= '9');
                    do
                    {
                        c2 = c2 * 10 + y[j++] - '0';
                    } while (j < y.Length && y[j] >= '0' && y[j] <= '9');

                    if (c1 > c2) return 1;
                    if (c1 < c2) return -1;
                }
                else
                {
                    if (x[i] > y[j]) return 1;
                    if (x[i] < y[j]) return -1;
                    i++;
                    j++;
                }
            }
            // Every compared position tied, so the string with characters left over sorts after
            // the other.
            if (x.Length > y.Length) return 1;
            if (x.Length < y.Length) return -1;

            return 0;
        }
        /// <summary>
        /// Orders device entries by their names: element 0 is a string id, and Sarray holds it at
        /// id minus Soffset. DeviceLoad removes entries below Soffset before this sort runs.
        /// </summary>
        int CompDevice(ushort[] ux, ushort[] uy)
        {
            string x = Sarray[ux[0] - Soffset];
            string y = Sarray[uy[0] - Soffset];

            return NaturalSort(x, y);
        }

        /// <summary>
        /// Empty cells become "", which NaturalSort places first. Setting Handled stops the grid
        /// from also applying its default comparison.
        /// </summary>
        private void dataGridView1_SortCompare(object sender, DataGridViewSortCompareEventArgs e)
        {
            string x = e.CellValue1 == null ? "" : e.CellValue1.ToString();
            string y = e.CellValue2 == null ? "" : e.CellValue2.ToString();
            e.SortResult = NaturalSort(x,y);
            e.Handled = true;
        }

        /// <summary>
        /// Orders register lines for the C file by name, so "REG2" comes before "REG10".
        /// </summary>
        int CompRegister(register rx, register ry)
        {
            string x = rx.name;
            string y = ry.name;

            return NaturalSort(x, y);
        }
        /// <summary>
        /// Strips a trailing digit run and one underscore before it: "TRISB_5" gives "TRISB", and
        /// "PORTB" stays as it is. If the digit scan reaches the first character, the result is an
        /// empty string, as for "A1". GetFunc uses the result to search for the register name.
        /// </summary>
        string WildStr(string s)
        {
            int i = s.Length - 1;
            while ((s[i] <= '9') && (s[i] >= '0'))
            {
                i--;
                if (i == 0) return "";
            }
            if (s[i] == '_') i--;

            return s.Substring(0,i+1);
        }
        /// <summary>
        /// Returns the trailing run of digits and '-' characters: "RB5" gives "5", "AN10" gives
        /// "10". The result is empty when the string ends with '-' or has no trailing digit.
        /// </summary>
        string WildNum(string s)
        {
            int i;
            if (s[s.Length - 1] == '-') return "";
            // Walks left while the character is a digit or '-'; i stops on the first character
            // outside that run, or at -1.
            for (i = s.Length - 1; (i >= 0) && ((s[i] <= '9') && (s[i] >= '0') || (s[i] == '-')); i--);
            s = s.Substring(i + 1);

            return s;
        }
        /// <summary>
        /// Appends one label and value column pair by copying the templates of columns 1 and 2.
        /// This keeps the layout in which odd columns hold labels and even columns hold values.
        /// </summary>
        void ColumnAdd()
        {
            DataGridViewColumn Onecol = new DataGridViewColumn();
            DataGridViewColumn OneVal = new DataGridViewColumn();

            Onecol.CellTemplate = dataGridView1.Columns[1].CellTemplate;
            OneVal.CellTemplate = dataGridView1.Columns[2].CellTemplate;
            dataGridView1.Columns.Add(Onecol);
            dataGridView1.Columns.Add(OneVal);
        }
        /// <summary>
        /// Finds the last character with bit 0x20 clear, which covers uppercase letters and '_'. If
        /// it is the final character, sr is returned as it is. Otherwise the text is cut after the
        /// next character, which changes: a digit is raised by n ("RA0", n=2 gives "RA2"); for a
        /// lowercase letter, the uppercase of the letter n places further on is used.
        /// </summary>
        string WildReg(string sr,int n)
        {
            int c;
            for (c = sr.Length - 1; c >= 0; c--)
            {
                if ((sr[c] & 0x20) == 0)
                {
                    if (c == (sr.Length - 1)) break;
                    c++;

                    if (sr[c] >= '0' && sr[c] <= '9')
                    {
                        sr = sr.Substring(0, c) + ((char)(sr[c] + n));
                        break;
                    }
                    else if (sr[c] >= 'a')
                    {
                        sr = sr.Substring(0, c) + ((char)(sr[c + n] & 0x5f));
                        break;
                    }
                }
            }
            return sr;
        }
        /// <summary>
        /// CurrentDev is also the device name written into a saved file's header.
        /// </summary>
        private void deviceCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            CurrentDev = deviceCombo.Text;
            dataGridSet(CurrentDev);
        }

        /// <summary>
        /// pinfunc holds one pin table per device, separated by 0 words. This returns the index
        /// where table id starts, or -1 if the list runs out first. For [a,b,0,c,0,d] and id 2, the
        /// zeros at 2 and 4 are passed and the result is 5. A zero in the last slot also gives -1.
        /// </summary>
        int GetPinTableTop(int id)
        {
            int pos = 0;
            while (id > 0)
            {
                if (pinfunc[pos] == 0)
                    id--;
                pos++;
                if (pos >= pinfunc.Count())
                    return -1;
            }
            return pos;
        }

        /// <summary>
        /// Rebuilds the grid for device dev from its pin table. In that table, a pin's first word
        /// is its name id and its following words are function ids; 0x8000 on a word marks the
        /// pin's last word, and a word below Soffset ends the table. Each row gets the pin name in
        /// cell 0, then label and value pairs at columns 2n-1 and 2n for the pin's n-th function. A
        /// value cell is a combo box built from the function's option strings.
        /// </summary>
        void dataGridSet(string dev)
        {
            int i, j, n;
            string s,s1;
            int n1, n2, n3, x;
            char[] delim;
            string[] tmps;
            int spos, tblbase;
            int tblid2;
            bool first;
            ushort dataUs;

            dataGridView1.Rows.Clear();
            dataGridView1.ColumnCount = 3;
            // Maps the device name to its string id and finds the device entry; element 1 is the
            // number of its pin table.
            i = device.FindIndex(tmp => tmp[0] == (Sarray.IndexOf(dev) + Soffset));
            j = device[i][1];
            i = GetPinTableTop(j);
            if (i < 0)
                return;
            dataGridView1.Focus();
            // n counts the cells of the current pin: 0 means the next word starts a new row. j
            // counts rows added, so the current row is j-1.
            for (n = 0,j=0;i<pinfunc.Count;i++)
            {
                s = "";
                s1 = "";
                dataUs = pinfunc[i];
                if ((dataUs & 0x7fff) >= Soffset)
                {
                    s = Sarray[(dataUs & 0x7fff)-Soffset];
                    // The first word of a pin becomes a new row holding the pin name.
                    if (n == 0)
                    {
                        dataGridView1.Rows.Add();
                        dataGridView1.Rows[j].Cells[0].Value = s;
                        n++;j++;
                    }
                    else
                    {
                        // Function names are looked up in func by id without the end-of-pin flag.
                        n1 = func.FindIndex(us=>us[0]==(dataUs & 0x7fff));
                        if (n1 >= 0)
                        {
                            // A lone final function with no option list is shown as plain text in
                            // the first label column, without a combo box.
                            if (func[n1][1]==0 && dataUs >= 0x8000 && n==1)
                            {
                                // For the n-th function the pair is at 2n-1 and 2n, so a pair is
                                // added once 2n reaches the column count. For n=2 with 3 columns,
                                // ColumnAdd makes 5.
                                if ((n * 2) >= dataGridView1.Columns.Count)
                                {
                                    ColumnAdd();
                                }
                                dataGridView1.Rows[j-1].Cells[(n * 2) -1].Value = s;
                                n++;
                            }
                            else for (n2 = 1; n2 < 10 && func[n1][n2] > 0; n2++)
                            {
                                string comment = "";
                                s1 = WildNum(s);
                                DataGridViewComboBoxCell box = new DataGridViewComboBoxCell();
                                string ts;
                                ts = Sarray[func[n1][n2] - Soffset];
                                // The text before the first '=' becomes the label prefix, such as
                                // the register name.
                                x = ts.IndexOf('=');
                                if (x > 0)
                                {
                                    comment = ts.Substring(0, x);
                                }

                                x = ts.IndexOf("=%");
                                n3 = ts.IndexOf('_');

                                // A bit option of the form "REG=%k_A|B" or "REG=%k_A&B", where
                                // "=%" appears before the first underscore.
                                if ((x>0) && (x < n3))
                                {
                                    if (ts.Contains<char>('|') || ts.Contains<char>('&'))
                                    {
                                        // The label number is the function's trailing number minus
                                        // the optional k. For "ANSEL=%8_Dig&Ana" on function
                                        // "AN10" this is 10-8=2, so the label becomes "ANSEL_2".
                                        int tmpi = 0;
                                        if (WildNum(s) != "")
                                        {
                                            tmpi = int.Parse(WildNum(s));
                                        }
                                        if (n3 > x + 2)
                                        {
                                            tmpi -= int.Parse(ts.Substring(x + 2, n3 - x - 2));
                                        }
                                        s1 = tmpi.ToString();
                                        ts=ts.Substring(n3+1);
                                        delim = new char[2]{'&','|'};
                                        tmps = ts.Split(delim);
                                        // Only an option with exactly two choices gets items. '&'
                                        // preselects the second choice and '|' the first, so
                                        // "Dig&Ana" starts at "Ana".
                                        if (tmps.Count()==2)
                                        {
                                            box.Items.Add(tmps[0]);
                                            box.Items.Add(tmps[1]);
                                            if (ts.Contains<char>('&'))
                                                box.Value = tmps[1];
                                            else
                                                box.Value = tmps[0];
                                        }
                                    }
                                    else
                                    {
                                        // Without '|' or '&' the digits at the end of the option
                                        // advance n. That many column pairs are skipped, so later
                                        // functions of this pin land further right.
                                        n += int.Parse(WildNum(ts));
                                        while ((n * 2) > dataGridView1.Columns.Count)
                                        {
                                            ColumnAdd();
                                        }
                                    }
                                }
                                else if (ts.IndexOf('#') == 0)
                                {
                                    x = ts.IndexOf('|');
                                    if (x < 0) x = ts.IndexOf('=');
                                    if (x > 1)
                                    {
                                        // The table name is the text between '#' and the first
                                        // '|', or the first '=' if there is no '|'. It also
                                        // becomes the label prefix.
                                        ts = ts.Substring(1, x - 1);
                                        comment = ts;
                                        tblid2 = tblid.FindIndex(tmp => tmp[0] == (Sarray.IndexOf(ts) + Soffset));
                                        if (tblid2 >= 0)
                                        {

                                            // A table ends where the next tblid entry starts, or
                                            // at the end of tbl for the last entry.
                                            if (tblid2 == (tblid.Count() - 1))
                                                spos = tbl.Count();
                                            else
                                                spos = tblid[tblid2 + 1][1];
                                            tblbase = tblid[tblid2][1];
                                            first = true;
                                            // Groups in tbl end with a word flagged 0x8000. The
                                            // first word of each group becomes one combo item, so
                                            // item i corresponds to group i.
                                            for (n3 = tblbase; n3 < spos; n3++)
                                            {
                                                if (first)
                                                {
                                                    box.Items.Add(Sarray[(tbl[n3] & 0x7fff) - Soffset]);
                                                    first = false;
                                                }
                                                if (tbl[n3] >= 0x8000)
                                                    first = true;
                                            }
                                            box.Value = box.Items[0];
                                        }
                                    }
                                }
                                if (box.Items.Count > 0)
                                {
                                    if ((n * 2) >= dataGridView1.Columns.Count)
                                    {
                                        ColumnAdd();
                                    }
                                    // Labels look like "TRISB_5". The tooltip keeps the full
                                    // function name, which the save handler passes to GetFunc.
                                    s1 = comment + '_' + s1;
                                    dataGridView1.Rows[j-1].Cells[(n * 2) - 1].Value = s1;
                                    dataGridView1.Rows[j - 1].Cells[(n * 2) - 1].ToolTipText = s;
                                    dataGridView1.Rows[j - 1].Cells[(n * 2) - 1].ReadOnly = true;
                                    // Replaces the text cell with the combo box.
                                    dataGridView1.Rows[j - 1].Cells[(n * 2)] = box;
                                    n++;
                                }
                            }
                        }
                    }
                }
                // The flag on the pin's last word makes the next word start a new row.
                if (dataUs >= 0x8000) n = 0;
                // A word below Soffset without the flag, including the 0 separator, ends this
                // device's table.
                if (dataUs < Soffset) break;
            }
            // One more label-style column is appended after the last pair.
            DataGridViewColumn last = new DataGridViewColumn();
            last.CellTemplate = dataGridView1.Columns[1].CellTemplate;
            dataGridView1.Columns.Add(last);
            // NaturalSort is hooked into SortCompare, so "P10" sorts after "P2". A pending edit of
            // the first cell would be committed over the first pin by the sort.
            dataGridView1.CancelEdit();
            dataGridView1.Sort(dataGridView1.Columns[0], ListSortDirection.Ascending);

            // Label columns get their headers from title in order, with widths copied from the
            // first pair, and they become sortable. Columns beyond the title count keep their
            // template header.
            for (i = 1; i * 2 < dataGridView1.Columns.Count; i++)
            {
                if (i <= title.Count())
                {
                    dataGridView1.Columns[(i * 2) - 1].HeaderText = Sarray[title[i - 1] - Soffset];
                }
                dataGridView1.Columns[(i * 2) - 1].Width = dataGridView1.Columns[1].Width;
                dataGridView1.Columns[i * 2].Width = dataGridView1.Columns[2].Width;
                dataGridView1.Columns[(i * 2) - 1].SortMode = DataGridViewColumnSortMode.Automatic;
            }
            // Row headers are set after the sort, so each header follows its own row.
            for (i = 0;i<dataGridView1.RowCount;i++)
            {
                dataGridView1.Rows[i].HeaderCell.Value = dataGridView1.Rows[i].Cells[0].Value;
            }
            // Cells that were never filled are made read-only, so the user cannot type into gaps
            // in the layout.
            for (i = 0; i < dataGridView1.RowCount; i++)
            {
                for (n = 1; n < dataGridView1.Columns.Count; n++)
                {
                    if (dataGridView1.Rows[i].Cells[n].Value == null)
                        dataGridView1.Rows[i].Cells[n].ReadOnly = true;
                }
            }
        }

        /// <summary>
        /// Loads the chosen .dev file and resets the device choice and the grid to the three
        /// design-time columns. DevPath is kept for the header of a saved file. DeviceLoad reports
        /// problems in the status bar.
        /// </summary>
        private void Device_button_MouseUp(object sender, MouseEventArgs e)
        {
            toolStripStatusLabel1.Text = "";
            openFileDialog1.Filter = "Device File|*.dev";
            openFileDialog1.InitialDirectory = CurrentDir;
            openFileDialog1.FileName = "";
            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                string s = openFileDialog1.FileName;
                // Keeps the folder with its trailing separator for the next dialog.
                CurrentDir = s.Substring(0,s.LastIndexOf(Path.DirectorySeparatorChar)+1);
                DeviceLoad(openFileDialog1.FileName);
                deviceCombo.Text = "";
                dataGridView1.Rows.Clear();
                dataGridView1.ColumnCount = 3;
                dataGridView1.Columns[1].HeaderText = "";
                DevPath = openFileDialog1.FileName;
            }
        }
        /// <summary>
        /// Clears every table, then reads the file. The file starts with a header of bytes from
        /// 0x20 upward; the control byte that ends it, together with the next byte, names the first
        /// section. Each section is read until a word no larger than fin, which names the next
        /// section. After fin, ten bytes of checksum are compared and the version range is checked.
        /// A rejected file clears the tables again. The method returns true whenever the file
        /// exists, even if it was rejected.
        /// </summary>
        bool DeviceLoad(string filename)
        {
            Sarray.Clear();
            func.Clear();
            device.Clear();
            pinfunc.Clear();
            tbl.Clear();
            tblid.Clear();
            title.Clear();
            if (File.Exists(filename))
            {
                using (BinaryReader br = new BinaryReader(File.OpenRead(filename)))
                {
                    ushort decoder = 0;
                    // placeholder for the definition file decoding key
                    byte[] key = new byte[12];
                    // tcr and icr are the two halves of a running checksum that crc1 and crc2
                    // advance over the data bytes and words.
                    ulong tcr,icr;
                    byte ch;
                    int mode;
                    int i, n;
                    int pos;
                    int tblbase;
                    int read;
                    int version = 0;
                    ushort rd;
                    string s;
                    bool crcOk;
                    tcr = 17124345462592;
                    icr = 12830204934013;
                    tcr = tcr / 17;
                    icr = icr / 23;

                    // Header bytes only feed the checksum. The first byte below 0x20 ends the
                    // header.
                    for (ch = (byte)br.ReadByte(); ch >= 0x20; ch = (byte)br.ReadByte())
                    {
                        crc1(ref tcr,ref icr, ch);
                    }
                    // Little-endian: bytes 0x01 0x00 give mode 1, the text section.
                    mode = ch | (br.ReadByte() << 8);
                    // Each case leaves the next section's code in rd. rd is preset to fin, so a
                    // mode with no case, such as n or m8 to m14, ends parsing.
                    while (mode < (int)ModeList.fin)
                    {
                        rd = (ushort)ModeList.fin;
                        switch ((ModeList)mode)
                        {
                        // Strings are stored as a length byte followed by that many bytes, and a
                        // length of 0 ends the run. Each byte is added to the checksum before it
                        // is XORed with the rolling key. Bytes are turned into ASCII and added to
                        // Sarray in file order, so a string's id is Soffset plus its position.
                        case ModeList.text:
                            i = 0;
                            for (n = 0; n < key.Count(); n++)
                                key[n] ^= 0x80;
                            do
                            {
                                byte[] temp;
                                read = br.ReadByte();
                                if (read > 0)
                                {
                                    temp = br.ReadBytes(read);
                                    for (n = 0; n < read; n++)
                                    {
                                        crc1(ref tcr, ref icr, temp[n]);
                                        temp[n] ^= key[i++];
                                        // After each full pass over the key, every key byte is
                                        // advanced by n - pos, so later strings use different key
                                        // bytes.
                                        if (i >= key.Count())
                                        {
                                            i = 0;
                                            for (pos = 0; pos < key.Count(); pos++)
                                                key[pos] += (byte)(n - pos);
                                        }
                                    }
                                    s = Encoding.ASCII.GetString(temp);
                                    Sarray.Add(s);
                                }
                            } while (read > 0);
                            rd = br.ReadUInt16();
                            // The word decoder is seeded from the checksum state after the
                            // strings, so the word sections depend on the text section being read
                            // first. If the low bits of tcr are 0x234, the seed is 0x335.
                            decoder = (ushort)((tcr & 0xfff) | 0x101);
                            break;
                        // Each function record is a name id followed by option ids. A word flagged
                        // 0x8000, or a 0, ends the record. Ids are stored without the flag in a
                        // 16-slot array whose unused slots stay 0, and dataGridSet uses that 0 as
                        // the end of the options.
                        case ModeList.function:
                            // Values 0 to ModeList.fin are never data words: any such word ends the
                            // section and becomes the next mode.
                            while ((rd = br.ReadUInt16()) > (int)ModeList.fin)
                            {
                                ushort[] tmp = new ushort[16];
                                rd = crc2(ref tcr,ref icr,ref decoder,rd);
                                tmp[0] = (ushort)(rd & 0x7fff);
                                pos = 1;
                                while (rd < 0x8000 && rd != 0)
                                {
                                    rd = br.ReadUInt16();
                                    rd = crc2(ref tcr, ref icr, ref decoder, rd);
                                    tmp[pos++] = (ushort)(rd & 0x7fff);
                                }
                                func.Add(tmp);
                            }
                            break;
                        // Device records are pairs of name id and pin table number. A lone 0 adds
                        // an entry [0,0]. Other words below Soffset are skipped without reading a
                        // partner.
                        case ModeList.device:
                            while ((rd = br.ReadUInt16()) > (int)ModeList.fin)
                            {
                                ushort[] tmp = new ushort[2];
                                rd = crc2(ref tcr, ref icr, ref decoder, rd);
                                tmp[0] = rd;
                                if (rd >= Soffset)
                                {
                                    rd = br.ReadUInt16();
                                    rd = crc2(ref tcr, ref icr, ref decoder, rd);
                                    tmp[1] = rd;
                                    device.Add(tmp);
                                }
                                else if (rd == 0)
                                {
                                    tmp[1] = 0;
                                    device.Add(tmp);
                                }
                            }
                            break;
                        // Pin words are kept with their flags: 0x8000 ends a pin and 0 separates
                        // the tables of different devices.
                        case ModeList.pin:
                            while ((rd = br.ReadUInt16()) > (int)ModeList.fin)
                            {
                                rd = crc2(ref tcr, ref icr, ref decoder, rd);
                                pinfunc.Add(rd);
                            }
                            break;
                        // The first word, or the word after a 0, names a table, and tblid records
                        // that name with the current length of tbl as the table's start. Other
                        // words are appended to tbl. After a 0, a raw word that is neither 0 nor
                        // above Soffset ends the section and is used as the next mode without
                        // decoding.
                        case ModeList.table:
                            tblbase = -1;
                            while ((rd = br.ReadUInt16()) > (int)ModeList.fin)
                            {
                                rd = crc2(ref tcr, ref icr, ref decoder, rd);
                                if ((tblbase < 0) || (rd == 0))
                                {
                                    if (tblbase < 0) tblbase = 0;
                                    if (rd == 0)
                                    {
                                        rd = br.ReadUInt16();
                                        if (rd == 0 || rd > Soffset)
                                            rd = crc2(ref tcr, ref icr, ref decoder, rd);
                                        else
                                            break;
                                    }
                                    {
                                        ushort[] temp = new ushort[2];
                                        temp[0] = rd;
                                        temp[1] = (ushort)tblbase;
                                        tblid.Add(temp);
                                    }
                                }
                                else
                                {
                                    tbl.Add(rd);
                                    tblbase++;
                                }
                            }
                            break;
                        // Header string ids, one for each label column in dataGridSet.
                        case ModeList.title:
                            while ((rd = br.ReadUInt16()) > (int)ModeList.fin)
                            {
                                rd = crc2(ref tcr, ref icr, ref decoder, rd);
                                title.Add(rd);
                            }
                            break;
                        case ModeList.copy:
                            rd = br.ReadUInt16();
                            if (rd >= Soffset)
                            {
                                rd = crc2(ref tcr, ref icr, ref decoder, rd);
                                CopyRight = Sarray[rd-Soffset];
                            }
                            while ((rd = br.ReadUInt16()) > (int)ModeList.fin)
                            {
                                rd = crc2(ref tcr, ref icr, ref decoder, rd);
                                s = Sarray[rd-Soffset];
                                if (s.Substring(0, 4) == "Ver.")
                                {
                                    version = int.Parse(s.Substring(4));
                                }
                            }
                            break;
                        }
                        mode = rd;
                    }
                    // Ten trailing bytes hold the two 40-bit checksum halves little-endian: the
                    // first five bytes are icr and the last five are tcr.
                    byte[] cr = br.ReadBytes(10);
                    deviceCombo.Items.Clear();
                    crcOk = tcr == (((ulong)cr[9] << 32) + ((ulong)cr[8] << 24) + ((ulong)cr[7] << 16) + ((ulong)cr[6] << 8) + cr[5])
                        && icr == (((ulong)cr[4] << 32) + ((ulong)cr[3] << 24) + ((ulong)cr[2] << 16) + ((ulong)cr[1] << 8) + cr[0]);
                    // Devices are listed only for a file whose checksum matches and whose version
                    // lies within VerMin..VerMax.
                    if (crcOk
                        && version>=VerMin
                        && version<=VerMax)
                    {
                        // An entry stored as 0 names no string and no device to list.
                        device.RemoveAll(tmp => tmp[0] < Soffset);
                        // Sorted by name through NaturalSort, so the combo lists "X9" before
                        // "X10".
                        device.Sort(CompDevice);
                        for (i = 0; i < device.Count(); i++)
                        {
                            deviceCombo.Items.Add(Sarray[device[i][0] - Soffset]);
                        }

                        if(CopyTime > 0)
                        {
                            // With no directory separator in filename, LastIndexOf gives -1 and
                            // the whole name is shown.
                            s='"'+filename.Substring(filename.LastIndexOf(Path.DirectorySeparatorChar)+1)+'"'+" © "+CopyRight;
                            toolStripStatusLabel1.Text = s;
                            timer1.Interval = CopyTime * 5000;
                            timer1.Start();
                        }
                    }
                    else
                    {
                        Sarray.Clear();
                        func.Clear();
                        device.Clear();
                        pinfunc.Clear();
                        tbl.Clear();
                        tblid.Clear();
                        title.Clear();
                        // The combo was cleared above, so a rejected file leaves no device to
                        // choose.
                        if (!crcOk)
                        {
                            toolStripStatusLabel1.Text = Lang[5];
                        }
                        else
                        {
                            toolStripStatusLabel1.Text = Lang[6];
                        }
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Advances the 40-bit halves with one byte: c is XORed into l, then both halves shift left
        /// one bit. A bit pushed past bit 39 is dropped from its half and set as bit 0 of the other
        /// half. l = 0x8000000000 becomes 0 and sets bit 0 of h.
        /// </summary>
        void crc1(ref ulong h,ref ulong l,byte c)
        {
            l = (l ^ c) << 1;
            h = (h << 1);
            if ((l & 0xf0000000000) > 0) { h |= 1; l &= 0xffffffffff; }
            if ((h & 0xf0000000000) > 0) { l |= 1; h &= 0xffffffffff; }
        }
        /// <summary>
        /// Adds the raw word i to the checksum exactly as crc1 does, so the stored checksum covers
        /// the words as they appear in the file. It returns i minus enc modulo 65536, then advances
        /// enc. Every call changes enc, so words must pass through here in file order.
        /// </summary>
        ushort crc2(ref ulong h,ref ulong l,ref ushort enc,ushort i)
        {
            ushort r;

            l = (l ^ i) << 1;
            h = (h << 1);
            if ((l & 0xf0000000000) > 0) { h |= 1; l &= 0xffffffffff; }
            if ((h & 0xf0000000000) > 0) { l |= 1; h &= 0xffffffffff; }

            r = (ushort)(i - enc);
            // enc is doubled and kept to 12 bits, with a 1 added on overflow, and is lifted by
            // 0x10 when it falls to 0xf or below. For enc 0x900: 0x1200 & 0xffe is 0x200, plus 1
            // gives 0x201.
            enc = (ushort)(enc << 1);
            if (enc > 0xfff) enc = (ushort)((enc & 0xffe) + 1);
            if (enc <= 0xf) enc = (ushort)(enc + 0x10);
            return r;
        }

        private void Exit_button_MouseUp(object sender, MouseEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Finds the option string of function pinname that a grid label refers to. The label's
        /// number is stripped ("TRISB_5" to "TRISB"). An option whose text contains that name at
        /// position 0 is taken at once, as is a '#' option with the name right after the '#'. A
        /// match at position 1 in any other option is kept, but a later option can still replace
        /// it. Returns "" when nothing matches.
        /// </summary>
        string GetFunc(string pinname, string reg)
        {
            int n, n1;
            string fs = "";
            if (pinname == "") return fs;
            if (reg == "") return fs;
            n = func.FindIndex(tmp => tmp[0] == (Sarray.IndexOf(pinname) + Soffset));
            if (n >= 0)
            {
                reg = WildStr(reg);
                for (n1 = 1; n1 < func[n].Count(); n1++)
                {
                    if (func[n][n1] >= Soffset)
                    {
                        int k;
                        if ((k = Sarray[func[n][n1] - Soffset].IndexOf(reg)) >= 0 && k <= 1)
                        {
                            fs = Sarray[func[n][n1] - Soffset];
                            if (k == 0 ||(k==1 && (fs[0]=='#'))) break;
                        }
                    }
                }
            }
            return fs;
        }
        /// <summary>
        /// Finds the named table and skips val groups, each ending with a 0x8000 word. It returns
        /// the index of the second word of the chosen group, or -1 for an unknown table. For groups
        /// [10,11] and [12,13] with val 1, the result is 13.
        /// </summary>
        int GetTblIdByVal(string tableName, int val)
        {
            int id;
            int i;
            id = Sarray.IndexOf(tableName);
            if (id >= 0)
                id = tblid.FindIndex(tmp => tmp[0] == (id + Soffset));
            if (id < 0) return -1;
            i = tblid[id][1];
            while (val > 0)
            {
                if (tbl[i] >= 0x8000)
                    val--;
                i++;
            }
            return i + 1;
        }

        /// <summary>
        /// Saves the current device as C assignments. The header line "// Device:NAME [definition
        /// path]" is what Read_button_Click parses back. Each label cell is matched to its option
        /// string through GetFunc, the chosen combo items are turned into register values in Li,
        /// and the lines are written sorted by name. Nothing happens until a device is chosen.
        /// </summary>
        private void Write_button_MouseUp(object sender, MouseEventArgs e)
        {
            toolStripStatusLabel1.Text = "";
            if (deviceCombo.Text == "") return;

            saveFileDialog1.Filter = "C Source File|*.c";
            if (saveFileDialog1.ShowDialog() == DialogResult.OK)
            {
                if (File.Exists(saveFileDialog1.FileName))
                {
                    string bk= saveFileDialog1.FileName;
                    // The backup replaces the extension after the last '.', so "pins.c" is moved
                    // to "pins.bak", replacing an older backup.
                    bk = bk.Substring(0, bk.LastIndexOf('.') + 1) + "bak";
                    if (File.Exists(bk))
                        File.Delete(bk);
                    File.Move(saveFileDialog1.FileName, bk);
                }
                SaveDir = saveFileDialog1.FileName.Substring(0, saveFileDialog1.FileName.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                using (TextWriter tw = File.CreateText(saveFileDialog1.FileName))
                {
                    int i, n, n1;
                    int val;
                    List<register> Li=new List<register>();
                    tw.WriteLine("// Device:" + CurrentDev + " ["+DevPath+']');
                    for (i = 0; i < dataGridView1.Rows.Count; i++)
                    {
                        // Labels sit at odd indices and their combo boxes at n+1.
                        for (n = 1; n < dataGridView1.Rows[i].Cells.Count; n += 2)
                        {
                            if (dataGridView1.Rows[i].Cells[n].Value != null)
                            {
                                string s,s0;
                                s = dataGridView1.Rows[i].Cells[n].Value.ToString();
                                val = 0;
                                // The bit comes from the label number: "TRISB_5" gives 1 << 5 =
                                // 0x20.
                                if ((s0 = WildNum(s)) != "")
                                {
                                    val = 1 << int.Parse(s0);
                                }
                                // dataGridSet stored the function name as the tooltip, and GetFunc
                                // needs it to find the option string.
                                s0 = dataGridView1.Rows[i].Cells[n].ToolTipText;
                                s = GetFunc(s0, s);
                                if (s != "")
                                {
                                    DataGridViewComboBoxCell dx = (DataGridViewComboBoxCell)dataGridView1.Rows[i].Cells[n + 1];
                                    n1 = s.IndexOf("=%");
                                    // "=%" marks a bit option or a "#TABLE|REG=%" option. Without
                                    // it, a '#' option of the form "#TABLE=n" selects a register
                                    // by name.
                                    if (n1 > 0)
                                    {
                                        if (s[0] != '#')
                                        {
                                            if(s.Length>n1+2 && dx !=null)
                                            {
                                                // The first combo item means the bit is clear. Bits
                                                // of the same register are ORed into one entry:
                                                // TRISB_5 set and TRISB_2 clear give 0x20.
                                                if (dx.Items.IndexOf(dx.Value)==0)
                                                {
                                                    val = 0;
                                                }
                                                string ss=s.Substring(0, n1);
                                                int j=Li.FindIndex(tmp=>tmp.name==ss);
                                                register tmpx = new register();
                                                if (j >= 0)
                                                {
                                                    // register is a struct, so the entry is copied out,
                                                    // changed and stored back into the list.
                                                    tmpx=Li[j];
                                                    tmpx.val |= val;
                                                    Li[j]=tmpx;
                                                }
                                                else
                                                {
                                                    tmpx.name = ss;
                                                    tmpx.val = val;
                                                    Li.Add(tmpx);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // For "#TABLE|REG=%...", the chosen item picks a group
                                            // of TABLE. That group's second word is a
                                            // "value;comment" string such as "3;Fast", giving
                                            // value 3 and comment "Fast". Each cell adds its own
                                            // line.
                                            int n2 = s.IndexOf('|');
                                            if (n2 > 1)
                                            {
                                                string ss = s.Substring(1, n2 - 1); 
                                                for (int j=0; j<tblid.Count;j++)
                                                {
                                                    if (Sarray[tblid[j][0] - Soffset] == ss)
                                                    {
                                                        ss = s.Substring(n2 + 1);
                                                        n2 = ss.IndexOf("=%");
                                                        if (n2 > 1 && dx != null)
                                                        {
                                                            register tmpx = new register();
                                                            tmpx.name = ss.Substring(0, n2);
                                                            n2 = dx.Items.IndexOf(dx.Value);
                                                            n2 = GetTblIdByVal(s.Substring(1, s.IndexOf('|') - 1), n2);
                                                            if (n2 >= 0)
                                                            {
                                                                ss = Sarray[(tbl[n2] & 0x7fff) - Soffset];
                                                                n2 = ss.IndexOf(';');
                                                                if (n2 > 0 && ss.Length > n2 + 1)
                                                                {
                                                                    tmpx.comment = ss.Substring(n2 + 1);
                                                                    tmpx.val = int.Parse(ss.Substring(0, n2));
                                                                }
                                                            }
                                                            Li.Add(tmpx);
                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                         }
                                    }
                                    else
                                    {
                                        // For "#TABLE=n", the value written is n, and the register
                                        // name is the second word of the group chosen in the
                                        // combo. A name of "-" writes nothing.
                                        n1 = s.IndexOf("=");
                                        if (n1 > 1 && s[0]=='#')
                                        {
                                            string ss = s.Substring(1, n1 - 1);
                                            for (int j = 0; j < tblid.Count; j++)
                                            {
                                                if (Sarray[tblid[j][0] - Soffset] == ss)
                                                {
                                                    int tbln =dx.Items.IndexOf(dx.Value);
                                                    register tmpx = new register();
                                                    int tbltop = tblid[j][1];
                                                    tmpx.val = int.Parse(WildNum(s));

                                                    while (tbltop < tbl.Count() && tbln > 0)
                                                    {
                                                        if (tbl[tbltop] >= 0x8000)
                                                        {
                                                            tbln--;
                                                        }
                                                        tbltop++;
                                                    }
                                                    tmpx.name = Sarray[(tbl[tbltop+1] & 0x7fff) - Soffset];
                                                    if (tmpx.name == "-") break;
                                                    Li.Add(tmpx);
                                                    break;
                                                }
                                            }

                                       }
                                    }
                                }
                            }
                        }
                    }
                    // Sorting uses NaturalSort, so "ANSEL" comes before "TRISB" and "REG2" before
                    // "REG10".
                    Li.Sort(CompRegister);
                    foreach (register tmpx in Li)
                    {
                        // Only the table branch sets a comment; entries from bit options keep null
                        // and get no trailing // text. ToString("X") prints 32 as "20".
                        if (tmpx.comment != null)
                            tw.WriteLine("\t"+tmpx.name+" = 0x" + tmpx.val.ToString("X") +"; \t// "+tmpx.comment);
                        else
                            tw.WriteLine("\t"+tmpx.name+" = 0x" + tmpx.val.ToString("X") +";");
                    }
                }
            }
        }
        /// <summary>
        /// Reverse lookups selected by c. 'f' returns the name id of the first function record
        /// containing us anywhere. 'p' returns the pin name id owning function us in the current
        /// device's table. 'g' returns the grid row whose pin name is string us. 't' returns the
        /// name id of the table holding us. -1 means not found.
        /// </summary>
        int FindColTop(char c, ushort us)
        {
            int i;
            int n;
            int n1;
            i = -1;
            switch (c)
            {
                case 'f':
                    for (n = 0; n < func.Count(); n++)
                    {
                        if (func[n].Contains<ushort>(us))
                        {
                            i = func[n][0];
                            break;
                        }
                    }
                    break;
                case 'p':
                    n = device.FindIndex(tmp => tmp[0] == (Sarray.IndexOf(deviceCombo.Text) + Soffset));
                    i = device[n][1];
                    n1 = GetPinTableTop(i);
                    // The function may be stored with or without the end-of-pin flag. The search
                    // starts at the current device's table, so other devices are skipped.
                    i = pinfunc.IndexOf(us,n1);
                    if (i < 0) i = pinfunc.IndexOf((ushort)(us | 0x8000),n1);
                    if (i >= 0)
                    {
                        // Steps back over unflagged non-zero words to the pin's first word. It
                        // stops after a previous pin's flagged last word or a 0 separator.
                        for (; i > 0 && (pinfunc[i - 1] <= 0x8000 && pinfunc[i-1] != 0);i--);
                        i = pinfunc[i];
                    }
                    break;
                case 'g':
                    for (n = 0; n < dataGridView1.RowCount; n++)
                    {
                        if (dataGridView1.Rows[n].Cells[0].Value!=null && dataGridView1.Rows[n].Cells[0].Value.ToString() == Sarray[us - Soffset])
                        {
                            i = n;
                            break;
                        }
                    }
                    break;
                case 't':
                    i = tbl.IndexOf(us);
                    if (i < 0) i = tbl.IndexOf((ushort)(us | 0x8000));
                    if (i >= 0)
                    {
                        n1 = tblid.Count()-1;
                        // tblid starts increase in file order, so the last entry starting at or
                        // before i is the table that holds i. Entry 0 is used if none earlier
                        // matches.
                        for ( ; n1 > 0 && (i < tblid[n1][1]); n1--);
                        i = tblid[n1][0];
                    }
                    break;
            }
            return i;
        }
        /// <summary>
        /// Returns the group index of reg inside its table, or -1 if reg is not in tbl. For a table
        /// [A, B*], [C, D*] where * marks the flag, C gives 1: B's flag is counted before C
        /// matches.
        /// </summary>
        int GetTblId(ushort reg)
        {
            int i=-1;
            int n;

            i = tbl.FindIndex(tmp => (reg == (tmp & 0x7fff)));
            if (i >= 0)
            {
                n = tblid.Count - 1;
                for (; n > 0 && tblid[n][1] > i; n--) ;
                i=0;
                for (n = tblid[n][1]; n < tbl.Count; n++)
                {
                    if ((tbl[n] & 0x7fff) == reg)
                    {
                        break;
                    }
                    if (tbl[n] >= 0x8000) i++;
                }
            }
            return i;
        }

        /// <summary>
        /// Applies one register read from a C file to the grid; the type was chosen in
        /// Read_button_Click. Tout selects the group whose "value;comment" word equals the value.
        /// Tin selects the group whose word is the register name. Tor sets bit choices to clear or
        /// set. Tand has no branch here, so such entries change nothing.
        /// </summary>
        void DgItemSet(register rg)
        {
            int n,n1,n2;
            string spin;
            string sfunc;
            if (rg.typ == RegTyp.Tout)
            {
                // The first string containing the name is taken to be a "#TABLE|REG=%" option. Its
                // function, that function's pin and the pin's row are then found in turn.
                n = Sarray.FindIndex(tmp => tmp.Contains(rg.name));
                if (n>=0)
                {
                    spin = Sarray[n];
                    n = FindColTop('f', (ushort)(n + Soffset));
                    sfunc = Sarray[(n) - Soffset];
                    n = FindColTop('p', (ushort)n);
                    // Rebuilds the label dataGridSet gave the cell: the table name plus '_' plus
                    // the function's number, such as "MODE_1".
                    spin = spin.Substring(1, spin.IndexOf('|')-1);
                    spin = spin + '_' + WildNum(sfunc);
                    n = FindColTop('g', (ushort)n);
                    for (n1 = 1; n1 < dataGridView1.Rows[n].Cells.Count; n1 += 2)
                    {
                        if (dataGridView1.Rows[n].Cells[n1].Value!=null && dataGridView1.Rows[n].Cells[n1].Value.ToString() == spin)
                        {
                            DataGridViewComboBoxCell dx = (DataGridViewComboBoxCell)dataGridView1.Rows[n].Cells[n1 + 1];
                            n2=Sarray.FindIndex(tmp => tmp.Contains('|' + rg.name));
                            if (n2<0) break;
                            spin = Sarray[n2];
                            spin = spin.Substring(1, spin.IndexOf('|') - 1);
                            n2 = Sarray.IndexOf(spin) + Soffset;
                            n2 = tblid.FindIndex(tmp => tmp[0] == n2);
                            int nx = 0;
                            // The table ends where the next one starts, or at the end of tbl.
                            int tblend = n2 < tblid.Count - 1 ? tblid[n2 + 1][1] : tbl.Count;
                            for (n2 = tblid[n2][1]; n2 < tblend; n2++)
                            {
                                // The flagged word that ends each group holds "value;comment", and
                                // nx counts groups. This keeps nx in step with the combo items,
                                // which were made from the group starts.
                                if (tbl[n2] > 0x8000)
                                {
                                    spin = Sarray[(tbl[n2] & 0x7fff)-Soffset];
                                    if (int.Parse(spin.Substring(0,spin.IndexOf(';'))) == rg.val)
                                    {
                                        dx.Value = dx.Items[nx];
                                        return;
                                    }
                                    nx++;
                                }
                            }

                            break;
                        }
                    }
                }
            }
            else if (rg.typ == RegTyp.Tin)
            {
                // The register name appears as a word inside a table. Its group index is the item
                // to select, and its table names the option "#TABLE=value" that leads to the pin's
                // row.
                n = Sarray.IndexOf(rg.name);
                if (n < 0) return;
                n += Soffset;
                n2 = GetTblId((ushort)n);
                int tablename = FindColTop('t', (ushort)n);
                if (tablename >= 0)
                {
                    n = Sarray.IndexOf('#'+ Sarray[tablename - Soffset] + '=' + rg.val.ToString());
                    n = FindColTop('f', (ushort)(n + Soffset));
                    n = FindColTop('p', (ushort)n);
                    n = FindColTop('g', (ushort)n);
                    for (n1 = 1; n1 < dataGridView1.Rows[n].Cells.Count; n1 += 2)
                    {
                        // The cell is found by its label containing the table name.
                        if (dataGridView1.Rows[n].Cells[n1].Value!=null && dataGridView1.Rows[n].Cells[n1].Value.ToString().Contains(Sarray[tablename - Soffset]))
                        {
                            DataGridViewComboBoxCell dx = (DataGridViewComboBoxCell)dataGridView1.Rows[n].Cells[n1 + 1];
                            dx.Value = dx.Items[n2];
                            return;
                        }
                    }
                }
                }
            else if (rg.typ == RegTyp.Tor)
            {
                // Every string containing the name is visited; start moves past each match.
                for (int start = 0; start < Sarray.Count();)
                {
                    n = Sarray.FindIndex(start, tmp => tmp.Contains(rg.name));
                    if (n < 0) break;
                    start = n + 1;
                    n += Soffset;
                    foreach (ushort[] tmp in func)
                    {
                        for (n1 = 1; n1 < tmp.Count() && tmp[n1] != n; n1++)
                            ;
                        if (n1 < tmp.Count() && tmp[n1] == n)
                        {
                            // The pin's bit position is the function's number minus the option's
                            // offset k from "REG=%k_". For "ANSEL=%8_Dig&Ana" on "AN10" this gives
                            // bit 2 and label "ANSEL_2".
                            spin = WildNum(Sarray[tmp[0] - Soffset]);
                            int x;
                            if (spin != "") x = int.Parse(spin);
                            else x = 0;
                            spin = Sarray[tmp[n1] - Soffset];
                            n2=spin.IndexOf('_');
                            // With '%' right before '_' there is no offset, so k is 0.
                            if (spin[n2 - 1] == '%') n2 = 0;
                            else n2 = int.Parse(WildNum(spin.Substring(0, n2)));
                            x -= n2;
                            spin = spin.Substring(0, spin.IndexOf('=')) + '_' + x.ToString();
                            x = rg.val &(1 << x);
                            n2 = FindColTop('p', tmp[0]);
                            if (n2 >= 0)
                            {
                                n2 = FindColTop('g', (ushort)n2);
                                if (n2 >= 0)
                                {
                                    for (int n3 = 1; n3 < dataGridView1.Rows[n2].Cells.Count; n3 += 2)
                                    {
                                        if (dataGridView1.Rows[n2].Cells[n3].Value!=null && dataGridView1.Rows[n2].Cells[n3].Value.ToString() == spin)
                                        {
                                            DataGridViewComboBoxCell dx = (DataGridViewComboBoxCell)dataGridView1.Rows[n2].Cells[n3 + 1];
                                            // A clear bit selects the first item and a set bit the
                                            // second, the reverse of the mapping in the save
                                            // handler.
                                            if (x == 0) dx.Value = dx.Items[0]; else dx.Value = dx.Items[1];
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads a C file made by the save handler. The first line must start with "// Device:";
        /// the path between brackets is loaded as the definition, and the text before '[' names the
        /// device. If that device exists, the grid is rebuilt and each following "NAME = value;"
        /// line is parsed. Parsing stops at the first bad line with a status message; the registers
        /// read before it are still applied.
        /// </summary>
        private void Read_button_Click(object sender, EventArgs e)
        {
            string devname="";
            toolStripStatusLabel1.Text = "";
            openFileDialog2.Filter = "C Source File|*.c";
            openFileDialog2.InitialDirectory = SaveDir;
            openFileDialog2.FileName = "";
            if (openFileDialog2.ShowDialog() == DialogResult.OK)
            {
                SaveDir = openFileDialog2.FileName.Substring(0, openFileDialog2.FileName.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                using (TextReader tr = File.OpenText(openFileDialog2.FileName))
                {
                    // The next save offers this same file.
                    saveFileDialog1.FileName = openFileDialog2.FileName;
                    string head = tr.ReadLine();
                    string searchStr = "// Device:";
                    if (head.IndexOf(searchStr) == 0)
                    {
                        searchStr = head.Substring(searchStr.Length);
                        int i0 = searchStr.IndexOf('[');
                        int i1 = searchStr.IndexOf(']');
                        // A name must precede '['. Without brackets the whole remainder is tried
                        // as a device name against the definition already loaded.
                        if (i0 > 0 && i1 > i0)
                        {
                            devname = searchStr.Substring(i0 + 1, i1 - i0 - 1);
                            if (devname != "")
                            {
                                // A rejected definition still returns true. The device list is
                                // then empty, so the unsupported-device message replaces
                                // DeviceLoad's status text.
                                if (DeviceLoad(devname))
                                {
                                    DevPath = devname;
                                    System.Threading.Thread.Sleep(10);
                                }
                                else
                                {
                                    toolStripStatusLabel1.Text = Lang[10];
                                    return;
                                }
                            }
                            searchStr = searchStr.Substring(0, i0).Trim();
                        }
                        if (deviceCombo.Items.Contains(searchStr))
                        {
                            deviceCombo.Text = searchStr;
                            dataGridSet(searchStr);
                            int line=1;
                            System.Threading.Thread.Sleep(10);
                            List<register> RegList=new List<register>();
                            while((searchStr=tr.ReadLine())!=null)
                            {
                                line++;
                                register ld=new register();
                                int n;
                                int equal = searchStr.IndexOf('=');
                                ld.comment = "";
                                ld.typ = RegTyp.Tand;
                                ld.width = 16;
                                // Trimming removes the tab indent the save handler writes.
                                ld.name = searchStr.Substring(0, equal).Trim();
                                // The value runs up to the first ';': "\tTRISB = 0x20; \t// x"
                                // gives "0x20". Without a ';', the rest of the line is used.
                                n = searchStr.IndexOf(';');
                                if (n > 0)
                                {
                                    searchStr = searchStr.Substring(equal + 1, n - equal - 1).Trim();
                                }
                                else
                                {
                                    searchStr = searchStr.Substring(equal + 1).Trim();
                                }
                                // A fixed culture keeps parsing independent of the user's
                                // settings. HexNumber does not accept a "0x" prefix, so it is
                                // removed first.
                                System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo("en-US");
                                System.Globalization.NumberStyles num;
                                if (searchStr.StartsWith("0x") || searchStr.StartsWith("0X"))
                                {
                                    num = System.Globalization.NumberStyles.HexNumber;
                                    searchStr = searchStr.Substring(2);
                                }
                                else
                                {
                                    num = System.Globalization.NumberStyles.Integer;
                                }
                                if (Int32.TryParse(searchStr, num, ci, out n))
                                {
                                    ld.val = n;
                                }
                                else
                                {
                                    toolStripStatusLabel1.Text = Lang[9]+line.ToString();
                                    break;
                                }
                                // The first string that contains the name anywhere sets the type.
                                // '#' with "=%" gives Tout, other "=%" gives Tor, anything else
                                // Tin. The order of Sarray therefore decides ambiguous names.
                                equal= Sarray.FindIndex(tmp => tmp.Contains(ld.name));
                                if (equal >= 0)
                                {
                                    searchStr = Sarray[equal];
                                    if ((searchStr[0] == '#') && searchStr.Contains("=%"))
                                    {
                                        ld.typ = RegTyp.Tout;
                                    }else if (searchStr.Contains("=%"))
                                    {
                                        ld.typ = RegTyp.Tor;
                                    }
                                    else ld.typ = RegTyp.Tin;
                                    RegList.Add(ld);
                                }
                                else
                                {
                                    toolStripStatusLabel1.Text = Lang[8]+line.ToString();
                                    break;
                                }
                                
                            }
                            // Registers are applied only after every line is read and the grid is
                            // built.
                            foreach (register r in RegList)
                            {
                                DgItemSet(r);
                            }
                        }
                        else toolStripStatusLabel1.Text = Lang[11];
                    }
                    else toolStripStatusLabel1.Text = Lang[7];
                }
            }
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            toolStripStatusLabel1.Text = "";
            timer1.Stop();
        }


        private void dataGridView1_CellContextMenuStripChanged(object sender, DataGridViewCellEventArgs e)
        {

        }

        private void dataGridView1_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {

        }

        private void dataGridView1_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {

        }

        /// <summary>
        /// HelpPage comes from the ini file or the default, and Process.Start hands it to the
        /// shell.
        /// </summary>
        private void Help_button_MouseUp(object sender, MouseEventArgs e)
        {
            System.Diagnostics.Process.Start(HelpPage);
        }
        /// <summary>
        /// How a register line maps onto the grid. It is set in Read_button_Click from the string
        /// that contains the name; Tand is the starting type.
        /// </summary>
        public enum RegTyp
        {
            Tand,
            Tor,
            Tin,
            Tout
        }
        struct PinName
        {
            public string pin;
            public string reg;
            public int bit;
            public int width;
        }
        /// <summary>
        /// One output line of the C file. A null comment writes no trailing // text.
        /// </summary>
        struct register
        {
            public string name;
            public string comment;
            public int val;
            public int width;
            public RegTyp typ;
        }
        /// <summary>
        /// Section codes in the definition file, numbered 0 to 15. Because fin is 15, any word of
        /// 15 or less ends a section: text 1, function 2, device 3, pin 4, table 5, title 6, copy
        /// 7.
        /// </summary>
        public enum ModeList
        {
            n,text,function,device,pin,table,title,copy,m8,m9,m10,m11,m12,m13,m14,fin
        }
        /// <summary>
        /// Every string from the text section. Ids start at Soffset, so words below 0x100 never
        /// name a string.
        /// </summary>
        List<string> Sarray = new List<string>();
        /// <summary>
        /// Each record is a function name id, then its option ids, then zero padding.
        /// </summary>
        List<ushort[]> func = new List<ushort[]>();
        /// <summary>
        /// Each record is a device name id and that device's pin table number, used by
        /// GetPinTableTop.
        /// </summary>
        List<ushort[]> device = new List<ushort[]>();
        /// <summary>
        /// Pin tables for all devices, separated by 0 words. A 0x8000 flag marks each pin's last
        /// word.
        /// </summary>
        List<ushort> pinfunc = new List<ushort>();
        /// <summary>
        /// All table words in one list. A word flagged 0x8000 ends a group.
        /// </summary>
        List<ushort> tbl = new List<ushort>();
        /// <summary>
        /// Each record is a table name id and that table's start in tbl. Starts increase in file
        /// order, which the end-of-table and reverse lookups rely on.
        /// </summary>
        List<ushort[]> tblid = new List<ushort[]>();
        /// <summary>
        /// Header string ids for the label columns.
        /// </summary>
        List<ushort> title = new List<ushort>();
        /// <summary>
        /// Thirteen interface strings read by fixed index.
        /// </summary>
        List<string> Lang = new List<string>();

        /// <summary>
        /// The definition path written into a saved file's header.
        /// </summary>
        string DevPath="";
        string CurrentDir="";
        string SaveDir="";
        string CurrentDev="";
        string CopyRight = "";
        string HelpPage = "http://pinfig-help.example/";

        int CopyTime;
        /// <summary>
        /// String id n refers to Sarray[n - 0x100].
        /// </summary>
        const int Soffset = 0x100;
        const string Ver = "0.91";
        const string IniPos = "Position";
        const string IniForm = "Form";
        const string IniDev = "Device";
        const string IniWrite = "Write";
        const string IniCopy = "Copy";
        const string IniLang = "Strings (Unicode)";
        const string IniHelp = "HelpPage";

        /// <summary>
        /// Inclusive: "Ver.95" is accepted and "Ver.121" is rejected with Lang[6].
        /// </summary>
        const int VerMax = 120;
        const int VerMin = 90;
    }
}
