/*
 * A dialog that copies the current settings from App into its controls when it opens. On OK it
 * compares each control with App, stores each changed value back into App and ORs the matching
 * Gsetting flag into App.setting. Any other button closes the dialog with false and changes
 * nothing. It writes nothing to the registry itself; the caller acts on the flags.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace ApCent
{
    /// <summary>
    /// Preferences dialog. On OK it stores the changed values in App and marks each in
    /// App.setting, which MainWindow.ApplySetting then writes and applies.
    /// </summary>
    public partial class SettingWnd : Window
    {
        public SettingWnd()
        {
            InitializeComponent();

            // The languages offered are the folders under Lang that hold a data.xml.
            foreach (string dir in Directory.GetDirectories(App.CurrentPath + "Lang"))
            {
                // Each folder name becomes a language id such as "eng", matching the ids stored in
                // CurLangId.
                if (File.Exists(Path.Combine(dir, "data.xml")))
                    cb_Lang.Items.Add(Path.GetFileName(dir));
            }
            // If the current language has no folder with a data.xml, nothing is selected, and OK
            // then skips the language.
            cb_Lang.SelectedItem = App.CurLangId;
            cb_Color.SelectedIndex = App.skin_color;
            // Each item's Tag holds a schedule number as text. When no Tag matches UpdSchedule,
            // nothing is selected, and OK then skips the schedule.
            foreach (ComboBoxItem item in cb_Schedule.Items)
            {
                if ((string)item.Tag == App.UpdSchedule.ToString())
                    cb_Schedule.SelectedItem = item;
            }
            chk_AutoRun.IsChecked = App.bAutoRun;
            chk_TimeSync.IsChecked = App.AutTimeSync == 1;
            chk_BiosLang.IsChecked = App.AutBLang == 1;
        }

        private void btn_Click(object sender, RoutedEventArgs e)
        {
            // Any button other than btn_Ok cancels the dialog.
            if (sender != btn_Ok)
            {
                DialogResult = false;
                return;
            }

            if (cb_Lang.SelectedItem != null && (string)cb_Lang.SelectedItem != App.CurLangId)
            {
                App.CurLangId = (string)cb_Lang.SelectedItem;
                // The flags are ORed in, so flags left from earlier OKs stay set until the caller
                // clears App.setting.
                App.setting |= Gsetting.GSET_Lang;
            }
            if (cb_Color.SelectedIndex != App.skin_color)
            {
                App.skin_color = cb_Color.SelectedIndex;
                App.setting |= Gsetting.GSET_Clr;
            }
            ComboBoxItem sch = cb_Schedule.SelectedItem as ComboBoxItem;
            if (sch != null && (string)sch.Tag != App.UpdSchedule.ToString())
            {
                // The Tag must be numeric text, or int.Parse throws.
                App.UpdSchedule = int.Parse((string)sch.Tag);
                App.setting |= Gsetting.GSET_Sch;
            }
            // IsChecked is a bool?. A null state differs from both true and false, so it marks the
            // setting changed and stores false.
            if (chk_AutoRun.IsChecked != App.bAutoRun)
            {
                App.bAutoRun = chk_AutoRun.IsChecked == true;
                App.setting |= Gsetting.GSET_ARun;
            }
            if ((chk_TimeSync.IsChecked == true ? 1 : 0) != App.AutTimeSync)
            {
                App.AutTimeSync = chk_TimeSync.IsChecked == true ? 1 : 0;
                App.setting |= Gsetting.GSET_Time;
            }
            if ((chk_BiosLang.IsChecked == true ? 1 : 0) != App.AutBLang)
            {
                App.AutBLang = chk_BiosLang.IsChecked == true ? 1 : 0;
                App.setting |= Gsetting.GSET_BLang;
            }
            // Setting DialogResult closes the dialog, and ShowDialog returns true to the caller.
            DialogResult = true;
        }
    }
}
