/*
 * Drives Form1 end to end through Driver. Each test makes a fresh working folder, builds a
 * definition file from the sample description with DevFileMaker, presses the form's handlers,
 * answers their dialogs, and then checks the window, the status text and the written files.
 * Driver.NewFolder changes the process's current directory, so tests share that state and run one
 * at a time because the assembly disables parallel test runs. Edits are made to the description
 * before encoding, so an edited file still carries a matching checksum unless bytes are changed
 * afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Pinfig.Tests
{
    public class JobTests
    {
        /// <summary>
        /// Pin numbers of DEV-20 in row order. The device test compares both the first cell and the
        /// row header against them, and the round trip walks them.
        /// </summary>
        static readonly string[] Pins20 = { "1", "2", "10", "11", "12" };

        // A form with the sample definition loaded and DEV-20 chosen.
        static Form1 Dev20(string folder, out string dev)
        {
            Form1 form = new Form1();
            form.Show();
            // dev receives the full path, which the save test expects inside the header line of
            // pins.c.
            dev = Driver.MakeDev(folder + "sample.dev");
            Driver.Family(form, dev);
            Driver.Choose(form, "DEV-20");
            return form;
        }

        [Fact]
        public void Start_shows_the_button_texts_of_its_string_list()
        {
            // No pinfig.ini is written, so the title and button texts checked here are the ones
            // used without settings.
            Driver.NewFolder();
            Form1 form = new Form1();

            Assert.Equal("Pin configuration file maker (ver.0.91)", form.Text);
            // Controls are matched by name, so the Family text belongs to Device_button and the
            // Device text to label1.
            Assert.Equal(new[] { "Help", "Family", "Device", "Save(*.c)", "Load(*.c)", "Exit" },
                new[] { "Help_button", "Device_button", "label1", "Write_button", "Read_button", "Exit_button" }.Select(c => Driver.Text(form, c)));
        }

        [Fact]
        public void Family_lists_the_devices_in_natural_order_and_shows_the_copyright()
        {
            string folder = Driver.NewFolder("Copy 1\n");
            Form1 form = new Form1();

            Driver.Family(form, Driver.MakeDev(folder + "sample.dev"));

            // DEV-8 comes before DEV-20, an order plain string comparison would reverse.
            Assert.Equal(new[] { "DEV-8", "DEV-20" }, Driver.Devices(form).Items.Cast<string>());
            Assert.Equal("\"sample.dev\" © Sample Semiconductor Co.", Driver.Status(form));
            Assert.Equal(5000, Driver.Get<System.Windows.Forms.Timer>(form, "timer1").Interval);

            // A nameless device record adds an entry 0 to the device section, and it must add no
            // item to the list.
            Driver.Family(form, Driver.MakeDev(folder + "zero.dev", d => d.Replace("device    DEV-20", "device\ndevice    DEV-20")));
            Assert.Equal(new[] { "DEV-8", "DEV-20" }, Driver.Devices(form).Items.Cast<string>());
        }

        [Fact]
        public void Family_refuses_a_broken_checksum_and_a_wrong_version()
        {
            string folder = Driver.NewFolder();
            Form1 form = new Form1();
            string broken = Driver.MakeDev(folder + "broken.dev");
            byte[] bytes = File.ReadAllBytes(broken);
            // The last byte holds bits 32 to 39 of the stored tcr register, the final five bytes
            // Make writes, so flipping one bit breaks the checksum.
            bytes[bytes.Length - 1] ^= 1;
            File.WriteAllBytes(broken, bytes);

            Driver.Family(form, broken);
            Assert.Equal("Ileagal definition file !", Driver.Status(form));
            // A refused file leaves the device list empty.
            Assert.Empty(Driver.Devices(form).Items);

            // The version is edited before encoding, so the checksum still matches and only the
            // version check can fail.
            Driver.Family(form, Driver.MakeDev(folder + "old.dev", d => d.Replace("Ver.100", "Ver.80")));
            Assert.Equal("File version is mismatch !", Driver.Status(form));
            Assert.Empty(Driver.Devices(form).Items);
        }

        [Fact]
        public void Device_builds_a_row_a_pin_with_a_label_and_choice_a_option()
        {
            string folder = Driver.NewFolder();
            Form1 form = Dev20(folder, out _);
            DataGridView grid = Driver.Grid(form);

            Assert.Equal(Pins20, grid.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[0].Value));
            Assert.Equal(Pins20, grid.Rows.Cast<DataGridViewRow>().Select(r => (string)r.HeaderCell.Value));
            // A row holds the pin, then label and choice pairs, and a last cell that stays empty
            // here.
            Assert.Equal(new[] { "1", "PM0_1", "Output", "PU0_1", "On", "" }, Driver.Row(form, "1"));
            Assert.Equal(new[] { "2", "VDD", "", "", "", "" }, Driver.Row(form, "2"));
            Assert.Equal(new[] { "11", "PM1_3", "Output", "ADC_11", "Digital", "" }, Driver.Row(form, "11"));
            // Pin 12 has an empty first pair, and its function sits in the second pair.
            Assert.Equal(new[] { "12", "", "", "EDGE_12", "None", "" }, Driver.Row(form, "12"));
            // Row 1 is pin 2, whose function has no options, so its choice cell cannot be edited.
            Assert.True(grid.Rows[1].Cells[2].ReadOnly);
            // Column headers come from the title records, one title per label and choice pair.
            Assert.Equal(new[] { "Mode", "Option" }, new[] { grid.Columns[1].HeaderText, grid.Columns[3].HeaderText });

            // Choosing another device replaces all rows rather than adding to them.
            Driver.Choose(form, "DEV-8");
            Assert.Equal(new[] { "1", "2", "8" }, grid.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[0].Value));
            Assert.Equal(new[] { "8", "PM1_0", "Output", "", "", "" }, Driver.Row(form, "8"));
        }

        [Fact]
        public void Save_writes_a_register_line_a_register_and_Load_restores_the_choices()
        {
            string folder = Driver.NewFolder();
            Form1 form = Dev20(folder, out string dev);
            Driver.Set(form, "1", "PM0_1", "Input");
            Driver.Set(form, "11", "PM1_3", "Input");
            Driver.Set(form, "11", "ADC_11", "Reference");
            Driver.Set(form, "12", "EDGE_12", "Falling");

            Driver.Save(form, folder + "pins.c");

            // Registers come out sorted by name. PM0_1 set to Input appears as PM0 = 0x2 and PM1_3
            // as PM1 = 0x8, and ADM carries the comment from its entry's value;comment form.
            Assert.Equal(new[] { "// Device:DEV-20 [" + dev + "]", "\tADM = 0x3; \t// reference input",
                "\tEGN = 0x4;", "\tPM0 = 0x2;", "\tPM1 = 0x8;", "\tPU0 = 0x2;" }, File.ReadAllLines(folder + "pins.c"));

            // A fresh form must find the device from the header line and reopen the definition
            // from the bracketed path, and its rows must then match the saved form cell by cell.
            Form1 loaded = new Form1();
            Driver.Load(loaded, folder + "pins.c");

            Assert.Equal("DEV-20", Driver.Text(loaded, "deviceCombo"));
            foreach (string pin in Pins20)
                Assert.Equal(Driver.Row(form, pin), Driver.Row(loaded, pin));
        }
    
        [Fact]
        public void Save_needs_a_device_and_keeps_an_older_file_as_bak()
        {
            string folder = Driver.NewFolder();
            Form1 form = new Form1();
            // With no device chosen, Save writes nothing.
            Driver.Save(form, folder + "pins.c");
            Assert.False(File.Exists(folder + "pins.c"));

            form = Dev20(folder, out _);
            // The earlier pins.c must survive as pins.bak with its content unchanged.
            File.WriteAllText(folder + "pins.c", "older");
            Driver.Save(form, folder + "pins.c");

            Assert.Equal("older", File.ReadAllText(folder + "pins.bak"));
            Assert.StartsWith("// Device:DEV-20 [", File.ReadAllText(folder + "pins.c"));
        }

        [Fact]
        public void Load_reports_a_bad_header_definition_file_device_register_and_value()
        {
            string folder = Driver.NewFolder();
            string dev = Driver.MakeDev(folder + "sample.dev");
            Form1 form = new Form1();
            form.Show();
            var files = new[]
            {
                ("int x;", "There is not a line to specify a device."),
                ("// Device:DEV-20 [" + folder + "missing.dev]", "Can not open the definition file."),
                ("// Device:DEV-99 [" + dev + "]", "This device is not suported."),
                ("// Device:DEV-20 [" + dev + "]\n\tPM0 = 0xZZ;", "An unjust register value was detected.  Line no. = 2"),
                ("// Device:DEV-20 [" + dev + "]\n\tPM1 = 0x8;\n\tXYZ = 0x1;", "An unjust register name was detected.  Line no. = 3"),
            };
            // The same form is reused, so what one case applies stays visible in later ones.
            foreach (var (text, status) in files)
            {
                File.WriteAllText(folder + "bad.c", text + "\n");
                Driver.Load(form, folder + "bad.c");
                Assert.Equal(status, Driver.Status(form));
            }
            // The lines before the unjust register name were applied.
            Assert.Equal("Input", Driver.Row(form, "11")[2]);
        }
    
        [Fact]
        public void Settings_change_the_window_on_start_and_closing_writes_the_folders_used()
        {
            // Strings (Unicode) replaces the built-in texts in order, so only the texts given
            // change and Help keeps its default.
            string folder = Driver.NewFolder("Position 30 40\nForm 700 300\nCopy 2\nStrings (Unicode)\n"
                + "Familie\nSichern(*.c)\nLaden(*.c)\nEnde\nBaustein\nFalsche Datei !\nFalsche Version !\n");
            Directory.CreateDirectory(folder + "defs");
            Directory.CreateDirectory(folder + "out");
            string dev = Driver.MakeDev(folder + "defs/sample.dev");
            Form1 form = new Form1();

            // Position is read as top, then left.
            Assert.Equal(new[] { 30, 40, 700, 300 }, new[] { form.Top, form.Left, form.Width, form.Height });
            Assert.Equal(new[] { "Familie", "Baustein", "Ende", "Help" },
                new[] { "Device_button", "label1", "Exit_button", "Help_button" }.Select(c => Driver.Text(form, c)));

            string versionMessage = null;
            // Steps run from a tick inside Application.Run so the form has a message loop, and
            // Exit closes it so Run returns after the settings are written.
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += delegate
            {
                timer.Stop();
                Driver.Family(form, Driver.MakeDev(folder + "old.dev", d => d.Replace("Ver.100", "Ver.80")));
                // The translated message is read before loading the valid file overwrites the
                // status.
                versionMessage = Driver.Status(form);
                Driver.Family(form, dev);
                Driver.Choose(form, "DEV-20");
                Driver.Save(form, folder + "out/pins.c");
                Driver.Press(form, "Exit_button_MouseUp");
            };
            timer.Start();
            Application.Run(form);

            Assert.Equal("Falsche Version !", versionMessage);
            Assert.Equal(10000, Driver.Get<System.Windows.Forms.Timer>(form, "timer1").Interval);
            string[] ini = File.ReadAllLines(folder + "pinfig.ini");
            // Lines three to six hold the folders last used for definitions and output, each
            // ending in a separator, followed by the string list as it was read.
            Assert.Equal(new[] { "Device " + folder + "defs/", "Write " + folder + "out/", "Strings (Unicode)", "Familie" }, ini.Skip(2).Take(4));
        }

        [Fact]
        public void Help_starts_the_HelpPage()
        {
            string folder = Driver.NewFolder();
            // The script creates a marker named after itself when run, and HelpPage points at it,
            // so the marker proves the handler started it.
            File.WriteAllText(folder + "help.sh", "#!/bin/sh\ntouch \"$0.started\"\n");
            Process.Start("chmod", "+x " + folder + "help.sh").WaitForExit();
            File.WriteAllText("pinfig.ini", "HelpPage " + folder + "help.sh\n");

            Driver.Press(new Form1(), "Help_button_MouseUp");

            // The process starts without waiting, so the test polls for up to 50 times 100 ms.
            for (int i = 0; i < 50 && !File.Exists(folder + "help.sh.started"); i++) Thread.Sleep(100);
            Assert.True(File.Exists(folder + "help.sh.started"));
        }
    }
}
