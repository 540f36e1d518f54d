/*
 * Base for notification tag providers: subclasses supply the templates, while the shared methods
 * build a per-user tag from the current session and an environment tag from the current build
 * environment.
 */
using System;
using System.Collections.Generic;
using Scope.MLog.Api;
using Scope.MLog.Installer.Core;
using Scope.MLog.Installer.Forms.Models;
using Xamarin.Forms;

namespace Scope.MLog.Installer.Forms.Services.Notification
{
    public abstract class NotificationTagProviderAbstract
    {
        public abstract IList<NotificationTemplate> GetTemplates();

        public IList<string> GetUserSpecificTags()
        {
            // With no signed-in user the null-conditional yields null, and the tag becomes
            // "UserId:" with nothing after the colon.
            var currentUserId = Session.Instance.Self?.Id;
            return new List<string>
            {
                $"UserId:{currentUserId}"
            };
        }

        public string GetEnviromentTag()
        {
            string enviromentTag; 
            switch (Enviroment.Current){
            case Enviroments.Development:
                    enviromentTag = "Environment:Dev";
            break;
            case Enviroments.Test:
                    enviromentTag = "Environment:Test";
            break;
            case Enviroments.Live:
                    enviromentTag = "Environment:Live";
            break;
            // Any environment value not listed above falls back to the Live tag, the same result
            // as Live itself.
            default:
                    enviromentTag = "Environment:Live";
            break;
            }

            return enviromentTag;
        }
    }
}
