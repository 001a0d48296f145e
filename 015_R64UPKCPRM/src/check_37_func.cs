/*
 * Holds the step counters, the D1 and D2 input state and the UI helpers of check_37. The helpers
 * search list rows for named elements, copy bindings with a new converter parameter, invert which
 * commands are ticked, enable OK and Cancel, and handle manual stepping and saving of readings.
 * bStep, iStep2 and iCountD1 are the counters that the message handlers, GoNextStep and
 * SetNextStep move. D1 and D2 are written by the input-state message and read by the step
 * sequence. UpdateListView relies on FindByName's visiting order to reach each row's text boxes.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using DrvRetHF64;
using System.Windows.Threading;
using proc_func_const;

namespace R64_UPKC_PRM
{
    public partial class check_37 : CheckMain
    {
        public const byte sD1 = 0;
        public const byte eD1 = 1;
        public const byte avary_D2 = 1;
        public const byte avary_no_D2 = 0;
        /// <summary>
        /// iStepMax bounds bStep: a step index above 32 ends the run in GoNextStep and onStart.
        /// </summary>
        private const byte iStepMax = 32;
        /// <summary>
        /// bStep is the zero-based selected row, or -1 when none is selected. iStep2 is 0 before
        /// the D1 wiring prompt and 1 after it. iCountD1 counts the one-second waits for D1 to
        /// clear.
        /// </summary>
        public int bStep { get; set; }
        public int iStep2 { get; set; }
        public int iCountD1 { get; set; }

        private void rb_Click(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Mirrors bStep 0 to 3 onto rb0 to rb3. Any other value, including -1, checks rb0.
        /// </summary>
        private void rb_Set()
        {
            bool _b0_ = false, _b1_ = false, _b2_ = false, _b3_ = false;
            switch (bStep)
            {
                case 0: _b0_ = true; break;
                case 1: _b1_ = true; break;
                case 2: _b2_ = true; break;
                case 3: _b3_ = true; break;
                default:
                    _b0_ = true;
                    break;
            }
            rb0.IsChecked = _b0_;
            rb1.IsChecked = _b1_;
            rb2.IsChecked = _b2_;
            rb3.IsChecked = _b3_;

            SetEnableDisableButton();
        }

        /// <summary>
        /// состояние входа D1
        /// </summary>
        private volatile byte D1;
        /// <summary>
        /// состояние входа D2
        /// </summary>
        private volatile byte D2;

        #region "обработчики событий формы"
        private void win_Check_37_Loaded(object sender, RoutedEventArgs e)
        {
        }
        #endregion обработчики событий формы
        private void tc7_Loaded(object sender, RoutedEventArgs e)
        {
            BindConv();
        }

        /// <summary>
        /// Inverts cbC on every item but refreshes the "cb" checkbox only in realized rows. Rows
        /// without a generated container get their data flipped with no element to refresh.
        /// </summary>
        private void ReverseCheck_Click(object sender, RoutedEventArgs e)
        {
            if (lstw != null)
            {
                for (int i = 0; i < lstw.Items.Count; i++)
                {
                    ListViewItem lvi = lstw.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
                    ListParamProverka_Check_37 item = lstw.Items[i] as ListParamProverka_Check_37;
                    if (item != null)
                        item.cbC = !item.cbC;
                    if (lvi != null)
                    {
                        CheckBox FEA = this.FindByName("cb", lvi) as CheckBox;
                        if (FEA != null)
                        {
                            proc.UpdateDataFrameworkElement(FEA);
                        }
                    }
                }
                proc.UpdateBGDataFrameworkElement(lstw);
            }
        }
        /// <summary>
        /// ищет FrameworkElement в WVT с именем ele.Name == name
        /// если не найдено, нул
        /// </summary>
        /// <param name="name"></param>
        /// <param name="root"></param>
        /// <param name="bSkip"></param>
        /// <returns></returns>
        private FrameworkElement FindByName(string name, FrameworkElement root, byte bSkip = 0)
        {
            // Searches depth-first with an explicit stack. Children are pushed in order and popped
            // last first, so siblings are visited in reverse, and a matched element's children are
            // searched as well. bSkip matches are passed over first: bSkip 2 returns the third
            // match in this order, or null if there are fewer.
            System.Collections.Generic.Stack<FrameworkElement> stack = new System.Collections.Generic.Stack<FrameworkElement>();
            stack.Push(root);

            while (stack.Count > 0)
            {
                FrameworkElement fe = stack.Pop();
                if (fe.Name == name)
                {
                    if (bSkip == 0)
                        return fe;
                    else
                        bSkip--;
                }
                    
                int q = VisualTreeHelper.GetChildrenCount(fe);
                for (int i = 0; i < q; ++i)
                {
                    DependencyObject ele = VisualTreeHelper.GetChild(fe, i);
                    if (ele is FrameworkElement)
                    {
                        stack.Push((FrameworkElement)ele);
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// ищет FrameworkElement в WVT с именем ele.Name == name
        /// если не найдено, нул
        /// </summary>
        /// <param name="name"></param>
        /// <param name="root"></param>
        /// <returns></returns>
        private FrameworkElement FindByName_(string name, FrameworkElement root)
        {
            // The same search with no skip count: the first match in stack order is returned, or
            // null.
            System.Collections.Generic.Stack<FrameworkElement> stack = new System.Collections.Generic.Stack<FrameworkElement>();
            stack.Push(root);

            while (stack.Count > 0)
            {
                FrameworkElement fe = stack.Pop();
                if (fe.Name == name)
                    return fe;
                int q = VisualTreeHelper.GetChildrenCount(fe);
                for (int i = 0; i < q; ++i)
                {
                    DependencyObject ele = VisualTreeHelper.GetChild(fe, i);
                    if (ele is FrameworkElement)
                    {
                        stack.Push((FrameworkElement)ele);
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Walks the same order, but only TextBox matches count. The first _bStep_ of them are made
        /// transparent, the next turns LightGreen and is returned, and later ones are left alone.
        /// With _bStep_ 1, the first match goes transparent and the second green. Returns null when
        /// there are too few.
        /// </summary>
        private FrameworkElement FindByNameAndSetBackground(string name, FrameworkElement root, byte _bStep_ = 0)
        {
            FrameworkElement __fe__ = null;
            System.Collections.Generic.Stack<FrameworkElement> stack = new System.Collections.Generic.Stack<FrameworkElement>();
            stack.Push(root);

            while (stack.Count > 0)
            {
                FrameworkElement fe = stack.Pop();
                if (fe.Name == name)
                {
                    TextBox tb = fe as TextBox;
                    if (tb != null && __fe__ == null)
                    {
                        if (_bStep_ == 0)
                        {
                            __fe__ = fe;
                            tb.Background = Brushes.LightGreen;
                        }
                        else
                        {
                            tb.Background = Brushes.Transparent;
                            _bStep_--;
                        }
                    }
                }
                int q = VisualTreeHelper.GetChildrenCount(fe);
                for (int i = 0; i < q; ++i)
                {
                    DependencyObject ele = VisualTreeHelper.GetChild(fe, i);
                    if (ele is FrameworkElement)
                    {
                        stack.Push((FrameworkElement)ele);
                    }
                }
            }
            return __fe__;
        }
        private void BindConv()
        {
        }
        /// <summary>
        /// WPF does not allow a binding to be changed once it is in use, so a new Binding is built
        /// with the new converter parameter. It copies only the old path, converter, element name,
        /// mode, trigger and fallback; other settings are not carried over. A text box without a
        /// Text binding is left unchanged.
        /// </summary>
        private void SetBindConvTB(TextBox tb, string convParam)
        {
            if (tb == null)
                return;
            Binding old = BindingOperations.GetBinding(tb, TextBox.TextProperty);
            if (old == null)
                return;
            Binding newBinding = new Binding()
            {
                Path = old.Path,
                Converter = old.Converter,
                ConverterParameter = convParam,
                ElementName = old.ElementName,
                Mode = old.Mode,
                UpdateSourceTrigger = old.UpdateSourceTrigger,
                FallbackValue = old.FallbackValue
            };
            BindingOperations.SetBinding(tb, TextBox.TextProperty, newBinding);
        }

        /// <summary>
        /// For each realized row, refreshes the text boxes named "tb" found with skip 2, 1 and 0 in
        /// FindByName's order. A row with fewer matches refreshes only the ones found.
        /// </summary>
        private void UpdateListView()
        {
            if (lstw != null)
            {
                for (int i = 0; i < lstw.Items.Count; i++)
                {
                    ListViewItem lvi = lstw.ItemContainerGenerator.ContainerFromIndex(i) as ListViewItem;
                    if (lvi != null)
                    {
                        UIElement fea = lvi.Content as UIElement;

                        FrameworkElement FE0 = this.FindByName("tb", lvi, 2) as TextBox;
                        if (FE0 != null)
                        {
                            proc.UpdateDataFrameworkElement(FE0);
                        }
                        FrameworkElement FE1 = this.FindByName("tb", lvi, 1) as TextBox;
                        if (FE1 != null)
                        {
                            proc.UpdateDataFrameworkElement(FE1);
                        }
                        FrameworkElement FE2 = this.FindByName("tb", lvi, 0) as TextBox;
                        if (FE2 != null)
                        {
                            proc.UpdateDataFrameworkElement(FE2);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// OK and Cancel are enabled only when no step is selected and no run is active.
        /// </summary>
        private void SetEnableDisableButton()
        {
            bool _bEnableOk_ = true, _bEnableCancel_ = true;
            if (bStep >= 0 || boStart_Stop)
            {
                _bEnableOk_ = false;
                _bEnableCancel_ = false;
            }
            btnOk.IsEnabled = _bEnableOk_;
            btnCancel.IsEnabled = _bEnableCancel_;
        }

        /// <summary>
        /// Manual stepping keeps bStep within 0 to 3. Back stops at 0, next stops at 3, and next
        /// from -1 gives 0.
        /// </summary>
        public override void onBack(object sender, RoutedEventArgs e)
        {
            if (bStep > 0)
                bStep--;
            SetEnableDisableButton();
        }
        public override void onNext(object sender, RoutedEventArgs e)
        {
            if (bStep < 3)
                bStep++;
            SetEnableDisableButton();
        }
        /// <summary>
        /// Stores the current reading for bStep 1 to 3 in six-slot blocks: step 1 uses Param1, 4, 5
        /// and 6, step 2 uses Param7, 10, 11 and 12, and step 3 uses Param13, 16, 17 and 18. Step 0
        /// returns without storing or refreshing.
        /// </summary>
        public override void onSave(object sender, RoutedEventArgs e)
        {
            double dP = double.MinValue;
            double dPost = double.MinValue;

            //DboW
            dP = (Uizm * Uizm) / 75.0;
            // dP is Uizm squared over 75, and dPost is 10·log10(1000·dP) taken after
            // proc.CheckZero. Uizm 2 gives dP ≈ 0.0533 and dPost ≈ 17.27.
            dPost = 10.0 * Math.Log10(1000.0 * proc.CheckZero(dP));

            switch (bStep)
            {
                case 0:
                    return;
                case 1:
                    Param1 = Fout.ToString();
                    Param4 = Uizm.ToString();
                    Param5 = dP.ToString();
                    Param6 = dPost.ToString();
                    break;
                case 2:
                    Param7 = Fout.ToString();
                    Param10 = Uizm.ToString();
                    Param11 = dP.ToString();
                    Param12 = dPost.ToString();
                    break;
                case 3:
                    Param13 = Fout.ToString();
                    Param16 = Uizm.ToString();
                    Param17 = dP.ToString();
                    Param18 = dPost.ToString();
                    break;
                default:
                    break;
            }
            UpdateLV();
        }

        private double dFtek;


        private void lstw_Loaded(object sender, RoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// Stamps startTime_Imp and outputs the command at 1.1 × Uout. Post types 0 to 3 add Fout2
        /// as the second frequency; others use Fout alone. The log text is the same as in the 077
        /// sequence.
        /// </summary>
        private void fn()
        {
            startTime_Imp = DateTime.Now;
            if (TypePost == 0 || TypePost == 1 || TypePost == 2 || TypePost == 3)
            {
                Out_U_F1_Out1(Fout, Uout * 1.1, Fout2);
                SendMsg(10001, 1, $"iStep2 == 0 Выдаем команду Выход 1 {Fout}Гц/{Fout2}Гц {Uout}В {DateTime.Now}");
            }
            else
            {
                Out_U_F1_Out1(Fout, Uout * 1.1);
                SendMsg(10001, 1, $"iStep2 == 0 Выдаем команду Выход 1 {Fout}Гц {Uout}В {DateTime.Now}");
            }
        }
    }
}
