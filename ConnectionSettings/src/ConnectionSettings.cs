/*
 * Wires the connection-settings module into a Unity container and gives the host application its
 * main window and shared models. RegisterUnityTypes must run on the host's container first. It
 * registers the models, controllers, view models and both windows as one instance per container.
 * The constructor then resolves those instances, gives each window its view model as DataContext
 * and loads the stored data. Because these registrations are singletons, the Window, SettingsModel
 * and FileHandlingModel getters return the same objects that the view models and controllers were
 * built with.
 */
using Unity;
using Unity.Injection;
using Unity.Lifetime;

using WpfHelper.View;

using prg1154_Motor_test_bench.View;

namespace ConnectionSettings
{
    using Model;
    using Controller;
    using ViewModel;

    /// <summary>
    /// Keeps a reference to the host's container; every getter resolves from it rather than caching
    /// its own copy.
    /// </summary>
    public class ConnectionSettings
    {
        UnityContainer container;
        /// <summary>
        /// Registers the Unity Types of the application.
        /// </summary>
        /// <param name="container">Unity container the types are registered in.</param>
        public static void RegisterUnityTypes(UnityContainer container)
        {
            /* Model */
            container.RegisterType<SerialSettingsModel>(new ContainerControlledLifetimeManager());
            // ContainerControlledLifetimeManager makes each type a singleton within this
            // container: the first Resolve builds it, and later resolves, including constructor
            // injection into other types, return that same instance.
            container.RegisterType<HidSettingsModel>(new ContainerControlledLifetimeManager());
            container.RegisterType<EthernetSettingsModel>(new ContainerControlledLifetimeManager());
            container.RegisterType<GatewaySearchModel>(new ContainerControlledLifetimeManager());
            container.RegisterType<FileHandlingModel>(new ContainerControlledLifetimeManager());
            container.RegisterType<SettingsModel>(new ContainerControlledLifetimeManager());
            container.RegisterType<RootModel>(new ContainerControlledLifetimeManager());

            /* Controller */
            container.RegisterType<FileHandlingController>(new ContainerControlledLifetimeManager());
            container.RegisterType<TopViewController>(new ContainerControlledLifetimeManager());
            container.RegisterType<SerialSettingsController>(new ContainerControlledLifetimeManager());
            container.RegisterType<HidSettingsController>(new ContainerControlledLifetimeManager());
            container.RegisterType<GatewaySearchController>(new ContainerControlledLifetimeManager());
            container.RegisterType<EthernetSettingsController>(new ContainerControlledLifetimeManager());
            container.RegisterType<RootController>(new ContainerControlledLifetimeManager());

            /* View */
            container.RegisterType<IWindow, GatewaySearchWindow>("GatewaySearchWindow", new ContainerControlledLifetimeManager());
            // Because two IWindow registrations exist, the EthernetSettingsViewModel registration
            // below uses an InjectionConstructor to name "GatewaySearchWindow" for its IWindow
            // parameter; the other parameters are resolved as their registered singletons.
            container.RegisterType<IWindow, ConnectionSettingsMainWindow>("ConnectionSettingsMainWindow", new ContainerControlledLifetimeManager());

            /* ViewModel */
            container.RegisterType<EthernetSettingsViewModel>(new ContainerControlledLifetimeManager(),
                new InjectionConstructor(new ResolvedParameter<EthernetSettingsController>(),
                new ResolvedParameter<EthernetSettingsModel>(),
                new ResolvedParameter<SettingsModel>(),
                new ResolvedParameter<GatewaySearchModel>(),
                new ResolvedParameter<IWindow>("GatewaySearchWindow"))
                );

            container.RegisterType<SerialSettingsViewModel>(new ContainerControlledLifetimeManager());
            container.RegisterType<HidSettingsViewModel>(new ContainerControlledLifetimeManager());
            container.RegisterType<GatewaySearchViewModel>(new ContainerControlledLifetimeManager());
            container.RegisterType<TopViewViewModel>(new ContainerControlledLifetimeManager());
            container.RegisterType<RootViewModel>(new ContainerControlledLifetimeManager());
        }

        /// <summary>
        /// Constructor: Instantiates the provider but without loading the instances.
        /// </summary>
        /// <param name="externalContainer">Unity container of the external application, who
        ///  starts this provider.
        ///  </param>
        public ConnectionSettings(UnityContainer externalContainer)
        {
            /* Store DependencyContainer of external application */
            container = externalContainer;

            /* Set DataContext of ConnectionSettingsMainWindow */
            (container.Resolve<IWindow>("ConnectionSettingsMainWindow") as ConnectionSettingsMainWindow).DataContext = container.Resolve<RootViewModel>();

            /* Set DataContext of GatewaySearchWindow */
            (container.Resolve<IWindow>("GatewaySearchWindow") as GatewaySearchWindow).DataContext = container.Resolve<GatewaySearchViewModel>();

            /* Immediately read file */
            container.Resolve<FileHandlingController>().loadData();
        }

        /// <summary>
        /// Resolves the named singleton, so this is the same window whose DataContext the
        /// constructor set to RootViewModel; closing it only hides it, so the host can show it
        /// again.
        /// </summary>
        public ConnectionSettingsMainWindow Window
        {
            get
            {
                return container.Resolve<IWindow>("ConnectionSettingsMainWindow") as ConnectionSettingsMainWindow;

            }
        }
        /// <summary>
        /// Same instance that EthernetSettingsViewModel reads ConnectionType and EthernetEnState
        /// from, so the host sees changes made through the dialog.
        /// </summary>
        public SettingsModel SettingsModel
        {
            get
            {
                return container.Resolve<SettingsModel>();
            }
        }
        /// <summary>
        /// Returns the container's single instance, so repeated reads give the same object.
        /// </summary>
        public FileHandlingModel FileHandlingModel
        {
            get
            {
                return container.Resolve<FileHandlingModel>();
            }
        }
    }
}
