namespace Plugins.CustomTitle.Resources
{
    public static class Resource
    {
        // In the host's data folder.
        public const string OldCustomTitleRulesFileName = "CustomTitleRules.xml";
        // In the plug-in's content folder.
        public const string CustomTitleRulesFileName = "CustomTitleRules.xml";
        public const string EmptyCustomTitleRules = "<CustomTitleRules>\r\n</CustomTitleRules>\r\n";
    }
}
