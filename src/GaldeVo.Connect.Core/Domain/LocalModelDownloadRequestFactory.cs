/*
 * Builds a download request from a catalog entry by copying its source, file, format, licence,
 * revision and hardware-requirement fields.
 */
namespace GaldeVo.Connect.Core.Domain;

public static class LocalModelDownloadRequestFactory
{
    public static LocalModelDownloadRequest FromCatalogEntry(
        LocalModelCatalogEntry entry,
        bool userApprovedDownload)
    {
        // Throws ArgumentNullException for a null entry before any field is read.
        ArgumentNullException.ThrowIfNull(entry);

        return new LocalModelDownloadRequest
        {
            CatalogEntryId = entry.EntryId,
            SourceUri = entry.SourceUri,
            FileName = entry.FileName,
            Format = entry.Format,
            ExpectedSha256 = entry.Sha256,
            SizeBytes = entry.SizeBytes,
            LicenseId = entry.LicenseId,
            Revision = entry.Revision,
            HardwareFit = entry.HardwareFit,
            RequiredCpuThreads = entry.RequiredCpuThreads,
            RequiredMemoryBytes = entry.RequiredMemoryBytes,
            RequiredDiskBytes = entry.RequiredDiskBytes,
            RequiredGpuMemoryBytes = entry.RequiredGpuMemoryBytes,
            UserApprovedDownload = userApprovedDownload,
            LocalUseAllowed = entry.LocalUseAllowed
        };
    }
}
