/*
 * Holds fixed values. CommonAppFolder is built once from the machine-wide application data folder
 * plus two fixed subfolder names. The other class holds help-topic alias strings.
 */
using System;
using System.IO;

namespace Pegasus.Common.Constants
{
    public static class SystemConstants
    {
        /// <summary>
        /// Evaluated once, on first use of the class. On Windows the base folder is usually
        /// C:\ProgramData.
        /// </summary>
        public static string CommonAppFolder { get; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Brimerel Scientific", "Pegasus");
    }

    public static class WibHelpTopicAliasConstants
    {
        /// <summary>
        /// Every value here is "#" followed by the constant's name without its TopicId prefix,
        /// e.g., TopicIdBubble_Error is "#Bubble_Error".
        /// </summary>
        public const string TopicIdBubble_Error_Learn_More = "#Bubble_Error_Learn_More";
        public const string TopicIdBubble_Error = "#Bubble_Error";
        public const string TopicIdBlanking_Error = "#Blanking_Error";
        public const string TopicId260_230_OK = "#260_230_OK";
        public const string TopicId260_230_Low = "#260_230_Low";
        public const string TopicId260_230_High = "#260_230_High";
        public const string TopicId260_280_OK = "#260_280_OK";
        public const string TopicId260_280_Low = "#260_280_Low";
        public const string TopicId260_280_High = "#260_280_High";
        public const string TopicIdPurity_Ratios_Unavailable = "#Purity_Ratios_Unavailable";
        public const string TopicIdProtein_A280_Purity_Ratios_Unreliable = "#Protein_A280_Purity_Ratios_Unreliable";
        public const string TopicIdProtein_A280_260_280_High = "#Protein_A280_260_280_High";
        public const string TopicId260_280_Protein_A280_OK = "#260_280_Protein_A280_OK";
    }
}
