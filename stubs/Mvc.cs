// Stand-in for the unserved Volo.Abp ASP.NET Core MVC and UI packages.
using System.Reflection;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;
using Volo.Abp.Application.Services;
using Volo.Abp.AspNetCore.Mvc.Localization;
using Volo.Abp.Authorization;
using Volo.Abp.Caching;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Localization;
using Volo.Abp.Modularity;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Users;
using Volo.Abp.VirtualFileSystem;

namespace Volo.Abp.AspNetCore.Mvc.UI.Theme.Shared
{
    public class AbpAspNetCoreMvcUiThemeSharedModule : AbpModule
    {
        public override void ConfigureServices(ServiceConfigurationContext context)
        {
            var services = context.Services;
            services.AddHttpContextAccessor();
            services.AddDistributedMemoryCache();
            services.AddSingleton(typeof(IDistributedCache<>), typeof(DistributedCache<>));
            services.AddSingleton<IStringLocalizerFactory, VirtualJsonStringLocalizerFactory>();
            services.AddOptions<StaticFileOptions>().Configure<IOptions<AbpVirtualFileSystemOptions>>((files, fileSystem) => files.FileProvider = fileSystem.Value.FileProvider);
            var assemblyResources = services.ExecutePreConfiguredActions<AbpMvcDataAnnotationsLocalizationOptions>().AssemblyResources;
            var mvcBuilder = services.AddMvc(options => options.Filters.Add<AbpExceptionFilter>())
                .AddDataAnnotationsLocalization(options => options.DataAnnotationLocalizerProvider =
                    (type, factory) => factory.Create(assemblyResources.GetValueOrDefault(type.Assembly, type)));
            services.ExecutePreConfiguredActions(mvcBuilder);
        }

        public override void PostConfigureServices(ServiceConfigurationContext context)
        {
            // No property injection without Autofac: application services get their LazyServiceProvider here.
            var services = context.Services;
            foreach (var service in services.Where(s => !s.IsKeyedService && s.ImplementationType?.IsSubclassOf(typeof(ApplicationService)) == true).ToList())
                services[services.IndexOf(service)] = ServiceDescriptor.Describe(service.ServiceType, provider =>
                {
                    var applicationService = (ApplicationService)ActivatorUtilities.CreateInstance(provider, service.ImplementationType!);
                    applicationService.LazyServiceProvider = provider.GetRequiredService<IAbpLazyServiceProvider>();
                    return applicationService;
                }, service.Lifetime);
        }
    }

    public class AbpExceptionFilter : IExceptionFilter
    {
        public void OnException(ExceptionContext context)
        {
            // UserFriendlyException becomes a 403 with the bare message as text, where ABP answers
            // with its JSON error body; other exceptions get no result here and pass on, while ABP
            // turns them into a 500 error response.
            context.Result = context.Exception switch
            {
                UserFriendlyException exception => new ContentResult { StatusCode = 403, Content = exception.Message },
                AbpAuthorizationException => new StatusCodeResult(context.HttpContext.RequestServices.GetRequiredService<ICurrentUser>().IsAuthenticated ? 403 : 401),
                _ => null
            };
        }
    }
}

namespace Volo.Abp.AspNetCore.Mvc.Localization
{
    public class AbpMvcDataAnnotationsLocalizationOptions
    {
        public Dictionary<Assembly, Type> AssemblyResources { get; } = [];

        public void AddAssemblyResource(Type resourceType, params Assembly[] assemblies)
        {
            foreach (var assembly in assemblies) AssemblyResources[assembly] = resourceType;
        }
    }
}

namespace Volo.Abp.AspNetCore.Mvc
{
    /// <summary>
    /// Empty here, unlike ABP's controller base, which supplies helpers such as the current user
    /// and localization.
    /// </summary>
    public abstract class AbpControllerBase : ControllerBase;
}

namespace Volo.Abp.AspNetCore.Mvc.UI.RazorPages
{
    public abstract class AbpPageModel : PageModel
    {
        protected Type? LocalizationResourceType { get; set; }
        public IStringLocalizer L => HttpContext.RequestServices.GetRequiredService<IStringLocalizerFactory>().Create(LocalizationResourceType!);
        protected ICurrentTenant CurrentTenant => HttpContext.RequestServices.GetRequiredService<ICurrentTenant>();
    }
}

namespace Volo.Abp.Application.Services
{
    public abstract class ApplicationService : ITransientDependency
    {
        public IAbpLazyServiceProvider LazyServiceProvider { get; set; } = null!;
        protected ICurrentUser CurrentUser => LazyServiceProvider.LazyGetRequiredService<ICurrentUser>();
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    public static class AbpMvcBuilderExtensions
    {
        public static IMvcBuilder AddApplicationPartIfNotExists(this IMvcBuilder mvcBuilder, Assembly assembly)
        {
            if (mvcBuilder.PartManager.ApplicationParts.All(part => part.Name != assembly.GetName().Name)) mvcBuilder.AddApplicationPart(assembly);
            return mvcBuilder;
        }
    }
}
