// Installs a channel's current version of a product with Installer.Client.Core and makes it the default.
// Usage: mono CoreExample.exe SERVER_URL PRODUCT_ID CHANNEL_ID
using Installer.Client.Core;
using Installer.Client.Core.Api;
using Installer.Models;

// Looks up the product and channel named on the command line, fetches that channel's current
// released version, prints a pre-check result, then installs with progress lines and prints the
// product's default installation record; exits 1 if a lookup or the install fails, otherwise 0.
Core.Initialize(args[0]);
var product = await Api.GetProduct(new Guid(args[1]));
var channel = await Api.GetChannel(new Guid(args[2]));
// GetCurrent runs only when both lookups returned something.
var version = product is null || channel is null ? null : await Api.GetCurrent(product.ProductId, channel.ChannelId);
if (version is null)
{
    Console.WriteLine("Product, channel or released version not found");
    return 1;
}

// The pre-check result is only printed; installation proceeds regardless.
var check = Install.PreCheck(product!, version.ProductVersionId, channel!.ChannelId);
Console.WriteLine($"Pre-check: {check.Code.UserFriendlyString()}");

// Every file extension and shortcut of the version is passed on.
var options = new InstallationOptions
{
    Extensions = version.FileExtensions.Select(x => new LocalFileExtension { Original = x }).ToList(),
    Shortcuts = version.Shortcuts.Select(x => new LocalShortcut { Original = x }).ToList()
};
var progress = new Progress<ProgressData>(x => Console.WriteLine($"  {x.Text}"));
if (!await Install.Execute(product!, version, channel, options, true, progress))
{
    Console.WriteLine("Installation failed");
    return 1;
}

var inst = Config.GetDefault(product!.ProductId)!;
Console.WriteLine($"Installed {inst.Name} {inst.Version} in {inst.Location} (installation {inst.InstallationId})");
return 0;
