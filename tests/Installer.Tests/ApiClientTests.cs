/*
 * Exercises the ApiClient wrappers for products, channels, versions, files, access codes and
 * update checks, with one test per area, against the server of the shared fixture. Each test
 * creates its own products and versions, so no test relies on another's data. NewVersion makes a
 * fresh product, optionally with a licence required, and one version of it. Upload writes the
 * content to a temporary file and uploads it, returning the hash the server reports. Results are
 * checked through their Code and Value.
 */
using System.IO.Compression;
using Installer.Client.ApiClient;
using Installer.Models;
using Installer.Models.Requests;
using Installer.Models.Responses;
using RestSharp;
using Xunit;

namespace Installer.Tests;

[Collection("Server")]
public class ApiClientTests(ServerFixture server)
{
    /// <summary>
    /// A channel the server must already know; the versions test expects its name to be
    /// "Production".
    /// </summary>
    private static readonly Guid Production = new("2da4f63d-4411-428f-91fc-6f814d9c9a1d");
    private readonly Connection _conn = server.Conn;

    private async Task<ProductVersionResponse> NewVersion(string number, bool requireLicense = false)
    {
        // The Guid makes each product name unique across tests and runs.
        var product = (await ApiProduct.CreateProduct(new CreateProductRequest { Name = "P" + Guid.NewGuid(), RequireLicense = requireLicense }, _conn)).Value!;
        return (await ApiVersion.CreateVersion(new CreateVersionRequest { ProductId = product.ProductId, ProductVersionNumber = number }, _conn)).Value!;
    }

    private async Task<string> Upload(Guid versionId, string directory, string name, string content)
    {
        // Each upload gets its own Guid folder, so the file keeps the given name without clashing
        // with earlier uploads on disk.
        var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), name);
        Directory.CreateDirectory(Path.GetDirectoryName(file)!);
        File.WriteAllText(file, content);
        return (await ApiVersion.AddFile(versionId, directory, file, _conn)).Value!;
    }

    [Fact]
    public async Task Products_CreateRelateCurrentDelete()
    {
        var needed = (await ApiProduct.CreateProduct(new CreateProductRequest { Name = "Needed" }, _conn)).Value!;
        var product = (await ApiProduct.CreateProduct(new CreateProductRequest { Name = "Main", DefaultChannelId = Production }, _conn)).Value!;
        Assert.Equal("Main", product.Name);

        // Relating adds the needed product's id once to RequiredProducts; unrelating must leave
        // the list empty.
        Assert.Equal(ResultType.Success, (await ApiProduct.RelateProduct(product.ProductId, needed.ProductId, _conn)).Code);
        Assert.Equal([needed.ProductId], (await ApiProduct.GetProduct(product.ProductId, _conn)).Value!.RequiredProducts);
        await ApiProduct.UnrelateProduct(product.ProductId, needed.ProductId, _conn);
        Assert.Empty((await ApiProduct.GetProduct(product.ProductId, _conn)).Value!.RequiredProducts);

        // Before any release on the channel, the product has no current version.
        Assert.Equal(ResultType.NotFound, (await ApiProduct.GetCurrent(product.ProductId, Production, _conn)).Code);
        var version = (await ApiVersion.CreateVersion(new CreateVersionRequest { ProductId = product.ProductId, ProductVersionNumber = "2.0.0" }, _conn)).Value!;
        await ApiVersion.Release(version.ProductVersionId, Production, _conn);
        Assert.Equal(version.ProductVersionId, (await ApiProduct.GetCurrent(product.ProductId, Production, _conn)).Value!.ProductVersionId);
        // GetVersions returns version ids only, here just the one version created.
        Assert.Equal([version.ProductVersionId], (await ApiProduct.GetVersions(product.ProductId, _conn)).Value);
        Assert.Single((await ApiProduct.GetReleases(product.ProductId, _conn)).Value!);
        Assert.Contains((await ApiProduct.GetAllProducts(_conn)).Value!, x => x.ProductId == product.ProductId);

        Assert.Equal(ResultType.Success, (await ApiProduct.DeleteProduct(product.ProductId, _conn)).Code);
        // After deletion, Exists reports false rather than failing.
        Assert.False(await ApiProduct.Exists(product.ProductId, _conn));
    }

    [Fact]
    public async Task Channels_CreateCurrentVersionsDelete()
    {
        var channel = (await ApiChannel.CreateChannel(new CreateChannelRequest { Name = "Nightly", AppendNameToVersion = true }, _conn)).Value!;
        Assert.True(channel.AppendNameToVersion);
        Assert.Contains((await ApiChannel.GetAllChannels(_conn)).Value!, x => x.Name == "Nightly");

        var version = await NewVersion("3.0.0");
        await ApiVersion.Release(version.ProductVersionId, channel.ChannelId, _conn);
        // A new channel's current versions hold only what was released to it, here the one
        // version.
        Assert.Equal([version.ProductVersionId], (await ApiChannel.GetCurrentVersions(channel.ChannelId, _conn)).Value!.Select(x => x.ProductVersionId));
        Assert.Contains((await ApiChannel.GetAllCurrentVersions(_conn)).Value!, x => x.ProductVersionId == version.ProductVersionId);

        Assert.Equal(ResultType.Success, (await ApiChannel.DeleteChannel(channel.ChannelId, _conn)).Code);
        Assert.False(await ApiChannel.Exists(channel.ChannelId, _conn));
    }

    [Fact]
    public async Task Versions_CreateReleaseAndList()
    {
        var version = await NewVersion("1.0.0");
        // A version is not installable when created; the release below makes it installable.
        Assert.False(version.Installable);
        Assert.Equal(version.ProductId, (await ApiVersion.GetVersionProduct(version.ProductVersionId, _conn)).Value!.ProductId);

        var release = (await ApiVersion.Release(version.ProductVersionId, Production, _conn)).Value!;
        Assert.Equal(version.ProductId, release.ProductId);
        Assert.True((await ApiVersion.GetVersion(version.ProductVersionId, _conn)).Value!.Installable);
        Assert.Single((await ApiVersion.GetReleases(version.ProductVersionId, _conn)).Value!);
        Assert.Equal("Production", (await ApiVersion.GetChannels(version.ProductVersionId, _conn)).Value!.Single().Name);

        // Purging hides the version from the default list, while asking with true also includes
        // it.
        await ApiVersion.PurgeFiles(version.ProductVersionId, _conn);
        Assert.DoesNotContain((await ApiVersion.GetAllVersions(_conn)).Value!, x => x.ProductVersionId == version.ProductVersionId);
        Assert.Contains((await ApiVersion.GetAllVersions(_conn, true)).Value!, x => x.ProductVersionId == version.ProductVersionId);

        Assert.Equal(ResultType.Success, (await ApiVersion.DeleteVersion(version.ProductVersionId, _conn)).Code);
        Assert.False(await ApiVersion.Exists(version.ProductVersionId, _conn));
    }

    [Fact]
    public async Task Files_UploadCopyCompareDownloadPurgeDelete()
    {
        var v1 = (await NewVersion("1.0.0")).ProductVersionId;
        var kept = await Upload(v1, "", "app.exe", "app");
        await Upload(v1, "data", "old.txt", "old");
        var file = (await ApiVersion.GetFile(v1, "", "app.exe", _conn)).Value!;
        // "app" written as UTF-8 without a byte order mark is 3 bytes, and the hash matches the
        // one from the upload.
        Assert.Equal((kept, 3L), (file.Hash, file.Size));

        // The second version is made for the same product, with no version number.
        var v2 = (await ApiVersion.CreateVersion(new CreateVersionRequest { ProductId = (await ApiVersion.GetVersion(v1, _conn)).Value!.ProductId }, _conn)).Value!.ProductVersionId;
        // A copy is refused unless the given hash matches the source file's hash.
        Assert.Equal(ResultType.NotFound, (await ApiVersion.CopyFile(v1, v2, "", "app.exe", "wrong", _conn)).Code);
        Assert.Equal(ResultType.Success, (await ApiVersion.CopyFile(v1, v2, "", "app.exe", kept, _conn)).Code);
        // v2 now holds app.exe (copied, same hash) and data/new.txt, while v1 holds app.exe and
        // data/old.txt.
        await Upload(v2, "data", "new.txt", "new");

        var diff = (await ApiVersion.Compare(v1, v2, _conn)).Value!;
        // app.exe has the same key and hash in both versions, so it is not listed; new.txt is
        // Changed with 3 bytes and old.txt is Remove with size 0. Sorting makes the check
        // independent of the server's order.
        Assert.Equal(["new.txt Changed 3", "old.txt Remove 0"], diff.Select(x => $"{x.Name} {x.State} {x.Size}").OrderBy(x => x));

        var zip = Path.GetTempFileName();
        var reports = new List<ProgressData>();
        // Without an archive the download reports false; it succeeds only after
        // CreateVersionArchive.
        Assert.False(await ApiVersion.DownloadVersionAsync(v2, zip, _conn, new Progress<ProgressData>(reports.Add)));
        await ApiVersion.CreateVersionArchive(v2, _conn);
        Assert.True(await ApiVersion.DownloadVersionAsync(v2, zip, _conn, new Progress<ProgressData>(reports.Add)));
        using (var archive = ZipFile.OpenRead(zip))
            Assert.Equal(["app.exe", "data/new.txt"], archive.Entries.Select(x => x.FullName).OrderBy(x => x));

        var single = Path.GetTempFileName();
        // The target starts longer than "new", so the check fails if the download only overwrites
        // the file's start and leaves the old tail behind.
        File.WriteAllText(single, "a longer earlier file");
        await ApiVersion.DownloadFileAsync(v2, diff.First(x => x.Name == "new.txt"), single, _conn);
        Assert.Equal("new", File.ReadAllText(single));
        var missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        // Both calls ask for a file the version lacks, and neither may leave a file at the target
        // path.
        Installer.Client.ApiClient.Utilities.DownloadFile(missing, new RestRequest($"version/file/download/{v2}").AddParameter("name", "none.txt"), _conn);
        await ApiVersion.DownloadFileAsync(v2, new FileResponse { Name = "none.txt", Directory = "" }, missing, _conn);
        Assert.False(File.Exists(missing));

        Assert.Equal(ResultType.Success, (await ApiVersion.DeleteFile(v2, "data", "new.txt", _conn)).Code);
        // Deleting data/new.txt leaves only app.exe.
        Assert.Single((await ApiVersion.GetAllFiles(v2, _conn)).Value!);
        await ApiVersion.DeleteFiles(v2, _conn);
        Assert.Empty((await ApiVersion.GetAllFiles(v2, _conn)).Value!);
        Assert.Equal(ResultType.Success, (await ApiVersion.PurgeFilesAsync(v1, _conn)).Code);
        Assert.Empty((await ApiVersion.GetAllFiles(v1, _conn)).Value!);
        // Purging empties the version's files and marks it archived.
        Assert.True((await ApiVersion.GetVersion(v1, _conn)).Value!.Archived);
    }

    [Fact]
    public async Task AccessCodes_CreateGetDelete()
    {
        // The server fills in the id, so a non-empty AccessCodeId shows that it was assigned.
        var code = (await ApiAccess.CreateAccessCode(new AccessCodeResponse { ChannelId = Production, SingleUse = true }, _conn)).Value!;
        Assert.NotEqual(Guid.Empty, code.AccessCodeId);
        Assert.True((await ApiAccess.GetAccessCode(code.AccessCodeId, _conn)).Value!.SingleUse);
        Assert.Contains((await ApiAccess.GetAllAccessCodes(_conn)).Value!, x => x.AccessCodeId == code.AccessCodeId);

        await ApiAccess.DeleteAccessCode(code.AccessCodeId, _conn);
        Assert.False(await ApiAccess.Exists(code.AccessCodeId, _conn));
    }

    [Fact]
    public async Task Update_NewVersionNoneAndLicenceRefusal()
    {
        var v1 = await NewVersion("1.0.0");
        await ApiVersion.Release(v1.ProductVersionId, Production, _conn);
        var request = new GetUpdateRequest { ChannelId = Production, CurrentVersionId = v1.ProductVersionId };
        // v1 is the current release on Production, so checking from v1 finds nothing newer.
        Assert.False((await ApiUpdate.CheckUpdate(request, _conn)).Value!.NewVersion);

        var v2 = (await ApiVersion.CreateVersion(new CreateVersionRequest { ProductId = v1.ProductId, ProductVersionNumber = "1.1.0" }, _conn)).Value!;
        await ApiVersion.Release(v2.ProductVersionId, Production, _conn);
        // The same request, still naming v1 as current, now reports v2 once v2 is released on that
        // channel.
        var update = (await ApiUpdate.CheckUpdate(request, _conn)).Value!;
        Assert.Equal((true, v2.ProductVersionId), (update.NewVersion, update.AvailableVersion));

        var licensed = await NewVersion("1.0.0", requireLicense: true);
        request = new GetUpdateRequest { ChannelId = Production, CurrentVersionId = licensed.ProductVersionId, LicenseId = Guid.NewGuid() };
        // A product that requires a licence refuses the check with a random licence id as
        // Unauthenticated.
        Assert.Equal(ResultType.Unauthenticated, (await ApiUpdate.CheckUpdate(request, _conn)).Code);
    }

    [Fact]
    public async Task UnknownId_IsNotFound()
    {
        var result = await ApiVersion.GetVersion(Guid.NewGuid(), _conn);
        // An unknown id gives NotFound with a null value rather than throwing.
        Assert.Equal((ResultType.NotFound, null), (result.Code, result.Value));
    }
}
