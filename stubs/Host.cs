// Stand-in for the host application: only the types and members that the plug-in calls.
using System;
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;

namespace Finkit.ManicTime.Shared.Logging
{
    public static class ApplicationLog
    {
        public static void WriteError(Exception e)
        {
            Console.Error.WriteLine("Error: " + e.Message);
        }

        public static void WriteInfo(string format, params object[] args)
        {
            Console.Error.WriteLine(format, args);
        }
    }
}

namespace Finkit.ManicTime.Shared.AppSettings
{
    public interface IGlobalAppSettingsSnapshot
    {
        T Get<T>(string key);
    }

    public static class GlobalAppSettingsSnapshotExtensions
    {
        public static string DataDir(this IGlobalAppSettingsSnapshot snapshot)
        {
            return snapshot.Get<string>("DataDir");
        }
    }

    public class GlobalAppSettings
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        readonly List<Action<IGlobalAppSettingsSnapshot>> subscribers = new List<Action<IGlobalAppSettingsSnapshot>>();

        public IGlobalAppSettingsSnapshot GetSnapshot()
        {
            lock (values)
                return new Snapshot(values);
        }

        public IDisposable SafeSubscribe(Action<IGlobalAppSettingsSnapshot> subscriber)
        {
            lock (values)
                subscribers.Add(subscriber);
            return new Subscription(() => { lock (values) subscribers.Remove(subscriber); });
        }

        public void Set(string key, object value)
        {
            Action<IGlobalAppSettingsSnapshot>[] current;
            IGlobalAppSettingsSnapshot snapshot;
            lock (values)
            {
                values[key] = value;
                current = subscribers.ToArray();
                snapshot = new Snapshot(values);
            }
            foreach (var subscriber in current)
                subscriber(snapshot);
        }

        // A copy of the values at the moment it is taken.
        class Snapshot : Dictionary<string, object>, IGlobalAppSettingsSnapshot
        {
            public Snapshot(Dictionary<string, object> values) : base(values) { }

            public T Get<T>(string key)
            {
                object value;
                return TryGetValue(key, out value) ? (T)value : default(T);
            }
        }

        class Subscription : IDisposable
        {
            readonly Action unsubscribe;

            public Subscription(Action unsubscribe)
            {
                this.unsubscribe = unsubscribe;
            }

            public void Dispose()
            {
                unsubscribe();
            }
        }
    }
}

namespace Finkit.ManicTime.Shared.Plugins
{
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginAttribute : Attribute
    {
    }
}

namespace Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager
{
    public class PluginContext
    {
        public PluginContext(string assemblyDir, string contentDir)
        {
            AssemblyDir = assemblyDir;
            ContentDir = contentDir;
        }

        public string AssemblyDir { get; }
        public string ContentDir { get; }
    }
}

namespace ManicTime
{
    public interface IServiceConfigurator
    {
        void ConfigureServices(IServiceCollection services);
    }
}

namespace ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking
{
    public interface IDocumentRetreiver
    {
        DocumentInfo GetDocument(string processName, string windowTitle);
    }

    public class DocumentInfo
    {
        public string Name { get; set; }
        public string Tooltip { get; set; }
    }
}
