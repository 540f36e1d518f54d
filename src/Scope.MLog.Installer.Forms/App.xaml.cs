/*
 * Builds the Autofac container at start-up and exposes it through the static Resolve. The platform
 * passes in its service implementations, and these are registered as the instances given. The
 * shared services are registered as single instances. The local-store services and SyncService
 * also get their settable properties filled from the container. Every concrete, non-generic type
 * in this assembly whose name ends in ViewModel is registered as itself. Resolve works only after
 * the constructor has built the container.
 */
using Autofac;
using Scope.MLog.Api;
using Scope.MLog.Installer.Forms.Services;
using Scope.MLog.Installer.Forms.Services.LocalStorage;
using Scope.MLog.Installer.Forms.Services.Localization;
using Scope.MLog.Installer.Forms.Services.Notification;
using Scope.MLog.Installer.Forms.Services.Routing;
using Scope.MLog.Installer.Forms.Services.Synchronization;
using Scope.MLog.Installer.LocalStore;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

[assembly: XamlCompilation(XamlCompilationOptions.Compile)]

namespace Scope.MLog.Installer.Forms
{
    /// <summary>
    /// The Forms application: styles and converters, the service container, and the shell. The
    /// platform's start hands in its implementations of the platform services.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Static so that Resolve, and any view that calls it, needs no reference to the App
        /// instance.
        /// </summary>
        private static IContainer container;

        public App(IBiometrics biometrics, IPushNotificationService pushNotificationService,
            INotificationTagService notificationTagService, INotificationService notificationService,
            IMediaService mediaService, INativeSpeechService nativeSpeechService, IToastMessageService toastMessageService)
        {
            InitializeComponent();

            var builder = new ContainerBuilder();
            builder.RegisterInstance(biometrics);
            builder.RegisterInstance(pushNotificationService);
            builder.RegisterInstance(notificationTagService);
            builder.RegisterInstance(notificationService);
            builder.RegisterInstance(mediaService);
            builder.RegisterInstance(nativeSpeechService);
            builder.RegisterInstance(toastMessageService);

            // SingleInstance means one shared instance for the lifetime of the container.
            builder.RegisterType<MLogClient>().As<IMLogClient>().SingleInstance();
            builder.RegisterType<ShellRoutingService>().As<IRoutingService>().SingleInstance();
            builder.RegisterType<SpeechService>().As<ISpeechService>().SingleInstance();
            builder.RegisterType<Localization>().As<ILocalize>().SingleInstance();
            // Registered as an open generic, so each ILocalRepository<T> gets its own single
            // LocalRepository<T>.
            builder.RegisterGeneric(typeof(LocalRepository<>)).As(typeof(ILocalRepository<>)).SingleInstance();
            // PropertiesAutowired fills public settable properties from the container after the
            // constructor has run.
            builder.RegisterType<LocalJobService>().As<ILocalJobService>().SingleInstance().PropertiesAutowired();
            builder.RegisterType<LocalAttachmentService>().As<ILocalAttachmentService>().SingleInstance().PropertiesAutowired();
            builder.RegisterType<LocalDispatchUnitService>().As<ILocalDispatchUnitService>().SingleInstance().PropertiesAutowired();
            builder.RegisterType<SyncService>().As<ISyncService>().SingleInstance().PropertiesAutowired();

            // View models get no SingleInstance, so each Resolve creates a new one.
            builder.RegisterAssemblyTypes(typeof(App).Assembly)
                .Where(type => type.Name.EndsWith("ViewModel") && !type.IsAbstract && !type.IsGenericType)
                .AsSelf()
                .PropertiesAutowired();

            container = builder.Build();

            // Set after Build, so anything created while the shell is built can already call
            // Resolve.
            MainPage = new AppShell();
        }

        /// <summary>
        /// Throws when T, or any of its dependencies, is not registered.
        /// </summary>
        public static T Resolve<T>() => container.Resolve<T>();

        /// <summary>
        /// A resource of the application's dictionaries (styles and converters) by its key.
        /// </summary>
        public static object Resource(string key) => Current.Resources.TryGetValue(key, out var value) ? value : null;
    }
}
