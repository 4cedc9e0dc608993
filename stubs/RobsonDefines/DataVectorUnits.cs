// Stand-in for the maker's RobsonDefines library, written from this code's calls: the unit of a
// data-vector axis.
namespace RobsonDefines
{
    public enum DataVectorUnits
    {
        Abs = 3
    }
}
