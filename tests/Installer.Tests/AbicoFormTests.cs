/*
 * Drives the abico-beta window against the server: each test installs Abico on the production
 * channel through Host, then runs MainForm on its own STA thread, clicks buttonBeta and compares
 * the captions of the message boxes that appeared. One test points the window at a port nothing
 * listens on and expects a single "Fout"; the other writes another process's id into ~env.json
 * just before the click, expects "Testversie" then "Fout", and checks that the installation stayed
 * on production.
 */
using System.Diagnostics;
using System.Windows.Forms;
using Installer.Client.AbicoSwitch;
using Xunit;

namespace Installer.Tests;

/// <summary>
/// Tests in one xUnit collection share its fixture and run one after another, not in parallel.
/// </summary>
[Collection("Server")]
public class AbicoFormTests
{
    private static readonly Guid Abico = new("b71e7720-2d97-421f-825f-5ebee1bd2638");
    private readonly ServerFixture _server;

    public AbicoFormTests(ServerFixture server)
    {
        _server = server;
        Host.Start(server);
    }

    /// <summary>Runs abico-beta's window until it closes: clicks the button once the window is ready, answers each
    /// message box with OK and returns their captions</summary>
    private static List<string> Run(string apiUrl, string button, Action? beforeClick = null)
    {
        // Set before the form is created on the new thread; the variable is process-wide and is
        // not restored afterwards.
        Environment.SetEnvironmentVariable("OBLERO_API_URL", apiUrl);
        var captions = new List<string>();
        var thread = new Thread(() =>
        {
            var form = new MainForm();
            var clicked = false;
            // A Forms timer ticks on this thread's message loop, so its handler may touch the form
            // and the boxes directly.
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (_, _) =>
            {
                // ToList copies the open forms first, because answering a box closes it while the
                // loop would still run over OpenForms.
                foreach (var box in Application.OpenForms.Cast<Form>().Where(x => x != form && x.Visible).ToList())
                {
                    captions.Add(box.Text);
                    box.DialogResult = DialogResult.OK;
                }

                // Searches nested controls too; [0] throws if no control has that name.
                var target = (Button)form.Controls.Find(button, true)[0];
                // Clicks only once, and only after the window is shown and the button enabled.
                if (clicked || !target.Enabled || !form.Visible) return;
                clicked = true;
                beforeClick?.Invoke();
                // BeginInvoke queues the click so that it runs after this tick handler returns,
                // not inside it.
                form.BeginInvoke(new Action(target.PerformClick));
            };
            timer.Start();
            Application.Run(form);
            timer.Dispose();
        }) { IsBackground = true };
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        // Waits at most 30 seconds; as a background thread, a window that never closes cannot keep
        // the test process alive.
        Assert.True(thread.Join(30000), "the window did not close");
        return captions;
    }

    [Fact]
    public async Task AnUnreachableServerIsReportedAndCloses()
    {
        var product = (await Client.Core.Api.Api.GetProduct(Abico))!;
        await Host.Install(product, (await Client.Core.Api.Api.GetCurrent(Abico, Host.Production))!, Host.Production);
        // Port 0 makes the system pick a free port; stopping the listener leaves that port with
        // nothing listening.
        var dead = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        dead.Start();
        var port = ((System.Net.IPEndPoint)dead.LocalEndpoint).Port;
        dead.Stop();

        Assert.Equal(["Fout"], Run($"http://127.0.0.1:{port}/api", "buttonBeta"));
    }

    [Fact]
    public async Task ARefusedSwitchIsReportedAndCloses()
    {
        var product = (await Client.Core.Api.Api.GetProduct(Abico))!;
        var inst = await Host.Install(product, (await Client.Core.Api.Api.GetCurrent(Abico, Host.Production))!, Host.Production);
        // A long-lived process whose id is written to ~env.json by the beforeClick action.
        var holder = Process.Start("sleep", "60")!;
        try
        {
            // Another program holds the configuration when the switch starts
            Assert.Equal(["Testversie", "Fout"], Run(_server.Conn.Url, "buttonBeta",
                () => File.WriteAllText(Path.Combine(Host.Data, "~env.json"), holder.Id.ToString())));
        }
        finally
        {
            holder.Kill();
            holder.WaitForExit();
        }
        // The refused switch must leave the installation's recorded channel on production.
        Assert.Equal(Host.Production, Client.Core.Api.Config.GetInstallation(inst.InstallationId)!.ChannelId);
    }
}
