// Publishes a product to an update server with the ApiClient: a channel, a product, a version with one file,
// its archive, and the release. Usage: mono ApiExample.exe http://127.0.0.1:5080/api
using Installer.Client.ApiClient;
using Installer.Models.Requests;

var conn = new Connection { Url = args.Length > 0 ? args[0] : "http://127.0.0.1:5080/api", ApiKey = Utilities.GetApiKey() };

var channel = (await ApiChannel.CreateChannel(new CreateChannelRequest { Name = "Example", ShowInList = true }, conn)).Value!;
var product = (await ApiProduct.CreateProduct(new CreateProductRequest { Name = "Example Product", DefaultChannelId = channel.ChannelId }, conn)).Value!;
var version = (await ApiVersion.CreateVersion(new CreateVersionRequest { ProductId = product.ProductId, ProductVersionNumber = "1.0.0" }, conn)).Value!;

var file = Path.Combine(Path.GetTempPath(), "example.txt");
File.WriteAllText(file, "Hello from Example Product 1.0.0");
var hash = (await ApiVersion.AddFile(version.ProductVersionId, "", file, conn)).Value;
await ApiVersion.CreateVersionArchive(version.ProductVersionId, conn);
await ApiVersion.Release(version.ProductVersionId, channel.ChannelId, conn);

var current = (await ApiProduct.GetCurrent(product.ProductId, channel.ChannelId, conn)).Value!;
Console.WriteLine($"channel  {channel.ChannelId}");
Console.WriteLine($"product  {product.ProductId}");
Console.WriteLine($"version  {version.ProductVersionId} (file hash {hash})");
Console.WriteLine($"current  {current.ProductVersionId} {current.ProductVersionNumber}");
