/*
 * Computes the 3D placement of each item in a cover-flow layout. Motion carries a rotation axis
 * and angle plus an X/Y/Z offset, and each CoverFlow override fills one from the owner's tilt, gap
 * and pop-out settings. Items before the selection tilt one way, items after tilt the opposite
 * way, and the selected item faces forward and is pushed out along Z.
 */
using System.Windows;
using System.Windows.Media.Media3D;

namespace RetomHF64.Controls
{
    public struct Motion
    {
        public Vector3D Axis { get; set; }
        public double Angle { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
    }

 
    public class CoverFlow : Layout
    {
 
        protected override Motion GetBeforeMotion(int deltaIndex)
        {
         
            // The X offset grows with the index distance and is pulled back by FrontItemGap; for
            // example, ItemGap 0.5, deltaIndex 4 and FrontItemGap 1 give X = 1. Y and Z stay at
            // their default of 0.
            return new Motion
            {
                Angle = Owner.TiltAngle,
                Axis = new Vector3D(0d, 1d, 0d),
                X = Owner.ItemGap * deltaIndex - Owner.FrontItemGap
            };
        }

        protected override Motion GetAfterMotion(int deltaIndex)
        {
        
            return new Motion
            {
                Angle = -1d * Owner.TiltAngle,
                Axis = new Vector3D(0d, 1d, 0d),
                X = Owner.ItemGap * deltaIndex + Owner.FrontItemGap
            };
        }

        protected override Motion GetSelectionMotion()
        {
   
            return new Motion
            {
                Angle = 0,
                Axis = new Vector3D(0d, 1d, 0d),
                X = 0d,
                Z = Owner.PopoutDistance
            };
        }
    }

  
}
