/*
 * These xUnit tests exercise the Tools helpers: dated log files next to the running program, an
 * .ini profile beside it, saving and restoring WinForms control values through that profile,
 * growing ListView cells on demand, and running a shell command. Expected paths come from the
 * first command-line argument, so file names follow the test host's executable name. The profile
 * and form tests share the same .ini file.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using FileListDownloader.Library;
using Xunit;

namespace FileListDownloader.Tests
{
    public class ToolsTests
    {
        /// <summary>
        /// Resolves the host executable from argv[0]. The first test expects GetModuleFileName to
        /// return this same path.
        /// </summary>
        private static string Program()
        {
            return Path.GetFullPath(Environment.GetCommandLineArgs()[0]);
        }

        /// <summary>
        /// For example, with /bin/host.exe and suffix ".ini" this gives /bin/host.ini, because the
        /// extension is dropped before the suffix is added.
        /// </summary>
        private static string BesideProgram(string suffix)
        {
            return Path.Combine(Path.GetDirectoryName(Program()), Path.GetFileNameWithoutExtension(Program()) + suffix);
        }

        private static string LastLine(string file)
        {
            string[] lines = File.ReadAllLines(file);
            // This would throw on an empty file. Callers only use it after a write, so at least
            // one line exists.
            return lines[lines.Length - 1];
        }

        [Fact]
        public void LogsGoToDatedFilesBesideTheProgram()
        {
            string date = DateTime.Now.ToString("yyyyMMdd");
            Assert.Equal(Program(), Tools.GetModuleFileName());
            string text = "normal " + Guid.NewGuid();
            Tools.WriteNormalLog(text);
            // The expected line is an eight-digit date, a time with milliseconds, " - " and then
            // the text. The GUID keeps earlier runs' lines from matching.
            Assert.Matches(@"^\d{8} \d\d:\d\d:\d\d\.\d{3} - " + text + "$", LastLine(BesideProgram("_normal_" + date + ".log")));

            Tools.WriteError("error " + text);
            Assert.EndsWith(" - error " + text, LastLine(BesideProgram("_error_" + date + ".log")));
            try
            {
                throw new InvalidOperationException("broken " + text);
            }
            catch (Exception ex)
            {
                Tools.WriteException(ex);
            }
            // An exception entry spans several lines, so the whole file is searched rather than
            // its last line.
            string log = File.ReadAllText(BesideProgram("_error_" + date + ".log"));
            Assert.Contains(" - broken " + text + "\r\n", log);
            // The stack trace is expected to name the throwing test method.
            Assert.Contains("LogsGoToDatedFilesBesideTheProgram", log);
        }

        [Fact]
        public void ProfileStringsAreWrittenReadAndRemoved()
        {
            string ini = BesideProgram(".ini");
            // Deleting the file first makes ProfileExist false and clears values left by earlier
            // runs.
            File.Delete(ini);
            Assert.False(Tools.ProfileExist());
            Tools.WriteProfileString("Main", "Folder", "/tmp/a");
            Tools.WriteProfileString("Other", "Folder", "b");
            // Sections and keys match regardless of case, and values are trimmed: " 3 " under
            // "main" reads back as "3" via "count", and the next line overwrites Folder.
            Tools.WriteProfileString("main", "Count", " 3 ");
            Tools.WriteProfileString("Main", "folder", "/tmp/c");
            Assert.True(Tools.ProfileExist());
            Assert.Equal("/tmp/c", Tools.GetProfileString("MAIN", "Folder"));
            Assert.Equal("3", Tools.GetProfileString("Main", "count"));
            Assert.Equal("b", Tools.GetProfileString("Other", "Folder"));
            Assert.Equal("none", Tools.GetProfileString("Main", "Missing", "none"));

            // A null value removes only that key, so reading it falls back to the empty default.
            Tools.WritePrivateProfileString("Main", "Folder", null, ini);
            Assert.Equal("", Tools.GetProfileString("Main", "Folder"));
            Assert.Equal("3", Tools.GetProfileString("Main", "Count"));
            // A null key removes the whole Main section, but Other is left intact.
            Tools.WritePrivateProfileString("Main", null, null, ini);
            Assert.Equal("", Tools.GetProfileString("Main", "Count"));
            Assert.Equal("b", Tools.GetPrivateProfileString("Other", "Folder", "", ini));
        }

        [Fact]
        public void FormValuesAreSavedAndLoaded()
        {
            Form form = new Form { Name = "form" };
            Panel panel = new Panel { Name = "panel" };
            TextBox text = new TextBox { Name = "text", Text = "saved" };
            CheckBox check = new CheckBox { Name = "check", Checked = true };
            ComboBox combo = new ComboBox { Name = "combo", DropDownStyle = ComboBoxStyle.DropDownList };
            combo.Items.AddRange(new object[] { "a", "b", "c" });
            combo.SelectedIndex = 2;
            panel.Controls.Add(text);
            panel.Controls.Add(check);
            form.Controls.Add(panel);
            form.Controls.Add(combo);

            // The key joins the prefix with each control's name down the parent chain, for example
            // main_form_panel_text for the nested text box.
            Tools.SaveDisplay(form, "main");
            Assert.Equal("saved", Tools.GetProfileString("SaveDisplay", "main_form_panel_text"));
            text.Text = "changed";
            check.Checked = false;
            combo.SelectedIndex = 0;
            Tools.LoadDisplay(form, "main");
            Assert.Equal("saved", text.Text);
            Assert.True(check.Checked);
            Assert.Equal(2, combo.SelectedIndex);
        }

        [Fact]
        public void ListViewCellsAreAddedAndSet()
        {
            ListView list = new ListView();
            // Missing rows and subitems are created up to the requested indexes. Row 2 needs three
            // items, and column 3 needs four subitems because the item text is subitem 0.
            Tools.EnsureText(list, 2, 3, "x");
            Assert.Equal(3, list.Items.Count);
            Assert.Equal(4, list.Items[2].SubItems.Count);
            Assert.Equal("x", list.Items[2].SubItems[3].Text);
            Tools.EnsureForeColor(list, 3, 1, Color.Red);
            Assert.Equal(4, list.Items.Count);
            Assert.Equal(Color.Red, list.Items[3].SubItems[1].ForeColor);
        }

        [Fact]
        public void CommandLinesRun()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // The command may finish after this call returns. The loop polls up to 100 times at
            // 100 ms, about ten seconds in all.
            Tools.ExecDosCmd("echo ran > " + file);
            for (int i = 0; i < 100 && !File.Exists(file); i++)
                Thread.Sleep(100);
            Thread.Sleep(200);
            // Trim removes the space before ">" and the trailing newline.
            Assert.Equal("ran", File.ReadAllText(file).Trim());
        }
    }
}
