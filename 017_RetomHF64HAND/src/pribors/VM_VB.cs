using common_proc;

namespace RetomHF64_HAND.pribors
{
    /// <summary>
    /// DataContext of the generator windows: the text of the hidden value box (TextBox "Box", Text="{Binding ValueInBox}").
    /// </summary>
    public class VM_VB : Observable
    {
        private string _ValueInBox;
        public string ValueInBox
        {
            get { return _ValueInBox; }
            set { _ValueInBox = value; RaisePropertyChanged("ValueInBox"); }
        }
    }
}
