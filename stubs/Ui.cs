// Stand-in for the unserved Volo.Abp bundling and toolbar packages.
using Microsoft.Extensions.Options;
using Volo.Abp.DependencyInjection;

namespace Volo.Abp.AspNetCore.Mvc.UI.Bundling
{
    public class AbpBundlingOptions
    {
        public BundleConfigurationCollection ScriptBundles { get; } = new();
    }

    public class BundleConfigurationCollection : Dictionary<string, BundleConfiguration>
    {
        public BundleConfiguration Get(string bundleName) => TryGetValue(bundleName, out var bundle) ? bundle : this[bundleName] = new();
    }

    public class BundleConfiguration
    {
        public List<string> Files { get; } = [];

        public BundleConfiguration AddFiles(params string[] files)
        {
            Files.AddRange(files);
            return this;
        }
    }
}

namespace Volo.Abp.AspNetCore.Mvc.UI.Theme.Shared.Bundling
{
    public static class StandardBundles
    {
        public static class Scripts
        {
            public const string Global = "Global";
        }
    }
}

namespace Volo.Abp.AspNetCore.Mvc.UI.Theme.Shared.Toolbars
{
    public static class StandardToolbars
    {
        public const string Main = "Main";
    }

    public class AbpToolbarOptions
    {
        public List<IToolbarContributor> Contributors { get; } = [];
    }

    public interface IToolbarContributor
    {
        Task ConfigureToolbarAsync(Toolbar toolbar);
    }

    public class Toolbar(string name)
    {
        public string Name { get; } = name;
        public List<ToolbarItem> Items { get; } = [];
    }

    public class ToolbarItem(Type componentType)
    {
        public Type ComponentType { get; } = componentType;
    }

    public class ToolbarManager(IOptions<AbpToolbarOptions> options) : ITransientDependency
    {
        public async Task<Toolbar> GetAsync(string name)
        {
            var toolbar = new Toolbar(name);
            // Runs every contributor in list order and keeps all items, unlike ABP's manager,
            // which also drops items whose required permission is not granted.
            foreach (var contributor in options.Value.Contributors) await contributor.ConfigureToolbarAsync(toolbar);
            return toolbar;
        }
    }
}
