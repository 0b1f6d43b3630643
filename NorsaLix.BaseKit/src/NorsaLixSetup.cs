/*
 * Template for app start-up. InitializePrimary runs five virtual hooks in a fixed order: IoC,
 * logging, first-chance, platform services, then settings. Subclasses override only the hooks they
 * need. RegisterSetupType stores a factory for a subclass; Instance builds a new object from it on
 * every call and returns null if nothing was registered.
 */
using System;
using NorsaLix.BaseKit;

namespace NorsaLix.BaseKit
{
    public class NorsaLixSetup : ITMatixSetup
    {
        protected static Func<ITMatixSetup> SetupCreator { get; set; }

        public SetupState State { get; }

        public void InitializePrimary()
        {
            InitializeIoC();
            InitializeLoggingServices();
            InitializeFirstChance();
            InitializePlatformServices();
            InitializeSettings();
        }

        protected virtual void InitializeSettings() { }

        protected virtual void InitializePlatformServices() { }

        protected virtual void InitializeFirstChance() { }

        protected virtual void InitializeLoggingServices() { }

        protected virtual void InitializeIoC() { }

        public void InitializeSecondary()
        {
        }

        public static void RegisterSetupType<TSetup>() where TSetup : NorsaLixSetup, new()
        {
            SetupCreator = () => new TSetup();
        }

        public static ITMatixSetup Instance()
        {
            return SetupCreator?.Invoke();
        }
    }
}
