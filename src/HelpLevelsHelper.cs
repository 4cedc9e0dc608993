/*
 * Builds help entries that link result states to topics in a help index. Each factory returns a
 * new WibHelpLevel of type Hyperlink with the caller's level unchanged and a fixed title key. Its
 * link is a topic alias constant appended to wibIndexHtmlPath. No separator is added, so the path
 * must already end the way the alias expects, and a null path yields just the alias.
 */
using DataStorage.Schema;
using Pegasus.Common.Constants;

namespace Pegasus.Backend.Engines.AnalysisEngine
{
    /// <summary>
    /// Declared without an access modifier, so only code in the same assembly can call these
    /// methods.
    /// </summary>
    static class HelpLevelsHelper
    {

        /// <summary>
        /// The acceptable bubble state links to the learn-more topic rather than to an OK topic.
        /// The high state below uses the bubble error topic.
        /// </summary>
        public static WibHelpLevel TopicID_Bubbles_OK(int level, string wibIndexHtmlPath)
        {
            return new WibHelpLevel
            {
                LevelValue = level,
                HelpType = "Hyperlink",
                HelpTitle = "BubbleHelpAcceptable",
                Help = wibIndexHtmlPath + WibHelpTopicAliasConstants.TopicIdBubble_Error_Learn_More
            };
        }


        public static WibHelpLevel TopicID_Bubbles_High(int level, string wibIndexHtmlPath)
        {
            return new WibHelpLevel
            {
                LevelValue = level,
                HelpType = "Hyperlink",
                HelpTitle = "BubbleHelpAboveLimit",
                Help = wibIndexHtmlPath + WibHelpTopicAliasConstants.TopicIdBubble_Error
            };
        }



        /// <summary>
        /// Blanking has only an above-limit entry, with no OK or low variant built here.
        /// </summary>
        public static WibHelpLevel TopicID_BadBlank_High(int level, string wibIndexHtmlPath)
        {
            return new WibHelpLevel
            {
                LevelValue = level,
                HelpType = "Hyperlink",
                HelpTitle = "BadBlankHelpAboveLimit",
                Help = wibIndexHtmlPath + WibHelpTopicAliasConstants.TopicIdBlanking_Error
            };
        }




        /// <summary>
        /// The 260/230 entries come as a set of three, OK, Low and High, each with its own title
        /// key and topic.
        /// </summary>
        public static WibHelpLevel TopicID_260_230_OK(int level, string wibIndexHtmlPath)
        {
            return new WibHelpLevel
            {
                LevelValue = level,
                HelpType = "Hyperlink",
                HelpTitle = "A260A230HelpAcceptable",
                Help = wibIndexHtmlPath + WibHelpTopicAliasConstants.TopicId260_230_OK
            };
        }


        public static WibHelpLevel TopicID_260_230_Low(int level, string wibIndexHtmlPath)
        {
            return new WibHelpLevel
            {
                LevelValue = level,
                HelpType = "Hyperlink",
                HelpTitle = "A260A230HelpBelowLimit",
                Help = wibIndexHtmlPath + WibHelpTopicAliasConstants.TopicId260_230_Low
            };
        }


        public static WibHelpLevel TopicID_260_230_High(int level, string wibIndexHtmlPath)
        {
            return new WibHelpLevel
            {
                LevelValue = level,
                HelpType = "Hyperlink",
                HelpTitle = "A260A230HelpAboveLimit",
                Help = wibIndexHtmlPath + WibHelpTopicAliasConstants.TopicId260_230_High
            };
        }


        /// <summary>
        /// The 260/280 set mirrors the 260/230 one but uses A260A280 title keys.
        /// </summary>
        public static WibHelpLevel TopicID_260_280_OK(int level, string wibIndexHtmlPath)
        {
            return new WibHelpLevel
            {
                LevelValue = level,
                HelpType = "Hyperlink",
                HelpTitle = "A260A280HelpAcceptable",
                Help = wibIndexHtmlPath + WibHelpTopicAliasConstants.TopicId260_280_OK
            };
        }


        public static WibHelpLevel TopicID_260_280_Low(int level, string wibIndexHtmlPath)
        {
            return new WibHelpLevel
            {
                LevelValue = level,
                HelpType = "Hyperlink",
                HelpTitle = "A260A280HelpBelowLimit",
                Help = wibIndexHtmlPath + WibHelpTopicAliasConstants.TopicId260_280_Low
            };
        }


        public static WibHelpLevel TopicID_260_280_High(int level, string wibIndexHtmlPath)
        {
            return new WibHelpLevel
            {
                LevelValue = level,
                HelpType = "Hyperlink",
                HelpTitle = "A260A280HelpAboveLimit",
                Help = wibIndexHtmlPath + WibHelpTopicAliasConstants.TopicId260_280_High
            };
        }


        /// <summary>
        /// Pairs the title key PurityRatioHelpUnreliable with the Purity_Ratios_Unavailable topic.
        /// </summary>
        public static WibHelpLevel TopicID_Purity_Ratios_Unavailable(int level, string wibIndexHtmlPath)
        {
            return new WibHelpLevel
            {
                LevelValue = level,
                HelpType = "Hyperlink",
                HelpTitle = "PurityRatioHelpUnreliable",
                Help = wibIndexHtmlPath + WibHelpTopicAliasConstants.TopicIdPurity_Ratios_Unavailable
            };
        }


        /// <summary>
        /// The Protein A280 entries use their own title keys and topics, separate from the nucleic
        /// acid 260/280 ones.
        /// </summary>
        public static WibHelpLevel TopicIdProtein_A280_Purity_Ratios_Unreliable(int level, string wibIndexHtmlPath)
        {
            return new WibHelpLevel
            {
                LevelValue = level,
                HelpType = "Hyperlink",
                HelpTitle = "ProteinPurityRatioHelpUnreliable",
                Help = wibIndexHtmlPath + WibHelpTopicAliasConstants.TopicIdProtein_A280_Purity_Ratios_Unreliable
            };
        }


        public static WibHelpLevel TopicIdProtein_A280_260_280_High(int level, string wibIndexHtmlPath)
        {
            return new WibHelpLevel
            {
                LevelValue = level,
                HelpType = "Hyperlink",
                HelpTitle = "ProteinA260A280HelpAboveLimit",
                Help = wibIndexHtmlPath + WibHelpTopicAliasConstants.TopicIdProtein_A280_260_280_High
            };
        }


        /// <summary>
        /// For the protein 260/280 ratio only OK and High entries are built, with no low variant.
        /// </summary>
        public static WibHelpLevel TopicId260_280_Protein_A280_OK(int level, string wibIndexHtmlPath)
        {
            return new WibHelpLevel
            {
                LevelValue = level,
                HelpType = "Hyperlink",
                HelpTitle = "ProteinA260A280HelpAcceptable",
                Help = wibIndexHtmlPath + WibHelpTopicAliasConstants.TopicId260_280_Protein_A280_OK
            };
        }
    }
}
