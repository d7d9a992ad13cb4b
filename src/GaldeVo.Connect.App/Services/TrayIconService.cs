/*
 * Shows a notification-area icon with a context menu and turns its clicks into events that
 * handlers elsewhere act on. The icon and menu are built lazily on the first InitializeAsync or
 * UpdateAsync call. Later snapshots only change the tooltip and the two status rows kept in
 * fields. The latest snapshot is stored even after disposal and decides where a double-click goes,
 * but after DisposeAsync no new icon is built.
 */
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using System.Drawing;
using System.Windows.Forms;

namespace GaldeVo.Connect.App.Services;

public sealed class TrayIconService : ITrayIconService, IAsyncDisposable
{
    private NotifyIcon? notifyIcon;
    private ContextMenuStrip? menu;
    /// <summary>
    /// Kept so UpdateAsync can change the status and count rows in place without rebuilding the
    /// menu.
    /// </summary>
    private ToolStripMenuItem? statusItem;
    private ToolStripMenuItem? pendingItem;
    private bool isDisposed;
    private TrayStatusSnapshot currentSnapshot = new();

    public event EventHandler? OpenDashboardRequested;

    public event EventHandler? OpenApprovalQueueRequested;

    public event EventHandler? CreateDemoRequestRequested;

    public event EventHandler? ExportReviewPacketRequested;

    public event EventHandler? SettingsRequested;

    public event EventHandler? QuitRequested;

    public Task InitializeAsync(TrayStatusSnapshot snapshot)
    {
        // Stored before the guard so that a repeat call on an existing icon still refreshes what a
        // double-click will open.
        currentSnapshot = snapshot;
        if (isDisposed || notifyIcon is not null)
        {
            return Task.CompletedTask;
        }

        menu = CreateMenu(snapshot);
        notifyIcon = new NotifyIcon
        {
            Icon = LoadIcon(),
            Text = TrimTooltip(snapshot.Tooltip),
            ContextMenuStrip = menu,
            Visible = true
        };

        notifyIcon.DoubleClick += (_, _) =>
        {
            // Opens the request queue while reviews are pending and the dashboard otherwise,
            // judged by the snapshot at click time rather than at setup.
            if (currentSnapshot.HasPendingReviews)
            {
                OpenApprovalQueueRequested?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                OpenDashboardRequested?.Invoke(this, EventArgs.Empty);
            }
        };

        return Task.CompletedTask;
    }

    public Task UpdateAsync(TrayStatusSnapshot snapshot)
    {
        currentSnapshot = snapshot;
        if (isDisposed)
        {
            return Task.CompletedTask;
        }

        if (notifyIcon is null)
        {
            // An update that arrives before initialization builds the icon from this snapshot.
            return InitializeAsync(snapshot);
        }

        notifyIcon.Text = TrimTooltip(snapshot.Tooltip);
        if (statusItem is not null)
        {
            statusItem.Text = snapshot.StatusLabel;
        }

        if (pendingItem is not null)
        {
            pendingItem.Text = $"Local requests: {snapshot.PendingReviewCount}";
        }

        return Task.CompletedTask;
    }

    public ValueTask DisposeAsync()
    {
        if (isDisposed)
        {
            return ValueTask.CompletedTask;
        }

        isDisposed = true;
        if (notifyIcon is not null)
        {
            // Hidden before disposal so the icon is taken out of the notification area.
            notifyIcon.Visible = false;
            notifyIcon.Dispose();
            notifyIcon = null;
        }

        menu?.Dispose();
        menu = null;
        return ValueTask.CompletedTask;
    }

    private ContextMenuStrip CreateMenu(TrayStatusSnapshot snapshot)
    {
        var contextMenu = new ContextMenuStrip();
        var title = new ToolStripMenuItem("GaldeVo Connect Preview")
        {
            Enabled = false
        };
        // The title, status and count rows are disabled, so they only show information and cannot
        // be clicked.
        statusItem = new ToolStripMenuItem(snapshot.StatusLabel)
        {
            Enabled = false
        };
        pendingItem = new ToolStripMenuItem($"Local requests: {snapshot.PendingReviewCount}")
        {
            Enabled = false
        };

        contextMenu.Items.Add(title);
        contextMenu.Items.Add(statusItem);
        contextMenu.Items.Add(pendingItem);
        contextMenu.Items.Add(new ToolStripSeparator());
        // Each action row only raises its event; the handlers attached elsewhere do the work.
        contextMenu.Items.Add(MenuItem("Open Connect", () => OpenDashboardRequested?.Invoke(this, EventArgs.Empty)));
        contextMenu.Items.Add(MenuItem("Open Requests", () => OpenApprovalQueueRequested?.Invoke(this, EventArgs.Empty)));
        contextMenu.Items.Add(MenuItem("Create Demo Agent Request", () => CreateDemoRequestRequested?.Invoke(this, EventArgs.Empty)));
        contextMenu.Items.Add(MenuItem("Export Review Packet", () => ExportReviewPacketRequested?.Invoke(this, EventArgs.Empty)));
        contextMenu.Items.Add(MenuItem("Settings", () => SettingsRequested?.Invoke(this, EventArgs.Empty)));
        contextMenu.Items.Add(new ToolStripSeparator());
        contextMenu.Items.Add(MenuItem("Quit", () => QuitRequested?.Invoke(this, EventArgs.Empty)));
        return contextMenu;
    }

    /// <summary>
    /// Wraps a parameterless action in a Click handler that ignores the sender and arguments.
    /// </summary>
    private static ToolStripMenuItem MenuItem(string text, Action action)
    {
        var item = new ToolStripMenuItem(text);
        item.Click += (_, _) => action();
        return item;
    }

    private static Icon LoadIcon()
    {
        var iconPath = Path.Combine(AppContext.BaseDirectory, "Assets", "AppIcon.ico");
        // Falls back to the stock application icon when the icon file is absent beside the app
        // binaries.
        return File.Exists(iconPath) ? new Icon(iconPath) : SystemIcons.Application;
    }

    private static string TrimTooltip(string tooltip)
    {
        // Caps the tooltip at 63 characters: an 80-character tooltip keeps its first 63, while a
        // 40-character one is unchanged.
        return tooltip.Length <= 63 ? tooltip : tooltip[..63];
    }
}
