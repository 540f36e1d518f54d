/*
 * Shapes the JSON body of push templates. Each string holds a $(...) placeholder, and the
 * notification property serializes with the fields of its runtime type.
 */
namespace Scope.MLog.Installer.Droid.Templates
{
    public class GenericTemplate
    {
        public TemplateData notification { get; set; } = new TemplateMessage();
    }

    public class TemplateData
    {

    }

    public class TemplateMessage : TemplateData
    {
        public string body { get; set; } = "$(message)";
    }

    public class UserMessage : TemplateMessage
    {
        public string icon { get; set; } = "$(icon)";
        public string sound { get; set; } = "$(sound_android)";
    }
}
