/*
 * Builds the connection settings library's object graph in a UnityContainer, registering each
 * model, controller and view model with one instance per container, so every resolve returns the
 * same objects. EthernetSettingsViewModel gets an explicit constructor so it receives the named
 * IWindow. That window is a SearchWindow whose ShowDialog runs the test's callback on the resolved
 * GatewaySearchViewModel. Once RootViewModel is resolved, setting ConnectionSettingsFilePath
 * places the settings file in a settings subfolder of Folder.
 */
using ConnectionSettings.Controller;
using ConnectionSettings.Model;
using ConnectionSettings.ViewModel;
using System;
using System.IO;
using Unity;
using Unity.Injection;
using Unity.Lifetime;
using WpfHelper.Delegates;
using WpfHelper.View;

namespace Tests.Support
{
    /// <summary>
    /// The connection settings library's types registered as ConnectionSettings.RegisterUnityTypes
    /// registers them (that method is WPF-only), with the gateway search window handed in as an
    /// IWindow; the settings file lives in a fresh folder.
    /// </summary>
    public sealed class SettingsDialog
    {
        public SettingsDialog(string folder = null, Action<GatewaySearchViewModel> onSearchWindowShown = null)
        {
            // Passing an existing folder lets a new instance read a file another instance wrote;
            // otherwise a fresh temp folder keeps tests apart.
            this.Folder = folder ?? Directory.CreateTempSubdirectory().FullName;
            this.Container = new UnityContainer();
            foreach (Type type in new[] { typeof(SerialSettingsModel), typeof(HidSettingsModel), typeof(EthernetSettingsModel), typeof(GatewaySearchModel),
                typeof(FileHandlingModel), typeof(SettingsModel), typeof(RootModel), typeof(FileHandlingController), typeof(TopViewController),
                typeof(SerialSettingsController), typeof(HidSettingsController), typeof(GatewaySearchController), typeof(EthernetSettingsController),
                typeof(RootController), typeof(SerialSettingsViewModel), typeof(HidSettingsViewModel), typeof(GatewaySearchViewModel),
                typeof(TopViewViewModel), typeof(RootViewModel) })
            {
                // ContainerControlledLifetimeManager keeps one instance per container, so view
                // models and controllers share the same models.
                this.Container.RegisterType(type, new ContainerControlledLifetimeManager());
            }
            // The view model is resolved only when the window is shown; with no callback, showing
            // does nothing.
            this.Container.RegisterInstance<IWindow>("GatewaySearchWindow", new SearchWindow(() => onSearchWindowShown?.Invoke(this.Container.Resolve<GatewaySearchViewModel>())));
            // Parameters are listed explicitly because the IWindow is registered under a name,
            // which plain constructor resolution would not pick.
            this.Container.RegisterType<EthernetSettingsViewModel>(new ContainerControlledLifetimeManager(),
                new InjectionConstructor(new ResolvedParameter<EthernetSettingsController>(), new ResolvedParameter<EthernetSettingsModel>(),
                new ResolvedParameter<SettingsModel>(), new ResolvedParameter<GatewaySearchModel>(), new ResolvedParameter<IWindow>("GatewaySearchWindow")));
            this.Root = this.Container.Resolve<RootViewModel>();
            this.Container.Resolve<FileHandlingModel>().ConnectionSettingsFilePath = Path.Combine(this.Folder, "settings", "host.exe");
        }

        public UnityContainer Container { get; }

        public string Folder { get; }

        public RootViewModel Root { get; }

        /// <summary>
        /// Resolved on each access, but the lifetime makes it the same SettingsModel every time.
        /// </summary>
        public SettingsModel Settings => this.Container.Resolve<SettingsModel>();

        /// <summary>
        /// The file FileHandlingController reads: the folder of ConnectionSettingsFilePath, a
        /// backslash and the file name.
        /// </summary>
        public string IniPath => Path.Combine(this.Folder, "settings") + @"\ConnectionSettings.ini";

        /// <summary>
        /// The gateway search window: showing it runs what the user does in it.
        /// </summary>
        private sealed class SearchWindow : IWindow
        {
            /// <summary>
            /// Run on each ShowDialog call.
            /// </summary>
            private readonly Action shown;

            public SearchWindow(Action shown)
            {
                this.shown = shown;
            }

            public void Configure(params object[] args)
            {
            }

            public object GetResult() => null;

            /// <summary>
            /// Only the modal path is supported here; Show throws.
            /// </summary>
            public void Show(BoolNullDelegate callback) => throw new NotSupportedException();

            public bool? ShowDialog()
            {
                this.shown();
                // Returns neither true nor false once the callback has run.
                return null;
            }
        }
    }
}
