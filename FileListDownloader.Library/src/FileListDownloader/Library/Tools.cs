/*
 * Static helpers for a Windows Forms program: timestamped log files and an ini file next to the
 * executable, saving and restoring control values through that ini file, filling ListView cells,
 * and running a hidden command shell. Every log and ini path is built from GetModuleFileName, so
 * all of them follow the module path returned by Win32.GetModuleFileName. All log writes go
 * through WriteFile, which lets one caller at a time write under a single lock.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.IO;

using System.Diagnostics;
using System.Linq;

namespace FileListDownloader.Library
{
    public static class Tools
    {
        /// <summary>
        /// Shared by every WriteFile call, so entries written from different threads of this
        /// process don't interleave.
        /// </summary>
        private static object m_syncWriteFile = new object();

        public delegate void CommonDelegate(object para);

        public static void WriteError(string errMsg)
        {
            WriteFile(Tools.GetErrorLogFileName(), errMsg);
        }

        /// <summary>
        /// 日志记录工具
        /// </summary>
        /// <param name="msg">日志记录内容</param>
        public static void WriteNormalLog(string msg)
        {
            WriteFile(Tools.GetNormalLogFileName(), msg);
        }

        /// <summary>
        /// Writes the message and the stack trace on separate lines; WriteFile adds the line ending
        /// after the trace.
        /// </summary>
        public static void WriteException(Exception ex)
        {
            string errMsg = string.Format("{0}\r\n{1}", ex.Message, ex.StackTrace);
	        Tools.WriteError(errMsg);
		}

        /// <summary>
        /// 写文本文件
        /// </summary>
        /// <param name="fileName">文件名</param>
        /// <param name="text">文本内容</param>
        public static void WriteFile(string fileName, string text)
        {
            lock (m_syncWriteFile)
            {
                if (File.Exists(fileName) == false)
                {
                    // File.Create returns an open stream, which is closed at once so the
                    // FileStream below can open the file.
                    File.Create(fileName).Close();
                }

                // FileShare.ReadWrite lets others keep the log open while this entry is appended.
                // Each entry reads "YYYYMMDD HH:MM:SS.NNN - text" and gets a CRLF unless the text
                // already ends in "\n".
                using (FileStream fs = new FileStream(fileName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                {
                    StreamWriter w = new StreamWriter(fs);
                    w.Write(GetDateTimeString());
                    w.Write(" - ");
                    w.Write(text);
                    if (text.EndsWith("\n") == false)
                    {
                        w.Write("\r\n");
                    }

                    // Closing the writer flushes its buffer and closes fs; the using block then
                    // disposes fs again with no effect.
                    w.Close();
                }
            }
        }

        //获取当前应用程序操作目录
        public static string GetModulePath()
        {
            string fileName = GetModuleFileName();
            // Adds a trailing backslash so file names can be appended directly.
            return Path.GetDirectoryName(fileName) + "\\";
        }

        //获取当前应用程序名称，返回全名
        public static string GetModuleName()
        {
            string fileName = GetModuleFileName();
            return Path.GetFileName(fileName);
        }

        //获取当前应用程序名称，不含扩展名
        public static string GetModuleShortName()
        {
            string fileName = GetModuleFileName();
            return Path.GetFileNameWithoutExtension(fileName);
        }

        //获取当前应用程序文件名
        public static string GetModuleFileName()
        {
            StringBuilder sb = new StringBuilder(1000);
            Win32.GetModuleFileName(0, sb, sb.Capacity);
            string moduleName = sb.ToString();
	        // ".vshost" is removed, so "App.vshost.exe" is reported as "App.exe".
	        moduleName = moduleName.Replace(".vshost", "");
            return moduleName;
        }

        /// <summary>
        /// 获取当前日期
        /// </summary>
        /// <returns>日期串YYYYMMDD</returns>
        public static string GetDateString()
        {
            DateTime t = DateTime.Now;
            return String.Format("{0:0000}{1:00}{2:00}",
                                t.Year, t.Month, t.Day);
        }

        /// <summary>
        /// 获取当前时间
        /// </summary>
        /// <returns>时间HH:MM:SS.NNN</returns>
        public static string GetTimeString()
        {
            DateTime t = DateTime.Now;
            return String.Format("{0:00}:{1:00}:{2:00}.{3:000}",
                                t.Hour, t.Minute, t.Second, t.Millisecond);
        }

        /// <summary>
        /// 获取当前时间(简略)
        /// </summary>
        /// <returns>时间HH:MM:SS</returns>
        public static string GetTimeStringShort()
        {
            DateTime t = DateTime.Now;
            return String.Format("{0:00}:{1:00}:{2:00}",
                                t.Hour, t.Minute, t.Second);
        }

        /// <summary>
        /// 获取当前日期时间
        /// </summary>
        /// <returns>日期时间YYYYMMDD HH:MM:SS.NNN</returns>
        public static string GetDateTimeString()
        {
            return GetDateString() + " " + GetTimeString();
        }

        /// <summary>
        /// 获取出错日志文件名
        /// </summary>
        /// <returns>出错日志文件名</returns>
        public static string GetErrorLogFileName()
        {
            // One error log per day, named <module dir>\<module name without
            // extension>_error_YYYYMMDD.log; a new file starts when the date changes.
            return GetModulePath()
                                + GetModuleShortName() + "_error_"
                                + GetDateString() + ".log";
        }

        /// <summary>
        /// 获取正常日志文件名
        /// </summary>
        /// <returns>正常日志文件名</returns>
        public static string GetNormalLogFileName()
        {
            return GetModulePath()
                                + GetModuleShortName() + "_normal_"
                                + GetDateString() + ".log";
        }

        //缺省的初始化文件
        private static string defaultIniFileName = "";

        //询问缺省的初始化文件
        public static string GetDefaultIniFileName()
        {
            // Built on first use and cached, so later calls don't recompute the path.
            if (defaultIniFileName.Length == 0)
            {
                defaultIniFileName = GetModulePath()
                                     + GetModuleShortName() + ".ini";
            }
            return defaultIniFileName;
        }

        //读初始化文件中的某个字段
        public static string GetPrivateProfileString(string section, 
            string key, string defVal, string profileName)
        {
            // Passes defVal and a 1000-character buffer to Win32.GetPrivateProfileString and
            // returns what was written into the buffer.
            StringBuilder val = new StringBuilder(1000);
            Win32.GetPrivateProfileString(section, key, defVal, 
                val,val.Capacity, profileName);
            return val.ToString();
        }

        //读缺省的初始化文件中的某个字段
        public static string GetProfileString(string section,
            string key, string defVal)
        {
            return GetPrivateProfileString(section, key, defVal, 
                GetDefaultIniFileName());
        }

        public static string GetProfileString(string section, string key)
        {
            return GetProfileString(section, key, "");
        }

        //向初始化文件中写某个字段
        public static void WriteProfileString(string section,
							   string key, string val)
        {
            WritePrivateProfileString(section, key, val,
				                GetDefaultIniFileName()); 
        } 

        //向指定的初始化文件中写某个字段
        public static void WritePrivateProfileString(string section,
                               string key, string val, string profileName)
        {
            Win32.WritePrivateProfileString(section, key, val, profileName); 
        }

        //如果缺省的初始化文件不存在，则询问为真
        public static bool ProfileExist()
        {
            return System.IO.File.Exists(GetDefaultIniFileName());
        }

        //保存某个控件组上的所有Text控件的值到初始化文件
        public static void SaveDisplay(Control ctl, string save_name)
        {
            // Controls with children are not saved themselves; each child is visited with the
            // container's name added to the prefix, and only leaf controls are written. Example:
            // SaveDisplay(form "Main", "cfg") with panel "P" holding text box "T" stores the key
            // "cfg_Main_P_T" in section "SaveDisplay".
            if (ctl.Controls.Count > 0)
            {
                foreach (Control sub in ctl.Controls)
                {
                    SaveDisplay(sub, save_name + "_" + ctl.Name);
                }
                return;
            }

            if (ctl is TextBox)
            {
                string key = save_name + "_" + ctl.Name;
                string val = ctl.Text;
                WriteProfileString("SaveDisplay", key, val);
            }
            else if (ctl is CheckBox)
            {
                string key = save_name + "_" + ctl.Name;
                // LoadDisplay checks only for "1".
                string val = ((CheckBox)ctl).Checked ? "1" : "0";
                WriteProfileString("SaveDisplay", key, val);
            }
            else if (ctl is ComboBox)
            {
                try
                {
                    string key = save_name + "_" + ctl.Name;
                    // Saves the index, not the text; -1 when nothing is selected.
                    string val = ((ComboBox)ctl).SelectedIndex.ToString();
                    WriteProfileString("SaveDisplay", key, val);
                }
                catch
                {
                }
            }
        }

        //装入保存在初始化文件的某个控件组上的所有Text控件的值
        public static void LoadDisplay(Control ctl, string save_name)
        {
            // Walks the tree the same way as SaveDisplay, so keys match only while control names
            // and nesting are unchanged.
            if (ctl.Controls.Count > 0)
            {
                foreach (Control sub in ctl.Controls)
                {
                    LoadDisplay(sub, save_name + "_" + ctl.Name);
                }
                return;
            }

            if (ctl is TextBox)
            {
                string key = save_name + "_" + ctl.Name; 
                // An empty default is passed, so an empty value clears the text box and, below,
                // leaves a check box unchecked.
                string val = GetProfileString("SaveDisplay", key);
                ctl.Text = val;
            }
            else if (ctl is CheckBox)
            {
                string key = save_name + "_" + ctl.Name;
                string val = GetProfileString("SaveDisplay", key);
                ((CheckBox)ctl).Checked = (val=="1") ;
            }
            else if (ctl is ComboBox)
            {
                // An empty or non-numeric value makes Convert.ToInt32 throw, and an out-of-range
                // index makes SelectedIndex throw; both are caught, and the selection stays as it
                // was.
                try
                {
                    string key = save_name + "_" + ctl.Name;
                    string val = GetProfileString("SaveDisplay", key);
                    ((ComboBox)ctl).SelectedIndex = Convert.ToInt32(val);
                }
                catch
                {
                }
            }
        }


		//确保装入控件ControlListView的某条记录的某个子项内容
		public static void EnsureText(ListView list, int item, int subItem, string text)
		{
			// Adds empty rows until row item exists; for item 2 in an empty list that is three
			// rows. A new row already has subitem 0, so subitems are added only from index 1. The
			// text is assigned only when it differs.
			while (list.Items.Count <= item)
				list.Items.Add("");

			ListViewItem li = list.Items[item];
			while (li.SubItems.Count <= subItem)
				li.SubItems.Add("");
			if (li.SubItems[subItem].Text != text)
			{
				li.SubItems[subItem].Text = text;
			}
		}


		//确保装入控件ControlListView的某条记录的某个子项清色
		public static void EnsureForeColor(ListView list, int item, int subItem, System.Drawing.Color clr)
		{
			// Pads rows and subitems as EnsureText does, then sets that subitem's colour only when
			// it differs.
			while (list.Items.Count <= item)
				list.Items.Add("");

			ListViewItem li = list.Items[item];
			while (li.SubItems.Count <= subItem)
				li.SubItems.Add("");
			if (li.SubItems[subItem].ForeColor != clr)
			{
				li.SubItems[subItem].ForeColor = clr;
			}
		}

		/// <summary>
		/// Runs cmd through cmd.exe /C, wrapped in double quotes, in a hidden window, and returns
		/// at once without waiting for the process or reading its output.
		/// </summary>
		public static void ExecDosCmd(string cmd)
		{
			//创建一个指向可以执行的文件完整路径的System.Diagnostics.ProcessStartInfo实例
			System.Diagnostics.ProcessStartInfo start = new System.Diagnostics.ProcessStartInfo();
			start.FileName = "cmd.exe";

			start.Arguments = String.Format("/C \"{0}\"",cmd);
			start.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;

			System.Diagnostics.Process.Start(start);
			
		}
    }
}
