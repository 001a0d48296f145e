using System.Windows.Controls;

namespace RetomHF64.Controls
{
    /// <summary>
    /// List of slides that the start window steps through (SelectedIndex); the Layout reads the
    /// placement values from it.
    /// </summary>
    public class SlideShow : ListBox
    {
        public double TiltAngle { get; set; }
        public double ItemGap { get; set; }
        public double FrontItemGap { get; set; }
        public double PopoutDistance { get; set; }
    }

    /// <summary>
    /// Places the slides around the selected one: before it, after it, and the selected one.
    /// </summary>
    public abstract class Layout
    {
        public SlideShow Owner { get; set; }

        protected abstract Motion GetBeforeMotion(int deltaIndex);

        protected abstract Motion GetAfterMotion(int deltaIndex);

        protected abstract Motion GetSelectionMotion();
    }
}
