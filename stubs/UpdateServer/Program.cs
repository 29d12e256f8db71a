// Stand-in for the Oblero update server (which can't be had here): an in-memory server under /api for every
// route that Installer.Client.ApiClient calls. Start: dotnet run --project stubs/UpdateServer -- --urls URL --seed seed.json
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text.Json;
using Installer.Models.Requests;
using Installer.Models.Responses;

var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();
var store = new Store();
if (app.Configuration["seed"] is { } seedFile) store.LoadSeed(seedFile);

// One request at a time: the store is plain collections
var gate = new SemaphoreSlim(1);
app.Use(async (ctx, next) =>
{
    await gate.WaitAsync();
    try { await next(); } finally { gate.Release(); }
});

var api = app.MapGroup("/api");
IResult Found(object? value) => value is null ? Results.NotFound() : Results.Ok(value);

// Access codes
api.MapGet("access/get/all", () => store.AccessCodes.Values.ToList());
api.MapGet("access/get/{id:guid}", (Guid id) => Found(store.AccessCodes.GetValueOrDefault(id)));
api.MapPost("access/create", (AccessCodeResponse code) =>
{
    code.AccessCodeId = Guid.NewGuid();
    store.AccessCodes[code.AccessCodeId] = code;
    return code;
});
api.MapDelete("access/delete/{id:guid}", (Guid id) => store.AccessCodes.Remove(id) ? Results.Ok() : Results.NotFound());

// Channels
api.MapGet("channel/get/all", () => store.Channels.Values.ToList());
api.MapGet("channel/get/versions/all", () => store.Channels.Keys.SelectMany(store.CurrentVersions).ToList());
api.MapGet("channel/get/versions/{channelId:guid}", (Guid channelId) =>
    store.Channels.ContainsKey(channelId) ? Results.Ok(store.CurrentVersions(channelId)) : Results.NotFound());
api.MapGet("channel/get/{id:guid}", (Guid id) => Found(store.Channels.GetValueOrDefault(id)));
api.MapPost("channel/create", (CreateChannelRequest req) =>
{
    var channel = Store.Copy<ChannelResponse>(req);
    channel.ChannelId = Guid.NewGuid();
    store.Channels[channel.ChannelId] = channel;
    return channel;
});
api.MapGet("channel/delete/{id:guid}", (Guid id) => store.Channels.Remove(id) ? Results.Ok() : Results.NotFound());

// Products
api.MapPost("product/create", (CreateProductRequest req) =>
{
    var product = Store.Copy<ProductResponse>(req);
    product.ProductId = Guid.NewGuid();
    store.Products[product.ProductId] = product;
    return product;
});
api.MapPost("product/relate/{id:guid}/{neededId:guid}", (Guid id, Guid neededId) =>
{
    if (!store.Products.TryGetValue(id, out var product) || !store.Products.ContainsKey(neededId)) return Results.NotFound();
    if (!product.RequiredProducts.Contains(neededId)) product.RequiredProducts.Add(neededId);
    return Results.Ok();
});
api.MapPost("product/unrelate/{id:guid}/{neededId:guid}", (Guid id, Guid neededId) =>
    store.Products.TryGetValue(id, out var product) && product.RequiredProducts.Remove(neededId) ? Results.Ok() : Results.NotFound());
api.MapGet("product/get/all", () => store.Products.Values.ToList());
api.MapGet("product/get/{id:guid}", (Guid id) => Found(store.Products.GetValueOrDefault(id)));
api.MapDelete("product/delete/{id:guid}", (Guid id) => store.Products.Remove(id) ? Results.Ok() : Results.NotFound());
api.MapGet("product/get/releases/{id:guid}", (Guid id) =>
    store.Products.ContainsKey(id) ? Results.Ok(store.Releases.Where(x => x.ProductId == id).ToList()) : Results.NotFound());
api.MapGet("product/get/versions/{id:guid}", (Guid id) => store.Products.ContainsKey(id)
    ? Results.Ok(store.Versions.Values.Where(x => x.ProductId == id).Select(x => x.ProductVersionId).ToList())
    : Results.NotFound());
api.MapGet("product/get/current/{id:guid}/{channelId:guid}", (Guid id, Guid channelId) => Found(store.Current(id, channelId)));

// Update check
api.MapPost("update/get/update", (GetUpdateRequest req) =>
{
    if (!store.Versions.TryGetValue(req.CurrentVersionId, out var version)) return Results.NotFound();
    if (!store.Products.TryGetValue(version.ProductId, out var product)) return Results.NotFound();
    // This stand-in grants no licence
    if (product.RequireLicense) return Results.Unauthorized();

    var current = store.Current(product.ProductId, req.ChannelId) ?? version;
    return Results.Ok(new GetUpdateResponse
    {
        ProductId = product.ProductId,
        AvailableVersion = current.ProductVersionId,
        NewVersion = current.ProductVersionId != req.CurrentVersionId
    });
});

// Versions
api.MapGet("version/get/all", (bool? archived) =>
    store.Versions.Values.Where(x => archived == true || !x.Archived).ToList());
api.MapGet("version/get/{id:guid}", (Guid id) => Found(store.Versions.GetValueOrDefault(id)));
api.MapGet("version/get/{id:guid}/product", (Guid id) =>
    Found(store.Versions.TryGetValue(id, out var v) ? store.Products.GetValueOrDefault(v.ProductId) : null));
api.MapPost("version/log/install", (HttpRequest req) => store.Log.Add("install " + req.QueryString));
api.MapPost("version/log/update", (HttpRequest req) => store.Log.Add("update " + req.QueryString));
api.MapPost("version/create", (CreateVersionRequest req) =>
{
    if (!store.Products.ContainsKey(req.ProductId)) return Results.NotFound();
    var version = Store.Copy<ProductVersionResponse>(req);
    version.ProductVersionId = Guid.NewGuid();
    version.DateCreated = DateTime.UtcNow;
    version.FileExtensions.ForEach(x => x.FileExtensionId = Guid.NewGuid());
    version.Shortcuts.ForEach(x => x.ShortcutId = Guid.NewGuid());
    version.ContextMenuItems.ForEach(x => x.ContextMenuItemId = Guid.NewGuid());
    store.Versions[version.ProductVersionId] = version;
    store.Files[version.ProductVersionId] = new();
    return Results.Ok(version);
});
api.MapDelete("version/delete/{id:guid}", (Guid id) =>
{
    store.Files.Remove(id);
    store.Archives.Remove(id);
    return store.Versions.Remove(id) ? Results.Ok() : Results.NotFound();
});
api.MapGet("version/get/releases/{id:guid}", (Guid id) =>
    store.Versions.ContainsKey(id) ? Results.Ok(store.Releases.Where(x => x.VersionId == id).ToList()) : Results.NotFound());
api.MapPost("version/release/{id:guid}/{channelId:guid}", (Guid id, Guid channelId) => Found(store.Release(id, channelId)));
api.MapGet("version/get/channels/{id:guid}", (Guid id) => store.Versions.ContainsKey(id)
    ? Results.Ok(store.Releases.Where(x => x.VersionId == id).Select(x => x.ChannelId).Distinct()
        .Where(store.Channels.ContainsKey).Select(x => store.Channels[x]).ToList())
    : Results.NotFound());
api.MapGet("version/compare/{oldId:guid}/{newId:guid}", (Guid oldId, Guid newId) =>
{
    if (!store.Files.TryGetValue(oldId, out var oldFiles) || !store.Files.TryGetValue(newId, out var newFiles)) return Results.NotFound();
    var changed = newFiles.Where(n => !oldFiles.Any(o => o.Key == n.Key && o.Hash == n.Hash))
        .Select(x => x.ToResponse(FileState.Changed));
    var removed = oldFiles.Where(o => newFiles.All(n => n.Key != o.Key)).Select(x => x.ToResponse(FileState.Remove));
    return Results.Ok(changed.Concat(removed).ToList());
});

// Version files
api.MapGet("version/file/get/all/{id:guid}", (Guid id) =>
    store.Files.TryGetValue(id, out var files) ? Results.Ok(files.Select(x => x.ToResponse()).ToList()) : Results.NotFound());
api.MapGet("version/file/get/{id:guid}", (Guid id, string? directory, string? name) =>
    Found(store.FindFile(id, directory, name)?.ToResponse()));
api.MapPost("version/file/copy/{fromId:guid}/{toId:guid}", (Guid fromId, Guid toId, string? directory, string? name, string? hash) =>
{
    var file = store.FindFile(fromId, directory, name);
    if (file is null || file.Hash != hash || !store.Files.ContainsKey(toId)) return Results.NotFound();
    store.PutFile(toId, file with { });
    return Results.Ok();
});
api.MapPost("version/file/upload/{id:guid}", async (Guid id, HttpRequest req) =>
{
    if (!store.Files.ContainsKey(id) || !req.HasFormContentType) return Results.NotFound();
    var form = await req.ReadFormAsync();
    if (form.Files.GetFile("file") is not { } upload) return Results.BadRequest();

    using var content = new MemoryStream();
    await upload.CopyToAsync(content);
    var file = new StoredFile(req.Query["directory"].ToString(), upload.FileName, content.ToArray());
    store.PutFile(id, file);
    return Results.Ok(file.Hash);
});
api.MapPost("version/file/create/archive/{id:guid}", (Guid id) =>
{
    if (!store.Files.TryGetValue(id, out var files)) return Results.NotFound();
    using var zipped = new MemoryStream();
    using (var zip = new ZipArchive(zipped, ZipArchiveMode.Create))
        foreach (var file in files)
        {
            using var entry = zip.CreateEntry(file.Key).Open();
            entry.Write(file.Content);
        }

    store.Archives[id] = zipped.ToArray();
    return Results.Ok();
});
api.MapDelete("version/file/purge/{id:guid}", (Guid id) =>
{
    if (!store.Versions.TryGetValue(id, out var version)) return Results.NotFound();
    store.Files[id] = new();
    store.Archives.Remove(id);
    version.Archived = true;
    return Results.Ok();
});
api.MapDelete("version/file/delete/all/{id:guid}", (Guid id) =>
{
    if (!store.Files.ContainsKey(id)) return Results.NotFound();
    store.Files[id] = new();
    store.Archives.Remove(id);
    return Results.Ok();
});
api.MapDelete("version/file/delete/{id:guid}", (Guid id, string? directory, string? file) =>
    store.FindFile(id, directory, file) is { } found && store.Files[id].Remove(found) ? Results.Ok() : Results.NotFound());
api.MapGet("version/file/download/archive/{id:guid}", (Guid id) =>
    store.Archives.TryGetValue(id, out var zip) ? Results.File(zip, "application/zip") : Results.NotFound());
api.MapGet("version/file/download/{id:guid}", (Guid id, string? dir, string? name) =>
    store.FindFile(id, dir, name) is { } file ? Results.File(file.Content, "application/octet-stream") : Results.NotFound());

app.Run();

/// <summary>A stored version file: its directory ("" at the top of the version), name and bytes</summary>
record StoredFile(string Directory, string Name, byte[] Content)
{
    public string Hash { get; } = Convert.ToHexString(SHA256.HashData(Content));
    public string Key => Directory == "" ? Name : Directory + "/" + Name;

    // A removed file has nothing to download: its size is 0
    public FileResponse ToResponse(FileState state = FileState.Unchanged) =>
        new() { Directory = Directory, Name = Name, Hash = Hash, Size = state == FileState.Remove ? 0 : Content.Length, State = state };
}

class Store
{
    public Dictionary<Guid, AccessCodeResponse> AccessCodes { get; } = new();
    public Dictionary<Guid, ChannelResponse> Channels { get; } = new();
    public Dictionary<Guid, ProductResponse> Products { get; } = new();
    public Dictionary<Guid, ProductVersionResponse> Versions { get; } = new();
    public Dictionary<Guid, List<StoredFile>> Files { get; } = new();
    public Dictionary<Guid, byte[]> Archives { get; } = new();
    public List<ReleaseResponse> Releases { get; } = new();
    public List<string> Log { get; } = new();

    public static T Copy<T>(object source) => JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(source))!;

    /// <summary>The version most recently released to the channel</summary>
    public ProductVersionResponse? Current(Guid productId, Guid channelId) => Releases
        .LastOrDefault(x => x.ProductId == productId && x.ChannelId == channelId && Versions.ContainsKey(x.VersionId)) is { } release
        ? Versions[release.VersionId]
        : null;

    public List<ProductVersionResponse> CurrentVersions(Guid channelId) => Products.Keys
        .Select(x => Current(x, channelId)).OfType<ProductVersionResponse>().ToList();

    public ReleaseResponse? Release(Guid versionId, Guid channelId)
    {
        if (!Versions.TryGetValue(versionId, out var version) || !Channels.ContainsKey(channelId)) return null;
        var release = new ReleaseResponse { ProductId = version.ProductId, VersionId = versionId, ChannelId = channelId };
        Releases.Add(release);
        version.DatePublished = DateTime.UtcNow;
        version.Installable = true;
        return release;
    }

    public StoredFile? FindFile(Guid versionId, string? directory, string? name) =>
        Files.GetValueOrDefault(versionId)?.FirstOrDefault(x => x.Directory == (directory ?? "") && x.Name == name);

    public void PutFile(Guid versionId, StoredFile file)
    {
        Files[versionId].RemoveAll(x => x.Key == file.Key);
        Files[versionId].Add(file);
        Archives.Remove(versionId);
    }

    public void LoadSeed(string path)
    {
        var seed = JsonSerializer.Deserialize<Seed>(System.IO.File.ReadAllText(path), JsonSerializerOptions.Web)!;
        seed.Channels.ForEach(x => Channels[x.ChannelId] = x);
        seed.Products.ForEach(x => Products[x.ProductId] = x);
        foreach (var version in seed.Versions)
        {
            Versions[version.ProductVersionId] = Copy<ProductVersionResponse>(version);
            Files[version.ProductVersionId] = version.Files
                .Select(x => new StoredFile(x.Directory, x.Name, System.Text.Encoding.UTF8.GetBytes(x.Content))).ToList();
        }

        seed.Releases.ForEach(x => Release(x.VersionId, x.ChannelId));
    }
}

class Seed
{
    public List<ChannelResponse> Channels { get; set; } = new();
    public List<ProductResponse> Products { get; set; } = new();
    public List<SeedVersion> Versions { get; set; } = new();
    public List<ReleaseResponse> Releases { get; set; } = new();
}

class SeedVersion : ProductVersionResponse
{
    public List<SeedFile> Files { get; set; } = new();
}

record SeedFile(string Directory, string Name, string Content);
