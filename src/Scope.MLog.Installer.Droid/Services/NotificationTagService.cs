/*
 * Supplies the single push template this app registers: a JSON body built from the template
 * classes, along with the tags it applies to.
 */
using Scope.MLog.Installer.Droid.Templates;
using Scope.MLog.Installer.Forms.Models;
using Scope.MLog.Installer.Forms.Services.Notification;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Scope.MLog.Installer.Droid.Services
{
    public class NotificationTagService : NotificationTagProviderAbstract, INotificationTagService
    {

        public override IList<NotificationTemplate> GetTemplates()
        {
            GenericTemplate templateMessage = new GenericTemplate() { notification = new UserMessage() };
            string template = JsonConvert.SerializeObject(templateMessage);

            List<string> tags = new List<string>() { "App:MLogInstaller" };
            // Tags start with the app tag, followed by the user-specific tags and then the
            // environment tag, the last two coming from the base provider.
            tags.AddRange(GetUserSpecificTags());
            tags.Add(GetEnviromentTag());

            return new List<NotificationTemplate>()
            {
                new NotificationTemplate()
                {
                    Name = "installer",
                    Body = template,
                    RelatedTags = tags
                }
            };
        }
    }
}
