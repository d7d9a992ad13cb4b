using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using GaldeVo.Connect.Infrastructure.Persistence;

namespace GaldeVo.Connect.App.Services;

/// <summary>
/// Captures the primary screen (Windows), redacts it by shrinking it to 1/<see cref="RedactionBlockSize"/>
/// scale with GDI+'s prefiltered (averaging) interpolation, so text, titles and paths are
/// unreadable while the layout stays visible, and writes only that redacted image as an app-local
/// PNG under ActionQueue/VisualObservation, where self-dogfood feedback picks it up. The raw
/// capture never leaves memory. Any capture failure comes back as a Blocked preview.
/// </summary>
public sealed class RedactedDesktopObservationPreviewService : IDesktopObservationPreviewService
{
    private const int RedactionBlockSize = 4;
    private readonly IAppDataPathProvider pathProvider;

    public RedactedDesktopObservationPreviewService(IAppDataPathProvider pathProvider)
    {
        this.pathProvider = pathProvider;
    }

    public async Task<DesktopObservationPreview> CapturePreviewAsync(
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default)
    {
        string path;
        Size size;
        try
        {
            (path, size) = await Task.Run(() => CaptureRedactedPng(generatedUtc), cancellationToken).ConfigureAwait(true);
        }
        catch (Exception exception) when (exception is ExternalException or ArgumentException or InvalidOperationException or IOException or UnauthorizedAccessException)
        {
            return DesktopObservationPreview.Blocked(
                generatedUtc,
                exception is InvalidOperationException ? exception.Message : "Desktop capture is not available here (" + exception.GetType().Name + ").");
        }

        // Back on the caller's (UI) context: the image source is a XAML object.
        var scale = RedactionBlockSize.ToString(CultureInfo.InvariantCulture);
        return new DesktopObservationPreview
        {
            IsAccepted = true,
            GeneratedUtc = generatedUtc,
            ImagePath = path,
            ImageSource = new Microsoft.UI.Xaml.Media.Imaging.BitmapImage(new Uri(path)),
            PixelWidth = size.Width,
            PixelHeight = size.Height,
            Summary = $"Redacted desktop preview captured at 1/{scale} scale ({size.Width.ToString(CultureInfo.InvariantCulture)}x{size.Height.ToString(CultureInfo.InvariantCulture)}).",
            Findings = ["The screen is averaged down to 1/" + scale + " scale, so text, window titles and paths are not readable; only the redacted image is stored."],
        };
    }

    private (string Path, Size Size) CaptureRedactedPng(DateTimeOffset generatedUtc)
    {
        var bounds = Screen.PrimaryScreen?.Bounds ?? Rectangle.Empty;
        if (bounds.Width <= 0 || bounds.Height <= 0)
        {
            throw new InvalidOperationException("The primary screen reported no size.");
        }

        var size = new Size(Math.Max(1, bounds.Width / RedactionBlockSize), Math.Max(1, bounds.Height / RedactionBlockSize));
        using var redacted = new Bitmap(size.Width, size.Height);
        using (var screen = new Bitmap(bounds.Width, bounds.Height))
        {
            using (var capture = Graphics.FromImage(screen))
            {
                capture.CopyFromScreen(bounds.Location, Point.Empty, bounds.Size);
            }

            using var shrink = Graphics.FromImage(redacted);
            shrink.InterpolationMode = InterpolationMode.HighQualityBilinear;
            shrink.DrawImage(screen, new Rectangle(Point.Empty, size));
        }

        var directory = Path.Combine(pathProvider.GetRootDirectory(), "ActionQueue", "VisualObservation");
        Directory.CreateDirectory(directory);
        var path = Path.Combine(directory, $"desktop-observation-{generatedUtc.UtcDateTime.ToString("yyyyMMddTHHmmssfffZ", CultureInfo.InvariantCulture)}.png");
        redacted.Save(path, ImageFormat.Png);
        return (path, size);
    }
}
