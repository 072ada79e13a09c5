/*
 * Drives the example host in memory over HTTP, signing in through its /login endpoint, and checks
 * the branch API, the branch-change dialog and the toolbar against the configured branches. Each
 * SignIn builds a new client with its own cookie jar, so auth and branch cookies never leak
 * between clients. Several checks match raw JSON or HTML text, so property order, casing or markup
 * changes break them.
 */
using System.Text.RegularExpressions;
using EvviRel.BranchAuthority.AspNetCore;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

public class BranchAuthorityTests(WebApplicationFactory<Program> factory) : IClassFixture<WebApplicationFactory<Program>>
{
    const string Api = "api/evvirel/branch-authority/authority-branch/", Modal = "EvviRel/BranchAuthority/AuthorityBranchChangeModal";
    const string Alice = "aaaaaaaa-aaaa-aaaa-aaaa-aaaaaaaaaaaa", Bob = "bbbbbbbb-bbbb-bbbb-bbbb-bbbbbbbbbbbb";
    const string North = "11111111-1111-1111-1111-111111111111", South = "22222222-2222-2222-2222-222222222222";
    const string West = "33333333-3333-3333-3333-333333333333", East = "44444444-4444-4444-4444-444444444444";

    async Task<HttpClient> SignIn(string query = "userId=" + Alice)
    {
        var client = factory.CreateClient();
        await client.GetAsync("login?" + query);
        return client;
    }

    async Task<HttpResponseMessage> Switch(HttpClient client, string branchId)
    {
        // Loads the dialog first to read its antiforgery token from the hidden input, since the
        // form post is rejected without it; an empty branchId clears the selection.
        var token = Regex.Match(await client.GetStringAsync(Modal), "Token\" type=\"hidden\" value=\"([^\"]+)").Groups[1].Value;
        return await client.PostAsync(Modal, new FormUrlEncodedContent(new Dictionary<string, string> { ["BranchId"] = branchId, ["__RequestVerificationToken"] = token }));
    }

    /// <summary>
    /// Every call signs in with a fresh client, so no branch cookie from another test is present.
    /// </summary>
    async Task<string> Get(string path, string signIn = "userId=" + Alice) => await (await SignIn(signIn)).GetStringAsync(Api + path);

    [Fact]
    public async Task FindsBranchByNameAndById()
    {
        // The lowercase name works because the store compares upper-cased names.
        Assert.Contains($"true,\"authorityBranchId\":\"{South}\"", await Get("by-name/south"));
        Assert.Contains("\"WEST\",\"isActive\":false", await Get("by-id/" + West));
        Assert.Contains("false,", await Get("by-name/nowhere"));
        Assert.Contains("false,", await Get("by-id/" + Guid.Empty));
    }

    [Fact]
    public async Task ListsBranchesWithMembersOnlyWithDetails()
    {
        var list = await Get("list?includeDetails=false");
        // Four branches are expected, and without details their member lists are emptied, so
        // Alice's id must not appear.
        Assert.Equal(4, Regex.Matches(list, "isActive").Count);
        Assert.DoesNotContain(Alice, list);
        Assert.Contains(Alice, await Get("list?includeDetails=true"));
    }

    [Fact]
    public async Task FindsUsersDefaultBranch() => Assert.Contains(South, await Get("default/" + Bob, "userId=" + Bob));

    [Fact]
    public async Task GetsUsersRolesInBranch()
    {
        Assert.Equal("[\"clerk\"]", await Get($"user-roles/{Alice}/{South}"));
        // Alice is no member of East, so the roles array is empty.
        Assert.Equal("[]", await Get($"user-roles/{Alice}/{East}"));
    }

    [Fact]
    public async Task GetsUsersBranchesInactiveToo() =>
        Assert.Equal($"{{\"{North}\":\"North\",\"{South}\":\"South\",\"{West}\":\"West\"}}", await Get("user-branch-configurations/" + Alice));

    [Fact]
    public async Task GetsPermissionUsersByFilterUpToMax()
    {
        var url = $"permission-users/{North}?permissionName=";
        // Filter O matches case-insensitively within names, and of the Orders.View holders in
        // North only bob passes.
        Assert.Equal($"[{{\"userId\":\"{Bob}\",\"userName\":\"bob\"}}]", await Get(url + "Orders.View&filter=O&maxResultCount=9"));
        Assert.Equal(2, Regex.Matches(await Get(url + "Orders.Approve&filter=&maxResultCount=9"), "userName").Count);
        Assert.Single(Regex.Matches(await Get(url + "Orders.View&filter=&maxResultCount=1"), "userName"));
    }

    [Fact]
    public async Task FiltersPermissionUsers()
    {
        var response = await (await SignIn()).PostAsync($"{Api}permission-users/{North}/filter?permissionName=Orders.Approve",
            new StringContent($"[\"{Alice}\",\"{Bob}\"]", null, "application/json"));
        // Bob holds Orders.View in North but not Orders.Approve, so only Alice stays.
        Assert.Equal($"[\"{Alice}\"]", await response.Content.ReadAsStringAsync());
    }

    /// <summary>
    /// Reading Alice's default branch is allowed for herself, for another user only with the
    /// AbpIdentity.Users permission claim, and for one named client; a principal without a user id
    /// counts as unauthenticated, hence 401 rather than 403.
    /// </summary>
    [Theory]
    [InlineData("userId=" + Alice, 200)]
    [InlineData("userId=" + Bob, 403)]
    [InlineData("userId=" + Bob + "&permission=AbpIdentity.Users", 200)]
    [InlineData("clientId=StatisticalReportsManagement_Swagger", 200)]
    [InlineData("clientId=Other", 401)]
    public async Task ReadsAnotherUserOnlyWhenAllowed(string signIn, int status) =>
        Assert.Equal(status, (int)(await (await SignIn(signIn)).GetAsync(Api + "default/" + Alice)).StatusCode);

    [Fact]
    public async Task DialogListsBranchesAndSwitchesAndClears()
    {
        var client = await SignIn();
        // No tenant claim is sent, so the key uses a null tenant.
        var key = EvviRelUserCurrentAuthorityBranchCacheItem.CalculateCacheKey(Guid.Parse(Alice), null);
        var cache = factory.Services.GetRequiredService<IDistributedCache>();
        await Switch(client, South);
        var dialog = await client.GetStringAsync(Modal);
        Assert.Contains($"<option value=\"{North}\">North</option>", dialog);
        Assert.Contains($"<option selected=\"selected\" value=\"{South}\">South</option>", dialog);
        Assert.Contains($"<option disabled=\"disabled\" value=\"{West}\">West</option>", dialog);
        // The cache holds System.Text.Json output with default options, hence the PascalCase
        // property name unlike the camelCase API responses.
        Assert.Contains($"\"AuthorityBranchId\":\"{South}\"", await cache.GetStringAsync(key));
        await Switch(client, "");
        Assert.DoesNotContain("selected", await client.GetStringAsync(Modal));
        // Clearing keeps the cache entry but with a null branch id.
        Assert.Contains("\"AuthorityBranchId\":null", await cache.GetStringAsync(key));
    }

    [Fact]
    public async Task SwitchRefusesUnknownInactiveAndForeignBranchesButNotForAdmin()
    {
        var client = await SignIn();
        // Each refusal is a 403 whose text names the reason: an unknown id, the inactive West, and
        // East where Alice is no member.
        foreach (var (branch, message) in new[] { (Guid.NewGuid().ToString(), "not exist"), (West, "not available"), (East, "not a member") })
        {
            var response = await Switch(client, branch);
            Assert.Equal(403, (int)response.StatusCode);
            Assert.Contains(message, await response.Content.ReadAsStringAsync());
        }
        // A user named admin may switch to East without membership.
        Assert.True((await Switch(await SignIn("userId=cccccccc-cccc-cccc-cccc-cccccccccccc&userName=admin"), East)).IsSuccessStatusCode);
    }

    [Fact]
    public async Task ToolbarShowsCurrentBranchLinkAndScript()
    {
        var client = await SignIn();
        await Switch(client, North);
        var page = await client.GetStringAsync("/");
        var script = "/Pages/EvviRel/BranchAuthority/AuthorityBranchChange.js";
        Assert.Contains("Link\">North</a>", page);
        Assert.Contains($"<script src=\"{script}\">", page);
        // The script served from that path refers to the dialog page.
        Assert.Contains(Modal, await client.GetStringAsync(script));
    }
}
