/*
 * Declares an empty public class named param with no members.
 */
using DrvRetHF64;

namespace R64_ANKA_AVPA_PRM
{
    public class param
    {
    }
}
