/*
 * Declares class param, which has only an empty constructor.
 */
namespace R64_PVZU_E
{
    public class param
    {
        public param()
        {
        }
    }
}
