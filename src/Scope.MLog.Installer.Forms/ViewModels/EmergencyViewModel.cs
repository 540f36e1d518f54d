/*
 * Shows an emergency-call button only when the session's settings carry a service provider
 * emergency number, and dials that number on command. Visibility is decided once, in the
 * constructor, from Session.Instance.Self, so it reflects the settings present when the view model
 * is created.
 */
using Autofac;
using Scope.MLog.Api;
using Scope.MLog.Installer.Forms.Services.LocalStorage;
using Scope.MLog.Installer.Forms.Services.Routing;
using Scope.MLog.Installer.Forms.Utility;
using System.Windows.Input;
using Xamarin.Forms;

namespace Scope.MLog.Installer.Forms.ViewModels
{
    public class EmergencyViewModel : BaseViewModel
    {
        private bool isVisible = false;

        public EmergencyViewModel()
        {
            SetVisibility();
        }

        public bool IsVisible
        {
            get
            {
                return isVisible;
            }
            set
            {
                isVisible = value;
                OnPropertyChanged("IsVisible");
            }
        }

        public ICommand EmergencyCallCommand => new Command(() =>
        {
            OpenDialer();
        });

        private void SetVisibility()
        {
            var settings = Session.Instance.Self.Settings;

            // "is object" acts as a null check here; an empty number hides the button just as
            // missing settings do.
            if (settings is object && !string.IsNullOrEmpty(settings.ServiceProviderEmergencyPhoneNo))
                IsVisible = true;

            else
                IsVisible = false;
        }

        private void OpenDialer()
        {
            var settings = Session.Instance.Self.Settings;

            // The settings are read again here instead of being reused from construction, so the
            // same checks are repeated.
            if (settings is null || string.IsNullOrEmpty(settings.ServiceProviderEmergencyPhoneNo))
                return;

            PhoneUtility.PhoneDial(settings.ServiceProviderEmergencyPhoneNo);
        }
    }
}
