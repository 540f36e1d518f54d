using System;

namespace Scope.MLog.Installer.Forms.Utility
{
    //This is a handy class to retrieve/set current time
    //Use this instead of DateTime.UtcNow within the whole project
    //In doing so you will ensure tests will be consistent on services like AppCenter
    //Scenario example in AppCenter. Imagine a test in which We create and then modify a deployment form.
    //Note that both actions are done *instantly*
    //Now imagine a field is changed like [ Email ] has changed to [ Emailto ]
    //If DateTime.UtcNow is used within the test we won't get the results we expect. P.e. Email records instead of Emailto
    //If DateTimeProvider is used within the test things will work as expected
    //However, be aware you must modify log test to evaluate the current DateTimeProvider not the actual DateTime.UtcNow
    //To do that never use DateTime.UtcNow again within the project 
    public class DateTimeProvider
    {
        //In general, UtcNow will point to DateTime.UtcNow before being updated
        public static Func<DateTime> UtcNow = () => DateTime.UtcNow;

        /// <summary>
        /// Sets the date time.
        /// </summary>
        /// <param name="dateTimeUtcNow">Date time UTC now.</param>
        public static void SetDateTime(DateTime dateTimeUtcNow)
        {
            // Captures the given value. Every later UtcNow call returns it until ResetDateTime is
            // called.
            UtcNow = () => dateTimeUtcNow;
        }

        /// <summary>
        /// Resets the date time.
        /// </summary>
        public static void ResetDateTime()
        {
            // Restores the live clock. UtcNow is static, so any override affects every caller in
            // the app.
            UtcNow = () => DateTime.UtcNow;
        }
    }
}
