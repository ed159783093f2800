using Autodesk.Mechatronics.Core;
using Autodesk.Electrical.Database;
using Autodesk.Electrical.Database.Managed;

#if AUTOCAD_RUNTIME
using Autodesk.AutoCAD.Internal;
#else
using Autodesk.AutoDrafter.Database.Managed;
using Autodesk.AutoDrafter.Internal;
#endif

namespace Autodesk.Electrical.Mechatronics
{
    /// <summary>
    /// Electrical-specific implementation of Mechtronics cable data converter helper class.
    /// 
    /// This class is used to convert the AutoCAD Electrical cable tags (wires) from the internal databases to Mechatronics cable data.
    /// </summary>
    class DsToMtCableDataConverter : DsToMtCompDataConverter
    {
        protected DsToMtCableDataConverter():base()
        {
        }


        protected DsToMtCableDataConverter(MtDataCacheHelper cache) 
            : base(cache)
        {
        }


        new public static DsToMtDataConverter CreateInstance(MtDataCacheHelper cache)
        {
            return new DsToMtCableDataConverter(cache);
        }

        #region Protected and Private methods

        protected override ComponentData InstantiateCompData()
        {
            return new CableData();
        }

        #endregion
    }
}
