/*
 * Sends pushes through the Android messaging service and reads what lands in the system
 * notification list. One test also checks that the service stores a new token in shared
 * preferences. A notification must be opened before the next one is checked, because each check
 * reads the first posted entry. Opening it also clears the list.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Firebase.Messaging;
using ValsaTo.Droid;
using Xunit;

namespace ValsaTo.Tests
{
    /// <summary>Push notifications through the Android head's messaging service and MainActivity.</summary>
    public class PushJobTests
    {
        /// <summary>
        /// The system notification manager, whose posted list shows what the service displayed.
        /// </summary>
        static NotificationManager Shade => (NotificationManager)Application.Context.GetSystemService(Context.NotificationService);

        [Fact]
        public void OpenedNotificationIsShownOnTheStartPageAfterLogin()
        {
            using (var run = new AppRun())
            {
                // A push before login posts a notification whose text joins title and body.
                Assert.Contains("notification: Банк: Зачислено 100.00 UAH", run.Host.Push("Банк", "Зачислено 100.00 UAH"));
                run.Host.OpenNotification();
                // Opening the notification removes it from the list.
                Assert.Empty(Shade.Posted);
                run.Host.Type("Фин телефон", "0501234567");
                run.Host.Tap("Далее");
                run.Host.Type("Пароль", "Passw0rd1");
                string screen = run.Host.Tap("Войти");
                Assert.Contains("== StartPage ==", screen);
                // The opened notification's body is kept until login and then shown on the start
                // page.
                Assert.Contains("Зачислено 100.00 UAH", screen);

                // A new token is saved under "FirebaseTokenKey" in the "ValsaTo" preferences.
                new MyFirebaseMessagingService().OnNewToken("token-2");
                Assert.Equal("token-2", Application.Context.GetSharedPreferences("ValsaTo", FileCreationMode.Private).GetString("FirebaseTokenKey", null));
            }
        }

        [Fact]
        public void TitleAndBodyComeFromDataOnlyWhenBothAreThere()
        {
            using (var run = new AppRun())
            {
                var received = new List<string>();
                // The list itself is the subscriber, so the same object can unsubscribe at the
                // end.
                Xamarin.Forms.MessagingCenter.Subscribe<string>(received, "OnMessageReceived", body => received.Add(body));
                var service = new MyFirebaseMessagingService();

                // data without a title: the notification payload is shown, the data's body reaches the app
                service.OnMessageReceived(new RemoteMessage("bank", new Dictionary<string, string> { { "body", "Из данных" } }, new RemoteMessage.Notification("Банк", "Из уведомления")));
                Assert.Equal(("Банк", "Из уведомления"), (Shade.Posted[0].ContentTitle, Shade.Posted[0].ContentText));
                run.Host.OpenNotification();

                // notification payload only: shown, but opening it brings no body to the app
                service.OnMessageReceived(new RemoteMessage("bank", null, new RemoteMessage.Notification("Банк", "Только уведомление")));
                Assert.Equal("Только уведомление", Shade.Posted[0].ContentText);
                run.Host.OpenNotification();
                // Across both pushes only the body from the data reached the app.
                Assert.Equal(new[] { "Из данных" }, received);

                // an empty body posts nothing
                service.OnMessageReceived(new RemoteMessage("bank", new Dictionary<string, string> { { "title", "Банк" }, { "body", "" } }));
                Assert.Empty(Shade.Posted);
                // Removes the subscription so the handler does not outlive this test.
                Xamarin.Forms.MessagingCenter.Unsubscribe<string>(received, "OnMessageReceived");
            }
        }
    }
}
