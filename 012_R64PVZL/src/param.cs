/*
 * Declares an empty class, param, that has only a parameterless constructor.
 */
namespace R64_PVZL
{
    public class param
    {
        public param() {

        }
    }
}
