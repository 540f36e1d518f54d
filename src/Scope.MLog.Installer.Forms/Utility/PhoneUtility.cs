/*
 * Opens the device phone dialer for a number after removing spaces and checking it against a
 * pattern; bad numbers, devices without a dialer and other errors are shown to the user in a
 * snackbar instead of being thrown.
 */
using System;
using System.Text.RegularExpressions;
using Microsoft.AppCenter.Crashes;
using Scope.MLog.Installer.Forms.Controls;
using Scope.MLog.Installer.Resources;
using Xamarin.Essentials;

namespace Scope.MLog.Installer.Forms.Utility
{
    public static class PhoneUtility
    {
        public static void PhoneDial(string phoneNumber)
        {
            // Null or empty numbers return silently, without any message.
            if (string.IsNullOrEmpty(phoneNumber))
            {
                return;
            }

            try
            {
                // Only spaces are removed and every other character must fit the pattern, e.g.
                // "555 123" becomes "555123" and passes, while "555/123" fails.
                var trimmedPhoneNumber = phoneNumber.Replace(" ", "");

                if (!NumberIsValid(trimmedPhoneNumber))
                {
                    // This exception is caught by the general handler below, so an invalid number
                    // is logged as an error and shown with the not-valid message.
                    throw new Exception("Phone number is not valid");
                }

                PhoneDialer.Open(trimmedPhoneNumber);
            }
            catch (ArgumentNullException)
            {
                SnackBar.Error($"{AppResources.PhoneNotValid} - {phoneNumber}");
            }
            catch (FeatureNotSupportedException)
            {
                // Devices without a dialer get their own message, and nothing is logged.
                SnackBar.Error(AppResources.PhoneDialFeatureNotSupported);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);

                SnackBar.Error($"{AppResources.PhoneNotValid} - {phoneNumber}");
            }
        }

        private static bool NumberIsValid(string phone)
        {
            // Accepts an optional leading plus, an optional bracketed group, digits, dashes, dots
            // and spaces, and must end in a digit; "+1 (555) 123-4567" matches, with or without
            // its spaces.
            var match = Regex.Match(phone, @"^\+?(\d[\d-. ]*)?(\([\d-. ]+\))?[\d-. ]+\d$");
            return match.Success;
        }
    }
}
