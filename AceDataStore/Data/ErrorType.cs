/*
 * Defines error categories with fixed codes: Unknown is 0, and four storage failure kinds take 1
 * through 4.
 */
namespace Autodesk.Electrical.Data
{
    using Autodesk.Electrical.AceDataStore.Common;
    
    public enum ErrorType
    {
        Unknown                         = 0,
        StorageDataInteraction          = 1,
        StorageCreation                 = 2,
        StorageConnection               = 3,
        StorageConcurrency              = 4
    }
}
