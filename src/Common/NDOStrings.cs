namespace NDO.Resources
{
    /// <summary>Display names of the impurities that deconvolution reports.</summary>
    public static class NDOStrings
    {
        public static string deconImpurityProtein => "Protein";

        public static string deconImpurityPhenol => "Phenol";

        public static string deconImpurityGUHCL => "Guanidine HCl";

        public static string deconImpurityGUITC => "Guanidine thiocyanate";
    }
}
