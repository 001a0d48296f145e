/*
 * Describes one entry of the default test list for binding: display texts indented by level, a
 * command number, and two brushes looked up by name in the application resources. Commands below
 * 5000 are marked for showing in the list. Higher ones carry their number as uid, for starting
 * from a menu.
 */
using System;

using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Collections.Specialized;

using proc_func_const;

namespace common_sp
{
    //--------------
    //используется для заполнения списoка проверок по умолчанию
    //--------------
    public class ListBoxItemSP
    {
        public bool     IsE {get; set;}
        public string   Content {get; set;}
        public string   uid {get; set;}
        public string   Text {get; set;}
        public string   Name { get; set; }
        public string   Name_res { get; set; }
        public Int16    byCommand {get; set;}

        public System.Windows.Media.Brush Icon { get; set; }
        public System.Windows.Media.Brush Icon_selected { get; set; }

        public System.Collections.Specialized.StringCollection Collection { get; set; }

        /// <summary>
        /// Example: Title_ "Test", Level 2, byComm 12 gives Name "    Test" (two spaces per level),
        /// Content "Con     Test", IsE true and uid "0". byComm 5001 gives IsE false and uid
        /// "5001".
        /// </summary>
        public ListBoxItemSP(string Title_ = "no", string name_res = "no", Int16 byComm = 0, byte Level = 0)
        {
            //отображать в списке проверок?
            IsE = byComm < 5000;

            //комманда для выполнения проверки "из меню"
            uid = (byComm >= 5000) ? byComm.ToString() : "0";
            byCommand = byComm;
            Name_res = name_res;

            string LevelSpace = (Level > 0) ? new string(' ', Level * 2) : "";
            Name = LevelSpace + Title_;
            Content = "Con " + Name;
            Text = "Text " + Name;

            try
            {
                // A missing key makes the resource indexer return null without throwing. An
                // exception, such as a resource of another type or no current Application, also
                // leaves Icon null.
                Icon = (System.Windows.Media.Brush)Application.Current.Resources[string.Format("icon_{0}", name_res)];
            }
            catch (Exception )
            {
                Icon = null;
            }
            try
            {
                // The unselected brush is reused only when this lookup throws. A missing "_sel"
                // key leaves Icon_selected null.
                Icon_selected = (System.Windows.Media.Brush)Application.Current.Resources[string.Format("icon_{0}_sel", name_res)];
            }
            catch (Exception )
            {
                try
                {
                    Icon_selected = Icon;
                }
                catch (Exception )
                {
                    Icon_selected = null;
                }
            }
        }
    }
}
