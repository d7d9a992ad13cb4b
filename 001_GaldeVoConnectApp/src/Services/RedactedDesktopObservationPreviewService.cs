using System.Buffers.Binary;
using System.Globalization;
using System.IO.Compression;
using System.Runtime.InteropServices;
using GaldeVo.Connect.Infrastructure.Persistence;

namespace GaldeVo.Connect.App.Services;

/// <summary>
/// Captures the primary screen through GDI (Windows), redacts it by averaging every
/// <see cref="RedactionBlockSize"/>-pixel square into one pixel, so text, titles and paths are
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
        int width, height;
        try
        {
            (path, width, height) = await Task.Run(() => CaptureRedactedPng(generatedUtc), cancellationToken).ConfigureAwait(true);
        }
        catch (Exception exception) when (exception is DllNotFoundException or EntryPointNotFoundException or InvalidOperationException or IOException or UnauthorizedAccessException)
        {
            return DesktopObservationPreview.Blocked(
                generatedUtc,
                exception is InvalidOperationException ? exception.Message : "Desktop capture is not available here (" + exception.GetType().Name + ").");
        }

        // Back on the caller's (UI) context: the image source is a XAML object.
        return new DesktopObservationPreview
        {
            IsAccepted = true,
            GeneratedUtc = generatedUtc,
            ImagePath = path,
            ImageSource = new Microsoft.UI.Xaml.Media.Imaging.BitmapImage(new Uri(path)),
            PixelWidth = width,
            PixelHeight = height,
            Summary = $"Redacted desktop preview captured at 1/{RedactionBlockSize.ToString(CultureInfo.InvariantCulture)} scale ({width.ToString(CultureInfo.InvariantCulture)}x{height.ToString(CultureInfo.InvariantCulture)}).",
            Findings = ["Each " + RedactionBlockSize.ToString(CultureInfo.InvariantCulture) + "x" + RedactionBlockSize.ToString(CultureInfo.InvariantCulture) + " pixel block is averaged, so text, window titles and paths are not readable; only the redacted image is stored."],
        };
    }

    private (string Path, int Width, int Height) CaptureRedactedPng(DateTimeOffset generatedUtc)
    {
        var (bgra, screenWidth, screenHeight) = CapturePrimaryScreen();
        var width = Math.Max(1, screenWidth / RedactionBlockSize);
        var height = Math.Max(1, screenHeight / RedactionBlockSize);
        var rgb = new byte[width * height * 3];
        for (var y = 0; y < height; y++)
        {
            for (var x = 0; x < width; x++)
            {
                int blue = 0, green = 0, red = 0, count = 0;
                for (var by = y * RedactionBlockSize; by < Math.Min(screenHeight, (y + 1) * RedactionBlockSize); by++)
                {
                    for (var bx = x * RedactionBlockSize; bx < Math.Min(screenWidth, (x + 1) * RedactionBlockSize); bx++)
                    {
                        var source = ((by * screenWidth) + bx) * 4;
                        blue += bgra[source];
                        green += bgra[source + 1];
                        red += bgra[source + 2];
                        count++;
                    }
                }

                var target = ((y * width) + x) * 3;
                rgb[target] = (byte)(red / Math.Max(1, count));
                rgb[target + 1] = (byte)(green / Math.Max(1, count));
                rgb[target + 2] = (byte)(blue / Math.Max(1, count));
            }
        }

        var directory = Path.Combine(pathProvider.GetRootDirectory(), "ActionQueue", "VisualObservation");
        Directory.CreateDirectory(directory);
        var path = Path.Combine(directory, $"desktop-observation-{generatedUtc.UtcDateTime.ToString("yyyyMMddTHHmmssfffZ", CultureInfo.InvariantCulture)}.png");
        File.WriteAllBytes(path, EncodePng(rgb, width, height));
        return (path, width, height);
    }

    /// <summary>
    /// 8-bit RGB PNG, every row with filter type 0, one zlib IDAT chunk.
    /// </summary>
    private static byte[] EncodePng(byte[] rgb, int width, int height)
    {
        using var pixels = new MemoryStream();
        using (var zlib = new ZLibStream(pixels, CompressionLevel.Optimal, leaveOpen: true))
        {
            for (var y = 0; y < height; y++)
            {
                zlib.WriteByte(0);
                zlib.Write(rgb, y * width * 3, width * 3);
            }
        }

        var header = new byte[13];
        BinaryPrimitives.WriteInt32BigEndian(header, width);
        BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), height);
        header[8] = 8;
        header[9] = 2;
        using var png = new MemoryStream();
        png.Write([0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A]);
        WriteChunk(png, "IHDR", header);
        WriteChunk(png, "IDAT", pixels.ToArray());
        WriteChunk(png, "IEND", []);
        return png.ToArray();
    }

    private static void WriteChunk(Stream png, string type, byte[] data)
    {
        Span<byte> number = stackalloc byte[4];
        BinaryPrimitives.WriteInt32BigEndian(number, data.Length);
        png.Write(number);
        var typeAndData = new byte[4 + data.Length];
        System.Text.Encoding.ASCII.GetBytes(type, typeAndData);
        data.CopyTo(typeAndData, 4);
        png.Write(typeAndData);
        var crc = 0xFFFFFFFFu;
        foreach (var value in typeAndData)
        {
            crc ^= value;
            for (var bit = 0; bit < 8; bit++)
            {
                crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
            }
        }

        BinaryPrimitives.WriteUInt32BigEndian(number, crc ^ 0xFFFFFFFFu);
        png.Write(number);
    }

    /// <summary>
    /// Top-down 32-bit BGRA pixels of the primary screen.
    /// </summary>
    private static (byte[] Bgra, int Width, int Height) CapturePrimaryScreen()
    {
        var width = GetSystemMetrics(0);
        var height = GetSystemMetrics(1);
        if (width <= 0 || height <= 0)
        {
            throw new InvalidOperationException("The primary screen reported no size.");
        }

        var screen = GetDC(IntPtr.Zero);
        var memory = CreateCompatibleDC(screen);
        var bitmap = CreateCompatibleBitmap(screen, width, height);
        try
        {
            var previous = SelectObject(memory, bitmap);
            var copied = BitBlt(memory, 0, 0, width, height, screen, 0, 0, 0x00CC0020);
            SelectObject(memory, previous);
            var header = new BitmapInfoHeader
            {
                Size = (uint)Marshal.SizeOf<BitmapInfoHeader>(),
                Width = width,
                Height = -height,
                Planes = 1,
                BitCount = 32,
            };
            var bgra = new byte[width * height * 4];
            if (!copied || GetDIBits(screen, bitmap, 0, (uint)height, bgra, ref header, 0) != height)
            {
                throw new InvalidOperationException("The desktop capture did not complete.");
            }

            return (bgra, width, height);
        }
        finally
        {
            DeleteObject(bitmap);
            DeleteDC(memory);
            ReleaseDC(IntPtr.Zero, screen);
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct BitmapInfoHeader
    {
        public uint Size;
        public int Width;
        public int Height;
        public ushort Planes;
        public ushort BitCount;
        public uint Compression;
        public uint SizeImage;
        public int XPelsPerMeter;
        public int YPelsPerMeter;
        public uint ClrUsed;
        public uint ClrImportant;
    }

    [DllImport("user32.dll")]
    private static extern int GetSystemMetrics(int index);

    [DllImport("user32.dll")]
    private static extern IntPtr GetDC(IntPtr window);

    [DllImport("user32.dll")]
    private static extern int ReleaseDC(IntPtr window, IntPtr deviceContext);

    [DllImport("gdi32.dll")]
    private static extern IntPtr CreateCompatibleDC(IntPtr deviceContext);

    [DllImport("gdi32.dll")]
    private static extern IntPtr CreateCompatibleBitmap(IntPtr deviceContext, int width, int height);

    [DllImport("gdi32.dll")]
    private static extern IntPtr SelectObject(IntPtr deviceContext, IntPtr gdiObject);

    [DllImport("gdi32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool BitBlt(IntPtr target, int x, int y, int width, int height, IntPtr source, int sourceX, int sourceY, uint operation);

    [DllImport("gdi32.dll")]
    private static extern int GetDIBits(IntPtr deviceContext, IntPtr bitmap, uint startLine, uint lineCount, byte[] bits, ref BitmapInfoHeader header, uint usage);

    [DllImport("gdi32.dll")]
    private static extern bool DeleteObject(IntPtr gdiObject);

    [DllImport("gdi32.dll")]
    private static extern bool DeleteDC(IntPtr deviceContext);
}
