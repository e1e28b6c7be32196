/*
 * Registers the plugin's services with a dependency injection container. It builds one recent-file
 * retriever and one title retriever, which is given the plugin's assembly and content directories,
 * and shares those instances through the container.
 */
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using Microsoft.Extensions.DependencyInjection;

namespace Plugins.CustomTitle
{
    public class CustomTitlePluginServiceConfigurator : ManicTime.IServiceConfigurator
    {
        readonly PluginContext pluginContext;

        public CustomTitlePluginServiceConfigurator(PluginContext pluginContext)
        {
            this.pluginContext = pluginContext;
        }

        public void ConfigureServices(IServiceCollection services)
        {
            JumpListRecentFileRetriever jumpListRecentFileRetriever = new JumpListRecentFileRetriever();

            // The same instance is registered and also passed to the title retriever below, so
            // both use one object.
            services.AddSingleton(jumpListRecentFileRetriever);
            CustomTitleRetreiver customTitleRetreiver = new CustomTitleRetreiver(pluginContext.AssemblyDir, pluginContext.ContentDir, jumpListRecentFileRetriever);
            services.AddSingleton(customTitleRetreiver);
            // Registered a second time under IDocumentRetreiver, so that interface resolves to the
            // same singleton as the concrete type.
            services.AddSingleton<IDocumentRetreiver>(customTitleRetreiver);
        }
    }
}
