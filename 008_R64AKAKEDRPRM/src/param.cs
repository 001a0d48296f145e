/*
 * Declares an empty class whose constructor does nothing.
 */
using System.Windows;
using System.Xml.Serialization;

namespace R64_AKA_KEDR_PRM
{
    public class param
    {
        public param()
        {
            

        }
    }
}
