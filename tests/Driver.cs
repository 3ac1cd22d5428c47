using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Pinfig.Tests
{
    // Uses Form1 as a user does: presses its buttons through its own handlers, answers the file
    // dialogs they open and reads what the window shows.
    static class Driver
    {
        // A new empty working folder, with pinfig.ini when ini is given.
        public static string NewFolder(string ini = null)
        {
            string folder = Path.Combine(Path.GetTempPath(), "pinfig-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(folder);
            Environment.CurrentDirectory = folder;
            if (ini != null) File.WriteAllText("pinfig.ini", ini);
            return folder;
        }

        // Writes a definition file made by the stubs tool from the sample description, with
        // edit applied to the description.
        public static string MakeDev(string path, Func<string, string> edit = null)
        {
            string description = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample.txt"));
            File.WriteAllBytes(path, DevFileMaker.DevFile.Make(edit == null ? description : edit(description)));
            return path;
        }

        public static T Get<T>(object owner, string field, Type declaredIn = null)
        {
            return (T)(declaredIn ?? owner.GetType()).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        public static string Text(Form1 form, string control) => form.Controls[control].Text;
        public static string Status(Form1 form) => Get<ToolStripStatusLabel>(form, "toolStripStatusLabel1").Text;
        public static DataGridView Grid(Form1 form) => Get<DataGridView>(form, "dataGridView1");

        public static void Press(Form1 form, string handler)
        {
            typeof(Form1).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(form, new object[] { null, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0) });
        }

        public static void Family(Form1 form, string path) => Answer(form, "Device_button_MouseUp", "openFileDialog1", path);
        public static void Save(Form1 form, string path) => Answer(form, "Write_button_MouseUp", "saveFileDialog1", path);
        public static void Load(Form1 form, string path) => Answer(form, "Read_button_Click", "openFileDialog2", path);

        // Presses the button and, when its dialog opens, enters path and presses Open or Save;
        // a question whether to replace a file is answered Yes.
        static void Answer(Form1 form, string handler, string dialogField, string path)
        {
            FileDialog dialog = Get<FileDialog>(form, dialogField);
            using (Timer timer = new Timer { Interval = 100 })
            using (Timer yes = new Timer { Interval = 100 })
            {
                timer.Tick += delegate
                {
                    timer.Stop();
                    yes.Start();
                    Get<ComboBox>(dialog, "fileNameComboBox", typeof(FileDialog)).Text = path;
                    Get<Button>(dialog, "openSaveButton", typeof(FileDialog)).PerformClick();
                };
                yes.Tick += delegate
                {
                    foreach (Form question in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                        question.DialogResult = DialogResult.Yes;
                };
                timer.Start();
                Press(form, handler);
            }
        }

        public static ComboBox Devices(Form1 form) => (ComboBox)form.Controls["deviceCombo"];

        public static void Choose(Form1 form, string device)
        {
            Devices(form).SelectedItem = device;
        }

        static DataGridViewRow PinRow(Form1 form, string pin)
        {
            return Grid(form).Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells[0].Value == pin);
        }

        // The row of a pin: its cells as text, an empty cell as "".
        public static string[] Row(Form1 form, string pin)
        {
            DataGridViewRow row = PinRow(form, pin);
            return Enumerable.Range(0, Grid(form).ColumnCount).Select(n => row.Cells[n].Value == null ? "" : row.Cells[n].Value.ToString()).ToArray();
        }

        // Picks a choice in the combo beside the label of a pin's row.
        public static void Set(Form1 form, string pin, string label, string choice)
        {
            DataGridViewRow row = PinRow(form, pin);
            int n = row.Cells.Cast<DataGridViewCell>().Single(c => (string)c.Value == label).ColumnIndex;
            row.Cells[n + 1].Value = choice;
        }
    }
}
