// Stand-in for Caliburn.Micro's BootstrapperBase (WPF platform part of Caliburn.Micro).
using System;
using System.Collections.Generic;
using System.Windows;

namespace Caliburn.Micro
{
    /// <summary>
    /// Hooks the WPF application's start and exit and routes IoC to the overridable look-ups.
    /// </summary>
    public abstract class BootstrapperBase
    {
        private readonly bool _useApplication;
        private bool _isInitialized;

        protected BootstrapperBase(bool useApplication = true)
        {
            _useApplication = useApplication;
        }

        protected Application Application { get; private set; }

        public void Initialize()
        {
            if (_isInitialized)
            {
                return;
            }

            _isInitialized = true;
            PlatformProvider.Current = new XamlPlatformProvider();
            IoC.GetInstance = GetInstance;
            IoC.GetAllInstances = GetAllInstances;
            IoC.BuildUp = BuildUp;

            if (_useApplication && Application.Current != null)
            {
                Application = Application.Current;
                Application.Startup += OnStartup;
                Application.Exit += (sender, e) => OnExit(sender, e);
            }
        }

        protected virtual void OnStartup(object sender, StartupEventArgs e)
        {
        }

        protected virtual void OnExit(object sender, EventArgs e)
        {
        }

        protected virtual object GetInstance(Type service, string key)
        {
            return Activator.CreateInstance(service);
        }

        protected virtual IEnumerable<object> GetAllInstances(Type service)
        {
            return new[] { Activator.CreateInstance(service) };
        }

        protected virtual void BuildUp(object instance)
        {
        }
    }
}
