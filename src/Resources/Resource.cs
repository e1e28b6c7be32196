/*
 * Names of the rules file, used in the data folder (old) and the content folder (current), and the
 * text of an empty rules file.
 */
namespace Plugins.CustomTitle.Resources
{
    public static class Resource
    {
        public const string OldCustomTitleRulesFileName = "CustomTitleRules.xml";
        public const string CustomTitleRulesFileName = "CustomTitleRules.xml";
        public const string EmptyCustomTitleRules = "<CustomTitleRules>\r\n</CustomTitleRules>\r\n";
    }
}
