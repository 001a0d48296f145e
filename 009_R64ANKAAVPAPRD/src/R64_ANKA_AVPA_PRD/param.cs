/*
 * Declares an empty class param with only a parameterless constructor.
 */
using System.Windows.Controls;
using common_sp;

namespace R64_ANKA_AVPA_PRD
{
	public class param
	{
		public param()
		{
		}
	}
}
