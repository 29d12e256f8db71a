/*
 * Lets the user move an installed product between a production and a beta update channel. On load,
 * a background task starts the core API client, fetches the product and both channels, and finds
 * the local installation; the buttons stay disabled until that succeeds. A button either closes
 * the form when the installation is already on that channel, or runs SwitchTo on a worker thread,
 * which changes the configured channel and then updates to that channel's current version. Faults
 * from either background task reach ShowFailure, and UI work is marshalled back through Invoke.
 */
using Installer.Models;
using Installer.Models.Responses;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Resources;
using Installer.Client.Core;
using Installer.Client.Core.Api;

namespace Installer.Client.AbicoSwitch;

public partial class MainForm : Form
{
    /// <summary>
    /// Fixed identifiers for the product and its two channels, used as API keys and compared
    /// against the installation.
    /// </summary>
    private readonly Guid
        _abicoGuid = new Guid("b71e7720-2d97-421f-825f-5ebee1bd2638"),
        _productionGuid = new Guid("2da4f63d-4411-428f-91fc-6f814d9c9a1d"),
        _betaGuid = new Guid("85a2adf1-42b2-45b2-8ff6-439e0a86093e");

    /// <summary>
    /// Filled by InitializeCore on a worker thread; the click handlers read them without null
    /// checks, relying on the buttons staying disabled until all are set.
    /// </summary>
    private ProductResponse _product;
    private ChannelResponse _productionChannel;
    private ChannelResponse _betaChannel;
    private Installation? _installation;
    public MainForm()
    {
        InitializeComponent();
    }


    private void MainForm_Load(object sender, EventArgs e)
    {
        // Stops clicks from reaching handlers that read fields not yet loaded.
        this.buttonBeta.Enabled = this.buttonProduction.Enabled = false;
        // Task.Run unwraps the returned Task, so the continuation sees InitializeCore's
        // exceptions; OnlyOnFaulted means a successful load triggers nothing further.
        Task.Run(() =>
        {
            return this.InitializeCore();
        }).ContinueWith(this.ShowFailure, TaskContinuationOptions.OnlyOnFaulted);
    }

    private async Task InitializeCore()
    {
        Installer.Client.Core.Core.Initialize(Environment.GetEnvironmentVariable("OBLERO_API_URL") ?? "https://updater.example/api", "");
        this._product = await Api.GetProduct(_abicoGuid);
        this._productionChannel = await Api.GetChannel(_productionGuid);
        this._betaChannel = await Api.GetChannel(_betaGuid);
        // With no installation list, the null-conditional yields null, which is handled the same
        // way as no matching product.
        this._installation = Installer.Client.Core.Api.Config.GetInstallations()
            ?.FirstOrDefault(x => x.ProductId == _abicoGuid);

        Invoke(() =>
        {
            if (this._installation == null)
            {
                MessageBox.Show("Om deze tool te gebruiken moet Abico eerst geïnstalleerd worden.");
                Close();
            }
        });

        // Returning normally after Close keeps ShowFailure from also firing.
        if (this._installation == null)
        {
            return;
        }

        if (this._product == null || this._productionChannel == null || this._betaChannel == null)
        {
            throw new Exception("De gegevens van Abico konden niet worden opgehaald.");
        }

        this.Invoke(() =>
        {
            // The designer text describes the production case, so it is reworded only when beta is
            // active.
            if (this._installation.ChannelId == this._betaGuid)
            {
                this.HelpLabel.Text = "Op dit moment is de testversie van Abico actief.\nWil je doorgaan met deze versie?\nKies \"Nee\" als je met de uitgeleverde versie verder wilt.";
            }
            this.buttonBeta.Enabled = this.buttonProduction.Enabled = true;
        });
    }

    private void ShowFailure(Task task)
    {
        Invoke(() =>
        {
            // Exception is non-null here because the continuation runs only on faulted tasks;
            // GetBaseException reports the innermost error.
            MessageBox.Show(task.Exception!.GetBaseException().Message, "Fout", MessageBoxButtons.OK, MessageBoxIcon.Error);
            Enabled = true; // Mono's Windows Forms ignores Close() on a disabled form
            Close();
        });
    }

    private async Task SwitchTo(ChannelResponse channel)
    {
        var productState = await Api.GetCurrent(_abicoGuid, channel.ChannelId);
        // Created on a thread-pool thread, so reports are not posted to the UI thread and must go
        // through Invoke.
        var dataReporter = new Progress<ProgressData>(data =>
        {
            Invoke(() =>
            {
                // Maximum is set first because a Value above the old Maximum throws; going from
                // 100 to 500 with Value 300 works only in this order.
                this.progressBar.Maximum = data.Maximum;
                this.progressBar.Value = data.Value;
            });
        });
        // Short-circuit means ChangeChannel runs only when the target channel has a current
        // version.
        if (productState != null && Installer.Client.Core.Api.Config.ChangeChannel(_installation.InstallationId, channel.ChannelId))
        {
            // Disabling the form blocks a second switch while the update runs.
            Invoke(() => Enabled = false);
            if (!await Installer.Client.Core.Api.Update.UpdateProduct(_installation.InstallationId, productState.ProductVersionId, dataReporter))
            {
                throw new Exception($"Wisselen naar de {channel.Name} versie is mislukt.");
            }

            Invoke(() =>
            {
                this.progressBar.Value = this.progressBar.Maximum;
                MessageBox.Show($"Wisselen naar de {channel.Name} versie is voltooid.", "Voltooid", MessageBoxButtons.OK, MessageBoxIcon.Information);
                Enabled = true; // Mono's Windows Forms ignores Close() on a disabled form
                Close();
            });
        }
        else
        {
            throw new Exception($"Wisselen naar de {channel.Name} versie is mislukt.");
        }
    }

    private void buttonProduction_Click(object sender, EventArgs e)
    {
        // Already on production, so closing changes nothing.
        if (this._installation.ChannelId != this._productionChannel.ChannelId)
        {
            Task.Run(() =>
            {
                return this.SwitchTo(this._productionChannel);
            }).ContinueWith(this.ShowFailure, TaskContinuationOptions.OnlyOnFaulted);
        }
        else
        {
            this.Close();
        }
    }

    private void buttonBeta_Click(object sender, EventArgs e)
    {
        if (this._installation.ChannelId == this._betaChannel.ChannelId)
        {
            this.Close();
            return;
        }

        // Cancel leaves the form open with no change.
        var result = MessageBox.Show("De testversie van Abico wordt nu actief.\nGebruik deze alleen voor testwerk!\nWanneer je wilt stoppen met testen, kan je met deze functie Abico weer terugzetten naar de uitgeleverde versie.", "Testversie", MessageBoxButtons.OKCancel);
        if (result == DialogResult.OK)
        {
            Task.Run(() => 
                    { 
                        return this.SwitchTo(this._betaChannel);
                    }
                ).ContinueWith(this.ShowFailure, TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
