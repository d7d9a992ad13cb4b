/*
 * Declares string getters for where local model data lives. They cover the default and the current
 * storage roots, and the files and folders used for catalog, staging, intake, content and registry
 * data.
 */
namespace GaldeVo.Connect.Core.Services;

public interface ILocalModelStoragePathService
{
    string GetDefaultModelStorageRootDirectory();
    string GetModelStorageRootDirectory();
    string GetCatalogPath();
    string GetDownloadStageDirectory();
    string GetIntakeDirectory();
    string GetContentStoreDirectory();
    string GetRegistryPath();
    string GetIntakeLedgerPath();
    string GetRegistryDatabasePath();
}
