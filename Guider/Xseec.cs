using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.Net;
using System.Windows.Forms;

namespace Xseec
{
    /// <summary>
    /// The program's settings (appSettings of its own .config file) and its update check.
    /// </summary>
    public static class Tools
    {
        /// <summary>
        /// Raised, with the owner as sender, once the user has agreed to update and the installer
        /// has been started; the program is expected to exit.
        /// </summary>
        public static event EventHandler<EventArgs> StartUpdate;

        static Configuration openConfig()
        {
            var map = new ExeConfigurationFileMap { ExeConfigFilename = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile };
            return ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
        }

        /// <summary>The appSettings value of key, or null when it is missing.</summary>
        public static string GetConfig(string key)
        {
            var setting = openConfig().AppSettings.Settings[key];
            return setting == null ? null : setting.Value;
        }

        /// <summary>Writes the appSettings value of key, adding a missing key, and saves the file.</summary>
        public static void SetConfig(string key, string value)
        {
            var config = openConfig();
            var settings = config.AppSettings.Settings;
            if (settings[key] == null)
                settings.Add(key, value);
            else
                settings[key].Value = value;
            config.Save(ConfigurationSaveMode.Modified);
        }

        /// <summary>
        /// update is the path or URL of a text file whose first line is the newest version and
        /// second line the address of its installer. An empty update, or a file that can't be
        /// read, does nothing. A newer version than localVersion is offered; on OK the installer
        /// is started and StartUpdate raised.
        /// </summary>
        public static void CheckUpdate(object owner, Version localVersion, string update, string lang)
        {
            if (string.IsNullOrEmpty(update))
                return;
            Version newest;
            string installer;
            try
            {
                string[] lines;
                using (var client = new WebClient())
                    lines = client.DownloadString(update).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                newest = new Version(lines[0].Trim());
                installer = lines[1].Trim();
            }
            catch (Exception)
            {
                return;
            }
            if (newest <= localVersion)
                return;
            string[] texts = MsgBox.Texts(lang);
            if (MsgBox.Show(string.Format(texts[2], newest), texts[3], MsgBox.Buttons.OKCancel, MsgBox.Icons.Question, lang) == DialogResult.OK)
            {
                Process.Start(installer);
                if (StartUpdate != null)
                    StartUpdate(owner, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// A small message box whose buttons are captioned in the program's language.
    /// </summary>
    public static class MsgBox
    {
        public enum Buttons { OKCancel }
        public enum Icons { Question }

        // OK, Cancel, the update question and its caption, in each language.
        static readonly Dictionary<string, string[]> texts = new Dictionary<string, string[]>
        {
            { "zh-CN", new[] { "确定", "取消", "发现新版本 {0}，是否现在更新？", "更新" } },
            { "zh-TW", new[] { "確定", "取消", "發現新版本 {0}，是否現在更新？", "更新" } },
            { "en-US", new[] { "OK", "Cancel", "Version {0} is out. Update now?", "Update" } },
        };

        internal static string[] Texts(string lang)
        {
            return texts.ContainsKey(lang) ? texts[lang] : texts["en-US"];
        }

        public static DialogResult Show(string text, string caption, Buttons buttons, Icons icon, string lang)
        {
            string[] captions = Texts(lang);
            using (var form = new Form())
            {
                form.Text = caption;
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.StartPosition = FormStartPosition.CenterScreen;
                form.MinimizeBox = form.MaximizeBox = form.ShowInTaskbar = false;
                form.ClientSize = new Size(360, 120);
                var picture = new PictureBox { Image = SystemIcons.Question.ToBitmap(), Location = new Point(16, 16), Size = new Size(32, 32) };
                var label = new Label { Text = text, Location = new Point(60, 16), Size = new Size(284, 56) };
                var ok = new Button { Text = captions[0], DialogResult = DialogResult.OK, Location = new Point(184, 84) };
                var cancel = new Button { Text = captions[1], DialogResult = DialogResult.Cancel, Location = new Point(269, 84) };
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                form.Controls.AddRange(new Control[] { picture, label, ok, cancel });
                return form.ShowDialog() == DialogResult.OK ? DialogResult.OK : DialogResult.Cancel;
            }
        }
    }
}
