// Stand-in for the maker's SpectrumFileFormat library, written from this code's calls:
// a UV spectrum is a data vector of X/Y pairs.
using DataVectorBaseItems;

namespace SpectrumFileFormat
{
    public class UVSpectrum : GeneralXYPairDataVector
    {
    }
}
