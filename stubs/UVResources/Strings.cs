// Stand-in for the maker's UVResources library (translatable texts), written from this code's
// calls: the English texts.
namespace UVResources.Translatable
{
    public static class Strings
    {
        public static string IDS_AbsorbanceShort => "Abs";
        public static string IDS_Dye1 => "Dye 1";
        public static string IDS_Dye2 => "Dye 2";
        public static string IDS_MicGramsPerMicLiter => "\u00b5g/\u00b5L";
        public static string IDS_MicGramsPerML => "\u00b5g/mL";
        public static string IDS_MicroMolar => "\u00b5M";
        public static string IDS_MilGramsPerML => "mg/mL";
        public static string IDS_NanoGramsPerMicLiter => "ng/\u00b5L";
        public static string IDS_NucleicAcid => "Nucleic Acid";
        public static string IDS_PicoMolePerMicLiter => "pmol/\u00b5L";
        public static string IDS_Protein => "Protein";
        public static string IDS_ProteinA280 => "Protein A280";
        public static string IDS_ProteinsLabelComponentName => "Proteins and Labels";
        public static string IDS_Standard => "Standard";
        /// <summary>{0} = the pathlength in mm.</summary>
        public static string IDS_mm_abs_long => "{0} mm Absorbance";
        public static string IDS_mm_abs_short => "{0} mm Abs";
    }
}
