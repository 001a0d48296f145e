/*
 * Builds the item models shown in the application's list boxes. Each ListBoxItemRetomHF keeps a
 * display title and a resource key, and uses the key to find its normal and selected icon brushes
 * among the application resources. Three List subclasses fill themselves with a fixed set of items
 * in their constructors, and the order in which they add items is the order they are listed in.
 * StringCollection is refilled on demand with numbered image paths for one application folder.
 */
using System;
using System.Windows.Media;
using System.Windows.Documents;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Windows;


namespace RetomHF64
{
    public class ListBoxItemRetomHF
    {
        //Название пунтка меню
        public string Name { get; set; }
        //Название файла ресурсов (части: icon_ и _sel)
        public string Name_res { get; set; }
        //Иконка (нормальная)
        public  Brush Icon { get; set; }
        //Иконка выбранного элемента
        public  Brush Icon_selected { get; set; }
        //Картинки для ListBox с информацией
        public  StringCollection Collection { get; set; }
   
        //Информация о приложении
        public FlowDocument Info { get; set; }
        /// <summary>
        /// Both parameters default to "no", so a call without arguments looks up the keys "icon_no"
        /// and "icon_no_sel".
        /// </summary>
        public ListBoxItemRetomHF(string Title_= "no", string name_res = "no")
        { 
            Name_res = name_res;
            Name = Title_;
            try
            {
                // The cast throws when the resource under this key is not a Brush, and the catch
                // then leaves the item without an icon.
                Icon = (Brush)Application.Current.Resources[String.Format("icon_{0}", name_res)];
            }
            catch (Exception)
            {
                Icon = null;
            }
            try
            {
                // When the selected-icon key gives null or a non-Brush, the normal icon is reused,
                // so Icon_selected is null only when both lookups fail.
                Icon_selected = (Brush)Application.Current.Resources[String.Format("icon_{0}_sel", name_res)] ?? Icon;
            }
            catch (Exception)
            {
                try
                {
                    Icon_selected = Icon;
                }
                catch (Exception)
                {
                    Icon_selected = null;
                }
            }
        }
    }
 
    public class ListBoxItemsManual:List<ListBoxItemRetomHF>
    {
         public ListBoxItemsManual()
        {
            this.Add(new ListBoxItemRetomHF("Ручное управление", "manual"));
 
        }

    }
    public class ListBoxItemsAutoProv : List<ListBoxItemRetomHF>
    {

        public ListBoxItemsAutoProv()
        {

            // The second argument is also the key that the icon lookups use, so it must match the
            // resource names "icon_{key}" and "icon_{key}_sel".
            this.Add(new ListBoxItemRetomHF("Панорама", "panorama"));

            this.Add(new ListBoxItemRetomHF("АЧХ", "AFC"));
 
            this.Add(new ListBoxItemRetomHF("ВЧ заградитель", "rz"));

            this.Add(new ListBoxItemRetomHF("АХ", "ac"));
 
            this.Add(new ListBoxItemRetomHF("ФП", "fp"));
            
            this.Add(new ListBoxItemRetomHF("Осциллограф", "oscil")); 
        }
    }
    public class ListBoxItemsSpec : List<ListBoxItemRetomHF>
    {
        public ListBoxItemsSpec()
        {
            this.Add(new ListBoxItemRetomHF("ПВЗУ-Е", "pvzu_e"));
            this.Add(new ListBoxItemRetomHF("ПВЗ-90М", "pvz_90"));
            this.Add(new ListBoxItemRetomHF("АКА-16/32 Кедр ПРМ", "aka_prm"));
            this.Add(new ListBoxItemRetomHF("АКА-16/32 Кедр ПРД", "aka_prd"));
            this.Add(new ListBoxItemRetomHF("АНКА-АВПА ПРМ", "anka_prm"));
            this.Add(new ListBoxItemRetomHF("АНКА-АВПА ПРД", "anka_prd"));
            this.Add(new ListBoxItemRetomHF("УПК-Ц ПРМ", "upkc_prm"));
            this.Add(new ListBoxItemRetomHF("УПК-Ц ПРД", "upkc_prd"));
            this.Add(new ListBoxItemRetomHF("ПВЗЛ", "pvzl"));                   
            this.Add(new ListBoxItemRetomHF("АВАНТ Р3СК", "alvevel_p3ck"));
        }
    }
    public class StringCollection : ObservableCollection<string>
    {
        public void ChangeCollection(string appName, int count)
        {
            // Clearing comes before the count check, so a count of zero or less leaves the
            // collection empty.
            this.Clear();

            if (count < 1) { return; }
 
            for (int i = 1; i < count + 1; i++)
            {
                // The {0:00} format pads the number to two digits; for appName "fp" and count 3
                // this adds "/RetomHF64;component/Images/fp/01.jpg" through ".../fp/03.jpg". From
                // 100 on, the number has three digits.
                this.Add(@"/RetomHF64;component/Images/" + appName + "/" + string.Format("{0:00}", i) + ".jpg");
            }
        }
     
    }
}
