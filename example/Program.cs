// Stand-in for the host application that loads the module.
using System.Security.Claims;
using EvviRel.BranchAuthority.AspNetCore.Mvc.UI;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Volo.Abp;
using Volo.Abp.Modularity;

var builder = WebApplication.CreateBuilder(args);
// Cookies are the default scheme, so the principal signed in at /login comes back from its cookie
// on each later request of the same client.
builder.Services.AddAuthentication(CookieAuthenticationDefaults.AuthenticationScheme).AddCookie();
var application = builder.Services.AddApplication<ExampleHostModule>();
var app = builder.Build();
// Module initialization needs the built service provider, so it runs after Build and before the
// request pipeline is set up.
application.Initialize(app.Services);
app.UseStaticFiles();
app.MapRazorPages();
app.MapControllers();

// Sign-in stand-in: signs in a principal with the given claims.
app.MapGet("/login", async (HttpContext context, string? userId, string? userName, string? clientId, string? permission) =>
{
    // Omitted query values stay null and are dropped below, so /login?userId=x yields a principal
    // whose only claim is the user id.
    var claims = new Dictionary<string, string?> { [ClaimTypes.NameIdentifier] = userId, [ClaimTypes.Name] = userName, ["client_id"] = clientId, ["permission"] = permission };
    await context.SignInAsync(new ClaimsPrincipal(new ClaimsIdentity(claims.Where(c => c.Value != null).Select(c => new Claim(c.Key, c.Value!)), "login")));
    return Results.Redirect("/");
});
app.Run();

[DependsOn(typeof(EvviRelBranchAuthorityAspNetCoreMvcUiModule))]
public class ExampleHostModule : AbpModule;
