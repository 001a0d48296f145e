/*
 * A list of numbered check rows that AddElements fills from 1 upward, each with its checkbox set.
 */
using System.Collections.Generic;
using System.Windows;

namespace R64_ANKA_AVPA_PRD
{
    public class ANKA_AVPA_PRD_Param_Check_19_R : List<ListParamProverka_Check_19>
    {

        #region Isbinding (0)

        public bool Isbinding { get; set; }
        #endregion Isbinding

        #region Constructors (1)

        public ANKA_AVPA_PRD_Param_Check_19_R()
        {
            Isbinding = false;
        }

        #endregion Constructors

        #region Methods (1)

        // Public Methods (1) 

        public void AddElements(int[] CommandFreq, int maxel = 14)
        {
            // The i != 0 test ends the loop when the byte wraps past 255 to 0, so maxel 14 gives
            // rows 1 to 14 and any maxel above 254 gives 255 rows.
            for (byte i = 1; i != 0 && i <= maxel; i++)
            {
                  this.Add( new ListParamProverka_Check_19(  i, i.ToString() ,true,  " ", " ", " " ) );
            }          
        }
        #endregion Methods
    }
}
