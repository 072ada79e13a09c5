// Stand-in for the unserved Volo.Abp localization and virtual file system packages.
using System.Globalization;
using System.Text.Json.Nodes;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;
using Volo.Abp.VirtualFileSystem;

namespace Volo.Abp.Localization
{
    public class LocalizationResourceNameAttribute(string name) : Attribute
    {
        public string Name { get; } = name;
    }

    public class AbpLocalizationOptions
    {
        public LocalizationResourceDictionary Resources { get; } = new();
    }

    public class LocalizationResourceDictionary : Dictionary<Type, LocalizationResource>
    {
        /// <summary>
        /// Adding the same type twice replaces its entry here; ABP throws for a resource added
        /// before.
        /// </summary>
        public LocalizationResource Add<TResource>(string defaultCultureName) => this[typeof(TResource)] = new(defaultCultureName);
    }

    public class LocalizationResource(string defaultCultureName)
    {
        public string DefaultCultureName { get; } = defaultCultureName;
        public List<Type> BaseResourceTypes { get; } = [];
        public List<string> VirtualJsonPaths { get; } = [];

        public LocalizationResource AddBaseTypes(params Type[] types)
        {
            BaseResourceTypes.AddRange(types);
            return this;
        }

        public LocalizationResource AddVirtualJson(string path)
        {
            VirtualJsonPaths.Add(path);
            return this;
        }
    }

    // Reads the "texts" of {path}/{culture}.json from the virtual files; the base resources fill in the keys a resource lacks.
    public class VirtualJsonStringLocalizerFactory(IOptions<AbpLocalizationOptions> localizationOptions, IOptions<AbpVirtualFileSystemOptions> fileSystemOptions) : IStringLocalizerFactory
    {
        public IStringLocalizer Create(Type resourceSource) => new DictionaryStringLocalizer(ReadTexts(resourceSource));

        public IStringLocalizer Create(string baseName, string location) => throw new NotSupportedException();

        protected Dictionary<string, string> ReadTexts(Type resourceType)
        {
            var texts = new Dictionary<string, string>();
            if (!localizationOptions.Value.Resources.TryGetValue(resourceType, out var resource)) return texts;
            foreach (var baseType in resource.BaseResourceTypes)
                foreach (var (name, value) in ReadTexts(baseType)) texts[name] = value;
            foreach (var path in resource.VirtualJsonPaths)
                foreach (var culture in new[] { resource.DefaultCultureName, CultureInfo.CurrentUICulture.Name })
                {
                    var file = fileSystemOptions.Value.FileProvider.GetFileInfo($"{path}/{culture}.json");
                    if (!file.Exists) continue;
                    using var stream = file.CreateReadStream();
                    foreach (var (name, value) in JsonNode.Parse(stream)!["texts"]!.AsObject()) texts[name] = value!.GetValue<string>();
                }
            return texts;
        }
    }

    public class DictionaryStringLocalizer(Dictionary<string, string> texts) : IStringLocalizer
    {
        public LocalizedString this[string name] => new(name, texts.GetValueOrDefault(name, name), !texts.ContainsKey(name));

        public LocalizedString this[string name, params object[] arguments] => new(name, string.Format(this[name].Value, arguments), !texts.ContainsKey(name));

        /// <summary>
        /// includeParentCultures is ignored here, while ABP's localizer adds parent-culture texts
        /// when it is true.
        /// </summary>
        public IEnumerable<LocalizedString> GetAllStrings(bool includeParentCultures) => texts.Select(text => new LocalizedString(text.Key, text.Value));
    }
}

namespace Volo.Abp.VirtualFileSystem
{
    public class AbpVirtualFileSystemOptions
    {
        public VirtualFileSetList FileSets { get; } = new();
        public IFileProvider FileProvider => new CompositeFileProvider(FileSets);
    }

    public class VirtualFileSetList : List<IFileProvider>
    {
        public void AddEmbedded<T>() => Add(new ManifestEmbeddedFileProvider(typeof(T).Assembly));
    }
}
