/*
 * Declares the contracts of the project data layer. An internal manager hands out per-project API
 * objects: it creates or initializes one from a project key, or builds one from an mdb path. It
 * can also report a project's data source, check whether data exists, and terminate an API object.
 * The public API reads component, terminal and drawing records and keeps per-drawing properties,
 * index and CRC values. It also deletes or renames drawing data and adds enum-keyed data objects.
 * Both expose an ErrorDataLog, so callers can inspect errors from either level.
 */
using Autodesk.Electrical.Data.ProjectPrimitives;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Autodesk.Electrical.Data
{
    /// <summary>
    /// Create differs from Initialize only by the enableCache argument in its signature.
    /// CreateFromMdb starts from a file path rather than a project key. TerminateAndCleanUp takes
    /// an IProjectDataAPI, which is the type the other three calls return.
    /// </summary>
    internal interface IProjectDataManager
    {
        #region Properties
        ErrorDataLog ErrorDataLog { get; }
        string ConnectionContext { get; set; }
        #endregion

        #region Methods
        IProjectDataAPI Create(string projectKey, bool enableCache);

        IProjectDataAPI Initialize(string projectKey);

        IProjectDataAPI CreateFromMdb(string mdbPath);

        void TerminateAndCleanUp(IProjectDataAPI data);

        string GetDatasource(string projectKey);
        
        bool DataExists(string projectKey);
        #endregion
    }

    
    public interface IProjectDataAPI
    {
        #region properties
        ProjectOpMode OpMode { get; set; }

        ErrorDataLog ErrorDataLog { get; }
        #endregion

        #region methods

        /// <summary>
        /// The optional parameters default to false and null, so callers may pass only the first
        /// three arguments.
        /// </summary>
        Collection<ComponentOcc> getRelatedComponentOccs(OccType occType, OccID compOccId, bool isPinInfoRequired, bool includeSelf = false, Collection<string> attributeNames = null);

        Collection<TerminalOcc> getTerminalOccsInSameStrip(OccType occType, OccID termOccId, bool includeSelf = false);

        Collection<TerminalOcc> getTerminalOccsForSameTerminal(OccType occType, OccID termOccId, Collection<string> attributeNames = null);

        Collection<Drawing> getAllDrawings();

        Dictionary<int, string> getAllDrawingNames();

        /// <summary>
        /// Success comes back as the bool, while the rows arrive through the caller-supplied ref
        /// OrderedDictionary. getComponentOccConns follows the same pattern with a ref Collection.
        /// </summary>
        bool getComponentOccs(DrawingID dwgId, OccType occType, bool bIsPinInfoRequired, Collection<string> attributeNames, ref OrderedDictionary compOccs);

        bool getComponentOccConns(Collection<string> attributeNames, ref Collection<CompOccConn> conns);

        OrderedDictionary getProjectProperties(Collection<string> propertyNames);

        OrderedDictionary getDrawingProperties(DrawingID dwgId, Collection<string> propertyNames);

        void initCategoryEvaluator(string catalogDbFileName, string altCatalogDbFileName);

        bool setDrawingProperties(DrawingID dwgId, PropertiesTable drawingProperties);

        //DWF-matchdraw Crossrefs changes
        bool resetFromToAll();

        bool VerifyDataStructure();

        bool resetFromToAllForDrawing(DrawingID dwgId);

        ICollection<DrawingID> getDrawingsReqFromToAllUpdate();

        bool setFromToAllUpdateDone();

        bool deleteDrawing(DrawingID dwgId);

        bool renameDrawing(DrawingID dwgId, DrawingID newDwgId);

        //For switching drawing index values
        bool verifyDrawingIndex(DrawingID dwgId, int dwgIndex);

        bool isDrawingIndexExist(int dwgIndex);

        int getDrawingIndex(DrawingID dwgId);

        bool setDrawingIndex(DrawingID dwgId, int dwgIndex);

        //NOTE: For CRC changes
        string getDrawingCRC(DrawingID dwgId);

        bool setDrawingCRC(DrawingID dwgId, string crcValue);

        bool resetCRC();

        //NOTE: Backward compatability code
        bool verifyDrawingNameProperty(DrawingID dwgId);

        /// <summary>
        /// The constraint admits any enum type. The ProjectPrimitives enums, such as BlockName, are
        /// enums that each carry an EnumMapping name.
        /// </summary>
        bool deleteObjects<T>(DrawingID dwgId) where T : Enum;

        bool deleteAllReferencesToDrawing(DrawingID dwgId);

        bool deleteAllNoReferencesToDrawings(ICollection<int> dwgIndices);
        
        bool deleteAIPConnector(DrawingID dwgId, bool isComponent);


        #region For datastore created by plugin

        /// <summary>
        /// addObject and addObjects use the same enum constraint with DataObject&lt;T&gt;, taking
        /// one object or a sequence per call for one drawing.
        /// </summary>
        bool addObject<T>(DrawingID dwgId, DataObject<T> data) where T : Enum;

        bool addObjects<T>(DrawingID dwgId, IEnumerable<DataObject<T>> data) where T : Enum;

        //NOTE: Simulation Settings For Pdm
        bool GetSetting(string name, ref string value);

        void ClearAllCache();

        bool UpdateSetting(string name, string value);

        #endregion

        #region Temp Datastore

        string getInitString();
        #endregion

        #endregion
    }

    /// <summary>
    /// Marked [Flags], so modes combine bitwise; None is 0 and MultiBOM is bit 0, tested as (mode
    /// &amp; ProjectOpMode.MultiBOM) != 0.
    /// </summary>
    [Flags]
    public enum ProjectOpMode
    {
        None = 0,
        MultiBOM = 1
    }
}
